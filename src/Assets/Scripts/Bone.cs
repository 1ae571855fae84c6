/*
 * Wraps one GameObject as a bone of an actor's skeleton and ties it to the owning Actor through a
 * HitTestTag component. It exposes the bone's flip state, visibility, local offset, and the size
 * and colour of its exSprite. The flip and visibility flags are cached and only touch the object
 * when they actually change. Offset reads and writes the transform's local position directly.
 */
using System;
using UnityEngine;

namespace QualeVel
{
	public class Bone
	{
		private bool _Flipped;
		public GameObject _BoneObject;
		/// <summary>
		/// When false, both the bFlipped setter and FlipObject return at once, so the bone keeps
		/// its current orientation.
		/// </summary>
		public bool bFlippable = true;
		private Vector3 _Offset = new Vector3(0f, 0f, 0f);
		private bool _Visible = true;

		public Bone()
		{
		}

		public Bone(GameObject GO, bool bVisible, Actor Parent)
		{
			// BoneObject is still null at this point, so this only stores _Offset and does not
			// move GO.
			this.Offset = new Vector3(0f, 0f, 0f);
			this.BoneObject = GO;
			this.Visible = bVisible;
			// Reuses a HitTestTag already on GO if there is one, otherwise adds one, and points it
			// at Parent.
			if (GO.GetComponent<HitTestTag>() == null)
			{
				this.BoneObject.AddComponent<HitTestTag>().ParentActor = Parent;
			}
			else
			{
				this.BoneObject.GetComponent<HitTestTag>().ParentActor = Parent;
			}
		}

		public Bone(string FileName, Actor Parent)
		{
			GameObject gameObject = new GameObject();
			this.BoneObject = gameObject;
			this.BoneObject.AddComponent<HitTestTag>().ParentActor = Parent;
			if (Parent == null)
			{
				Debug.Log("Null Parent during Bone creation (2)");
			}
			if (gameObject.GetComponent<HitTestTag>() == null)
			{
				this.BoneObject.AddComponent<HitTestTag>().ParentActor = Parent;
			}
			else
			{
				this.BoneObject.GetComponent<HitTestTag>().ParentActor = Parent;
			}
		}

		public Bone(string Atlas, string Tile, bool bVisible, Actor Parent, bool bClickable, bool bReusable = false)
		{
			GameObject gameObject = null;
			if (bClickable)
			{
				// Clickable bones get a collidable sprite named "Atlas,Tile" and anchored
				// bottom-centre; other bones get a plain sprite from the atlas.
				gameObject = SpriteManager.Instance.CreateCollidableSprite(Atlas + "," + Tile, exPlane.Anchor.BotCenter, bReusable);
			}
			else
			{
				gameObject = SpriteManager.Instance.CreateSprite(Atlas, Tile, bReusable);
			}
			exSprite component = gameObject.GetComponent<exSprite>();
			// BoneObject is not yet assigned, so only _Offset is stored; scale and anchor are then
			// reset on the new sprite whichever path created it.
			this.Offset = default(Vector3);
			component.scale = new Vector2(1f, 1f);
			component.anchor = exPlane.Anchor.BotCenter;
			if (Parent == null)
			{
				Debug.LogError("NULL Parent During Bone Creation(3)");
			}
			this.BoneObject = gameObject;
			this.Visible = bVisible;
			if (gameObject.GetComponent<HitTestTag>() == null)
			{
				this.BoneObject.AddComponent<HitTestTag>().ParentActor = Parent;
			}
			else
			{
				this.BoneObject.GetComponent<HitTestTag>().ParentActor = Parent;
			}
		}

		public bool bFlipped
		{
			get
			{
				return this._Flipped;
			}
			set
			{
				if (!this.bFlippable)
				{
					return;
				}
				if (this._Flipped == value)
				{
					return;
				}
				this._Flipped = value;
				// FlipObject runs only on an actual change of the flag, so setting the same value
				// again never calls HFlip again.
				this.FlipObject();
			}
		}

		public virtual void FlipObject()
		{
			if (!this.bFlippable)
			{
				return;
			}
			exSprite component = this.BoneObject.GetComponent<exSprite>();
			if (component != null)
			{
				component.HFlip();
			}
		}

		public void Detach()
		{
			this.BoneObject.transform.parent = null;
		}

		/// <summary>
		/// Color, Width and Height all require an exSprite on BoneObject.
		/// </summary>
		public Color color
		{
			set
			{
				this.BoneObject.GetComponent<exSprite>().color = value;
			}
		}

		public float Width
		{
			get
			{
				exSprite component = this.BoneObject.GetComponent<exSprite>();
				return component.width;
			}
		}

		public float Height
		{
			get
			{
				exSprite component = this.BoneObject.GetComponent<exSprite>();
				return component.height;
			}
		}

		public GameObject BoneObject
		{
			get
			{
				return this._BoneObject;
			}
			set
			{
				this._BoneObject = value;
			}
		}

		public Vector3 Offset
		{
			get
			{
				// Without a BoneObject this returns zero, whatever value was last assigned.
				if (this.BoneObject != null)
				{
					return this.BoneObject.transform.localPosition;
				}
				return new Vector3(0f, 0f, 0f);
			}
			set
			{
				this._Offset = value;
				if (this.BoneObject != null)
				{
					this.BoneObject.transform.localPosition = value;
				}
			}
		}

		public bool Visible
		{
			get
			{
				return this._Visible;
			}
			set
			{
				if (this._Visible == value)
				{
					return;
				}
				this._Visible = value;
				if (this.BoneObject == null)
				{
				}
				else
				{
					// Only the Renderer's enabled flag is switched; a bone without a Renderer just
					// records the new flag.
					Renderer renderer = this.BoneObject.GetComponent<Renderer>();
					if (renderer != null) { renderer.enabled = value; }
				}
				// Subclasses can override this hook; it runs after every real change, even when
				// BoneObject is null.
				this.VisibilityChanged();
			}
		}

		public virtual void Destroy()
		{
			UnityEngine.Object.DestroyObject(this.BoneObject);
		}

		public virtual void VisibilityChanged()
		{
		}
	}
}
