// Stand-in for the ex2D asset's exPlane (stubs/Plugins): holds anchor and render camera; boundingRect is computed from the plane's size and anchor.
using UnityEngine;

public class exPlane : MonoBehaviour
{
	public enum Anchor
	{
		TopLeft,
		TopCenter,
		TopRight,
		MidLeft,
		MidCenter,
		MidRight,
		BotLeft,
		BotCenter,
		BotRight,
	}

	Anchor _Anchor = Anchor.MidCenter;

	public Anchor anchor
	{
		get { return _Anchor; }
		set
		{
			_Anchor = value;
			SizeChanged();
		}
	}

	public Camera renderCamera { get; set; }

	// The plane's extent in local units (before the transform's scale), x,y being the bottom-left corner, y up.
	public Rect boundingRect
	{
		get
		{
			Vector2 Size = GetLocalSize();
			float w = Size.x;
			float h = Size.y;
			float x;
			float y;

			switch (_Anchor)
			{
				case Anchor.TopLeft:
				case Anchor.MidLeft:
				case Anchor.BotLeft:
					x = 0f;
					break;
				case Anchor.TopRight:
				case Anchor.MidRight:
				case Anchor.BotRight:
					x = -w;
					break;
				default:
					x = -w * 0.5f;
					break;
			}

			switch (_Anchor)
			{
				case Anchor.TopLeft:
				case Anchor.TopCenter:
				case Anchor.TopRight:
					y = -h;
					break;
				case Anchor.BotLeft:
				case Anchor.BotCenter:
				case Anchor.BotRight:
					y = 0f;
					break;
				default:
					y = -h * 0.5f;
					break;
			}

			return new Rect(x, y, w, h);
		}
	}

	// Width and height of the plane in local units; a bare plane has no size of its own.
	protected virtual Vector2 GetLocalSize()
	{
		return new Vector2(0f, 0f);
	}

	// Called when something that changes the plane's size or placement is set: an auto-resizing collider follows.
	protected void SizeChanged()
	{
		if (gameObject == null)
		{
			return;
		}

		exCollisionHelper Helper = GetComponent<exCollisionHelper>();
		if (Helper != null && Helper.autoResizeCollision)
		{
			Helper.UpdateCollider();
		}
	}
}
