/*
 * A town screen that lists the player's stored items for one item type and one class as scrollable
 * cards. Type tabs and class buttons send commands that change the static Tab and Class and
 * rebuild the list through Populate. EnterView resets a locked class to Farmer before the first
 * rebuild, and Back returns to the Town view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QualeVel
{
	class StorageView : View
	{
		/// <summary>
		/// These are static, so the chosen class and tab stay selected between visits.
		/// </summary>
		public static string Class = "Farmer";
		public static string Tab = "Weapon";

		static string[] Classes = new string[] { "Farmer", "Warrior", "Archer", "Thief", "Vampire", "Wizard" };
		static string[] Tabs = new string[] { "Weapon", "Armor", "Accessory", "Consumable" };
		/// <summary>
		/// Matches Tabs by index.
		/// </summary>
		static string[] TabNames = new string[] { "Weapons", "Armor", "Accessories", "Consumables" };

		public StorageView()
		{
		}

		public override void CreateControls()
		{
			AddControl("ViewBackground", new ViewBackground("TownUIAtlas1,BackDark", 0, 1));
			AddControl("TitleText", new ViewLabel("Storage", ViewLabelSize.Medium, ViewControlAnchor.TopCenter, new Vector3(0, -20, -1)));
			AddControl("BackButton", new ButtonControl("TownUIAtlas1,BackButton", ViewControlAnchor.TopLeft, new Vector3(20, -20, -1), "Command-Back"));

			for (int i = 0; i < Tabs.Length; i++)
			{
				// (i - 1.5) * 240 centres the four tabs at -360, -120, 120 and 360.
				AddControl("Tab:" + Tabs[i], new ViewGenericButton(TabNames[i], 220, 80, ViewControlAnchor.TopCenter, new Vector3((i - 1.5f) * 240, -90, -10), "Command-PickTab:" + Tabs[i]));
			}

			for (int i = 0; i < Classes.Length; i++)
			{
				// (i - 2.5) * 105 spreads the six classes from -262.5 to 262.5.
				AddControl("Pick" + Classes[i], new ShopClassButton(Classes[i], new Vector3((i - 2.5f) * 105, 10, -5)));
			}

			AddControl("ItemPanel", new ViewPanel(ViewPanelScrolling.Horizontal));
			(this["ItemPanel"] as ViewPanel).ScrollSnapX = 16;
			this["ItemPanel"].Anchor = ViewControlAnchor.TopLeft;
			this["ItemPanel"].Position = new Vector3(0, 0, 0);
			this["ItemPanel"].Offset = new Vector3(0, 0, 0);
			this["ItemPanel"].Height = 400;

			AddControl("EmptyText", new ViewLabel("Nothing stored here yet.", ViewLabelSize.Medium, ViewControlAnchor.MidCenter, new Vector3(0, 0, -1)));
		}

		public override void ViewLayout(bool bResized)
		{
			// The item panel is stretched to the view's width at every layout.
			this["ItemPanel"].Width = Panel.Width;
		}

		public override void EnterView()
		{
			if (!ClassManager.IsClassUnlocked(Class))
			{
				Class = "Farmer";
			}
			Populate();
		}

		// One card per owned item of the current type that the current class can use
		void Populate()
		{
			this["ItemPanel"].Clear();

			List<string> Items = Rules.GetItemsOfType(Tab, Class);
			// Three cards fit across the screen; drag sideways for the rest
			float X = -300;
			foreach (string Item in Items)
			{
				this["ItemPanel"].AddChild("Item:" + Item, new ItemCardControl(Item, new Vector3(X, -60, -10), 1));
				// Cards sit 300 apart, so five items give ScrollMin -600, which is enough to bring
				// the last card into view; three or fewer leave it at 0.
				X += 300;
			}
			(this["ItemPanel"] as ViewPanel).ScrollMin = -Mathf.Max(0, 300 * (Items.Count - 3));
			(this["ItemPanel"] as ViewPanel).ScrollMax = 0;

			// The empty message shows only when no items matched.
			this["EmptyText"].bHidden = Items.Count > 0;
			foreach (string C in Classes)
			{
				(this["Pick" + C] as ShopClassButton).SetPressed(C == Class);
			}

			InternalLayout(false);
			if (bActive)
			{
				this["ItemPanel"].Enable();
			}
		}

		public override bool OnCommand(string Command)
		{
			if (Command.StartsWith("PickTab:"))
			{
				Tab = Command.Split(':')[1];
				Populate();
				return true;
			}

			if (Command.StartsWith("ClickClass:"))
			{
				string Picked = Command.Split(':')[1];
				// A click on a locked class is consumed but changes nothing.
				if (ClassManager.IsClassUnlocked(Picked))
				{
					Class = Picked;
					Populate();
				}
				return true;
			}

			if (Command == "Back")
			{
				Manager.SetView("Town");
				return true;
			}

			// Unhandled commands return false.
			return false;
		}
	}
}
