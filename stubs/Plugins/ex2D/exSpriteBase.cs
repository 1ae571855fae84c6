// Stand-in for the ex2D asset's exSpriteBase (stubs/Plugins): holds scale and ppfScale, which both size the plane.
using UnityEngine;

public class exSpriteBase : exPlane
{
	Vector2 _Scale = new Vector2(1f, 1f);
	Vector2 _PpfScale = new Vector2(1f, 1f);

	public Vector2 scale
	{
		get { return _Scale; }
		set
		{
			_Scale = value;
			SizeChanged();
		}
	}

	public Vector2 ppfScale
	{
		get { return _PpfScale; }
		set
		{
			_PpfScale = value;
			SizeChanged();
		}
	}

	// The unscaled size of what the sprite shows.
	protected virtual Vector2 GetBaseSize()
	{
		return new Vector2(0f, 0f);
	}

	protected override Vector2 GetLocalSize()
	{
		Vector2 Size = GetBaseSize();
		return new Vector2(Size.x * _Scale.x * _PpfScale.x, Size.y * _Scale.y * _PpfScale.y);
	}

	public virtual void Commit()
	{
		SizeChanged();
	}
}
