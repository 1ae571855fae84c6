/*
 * Builds a full-view background control from either an atlas sprite or a tiled texture. It is
 * named "___back" and carries an alpha level. The first constructor makes a sprite of a fixed
 * pixel size. The second chooses between an atlas sprite and a repeated texture, and tags the
 * object "nouitween". Layout stretches any exSprite face to the current screen size. Setting Image
 * swaps the sprite and runs Layout again.
 */
using System;
using System.Linq;
using UnityEngine;

namespace QualeVel
{
	class ViewBackground : ViewControl
	{
		private float Alpha;
		private string Command;
		public ViewBackground(string Sprite, int Width, int Height, float _Alpha)
		{
			Alpha = _Alpha;
			Anchor = ViewControlAnchor.MidCenter;
			AddElement("ButtonFace", SpriteManager.Instance.CreateSprite(Sprite, exPlane.Anchor.MidCenter, false));
			Elements["ButtonFace"].GetComponent<exSprite>().width = Width;
			Elements["ButtonFace"].GetComponent<exSprite>().height = Height;
			Elements["ButtonFace"].GetComponent<exSprite>().trimTexture = false;
			Elements["ButtonFace"].GetComponent<exSprite>().customSize = true;
			Elements["ButtonFace"].GetComponent<exSprite>().color = new Color(1f, 1f, 1f, Alpha);
			this.Elements["ButtonFace"].name = "___back";
			Offset = new Vector3(0, 0, 250); 
			this.Width = Width;
			this.Height = Height;
		}
		
		/// <summary>
		/// Depth moves both the tiled object's z and the control's Offset, which ends up at 5 +
		/// Depth.
		/// </summary>
		public ViewBackground(string Sprite, float Depth = 0, float _Alpha = 1)
		{
			Anchor = ViewControlAnchor.MidCenter; 
			Alpha = _Alpha;
			
			GameObject Obj;
			
			// A name with a comma takes the atlas-and-sprite form used elsewhere here, such as
			// "BaseAtlas1,Blank". Any other name becomes a plain textured object.
			if (Sprite.Contains(","))
				Obj = SpriteManager.Instance.CreateSprite(Sprite, exPlane.Anchor.MidCenter, false);
			else {
				Obj = SpriteManager.Instance.CreateDumbSprite(Sprite);
				Obj.transform.position = new Vector3(ViewManager.Manager.Camera.transform.position.x,ViewManager.Manager.Camera.transform.position.y,Depth);
				// The object is scaled 400 times and its texture repeated 400 times, so the tile
				// keeps its native density across a very large area centred on the camera.
				Obj.transform.localScale = new Vector3(400,400);
				Obj.GetComponent<Renderer>().material.mainTextureScale = new Vector2(400,400);
				Obj.name = "_!_tile0";
			}
			
			AddElement("ButtonFace", Obj);
			
			// The exSprite checks are needed because the tiled object may not have that component.
			if (Elements["ButtonFace"].GetComponent<exSprite>() != null)
			{
				Elements["ButtonFace"].GetComponent<exSprite>().width = Screen.width;
				Elements["ButtonFace"].GetComponent<exSprite>().height = Screen.height;
			}
			
			this.Elements["ButtonFace"].name = "___back";
			this.Elements["ButtonFace"].tag = "nouitween";

			if (Elements["ButtonFace"].GetComponent<exSprite>() != null)
				Elements["ButtonFace"].GetComponent<exSprite>().color = new Color(1f, 1f, 1f, Alpha);

			Offset = new Vector3(0, 0, 5+Depth); 
			// Width and Height report 1024 by 768 whatever the screen or sprite size.
			Width = 1024;
			Height = 768;
		}
		
		public string Image
		{
			set {
				SpriteManager.Instance.SetSprite(Elements["ButtonFace"], value);
				Layout();
			}
		}

		public override void Layout()
		{
			if (Elements["ButtonFace"].GetComponent<exSprite>() != null)
			{
				Elements["ButtonFace"].GetComponent<exSprite>().width = ScreenWidth;
				Elements["ButtonFace"].GetComponent<exSprite>().height = ScreenHeight;
			}
		}
	}
}
