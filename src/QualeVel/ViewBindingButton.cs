/*
 * Builds a key-binding button: a brown bordered face showing either a controller glyph or readable
 * text for an action name. Width, height and command are stored at construction, but the visual
 * elements are added only in Create. Create ends by assigning Text, whose setter needs both the
 * "Image" child and the "Text" element to exist. Layout adds or removes a small "KeyTab" panel
 * showing the hotkey. Update fires the button's command when any of its hotkeys is pressed.
 */
using System;
using UnityEngine;

namespace QualeVel
{
	class ViewBindingButton : ViewControl
	{
		private string Command;
		public string _Text;
		
		public bool bShowHotkey;
		
		public string Hotkey = string.Empty;

		/// <summary>
		/// The Hotkey string may list several inputs separated by commas. Update splits it and
		/// checks each one.
		/// </summary>
		public ViewBindingButton(string __Text, int _Width, int _Height, ViewControlAnchor _Anchor, Vector3 _Offset, string _Command, string _Hotkey = "", bool _bShowHotkey = true)
		{
			Command = _Command;
			SelectedCommand = _Command;
			bShowHotkey = _bShowHotkey;
			Hotkey = _Hotkey;
			
			Anchor = _Anchor;
			Width = _Width;
			Height = _Height;
			Offset = _Offset;
			_Text = __Text;
		}
		
		public string Text
		{
			set {
				string image = "BaseAtlas1,Blank";
				
				// When InputManager returns a controller sprite for the binding, the glyph is
				// shown at 0.6 scale and the text is cleared. Otherwise the image is set blank and
				// the raw value is shown as text.
				image = InputManager.GetControllerSpriteForBinding(value);
				if (!string.IsNullOrEmpty(image))
				{
					(this["Image"] as ViewImage).Image = image;
					(this["Image"] as ViewImage).Sprite.ppfScale = new Vector2(0.6f, 0.6f);
					Elements["Text"].GetComponent<exSpriteFont>().text = string.Empty;
				}
				else
				{
					(this["Image"] as ViewImage).Image = "BaseAtlas1,Blank";
					Elements["Text"].GetComponent<exSpriteFont>().text = value;
				}
			}
		}
		
		public exSpriteFont Font { get { return Elements["Text"].GetComponent<exSpriteFont>(); } }
		
		/// <summary>
		/// Maps only the digit keys, plus, space and the letters W, A, S, D, Q, Z, X, C and V.
		/// Every other key returns "?".
		/// </summary>
		public static string KeycodeToString(KeyCode K)
		{
			if (K == KeyCode.Alpha0) return "0";
			if (K == KeyCode.Alpha1) return "1";
			if (K == KeyCode.Alpha2) return "2";
			if (K == KeyCode.Alpha3) return "3";
			if (K == KeyCode.Alpha4) return "4";
			if (K == KeyCode.Alpha5) return "5";
			if (K == KeyCode.Alpha6) return "6";
			if (K == KeyCode.Alpha7) return "7";
			if (K == KeyCode.Alpha8) return "8";
			if (K == KeyCode.Alpha9) return "9";
			if (K == KeyCode.Plus || K == KeyCode.KeypadPlus) return "+";
			if (K == KeyCode.Space) return "space";
			
			if (K == KeyCode.W) return "W";
			if (K == KeyCode.A) return "A";
			if (K == KeyCode.D) return "D";
			if (K == KeyCode.S) return "S";
			
			if (K == KeyCode.Q) return "Q";
			if (K == KeyCode.Z) return "Z";
			if (K == KeyCode.X) return "X";
			if (K == KeyCode.C) return "C";
			if (K == KeyCode.V) return "V";
			
			return "?";
		}
		
		public override void Layout()
		{
			bool bCompass = false;
			
			bCompass = false;
			
			if (Hotkey != string.Empty && bShowHotkey)
			{
				// The key tab appears only while ViewDungeon.CompassSize is 3 and a hotkey is set
				// and shown. In every other case an existing tab is destroyed.
				if (ViewDungeon.CompassSize == 3 || bCompass)
				{
					// The tab is created once and then kept, so a later change to Hotkey does not
					// update its label.
					if (!HasChild("KeyTab"))
					{
						AddChild("KeyTab", new ImagePanelControl("HotkeyBorderPrefab",
							ViewControlAnchor.TopCenter, new Vector3(0, 19, -1), "___hotkeyplate", 34, 34));
						
						this["KeyTab"].AddChild("Text", new ViewLabel(Hotkey, ViewLabelSize.Small, ViewControlAnchor.MidCenter, new Vector3(0, 0, -1), 0));
						
						float l = (this["KeyTab"]["Text"] as ViewLabel).Width;
						
						// The panel starts 34 wide. A wider label widens it to the label width
						// plus 16, so a label 40 wide gives a panel 56 wide.
						if (l > this["KeyTab"].Width)
							(this["KeyTab"] as ImagePanelControl).SetWidth(l+16);
					}
				}
				else
				{
					if (HasChild("KeyTab"))
						DestroyControl("KeyTab");
				}
			}
			else
			{
				if (HasChild("KeyTab"))
					DestroyControl("KeyTab");
			}
			
			base.Layout();
		}
		
		/// <summary>
		/// Swaps the border sprite between the normal and highlighted brown button. The blip sound
		/// plays only when enabling with bDoSounds set. The base Highlight is not called.
		/// </summary>
		public override void Highlight(bool bEnable, bool bDoSounds = true)
		{
			if (bEnable) {
				SpriteManager.Instance.SetSpriteBorder(Elements["ButtonFace"], "BaseAtlas1", "BrownButtonHighlight");
			} else {
				SpriteManager.Instance.SetSpriteBorder(Elements["ButtonFace"], "BaseAtlas1", "BrownButton");
			}
			
			if (bEnable)
			{
				if (bDoSounds)
					SoundManager.PlaySound("blip_click");
			}
		}
		
		public override void Create()
		{
			AddElement("ButtonFace", AssetManager.BrownButtonPrefab);
			this.Elements["ButtonFace"].name = Command;
			Elements["ButtonFace"].GetComponent<exPlane>().renderCamera = ViewManager.Manager.Camera.GetComponent<Camera>();
			Elements["ButtonFace"].GetComponent<exSpriteBorder>().width = Width;
			Elements["ButtonFace"].GetComponent<exSpriteBorder>().height = Height;
			
			Elements["ButtonFace"].GetComponent<exCollisionHelper>().autoResizeCollision = true;
			Elements["ButtonFace"].GetComponent<exCollisionHelper>().AddBoxCollider();
			Elements["ButtonFace"].GetComponent<exCollisionHelper>().UpdateCollider();
			// HighlightOffset sets the highlight position to 20 units left of the button and one
			// unit in front.
			HighlightOffset = new Vector3(-20, 0, -1);
			
			AddElement("Text", AssetManager.SmallFontInstance);
			
			Elements["Text"].transform.parent = Elements["ButtonFace"].transform;
			Elements["Text"].transform.localPosition = new Vector3(0, 2, -1);
			Elements["Text"].transform.localScale = new Vector3(1.15f, 1.15f, -1f);

			AddChild("Image", new ViewImage("BaseAtlas1,Blank", exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3(0,0,-1)));
			
			Text = MapReadable(_Text);
			
		}
		
		/// <summary>
		/// Whole-name matches are renamed first, then substrings are rewritten. For example,
		/// "Alpha1" becomes "1", "Keypad5" becomes "Numpad 5" and "UpArrow" becomes "Up Arrow".
		/// </summary>
		public static string MapReadable(string i)
		{
			if (i == "North") i = "Move North";
			if (i == "South") i = "Move South";
			if (i == "West") i = "Move West";
			if (i == "East") i = "Move East";
			if (i == "Ability 1") i = "Use Power 1";
			if (i == "Ability 2") i = "Use Power 2";
			if (i == "Ability 3") i = "Use Power 3";
			if (i == "Ability 4") i = "Use Power 4";
			if (i == "Use Item") i = "Select Consumable";
			if (i == "Inventory") i = "View Equipment";
			if (i == "System") i = "Go to Menu";
			if (i == "Use") i = "Use Consumable";
			if (i == "Keep") i = "Keep Consumable";
			if (i == "Cash") i = "Cash Consumable";
			
			i = i.Replace("Alpha", string.Empty);
			i = i.Replace("Keypad", "Numpad ");
			i = i.Replace("Arrow", " Arrow");
			return i;
		}
		
		public exSpriteBorder Face
		{
			get { return Elements["ButtonFace"].GetComponent<exSpriteBorder>(); }
		}

		/// <summary>
		/// An empty override, so a key press does not reach the base behaviour.
		/// </summary>
		public override void AnyKeyDown()
		{
		}
		
		public override void Update()
		{
			if (Hotkey != string.Empty)
			{
				foreach (string h in Hotkey.Split(','))
				{
					// Empty entries, such as those from a trailing comma, are skipped.
					if (string.IsNullOrEmpty(h)) continue;
					if (InputManager.GetInputDown(h))
					{
						
						// The "Command-" or "TapCommand{nopunch}-" prefix is removed first, so
						// "Command-Inventory" fires "Inventory".
						ViewManager.Manager.FireCommand(Command.Replace("Command-", string.Empty).Replace("TapCommand{nopunch}-",string.Empty));
						// Returning here skips base.Update on the frame the hotkey fires.
						return;
					}
				}
			}
			
			base.Update();
		}
		
	}
}
