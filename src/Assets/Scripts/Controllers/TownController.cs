/*
 * Runs the town scene. When the level loads, the Setup coroutine initialises the managers, builds
 * the isometric terrain and shadow meshes, and restores saved buildings or generates a new map. It
 * then creates the views, subscribes to touch gestures and finally sets bStarted. From then on,
 * Update advances a numbered story and tutorial stage kept in gamestate, updates the subsystems,
 * and shows at most one queued quest or building popup per frame. Taps are resolved in order:
 * tap-command colliders first, then the nearest pixel-hit building, then a map tile found by
 * CheckTileHit. Unload releases gesture handlers, animation, sprite and particle managers and both
 * meshes before the Adventure level loads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using QualeVel.Particles;
using QualeVel;
using QualeVel.Parts;

public class TownController : MonoBehaviour
{
	/// <summary>
	/// Singleton set in OnLevelWasLoaded. FindBuildingByID and the stage-22 chat callback read it,
	/// so both need Setup to have started.
	/// </summary>
	public static TownController      Instance;
	public ViewManager			      Views;
	public TownMap	                  Map;
	/// <summary>
	/// Each Setup step writes a progress text here, but OnGUI draws only "Loading" plus the dots.
	/// </summary>
	string                            LoadingStatus = "Loading...";
	/// <summary>
	/// OnGUI cycles this through "", ".", "..", "..." to animate the loading label.
	/// </summary>
	string                            LoadingDots = String.Empty;
	
	private GameObject                _MainCamera;
	public GameObject                 TownIso;
	public GameObject                 ShadowIso;
	
	/// <summary>
	/// Grid size passed to Map.Init. Terrain mesh size and the edge bounds used in map generation
	/// derive from Map.Width and Map.Height.
	/// </summary>
	static int                        MapWidth = 30;
	static int                        MapHeight = 30;
	
	//Veritables for story. Dont need to be saved 
	private bool                      bLoaded = false;

	
	private GUIStyle                  LoadingStyle = null;
	private	float                     LoadingT = 0.0f;
	
	/// <summary>
	/// -1234 means the stage has not been read yet. The TutorialStage getter replaces it with the
	/// saved stage on first access.
	/// </summary>
	private int                       _TutorialStage = -1234;
	private int                       TutorialStartStage = 0;
	/// <summary>
	/// False until Setup finishes and again from the moment the player leaves for Adventure. While
	/// false, Update does nothing and OnGUI draws the loading screen.
	/// </summary>
	public  bool                      bStarted = false;
	public	float                     UpdateInterval = 0.015f;
	/// <summary>
	/// Zeroed at the top of every Update.
	/// </summary>
	public	float                     UpdateCount = 0.0f;
	/// <summary>
	/// Command:Info reads this blueprint to fill the BuildingInfo view, so it must be set before
	/// that command fires.
	/// </summary>
	public  Actor                     LastMenuActor = null;

	/// <summary>
	/// Villagers keyed by the GUID that AddVillager assigns. PerformClickCommand uses it to route
	/// bubble taps to the right villager.
	/// </summary>
	Dictionary<String, Actor>         VillagersByID = new Dictionary<String, Actor>();
	/// <summary>
	/// Actors grouped by a string key. Within this class only AddBuilding adds entries, and only
	/// under "Tree" for actors tagged Tree. FindBuilding returns the first actor in a key's list.
	/// </summary>
	public Dictionary<String, List<Actor>>  BuildingMap = new Dictionary<string, List<Actor>>();
	private int                       Tutorial15Nodes = 0;
	public int                        NodesCollected = 0;
	/// <summary>
	/// Seconds until the next ambient bird sound. It starts at 0, so the first sound plays on the
	/// first started frame.
	/// </summary>
	private float                     AmbientTime = 0.0f;
	public float                      NextMusicFade = 0;
	/// <summary>
	/// Stays null until Setup runs. UpdateVillagers checks for null, but FindVillager and
	/// AddVillager expect the list to exist.
	/// </summary>
	private List<Actor>               Villagers;
	/// <summary>
	/// Building names waiting to be announced. Update shows one per frame, and only while the Town
	/// view is current.
	/// </summary>
	public Queue<string>              NewBuildingMessages = new Queue<string>();

	/// <summary>
	/// Last tap position as the two ends of a depth line, stored by FingerGestures_OnTap.
	/// </summary>
	private Vector3                   DebugV1 = new Vector3(0,0,0);
	private Vector3                   DebugV2 = new Vector3(0,0,0);

	Dictionary<String, QualeVel.Actor> ResourceBuildings = new Dictionary<string, Actor>();
	
	/// <summary>
	/// Static countdown in seconds. Completed-quest popups are held back until it reaches zero or
	/// below.
	/// </summary>
	public static float DelayQuestComplete = 0;
	
	public TownController()
	{
	}

	/// <summary>
	/// Adds OK and Cancel buttons to the PlaceBuilding view, each with a tick or cross image on
	/// top. It needs the PlaceBuilding view to exist, so Setup calls it only after all views are
	/// added.
	/// </summary>
	void SetupViews() {

		this.Views["PlaceBuilding"].AddControl("BuildOKButton", new ButtonControl("TownUIAtlas1," + "placement_button_bg", ViewControlAnchor.BotLeft, 
		                                                                          new Vector2(10, 10), "Command-BuildOk", 1f));
		this.Views["PlaceBuilding"]["BuildOKButton"].AddChild("YesTick", new ViewImage("TownUIAtlas1,tick", exPlane.Anchor.MidCenter,
		                                                                               ViewControlAnchor.MidCenter, new Vector3(0, 0, -1), false, 1, null, false));
		// Gives the tick image's ButtonFace element the same name as the OK button's command
		// string.
		this.Views["PlaceBuilding"]["BuildOKButton"]["YesTick"].Elements["ButtonFace"].name = "Command-BuildOk";
		this.Views["PlaceBuilding"].AddControl("BuildCancelButton", new ButtonControl("TownUIAtlas1," + "placement_button_bg", ViewControlAnchor.BotLeft, 
		                                                                              new Vector2(135, 10), "Command-BuildCancel", 1f));
		
		this.Views["PlaceBuilding"]["BuildCancelButton"].AddChild("NoTick", new ViewImage("TownUIAtlas1,cross", exPlane.Anchor.MidCenter,
		                                                                                  ViewControlAnchor.MidCenter, new Vector3(0, 0, -1), false, 1, null, false));
		this.Views["PlaceBuilding"]["BuildCancelButton"]["NoTick"].Elements["ButtonFace"].name = "Command-BuildCancel";
		
	}

	/// <summary>
	/// Runs setup even if Unity did not send OnLevelWasLoaded, for example when the scene is played
	/// directly. bLoaded keeps Setup from starting twice.
	/// </summary>
	void Start() {

		if (!bLoaded) {
			this.OnLevelWasLoaded(2);
		}
		
		// 294 lies inside the 192–384 range that pinch zoom clamps to.
		if (Rules.IsSmallFormFactor()) {
			this.MainCamera.GetComponent<Camera>().orthographicSize = 294;
		}

	}

	/// <summary>
	/// Draws a full-screen curtain texture with an animated "Loading" label until Setup sets
	/// bStarted.
	/// </summary>
	void OnGUI() {

		if (!bStarted) {

			// The style is built once per load. The else branch clears it after start, so the next
			// load builds it again.
			if (LoadingStyle == null ) {
				LoadingStyle = new GUIStyle();
				LoadingStyle.normal.background = (Texture2D)Resources.Load("Animations/loading screen/curtains_drawn");
				LoadingStyle.alignment = TextAnchor.LowerLeft;
				LoadingStyle.normal.textColor = Color.white;
				LoadingStyle.fontSize = 32;
				LoadingStyle.fontStyle = FontStyle.Bold;
			}

			// Adds a dot every 0.5 s. Trace: "", ".", "..", "...", then a fourth dot gives length
			// 4, which is over 3, so the text resets to "".
			LoadingT += Time.deltaTime;
			if (LoadingT > 0.5) {
				LoadingT = 0;
				LoadingDots += ".";
				if (LoadingDots.Length > 3) {
					LoadingDots = string.Empty;
				}
			}

			GUI.Label(new Rect(0, 0, Screen.width, Screen.height), "Loading" + LoadingDots, LoadingStyle);	
		} else {
			LoadingStyle = null;
		}

	}

	// TUTORIAL STUFF 
	//
	public void NextTutorialStage(int NewStage = -9999) {
		// Advances the saved stage by one, or jumps to NewStage when one is given; -9999 is the
		// "not given" value. It writes both the gamestate and the cached _TutorialStage, so the
		// getter and later reads agree. Example: stage 4 calls NextTutorialStage(-4000), a holding
		// stage, and the -4000 block later calls NextTutorialStage(5) to rejoin the numbered
		// sequence.
		EndCurrentTutorialStage();
		// Reads the persisted value rather than the cache. Both are written together below, so
		// they hold the same number.
		int NextStage = Rules.GetGamestateInt("TownTutorialStage", TutorialStartStage) + 1;
		if (NewStage != -9999) {
			NextStage = NewStage;
		}
		Debug.Log("setting stage " + NextStage);
		Rules.SetGamestateInt("TownTutorialStage", NextStage);
		_TutorialStage = NextStage;
		MetricsManager.LogEvent("Tutorials:TownTutorial:" + NextStage);
	}

	/// <summary>
	/// Reads the saved stage lazily the first time and returns the cache after that. Only
	/// NextTutorialStage changes it.
	/// </summary>
	public int TutorialStage {
		get {
			if (_TutorialStage == -1234) {
				_TutorialStage = Rules.GetGamestateInt("TownTutorialStage", TutorialStartStage);
			}
			return _TutorialStage;
		}
	}

	public void EndCurrentTutorialStage() {

	}

	public void OnViewChanged(string NewView) {

	}

	/// <summary>
	/// Spawns a yellow arrow actor named Name next to Element, offset by Offset. Returns null
	/// without spawning when the current view is not View (any existing arrow is removed first) or
	/// when the arrow is already flagged as shown. UpdateTutorial calls this every frame, and the
	/// TTA_ flag turns repeat calls into no-ops. Leaving the view destroys the arrow and clears the
	/// flag, so it reappears when the player comes back.
	/// </summary>
	public static GameObject CreateTutorialArrow(string Name, string View, GameObject Element = null, Vector3 Offset = new Vector3(), bool bHflip = false) {

		if (ViewManager.Manager.CurrentView.ViewID != View) {
			DestroyTutorialArrow(Name);
			return null;
		}
		
		// A true flag means the arrow already exists, so nothing is spawned again.
		if (FlagManager.GetFlag("TTA_" + Name, false) == true) {
			return null;
		}
		
		// Lays the view out before Element's position is read for placement.
		ViewManager.Manager[View].InternalLayout(false);
		
		Actor NewActor = ActorFactory.Factory.CreateObject("YellowTutorialArrow");
		GameObject NewObject = NewActor.GetShell();
		NewObject.name = Name;
		// With no Element, the arrow keeps the position the factory gave it.
		if (Element != null) {
			NewObject.transform.position = Element.transform.position + Offset;
			if (bHflip == true) {
				NewObject.GetComponent<ActorShell>().HFlip();
			}
		}
		
		// Records the arrow as shown. DestroyTutorialArrow clears this flag.
		FlagManager.SetFlag("TTA_" + Name, true);
		return NewObject;
	}

	/// <summary>
	/// Does nothing unless the flag says the arrow was created, so it is cheap to call every frame.
	/// </summary>
	public static void DestroyTutorialArrow(string Name) {
		if (FlagManager.GetFlag("TTA_" + Name, false) != true) {
			return;
		}
		// Finds the object by name in the scene, so each arrow name must be unique among active
		// objects.
		UnityEngine.Object.Destroy(UnityEngine.GameObject.Find(Name));
		FlagManager.SetFlag("TTA_" + Name, false);
	}

	/// <summary>
	/// Story state machine, run once per frame from Update after start. The blocks are separate ifs
	/// in rising order, so one frame can pass several stages. Example: at stage 3 on the WorldMap
	/// view, the first stage-3 block chats and sets 4, the second stage-3 block is then skipped,
	/// and the stage-4 block adds SPROG1 and jumps to -4000, all in one frame. Negative stages
	/// (-4000, -9000, -27) are holding stages between numbered ones. It always returns true.
	/// </summary>
	public bool UpdateTutorial() {

		// Stage 0 plays the opening chat and advances straight away.
		if (TutorialStage == 0) {
			ViewManager.Manager.QuickChat("Quest0-0");
			NextTutorialStage();
		}
		
		// Points at the world map's return button until the Town view is reached.
		if (TutorialStage == 1) {
			CreateTutorialArrow("TT1", "WorldMap", ViewManager.Manager["WorldMap"]["MapReturnButton"].Elements["ButtonFace"], new Vector3(-60, -30, -5), true);
			if (ViewManager.Manager.CurrentView.ViewID == "Town") {
				DestroyTutorialArrow("TT1");
				NextTutorialStage();
				ViewManager.Manager.QuickChat("Quest0-1");
			}
		}
		
		// Points at the town's map button until the player opens the WorldMap view.
		if (TutorialStage == 2) {
			CreateTutorialArrow("TT2", "Town", ViewManager.Manager["Town"]["MapButton"].Elements["ButtonFace"], new Vector3(-60, -30, -5), true);
			if (ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
				DestroyTutorialArrow("TT2");
				NextTutorialStage();
				// When this chat closes, its callback sets the WorldMap view again.
				ViewManager.Manager.QuickChat("TownTutorialIcky1", delegate {
					ViewManager.Manager.SetView("WorldMap");
				});
			}
		}
		
		// Two identical stage-3 blocks follow. Once the first advances the stage, the second no
		// longer matches in that frame.
		if (TutorialStage == 3 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			// Your journey has begun etc.
			ViewManager.Manager.QuickChat("TownTutorialIcky2");
			NextTutorialStage();
		}
		
		if (TutorialStage == 3 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			// Your journey has begun etc.
			ViewManager.Manager.QuickChat("TownTutorialIcky2");
			NextTutorialStage();
		}
		
		// Give sprog, when at worldmap and quest 3 is done
		if (TutorialStage == 4 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			// Stage 4 gives the SPROG1 quest and parks at -4000 until the PickEquipment view
			// opens.
			QuestManager.AddQuest("SPROG1");
			NextTutorialStage(-4000);
		}
		
		// Wait, until player gets equipment screen
		if (TutorialStage == -4000 && ViewManager.Manager.CurrentView.ViewID == "PickEquipment") {
			// Reached from -4000. Jumps back to the numbered sequence at 5.
			ViewManager.Manager.QuickChat("TownTutorialIcky3");
			NextTutorialStage(5);
		}
		
		// Waits on the world map until Woods1 has been won.
		if (TutorialStage == 5 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			if (Rules.WonDungeon("Woods1")) {
				ViewManager.Manager.QuickChat("TownTutorial_IckReturn1");
				NextTutorialStage();
			}
		}
		
		// Completes SPROG1 and re-enters the world map view. EnterView runs again here, inside
		// this block.
		if (TutorialStage == 6 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			// Detect win, then chat with ick
			QuestManager.CompleteQuest("SPROG1");
			ViewManager.Manager.GetView<WorldmapView>().EnterView();
			NextTutorialStage();
		}
		
		if (TutorialStage == 7 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			// Nice Job! Now .. return to town!
			ViewManager.Manager.QuickChat("TownTutorial_IckReturn2");
			NextTutorialStage();
		}
		
		// Tutoral 8, Search the chest on the worldmap
		if (TutorialStage == 8) {
			// The chest arrow is spawned only while the Woods1 icon has a Chest child.
			if (ViewManager.Manager["WorldMap"]["Woods1"]["Icon"].HasChild("Chest")) {
				CreateTutorialArrow("TT8", "WorldMap", ViewManager.Manager["WorldMap"]["Woods1"]["Icon"]["Chest"].Elements["ButtonFace"], new Vector3(-20, -60, -5), true);
			}
			
			if (Rules.GetGamestateInt("Woods1_MegaChest", 0) != 0) {
				DestroyTutorialArrow("TT8");
				NextTutorialStage();
			}
			
		}
		
		// Trigger chat with icky, Woodmill must be produced only if user selected a warrior (since the build forge are replaced as queues)
		if (TutorialStage == 9 && ViewManager.Manager.CurrentView.ViewID == "Town") {
			// Picks the chat by which building exists: Forge first, then Woodmill. If neither is
			// found in BuildingMap, the stage waits.
			if (FindBuilding("Forge") != null) {
				ViewManager.Manager.QuickChat("TownTutorial_IckReturn3_Warrior");
				NextTutorialStage(-9000);
			} else if (FindBuilding("Woodmill") != null) {
				ViewManager.Manager.QuickChat("TownTutorial_IckReturn3_Archer");
				NextTutorialStage(-9000);
			}
		}
		
		
		// Both stage-9 branches land here, then jump to 10.
		if (TutorialStage == -9000 && ViewManager.Manager.CurrentView.ViewID == "Town") {
			ViewManager.Manager.QuickChat("TownTutorial_IckReturn4");
			NextTutorialStage(10);
		}
		
		
		// Derp splat with ick
		if (TutorialStage == 10 && ViewManager.Manager.CurrentView.ViewID == "Town") {
			// AddVillager only lets TownSlime in once the stage is above 3; the stage is 10 here,
			// so it is created.
			SoundManager.PlaySound("squish");
			Actor NewUser = AddVillager("TownSlime");
			NewUser.CenterCamera();
			ViewEffects.Bloodsplatter(NewUser);
			ViewManager.Manager.QuickChat("TownTutorial_IckReturn5");
			NextTutorialStage();
		}
		
		// After autopsy
		if (TutorialStage == 11 && ViewManager.Manager.CurrentView.ViewID == "Town") {
			ViewManager.Manager.QuickChat("TownTutorial_Spencer1");
			NextTutorialStage();
		}
		
		// Direct player to shop
		if (TutorialStage == 12) {
			// Stages 12–14 re-request arrows TT1 and TT12 every frame. The flag check makes that
			// free, and switching views removes or restores each arrow as needed.
			CreateTutorialArrow("TT1", "WorldMap", ViewManager.Manager["WorldMap"]["MapReturnButton"].Elements["ButtonFace"], new Vector3(-60, -30, -5), true);
			CreateTutorialArrow("TT12", "Town",  ViewManager.Manager["Town"]["ShopButton"]["Image"].Elements["ButtonFace"],new Vector3(20, -40, -5), false);
			ShopView.Tab = "Skills";
			if (ViewManager.Manager.CurrentView.ViewID == "Shop") {
				ViewManager.Manager.QuickChat("TownTutorial_Spencer2");
				NextTutorialStage();
				DestroyTutorialArrow("TT12");
			}
		}
		
		// Direct player to equipment tab
		if (TutorialStage == 13) {
			// Advances when the Shop view shows the Equipment tab.
			CreateTutorialArrow("TT1", "WorldMap", ViewManager.Manager["WorldMap"]["MapReturnButton"].Elements["ButtonFace"], new Vector3(-60, -30, -5), true);
			CreateTutorialArrow("TT12", "Town",  ViewManager.Manager["Town"]["ShopButton"]["Image"].Elements["ButtonFace"],new Vector3(20, -40, -5), false);
			CreateTutorialArrow("TT13", "Shop",  ViewManager.Manager["Shop"]["Button:Equipment"].GetRoot().Elements["ButtonFace"],new Vector3(20, -40, -5), false);
			
			if (ViewManager.Manager.CurrentView.ViewID == "Shop" && ShopView.Tab == "Equipment") {
				ViewManager.Manager.QuickChat("TownTutorial_Spencer3");
				DestroyTutorialArrow("TT13");
				NextTutorialStage();
			}
		}
		
		// Direct player to pots tab
		if (TutorialStage == 14) {
			// Advances when the Shop view shows the Consumables tab. On Christmas it also adds
			// TownPinkWisp.
			CreateTutorialArrow("TT1", "WorldMap", ViewManager.Manager["WorldMap"]["MapReturnButton"].Elements["ButtonFace"], new Vector3(-60, -30, -5), true);
			CreateTutorialArrow("TT12", "Town",  ViewManager.Manager["Town"]["ShopButton"]["Image"].Elements["ButtonFace"], new Vector3(20, -40, -5), false);
			CreateTutorialArrow("TT14", "Shop",  ViewManager.Manager["Shop"]["Button:Consumables"].GetRoot().Elements["ButtonFace"], new Vector3(20, -40, -5), false);
			
			if (ViewManager.Manager.CurrentView.ViewID == "Shop" && ShopView.Tab == "Consumables") {
				ViewManager.Manager.QuickChat("TownTutorial_Spencer4");
				DestroyTutorialArrow("TT14");
				NextTutorialStage();
				
				if (Rules.IsChristmas) {
					AddVillager("TownPinkWisp");
				}
			}
		}
		
		// Send player off to gather resource
		if (TutorialStage == 15) {
			// Runs on the world map. The chat callback sets the WorldMap view again.
			if (ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
				ViewManager.Manager.QuickChat("TownTutorial_PreGoat1", delegate {
					ViewManager.Manager.SetView("WorldMap");
				});
				NextTutorialStage();
			}
		}
		
		// Stage 16 plays the second PreGoat chat on the world map.
		if (TutorialStage == 16) {
			if (ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
				ViewManager.Manager.QuickChat("TownTutorial_PreGoat2");
				NextTutorialStage();
			}
		}
		
		// Add GoatWitch Quest
		if (TutorialStage == 17 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			// Stage 17 hands out the Goat1 quest.
			QuestManager.AddQuest("Goat1");
			NextTutorialStage();
		}
		
		// Wait till player runs Woods2
		if (TutorialStage == 18 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			// Stages 18–22 follow the pattern used for every later dungeon: a chat when the
			// dungeon is won, then quest completion and re-entering the map, a follow-up chat, a
			// chest arrow, and a return-to-town chat.
			if (Rules.WonDungeon("Woods2")) {
				ViewManager.Manager.QuickChat("AfterTownTutorial_PostGoat");
				NextTutorialStage();
			}
		}
		
		// Wait until player has gone back to world map
		if (TutorialStage == 19 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			// Completes Goat1 and re-enters the world map view.
			QuestManager.CompleteQuest("Goat1");
			ViewManager.Manager.GetView<WorldmapView>().EnterView();
			NextTutorialStage();
		}
		
		// Tell player about the second chest
		if (TutorialStage == 20 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			// Stage 20 plays the second PostGoat chat.
			ViewManager.Manager.QuickChat("AfterTownTutorial_PostGoat2");
			NextTutorialStage();
		}
		
		// Wait until player leaves to find the second chest
		if (TutorialStage == 21) {
			// Arrow on the Woods2 chest until gamestate Woods2_MegaChest becomes nonzero.
			if (ViewManager.Manager["WorldMap"]["Woods2"]["Icon"].HasChild("Chest")) {
				CreateTutorialArrow("TT20", "WorldMap", ViewManager.Manager["WorldMap"]["Woods2"]["Icon"]["Chest"].Elements["ButtonFace"], new Vector3(-20, -60, -5), true);
			}
			
			if (Rules.GetGamestateInt("Woods2_MegaChest", 0) != 0) {
				DestroyTutorialArrow("TT20");
				NextTutorialStage();
			}
		}
		
		// Wait until return to town to end the tutorial
		if (TutorialStage == 22 && ViewManager.Manager.CurrentView.ViewID == "Town") {
			// The callback uses Instance because it runs later, after the chat closes. It centres
			// the camera on TownSlime if that villager exists.
			ViewManager.Manager.QuickChat("AfterTownTutorial_PostGoat3", delegate {
				Actor Witch = Instance.FindVillager("TownSlime");
				if (Witch != null) {
					Witch.CenterCamera();
				}
			});
			NextTutorialStage();
			
		}
		
		// Prepare more quests
		if (TutorialStage == 23 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			// Stages 23–28 repeat the same pattern for Tree1 and Woods3.
			ViewManager.Manager.QuickChat("PreBigTree1");
			NextTutorialStage();
		}
		
		// Stage 24 adds the Tree1 quest on the world map.
		if (TutorialStage == 24 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			QuestManager.AddQuest("Tree1");
			NextTutorialStage();
		}
		
		// Wait until the player runs Woods3
		if (TutorialStage == 25 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			// Waits until Woods3 has been won.
			if (Rules.WonDungeon("Woods3")) {
				ViewManager.Manager.QuickChat("PostBigTree1");
				NextTutorialStage();
			}
		}
		
		// Wait until player has gone back to world map
		if (TutorialStage == 26 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			// Parks at -27, so the next block plays the extra PostBigTree1a chat before stage 27.
			QuestManager.CompleteQuest("Tree1");
			ViewManager.Manager.GetView<WorldmapView>().EnterView();
			NextTutorialStage(-27);
		}
		
		// Holding stage -27 plays PostBigTree1a, then moves to 27.
		if (TutorialStage == -27 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			ViewManager.Manager.QuickChat("PostBigTree1a");
			NextTutorialStage(27);
		}
		
		// Wait for megachest on bigtree level
		if (TutorialStage == 27) {
			// Arrow on the Woods3 chest until Woods3_MegaChest is set.
			if (ViewManager.Manager["WorldMap"]["Woods3"]["Icon"].HasChild("Chest")) {
				CreateTutorialArrow("TT25", "WorldMap", ViewManager.Manager["WorldMap"]["Woods3"]["Icon"]["Chest"].Elements["ButtonFace"], new Vector3(-20, -60, -5), true);
			}
			
			if (Rules.GetGamestateInt("Woods3_MegaChest", 0) != 0) {
				DestroyTutorialArrow("TT25");
				NextTutorialStage();
			}
		}
		
		// Stage 28 plays PostBigTree2 in town.
		if (TutorialStage == 28 && ViewManager.Manager.CurrentView.ViewID == "Town") {
			ViewManager.Manager.QuickChat("PostBigTree2");
			NextTutorialStage();
		}
		
		
		
		// Stages 29–35 repeat the pattern for Swamp1.
		if (TutorialStage == 29 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			ViewManager.Manager.QuickChat("PreBloatedGrotto1");
			NextTutorialStage();
		}
		
		if (TutorialStage == 30 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			QuestManager.AddQuest("Swamp1");
			NextTutorialStage();
		}
		
		if (TutorialStage == 31 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			if (Rules.WonDungeon("Swamp1")) {
				ViewManager.Manager.QuickChat("PostBloatedGrotto1");
				NextTutorialStage();
			}
		}
		
		if (TutorialStage == 32 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			QuestManager.CompleteQuest("Swamp1");
			ViewManager.Manager.GetView<WorldmapView>().EnterView();
			NextTutorialStage();
		}
		
		if (TutorialStage == 33 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			ViewManager.Manager.QuickChat("PostBloatedGrotto1a");
			NextTutorialStage();
		}
		
		if (TutorialStage == 34) {
			if (ViewManager.Manager["WorldMap"]["Swamp1"]["Icon"].HasChild("Chest")) {
				CreateTutorialArrow("TT34", "WorldMap", ViewManager.Manager["WorldMap"]["Swamp1"]["Icon"]["Chest"].Elements["ButtonFace"], new Vector3(-20, -60, -5), true);
			}
			
			if (Rules.GetGamestateInt("Swamp1_MegaChest", 0) != 0) {
				DestroyTutorialArrow("TT34");
				NextTutorialStage();
			}
		}
		
		if (TutorialStage == 35 && ViewManager.Manager.CurrentView.ViewID == "Town") {
			ViewManager.Manager.QuickChat("PostBloatedGrotto2");
			NextTutorialStage();
		}
		
		
		
		if (TutorialStage == 36 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			ViewManager.Manager.QuickChat("PreHakki1");
			NextTutorialStage();
		}
		
		// Stage 37 advances with no condition at all.
		if (TutorialStage == 37) {
			NextTutorialStage();
		}
		
		if (TutorialStage == 38 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			ViewManager.Manager.QuickChat("PreHakki2");
			NextTutorialStage();
		}
		
		if (TutorialStage == 39 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			QuestManager.AddQuest("Swamp2");
			NextTutorialStage();
		}
		
		if (TutorialStage == 40 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			if (Rules.WonDungeon("Swamp2")) {
				ViewManager.Manager.QuickChat("PostHakki1");
				NextTutorialStage();
			}
		}
		
		if (TutorialStage == 41 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			QuestManager.CompleteQuest("Swamp2");
			ViewManager.Manager.GetView<WorldmapView>().EnterView();
			NextTutorialStage();
		}
		
		if (TutorialStage == 42 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			ViewManager.Manager.QuickChat("PostHakki2");
			NextTutorialStage();
		}
		
		if (TutorialStage == 43) {
			if (ViewManager.Manager["WorldMap"]["Swamp2"]["Icon"].HasChild("Chest")) {
				CreateTutorialArrow("TT43", "WorldMap", ViewManager.Manager["WorldMap"]["Swamp2"]["Icon"]["Chest"].Elements["ButtonFace"], new Vector3(-20, -60, -5), true);
			}
			
			if (Rules.GetGamestateInt("Swamp2_MegaChest", 0) != 0) {
				DestroyTutorialArrow("TT43");
				NextTutorialStage();
			}
		}
		
		if (TutorialStage == 44 && ViewManager.Manager.CurrentView.ViewID == "Town") {
			ViewManager.Manager.QuickChat("PostHakki3");
			NextTutorialStage();
		}
		
		if (TutorialStage == 45 && ViewManager.Manager.CurrentView.ViewID == "Town") {
			SoundManager.PlaySound("wispappear");
			Actor NewUser = AddVillager("TownWisp");
			NewUser.CenterCamera();
			ViewManager.Manager.QuickChat("MeetMisti");
			NextTutorialStage();
		}
		
		if (TutorialStage == 46 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			ViewManager.Manager.QuickChat("PreIgnis1");
			QuestManager.AddQuest("Swamp3");
			NextTutorialStage();
		}
		
		if (TutorialStage == 47 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			if (Rules.WonDungeon("Swamp3")) {
				ViewManager.Manager.QuickChat("PostIgnis1");
				NextTutorialStage();
			}
		}
		
		if (TutorialStage == 48 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			QuestManager.CompleteQuest("Swamp3");
			ViewManager.Manager.GetView<WorldmapView>().EnterView();
			NextTutorialStage();
		}
		
		if (TutorialStage == 49 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			ViewManager.Manager.QuickChat("PostIgnis2");
			NextTutorialStage();
		}
		
		if (TutorialStage == 50) {
			if (ViewManager.Manager["WorldMap"]["Swamp3"]["Icon"].HasChild("Chest")) {
				CreateTutorialArrow("TT50", "WorldMap", ViewManager.Manager["WorldMap"]["Swamp3"]["Icon"]["Chest"].Elements["ButtonFace"], new Vector3(-20, -60, -5), true);
			}
			
			if (Rules.GetGamestateInt("Swamp3_MegaChest", 0) != 0) {
				DestroyTutorialArrow("TT50");
				NextTutorialStage();
			}
		}
		
		// Stage 51 closes the Swamp3 section in town.
		if (TutorialStage == 51 && ViewManager.Manager.CurrentView.ViewID == "Town") {
			ViewManager.Manager.QuickChat("PostIgnis3");
			NextTutorialStage();
		}
		
		
		if (TutorialStage == 52 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			ViewManager.Manager.QuickChat("PreEnsi");
			QuestManager.AddQuest("Hills1");
			NextTutorialStage();
		}
		
		if (TutorialStage == 53 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			if (Rules.WonDungeon("Hills1")) {
				ViewManager.Manager.QuickChat("PostEnsi1");
				NextTutorialStage();
			}
		}
		
		if (TutorialStage == 54 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			QuestManager.CompleteQuest("Hills1");
			ViewManager.Manager.GetView<WorldmapView>().EnterView();
			NextTutorialStage();
		}
		
		if (TutorialStage == 55 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			ViewManager.Manager.QuickChat("PostEnsi2");
			NextTutorialStage();
		}
		
		if (TutorialStage == 56) {
			if (ViewManager.Manager["WorldMap"]["Hills1"]["Icon"].HasChild("Chest")) {
				CreateTutorialArrow("TT55", "WorldMap", ViewManager.Manager["WorldMap"]["Hills1"]["Icon"]["Chest"].Elements["ButtonFace"], new Vector3(-20, -60, -5), true);
			}
			
			if (Rules.GetGamestateInt("Hills1_MegaChest", 0) != 0) {
				DestroyTutorialArrow("TT55");
				NextTutorialStage();
			}
		}
		
		if (TutorialStage == 57 && ViewManager.Manager.CurrentView.ViewID == "Town") {
			ViewManager.Manager.QuickChat("PostEnsi3", delegate {
				ViewManager.Manager.QuickChat("SpencerPostEnsi1");
			});
			NextTutorialStage();
		}
		
		
		if (TutorialStage == 58 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			ViewManager.Manager.QuickChat("PreTheFloatingIsles");
			QuestManager.AddQuest("Hills2");
			NextTutorialStage();
		}
		
		// From here the checks use WonDungeonOnAnyLevel instead of WonDungeon.
		if (TutorialStage == 59 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			if (Rules.WonDungeonOnAnyLevel("Hills2")) {
				ViewManager.Manager.QuickChat("PostTheFloatingIsles1");
				NextTutorialStage();
			}
		}
		
		// Reuses arrow name TT55. Stage 56 destroyed it and cleared its flag, so it can be created
		// again here.
		if (TutorialStage == 60) {
			if (ViewManager.Manager["WorldMap"]["Hills2"]["Icon"].HasChild("Chest")) {
				CreateTutorialArrow("TT55", "WorldMap", ViewManager.Manager["WorldMap"]["Hills2"]["Icon"]["Chest"].Elements["ButtonFace"], new Vector3(-20, -60, -5), true);
			}
			
			if (Rules.GetGamestateInt("Hills2_MegaChest", 0) != 0) {
				DestroyTutorialArrow("TT55");
				NextTutorialStage();
			}
		}

		// Stage 62 is checked through else-if. When stage 61 advances in a frame, the stage-62
		// chat waits until the next frame.
		if (TutorialStage == 61) {
			if (ViewManager.Manager.CurrentView.ViewID == "Town" && FindBuilding("Tower") != null) {
				QuestManager.CompleteQuest("Hills2");
				ViewManager.Manager.GetView<WorldmapView>().EnterView();			
				NextTutorialStage();
			}
		} else if (TutorialStage == 62) {
			if (ViewManager.Manager.CurrentView.ViewID == "Town") {
				ViewManager.Manager.QuickChat("PostTheFloatingIsles2");
				NextTutorialStage();
			}
		}
		
		if (TutorialStage == 63 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			ViewManager.Manager.QuickChat("PreUppmas");
			QuestManager.AddQuest("Hills3");
			NextTutorialStage();
		}
		
		if (TutorialStage == 64 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			if (Rules.WonDungeonOnAnyLevel("Hills3")) {
				ViewManager.Manager.QuickChat("PostUppmas1");
				QuestManager.CompleteQuest("Hills3");
				ViewManager.Manager.GetView<WorldmapView>().EnterView();			
				NextTutorialStage();
			}
		}
		
		if (TutorialStage == 65) {
			if (ViewManager.Manager["WorldMap"]["Hills3"]["Icon"].HasChild("Chest")) {
				CreateTutorialArrow("TT65", "WorldMap", ViewManager.Manager["WorldMap"]["Hills3"]["Icon"]["Chest"].Elements["ButtonFace"], new Vector3(-20, -60, -5), true);
			}
			
			if (Rules.GetGamestateInt("Hills3_MegaChest", 0) != 0) {
				DestroyTutorialArrow("TT65");
				NextTutorialStage();
			}
		}
		
		if (TutorialStage == 66 && ViewManager.Manager.CurrentView.ViewID == "Town") {
			NextTutorialStage();
		}
		
		if (TutorialStage == 67 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			ViewManager.Manager.QuickChat("PreUkku");
			QuestManager.AddQuest("Glacier1");
			ViewManager.Manager.GetView<WorldmapView>().EnterView();			
			NextTutorialStage();
		}
		
		// When Ice1 is won, stage 68 completes Glacier1 and stage 69 shows SpencerEnd in the same
		// frame.
		if (TutorialStage == 68) {
			if (ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
				if (Rules.WonDungeonOnAnyLevel("Ice1")) {
					QuestManager.CompleteQuest("Glacier1");
					NextTutorialStage();
				}
			}
		}
		
		// Stage 69 plays SpencerEnd once Ice1 has been won.
		if (TutorialStage == 69 && ViewManager.Manager.CurrentView.ViewID == "WorldMap") {
			if (Rules.WonDungeonOnAnyLevel("Ice1")) {
				ViewManager.Manager.QuickChat("SpencerEnd");
				NextTutorialStage();
			}
		}

		// Arrow on the Ice1 chest until Ice1_MegaChest is set.
		if (TutorialStage == 70) {
			if (ViewManager.Manager["WorldMap"]["Ice1"]["Icon"].HasChild("Chest")) {
				CreateTutorialArrow("TT69", "WorldMap", ViewManager.Manager["WorldMap"]["Ice1"]["Icon"]["Chest"].Elements["ButtonFace"], new Vector3(-20, -60, -5), true);
			}
			
			if (Rules.GetGamestateInt("Ice1_MegaChest", 0) != 0) {
				DestroyTutorialArrow("TT69");
				NextTutorialStage();
			}
		}
		
		
		// Ending sequence built from nested callbacks: fade, the PostUkku chat, the "The End"
		// banner with the stage moving to 72, then after 12 the stage moves to 73, the Town view
		// is set, a second fade plays, the Credits chat runs, and the curtains close and reopen on
		// the world map.
		if (TutorialStage == 71 && ViewManager.Manager.CurrentView.ViewID == "Town") {
			
			// The stage stays at 71 until the PostUkku chat callback runs.
			ViewManager.Manager.GetView<ViewFadeToBlack>().Show(delegate {
				ViewManager.Manager.QuickChat("PostUkku", delegate {
					ViewEffects.FloatingBannerText("The End");
					NextTutorialStage();
					ViewManager.Manager.CurrentView.After(12, delegate {
						ViewFadeToBlack.bSkipUnload = true;
						NextTutorialStage();
						ViewManager.Manager.SetView("Town");
						ViewManager.Manager.GetView<ViewFadeToBlack>().Show(delegate {
							ViewManager.Manager.QuickChat("Credits", delegate {
								ViewEffects.CloseCurtains(delegate {
									ViewManager.Manager.SetView("WorldMap");
									ViewEffects.OpenCurtains(0);
								});
							});
						}, -1, "SepiaAtlas,end_dialog_bg_large");
					});
				});
			}, 3, "SepiaAtlas,end_dialog_bg_large");
			
		}
		
		// Stage 72 has no actions; stage 73 has no block at all.
		if (TutorialStage == 72) {

		}
		
		// Always true, so Update never stops at the tutorial step.
		return true;
	}
	
	//Properties
	public GameObject MainCamera {
		// Looks up "Main Camera" by name and caches it. The lookup repeats whenever the cached
		// reference is null.
		get {
			if (_MainCamera == null) {
				_MainCamera = GameObject.Find("Main Camera");
			}
			return _MainCamera;
		}
	}

	/// <summary>
	/// Lays animated water tiles along a diagonal: for column x, the cells at rows 2x+Offset and
	/// 2x+1+Offset. Example: x=3 fills (3,6) and (3,7). Column 14 gets nothing. Later columns shift
	/// 6 rows and column 15 gets only its second tile. A fixed river-bend sprite is placed last.
	/// </summary>
	public void CreateRiver() {
		
		// Create rivers 
		Actor NewObject;
		// Stops three columns short of the map width.
		for (int x = 0; x < Map.Width - 3; x++) {
			int Offset = 0;
			// Column 14 lies under the bridge and gets no water.
			if (x >= 14 && x <= 14) {
				// Underbridge
			} else {
				// Past the bridge, the river rows jump by 6.
				if (x > 14) {
					Offset = 6;
				}
				// Column 15 skips its first tile and keeps only the 2x+1+Offset one.
				if (x != 15) {
					NewObject = ActorFactory.CreateActor("Object");
					if (Rules.IsChristmas) {
						NewObject.pPhysics.Skeleton.AddRemap("blockhead_animation,river_ground_down", "TownChristmasAtlas,ground_down_snow");
						NewObject.pPhysics.Skeleton.AddRemap("blockhead_animation,river_ground_up", "TownChristmasAtlas,ground_up_snow");
					}
					NewObject.PlaySpriterAnimation("river/water_tile");
					// Each tile sits at its cell centre plus a fixed offset at z 800.
					NewObject.pPhysics.Position = Map.Cells[x, x * 2 + Offset].Center + new Vector3(192, -28, 800);
					((SpriterAnimationBone)NewObject.pPhysics.Skeleton.Bones[0]).FrameTime = Rules.Random(1, 20) / 10f;
				}
				
				NewObject = ActorFactory.CreateActor("Object");
				if (Rules.IsChristmas) {
					NewObject.pPhysics.Skeleton.AddRemap("blockhead_animation,river_ground_down", "TownChristmasAtlas,ground_down_snow");
					NewObject.pPhysics.Skeleton.AddRemap("blockhead_animation,river_ground_up", "TownChristmasAtlas,ground_up_snow");
				}
				NewObject.PlaySpriterAnimation("river/water_tile");
				// The random FrameTime is Rules.Random(1,20)/10, which starts tiles at different
				// points in the water animation.
				NewObject.pPhysics.Position = Map.Cells[x, x * 2 + 1 + Offset].Center + new Vector3(192, -28, 800);
				((SpriterAnimationBone)NewObject.pPhysics.Skeleton.Bones[0]).FrameTime = Rules.Random(1, 20) / 10f;
			}
		}
		
		// On Christmas the bend uses a snow background sprite.
		NewObject = ActorFactory.CreateActor("Object");
		if (Rules.IsChristmas) {
			NewObject.pPhysics.Skeleton.AddRemap("blockhead_animation,river_bend_bg", "TownChristmasAtlas,river_bend_bg_snow");
		}
		NewObject.PlaySpriterAnimation("river/river_bend");
		// Fixed bend position, at the same depth (5900) as the shadow mesh.
		NewObject.pPhysics.Position = new Vector3(1088, 500, 3000 * 2 - 100);
		((SpriterAnimationBone)NewObject.pPhysics.Skeleton.Bones[0]).FrameTime = Rules.Random(1, 20) / 10f;
	}
	
	/// <summary>
	/// Loads the town across many frames. Each yield lets OnGUI redraw the loading screen. The
	/// order matters: managers before blueprints, blueprints before map objects and villagers,
	/// views before SetupViews and building loading, and bStarted last so Update never runs against
	/// half-built state.
	/// </summary>
	IEnumerator Setup() {
		
		// Waits one frame so the loading screen appears before the heavy work starts.
		yield return new WaitForEndOfFrame();
		
		LoadingStatus = "Loading animations...";
		SoundManager.Init();
		SpriteManager.Release();
		ParticleManager.Release();
		SpriterAnimationManager.Init();
		SpriterAnimationManager.Instance.LoadAllAnimations();
		
		
		yield return new WaitForEndOfFrame();
		
		// Frees assets and memory left over after the animations are loaded.
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		
		MetricsManager.Init();
		InputManager.Init();
		AchivementManager.Init();
		IAPManager.Init();
		FlagManager.Init();
		LeanTween.init(2048);
		
		// Fresh collections on each town load. AddVillager and FindVillager need these before any
		// villager is added.
		VillagersByID = new Dictionary<string, Actor>();
		Villagers = new List<Actor>();
		
		MetricsManager.LogEvent("Navigate:EnterTown");
		
		// Load actor blueprints
		LoadingStatus = "Loading Blueprints...";
		yield return new WaitForEndOfFrame();
		ActorFactory.LoadBlueprints();
		DungeonFactory.LoadBlueprints();
		QuestFactory.LoadBlueprints();
		DialogFactory.LoadBlueprints();
		ClassManager.Init();
		BuildingManager.Init();
		EncounterManager.Init();
		
		LoadingStatus = "Loading Sounds...";
		SoundManager.PlayMusic("Blockhead Town");
		
		LoadingStatus = "Initializing Particles...";
		ParticleManager.Init(1000);
		
		//Create map
		LoadingStatus = "Initializing Map...";
		// Creates a new TownMap and sizes it to MapWidth by MapHeight cells.
		Map = new TownMap();
		Map.Init(MapWidth, MapHeight);
		
		// Create Terrain Mesh
		TownIso = Geometry.CreateIsoMesh(Map.Width * 64, Map.Height * 32, Map.Width, Map.Height, Geometry.Plane2AnchorPoint.BottomLeft, "tileiso", true);
		
		// Terrain sits at z 6000, behind the shadow mesh at 5900.
		TownIso.transform.position += new Vector3(0, 0, 3000 * 2);
		TownIso.GetComponent<Renderer>().material.shader = Shader.Find("ex2D/Alpha Blended");
		TownIso.GetComponent<Renderer>().material.mainTexture = SpriteManager.Instance.GetAtlas("TownTileAtlas1").texture;
		
		
		for (int X = 0; X < Map.Width; X++) {
			for (int Y = 0; Y < Map.Height; Y++) {
				char[] Choice = new char[]
				{'1', '2', '3', '4', '5', '6', 'W'};
				// Sprite IDs have the form "Atlas,Sprite" and are split on the comma into atlas
				// and sprite names.
				String SpriteID = TownMap.CharToSpriteID(Map.GetGroundTileAt(X, Y));
				Geometry.SetIsoMeshQuadTexture(TownIso, Map.Width, Map.Height, X, Y, SpriteID.Split(',')[0], SpriteID.Split(',')[1]);
			}
		}
		
		
		// Create Shadow Mesh
		ShadowIso = Geometry.CreateIsoMesh(Map.Width * 64, Map.Height * 32, Map.Width, Map.Height, Geometry.Plane2AnchorPoint.BottomLeft, "shadowiso", false);
		
		// The shadow mesh is 100 units in front of the terrain. Every quad starts with the blank
		// shadow sprite.
		ShadowIso.transform.position += new Vector3(0, 0, 3000 * 2 - 100);
		ShadowIso.GetComponent<Renderer>().material.shader = Shader.Find("ex2D/Alpha Blended");
		ShadowIso.GetComponent<Renderer>().material.mainTexture = SpriteManager.Instance.GetAtlas("TownShadowAtlas1").texture;
		
		for (int X = 0; X < Map.Width; X++) {
			for (int Y = 0; Y < Map.Height; Y++) {
				Geometry.SetIsoMeshQuadTexture(ShadowIso, Map.Width, Map.Height, X, Y, "TownShadowAtlas1", "town_shadow_blank");
			}
		}
		
		// Push the main camera to the middle of the map
		MainCamera.transform.position = new Vector3(800 - 100, 500, 0);
		
		
		//Create initial map items
		yield return new WaitForEndOfFrame();
		
		// Creates map contents one column per frame to keep individual frames short.
		for (int X = 0; X < Map.Width; X++) {
			yield return new WaitForEndOfFrame();
			Map.Create(X);
		}
		
		CreateRiver();
		
		LoadingStatus = "Finalizing objects...";
		yield return new WaitForEndOfFrame();
		
		JobController.Init();
		
		LoadingStatus = "Creating views...";
		yield return new WaitForEndOfFrame();
		// Builds the view manager on the UI camera and registers every town view with its numeric
		// argument.
		Views = new ViewManager("Town");
		GameObject UICamera = GameObject.Find("_UICamera");
		Views.Init(UICamera);
		
		// Sets ViewSystem.Mode to "Town".
		ViewSystem.Mode = "Town";
		
		Views.AddView("PlaceBuilding", 2, new PlaceBuildingView());
		Views.AddView("QuestComplete", 27, new QuestCompleteView("Town"));
		Views.AddView("Town", 0, new TownView());
		Views.AddView("WorldMap", 5, new WorldmapView());
		Views.AddView("DungeonDetails", 6, new DungeonDetailsView());
		
		Views.AddView("Shop", 7, new ShopView());
		Views.AddView("Decorate", 8, new ViewDecorate());
		Views.AddView("BuyItem", 9, new BuyItemView());
		Views.AddView("BuyConsumable", 10, new BuyConsumableView());
		Views.AddView("BuyAbility", 11, new BuyAbilityView());
		
		Views.AddView("Debug", 22, new ViewTownDebug());
		Views.AddView("PickClass", 12, new PickClassView());
		
		Views.AddView("PickEquipment", 14, new PickEquipmentView());
		Views.AddView("SelectItem", 15, new SelectItemView());
		Views.AddView("Storage", 16, new StorageView());
		Views.AddView("Quests", 18, new QuestsView());
		
		Views.AddView("FadeToBlack", 19, new ViewFadeToBlack()); 
		
		Views.AddView("BuildingInfo", 29, new BuildingInfoView());
		Views.AddView("PlotDialog", 28, new PlotDialogView());
		
		Views.AddView("JobDialog", 23, new JobDialogView());
		Views.AddView("ClassDetails", 25, new ClassDetailsView());
		Views.AddView("BuildingDetails", 26, new BuildingDetailsView());
		Views.AddView("PickClassAbility", 30, new PickClassAbilityView());
		
		Views.AddView("System", 20, new ViewSystem());
		Views.AddView("Bindings", 21, new ViewBindings());
		Views.AddView("PickReward", 32, new ViewPickReward());
		
		// Commands fired from views reach OnCommand through Views_OnCommand.
		Views.OnCommand += new _OnCommand(Views_OnCommand);
		
		GameController.CurrentController = GetComponent<GameController>();
		GetComponent<GameController>().GameTime = 0;
		
		GetComponent<GameController>().MapCamera = GameObject.Find("Main Camera").GetComponent<Camera>();
		GetComponent<GameController>().UICamera = GameObject.Find("_UICamera").GetComponent<Camera>();
		
		// Gesture subscriptions on static events. Unload removes each of these seven handlers.
		FingerGestures.OnDragMove += new FingerGestures.DragMoveEventHandler(FingerGestures_OnDragMove);
		FingerGestures.OnDragEnd += new FingerGestures.DragEndEventHandler(FingerGestures_OnDragEnd);
		FingerGestures.OnDragBegin += new FingerGestures.DragBeginEventHandler(FingerGestures_OnDragBegin);
		FingerGestures.OnTap += new FingerGestures.TapEventHandler(FingerGestures_OnTap);
		FingerGestures.OnFingerDown += new FingerGestures.FingerDownEventHandler(FingerGestures_OnFingerDown);
		FingerGestures.OnPinchMove += new FingerGestures.PinchMoveEventHandler(FingerGestures_OnPinchMove);
		FingerGestures.OnSwipe += new FingerGestures.SwipeEventHandler(FingerGestures_OnSwipe);
		
		// Pie-menu commands are forwarded to the view manager's FireCommand.
		PieMenuManager.Instance.OnCommand += ViewManager.Manager.FireCommand;
		
		LoadingStatus = "Setting up views...";
		yield return new WaitForEndOfFrame();
		
		// Must run after the PlaceBuilding view has been added above.
		SetupViews();
		// The town opens on the world map view.
		Views.SetView("WorldMap");
		
		//Add saved buildings
		if (Rules.HasGamestate("Buildings")) {
			
			LoadingStatus = "Creating buildings...";
			// Saved buildings are comma-separated entries, each "x.y.Blueprint.id" split on '.'.
			// Example: "12.20.Farm.7" becomes AddBuilding("Farm", 12, 20, "7", true). A blueprint
			// or id containing '.' would shift the fields.
			string[] Buildings = Rules.GetGamestateString("Buildings", String.Empty).Split(',');
			foreach(string buildingInfo in Buildings) {
				// Skips empty entries, such as the one produced by a trailing comma.
				if (!string.IsNullOrEmpty(buildingInfo)) {
					string[] buildingDetails = buildingInfo.Split('.');
					// A malformed entry is logged and skipped, and loading continues with the next
					// one.
					try {
						// bInitial true fires FirstPlacement on every restored building.
						AddBuilding(buildingDetails[2], Convert.ToInt32(buildingDetails[0]), Convert.ToInt32(buildingDetails[1]), buildingDetails[3], true);
					} catch (Exception ex) {
						Debug.LogError("Error adding bulding: " + buildingInfo + " , " + ex.ToString());
					}
				}
			}
			
		} else {
			
			// New map generation. Buildings placed here go through BuildBuilding with bInitial
			// false, so they get fresh IDs and no FirstPlacement event.
			LoadingStatus = "Creating new map...";
			
			// Use a brute force approach to generate the whole random map
			// and return "forced" assets
			// Create the rocks + wall
			// 
			// Rocky river
			for (int x = 2; x < Map.Width - 2; x++) {
				// Rocks are tried on cells 2..Width-3 by 2..Height-3, outside the square 5..25 by
				// 5..25. Only cells with x below 11, y below 16 and y above 8 get a rock, except
				// where x ≥ 8 and y ≥ 5, which is cliff. Example: (3,10) gets Rock1, while (9,10)
				// is cliff and stays empty.
				for (int y = 2; y < Map.Height - 2; y++) {
					// Wall
					if (y >= 5 && (y <= 25) && (x >= 5 && x <= 25)) {
						// No wall here
					} else if (x < 11 && y <= 29 && (y < 16)) {
						if (x >= 8 && y >= 5) {
							// White cliff
						} else {
							if (y > 8) {
								// RockRModel is 6, so the Rock1 branch runs and the 7–14 Rock2
								// range is not reached.
								int RockRModel = 6;
								if (RockRModel <= 6) {
									BuildBuilding("Rock1", x, y);
								}
								if (RockRModel >= 7 && RockRModel <= 14) {
									BuildBuilding("Rock2", x, y);
								}
							}
						}
					}
				}
			}
			
			// Trees are tried on every second cell outside the river and outside the central
			// square. The x < 15 rule excludes every column below 15, because y never reaches 35
			// here.
			for (int x = 2; x < Map.Width - 2; x += 2) {
				for (int y = 2; y < Map.Height - 2; y += 2) {
					if (!TownMap.InRiver(x, y)) {
						// Wall
						if (y >= 5 && (y <= 25) && (x >= 5 && x <= 25)) {
							// No wall here
						} else if (x < 15 && y <= 35) {
							// Don't have trees here
						} else {
							// The roll picks the tree. 0–1 gives Spruce, 2–3 Oak, 4–5 Pine, 6–8
							// one of the dead trees; any other value leaves the cell empty.
							int RandomI = Rules.Random(1, 10 * 3);
							if (RandomI >= 0 && RandomI <= 1) {
								BuildBuilding("Spruce", x, y);
							}
							if (RandomI >= 2 && RandomI <= 3) {
								BuildBuilding("Oak", x, y);
							}
							if (RandomI >= 4 && RandomI <= 5) {
								BuildBuilding("Pine", x, y);
							}
							if (RandomI == 6) {
								BuildBuilding("DeadTree1", x, y);
							}
							if (RandomI == 7) {
								BuildBuilding("DeadTree2", x, y);
							}
							if (RandomI == 8) {
								BuildBuilding("DeadTree3", x, y);
							}
						}
					}	
					
				}
			}
			
			// Starter buildings. The Build* entries are placeholders that BuildPrefabBuilding
			// later swaps for the building named in their PlotSlot.
			BuildBuilding("Farm", 10, 26);
			BuildBuilding("Cottage", 7, 28);
			BuildBuilding("BuildForge", 5, 16);
			BuildBuilding("BuildWoodmill", 5, 34);
			BuildBuilding("BuildInn", 17, 15);
			BuildBuilding("BuildTower", 24, 21);
			BuildBuilding("BuildMansion", 22, 24);
			BuildBuilding("BuildTrader", 20, 28);
		}
		
		
		// "Forced" map assets
		
		// Pink witch if the yule quest is in progress or not started
		if (Rules.IsChristmas && TutorialStage >= 15 && QuestManager.CompletedQuest("Yule1") == false) {
			// AddVillager returns any existing villager with the same blueprint, so these calls
			// and the unlocked list below never create duplicates.
			AddVillager("TownPinkWisp");
		}
		
		// Ickys slime if player has won a dungeon
		if (Rules.WonDungeonOnAnyLevel("Woods1") && TutorialStage > 10) {
			// Slime villager
			AddVillager("TownSlime");
		}

		// Misti's gift if player is doing main quest
		if (Rules.WonDungeonOnAnyLevel("Swamp2") && TutorialStage > 45) {
			// Misti's villager returns only after Swamp2 has been won and the stage is past 45.
			AddVillager("TownWisp");
		}
		
		// Adds every villager recorded as unlocked in Rules.
		foreach (string Villager in Rules.UnlockedVillagers) {
			AddVillager(Villager);
		}
		
		// QuestManager.Init runs inside this call, after buildings and villagers are in place.
		CheckLoadQuestProgress();
		ClassManager.CheckUnselectedClassAbilities();
		BuildingManager.CheckUnselectedBuildingAbilities();
		
		System.GC.Collect();

		ViewEffects.OpenCurtains(1.2f);
		
		// From here Update runs and OnGUI stops drawing the loading screen.
		bStarted = true;
		LoadingStatus = String.Empty;
		
		// Adds Accessory_Useless through Rules.AddItem every time the town finishes loading.
		Rules.AddItem("Accessory_Useless");
		
	}
	
	void FingerGestures_OnSwipe(Vector2 startPos, FingerGestures.SwipeDirection direction, float velocity)
	{
		ViewManager.Manager.OnSwipe(startPos, direction, velocity);
	}

	/// <summary>
	/// Returns the existing villager if one with this blueprint already exists, so there is at most
	/// one per blueprint. Otherwise it places a new one. Given both x and y, it uses that cell.
	/// Otherwise it tries up to 50 random empty, non-river cells, near the blueprint's TownAnchor
	/// building if it has one and within a default box if not. If every try fails, it falls back to
	/// Map.RandomCell(), which may be occupied.
	/// </summary>
	public Actor AddVillager(string Blueprint, int x = -1, int y = -1) {
		if (FindVillager(Blueprint) != null) {
			return FindVillager(Blueprint);
		}
		if (Blueprint == "TownSlime" && FindVillager("TownSlime") != null) {
			return FindVillager("TownSlime");
		}

		// TownSlime and TownSpider are refused, with null, until the stage passes 3 and 16
		// respectively.
		if (Blueprint == "TownSlime" && TutorialStage <= 3) {
			// DONT ADD THIS UNTIL USER HAS DONE THE "MENU CLICK EVENT"
			// REASON: CRASH!
			return null;
		}
		
		if (Blueprint == "TownSpider" && TutorialStage <= 16) {
			// DONT ADD THIS UNTIL USER HAS DONE THE "MENU CLICK EVENT"
			// REASON: CRASH!
			return null;
		}
		
		// Fallback cell, used when no explicit cell is given and all random tries fail.
		Cell NewCell = Map.RandomCell();
		// Both coordinates must be given. With only one, placement is random.
		if (x != -1 && y != -1) {
			NewCell = Map.GetCell(x,y);
		} else {
			Actor IdealBuilding = null;
			// The TownAnchor tag names a blueprint looked up through FindBuilding, and so through
			// BuildingMap.
			if (ActorFactory.Factory.Blueprints[Blueprint].HasTag("TownAnchor")) {
				IdealBuilding = FindBuilding(ActorFactory.Factory.Blueprints[Blueprint].GetTag("TownAnchor", String.Empty));	
			}
			int MinDistX = 0;
			int MaxDistX = 0;
			int MinDistY = 0;
			int MaxDistY = 0;
			// Box of ±4 cells around the anchor, clamped to the map. Example: anchor at (20,12)
			// gives x 16..24 and y 8..16.
			if (IdealBuilding != null) {
				MinDistX = Math.Max(0, IdealBuilding.CurrentCell.x - 4);
				MaxDistX = Math.Min(Map.Width - 1, IdealBuilding.CurrentCell.x + 4);
				MinDistY = Math.Max(0, IdealBuilding.CurrentCell.y - 4);
				MaxDistY = Math.Min(Map.Height - 1, IdealBuilding.CurrentCell.y + 4);
			} else {
				// Without an anchor, the box is 2..Width-15 by 2..Height-15, which is 2..15 on a
				// 30-cell map.
				MinDistX = 2;
				MaxDistX = Map.Width - 15;
				MinDistY = 2;
				MaxDistY = Map.Height - 15;
			}
			// At most 50 tries; the first empty cell outside the river is used.
			for (int i = 50; i > 0; i--) {
				int RandX = Rules.Random(MinDistX, MaxDistX);
				int RandY = Rules.Random(MinDistY, MaxDistY);
				if (Map.Cells[RandX, RandY].Building == null) {
					if (TownMap.InRiver(RandX, RandY) == false) {
						NewCell = Map.Cells[RandX, RandY];
						break;
					}
				}
			}
	    }
	         
		// An unknown blueprint is logged and returns null, with nothing registered.
		Actor NewActor = ActorFactory.CreateActor(Blueprint);
		if (NewActor == null) {
			Debug.LogWarning("Unknown villager: " + Blueprint);
			return null;
		}
		// A new GUID registers the villager for bubble tap routing. It is added to both
		// collections before it is placed in its cell.
		NewActor.ID = Guid.NewGuid().ToString();
		VillagersByID.Add(NewActor.ID, NewActor);
		Villagers.Add(NewActor);
		NewCell.AddActor(NewActor);
		NewActor.Update();
		// Gives the new villager a one-off spin as it appears.
		iTween.PunchRotation(NewActor.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(0, 0, 360), 1.5f);
		return NewActor;
	}

	/// <summary>
	/// In the Town and Decorate views a pinch zooms the camera. Elsewhere the delta goes to the
	/// view as a wheel value.
	/// </summary>
	void FingerGestures_OnPinchMove(Vector2 fingerPos1, Vector2 fingerPos2, float delta)
	{
		// Zoom applies only while the Town or Decorate view is current.
		if (Views.CurrentView.ViewID == "Town" || Views.CurrentView.ViewID == "Decorate") {
			Camera MC = this.MainCamera.GetComponent<Camera>();
			if (delta == 0) { return; }
			// Both signs subtract delta, so a positive delta shrinks the orthographic size and
			// zooms in. Example: size 300 with delta 50 gives 250.
			if (delta > 0) {
				MC.orthographicSize -= delta;
			}
			else {
				MC.orthographicSize -= delta;
			}
			// Keeps the size within 192–384. Example: 250 with delta 100 would give 150, which
			// clamps to 192.
			MC.orthographicSize = Mathf.Clamp(MC.orthographicSize, 192, 384);
		} else {
			// In any other view, the pinch delta is passed to the current view's OnWheel.
			Views.CurrentView.OnWheel(delta);
		}
	}

	void OnLevelWasLoaded(int Level) {
		// Only level index 2 sets up the town. Start passes 2 itself when this message did not
		// arrive.
		if (Level != 2) { return; }
		Rules.FlushPrefs();
		
		QualitySettings.vSyncCount = 1;
		Application.targetFrameRate = 60;
		QualitySettings.pixelLightCount = 0;
		QualitySettings.antiAliasing = 0;
		// Instance must be set before Setup runs, because code reached from Setup reads it.
		Instance = this;
		bLoaded = true;
		// Starts the multi-frame load. bLoaded has already been set, so Start will not launch it
		// again.
		StartCoroutine(Setup());
	}

	void Views_OnCommand(string ID) {
		OnCommand(ID);
	}
	
	/// <summary>
	/// Tears the town down before another level loads. The static gesture events would otherwise
	/// keep calling handlers on this controller after it is gone.
	/// </summary>
	public void Unload()
	{
		// Removes the seven gesture handlers that Setup added.
		FingerGestures.OnDragMove -= FingerGestures_OnDragMove;
		FingerGestures.OnDragEnd -= FingerGestures_OnDragEnd;
		FingerGestures.OnDragBegin -= FingerGestures_OnDragBegin;
		FingerGestures.OnTap -= FingerGestures_OnTap;
		FingerGestures.OnFingerDown -= FingerGestures_OnFingerDown;
		FingerGestures.OnPinchMove -= FingerGestures_OnPinchMove;
		FingerGestures.OnSwipe -= FingerGestures_OnSwipe;
		PieMenuManager.Instance.OnCommand -= OnCommand;
		SpriterAnimationManager.Shutdown();
		SpriteManager.Release();
		ParticleManager.Release();
		
		// The meshes are destroyed and their fields nulled, so a second call is harmless.
		if (TownIso != null) {
			Destroy(TownIso);
			TownIso = null;
		}
		if (ShadowIso != null) {
			Destroy(ShadowIso);
			ShadowIso = null;
		}
	}
	
	void FingerGestures_OnDragBegin(Vector2 fingerPos, Vector2 startPos)
	{
		
		if (!Views.OnDragBegin(fingerPos))
		{
		}
	}
	
	
	void FingerGestures_OnDragEnd(Vector2 fingerPos)
	{
		if (!Views.OnDragEnd(fingerPos))
		{
		}
	}
	
	/// <summary>
	/// Pans the camera when no view consumed the drag, but only in the Town and Decorate views.
	/// </summary>
	public void FingerGestures_OnDragMove(Vector2 fingerPos, Vector2 delta)
	{
		// Views.OnDragMove returns true when a view consumed the drag.
		if (!Views.OnDragMove(fingerPos, delta)) {
			Views.OnDragMove(fingerPos, delta);
			
			// World units per screen pixel, scaled to a 1024×768 reference and the current zoom.
			// Example: height 768 and size 384 give 1.0; size 192 gives 0.5.
			float pixelVert = ((768f / Screen.height) * this.MainCamera.GetComponent<Camera>().orthographicSize / 384f);
			float pixelHorz = ((1024f / Screen.width) * this.MainCamera.GetComponent<Camera>().orthographicSize / 384);
			
			if (Views.CurrentView == Views["Town"]
			    || Views.CurrentView == Views["Decorate"])
			{
				// The camera moves against the finger delta, so the map follows the finger.
				// ClampMainCamera then pulls it back inside the bounds.
				this.MainCamera.transform.position += new Vector3(-delta.x * pixelHorz, -delta.y * pixelVert, 0);
				this.ClampMainCamera();
			}
		}
		
	}

	/// <summary>
	/// Swaps the "Build"+Prefab placeholder for its real building in the same cell and finishes
	/// construction at once. The placeholder must be findable through FindBuilding and must carry a
	/// PlotSlot.
	/// </summary>
	void BuildPrefabBuilding(string Prefab) {
		Actor PlacedBuilding = FindBuilding("Build" + Prefab);
		QualeVel.Parts.PlotSlot Plot = PlacedBuilding.GetPart<PlotSlot>();
		int X = PlacedBuilding.CurrentCell.x;
		int Y = PlacedBuilding.CurrentCell.y;
		// Position and target blueprint are read before the placeholder is destroyed.
		string FinalBuilding = Plot.Building;
		PlacedBuilding.Destroy();
		string NewID = BuildBuilding(FinalBuilding, X, Y);
		// A zero TimeSpan makes construction end now, and it is then finished immediately.
		Rules.SetBuildingConstructionEnd(NewID, DateTime.Now + new TimeSpan(0, 0, 0));
		Rules.FinishBuildingConstruction(NewID, true);	
	}
	
	/// <summary>
	/// Handles a tap on a building. In Decorate the tap goes to ViewDecorate; otherwise the
	/// building's OnClickBuilding event runs first.
	/// </summary>
	void ClickBuilding(Actor Building) {

		// In decorate mode, the player moves buildings
		if (Views.CurrentView == Views["Decorate"]) {
			(Views["Decorate"] as ViewDecorate).ClickBuilding(Building);
		// Otherwise, it's just a regular building either under construction or built
		} else {
			// If the event handlers return false, the click stops here.
			if (!Building.FireEvent("OnClickBuilding")) { return; }
			
			// A building under construction is finished once its remaining time is zero or below.
			// Built buildings need nothing more here.
			if (Rules.BuildingBeingBuilt(Building.ID)) {
				if (Rules.BuildBuiltSecondsRemaining(Building.ID) <= 0) {
					Rules.FinishBuildingConstruction(Building.ID, true);
				}
			} else {
				
				return;
			}
		}
	}
	
	/// <summary>
	/// Tile taps in Town act only when the cell holds a building. In Decorate, empty cells go to
	/// ClickTile.
	/// </summary>
	void OnTileclick(int x, int y) {
		if (Views.CurrentView == Views["Town"]) {
			if (Map.GetCell(x, y).Building != null) {
				ClickBuilding(Map.GetCell(x, y).Building);
			}
		}
		
		if (Views.CurrentView == Views["Decorate"]) {
			if (Map.GetCell(x, y).Building != null) {
				(Views["Decorate"] as ViewDecorate).ClickBuilding(Map.GetCell(x, y).Building);
			} else {
				(Views["Decorate"] as ViewDecorate).ClickTile(x, y);
			}
		}
		
	}

	/// <summary>
	/// Creates the actor, sets its ID, adds it to the cell and plays a scale punch. Actors tagged
	/// Tree are also listed under "Tree" in BuildingMap. FirstPlacement fires only when bInitial is
	/// true.
	/// </summary>
	public Actor AddBuilding(string Blueprint, int x, int y, string id, bool bInitial = false) {
		Actor NewBuilding = ActorFactory.CreateActor(Blueprint);
		// The GameObject name carries the blueprint and id for identification in the scene.
		NewBuilding.GO.name = "building - " + Blueprint + " id:" + id;
		NewBuilding.ID = id;
		TownCell Cell = Map.GetCell(x, y);
		Cell.AddActor(NewBuilding);
		// Scale punch played on the building's first bone when it appears.
		LeanTween.punchscale(NewBuilding.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(0.4f, 0.4f, 0), 1);
		Building NewBuildingPart = NewBuilding.GetPart<Building>();
		if (NewBuildingPart != null) {
			NewBuildingPart.UpdateOverlays(false);
		}
		
		// Creates the "Tree" list on first use.
		if (NewBuilding.HasTag("Tree")) {
			if (!BuildingMap.ContainsKey("Tree")) {
				BuildingMap.Add("Tree", new List<Actor>());
			}
			BuildingMap["Tree"].Add(NewBuilding);
		}

		// FirstPlacement is fired only when bInitial is true.
		if (bInitial == true) {
			NewBuilding.FireEvent("FirstPlacement");
		}
		
		return NewBuilding;
	}
	
	/// <summary>
	/// Takes the next ID from Rules and adds the building under it. Returns the ID, which callers
	/// such as BuildPrefabBuilding pass to construction rules.
	/// </summary>
	public string BuildBuilding(string Blueprint, int x, int y, bool bInitial = false, bool bFocus = false) {
		// Each call takes a new building ID from Rules.GetNextBuildingID.
		string NewBuildingID = Rules.GetNextBuildingID();
		Actor NewBuilding = AddBuilding(Blueprint, x, y, NewBuildingID, bInitial);	
		if (NewBuilding != null) {
			if (bFocus) {
				NewBuilding.CenterCamera();
			}
		}
		return NewBuildingID;
	}
	
	/// <summary>
	/// True when every resource the blueprint has a "&lt;Resource&gt;Cost" tag for is affordable.
	/// Missing tags count as free. Example: WoodCost 20 against 15 wood returns false.
	/// </summary>
	public bool BuildingCostOK(string Blueprint) {
		foreach (string ResName in Rules.Resources) {
			if (ActorFactory.Factory.Blueprints[Blueprint].Tags.ContainsKey(ResName + "Cost")) {
				// The tag value must parse as an integer; Convert.ToInt32 throws otherwise.
				int Cost = Convert.ToInt32(ActorFactory.Factory.Blueprints[Blueprint].GetTag(ResName + "Cost", String.Empty));
				if (Rules.GetResource(ResName) < Cost) {
					return false;
				}
			}
		}
		return true;
	}
	
	/// <summary>
	/// Routes view and pie-menu commands. Detail and Job commands hand the whole command string to
	/// their view and switch to it. Command:Info shows LastMenuActor's blueprint. Adventure leaves
	/// the town scene.
	/// </summary>
	public void OnCommand(string Command) {
		
		if (ViewManager.Manager.CurrentView != null) {
			
		}
		
		// Matches by substring, and the checks run in order; the first match returns.
		if (Command.Contains("Command:ClassDetail")) {
			ClassDetailsView.JobCommand = Command;
			Views.SetView("ClassDetails");
			return;
		}
		
		if (Command.Contains("Command:BuildingDetail")) {
			BuildingDetailsView.JobCommand = Command;
			Views.SetView("BuildingDetails");
			return;
		}
		
		if (Command.Contains("Command:Job")) {
			JobDialogView.JobCommand = Command;
			Views.SetView("JobDialog");
			return;
		}
		
		
		// Requires LastMenuActor to be set.
		if (Command == "Command:Info") {
			(Views["BuildingInfo"] as BuildingInfoView).Building = LastMenuActor.Blueprint;
			Views.SetView("BuildingInfo");
		}
		
		// Marks hard difficulty as used, clears the saved equipment slots and starts at level 1 of
		// the dungeon chosen in PickEquipment.
		if (Command == "Adventure" || Command == "Command-Adventure") {
			if (Rules.GetDifficulty() == "Hard") {
				Rules.SetGamestateInt("UsedHard", 1);
			}
			
			AdventureController.OriginalAccessory = null;
			AdventureController.OriginalWeapon = null;
			AdventureController.OriginalArmor = null;
			// Takes the dungeon chosen in the PickEquipment view.
			AdventureController._CurrentDungeon = QualeVel.PickEquipmentView.Dungeon;
			AdventureController._CurrentLevel = 1;
			// The level switch happens inside the curtain callback, after the curtains have
			// closed.
			ViewEffects.CloseCurtains(delegate {
                QualeVel.Parts.Combat.KilledThisDungeon = 0;
				// Clears bStarted before Unload, so Update stops touching released managers before
				// the Adventure level loads.
				bStarted = false;
				Unload();
				Application.LoadLevel("Adventure");
			});
		}
	}
	
	/// <summary>
	/// Converts a screen point to an isometric tile. It first finds a coarse 64×32 box, then checks
	/// the four corner triangles that lie outside the tile's diamond and moves to the neighbouring
	/// staggered tile when the point falls in one.
	/// </summary>
	public Vector2i CheckTileHit(Vector3 HitScreenPosition)
	{
		Vector3 tilePosition = MainCamera.GetComponent<Camera>().ScreenToWorldPoint(HitScreenPosition);
		
		// Integer division happens before the ×2, so the coarse row is always even.
		int newX = Mathf.Clamp((int)(tilePosition.x + 32) / 64, 0, Map.Width - 1);
		int newY = Mathf.Clamp((int)tilePosition.y / 32 * 2, 0, Map.Height - 1);
		
		// Offsets inside the coarse box, with x from 0 to 64 and y from 0 to 32 around the
		// diamond.
		int x_diff = (int)tilePosition.x - (newX * 64) + 32;
		int y_diff = (int)tilePosition.y - (newY * 16);
		
		// Example: world point (100,70) gives coarse (2,4), x_diff 4 and y_diff 6. Since 4+12 is
		// under 32, this is the lower-left corner, and the result is (1,3).
		if ((x_diff < 32 && y_diff < 16) && ((x_diff) + 2 * (y_diff)) < 32 )
		{
			--newX;
			--newY;
		}
		else if ((x_diff > 32 && y_diff < 16) && ((64 - x_diff) + 2 * (y_diff)) < 32 )
		{
			--newY;
		}
		else if ((x_diff < 32 && y_diff > 16) && ((x_diff) + 2 * (32 - y_diff)) < 32 )
		{
			++newY;
			--newX;
		}
		else if ((x_diff > 32 && y_diff > 16) && ((64 - x_diff) + 2 * (32 - y_diff)) < 32 )
		{
			++newY;
		}
		
		// Clamped again, because corner shifts can step off the map.
		newX = Mathf.Clamp(newX, 0, Map.Width - 1);
		newY = Mathf.Clamp(newY, 0, Map.Height - 1);
		
		return new Vector2i(newX, newY);
	}
	
	void FingerGestures_OnFingerDown(int fingerIndex, Vector2 fingerPos)
	{
		if (!Views.OnFingerDown(fingerIndex, fingerPos))
		{
		}
	}
	
	/// <summary>
	/// Collider names have the form "TapCommand-Click…Bubble:&lt;villagerID&gt;". The part after
	/// ':' selects the villager, which receives the matching bubble event. Returns true only when
	/// that villager exists, and the tap is then consumed.
	/// </summary>
	private bool PerformClickCommand(string Command) {
		
		if (Command.StartsWith("TapCommand-ClickQuestBubble")) {
			// The name must contain ':' followed by the ID, or index 1 does not exist.
			string[] CommandChunks = Command.Split(':');
			if (VillagersByID.ContainsKey(CommandChunks[1])) {
				VillagersByID[CommandChunks[1]].FireEvent("QuestBubbleClicked");
				return true;
			}
		}
		
		if (Command.StartsWith("TapCommand-ClickWaitBubble")) {
			string[] CommandChunks = Command.Split(':');
			if (VillagersByID.ContainsKey(CommandChunks[1])) {
				VillagersByID[CommandChunks[1]].FireEvent("WaitBubbleClicked");
				return true;
			}
		}
		
		if (Command.StartsWith("TapCommand-ClickThoughtBubble")) {
			string[] CommandChunks = Command.Split(':');
			if (VillagersByID.ContainsKey(CommandChunks[1])) {
				VillagersByID[CommandChunks[1]].FireEvent("ThoughtBubbleClicked");
				return true;
			}
		}
		
		return false;
		
	}

	/// <summary>
	/// Views get the tap first. If no view handled it in Town or Decorate, a line is cast along +z
	/// through the tap point to find the target.
	/// </summary>
	public void FingerGestures_OnTap(Vector2 TapScreenPosition) {
		// Views.OnTap returns true when a view handled the tap.
		if (!Views.OnTap(TapScreenPosition)) {
			// World hit-testing runs only in the Town and Decorate views.
			if (Views.CurrentView == Views["Town"] || Views.CurrentView == Views["Decorate"]) {
				
				// Converts the tap from screen to world coordinates for the raycast.
				Vector3 TapLocalPosition = MainCamera.GetComponent<Camera>().ScreenToWorldPoint(TapScreenPosition);
				DebugV1 = new Vector3(TapLocalPosition.x, TapLocalPosition.y, 0);
				DebugV2 = new Vector3(TapLocalPosition.x, TapLocalPosition.y, 10000);
				
				Actor BestHit = null;
				float BestHitDist = 999999;
				bool HittestName = false;
				// White square tilehit
				foreach (RaycastHit Hit in Physics.RaycastAll(new Vector3(TapLocalPosition.x, TapLocalPosition.y, -10000), new Vector3(0,0,1))) {

					// Tap-command colliders win over everything else. Inputs are cleared so the
					// same press is not handled again.
					if (Hit.collider.name.StartsWith("TapCommand-")) {
						if (PerformClickCommand(Hit.collider.name) == true) {
							cInput.ClearDownInputs();
							Input.ResetInputAxes();
							return;
						}
					}
					
					// Remembers that the terrain mesh was under the tap, which the tile fallback
					// needs.
					if (Hit.collider.name.Contains("tileiso")) {
						HittestName = true;
					}
					
					HitTestTag Tag = Hit.collider.GetComponent<HitTestTag>();
					// Only visible colliders whose actor has a Building part can be chosen.
					if (Tag != null && Tag.ParentActor != null && Tag.ParentActor.HasPart("Building") && Hit.collider.GetComponent<Renderer>().enabled == true) {
						// Putting this in here to ensure we don't pick up the actor
						// if there's a closer piece of terrain
						Vector3 Pos = Tag.ParentActor.pPhysics.Position;
						// RaycastAll results come in no fixed order, so the lowest actor z
						// (nearest the camera) is kept. Each candidate must also pass a
						// pixel-perfect sprite test.
						if (Pos.z < BestHitDist) {
							
							exSprite Sprite = Hit.collider.gameObject.GetComponent<exSprite>();
							// The pixel test skips transparent parts of a sprite.
							if (Sprite != null && SpriteManager.PixelPerfectHitTest(TapLocalPosition, Sprite)) {
								BestHitDist = Tag.ParentActor.pPhysics.Position.z;
								BestHit = Tag.ParentActor;
							}
						}
					}
				}
				
				// A building hit takes priority over the tile underneath it.
				if (BestHit != null) {
					ClickBuilding(BestHit);
					return;
				} else if (HittestName) {
					// Falls back to a tile click only when the terrain was hit.
					Vector2i Cell = CheckTileHit(TapScreenPosition);
					OnTileclick(Cell.x, Cell.y);
				}
			}
		}
		return;
	}

    /// <summary>
    /// Initialises quests, then shows FirstDeath_Chat1 when the saved N_Die and N_Farm counts are
    /// at least 1 and quest FF1 is not present.
    /// </summary>
    void CheckLoadQuestProgress()
    {
		QuestManager.Init();
        // All three conditions must hold for the chat to show.
        if (Rules.GetGamestateInt("N_Die", 0) >= 1 && QuestManager.HasQuest("FF1") == false && Rules.GetGamestateInt("N_Farm", 0) >= 1)
        {
			Views.ShowChat("FirstDeath_Chat1");
        }
    }
	
	/// <summary>
	/// Runs every frame. Buildings under construction are tinted translucent green and get a build
	/// progress bar once. Each running job without a bar gets one attached to its building,
	/// replacing any JobProgressBar already there.
	/// </summary>
	void UpdateJobProgressBars() {
		foreach (string BuildingID in Map.BuildingsByID.Keys) {

			// Checks every building on the map for construction state each frame.
			if (Rules.BuildingBeingBuilt(BuildingID)) {
				Map.BuildingsByID[BuildingID].pPhysics.Skeleton.Bones[0].BoneObject.GetComponent<exSprite>().color = new Color(0.25f, 1f, 0.25f, 0.5f);
				Actor UseBuilding = Map.BuildingsByID[BuildingID];
				if (!UseBuilding.HasPart("BuildProgressBar")) {
					// Added only once, because the HasPart check guards it.
					UseBuilding.AddPart(new QualeVel.Parts.BuildProgressBar());
				}
			} 
		}
		foreach (string JobTypeID in JobController.RunningJobs.Keys) {
			foreach (JobStatus Job in JobController.RunningJobs[JobTypeID]) {
				// A job whose building cannot be found keeps a null bar and is tried again next
				// frame. FindBuildingByID logs an error each time.
				if (Job.ProgressBar == null) {
					string str = Job.Properties["Building"];
					Actor CurrentBuilding = this.FindBuildingByID(Job.BuildingID);
					if (CurrentBuilding != null) {
						Job.ProgressBar = new QualeVel.Parts.JobProgressBar();
						Job.ProgressBar.Job = Job;
						// Removes any old bar first, so a building never shows two job bars.
						if (CurrentBuilding.HasPart(Job.ProgressBar.Name)) {
							CurrentBuilding.RemovePart(CurrentBuilding.GetPart<QualeVel.Parts.JobProgressBar>());
						}
						CurrentBuilding.AddPart(Job.ProgressBar);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Sends AITownFrame to each villager once per frame.
	/// </summary>
	void UpdateVillagers() {
		if (Villagers != null) {
			foreach (Actor villager in Villagers) {
				villager.FireEvent("AITownFrame");
			}
		}
	}

	void CheckResourceNodes() {

	}
	
	
	/// <summary>
	/// Keeps the view inside the town area. The left edge must stay at x ≥ 0 and the lower edge at
	/// y ≥ 16. The upper edge must stay at or below max(960, Screen.height) and the right edge at
	/// or below max(1824, Screen.width).
	/// </summary>
	void ClampMainCamera()
	{
		
		// Viewport corners (0,0) and (1,1) in world space.
		Vector3 topLeftView = Camera.main.ViewportToWorldPoint(new Vector3(0, 0, 0));
		Vector3 bottomRightView = Camera.main.ViewportToWorldPoint(new Vector3(1f, 1f, 0));
		
		float cameraDx = 0, cameraDy = 0;
		if (topLeftView.x < 0)
		{
			cameraDx = -topLeftView.x;
		}
		
		// Pushes the camera up when the lower edge goes below y 16.
		if (topLeftView.y < (0 + 16))
		{
			cameraDy = -((topLeftView.y) - 16);
		}
		
		// Written after the lower-edge check, so it wins when the view is taller than the allowed
		// range.
		if (bottomRightView.y > (Math.Max(960, Screen.height)))
		{
			cameraDy = -((bottomRightView.y) - Math.Max(960, Screen.height));
		}
		
		// Example: right edge at 1900 on a 1024-wide screen gives dx = -(1900 - 1824) = -76.
		if (bottomRightView.x > (Math.Max(1824, Screen.width)))
		{
			cameraDx = -((bottomRightView.x) - Math.Max(1824, Screen.width));
		}
		
		// Applies both corrections in a single move.
		MainCamera.transform.position += new Vector3(cameraDx, cameraDy, 0);
	}
	
	
	/// <summary>
	/// Passes LateUpdate to the view manager once a current view exists.
	/// </summary>
	void LateUpdate()
	{
		if (ViewManager.Manager != null && ViewManager.Manager.CurrentView != null)
		{
			ViewManager.Manager.LateUpdate();
		}
	}
	
	/// <summary>
	/// Per-frame loop once started. The tutorial runs first, then subsystems, ambient sound and
	/// camera clamp. After that the popup queues are checked in order: completed quests, building
	/// unlocks, new quests. Showing any popup returns early, so there is at most one per frame, and
	/// the job markers, HUD count and key handling wait until a frame with no popup.
	/// </summary>
	void Update()
	{
		// Reset every frame, even before start.
		UpdateCount = 0;
		
		// Nothing runs until Setup has finished.
		if (!bStarted) {
			return;
		}
		
		GetComponent<GameController>().GameTime += Time.deltaTime;
		
		// UpdateTutorial always returns true, so this early return is never taken.
		if (!UpdateTutorial()) {
			return;
		}
		
		Views.Update();
		SoundManager.Update();
		QuestManager.Update();
		JobController.Update();
		ParticleManager.Update();
		UpdateJobProgressBars();
		UpdateVillagers();
		
		// Check to play ambient sounds
		AmbientTime -= Time.deltaTime;
		// Adds the next interval to the current value, which may be below zero. Example: at -0.02
		// with a roll of 30, the next sound plays in about 29.98 s.
		if (AmbientTime <= 0) {
			AmbientTime += Rules.Random(15, 60);
			SoundManager.PlaySound("Birds1");	
		}
		
		// Clamps every frame, so zoom changes are also corrected.
		ClampMainCamera();
		
		// Counts the static delay down once per frame while it is above zero.
		if (DelayQuestComplete > 0) {
			DelayQuestComplete -= Time.deltaTime;
		}
		
		// Check for completed quests (show one at a time)
		if (Views.CurrentView == Views["Town"] || Views.CurrentView == Views["WorldMap"]) {
			// Completed quests are finished one per frame, and only after DelayQuestComplete has
			// run out.
			if (QuestManager.CompletedQuestsMessages.Count > 0 && DelayQuestComplete <= 0) {
				SoundManager.PlaySound("Complete");
				string id = QuestManager.CompletedQuestsMessages.Dequeue();
				QuestManager.CompleteQuest(id);
				return;
			}
		}
		
		// Building unlock dialogs appear only while the Town view is current.
		if (Views.CurrentView == Views["Town"] && NewBuildingMessages.Count > 0) {
			SoundManager.PlaySound("Chime");
			string BuildingMessage = NewBuildingMessages.Dequeue();
			Views.ShowDialog("You have unlocked the " + BuildingMessage + "!", "Building Unlock");
			return;
		}

		// Check for new quests, display them to the player
		if (Views.CurrentView == Views["Town"] || Views.CurrentView == Views["WorldMap"]) {
			// New quests are announced in both the Town and WorldMap views.
			if (QuestManager.NewQuests.Count > 0) {
				SoundManager.PlaySound("Ding");
				string NewQuestID = QuestManager.NewQuests.Dequeue();
				Views.ShowDialog(QuestManager.GetQuest(NewQuestID).Name, "Quest Received");
				return;
			}
		}
		
		// Adds a CollectTarget to the building of each finished job, once, while in town. The
		// index loop reads the list without enumerating it.
		if (Views.CurrentView == Views["Town"]) {
			// Check for completed jobs, click on a building when a job is done to finish it
			foreach (string JobTypeID in JobController.RunningJobs.Keys) {
				for (int i = 0; i < JobController.RunningJobs[JobTypeID].Count; i++) {
					QualeVel.JobStatus Job = JobController.RunningJobs[JobTypeID][i];
					// Only finished jobs get a collect marker on their building.
					if (Job.Complete) {
						Actor Building = FindBuildingByID(Job.BuildingID);
						if (Building != null) {
							// The HasPart check keeps a single CollectTarget per building.
							if (!Building.HasPart("CollectTarget")) {
								Building.AddPart(new QualeVel.Parts.CollectTarget(Job.JobTypeID));
							}
						} else {
							Debug.Log("Can't find an: " + Job.Properties["Building"]);
						}
					}
				}
			}
		}
		
		// Update HUD
		((Views["Town"]["QuestCountText"]) as ViewLabel).Font.GetComponent<exSpriteFont>().text = QuestManager.ActiveQuestCount().ToString();
		
		// Debug shortcuts need Right Alt held together with the function key.
		if (InputManager.GetKeyDown(KeyCode.F2) && Input.GetKey(KeyCode.RightAlt)) {
			ViewManager.Manager.SetView("Debug");
		}
		
		if (InputManager.GetKeyDown(KeyCode.F8) && Input.GetKey(KeyCode.RightAlt)) {
			ViewEffects.OpenCurtains(0);
		}
		
		if (InputManager.GetKeyDown(KeyCode.F11) && Input.GetKey(KeyCode.RightAlt)) {
			SpriterAnimationManager.Instance.LoadAllAnimations();
		}

		// Keyboard keys that are not these mouse buttons. PageDown and PageUp zoom as wheel steps
		// of -32 and +32; any other key goes to the view manager.
		if (InputManager.anyKeyDown && !InputManager.GetMouseButtonDown(0) && !InputManager.GetMouseButtonUp(1) && !InputManager.GetMouseButtonUp(2)) {
			// Catch quick zoom
			if (InputManager.GetKeyDown(KeyCode.PageDown)) {
				// PageDown sends -32 to the current view's OnWheel and PageUp sends +32.
				Views.CurrentView.OnWheel(-32);
			} else if (InputManager.GetKeyDown(KeyCode.PageUp)) {
				Views.CurrentView.OnWheel(32);				
			} else {
				Views.AnyKeyDown();
			}
		}
	}
	
	/// <summary>
	/// Looks the ID up in the map's BuildingsByID. A missing ID is logged as an error and returns
	/// null.
	/// </summary>
	public Actor FindBuildingByID(string ID) {
		try {
			return Instance.Map.BuildingsByID[ID];
		} catch (Exception) {
			Debug.LogError("Can't find building: " + ID);
			return null;
		}
	}
	
	/// <summary>
	/// Linear search that returns the first villager with this blueprint, or null.
	/// </summary>
	public Actor FindVillager(String Blueprint) {
		foreach (Actor Villager in Villagers) {
			if (Villager.Blueprint == Blueprint) {
				return Villager;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Returns null when the key is absent, otherwise the first actor listed under it.
	/// </summary>
	public Actor FindBuilding(String Blueprint) {
		if (!BuildingMap.ContainsKey(Blueprint)) { return null; }
		return BuildingMap[Blueprint][0];
	}
	
}
