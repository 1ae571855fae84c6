/*
 * Dialog offering to buy keys for a locked gold chest, or to leave it. CreateControls builds the
 * dialog panel first, because the Text setter resizes that panel around the message. Input keys
 * are mapped to commands. OnCommand logs a metric and either starts a purchase or returns to the
 * Dungeon view.
 */
using System;
using UnityEngine;

namespace QualeVel
{
	internal class ViewBuyKeys : View
	{
		public string Text
		{
			get
			{
				return this._Text;
			}
			set
			{
				// The panel is sized to the committed text. Width is 64 + text width + 256, so a
				// 200-unit line gives 520. Height is at least 300, otherwise 64 plus the text
				// height plus the border's top and bottom.
				this._Text = value;
				this["Dialog"].Elements["Text"].GetComponent<exSpriteFont>().text = this.Text;
				this["Dialog"].Elements["Text"].GetComponent<exSpriteFont>().Commit();
				float num = 64f;
				Rect boundingRect = this["Dialog"].Elements["Text"].GetComponent<exSpriteFont>().boundingRect;
				float width = num + boundingRect.width + 256f;
				float height = Math.Max(300f, 64f + this["Dialog"].Elements["Text"].GetComponent<exSpriteFont>().boundingRect.height + this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().guiBorder.border.top + this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().guiBorder.border.bottom);
				this["Dialog"].Width = width;
				this["Dialog"].Height = height;
				this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().width = width;
				this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().height = height;
				this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().Commit();
				base.InternalLayout(false);
			}
		}

		public override void EnterView()
		{
			base.EnterView();
		}

		public override void CreateControls()
		{
			AddControl("Dialog", new ImagePanelControl("GenericDialog", ViewControlAnchor.MidCenter, new Vector3(0f, 0f), "Command-Back", 600f, 500f));
			// Setting Text here needs the "Dialog" control just added, with its Text and Image
			// elements.
			this.Text = "You don't have any keys!";
			this["Dialog"].AddChild("Get Keys!", new ViewGenericButton("Get Keys!", 220, 64, ViewControlAnchor.BotCenter, new Vector3(-240f, 5f, -1f), "Command-Buy", string.Empty, true));
			this["Dialog"].AddChild("Leave the chest alone", new ViewGenericButton("Leave the chest alone", 420, 64, ViewControlAnchor.BotCenter, new Vector3(140f, 5f, -1f), "Command-Discard", string.Empty, true));
			// An alpha of 0.1 draws the leave button almost see-through.
			this["Dialog"]["Leave the chest alone"].Elements["ButtonFace"].GetComponent<exSpriteBorder>().color = new Color(1f, 1f, 1f, 0.1f);
			this["Dialog"].AddChild("Image", new ViewImage("BaseItemAtlas1,GoldChestClosed", exPlane.Anchor.TopRight, ViewControlAnchor.TopRight, new Vector3(-30f, -30f, -1f), false, 1f, null, false));
		}

		public override void Update()
		{
		}

		/// <summary>
		/// Hardware inputs become commands. "Cash" maps to "Discard", the same command the leave
		/// button fires.
		/// </summary>
		public override bool AnyKeyDown()
		{
			if (InputManager.GetInput("Use"))
			{
				base.Manager.FireCommand("Use");
				return true;
			}
			if (InputManager.GetInput("Keep"))
			{
				base.Manager.FireCommand("Keep");
				return true;
			}
			if (InputManager.GetInput("Cash"))
			{
				base.Manager.FireCommand("Discard");
				return true;
			}
			return false;
		}

		/// <summary>
		/// Buy and Discard return false. Every other command returns true.
		/// </summary>
		public override bool OnCommand(string Command)
		{
			if (Command == "Buy")
			{
				MetricsManager.LogEvent("GoldChest:IAPClickthrough");
				IAPManager.Purchase("SPROG_IAP_K_SM", 1);
				return false;
			}
			if (Command == "Discard")
			{
				MetricsManager.LogEvent("GoldChest:IAPIgnore");
				base.Manager.SetView("Dungeon");
				return false;
			}
			return true;
		}

		public string _Text = string.Empty;

		private string Command;

		public string OldView = "Town";

		public bool InventoryItem = true;
	}
}
