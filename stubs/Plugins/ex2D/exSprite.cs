// Stand-in for the ex2D asset's exSprite (stubs/Plugins): holds what the game sets; with no art, the size is a fixed placeholder until set.
using UnityEngine;

public class exSprite : exSpriteBase
{
	public const float PlaceholderSize = 64f;

	float _Width = PlaceholderSize;
	float _Height = PlaceholderSize;

	public bool trimTexture = true;

	public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

	public bool customSize { get; set; }

	public bool isHFlipped { get; private set; }

	public float width
	{
		get { return _Width; }
		set
		{
			_Width = value;
			SizeChanged();
		}
	}

	public float height
	{
		get { return _Height; }
		set
		{
			_Height = value;
			SizeChanged();
		}
	}

	public void HFlip()
	{
		isHFlipped = !isHFlipped;
	}

	// Nothing is drawn, so a vertical flip changes nothing that is kept.
	public void VFlip()
	{
	}

	protected override Vector2 GetBaseSize()
	{
		return new Vector2(_Width, _Height);
	}
}
