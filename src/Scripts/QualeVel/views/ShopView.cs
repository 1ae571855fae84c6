/*
 * Builds and runs the town shop screen: a fixed frame of tab buttons, class buttons, sub-tab
 * buttons and bottom bar, plus one scrolling panel whose contents are rebuilt for the selected
 * tab. CreateControls makes the frame once, and OnEnabled calls Populate each time the view is
 * shown. Populate clears the panel and refills it from the static Tab, Class, Consumable and
 * Building fields, then sets the controller navigation grid. OnCommand takes command strings from
 * the controls, updates those statics and calls Populate again, or spends resources through Rules.
 * Update cycles classes with the triggers or Q/E, and sends Accept presses to the selected
 * control's commands.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QualeVel.Parts;

namespace QualeVel
{
	internal class ShopView : View
	{
		public static string Class = "Farmer";
		/// <summary>
		/// Sub-tab of the Buildings tab. PopulateBuildingButtons compares it with "Buildings",
		/// "Decorations" and "Roads", and a PickBuilding command sets it.
		/// </summary>
		public static string Building = "Buildings";
		/// <summary>
		/// Sub-tab for consumables, "Potions" or "Recipes", set by PickConsumable commands. It
		/// picks the title and pressed button in PopulateConsumableButtons.
		/// </summary>
		public static string Consumable = "Potions";
		/// <summary>
		/// Set by PickGamble commands and compared with "Slot" when PopulateGambleButtons marks its
		/// button pressed.
		/// </summary>
		public static string Gamble = "Slot";
		/// <summary>
		/// Chooses which branch of Populate fills the panel ("Skills", "Equipment", "Consumables"
		/// or "Buildings"). A PickTab command sets it, and OnUINavigate uses it to build "Button:"
		/// + Tab.
		/// </summary>
		public static string Tab = "Skills";
		/// <summary>
		/// Order that trigger/Q/E cycling in Update walks through, with wrap-around at both ends.
		/// It matches the left-to-right order in which CreateControls places the Pick buttons.
		/// </summary>
		public string[] ClassOrder =
		{
			"Farmer",
			"Warrior",
			"Archer",
			"Thief",
			"Vampire",
			"Wizard"
		};
		
		/// <summary>
		/// Looked up with the class name plus "Weapon" or "Armor" by HasAllWeapons and
		/// HasAllArmors. It must hold both keys for the current Class before a BuyWeapon or
		/// BuyArmor command arrives, or the Dictionary indexer throws KeyNotFoundException.
		/// </summary>
		public static Dictionary<string, string[]> ClassItems;
		public static string[] BuyableConsumables = 	
		{
			"HealthPotion",
			"StaminaPotion",
			"BeserkerPotion",
			"InvisibilityPotion",
			"StoneskinPotion",
			"FrostyConeScroll",
			"TeleportScroll",
			"PotteryScroll",
			"FireballScroll"
		};

		/// <summary>
		/// Path of the control selected when navigating East out of the tab column. Populate sets
		/// it per tab to the first buy button; in the Equipment and Consumables tabs it stays null
		/// when no items are listed.
		/// </summary>
		public string RightColumnDefault;

		/// <summary>
		/// Set to true inside the purchase confirmation callbacks so the next Populate keeps the
		/// panel's scroll offset. Populate clears it at its end, so it only affects one rebuild.
		/// </summary>
		public static bool bSkipNextScrollReset = false;

		#region CreateControls

		/// <summary>
		/// Creates every fixed control once. Heights are scaled by 1.5 on small form factors, and
		/// the tab and class buttons are spread further apart there.
		/// </summary>
		public override void CreateControls()
		{
			float yScale = 1;
			if(Rules.IsSmallFormFactor()) 
			{ 
				yScale = 1.5f; 
			}
			
			AddControl("BackButton", new ButtonControl("TownUIAtlas1,button_arrow", "BaseAtlas1,cr_button_arrow_highlight", ViewControlAnchor.TopLeft, new Vector3(2, -2, -5), "Command-Back", yScale));

			AddControl("TopSide", new ViewImage("TownBaseAtlas1,shop_sidebar_top", exPlane.Anchor.MidCenter, ViewControlAnchor.TopLeft, new Vector3(0, 0, 0), false, yScale));
			// Created at scale 1 and then stretched only vertically: both the sprite scale and
			// Height are multiplied by yScale. This lets the strip between the top and bottom
			// sidebar pieces grow while keeping its width.
			AddControl("Extender1", new ViewImage("TownUIAtlas1,storagesidebar", exPlane.Anchor.MidCenter, ViewControlAnchor.TopLeft, new Vector3(-6, -43, 0), false, 1));
			(this["Extender1"] as ViewImage).Sprite.ppfScale = new Vector2(1, yScale);
			(this["Extender1"] as ViewImage).Height *= yScale;

			// BottomShim is 5 normally and -218 on small form factor, putting the bottom sidebar
			// piece at y -484 or y -707.
			int BottomShim = 5;
			if(Rules.IsSmallFormFactor()) { BottomShim -= 223; }
			AddControl("BottomSide", new ViewImage("TownBaseAtlas1,shop_sidebar_bottom", exPlane.Anchor.MidCenter, ViewControlAnchor.TopLeft, new Vector3(0, -489 + BottomShim, 0), false, 1));

			AddControl("TitleBox", new BorderControl(AssetManager.NewBorder("Prefabs/ShopTitleBorder"), ViewControlAnchor.TopLeft, new Vector3(250, 50, -150), "topTitle", 380, 120));
			this["TitleBox"].AddChild("TitleBoxText", new ViewLabel("Hero Upgrades", ViewLabelSize.Medium, ViewControlAnchor.MidCenter, new Vector3(0, -15, -1)));
			(this["TitleBox"]["TitleBoxText"] as ViewLabel).SetBrown();

			// The one scrolling panel every tab reuses. Populate clears it and adds that tab's
			// tiles as children, and the scroll, navigation and purchase code all address children
			// through it.
			AddControl("BuildingPanel", new ViewPanel(ViewPanelScrolling.Vertical));
			(this["BuildingPanel"] as ViewPanel).ScrollSnapY = 1f;
			this["BuildingPanel"].Anchor = ViewControlAnchor.TopLeft;
			this["BuildingPanel"].Position = new Vector3(0, 0, 0);
			this["BuildingPanel"].Offset = new Vector3(140, -30, 0);
			this["BuildingPanel"].Width = 2000;
			this["BuildingPanel"].Height = 400;

			// The vector below takes its x from yOffset and its y from -(xOffset + Spacing * i).
			// Tab buttons sit at x -14 and y -100, -220, -340 normally, and at x 6 and y -150,
			// -330, -510 on small form factor.
			int xOffset = 100;
			int yOffset = 24;
			yOffset = -14;
			int Spacing = 120;
			if (Rules.IsSmallFormFactor())
			{
				xOffset = 150;
				Spacing = 180;
				yOffset = 6;
			}

			AddControl("Button:Skills", new ShopButtonControl("TownBaseAtlas1,shop_icon_skills", ViewControlAnchor.TopLeft, new Vector3(yOffset, -xOffset + -Spacing * 0, -10), "Command-PickTab:Skills", yScale));
			AddControl("Button:Equipment", new ShopButtonControl("TownBaseAtlas1,shop_icon_gear", ViewControlAnchor.TopLeft, new Vector3(yOffset, -xOffset + -Spacing * 1, -10), "Command-PickTab:Equipment", yScale));
			AddControl("Button:Consumables", new ShopButtonControl("TownBaseAtlas1,shop_icon_potions", ViewControlAnchor.TopLeft, new Vector3(yOffset, -xOffset + -Spacing * 2, -10), "Command-PickTab:Consumables", yScale));

			// The six class buttons sit symmetrically around the centre at half-spacing steps.
			// With spacing 105, x runs -262.5, -157.5, -52.5, 52.5, 157.5, 262.5; small form
			// factor uses spacing 145 and y -40.
			float ClassRotatorSpacing = 105;
			float ClassRotatorY = -10;
			if (Rules.IsSmallFormFactor())
			{
				ClassRotatorSpacing = 145;
			}
			if (Rules.IsSmallFormFactor()) { ClassRotatorY = -40; }
			
			AddControl("PickFarmer", new ShopClassButton("Farmer", new Vector3(-(ClassRotatorSpacing / 2 + 2 * ClassRotatorSpacing), ClassRotatorY, -5), yScale));
			AddControl("PickWarrior", new ShopClassButton("Warrior", new Vector3(-(ClassRotatorSpacing / 2 + 1 * ClassRotatorSpacing), ClassRotatorY, -5), yScale));
			AddControl("PickArcher", new ShopClassButton("Archer", new Vector3(-(ClassRotatorSpacing / 2), ClassRotatorY, -5), yScale));
			AddControl("PickThief", new ShopClassButton("Thief", new Vector3((ClassRotatorSpacing / 2), ClassRotatorY, -5), yScale));
			AddControl("PickVampire", new ShopClassButton("Vampire", new Vector3((ClassRotatorSpacing / 2) + 1 * ClassRotatorSpacing, ClassRotatorY, -5), yScale));
			AddControl("PickWizard", new ShopClassButton("Wizard", new Vector3((ClassRotatorSpacing / 2) + 2 * ClassRotatorSpacing, ClassRotatorY, -5), yScale));
			
			// Trigger hints are only created if a controller is connected at creation time.
			// PopulateClassButtons therefore checks ContainsKey before touching them.
			if (InputManager.ControllerConnected)
			{
				AddControl("LeftTrigger", new ViewImage("BaseAtlas1,trigger_left", ViewControlAnchor.BotCenter, new Vector3(-(ClassRotatorSpacing / 2 + 3 * ClassRotatorSpacing), 0, -10)));
				AddControl("RightTrigger", new ViewImage("BaseAtlas1,trigger_right", ViewControlAnchor.BotCenter, new Vector3((ClassRotatorSpacing / 2 + 3 * ClassRotatorSpacing), 0, -10)));
			}

			// Building sub-tab buttons sit at x -85, 0 and 85. The two consumable sub-tab buttons
			// below sit at -42.5 and 42.5 in the same place and depth, and Populate enables at
			// most one set.
			float BuildingRotatorSpacing = 85;
			AddControl("PickBuildings", new ShopTombButton("TownBaseAtlas1,shop_icon_house", new Vector3(-BuildingRotatorSpacing, 0, -205), "Command-PickBuilding:Buildings"));
			AddControl("PickDecorations", new ShopTombButton("TownBaseAtlas1,shop_icon_house_deco", new Vector3(0, 0, -205), "Command-PickBuilding:Decorations"));
			AddControl("PickRoads", new ShopTombButton("TownBaseAtlas1,shop_icon_house_road", new Vector3(BuildingRotatorSpacing, 0, -205), "Command-PickBuilding:Roads"));

			AddControl("PickPotions", new ShopTombButton("TownBaseAtlas1,shop_icon_potions", new Vector3(-(BuildingRotatorSpacing / 2), 0, -205), "Command-PickConsumable:Potions"));
			AddControl("PickRecipes", new ShopTombButton("TownBaseAtlas1,shop_icon_potions_recipe", new Vector3((BuildingRotatorSpacing / 2), 0, -205), "Command-PickConsumable:Recipes"));

			// Initial bottom bar: middle width 600 with end caps at ±313, or 800 and ±413 on small
			// form factor. SizeBottomBar later resizes it for each tab.
			float bbl = 313;
			float goldWidth = 600;
			if (Rules.IsSmallFormFactor())
			{
				goldWidth += 200;
				bbl += 100;
			}
			AddControl("BottomBarMiddle", new ViewImage("TownBaseAtlas1,shop_bottom_bar_middle", ViewControlAnchor.BotCenter, new Vector3(0, 0, -1), 1f, false));
			(this["BottomBarMiddle"] as ViewImage).Sprite.width = goldWidth;
			AddControl("BottomBarLeft", new ViewImage("TownBaseAtlas1,shop_bottom_bar_end", ViewControlAnchor.BotCenter, new Vector3(-bbl, 0, -1), 1f, false));
			AddControl("BottomBarRight", new ViewImage("TownBaseAtlas1,shop_bottom_bar_end", ViewControlAnchor.BotCenter, new Vector3(bbl, 0, -1), 1f, false));

			(this["BottomBarRight"] as ViewImage).Sprite.HFlip();

			AddControl("Resources", new TownResourceControl(ViewControlAnchor.TopRight, new Vector3(0, 0, -200)));

			// The panel is laid out before ViewLayout lays out the background, once all controls
			// exist.
			Panel.InternalLayout();
			ViewLayout();
		}
		#endregion

		public override void ViewLayout(bool bResized = false)
		{
			LayoutFancyBackground(bResized);
		}

		/// <summary>
		/// Rebuilds the panel from the stored static selections every time the view is shown,
		/// before the base enable runs.
		/// </summary>
		public override void OnEnabled()
		{
			Populate();
			base.OnEnabled();
			EnableFancyBackground();
		}

		/// <summary>
		/// True when the player owns every weapon listed for the class; an empty list also returns
		/// true. BuyWeapon only proceeds while this is false.
		/// </summary>
		bool HasAllWeapons(string Class)
		{
			foreach (string itemName in ClassItems[Class + "Weapon"])
			{
				if (!Rules.HasItem(itemName))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Same check as HasAllWeapons over the class's armor list; BuyArmor only proceeds while
		/// this is false.
		/// </summary>
		bool HasAllArmors(string Class)
		{
			foreach (string itemName in ClassItems[Class + "Armor"])
			{
				if (!Rules.HasItem(itemName))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Sets the middle bar width and places each end cap 17 beyond the middle's half width,
		/// pulled 5 inward. Width 600 puts the caps at -312 and 312.
		/// </summary>
		void SizeBottomBar(float Width)
		{
			(this["BottomBarMiddle"] as ViewImage).Sprite.width = Width;

			int Shim = 5;
			// Width 0 makes Shim 100000, so the left cap lands at +99983 and the right at -99983,
			// far outside the view.
			if (Width == 0) { Shim = 100000; }
			this["BottomBarLeft"].Offset = new Vector3(-(Width / 2 + 17) + Shim, 0, -1);
			this["BottomBarRight"].Offset = new Vector3((Width / 2 + 17) - Shim, 0, -1);
		}

		/// <summary>
		/// With bEnable true, shows all six class buttons (and the trigger hints if they exist) and
		/// presses only the one whose class equals Class. With false, hides them all.
		/// </summary>
		void PopulateClassButtons(bool bEnable)
		{
			if(bEnable)
			{
				(this["PickFarmer"] as ShopClassButton).Enable();
				(this["PickThief"] as ShopClassButton).Enable();
				(this["PickWarrior"] as ShopClassButton).Enable();
				(this["PickWizard"] as ShopClassButton).Enable();
				(this["PickVampire"] as ShopClassButton).Enable();
				(this["PickArcher"] as ShopClassButton).Enable();

				// The trigger hint controls only exist if a controller was connected when
				// CreateControls ran.
				if(InputManager.ControllerConnected && Controls.ContainsKey("LeftTrigger"))
				{
					this["LeftTrigger"].Enable();
					this["RightTrigger"].Enable();
				}

				(this["PickFarmer"] as ShopClassButton).SetPressed(Class == "Farmer");
				(this["PickThief"] as ShopClassButton).SetPressed(Class == "Thief");
				(this["PickWarrior"] as ShopClassButton).SetPressed(Class == "Warrior");
				(this["PickWizard"] as ShopClassButton).SetPressed(Class == "Wizard");
				(this["PickVampire"] as ShopClassButton).SetPressed(Class == "Vampire");
				(this["PickArcher"] as ShopClassButton).SetPressed(Class == "Archer");

			}
			else
			{
				(this["PickFarmer"] as ShopClassButton).Disable();
				(this["PickThief"] as ShopClassButton).Disable();
				(this["PickWarrior"] as ShopClassButton).Disable();
				(this["PickWizard"] as ShopClassButton).Disable();
				(this["PickVampire"] as ShopClassButton).Disable();
				(this["PickArcher"] as ShopClassButton).Disable();

				if(InputManager.ControllerConnected && Controls.ContainsKey("LeftTrigger"))
				{
					this["LeftTrigger"].Disable();
					this["RightTrigger"].Disable();
				}
			}
		}

		/// <summary>
		/// Enables the "PickSlot" button, titles the screen "Slot Machine" and presses the button
		/// when Gamble is "Slot"; with false, hides it.
		/// </summary>
		void PopulateGambleButtons(bool bEnable)
		{
			if (bEnable)
			{
				(this["PickSlot"] as ShopTombButton).Enable();

				SetTitleText("Slot Machine");
				(this["PickSlot"] as ShopTombButton).SetPressed(Gamble == "Slot");
			}
			else
			{
				(this["PickSlot"] as ShopTombButton).Disable();
			}
		}

		/// <summary>
		/// Enables both consumable sub-tab buttons and presses the one matching Consumable. A value
		/// other than "Potions" or "Recipes" leaves the title unchanged.
		/// </summary>
		void PopulateConsumableButtons(bool bEnable)
		{
			if(bEnable)
			{
				(this["PickPotions"] as ShopTombButton).Enable();
				(this["PickRecipes"] as ShopTombButton).Enable();

				if(Consumable == "Potions") { SetTitleText("Buy Consumables"); }
				if(Consumable == "Recipes") { SetTitleText("Buy Recipes"); }

				(this["PickPotions"] as ShopTombButton).SetPressed(Consumable == "Potions");
				(this["PickRecipes"] as ShopTombButton).SetPressed(Consumable == "Recipes");
			}
			else
			{
				(this["PickPotions"] as ShopTombButton).Disable();
				(this["PickRecipes"] as ShopTombButton).Disable();
			}
		}

		/// <summary>
		/// Enables the three building sub-tab buttons and fills BuildingPanel with tiles for the
		/// current Building value. It expects Populate to have cleared the panel first.
		/// </summary>
		void PopulateBuildingButtons(bool bEnable)
		{
			if(bEnable)
			{
				(this["PickBuildings"] as ShopTombButton).Enable();
				(this["PickDecorations"] as ShopTombButton).Enable();
				(this["PickRoads"] as ShopTombButton).Enable();

				if(Building == "Buildings") 
				{ 
					SetTitleText("Build Buildings"); 
					
					// A building gets a tile only when its "Build"+name plot exists and its
					// PlotSlot part is enabled. Skipped names leave no gap, because col only
					// advances on a placed tile.
					string[] Buildings =
					{
						"Farm",
						"Woodmill",
						"Forge",
						"Inn",
						"Trader",
						"Mansion",
						"Tower"
					};

					// Tiles go in two columns at x 50 and 400, and y drops 350 after each full
					// row. The scroll range is max(1, -y - Screen.height + 40): with three tiles y
					// ends at -450, so on a 768-pixel screen the range is 1.
					float y = -100;
					int col = 0;
					foreach(string b in Buildings)
					{	
						if(TownController.Instance.FindBuilding("Build" + b) != null && TownController.Instance.FindBuilding("Build" + b).GetPart<QualeVel.Parts.PlotSlot>().bEnabled)
						{
							this["BuildingPanel"].AddChild("BuyBuilding:" + b, new BuyBuildingTile(b, ViewControlAnchor.TopLeft, new Vector3(50 + 350 * col, y, 30)));	
							col++;
							if(col == 2) 
							{ 
								col = 0; 
								y -= 350; 
							}
						}
					}

					(this["BuildingPanel"] as ViewPanel).ScrollMin = 0;
					(this["BuildingPanel"] as ViewPanel).ScrollMax = Math.Max(1, -y - Screen.height + 40);
				}

				if(Building == "Decorations")
				{
					SetTitleText("Buy Decorations");

					string[] Buildings =
					{
						"Spruce",
						"Pine",
						"Oak",
						"BlueHedgeLeft",
						"BlueHedgeRight",
						"RedHedgeLeft",
						"RedHedgeRight",
						"YellowHedgeLeft",
						"YellowHedgeRight",
					};

					// Every decoration gets a tile, with no plot check. Nine entries fill four
					// full rows, moving y from -100 to -1500, where the ninth tile sits; ScrollMax
					// is then 1500.
					float y = -100;
					int col = 0;
					foreach(string b in Buildings)
					{	
						this["BuildingPanel"].AddChild("BuyDecoration:" + b, new BuyBuildingTile(b, ViewControlAnchor.TopLeft, new Vector3(50 + 350 * col, y, 30)));	
						col++;
						if(col == 2) 
						{ 
							col = 0; 
							y -= 350; 
						}
					}

					(this["BuildingPanel"] as ViewPanel).ScrollMin = 0;
					(this["BuildingPanel"] as ViewPanel).ScrollMax = -y;
				}

				// Roads are two fixed tiles side by side; the scroll range is not changed here.
				if(Building == "Roads")
				{
					SetTitleText("Buy Roads");
					this["BuildingPanel"].AddChild("PlaceStoneRoad", new BuyBuildingTile("StoneRoad", ViewControlAnchor.TopLeft, new Vector3(100, -100, 30)));	
					this["BuildingPanel"].AddChild("PlaceClayRoad", new BuyBuildingTile("ClayRoad", ViewControlAnchor.TopLeft, new Vector3(400, -100, 30)));	
				}

				(this["PickBuildings"] as ShopTombButton).SetPressed(Building == "Buildings");
				(this["PickDecorations"] as ShopTombButton).SetPressed(Building == "Decorations");
				(this["PickRoads"] as ShopTombButton).SetPressed(Building == "Roads");

				// Enabled only on the enabling path; the disable path hides the sub-tab buttons
				// but leaves the panel alone.
				this["BuildingPanel"].Enable();
			}	
			else
			{
				(this["PickBuildings"] as ShopTombButton).Disable();
				(this["PickDecorations"] as ShopTombButton).Disable();
				(this["PickRoads"] as ShopTombButton).Disable();
			}
		}

		/// <summary>
		/// Clears the panel's children when the view is left, so stale tiles are not kept.
		/// </summary>
		public override void LeaveView()
		{
			this["BuildingPanel"].Clear();
		}

		void SetTitleText(string Text)
		{
			(this["TitleBox"]["TitleBoxText"] as ViewLabel).Text = Text;
		}

		/// <summary>
		/// Orders blueprints by the integer after the first ':' in their StorePrice tag, with
		/// "Gold:0" used when the tag is absent. For example, "Gold:250" gives 250. A tag with no
		/// ':' throws IndexOutOfRangeException and a non-numeric value throws FormatException; the
		/// sort lambdas catch both and treat the pair as equal.
		/// </summary>
		public int ComparePrice(ActorBlueprint x, ActorBlueprint y)
		{
			int FirstLevel = Convert.ToInt32(x.GetTag("StorePrice", "Gold:0").Split(':')[1]);
			int SecondLevel = Convert.ToInt32(y.GetTag("StorePrice", "Gold:0").Split(':')[1]);
			return FirstLevel.CompareTo(SecondLevel);
		}

		/// <summary>
		/// bSpinning is set by SpinGold, and while it is true OnCommand ignores every command.
		/// SpinTime and SpinStage are reset to 0 at each spin.
		/// </summary>
		public bool bSpinning;
		public float SpinTime;
		public int SpinStage;

		/// <summary>
		/// Roll and Result hold the outcome of the last SpinGold.
		/// </summary>
		public int Roll;
		public string Result = string.Empty;

		/// <summary>
		/// Rebuilds the whole screen for the current Tab. It syncs the tab buttons, empties the
		/// panel, runs the matching tab branch (each also enables or hides the class, consumable
		/// and building buttons), lays out, and then resets or keeps the scroll. With bStoreOffset
		/// true, or after a purchase set bSkipNextScrollReset, the scroll position is kept.
		/// </summary>
		void Populate(bool bStoreOffset = false)
		{
			// Each tab button is guarded by ContainsKey, so a tab with no button is skipped
			// instead of throwing.
			if (Controls.ContainsKey("Button:Skills")) { (this["Button:Skills"] as ShopButtonControl).SetPressed(Tab == "Skills"); }
			if (Controls.ContainsKey("Button:Equipment")) { (this["Button:Equipment"] as ShopButtonControl).SetPressed(Tab == "Equipment"); }
			if (Controls.ContainsKey("Button:Consumables")) { (this["Button:Consumables"] as ShopButtonControl).SetPressed(Tab == "Consumables"); }
			if(Controls.ContainsKey("Button:Buildings")) { (this["Button:Buildings"] as ShopButtonControl).SetPressed(Tab == "Buildings"); }

			// Removes the previous tab's children before the new ones are added under the same
			// names.
			this["BuildingPanel"].Clear();

			// The scrollbar is destroyed here and recreated only by the tabs that want it: Skills
			// always, and Equipment or Consumables when more than six tiles are listed.
			if (Controls.ContainsKey("Scrollbar")) { DestroyControl("Scrollbar"); }

			// Skills tab: five upgrade rows, a scrollbar and a two-column navigation grid. The
			// class buttons are hidden and the bottom bar is collapsed to width 0.
			if(Tab == "Skills")
			{
				float x = -138;
				float y = -100;

				AddControl("Scrollbar", new ViewPanelScrollbar(this["BuildingPanel"] as ViewPanel, ViewControlAnchor.MidRight, new Vector3(-20, -20, -5), 600)).Enable();
				float gap = 24;
				// AddChild returns the added control, so each row is placed at the running y, and
				// y then drops by that row's Height plus a 24 gap below.
				y -= this["BuildingPanel"].AddChild("Upgrade1", new BuyHeroUpgradeControl("Academy Expansion", "Gain XP 20 / 40 / 60 / 80 / 100% faster.", "BaseAtlas1,Blank", "MOREXP", ViewControlAnchor.TopLeft, new Vector3(x, y, 35))).Height;
				y -= gap;
				y -= this["BuildingPanel"].AddChild("Upgrade2", new BuyHeroUpgradeControl("Apothecary Fund", "+5 / 10 / 15 / 20 / 25 hit points.", "BaseAtlas1,Blank", "MOREHP", ViewControlAnchor.TopLeft, new Vector3(x, y, 35))).Height;
				y -= gap;
				y -= this["BuildingPanel"].AddChild("Upgrade3", new BuyHeroUpgradeControl("Merchant Quarter", "Items cost 10 / 20 / 30 / 40 / 50% less.", "BaseAtlas1,Blank", "CHEAP", ViewControlAnchor.TopLeft, new Vector3(x, y, 35))).Height;
				y -= gap;
				y -= this["BuildingPanel"].AddChild("Upgrade4", new BuyHeroUpgradeControl("Clergy's Coffers", "Find 20 / 40 / 60 / 80 / 100% more cryptic shrines.", "BaseAtlas1,Blank", "SHRINES", ViewControlAnchor.TopLeft, new Vector3(x, y, 35))).Height;
				y -= gap;
				y -= this["BuildingPanel"].AddChild("Upgrade5", new BuyHeroUpgradeControl("Pottery School", "Find 20 / 40 / 60 / 80 / 100% more special vases.", "BaseAtlas1,Blank", "JARS", ViewControlAnchor.TopLeft, new Vector3(x, y, 35))).Height;
				y -= gap;

				// The visible height is twice the orthographic camera size. The scroll range is
				// max(1, -y - height + 40), so content shorter than the view still gets a range of
				// 1.
				float height = ViewManager.Manager.Camera.GetComponent<Camera>().orthographicSize * 2;
				float width = height * Screen.width / Screen.height;
				((this["BuildingPanel"] as ViewPanel)).ScrollMin = 0;
				(this["BuildingPanel"] as ViewPanel).ScrollMax = Math.Max(1, -y - height + 40);
				this["BuildingPanel"].Enable();
				SetTitleText("Buy Civic Boosts");
				PopulateClassButtons(false);
				SizeBottomBar(0);
				// Left column holds the back and tab buttons, and the right column holds each
				// upgrade's buy button in the same row. The last left cell is null.
				SetNavGrid(new string[5, 2]
				{
					{
						"BackButton",
						"BuildingPanel,Upgrade1,BuyButton",
					},
					{
						"Button:Skills",
						"BuildingPanel,Upgrade2,BuyButton",
					},
					{
						"Button:Equipment",
						"BuildingPanel,Upgrade3,BuyButton",
					},
					{
						"Button:Consumables",
						"BuildingPanel,Upgrade4,BuyButton",
					},
					{
						null,
						"BuildingPanel,Upgrade5,BuyButton",
					}
				});
				// East from the tab column goes to the first upgrade's buy button, and the Skills
				// tab button is selected initially.
				RightColumnDefault = "BuildingPanel,Upgrade1,BuyButton";
				SelectDefault("Button:Skills");

			}
			else 
			if (Tab == "Equipment")
			{
				// Equipment tab: 3 columns 260 apart with 315 row spacing. Small form factor uses
				// 2 columns, 390 apart with 502.5 row spacing, and tiles scaled 1.5.
				int col = 0;
				float y = -100;
				float spacer = 315;
				int ColMax = 3;
				float xSpacer = 260;
				float DisplayShimX = 38;
				float yScale = 1;
				if(Rules.IsSmallFormFactor())
				{
					ColMax = 2;
					xSpacer *= 1.5f;
					spacer *= 1.5f;
					spacer += 30;
					yScale = 1.5f;
				}
				List<string> Items = new List<string>();		
				
				int iCount = 0;
				// Keeps unlocked items that the player does not yet own, whose Class tag equals
				// the current Class or is "*" without the IsConsumable tag. An item whose
				// blueprint lookup throws is logged and skipped.
				foreach (string item in Rules.UnlockedItems)
				{
					try
					{				
						ActorBlueprint itemPart = ActorFactory.Factory.Blueprints[item];
						if (itemPart.HasTag("Class"))
						{
							if (itemPart.GetTag("Class", string.Empty) == Class || (itemPart.GetTag("Class", string.Empty) == "*" && !itemPart.HasTag("IsConsumable")))
							{							
								if (!Rules.HasItem(item))
								{
									Items.Add(item);
								}
							}
						}
					}
					catch (System.Exception ex)
					{
						Debug.LogError(item + " exception: " + ex.ToString());
					}
				}


				// Weapons come first, then armor, then everything else, each group ordered by
				// StorePrice. Two weapons compare by price, and a weapon against a non-weapon
				// returns -1. Any exception counts the pair as equal.
				Items.Sort((string xx, string yy) => 
				{
					try
					{				
						ActorBlueprint x = ActorFactory.Factory.Blueprints[xx];
						ActorBlueprint y = ActorFactory.Factory.Blueprints[yy];
						if(x.HasTag("IsWeapon") && y.HasTag("IsWeapon"))
						{
							return ComparePrice(x, y);
						}
						if(x.HasTag("IsArmor") && y.HasTag("IsArmor"))
						{
							return ComparePrice(x, y);
						}
						if(x.HasTag("IsWeapon")) return -1;
						if(y.HasTag("IsWeapon")) return 1;
						if(x.HasTag("IsArmor")) return -1;
						if(y.HasTag("IsArmor")) return 1;
						return ComparePrice(x, y);
					}
					catch(Exception ex)
					{
						Debug.LogError(ex.ToString());
						return 0;
					}
				});

				// rows starts at 1, and a new row begins when col reaches ColMax before a tile is
				// placed. Seven items with ColMax 3 give rows 3 and a final y of -100 - 630 =
				// -730, so ScrollMax is 730 - 157.5 = 572.5.
				int rows = 1;

				foreach (string item in Items)
				{
					if (col >= ColMax)
					{
						col = 0;
						y -= spacer;
						rows++;
					}
					this["BuildingPanel"].AddChild("Item:" + item, new BuyItemTileControl(item, ViewControlAnchor.TopLeft, new Vector3(64 + xSpacer * col, y, 200), "BUY", null, true, yScale));
					col++;
					iCount++;
				}

				((this["BuildingPanel"] as ViewPanel)).ScrollMin = 0;		
				
				(this["BuildingPanel"] as ViewPanel).ScrollMax = -y - spacer/2;
				// On small form factor, a list of more than one row gets 180 extra scroll range on
				// top of -y - spacer/2.
				if(Rules.IsSmallFormFactor() && rows > 1)
				{
					(this["BuildingPanel"] as ViewPanel).ScrollMax += 180;
				}
				// The title names the selected class, e.g. "Buy Warrior Gear". The class buttons
				// are shown and the bottom bar is sized to the same width CreateControls used.
				this["BuildingPanel"].Enable();
				SetTitleText("Buy " + Class + " Gear");
				PopulateClassButtons(true);

				float bbl = 313;
				float goldWidth = 600;
				if (Rules.IsSmallFormFactor())
				{
					goldWidth += 200;
					bbl += 100;
				}
				SizeBottomBar(goldWidth);

				// Each tile row becomes two grid rows, the tile and then its BuyButton, across
				// four columns: the tab column plus three tiles. With 4 items, rows is 2 and the
				// grid is 4x4. Items 0 to 2 fill grid rows 0 and 1; item 3 fills rows 2 and 3 in
				// column 1.
				string[,] NavGrid = new string[Math.Max(4, rows*2), 4];
				RightColumnDefault = null;
				int ix = 0;
				// Loop i covers items 3i to 3i+2, and cells whose item index is past the end stay
				// null. RightColumnDefault becomes the buy button of the first item.
				for(int i = 0; i < Math.Max(3, rows); i++)
				{
					NavGrid[i,0] = "@0,0";

					if(Items.Count > ix)
					{
						if(RightColumnDefault == null )
						{
							RightColumnDefault = "BuildingPanel,Item:" + Items[ix] + ",BuyButton";
						}
						NavGrid[i*2,1] = "BuildingPanel,Item:" + Items[ix];
					}
					if(Items.Count > ix)
					{
						NavGrid[i*2+1,1] = "BuildingPanel,Item:" + Items[ix] + ",BuyButton";
					}

					ix++;

					if(Items.Count > ix)
					{
						NavGrid[i*2,2] = "BuildingPanel,Item:" + Items[ix];
					}
					if(Items.Count > ix)
					{
						NavGrid[i*2+1,2] = "BuildingPanel,Item:" + Items[ix] + ",BuyButton";
					}

					ix++;

					if(Items.Count > ix)
					{
						NavGrid[i*2,3] = "BuildingPanel,Item:" + Items[ix];
					}
					if(Items.Count > ix)
					{
						NavGrid[i*2+1,3] = "BuildingPanel,Item:" + Items[ix] + ",BuyButton";
					}

					ix++;
				}

				// Column 0 of the first four grid rows is overwritten with the back and tab
				// buttons, replacing the "@0,0" written there by the loop.
				NavGrid[0,0] = "BackButton";
				NavGrid[1,0] = "Button:Skills";
				NavGrid[2,0] = "Button:Equipment";
				NavGrid[3,0] = "Button:Consumables";


				SetNavGrid(NavGrid);
				SelectDefault("Button:Equipment");
				// The scrollbar only appears when more than six tiles were added.
				if(iCount > 6) 
				{
					AddControl("Scrollbar", new ViewPanelScrollbar(this["BuildingPanel"] as ViewPanel, ViewControlAnchor.MidRight, new Vector3(-20, -20, -5), 600)).Enable();
				}
			}
			else
			{
				// Any tab other than Skills and Equipment hides the class buttons here.
				PopulateClassButtons(false);
			}

			// Consumables tab: same grid layout as Equipment, listing unlocked, unowned
			// consumables with no Class tag or Class "*".
			if(Tab == "Consumables")
			{
				int col = 0;
				float y = -100;
				float spacer = 315;
				int ColMax = 3;
				// ColMax is set to 2 for small form factor both here and in the block below.
				if(Rules.IsSmallFormFactor())
				{
					ColMax = 2;
				}
				float xSpacer = 260;
				float DisplayShimX = 38;
				float yScale = 1;

				if (Rules.IsSmallFormFactor())
				{
					ColMax = 2;
					xSpacer *= 1.5f;
					spacer *= 1.5f;	
					spacer += 30;
					yScale = 1.5f;
				}

				int iCount = 0;

				// Filtering failures are logged per item and the item is left out, so one bad
				// blueprint does not empty the list.
				List<string> Items = new List<string>();		
				foreach (string item in Rules.UnlockedItems)
				{
					try
					{				
						ActorBlueprint itemPart = ActorFactory.Factory.Blueprints[item];
						if (itemPart.HasTag("IsConsumable"))
						{
							if (!itemPart.HasTag("Class") || itemPart.GetTag("Class", string.Empty) == "*")
							{							
								if (!Rules.HasItem(item))
								{
									Items.Add(item);
								}
							}
						}
					}
					catch (System.Exception ex)
					{
						Debug.LogError(item + " exception: " + ex.ToString());
					}
				}				

				Items.Sort((string xx, string yy) => 
				{
					try
					{				
						ActorBlueprint x = ActorFactory.Factory.Blueprints[xx];
						ActorBlueprint y = ActorFactory.Factory.Blueprints[yy];
						if(x.HasTag("IsWeapon") && y.HasTag("IsWeapon"))
						{
							return ComparePrice(x, y);
						}
						if(x.HasTag("IsArmor") && y.HasTag("IsArmor"))
						{
							return ComparePrice(x, y);
						}
						if(x.HasTag("IsWeapon")) return -1;
						if(y.HasTag("IsWeapon")) return 1;
						if(x.HasTag("IsArmor")) return -1;
						if(y.HasTag("IsArmor")) return 1;
						return ComparePrice(x, y);
					}
					catch(Exception ex)
					{
						Debug.LogError(ex.ToString());
						return 0;
					}
				});

				int rows = 1;

				// The placement loop applies the filter again to each sorted item before adding
				// its tile. col, rows and iCount only advance for tiles actually placed.
				foreach (string item in Items)
				{
					try	{
					ActorBlueprint itemPart = ActorFactory.Factory.Blueprints[item];

					if (itemPart.HasTag("IsConsumable"))
					{
						if (!itemPart.HasTag("Class") || itemPart.GetTag("Class", string.Empty) == "*")
						{							
							if (!Rules.HasItem(item))
							{
								if (col >= ColMax)
								{
									col = 0;
									y -= spacer;
									rows++;
								}
								this["BuildingPanel"].AddChild("Item:" + item, new BuyItemTileControl(item, ViewControlAnchor.TopLeft, new Vector3(64 + xSpacer * col, y, 200), "BUY", null, true, yScale));
								col++;
								iCount++;							
							}
						}
					}
					}
					catch (System.Exception ex)
					{
						Debug.LogError(item + " exception: " + ex.ToString());
					}
				}

				

				((this["BuildingPanel"] as ViewPanel)).ScrollMin = 0;
				(this["BuildingPanel"] as ViewPanel).ScrollMax = -y - spacer/2;
				// ScrollMax is -y - spacer/2, plus 180 on small form factor when there is more
				// than one row.
				if(Rules.IsSmallFormFactor() && rows > 1)
				{
					(this["BuildingPanel"] as ViewPanel).ScrollMax += 180;
				}
				this["BuildingPanel"].Enable();
				SetTitleText("Buy Consumables");
				PopulateClassButtons(false);
				// The consumable sub-tab buttons are hidden on this tab as well, and the bottom
				// bar is collapsed.
				PopulateConsumableButtons(false);
				SizeBottomBar(0);


				// Same two-rows-per-tile grid as the Equipment tab, ending with the default
				// selection on the Consumables tab button.
				string[,] NavGrid = new string[Math.Max(4, rows*2), 4];
				RightColumnDefault = null;
				int ix = 0;
				for(int i = 0; i < Math.Max(3, rows); i++)
				{
					NavGrid[i,0] = "@0,0";

					if(Items.Count > ix)
					{
						if(RightColumnDefault == null )
						{
							RightColumnDefault = "BuildingPanel,Item:" + Items[ix] + ",BuyButton";
						}
						NavGrid[i*2,1] = "BuildingPanel,Item:" + Items[ix];
					}
					if(Items.Count > ix)
					{
						NavGrid[i*2+1,1] = "BuildingPanel,Item:" + Items[ix] + ",BuyButton";
					}

					ix++;

					if(Items.Count > ix)
					{
						NavGrid[i*2,2] = "BuildingPanel,Item:" + Items[ix];
					}
					if(Items.Count > ix)
					{
						NavGrid[i*2+1,2] = "BuildingPanel,Item:" + Items[ix] + ",BuyButton";
					}

					ix++;

					if(Items.Count > ix)
					{
						NavGrid[i*2,3] = "BuildingPanel,Item:" + Items[ix];
					}
					if(Items.Count > ix)
					{
						NavGrid[i*2+1,3] = "BuildingPanel,Item:" + Items[ix] + ",BuyButton";
					}

					ix++;
				}

				NavGrid[0,0] = "BackButton";
				NavGrid[1,0] = "Button:Skills";
				NavGrid[2,0] = "Button:Equipment";
				NavGrid[3,0] = "Button:Consumables";

				SetNavGrid(NavGrid);
				SelectDefault("Button:Consumables");
				if(iCount > 6) 
				{
					AddControl("Scrollbar", new ViewPanelScrollbar(this["BuildingPanel"] as ViewPanel, ViewControlAnchor.MidRight, new Vector3(-20, -20, -5), 600)).Enable();
				}
			}
			else
			{
				PopulateConsumableButtons(false);

			}

			// Buildings tab: bottom bar of width 500 with caps at ±262. PopulateBuildingButtons
			// fills the panel for the Building sub-tab.
			if(Tab == "Buildings")
			{
				SizeBottomBar(500);
				PopulateBuildingButtons(true);
			}
			else
			{
				PopulateBuildingButtons(false);

			}

			// Layout runs before the scroll reset, so Scroll works on the freshly placed children.
			InternalLayout();

			(this["BuildingPanel"] as ViewPanel).BeingScrolled = true;
			// The offset's y is reset to 0 and the panel nudged by 1, unless the caller passed
			// bStoreOffset or a purchase set bSkipNextScrollReset.
			if (!bStoreOffset && !bSkipNextScrollReset)
			{
				(this["BuildingPanel"] as ViewPanel).Offset = new Vector3((this["BuildingPanel"] as ViewPanel).Offset.x, 0);
				(this["BuildingPanel"] as ViewPanel).Scroll(0, 1);
			}
			// Cleared after every rebuild, so a purchase only preserves the scroll position once.
			bSkipNextScrollReset = false;
			(this["BuildingPanel"] as ViewPanel).Update();
		}

		/// <summary>
		/// The wheel amount is negated and scaled by 6. A ScrollDown command passes -32, giving
		/// Scroll(0, 192).
		/// </summary>
		public override void OnWheel(float Amount)
		{
			(this["BuildingPanel"] as ViewPanel).Scroll(0, -Amount * 6);
		}

		/// <summary>
		/// Overrides two grid moves and returns true to claim them. GridY 0 going East jumps to
		/// RightColumnDefault. GridY 1 going West selects the current tab's button: Tab "Equipment"
		/// selects "Button:Equipment". Other moves return false and are left to the grid.
		/// </summary>
		public override bool OnUINavigate(string Dir)
		{
			if (GridY == 0 && Dir == "East")
			{
				Select(RightColumnDefault);
				return true;
			}

			if (GridY == 1 && Dir == "West")
			{
				Select("Button:" + Tab);
				return true;
			}				

			return false;
		}

		/// <summary>
		/// Keeps a selected panel child in view; controls whose Parent is the view's own Panel are
		/// ignored.
		/// </summary>
		public override void AfterUINavigate()
		{
			if (CurrentlySelected != null && CurrentlySelected.Parent != Panel)
			{
				float Threshold = 200;
				float ThresholdTop = 200;
				if (Tab == "Equipment" || Tab == "Consumables")
				{
					ThresholdTop = 0;
				}
				// A child below y -384 scrolls by -y - 200. For example, y -500 gives Scroll(0,
				// 300).
				if (CurrentlySelected.Position.y < -384)
				{
					(this["BuildingPanel"] as ViewPanel).Scroll(0, -CurrentlySelected.Position.y - Threshold);
				}
				// A child above y 300 scrolls by -y + ThresholdTop. On Equipment or Consumables
				// ThresholdTop is 0, so y 400 gives Scroll(0, -400); other tabs scroll 200 less.
				if (CurrentlySelected.Position.y > 300)
				{
					(this["BuildingPanel"] as ViewPanel).Scroll(0, -CurrentlySelected.Position.y + ThresholdTop);
				}
			}
		}

		/// <summary>
		/// On the Equipment tab, Right Trigger or E moves one class forward and Left Trigger or Q
		/// one back, skipping locked classes. Changing class calls Populate and returns, which
		/// skips Accept handling and base.Update that frame.
		/// </summary>
		public override void Update()
		{
			if (Tab == "Equipment")
			{
				int Dir = 0;
				if (InputManager.GetInputDown("RightTrigger(H)") || Input.GetKeyDown(KeyCode.E))
				{
					Dir = 1;
				}
				else if (InputManager.GetInputDown("LeftTrigger(H)") || Input.GetKeyDown(KeyCode.Q))
				{
					Dir = -1;
				}
				// If Class is not in ClassOrder, FoundIt stays -1 and no cycling happens.
				int FoundIt = -1;
				for (int i = 0; i < ClassOrder.Length; ++i)
				{
					if (ClassOrder[i] == Class)
					{
						FoundIt = i;
						break;
					}
				}
				if (FoundIt != -1)
				{
					int Start = FoundIt;
					FoundIt += Dir;

					// The loop stops when it comes back to Start, so with no other class unlocked
					// nothing changes. With Dir 0, FoundIt equals Start and the loop never runs.
					// Tracing Dir 1 from "Wizard" (index 5): FoundIt becomes 6, wraps to 0, and
					// picks "Farmer" if it is unlocked.
					while ((FoundIt + ClassOrder.Length) % ClassOrder.Length != Start)
					{
						if (FoundIt < 0)
						{
							FoundIt = ClassOrder.Length - 1;
						}
						if (FoundIt >= ClassOrder.Length)
						{
							FoundIt = 0;
						}
						if (ClassManager.IsClassUnlocked(ClassOrder[FoundIt]))
						{
							Class = ClassOrder[FoundIt];
							Populate();
							return;
						}
						FoundIt += Dir;
					}
				}
			}

			// Accept runs the selected control's commands with their prefixes stripped.
			// "Command-PickTab:Skills" becomes "PickTab:Skills".
			if (InputManager.GetInputDown("Accept"))
			{
				// A selection with no SelectedCommand returns early, which also skips base.Update
				// this frame.
				if (CurrentlySelected.SelectedCommand == null) { return; }

				if (CurrentlySelected.InfoCommand != null)
				{
					// InfoCommand goes back to the selected control's own OnCommand, before
					// SelectedCommand is sent to this view.
					CurrentlySelected.OnCommand(CurrentlySelected.InfoCommand.Replace("TapCommand{nopunch}-", string.Empty).Replace("Command-", string.Empty).Replace("Command{nopunch}-", string.Empty));
				}
				if (CurrentlySelected.SelectedCommand != null)
				{
					OnCommand(CurrentlySelected.SelectedCommand.Replace("Command-", string.Empty).Replace("Command{nopunch}-", string.Empty));
				}
			}

			base.Update();
		}

		/// <summary>
		/// Commands are matched by substring, and the argument is taken after the first ':'. Checks
		/// run in order, and a branch without its own return falls through to later checks and
		/// finally returns false. Purchase, upgrade, ability, building and Back branches return
		/// true.
		/// </summary>
		public override bool OnCommand(string Command)
		{
			// While a spin is in progress, every command is claimed and dropped.
			if(bSpinning) { return true; }

			if (Command.Contains("ClickClass"))
			{
				string Name = Command.Split(':')[1];
				if (ClassManager.IsClassUnlocked(Name))
				{
					Class = Name;
					Populate();
				}
			}

			if (Command.Contains("ScrollDown"))
			{
				OnWheel(-32);
			}

			if (Command.Contains("ScrollUp"))
			{
				OnWheel(32);
			}		

			// Unlocking spends the blueprint's StockPrice and registers the consumable with count
			// 0. Populate(true) then rebuilds while keeping the scroll.
			if(Command.Contains("UnlockConsumable"))
			{
				string Name = Command.Split(':')[1];
				string Cost = ActorFactory.Factory.Blueprints[Name].GetTag("StockPrice", string.Empty);
				if(Rules.CheckResources(Cost))
				{
					Rules.UseResources(Cost);
					SoundManager.PlaySound("SlotWin");
					string[] parts = Command.Split(':');
					Rules.AddConsumable(parts[1], 0);
					ViewEffects.FloatingBannerText("You can now purchase " + parts[1] + "s at the shop!", Color.white, Color.white);
					MetricsManager.LogEvent("Purchase:Slot:" + parts[1]);
					Populate(true);
				}
			}

			// Resources are checked before the confirmation dialog, and spent only in the Yes
			// callback. That callback also adds one consumable and sets the flag so the next
			// Populate keeps the scroll.
			if(Command.Contains("BuyConsumable:"))
			{				
				string consumable = Command.Split(':')[1];
				string Cost = ActorFactory.Factory.Blueprints[Command.Split(':')[1]].GetTag("StorePrice", string.Empty);

				if(Rules.CheckResources(Cost))
				{
					ViewGenericYesNo.Show("Confirm Purchase", "Do you want to buy " + ActorFactory.Factory.Blueprints[Command.Split(':')[1]].GetTag("DisplayName", string.Empty) + " for " + Rules.ReadableCost(Cost) + "?", () =>
					{
						bSkipNextScrollReset = true;
						Rules.AddConsumable(consumable, 1);
						Rules.UseResources(Cost);

						SoundManager.PlaySound("Coin");
					});
				}

				return true;
			}
			// The item's StorePrice goes through Rules.AdjustGoldCost and is rebuilt as a Gold
			// cost. A tag "Gold:400" becomes "Gold:" plus the adjusted 400. The tag must contain
			// ':' and an integer, or Convert or Split throws.
			if (Command.Contains("BuyItem:"))
			{
				string Item = Command.Split(':')[1];
				string Cost = ActorFactory.Factory.Blueprints[Command.Split(':')[1]].GetTag("StorePrice", string.Empty);
				Cost = "Gold:" + Rules.AdjustGoldCost(Convert.ToInt32(Cost.Split(':')[1]));
				if (Rules.CheckResources(Cost))
				{
					ViewGenericYesNo.Show("Confirm Purchase", "Do you want to buy " + ActorFactory.Factory.Blueprints[Command.Split(':')[1]].GetTag("DisplayName", string.Empty) + " for " + Rules.ReadableCost(Cost) + "?", () => 
					{
						bSkipNextScrollReset = true;
						Rules.AddItem(Item);
						Rules.UseResources(Cost);

						SoundManager.PlaySound("Coin");
					});
				}

				return true;
			}
			// The Pick commands store their argument in the matching static field and rebuild; the
			// checks after them still run.
			if (Command.Contains("PickTab"))
			{
				Tab = Command.Split(':')[1];
				Populate();
			}
			
			if(Command.Contains("PickConsumable"))
			{
				Consumable = Command.Split(':')[1];
				Populate();
			}

			if(Command.Contains("PickGamble"))
			{
				Gamble = Command.Split(':')[1];
				Populate();
			}

			if(Command.Contains("PickBuilding"))
			{
				Building = Command.Split(':')[1];
				Populate();
			}

			// SpinGold needs at least 100 gold and deducts it before rolling. A Roll of 66 or less
			// takes one of ten results from a second roll of 1 to 10. The bands 67–76, 77–86,
			// 87–96 and above 96 each map to one fixed result.
			if (Command == "SpinGold")
			{
				if (bSpinning) return true;
				if(Rules.GetResource("Gold") >= 100)
				{
					bSpinning = true;

					Rules.AddResource("Gold", -100);

					Roll = Rules.Random(1, 100);

					if(Roll <= 66)
					{
						int which = Rules.Random(1, 10);
						if(which == 1)
						{
							Result = "sjg";
						}

						if(which == 2)
						{
							Result = "sgf";
						}

						if(which == 3)
						{
							Result = "ssf";
						}

						if(which == 4)
						{
							Result = "jjf";
						}

						if(which == 5)
						{
							Result = "bbs";
						}

						if(which == 6)
						{
							Result = "ggs";
						}

						if(which == 7)
						{
							Result = "gsj";
						}

						if(which == 8)
						{
							Result = "yys";
						}
						
						if(which == 9)
						{
							Result =  "ysj";
						}

						if(which == 10)
						{
							Result = "bjs";
						}
					}
					else if(Roll <= 76)
					{
						Result = "fff";
					}
					else if(Roll <= 86)
					{
						Result = "sss";
					}
					else if(Roll <= 96)
					{
						Result = "yyy";
					}
					else
					{
						Result = "bbb";
					}

					// The timer and stage are reset, the three result images are removed, and
					// three spin images are added to the panel at x 150, 300 and 450.
					SoundManager.PlaySound("SlotLose");

					SpinTime = 0;
					SpinStage = 0;

					this["BuildingPanel"].DestroyControl("Slot1Result");
					this["BuildingPanel"].DestroyControl("Slot2Result");
					this["BuildingPanel"].DestroyControl("Slot3Result");

					this["BuildingPanel"].AddChild("Slot1Spin", new ViewImage("TownBaseAtlas1,slotspin", ViewControlAnchor.TopLeft, new Vector3(150, -100, -2)));
					this["BuildingPanel"].AddChild("Slot2Spin", new ViewImage("TownBaseAtlas1,slotspin", ViewControlAnchor.TopLeft, new Vector3(300, -100, -2)));
					this["BuildingPanel"].AddChild("Slot3Spin", new ViewImage("TownBaseAtlas1,slotspin", ViewControlAnchor.TopLeft, new Vector3(450, -100, -2)));

					this["BuildingPanel"].Enable();
					InternalLayout();

					MetricsManager.LogEvent("Purchase:Slot:" + Result);
				}
			}

			// Upgrade levels run from 0 to 5. The price is BuyHeroUpgradeControl.Costs at the
			// current level, so level 2 costs Costs[2]. At level 5 nothing happens, but the
			// command still returns true.
			if(Command.Contains("BuyUpgradeClicked"))
			{
				string upgrade = Command.Split(':')[1];
				if(Rules.GetUpgradeLevel(upgrade) < 5)
				{
					if(Rules.CheckResources("Gold:" + BuyHeroUpgradeControl.Costs[Rules.GetUpgradeLevel(upgrade)]))
					{
						SoundManager.PlaySound("Win");
						Rules.UseResources("Gold:" + BuyHeroUpgradeControl.Costs[Rules.GetUpgradeLevel(upgrade)]);
						Rules.SetUpgradeLevel(upgrade, Rules.GetUpgradeLevel(upgrade) + 1);
						ViewEffects.FloatingBannerText("Boosted to Level " + Rules.GetUpgradeLevel(upgrade) + "!");
						Populate(true);
					}
					else
					{
						SoundManager.PlaySound("Lose");
					}
				}

				return true;
			}

			// Hands the ability, whether it is being bought (true when not yet owned), this view's
			// ID and the class's building to BuyAbilityView through static fields, then switches
			// to it.
			if(Command.Contains("BuyAbilityClicked"))
			{
				string ability = Command.Split(':')[1];

				BuyAbilityView.AbilityID = ability;
				BuyAbilityView.bBuying = !ClassManager.HasAbility(ability);
				BuyAbilityView.LastScreen = ViewID;
				BuyAbilityView.BuildingID = ClassManager.GetBuildingForClass(ShopView.Class);

				Manager.SetView("BuyAbility");

				return true;
			}

			// An exact "BuyWeapon" needs at least one unowned class weapon and 10 jewels. A random
			// weapon is rolled before the jewels are deducted.
			if (Command == "BuyWeapon" && !HasAllWeapons(Class) && Rules.CheckResources("Jewel:10"))
			{
				MetricsManager.LogEvent("Purchase:Weapon:" + Class);

				AdventureController.RollRandomItem(Class, "Weapon");
				Rules.AddResource("Jewel", -10);

				Populate(true);
			}

			// Switches to the Town view first, then fires OnClickBuilding on the "Build"+ID plot.
			// The command returns true even when no such plot exists.
			if(Command.Contains("BuyBuilding"))
			{
				string buildingID = Command.Split(':')[1];

				if(TownController.Instance.FindBuilding("Build" + buildingID) != null)
				{
					ViewManager.Manager.SetView("Town");
					TownController.Instance.FindBuilding("Build" + buildingID).GetPart<QualeVel.Parts.PlotSlot>().FireEvent(new ActorEvent("OnClickBuilding"));
				}

				return true;
			}

			// Same as BuyWeapon, using the class's armor list.
			if (Command == "BuyArmor" && !HasAllArmors(Class) && Rules.CheckResources("Jewel:10"))
			{
				MetricsManager.LogEvent("Purchase:Armor:" + Class);

				AdventureController.RollRandomItem(Class, "Armor");
				Rules.AddResource("Jewel", -10);

				Populate(true);
			}

			// Returns to whatever view WorldmapView.BackTo names.
			if (Command == "Back")
			{
				Manager.SetView(WorldmapView.BackTo);
				return true;
			}
			return false;
		}
	}
}
