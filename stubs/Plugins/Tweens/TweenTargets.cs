// Shared by the iTween and LeanTween stand-ins (stubs/Plugins): sets colour or alpha on whatever ex2D part an object carries.
using UnityEngine;

/// <summary>
/// Sprite, font (top and bottom) and border all change; alpha keeps each RGB, null objects are
/// skipped, and the children flag recurses through every descendant.
/// </summary>
internal static class TweenTargets
{
	public static void SetColor(GameObject _Object, Color _Color, bool _bChildren)
	{
		if (_Object == null)
		{
			return;
		}

		exSprite Sprite = _Object.GetComponent<exSprite>();
		if (Sprite != null)
		{
			Sprite.color = _Color;
		}
		exSpriteFont Font = _Object.GetComponent<exSpriteFont>();
		if (Font != null)
		{
			Font.topColor = _Color;
			Font.botColor = _Color;
		}
		exSpriteBorder Border = _Object.GetComponent<exSpriteBorder>();
		if (Border != null)
		{
			Border.color = _Color;
		}

		if (_bChildren)
		{
			foreach (Transform Child in _Object.transform)
			{
				SetColor(Child.gameObject, _Color, true);
			}
		}
	}

	public static void SetAlpha(GameObject _Object, float _Alpha, bool _bChildren)
	{
		if (_Object == null)
		{
			return;
		}

		exSprite Sprite = _Object.GetComponent<exSprite>();
		if (Sprite != null)
		{
			Sprite.color = WithAlpha(Sprite.color, _Alpha);
		}
		exSpriteFont Font = _Object.GetComponent<exSpriteFont>();
		if (Font != null)
		{
			Font.topColor = WithAlpha(Font.topColor, _Alpha);
			Font.botColor = WithAlpha(Font.botColor, _Alpha);
		}
		exSpriteBorder Border = _Object.GetComponent<exSpriteBorder>();
		if (Border != null)
		{
			Border.color = WithAlpha(Border.color, _Alpha);
		}

		if (_bChildren)
		{
			foreach (Transform Child in _Object.transform)
			{
				SetAlpha(Child.gameObject, _Alpha, true);
			}
		}
	}

	static Color WithAlpha(Color _Color, float _Alpha)
	{
		_Color.a = _Alpha;
		return _Color;
	}
}
