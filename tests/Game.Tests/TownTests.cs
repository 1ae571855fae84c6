/*
 * Drives a running town through scripted taps, drags, pinches, key presses and frame steps on a
 * Session, then checks views, chat IDs, camera values, the building map and the saved game state.
 * Most tests open the town with a setup delegate that writes game state first, such as a tutorial
 * stage, resources, active quests or a saved layout, and the assertions show that the town was
 * built from it. Small helpers return the chat view, the main camera and the town map, and they
 * tap an actor on screen or make a villager show a thought bubble. Nearly every test ends by
 * requiring EngineHost.Exceptions to be empty, so an engine exception anywhere in the run fails
 * it.
 */
using System.Linq;
using QualeVel;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class TownTests
	{
		// Past the first town chats, waiting for the Mossy Woods to be won: no chat opens by itself.
		static void QuietTown()
		{
			Rules.SetGamestateInt("TownTutorialStage", 5);
		}

		/// <summary>
		/// The "Chat" view as a ViewChat, or null if that view is of another type; it is read again
		/// on each access, so it follows whichever chat is open.
		/// </summary>
		static ViewChat Chat
		{
			get { return ViewManager.Manager["Chat"] as ViewChat; }
		}

		/// <summary>
		/// With no setup the intro runs: chat Quest0-0 on the Town scene, then the world map, then
		/// chat Quest0-1 two frames after tapping Town, and finally the town at tutorial stage 2.
		/// </summary>
		[Fact]
		public void ANewTownOpensOnTheWorldMapWithTheFirstChatsAndMapReturnsToTheTown()
		{
			using (Session s = Session.Town())
			{
				Assert.Equal("Town", s.Game.Scene);
				Assert.Equal("Chat", s.View);
				Assert.Equal("Quest0-0", Chat.ChatID);
				s.Run("tap Skip");
				Assert.Equal("WorldMap", s.View);
				s.Run("tap Town", "frames 2");
				Assert.Equal("Quest0-1", Chat.ChatID);
				s.Run("tap Skip");
				Assert.Equal("Town", s.View);
				Assert.Equal(2, TownController.Instance.TutorialStage);
				Assert.Empty(EngineHost.Exceptions);
			}
		}
			/// <summary>
			/// Looked up by name on every access, so each read gets the camera as it is now.
			/// </summary>
			static Camera MainCamera
		{
			get { return GameObject.Find("Main Camera").GetComponent<Camera>(); }
		}

		[Fact]
		public void DragPansAndPinchZoomsTheTownCameraWithinTheMap()
		{
			using (Session s = Session.Town(QuietTown))
			{
				s.Run("tap Town");
				Vector3 Start = MainCamera.transform.position;
				// The finger moves by (-100, -50) and the camera moves by (+100, +50), so the
				// camera follows the drag in the opposite direction.
				s.Run("drag 500 400 400 350");
				Assert.Equal(Start + new Vector3(100, 50, 0), MainCamera.transform.position);
				// Two long drags are more than the camera can travel, so x stops at the limit,
				// written here as 1824 - 512.
				s.Run("drag 900 400 100 400", "drag 900 400 100 400");
				Assert.Equal(1824f - 512f, MainCamera.transform.position.x);
				// The pinch amount sets orthographicSize; the big pinches in each direction end at
				// 192 and 384, which bound the zoom.
				s.Run("pinch 50");
				Assert.Equal(334f, MainCamera.orthographicSize);
				s.Run("pinch 500");
				Assert.Equal(192f, MainCamera.orthographicSize);
				s.Run("pinch -1000");
				Assert.Equal(384f, MainCamera.orthographicSize);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		/// <summary>
		/// No "tap Town" here, so the world map is still showing and the same drag must leave the
		/// camera where it was.
		/// </summary>
		[Fact]
		public void DragOnTheWorldMapLeavesTheTownCameraAlone()
		{
			using (Session s = Session.Town(QuietTown))
			{
				Vector3 Start = MainCamera.transform.position;
				s.Run("drag 500 400 400 350");
				Assert.Equal(Start, MainCamera.transform.position);
			}
		}

		[Fact]
		public void TownButtonsSwitchViewsAndTheBarShowsGoldAndJewels()
		{
			// Gold and jewels are set before the town loads, so the bar has to show 1234 and 7
			// straight away.
			using (Session s = Session.Town(() => { QuietTown(); Rules.SetResource("Gold", 1234); Rules.SetResource("Jewel", 7); }))
			{
				// The 120 frames give the bar time to show its values before the "show" listing is
				// read.
				s.Run("tap Town", "frames 120");
				string Shown = s.Run("show");
				Assert.Contains("\"1234\"", Shown);
				Assert.Contains("\"7\"", Shown);
				// Each pair is a button and the view it opens; Settings opens the view named
				// "System".
				foreach (string[] Pair in new[] { new[] { "Shop", "Shop" }, new[] { "Storage", "Storage" }, new[] { "Quests", "Quests" }, new[] { "Decorate", "Decorate" }, new[] { "Settings", "System" }, new[] { "Map", "WorldMap" } })
				{
					s.Run("tap " + Pair[0]);
					Assert.Equal(Pair[1], s.View);
					// Goes back to the town view directly, so the next button is tapped from the
					// town and not from the view just opened.
					ViewManager.Manager.SetView("Town");
				}
				Assert.Empty(EngineHost.Exceptions);
			}
		}
			/// <summary>
			/// Read through TownController.Instance each time, so it is always the map of the town
			/// that is running now.
			/// </summary>
			static TownMap Map
		{
			get { return TownController.Instance.Map; }
		}

		// Every cell of the actor's footprint points back at it.
		static bool OwnsItsFootprint(Actor _A)
		{
			// GetIsoBlock gives the cells of the footprint that starts at the actor's cell; All is
			// true on an empty footprint.
			return ((TownCell)_A.CurrentCell).GetIsoBlock(_A.IsoX, _A.IsoY).All(c => c.Building == _A);
		}

		[Fact]
		public void ANewTownIsGeneratedAndSaved()
		{
			using (Session s = Session.Town(QuietTown))
			{
				// Each of these blueprints has to be placed in a new town and listed in the
				// "Buildings" save string as "x.y.Blueprint.ID,".
				foreach (string Blueprint in new[] { "Farm", "Cottage", "BuildForge", "BuildWoodmill", "BuildInn", "BuildTower", "BuildMansion", "BuildTrader" })
				{
					Actor A = TownController.Instance.FindBuilding(Blueprint);
					Assert.True(OwnsItsFootprint(A), Blueprint);
					Assert.Contains(A.CurrentCell.x + "." + A.CurrentCell.y + "." + Blueprint + "." + A.ID + ",", Rules.GetGamestateString("Buildings"));
				}
				// The farm's origin cell in a newly made town is (10, 26).
				Assert.Equal(new Vector2(10, 26), new Vector2(TownController.Instance.FindBuilding("Farm").CurrentCell.x, TownController.Instance.FindBuilding("Farm").CurrentCell.y));
				Assert.NotEmpty(TownController.Instance.BuildingMap["Tree"]);
				Assert.NotNull(TownController.Instance.FindBuilding("Rock1"));
				// Each saved entry ends with a comma, so Split gives one empty item at the end;
				// "a,b," splits into 3 items, which is 2 buildings.
				Assert.Equal(Map.BuildingsByID.Count, Rules.GetGamestateString("Buildings").Split(',').Length - 1);
				// The ground is saved as one string of 30 * 60 = 1800 characters.
				Assert.Equal(30 * 60, Rules.GetGamestateString("TownGround").Length);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void ASavedTownIsRebuiltFromItsBuildingsAndGround()
		{
			// The saved layout has only a farm and a forge plot, and every ground tile is '5'; the
			// town has to be rebuilt from this and not made fresh.
			using (Session s = Session.Town(() =>
			{
				QuietTown();
				Rules.SetGamestateString("Buildings", "10.26.Farm.F1,5.16.BuildForge.P1,");
				Rules.SetGamestateString("TownGround", new string('5', 30 * 60));
			}))
			{
				// Only the two saved IDs exist, so nothing else was generated beside them, for
				// example no cottage.
				Assert.Equal(new[] { "F1", "P1" }, Map.BuildingsByID.Keys.OrderBy(k => k).ToArray());
				Assert.Equal("F1", TownController.Instance.FindBuilding("Farm").ID);
				Assert.Null(TownController.Instance.FindBuilding("Cottage"));
				Assert.Equal(10, Map.BuildingsByID["F1"].CurrentCell.x);
				// The ground tile comes from the saved string, and a '5' tile gives floor 4 on
				// that cell.
				Assert.Equal('5', Map.GetGroundTileAt(3, 40));
				Assert.Equal(4, Map.GetCell(3, 40).Floor);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void PlacingAndRemovingABuildingUpdatesTheMapAndTheSave()
		{
			using (Session s = Session.Town(QuietTown))
			{
				// BuildBuilding returns the new building's ID, which keys BuildingsByID and shows
				// up in the save entry.
				string ID = TownController.Instance.BuildBuilding("Forge", 20, 44);
				Actor Forge = Map.BuildingsByID[ID];
				Assert.Same(Forge, TownController.Instance.FindBuilding("Forge"));
				Assert.True(OwnsItsFootprint(Forge));
				// The cell (21, 47) is not the origin (20, 44), so the footprint covers more than
				// one cell and all of them point at the forge.
				Assert.Same(Forge, Map.GetCell(21, 47).Building);
				Assert.Contains("20.44.Forge." + ID + ",", Rules.GetGamestateString("Buildings"));
				// Destroy has to undo all of it: the ID entry, the lookup by blueprint, the cell
				// owner and the save entry.
				Forge.Destroy();
				Assert.False(Map.BuildingsByID.ContainsKey(ID));
				Assert.Null(TownController.Instance.FindBuilding("Forge"));
				Assert.Null(Map.GetCell(20, 44).Building);
				Assert.DoesNotContain(ID, Rules.GetGamestateString("Buildings"));
			}
		}
			// Taps the middle of the actor's first bone, as a player taps it on the screen.
		static void TapActor(Session _s, Actor _A)
		{
			// The bone sprite's boundingRect is taken as an offset from the sprite's position, so
			// adding the rect's middle gives the world point at the centre of the sprite.
			exSprite Sprite = _A.pPhysics.Skeleton.Bones[0].BoneObject.GetComponent<exSprite>();
			Rect r = Sprite.boundingRect;
			Vector3 Screen = MainCamera.WorldToScreenPoint(Sprite.transform.position + new Vector3(r.x + r.width / 2, r.y + r.height / 2, 0));
			// InvariantCulture writes the decimals with '.', so the command text is the same
			// whatever the machine's locale.
			_s.Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "tapat {0} {1}", Screen.x, Screen.y));
		}

		[Fact]
		public void TappingTheFarmOpensItsPieMenuAndInfoShowsTheBuilding()
		{
			using (Session s = Session.Town(QuietTown))
			{
				s.Run("tap Town");
				Actor Farm = TownController.Instance.FindBuilding("Farm");
				TapActor(s, Farm);
				// The tap records the farm as the actor whose menu is open and opens its pie menu.
				Assert.Same(Farm, TownController.Instance.LastMenuActor);
				Assert.True(PieMenuManager.Instance.ShowingMenu());
				string Shown = s.Run("show");
				// Each string is a menu command as it appears in the show listing; the farm offers
				// a job, class training, an upgrade and info.
				foreach (string Item in new[] { "TapCommand-Command:Job-Farm1", "TapCommand-Command:ClassDetail-FarmerTrain", "TapCommand-Command:BuildingDetail-FarmUpgrade", "TapCommand-Command:Info" })
				{
					Assert.Contains(Item, Shown);
				}
				// Info leaves the pie menu and opens BuildingInfo for the farm blueprint.
				s.Run("tap Command:Info");
				Assert.Equal("BuildingInfo", s.View);
				Assert.False(PieMenuManager.Instance.ShowingMenu());
				Assert.Equal("Farm", (ViewManager.Manager["BuildingInfo"] as BuildingInfoView).Building);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void ShowListsTheBuildingsWhereATapOpensTheirMenus()
		{
			using (Session s = Session.Town(QuietTown))
			{
				s.Run("tap Town");
				// The row "building - Farm id:" in the show listing is made into a tap command, so
				// a tap at the spot the listing gives opens the farm's menu.
				s.Run(DungeonTests.TapAt(s.Run("show"), "building - Farm id:"));
				Assert.Same(TownController.Instance.FindBuilding("Farm"), TownController.Instance.LastMenuActor);
				Assert.True(PieMenuManager.Instance.ShowingMenu());
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void TappingAPlotOpensThePlotDialogForItsBuilding()
		{
			using (Session s = Session.Town(QuietTown))
			{
				s.Run("tap Town");
				// BuildInn is an unbuilt plot; tapping it opens PlotDialog for the building it
				// will become, "Inn", and no pie menu.
				TapActor(s, TownController.Instance.FindBuilding("BuildInn"));
				Assert.Equal("PlotDialog", s.View);
				Assert.Equal("Inn", (ViewManager.Manager["PlotDialog"] as PlotDialogView).Building);
				Assert.False(PieMenuManager.Instance.ShowingMenu());
				Assert.Empty(EngineHost.Exceptions);
			}
		}
			// A town past the first part of the story (waiting for the Big Tree) with the given villager living in it.
		static Session TownWith(string _Villager)
		{
			// Stage 25 is set together with the unlocked villager, and the villager appears in the
			// town that loads.
			return Session.Town(() =>
			{
				Rules.SetGamestateInt("TownTutorialStage", 25);
				Rules.UnlockVillager(_Villager);
			});
		}

		// The villager steps into the open middle of the town and gets an idea: its thought bubble shows in the
		// middle of the screen, clear of the town's buttons (which take a tap first); returns the bubble's command name.
		static string Bubble(Session _s, Actor _Villager)
		{
			// The villager is moved off wherever it wandered to cell (15, 30).
			Map.GetCell(15, 30).AddActor(_Villager);
			// The camera centres on the villager, so the bubble is drawn on screen where a tap can
			// reach it.
			_Villager.CenterCamera();
			_Villager.GetPart<QualeVel.Parts.TownBrain>().Think("Hey");
			// One frame lets the bubble show before the caller taps its command.
			_s.Run("frames 1");
			return "ClickThoughtBubble:" + _Villager.ID;
		}

		[Fact]
		public void VillagersWanderAndATappedBubbleShowsASaying()
		{
			using (Session s = TownWith("TownSpider"))
			{
				s.Run("tap Town");
				Actor Spider = TownController.Instance.FindVillager("TownSpider");
				Vector3 Start = Spider.pPhysics.Position;
				// After 120 frames the spider has moved, and it stands on open ground, not on a
				// building cell and not in the river.
				s.Run("frames 120");
				Assert.NotEqual(Start, Spider.pPhysics.Position);
				Assert.Null(((TownCell)Spider.CurrentCell).Building);
				Assert.False(TownMap.InRiver(Spider.CurrentCell.x, Spider.CurrentCell.y));
				// Run gives back an empty string when the tap went through; the bubble then shows
				// the spider's saying and its ThoughtBubble bone is removed.
				Assert.Equal("", s.Run("tap " + Bubble(s, Spider)));
				Assert.Contains("\"So many places to spin a web.\"", s.Run("show"));
				Assert.False(Spider.pPhysics.Skeleton.HasNamedBone("ThoughtBubble"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void IckysBubbleTellsSpencersHistory()
		{
			using (Session s = TownWith("TownSlime"))
			{
				s.Run("tap Town");
				// The slime's bubble starts a chat chain and sets the SpencerChat counter to 1.
				s.Run("tap " + Bubble(s, TownController.Instance.FindVillager("TownSlime")));
				Assert.Equal("SpencerHistory1", Chat.ChatID);
				Assert.Equal(1, Rules.GetGamestateInt("SpencerChat", 0));
				// Tutorial1_End comes in between the two history chats, 240 frames after the first
				// one is skipped.
				s.Run("tap Skip", "frames 240");
				Assert.Equal("Tutorial1_End", Chat.ChatID);
				s.Run("tap Skip");
				Assert.Equal("SpencerHistory2", Chat.ChatID);
				s.Run("tap Skip");
				Assert.Equal("Town", s.View);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void TheYuleWispGivesTheYuleQuest()
		{
			using (Session s = TownWith("TownPinkWisp"))
			{
				s.Run("tap Town");
				Actor Wisp = TownController.Instance.FindVillager("TownPinkWisp");
				// The first bubble gives the Yule1 quest through the YuletideIntro chat and a
				// "Quest Received" dialog; tapping the dialog leads on to Yuletide2.
				s.Run("tap " + Bubble(s, Wisp));
				Assert.Equal("YuletideIntro", Chat.ChatID);
				s.Run("tap Skip", "frames 2");
				Assert.True(QuestManager.QuestActive("Yule1"));
				Assert.Equal("_Dialog", s.View);
				Assert.Contains("\"Quest Received\"", s.Run("show"));
				s.Run("tapat 500 500", "frames 2");
				Assert.Equal("Yuletide2", Chat.ChatID);
				s.Run("tap Skip");
				// Once Yule1 is active, a second bubble opens a different chat, Yuletide3.
				s.Run("tap " + Bubble(s, Wisp));
				Assert.Equal("Yuletide3", Chat.ChatID);
				Assert.Equal(8, QualeVel.Parts.YulePresent.BuildPresentList(false).Count);
				Assert.Empty(EngineHost.Exceptions);
			}
		}
			[Fact]
		public void AChatShowsItsSpeakerAndTextAndAdvancesOnTapOrAccept()
		{
			// The intro is running with no setup; 180 frames are enough for the first line to
			// appear in full.
			using (Session s = Session.Town())
			{
				s.Run("frames 180");
				Assert.Contains("\"Sproggi:\\nWelcome to your new town!", s.Run("show"));
				// The speaker's portrait is looked up by the speaker's name under "Chat/".
				Assert.Equal("Chat/Sproggi", (ViewManager.Manager["Chat"]["Speaker"] as DumbImageControl).Image);
				s.Run("tap TapChatDialog", "frames 180");
				Assert.Contains("look at the world map.", s.Run("show"));
				// Space does the same as a tap: it leaves the last line of the chat and goes on to
				// the world map.
				s.Run("key Space");
				Assert.Equal("WorldMap", s.View);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void ANewQuestIsAnnounced()
		{
			// At stage 4 the town starts quest SPROG1 and shows its "Quest Received" dialog, which
			// opens onto the world map.
			using (Session s = Session.Town(() => Rules.SetGamestateInt("TownTutorialStage", 4)))
			{
				Assert.True(QuestManager.QuestActive("SPROG1"));
				Assert.Equal("_Dialog", s.View);
				string Shown = s.Run("show");
				Assert.Contains("\"Quest Received\"", Shown);
				Assert.Contains("Clear the slimes out", Shown);
				s.Run("tapat 500 500");
				Assert.Equal("WorldMap", s.View);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void WinningTheQuestsDungeonCompletesItWithItsReward()
		{
			// SPROG1 is active and the woods win flag is set, so the town plays the return chat on
			// load.
			using (Session s = Session.Town(() =>
			{
				QuietTown();
				Rules.SetGamestateString("ActiveQuests", "[SPROG1]");
				Rules.SetGamestateInt("DW_WOODS1_Easy", 1);
			}))
			{
				Assert.Equal("TownTutorial_IckReturn1", Chat.ChatID);
				// Skipping the chat completes SPROG1: the quest is no longer active, it is marked
				// done and the jewel count is 5.
				s.Run("tap Skip", "frames 2");
				Assert.Contains("\"Quest Complete\"", s.Run("show"));
				Assert.Equal(5, Rules.GetResource("Jewel"));
				Assert.True(QuestManager.CompletedQuest("SPROG1"));
				Assert.False(QuestManager.QuestActive("SPROG1"));
				s.Run("tapat 500 500", "frames 2");
				Assert.Equal("TownTutorial_IckReturn2", Chat.ChatID);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void TheFarmJobHintShowsInTownAndClearsElsewhere()
		{
			// With quest FF1 active, the hint shows in the town and the farm gets a TutorialTarget
			// part.
			using (Session s = Session.Town(() => { QuietTown(); Rules.SetGamestateString("ActiveQuests", "[FF1]"); }))
			{
				s.Run("tap Town", "frames 2");
				Assert.Contains("\"Tap on a building\\nto see which jobs\\nare available.\"", s.Run("show"));
				Assert.True(TownController.Instance.FindBuilding("Farm").HasPart("TutorialTarget"));
				// Going to the shop takes the hint away again.
				s.Run("tap Shop", "frames 2");
				Assert.DoesNotContain("Tap on a building", s.Run("show"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}
	}
}
