/*
 * Builds a sprite button whose face can swap to a hover sprite while it is highlighted. One
 * constructor uses a sprite that comes with its own collider and has no hover image. The other
 * uses a plain sprite plus a separate collider whose enter and leave callbacks call
 * Highlight(true, true) and Highlight(false, false). Highlight swaps the face between BaseSprite
 * and _HighlightImage before handing on to the base class. Assigning HighlightImage later adds
 * that collider the first time, and Image replaces the face sprite and recomputes the size.
 */
using UnityEngine;

namespace QualeVel
{
	class ButtonControl : ViewControl
	{
		/// <summary>
		/// Records that the separate hover collider exists, so HighlightImage adds it no more than
		/// once.
		/// </summary>
		private bool bHasCollider;
		
		public string BaseSprite;
		public string HoverSprite;
		
		public string _HighlightImage;
		public string _Image;
		
		public string Command;
		/// <summary>
		/// Size multiplier applied to the face's transform and to every Width and Height computed
		/// from the sprite.
		/// </summary>
		public float _Scale = 1;
		
		public ButtonControl(string Sprite, ViewControlAnchor _Anchor, Vector3 _Offset, string _Command, float Scale = 1)
		{
			Command = _Command;
			SelectedCommand = _Command;
			_Scale = Scale;
			
			Anchor = _Anchor;
			AddElement("ButtonFace", SpriteManager.Instance.CreateCollidableSprite(Sprite, exPlane.Anchor.MidCenter, false));
			BaseSprite = Sprite;
			
			this.Elements["ButtonFace"].name = _Command;
			
			// Reported size is the sprite size times Scale; for example, a 64-pixel-wide sprite at
			// Scale 1.5 gives a Width of 96.
			Width = Elements["ButtonFace"].GetComponent<exSprite>().width*Scale;
			Height = Elements["ButtonFace"].GetComponent<exSprite>().height*Scale;
			
			Elements["ButtonFace"].transform.localScale = new Vector3(Scale, Scale, 1);

			Offset = _Offset;
		}

		public ButtonControl(string _Sprite, string _HoverSprite, ViewControlAnchor _Anchor, Vector3 _Offset, string _Command, float Scale = 1)
		{
			Command = _Command;
			SelectedCommand = _Command;
			_Scale = Scale;
			
			Anchor = _Anchor;
			AddElement("ButtonFace", SpriteManager.Instance.CreateSprite(_Sprite, exPlane.Anchor.MidCenter, false));
			
			this.Elements["ButtonFace"].name = _Command;
			
			Width = Elements["ButtonFace"].GetComponent<exSprite>().width*Scale;
			Height = Elements["ButtonFace"].GetComponent<exSprite>().height*Scale;
			
			Elements["ButtonFace"].transform.localScale = new Vector3(Scale, Scale, 1);

			Offset = _Offset;
			
			BaseSprite = _Sprite;
			HoverSprite = _HoverSprite;
			
			_HighlightImage = _HoverSprite;
			
			// When the hover sprite differs from the base sprite, the highlight arrow is set to a
			// blank sprite.
			if (_Sprite != _HoverSprite)
				HighlightArrowImage = "BaseAtlas1,Blank";
			
			bHasCollider = true;
			AddCollider(Width, Height, Command,
				delegate() {
					Highlight(true, true);
				}, delegate() {
					Highlight(false, false);
				});
		}
		
		public exSprite Sprite { get { return Elements["ButtonFace"].GetComponent<exSprite>(); } }
		
		public void SetScale(float x, float y)
		{
			// ppfScale stacks on the transform scale: x = 2 with _Scale 1.5 on a 64-pixel sprite
			// gives a Width of 192.
			Elements["ButtonFace"].GetComponent<exSprite>().ppfScale = new Vector2(x, y);
			Width = Elements["ButtonFace"].GetComponent<exSprite>().width*x*_Scale;
			Height = Elements["ButtonFace"].GetComponent<exSprite>().height*y*_Scale;
		}
		
		public override void Highlight(bool bEnable, bool bDoSound)
		{
			// With no highlight image, the face is left unchanged and only the base highlight
			// runs.
			if (_HighlightImage != null)
			{
				if (!Elements.ContainsKey("ButtonFace"))
					return;

				if (bEnable)
					SpriteManager.Instance.SetSprite(Elements["ButtonFace"], _HighlightImage);
				else
					SpriteManager.Instance.SetSprite(Elements["ButtonFace"], BaseSprite);
			}
			
			base.Highlight(bEnable, bDoSound);
		}
		
		public string HighlightImage
		{
			get { return _HighlightImage; }
			set {
				_HighlightImage = value;
				HoverSprite = value;
				
				if (!bHasCollider)
				{
					bHasCollider = true;
					AddCollider(Width, Height, Command,
						delegate() {
							Highlight(true, true);
						}, delegate() {
							Highlight(false, false);
						});
					
					// The collider is parented under the face, so it moves with the button; local
					// z -1000 places it well in front of the face.
					Elements["_Collider"].transform.parent = Elements["ButtonFace"].transform;
					Elements["_Collider"].transform.localPosition = new Vector3(0, 0, -1000);
	
					// When the face has its own collider, that collider is shrunk to zero size and
					// auto-resize is turned off, which leaves the new collider to receive hits.
					if (Elements["ButtonFace"].GetComponent<exSprite>().GetComponent<Collider>() != null)
					{
						Elements["ButtonFace"].GetComponent<exCollisionHelper>().autoResizeCollision = false;
						Elements["ButtonFace"].GetComponent<BoxCollider>().size = new Vector3(0,0,0);

					}
				}
			}
		}
		public string Image
		{
			get { return _Image; }
			set {
				_Image = value;
				BaseSprite = value;
				SpriteManager.Instance.SetSprite(Elements["ButtonFace"], value);
				// Size is recomputed from the new sprite times _Scale.
				Width = Elements["ButtonFace"].GetComponent<exSprite>().width*_Scale;
				Height = Elements["ButtonFace"].GetComponent<exSprite>().height*_Scale;
			}
		}
		
	}
}
