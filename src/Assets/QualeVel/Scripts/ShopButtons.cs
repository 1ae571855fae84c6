/*
 * Defines three shop buttons, each a ViewControl that builds a background ButtonControl and an
 * icon ViewImage as children in Create and swaps their sprites in SetPressed. SetPressed and
 * Layout look the children up by the keys Create used, so Create must run first. ShopTombButton
 * and ShopButtonControl mark the pressed state by adding a single "_pressed" suffix to the icon's
 * image name. ShopTombButton also moves its pressed tab forward in depth. ShopClassButton changes
 * only its background when pressed, and in Layout it shows a lock icon while its class is locked.
 */
using System;

namespace QualeVel
{
	class ShopTombButton : ViewControl
	{
		string Command;
		string Image;

		public ShopTombButton(string _Image, UnityEngine.Vector3 _Offset, string _Command)
		{
			this.Image = _Image;
			this.Offset = _Offset;
			this.Command = _Command;

			this.Anchor = ViewControlAnchor.BotCenter;
		}
		public override void Create()
		{
			// Both children use the control's own Offset, and the icon sits one unit further along
			// z so it draws over the button.
			AddChild("Button", new ButtonControl("TownBaseAtlas1,shop_bottom_tab", ViewControlAnchor.MidCenter, Offset + new UnityEngine.Vector3(0, 0, 0), Command, 1));
			AddChild("Icon", new ViewImage(Image, ViewControlAnchor.MidCenter, Offset + new UnityEngine.Vector3(0, 0, -1), 1, false));

			// Width is fixed at 200, while height follows the button sprite.
			this.Width = 200;
			this.Height = Controls["Button"].Height;
		}

		public void SetPressed(bool bPressed)
		{
			// Stripping before appending keeps exactly one suffix, so "icon" and "icon_pressed"
			// both become "icon_pressed", and repeated presses don't stack suffixes.
			if (bPressed)
			{
                ((this["Button"] as ButtonControl)).Image = "TownBaseAtlas1,shop_bottom_tab_pressed";
                ((this["Icon"] as ViewImage)).Image = ((this["Icon"] as ViewImage)).Image.Replace("_pressed", String.Empty) + "_pressed";
                // z of -100 and -101 pulls the pressed tab in front of its neighbours with the
                // icon still ahead of the button. The unpressed branch restores the 0 and -1 set
                // in Create.
                this["Button"].Offset = new UnityEngine.Vector3(this["Button"].Offset.x, this["Button"].Offset.y, -100);
                this["Icon"].Offset = new UnityEngine.Vector3(this["Icon"].Offset.x, this["Icon"].Offset.y, -101);
            }
            else
			{
                ((this["Button"] as ButtonControl)).Image = "TownBaseAtlas1,shop_bottom_tab";
                ((this["Icon"] as ViewImage)).Image = ((this["Icon"] as ViewImage)).Image.Replace("_pressed", String.Empty);
                this["Button"].Offset = new UnityEngine.Vector3(this["Button"].Offset.x, this["Button"].Offset.y, 0);
                this["Icon"].Offset = new UnityEngine.Vector3(this["Icon"].Offset.x, this["Icon"].Offset.y, -1);
            }

			// Reapplies layout so the changed offsets take effect.
			this.InternalLayout();
		}
	}

	class ShopClassButton : ViewControl
	{
		string Class;
		UnityEngine.Vector3 Offset;
		float Scale;


		public ShopClassButton(string _Class, UnityEngine.Vector3 _Offset, float _Scale = 1)
		{
			Class = _Class;
			Offset = _Offset;
			Scale = _Scale;
			
			this.Anchor = ViewControlAnchor.BotCenter;
		}
		public override void Create()
		{
			// The command carries the class name after "ClickClass:". The icon is shrunk to 0.65
			// of Scale just below.
			AddChild("Button", new ButtonControl("TownUIAtlas1,char_bg", ViewControlAnchor.MidCenter, Offset + new UnityEngine.Vector3(0, 0, 0), "TapCommand-ClickClass:" + Class, Scale));
			AddChild("Icon", new ViewImage("TownUIAtlas1,ClassIcon" + Class, ViewControlAnchor.MidCenter, Offset + new UnityEngine.Vector3(0, 0, -1), Scale, false));

			(this["Icon"] as ViewImage).Sprite.ppfScale = new UnityEngine.Vector2(0.65f * Scale, 0.65f * Scale);

			// With Scale 0.5 the width becomes 100.
			this.Width = 200 * Scale;
			this.Height = Controls["Button"].Height * Scale;
		}

		public void SetPressed(bool bPressed)
		{
			// Only the background sprite changes here, and no layout pass follows.
			if (bPressed)
			{
				(this["Button"] as ButtonControl).Image = "TownUIAtlas1,char_bg_highlight";
			}
			else
			{
				(this["Button"] as ButtonControl).Image = "TownUIAtlas1,char_bg";
			}
		}

		public override void Layout()
		{
			// The unlock check is repeated on every layout, so the icon follows the current unlock
			// state. At Scale 1 the class icon is scaled 0.65 and the lock 0.35.
			if (ClassManager.IsClassUnlocked(Class))
			{
				(this["Icon"] as ViewImage).Image = "TownUIAtlas1,ClassIcon" + Class;
				(this["Icon"] as ViewImage).Sprite.ppfScale = new UnityEngine.Vector2(0.65f * Scale, 0.65f * Scale);
			}
			else
			{
				(this["Icon"] as ViewImage).Image = "TownUIAtlas1,Locked";
				(this["Icon"] as ViewImage).Sprite.ppfScale = new UnityEngine.Vector2(0.35f * Scale, 0.35f * Scale);
			}

			// Runs the base layout after the icon has been swapped and rescaled.
			base.Layout();
		}
	}

	class ShopButtonControl : ViewControl
	{
		string Command;
		string Image;
		float Scale = 1;

		public ShopButtonControl(string _Image, ViewControlAnchor _Anchor, UnityEngine.Vector3 _Offset, string _Command, float _Scale = 1)
		{
			this.Image = _Image;
			this.Anchor = _Anchor;
			this.Offset = _Offset;
			this.Command = _Command;
			this.Scale = _Scale;

			// The control's own command is reused as its SelectedCommand, with a highlight offset
			// of (115, 0, -32) and flipped horizontally.
			this.SelectedCommand = _Command;
			this.HighlightOffset = new UnityEngine.Vector3(115, 0, -32);
			this.HighlightHFlip = true; 
		}
		public override void Create()
		{

			// Child keys include Command, so each lookup in SetPressed must rebuild the same key.
			// The background sprite is then rotated -90 degrees about z.
			AddChild("TownButton:" + Command, new ButtonControl("TownBaseAtlas1,button_bg", ViewControlAnchor.MidCenter, new UnityEngine.Vector3(0, 0, 0), Command, Scale));
			(this["TownButton:" + Command] as ButtonControl).Sprite.gameObject.transform.localRotation = UnityEngine.Quaternion.Euler(0, 0, -90);

			AddChild("TownButtonImage:" + Command, new ViewImage(Image, ViewControlAnchor.MidCenter, new UnityEngine.Vector3(0, 0, -1), Scale, false));

			// The size is fixed at 115 by 115 whatever Scale is.
			this.Width = 115;
			this.Height = 115;
		}

		public void SetPressed(bool bPressed)
		{
			if (bPressed)
			{
				(this["TownButton:" + Command] as ButtonControl).Image = "TownBaseAtlas1,shop_bottom_tab_pressed";
				// Same single-suffix rule as ShopTombButton. The unpressed branch restores the
				// button_bg background set in Create.
				string s = (this["TownButtonImage:" + Command] as ViewImage).Image.Replace("_pressed", String.Empty) + "_pressed";
				(this["TownButtonImage:" + Command] as ViewImage).Image = s;
			}
			else
			{
				(this["TownButton:" + Command] as ButtonControl).Image = "TownBaseAtlas1,button_bg";
				(this["TownButtonImage:" + Command] as ViewImage).Image = (this["TownButtonImage:" + Command] as ViewImage).Image.Replace("_pressed", String.Empty);
			}
		}
	}
}
