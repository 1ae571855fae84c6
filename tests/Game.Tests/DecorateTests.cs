/*
 * Drives the town's Decorate, PlaceBuilding, PlotDialog and BuildingDetails views through a
 * scripted Session the way a player would, then checks the map, the saved gamestate and what
 * "show" reports. Town seeds the save before the scene loads. Cell and On each move the camera and
 * render one frame before turning a map cell or an actor's sprite into a "tapat" command, so each
 * must run just before the tap it builds. Map, MainCamera and Decorate read live singletons and
 * are only usable while a Session is open.
 */
using System;
using System.Linq;
using QualeVel;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class DecorateTests
	{
		// A saved town with no chat pending: the farm, a cottage and the forge's plot, nothing else in the way.
		static Session Town(Action _Setup = null)
		{
			return Session.Town(() =>
			{
				Rules.SetGamestateInt("TownTutorialStage", 5);
				Rules.SetGamestateString("Buildings", "10.26.Farm.F1,7.28.Cottage.C1,5.16.BuildForge.P1,");
				if (_Setup != null)
				{
					_Setup();
				}
			});
		}

		static TownMap Map
		{
			get { return TownController.Instance.Map; }
		}

		static Camera MainCamera
		{
			get { return GameObject.Find("Main Camera").GetComponent<Camera>(); }
		}

		static ViewDecorate Decorate
		{
			get { return ViewManager.Manager["Decorate"] as ViewDecorate; }
		}

		// The player pans the town until the cell is in the middle of the screen; returns the tap on it.
		static string Cell(Session _s, int _x, int _y)
		{
			Vector3 Center = Map.GetCell(_x, _y).Center;
			// The camera is centred on the cell first so the tap always lands on screen, whichever
			// cell is asked for.
			MainCamera.transform.position = new Vector3(Center.x, Center.y, MainCamera.transform.position.z);
			// One frame lets the camera move take effect before WorldToScreenPoint is read; the
			// point is then truncated to whole pixels.
			_s.Run("frames 1");
			Vector3 P = MainCamera.WorldToScreenPoint(Center);
			return string.Format("tapat {0} {1}", (int)P.x, (int)P.y);
		}

		// A tap on the middle of the actor's image.
		static string On(Session _s, Actor _A)
		{
			_A.CenterCamera();
			_s.Run("frames 1");
			// Only bone 0's sprite is measured. Its bounding rect is an offset from the sprite's
			// transform, so the middle is position plus (x + width/2, y + height/2).
			exSprite Sprite = _A.pPhysics.Skeleton.Bones[0].BoneObject.GetComponent<exSprite>();
			Rect r = Sprite.boundingRect;
			Vector3 P = MainCamera.WorldToScreenPoint(Sprite.transform.position + new Vector3(r.x + r.width / 2, r.y + r.height / 2, 0));
			return string.Format("tapat {0} {1}", (int)P.x, (int)P.y);
		}

		static Actor Only(string _Blueprint)
		{
			// Single throws unless exactly one building has this blueprint, so it also checks that
			// no duplicate was made.
			return Map.BuildingsByID.Values.Single(a => a.Blueprint == _Blueprint);
		}

		static string At(Actor _A)
		{
			// Formats the cell as "x,y" so it can be compared with expected strings such as
			// "17,47".
			return _A.CurrentCell.x + "," + _A.CurrentCell.y;
		}

		[Fact]
		public void ABuildingPlacedFromTheBuildTabMovesByTapKeyAndDragAndIsKeptOnOk()
		{
			using (Session s = Town())
			{
				// The Build tab lists only Farm and Cottage, in that order. One ScrollRight brings
				// the cottage into view, and the next tap on an empty cell starts placing it.
				s.Run("tap Town", "tap Decorate", "tap PickTab:Build");
				Assert.Equal(new[] { "Farm", "Cottage" }, Decorate.DecorationList.Select(d => d.Name).ToArray());
				s.Run("tap ScrollRight");
				Assert.Contains("\"Cottage\"", s.Run("show"));

				s.Run(Cell(s, 15, 40));
				Assert.Equal("PlaceBuilding", s.View);
				// The new cottage is the one whose ID isn't the saved C1.
				Actor Cottage = Map.BuildingsByID.Values.Single(a => a.Blueprint == "Cottage" && a.ID != "C1");
				// The tap moves the ghost to 16,44 and RightArrow nudges it. The drag starts from
				// 16,45, where the key is expected to leave it, and ends at 17,47, which OK then
				// keeps.
				s.Run(Cell(s, 16, 44));
				s.Run("key RightArrow", "frames 1");
				Vector3 From = MainCamera.WorldToScreenPoint(Map.GetCell(16, 45).Center);
				Vector3 To = MainCamera.WorldToScreenPoint(Map.GetCell(17, 47).Center);
				s.Run(string.Format("drag {0} {1} {2} {3}", (int)From.x, (int)From.y, (int)To.x, (int)To.y));
				s.Run("tap BuildOk");

				Assert.Equal("Decorate", s.View);
				Assert.Equal("17,47", At(Cottage));
				Assert.Same(Cottage, Map.GetCell(17, 47).Building);
				Assert.Null(Map.GetCell(15, 40).Building);
				// The save holds the final cell, not the first tap at 15,40.
				Assert.Contains("17.47.Cottage." + Cottage.ID + ",", Rules.GetGamestateString("Buildings"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void CancelRemovesTheNewDecorationAndBlockedTilesAreRefused()
		{
			using (Session s = Town())
			{
				s.Run("tap Town", "tap Decorate");
				// With no tab picked, the list opens on Spruce, so the first tap on an empty cell
				// places one.
				Assert.Equal("Spruce", Decorate.DecorationList[0].Name);
				s.Run(Cell(s, 15, 40));
				Assert.Equal("PlaceBuilding", s.View);
				// Cancel must take the unplaced decoration off both the map and the save.
				s.Run("tap BuildCancel", "frames 1");
				Assert.Equal("Decorate", s.View);
				Assert.DoesNotContain("Spruce", Rules.GetGamestateString("Buildings"));
				Assert.Null(TownController.Instance.FindBuilding("Spruce"));

				// In the river
				s.Run(Cell(s, 10, 21));
				// A refused tile leaves the view on Decorate and shows the refusal text instead of
				// opening PlaceBuilding.
				Assert.Equal("Decorate", s.View);
				Assert.Contains("\"Something's in the way.\"", s.Run("show"));
				Assert.Null(TownController.Instance.FindBuilding("Spruce"));

				// Onto the farm
				s.Run("tap PickTab:Build", "tap ScrollRight");
				s.Run(Cell(s, 15, 40));
				// Moving the new cottage onto the farm's cell and pressing OK is refused: the view
				// stays PlaceBuilding and the cottage keeps 15,40.
				s.Run(Cell(s, 10, 27), "tap BuildOk");
				Assert.Equal("PlaceBuilding", s.View);
				Assert.Equal("15,40", At(Map.BuildingsByID.Values.Single(a => a.Blueprint == "Cottage" && a.ID != "C1")));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void TheRoadTabPaintsTheGroundAndSavesIt()
		{
			using (Session s = Town())
			{
				// Four ScrollRight taps on the Road tab bring Clay Path into view. The next cell
				// tap paints straight away, with no PlaceBuilding step.
				s.Run("tap Town", "tap Decorate", "tap PickTab:Road", "tap ScrollRight", "tap ScrollRight", "tap ScrollRight", "tap ScrollRight");
				Assert.Contains("\"Clay Path\"", s.Run("show"));
				s.Run(Cell(s, 15, 40));
				// The paint is checked three ways: the map tile, the cell's Floor, and the saved
				// TownGround string. That string is read as rows of 30, so 15,40 is index 40*30+15
				// = 1215.
				Assert.Equal('5', Map.GetGroundTileAt(15, 40));
				Assert.Equal(4, Map.GetCell(15, 40).Floor);
				Assert.Equal('5', Rules.GetGamestateString("TownGround")[40 * 30 + 15]);
				Assert.Equal("Decorate", s.View);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void TheDecoratePieMenuUpgradesDowngradesMovesAndDeletes()
		{
			using (Session s = Town())
			{
				s.Run("tap Town", "tap Decorate");
				Actor Farm = Map.BuildingsByID["F1"];
				s.Run(On(s, Farm));
				// A level 1 farm's menu offers Move and Upgrade but neither Downgrade nor Delete.
				string Shown = s.Run("show");
				Assert.Contains("TapCommand-Command:MoveBuilding=F1", Shown);
				Assert.Contains("TapCommand-Command:UpgradeBuilding=F1", Shown);
				Assert.DoesNotContain("DowngradeBuilding", Shown);
				Assert.DoesNotContain("DeleteBuilding", Shown);

				// Upgrading raises Level_Farm from its default of 1 to 2 and adds the first
				// overlay bone but not the second.
				s.Run("tap Command:UpgradeBuilding=F1");
				Assert.Equal(2, Rules.GetGamestateInt("Level_Farm", 1));
				Assert.True(Farm.pPhysics.Skeleton.HasNamedBone("UpgradeOverlay1"));
				Assert.False(Farm.pPhysics.Skeleton.HasNamedBone("UpgradeOverlay2"));

				// A second tap on the farm reopens its menu, now with Downgrade; the cottage's menu offers Delete
				s.Run(On(s, Farm), "tap Command:DowngradeBuilding=F1");
				Assert.Equal(1, Rules.GetGamestateInt("Level_Farm", 1));
				Assert.False(Farm.pPhysics.Skeleton.HasNamedBone("UpgradeOverlay1"));
				Actor Cottage = Map.BuildingsByID["C1"];
				s.Run(On(s, Cottage));
				Assert.Contains("TapCommand-Command:DeleteBuilding=C1", s.Run("show"));

				// Move reuses the PlaceBuilding view; after OK, the old cell 7,28 must be empty.
				s.Run(On(s, Cottage), "tap Command:MoveBuilding=C1");
				Assert.Equal("PlaceBuilding", s.View);
				s.Run(Cell(s, 15, 40), "tap BuildOk");
				Assert.Equal("15,40", At(Cottage));
				Assert.Null(Map.GetCell(7, 28).Building);

				// The frame after Delete lets the removal finish before the map, the save and
				// FindBuilding are checked.
				s.Run(On(s, Cottage), "tap Command:DeleteBuilding=C1", "frames 1");
				Assert.Null(TownController.Instance.FindBuilding("Cottage"));
				Assert.DoesNotContain("C1", Rules.GetGamestateString("Buildings"));
				Assert.Null(Map.GetCell(15, 40).Building);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void BuildOnAPlotPaysItsCostAndPutsItsBuildingUnderConstruction()
		{
			// Gold starts at 1000, so paying the forge's 500 leaves the 500 checked later.
			using (Session s = Town(() => Rules.SetResource("Gold", 1000)))
			{
				s.Run("tap Town");
				s.Run(On(s, Map.BuildingsByID["P1"]));
				Assert.Equal("PlotDialog", s.View);
				string Shown = s.Run("show");
				Assert.Contains("\"Build a Forge\"", Shown);
				Assert.Contains("\"Warriors train at the forge.\"", Shown);
				Assert.Contains("\"500\"", Shown);
				// The dialog's building picture is checked by walking the view tree down to the
				// ButtonFace sprite's name.
				Assert.Equal("forge", ViewManager.Manager["PlotDialog"]["DialogBackground"]["BuildingBackground"]["Building"].Elements["ButtonFace"].GetComponent<SpriteInfo>().Sprite);

				s.Run("tap Start", "frames 1");
				Assert.Equal("Town", s.View);
				Assert.Equal(500, Rules.GetResource("Gold"));
				// Start replaces the BuildForge plot with a Forge on the same cell, 5,16. The
				// Forge is still under construction and leaves U_Class_Warrior at 0.
				Assert.Null(TownController.Instance.FindBuilding("BuildForge"));
				Actor Forge = Only("Forge");
				Assert.Equal("5,16", At(Forge));
				Assert.Same(Forge, Map.GetCell(5, 16).Building);
				Assert.True(Rules.BuildingBeingBuilt(Forge.ID));
				Assert.Equal(0, Rules.GetGamestateInt("U_Class_Warrior", 0));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void BuildWithoutTheGoldIsRefused()
		{
			// 100 gold is short of the 500 cost, so the plot stays and no gold is taken.
			using (Session s = Town(() => Rules.SetResource("Gold", 100)))
			{
				s.Run("tap Town");
				s.Run(On(s, Map.BuildingsByID["P1"]), "tap Start");
				Assert.Contains("You don't have enough gold.", s.Run("show"));
				Assert.NotNull(TownController.Instance.FindBuilding("BuildForge"));
				Assert.Null(TownController.Instance.FindBuilding("Forge"));
				Assert.Equal(100, Rules.GetResource("Gold"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void ABuildingUnderConstructionShowsItsProgressAndATapFinishesItWhenTheTimeIsUp()
		{
			using (Session s = Town(() =>
			{
				// The setup replaces the default buildings with the farm and a Trader B7. BCTimes
				// stores B7's construction end as DateTime ticks, 30 minutes ahead.
				Rules.SetGamestateString("Buildings", "10.26.Farm.F1,20.28.Trader.B7,");
				Rules.SetGamestateString("BCTimes", "B7=" + (DateTime.Now + TimeSpan.FromMinutes(30)).Ticks);
			}))
			{
				s.Run("tap Town", "frames 2");
				Actor Trader = Map.BuildingsByID["B7"];
				Assert.True(Trader.HasPart("BuildProgressBar"));
				// The pattern accepts 0:29 or 0:30 because time passes between setup and show.
				Assert.Matches("\"0:(29|30):\\d\\d\"", s.Run("show"));

				// A tap while time remains neither finishes the building nor opens a pie menu.
				s.Run(On(s, Trader));
				Assert.True(Rules.BuildingBeingBuilt("B7"));
				Assert.False(PieMenuManager.Instance.ShowingMenu());

				// Moving the end one second into the past makes the next tap finish B7. The
				// progress bar goes, Count_Trader and U_Tower reach 1, and the sprite's tint is
				// opaque white again.
				Rules.SetBuildingConstructionEnd("B7", DateTime.Now - TimeSpan.FromSeconds(1));
				s.Run(On(s, Trader), "frames 2");
				Assert.False(Rules.BuildingBeingBuilt("B7"));
				Assert.False(Trader.HasPart("BuildProgressBar"));
				Assert.Equal(1, Rules.GetGamestateInt("Count_Trader", 0));
				Assert.Equal(1, Rules.GetGamestateInt("U_Tower", 0));
				Assert.Equal(new Color(1, 1, 1, 1), Trader.pPhysics.Skeleton.Bones[0].BoneObject.GetComponent<exSprite>().color);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void BuildingDetailsShowTheBuildingsAbilitiesFromTheData()
		{
			using (Session s = Town())
			{
				s.Run("tap Town");
				// The farm's pie menu carries the BuildingDetail command. ViewAbility:2 then shows
				// that ability's name and text.
				s.Run(On(s, Map.BuildingsByID["F1"]), "tap Command:BuildingDetail-FarmUpgrade");
				Assert.Equal("BuildingDetails", s.View);
				s.Run("tap ViewAbility:2");
				string Shown = s.Run("show");
				Assert.Contains("\"Pumpkin Patch\"", Shown);
				Assert.Contains("Grow the pumpkins", Shown);
				Assert.Empty(EngineHost.Exceptions);
			}
		}
	}
}
