/*
 * Lists the items of the type in the static TypeFilter that are available to the class selected in
 * PickClassView, as a horizontally scrolling row of cards, and stores the chosen item in the
 * matching PickEquipmentView slot. CreateControls builds the title, background, back button and
 * empty panel once. EnterView empties and refills that panel on every entry. OnCommand handles
 * card taps and Back, and both return to the PickEquipment view.
 */
using System;
using System.Collections.Generic;

namespace QualeVel
{
	class SelectItemView : View
	{
		/// <summary>
		/// Static, so it holds one value for every instance; EnterView rereads it, so the title and
		/// list follow whatever value it holds when the view is entered.
		/// </summary>
		public static string TypeFilter = "_";

		public SelectItemView()
		{

		}

		public override void CreateControls()
		{
			this.AddControl("TitleText", new ViewLabel("Select " + TypeFilter, ViewLabelSize.Medium, ViewControlAnchor.TopCenter, new UnityEngine.Vector2(0, -20), 0));

			this.AddControl("ViewBackground", new ViewBackground("TownUIAtlas1,BackDark", 0, 1));

			this.AddControl("BackButton", new ButtonControl("TownUIAtlas1,BackButton", ViewControlAnchor.TopLeft, new UnityEngine.Vector2(20, -20), "Command-Back", 1));

			this.AddControl("ClassPanel", new ViewPanel(ViewPanelScrolling.Horizontal));

			(this.Controls["ClassPanel"] as ViewPanel).ScrollSnapX = 16;
			this.Controls["ClassPanel"].Anchor = ViewControlAnchor.TopLeft;
			this.Controls["ClassPanel"].Position = new UnityEngine.Vector3(0, 0, 0);
			this.Controls["ClassPanel"].Offset = new UnityEngine.Vector3(0, 0, 0);
			this.Controls["ClassPanel"].Width = 4096;
			this.Controls["ClassPanel"].Height = 400;
		}

		public override void EnterView()
		{

			// Removes cards left from an earlier entry, which may have been for another type or
			// class, before refilling.
			this.Controls["ClassPanel"].Clear();

			(this.Controls["TitleText"] as ViewLabel).Font.text = "Select " + TypeFilter;

			List<string> Results = Rules.GetItemsOfType(TypeFilter, PickClassView.SelectedClass);

			// Cards start 400 units left of the anchor and step right by 300, so three results sit
			// at -400, -100 and 200.
			float X = -(400);
			foreach (string Class in Results)
			{
				Controls["ClassPanel"].AddChild("PickItem:" + Class, new ItemCardControl(Class, new UnityEngine.Vector2(X, -100), 1));

				Controls["ClassPanel"].AddChild("PickItemText:" + Class, new ViewLabel(Class, ViewLabelSize.Medium, ViewControlAnchor.MidCenter, new UnityEngine.Vector2(X, -280), 0));

				X += 300;
			}

			// Lays out the freshly added cards before the base entry logic runs.
			this.InternalLayout(false);

			base.EnterView();
		}

		public override bool OnCommand(string Command)
		{
			if (Command.Contains("ItemCard"))
			{
				string[] CommandSplit = Command.Split(':');
				// The item name is taken as the third colon-separated field of the command.
				string Result = CommandSplit[2];


				// If TypeFilter matches none of the four slots, nothing is stored, but the view
				// still returns to PickEquipment.
				if (TypeFilter == "Weapon")
					PickEquipmentView.Weapon = Result;
				if (TypeFilter == "Armor")
					PickEquipmentView.Armor = Result;
				if (TypeFilter == "Consumable")
					PickEquipmentView.Consumable = Result;
				if (TypeFilter == "Accessory")
					PickEquipmentView.Accessory = Result;

				Manager.SetView("PickEquipment");

				return true;
			}

			if (Command == "Back")
			{
				Manager.SetView("PickEquipment");
				return true;
			}

			return false;
		}
	}
}
