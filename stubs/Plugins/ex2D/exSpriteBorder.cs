// Stand-in for the ex2D asset's exSpriteBorder (stubs/Plugins): holds size, colour and border; ForceUpdateMesh writes the plane's corners into a mesh.
using UnityEngine;

public class exSpriteBorder : exSpriteBase
{
	float _Width = exSprite.PlaceholderSize;
	float _Height = exSprite.PlaceholderSize;
	exGUIBorder _GuiBorder = new exGUIBorder();

	public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

	public exGUIBorder guiBorder
	{
		get { return _GuiBorder; }
		set { _GuiBorder = value ?? new exGUIBorder(); }
	}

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

	protected override Vector2 GetBaseSize()
	{
		return new Vector2(_Width, _Height);
	}

	public void ForceUpdateMesh(Mesh _Mesh)
	{
		if (_Mesh == null)
		{
			return;
		}
		exCollisionHelper.FillQuad(_Mesh, boundingRect, 1f);
	}
}
