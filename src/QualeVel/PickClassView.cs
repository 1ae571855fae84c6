/*
 * Shows the six classes as tiles, and a pick leads to equipment selection for the dungeon in
 * PickEquipmentView.Dungeon. A command of the form "PickClass:<name>" stores the class in a static
 * field. It then applies the rule that a hard dungeon needs a win on its easy version with that
 * class, writes that class's starting weapon and armor into PickEquipmentView's static fields, and
 * opens the PickEquipment view. "Back" returns to the world map.
 */
namespace QualeVel
{
	using UnityEngine;
	using System;
	
	class PickClassView : View
	{
		/// <summary>
		/// PickEquipmentView.EnterView reads this to filter its item wheels.
		/// </summary>
		public static string SelectedClass = "Farmer";
		
		public PickClassView() : base()
		{
			

		}
		
		public override bool OnCommand(string Command)
		{
			if(Command.StartsWith("PickClass"))
			{
				// The text after the colon becomes the class, for example "PickClass:Thief" gives
				// "Thief". It is stored before the check below, so it stays changed even when the
				// dialog rejects the pick.
				SelectedClass = Command.Split(':')[1];
				
				
				//If this is a hard dungeon, and they haven't beaten it with the class playd check to make sure they have the right class.
				if(PickEquipmentView.Dungeon.Contains("_Hard") && !Rules.WonDungeonWithClass(PickEquipmentView.Dungeon.Split('_')[0] + "_Easy", PickClassView.SelectedClass))
				{
					// This is reached for a hard dungeon not yet won on easy with this class; for
					// example, "Woods3_Hard" is split at '_' and checked as "Woods3_Easy".
					ViewManager.Manager.ShowDialog("You must beat a dungeon on normal with a class before you can play it in the savage version of that dungeon.", "");
					return false;
				}
				
				// Each known class writes its starting weapon and armor, while a class that
				// matches none of these leaves the previous values in place.
				if(SelectedClass == "Farmer")
				{
					PickEquipmentView.Weapon = "Pitchfork";
					PickEquipmentView.Armor = "FarmerArmor1";
				}
				
				if(SelectedClass == "Thief")
				{
					PickEquipmentView.Weapon = "Dagger1";
					PickEquipmentView.Armor = "ThiefArmor1";
				}
				
				if(SelectedClass == "Vampire")
				{
					PickEquipmentView.Weapon = "Fangs1";
					PickEquipmentView.Armor = "VampireArmor1";
				}
				
				if(SelectedClass == "Archer")
				{
					PickEquipmentView.Weapon = "Bow1";
					PickEquipmentView.Armor = "ArcherArmor1";
				}
				
				if(SelectedClass == "Warrior")
				{
					PickEquipmentView.Weapon = "Sword1";
					PickEquipmentView.Armor = "WarriorArmor1";
				}
				
				
				if(SelectedClass == "Wizard")
				{
					PickEquipmentView.Weapon = "Staff1";
					PickEquipmentView.Armor = "WizardArmor1";
				}
				
				// Equipment selection opens only after a pick passes the check above.
				Manager.SetView("PickEquipment");
				return true;
				
			}
			
			// This is sent by the back button's "Command-Back".
			if(Command == "Back")
			{
				Manager.SetView("WorldMap");
				return true;
			}
			
			
			return false;
		}
		public override void ViewLayout(bool bResized)
		{
			if(Controls.ContainsKey("TitleBarMid"))
			{
				(Controls["TitleBarMid"] as ViewImage).Sprite.width = 4096.0f;
			}
		}

		/// <summary>
		/// This is left empty, because every control is built in EnterView.
		/// </summary>
		public override void CreateControls ()
		{

		}

		public override void EnterView()
		{
			// Clearing and then re-adding means the tiles always receive the current
			// PickEquipmentView.Dungeon.
			Panel.Clear();
		
			AddControl("MapBackground", new ViewBackground(AssetManager.GetMapSprite("worldmap_wide"), 1024f, 768f));

			AddControl("TitleBarMid", new ViewImage("TownUIAtlas1,top_bar_middle",  exPlane.Anchor.MidCenter, ViewControlAnchor.TopCenter, new Vector3(0, 0, 1.1f)));
			AddControl("TitleBarUpperLeft", new ViewImage("TownUIAtlas1,top_bar_corner",  exPlane.Anchor.MidCenter, ViewControlAnchor.TopLeft, new Vector3(0, 0, 1)));
			AddControl("TitleBarUpperRight", new ViewImage("TownUIAtlas1,top_bar_corner",  exPlane.Anchor.MidCenter, ViewControlAnchor.TopRight, new Vector3(0, 0, 1)));
			(Controls["TitleBarUpperRight"] as ViewImage).Sprite.HFlip();
			
			AddControl("TitleText", new ViewLabel("Select a Class", ViewLabelSize.Medium, ViewControlAnchor.TopCenter, new Vector2(0, -20)));
			AddControl("ViewBackground", new ViewBackground("TownUIAtlas1,BackDark"));

			// The back button sits 20 units in from the top-left corner.
			AddControl("BackButton", new ButtonControl("TownUIAtlas1,BackButton", ViewControlAnchor.TopLeft, new Vector2(20, -20), "Command-Back"));

			
			AddControl("ClassPanel", new ViewPanel(ViewPanelScrolling.Horizontal));
			this["ClassPanel"].Anchor = ViewControlAnchor.TopLeft;
			this["ClassPanel"].Position = new Vector3(0, 0, 0);
			this["ClassPanel"].Offset = new Vector3(50, -140, 0);
			this["ClassPanel"].Width = 2000;
			this["ClassPanel"].Height = 400;
			// The six tiles form a three by two grid, with x at 0, 300 and 600 and y at 0 and
			// -300; each tile is given the current dungeon.
			this["ClassPanel"].AddChild("PickClassFarmer", new ViewClassTile("Farmer", PickEquipmentView.Dungeon, ViewControlAnchor.TopLeft, new Vector3(0, 0, 0)));
			this["ClassPanel"].AddChild("PickClassArcher", new ViewClassTile("Archer", PickEquipmentView.Dungeon, ViewControlAnchor.TopLeft, new Vector3(300, 0, 0)));
			this["ClassPanel"].AddChild("PickClassThief", new ViewClassTile("Thief", PickEquipmentView.Dungeon, ViewControlAnchor.TopLeft, new Vector3(600, 0, 0)));
			this["ClassPanel"].AddChild("PickClassWarrior", new ViewClassTile("Warrior", PickEquipmentView.Dungeon, ViewControlAnchor.TopLeft, new Vector3(0, -300, 0)));
			this["ClassPanel"].AddChild("PickClassWizard", new ViewClassTile("Wizard", PickEquipmentView.Dungeon, ViewControlAnchor.TopLeft, new Vector3(300, -300, 0)));
			this["ClassPanel"].AddChild("PickClassVampire", new ViewClassTile("Vampire", PickEquipmentView.Dungeon, ViewControlAnchor.TopLeft, new Vector3(600, -300, 0)));


			// Layout runs after all the tiles are added, and then the title strip is widened.
			Panel.InternalLayout();
			this.ViewLayout(false);
			
		}
		

		
		

		
	
	}
}
