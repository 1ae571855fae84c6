// Stand-in for the ex2D asset's exSpriteFont (stubs/Plugins): holds what the game sets; boundingRect is computed from the text with fixed glyph sizes.
using UnityEngine;

public class exSpriteFont : exSpriteBase
{
	public enum TextAlign
	{
		Left,
		Center,
		Right,
	}

	string _Text = string.Empty;
	float _LineSpacing;
	float _Tracking;
	exBitmapFont _FontInfo = exBitmapFont.Placeholder;

	public string text
	{
		get { return _Text; }
		set
		{
			_Text = value ?? string.Empty;
			SizeChanged();
		}
	}

	public TextAlign textAlign { get; set; } = TextAlign.Left;

	public Color topColor { get; set; } = new Color(1f, 1f, 1f, 1f);

	public Color botColor { get; set; } = new Color(1f, 1f, 1f, 1f);

	public bool useOutline { get; set; }

	public Color outlineColor { get; set; } = new Color(0f, 0f, 0f, 1f);

	public float outlineWidth { get; set; } = 1f;

	public bool useShadow { get; set; }

	public Color shadowColor { get; set; } = new Color(0f, 0f, 0f, 1f);

	public float lineSpacing
	{
		get { return _LineSpacing; }
		set
		{
			_LineSpacing = value;
			SizeChanged();
		}
	}

	public float tracking
	{
		get { return _Tracking; }
		set
		{
			_Tracking = value;
			SizeChanged();
		}
	}

	public exBitmapFont fontInfo
	{
		get { return _FontInfo; }
		set
		{
			_FontInfo = value ?? exBitmapFont.Placeholder;
			SizeChanged();
		}
	}

	// Longest line times the glyph advance (plus tracking) by the lines times the line height (plus spacing between lines).
	protected override Vector2 GetBaseSize()
	{
		if (_Text.Length == 0)
		{
			return new Vector2(0f, 0f);
		}

		string[] Lines = _Text.Replace("\r", string.Empty).Split('\n');
		float Widest = 0f;
		foreach (string Line in Lines)
		{
			float Length = 0f;
			foreach (char c in Line)
			{
				exBitmapFont.CharInfo Info = _FontInfo.GetCharInfo(c);
				if (Info != null)
				{
					Length += Info.xadvance + _Tracking;
				}
			}
			if (Length > Widest)
			{
				Widest = Length;
			}
		}

		float Height = Lines.Length * _FontInfo.lineHeight + (Lines.Length - 1) * _LineSpacing;
		return new Vector2(Widest, Height);
	}
}
