/*
 * Runs the Adventure scene: the Setup coroutine starts the managers, loads blueprints, creates the
 * hero and the views and subscribes to gesture input, then LoadMap builds, populates and fogs a
 * floor. Update ticks the managers each frame and then handles at most one of these, in order: the
 * death countdown, the door countdown, loading the next floor, a queued loot popup, or turns and
 * keys. A round runs the player first, then a snapshot of ActiveActors one actor at a time across
 * frames. Static fields keep the dungeon, floor, difficulty and starting gear across scene loads,
 * and Close and Unload detach events and release managers before another scene loads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using QualeVel.Particles;
using QualeVel.Parts;
using QualeVel.MapMaker;

namespace QualeVel
{
	// The controller of scene "Adventure". It is the scene's GameController too, so Actor.IsPlayer and
	// Actor.CenterCamera (which read GameController.CurrentController) see the same Player and MapCamera.
	public class AdventureController : GameController
	{
		/// <summary>
		/// Chosen by DifficultyOf from a name suffix or the player's setting.
		/// </summary>
		public enum DungeonDifficulty
		{
			Easy,
			Hard,
			Savage
		}

		/// <summary>
		/// One line of the results lists: an item blueprint with amount 1 in ItemEntries, or
		/// "Jewel" with a count in JewelEntries.
		/// </summary>
		public class CollectionEntry
		{
			public string Message;
			public int Amount;

			public CollectionEntry(string _Message, int _Amount)
			{
				Message = _Message;
				Amount = _Amount;
			}
		}

		/// <summary>
		/// Set in OnLevelWasLoaded and cleared in Unload.
		/// </summary>
		public static AdventureController Controller;

		/// <summary>
		/// Key into DungeonFactory.Factory.Dungeons; _CurrentLevel is the 1-based floor, raised by
		/// Update when bLoadNextMap is set and clamped by LoadMap.
		/// </summary>
		public static string _CurrentDungeon = "Tutorial1";
		public static int _CurrentLevel = 1;
		public static DungeonDifficulty CurrentDifficulty = DungeonDifficulty.Easy;
		/// <summary>
		/// Static so that the map is reachable without an instance; OnLevelWasLoaded resets it to
		/// null.
		/// </summary>
		public static Map CurrentMap_;
		/// <summary>
		/// Half the side of the square CheckSeen scans: 9 means a 19 by 19 block of cells around
		/// the hero.
		/// </summary>
		public static int Visibility = 9;

		/// <summary>
		/// Filled once, on the first Setup that finds OriginalWeapon null, from PickEquipmentView;
		/// later runs leave them as they are.
		/// </summary>
		public static string OriginalWeapon;
		public static string OriginalArmor;
		public static string OriginalAccessory;
		public static string OriginalConsumable;

		// Gear that chests and bosses drop, by tier (1 Woods, 2 Swamp, 3 Hills and Ice): item blueprints (Data/Blueprints.xml).
		public static List<string> WeaponLootTable1 = new List<string> { "Pitchfork_Flaming", "Pitchfork_Rousing", "Pitchfork_Grappling", "Sword_Pushing", "Sword_Slimeslaying", "Sword_BitingFrost", "Staff_Freezing", "Staff_Frog", "Staff_Frostbarb", "Dagger_Poisoned", "Dagger_Wealth", "Bow_Stopping", "Fangs_Vampiric" };
		public static List<string> WeaponLootTable2 = new List<string> { "Pitchfork_CropDuster", "Pitchfork_Manyheads", "Sword_Bloodletter", "Pike_Charging", "Staff_Missiles", "Staff_FireWhip", "Dagger_Dancing", "Dagger_OrbWeaver", "Dagger_FireStar", "Bow_Boomerang", "Bow_Cupids", "Bow_Inferno", "Fangs_Vampiric" };
		public static List<string> WeaponLootTable3 = new List<string> { "Pitchfork_PumpkinChucker", "Glaive_Hoarfrost", "Pike_Inferno", "Staff_DancingFlames", "Dagger_FireStar", "Bow_Inferno", "Fangs_WispKing" };
		public static List<string> ArmorLootTable1 = new List<string> { "FarmerArmor_Potter", "WarriorArmor_Vitality", "WizardArmor_Stormguard", "ThiefArmor_Vanishing", "ArcherArmor_Slimedodging", "ArcherArmor_Tumbleweed", "VampireArmor_EtherealMantle" };
		public static List<string> ArmorLootTable2 = new List<string> { "FarmerArmor_PumpkinSack", "WarriorArmor_Shieldy", "WarriorArmor_Vitality", "WizardArmor_Stormguard", "ThiefArmor_Vanishing", "ArcherArmor_Tumbleweed", "VampireArmor_EtherealMantle" };
		public static List<string> ArmorLootTable3 = new List<string> { "FarmerArmor_MasterPotter", "WarriorArmor_Shieldy", "WizardArmor_Stormguard", "ThiefArmor_Mongoose", "ArcherArmor_Tumbleweed", "VampireArmor_EtherealMantle" };
		public static List<string> AccessoryLootTable1 = new List<string> { "Accessory_AlchemistsVial", "Accessory_LuckyCoin" };
		public static List<string> AccessoryLootTable2 = new List<string> { "Accessory_AlchemistsVial", "Accessory_LuckyCoin", "Accessory_HelmOfFlames" };
		public static List<string> AccessoryLootTable3 = new List<string> { "Accessory_HelmOfFlames", "Accessory_GodKey" };

		public static string CurrentDungeon
		{
			get
			{
				return _CurrentDungeon;
			}
		}

		public static DungeonBlueprint CurrentDungeonBlueprint
		{
			get
			{
				// The dictionary indexer throws KeyNotFoundException when _CurrentDungeon names no
				// loaded dungeon.
				return DungeonFactory.Factory.Dungeons[_CurrentDungeon];
			}
		}

		public ViewManager Views;
		public AdventuringClass PlayerClass;
		public BaseAdventuringAbility SelectedAbility;

		/// <summary>
		/// Upper bound of the Stamina setter and the number of stamina tiles UpdateStaminaTiles
		/// colours.
		/// </summary>
		public int MaxStamina = 5;
		int _Stamina;
		public int Level = 1;
		public int XP;
		/// <summary>
		/// One point per level gained in GrantXP; the LevelUp command opens its view only while
		/// this is above zero.
		/// </summary>
		public int UpgradePoints;

		/// <summary>
		/// Blueprint name of the carried consumable, or empty; CreatePlayer writes it directly
		/// because the views do not exist yet.
		/// </summary>
		public string _ItemSlot = string.Empty;
		public int UsesLeft = 1;

		public bool IDKFA;
		/// <summary>
		/// While Closing, Update counts CloseCountdown down in seconds and shows the results as
		/// Lost at zero.
		/// </summary>
		public bool Closing;
		public float CloseCountdown;
		/// <summary>
		/// bUsingDoor makes Update wait 1.5 seconds and then end the dungeon; bLoadNextMap makes
		/// the next Update go one floor deeper.
		/// </summary>
		public bool bUsingDoor;
		public bool bLoadNextMap;

		public int RewardGoldCollected;
		public int MonsterGoldCollected;
		public int JarGoldCollected;
		public int LeafGoldCollected;
		public int JewelsCollected;
		public List<CollectionEntry> ItemEntries = new List<CollectionEntry>();
		public List<CollectionEntry> JewelEntries = new List<CollectionEntry>();
		public List<string> AwardsCollected = new List<string>();
		public Queue<string> ItemQueue = new Queue<string>();

		public GameObject LevelText;
		/// <summary>
		/// Drawn by OnGUI until bStarted is set.
		/// </summary>
		public string LoadingStatus = "Loading...";
		string LoadingDots = string.Empty;
		GUIStyle LoadingStyle = null;
		float LoadingT = 0.0f;

		public bool bStarted = false;
		/// <summary>
		/// bLoaded lets only the first of Start and OnLevelWasLoaded run setup; bLoadingMap blocks
		/// turns and input during LoadMap; bClosed makes Close act once; bFinished stops turns once
		/// the dungeon has ended.
		/// </summary>
		bool bLoaded = false;
		bool bLoadingMap = false;
		bool bClosed = false;
		bool bFinished = false;
		float DoorCountdown = 0;

		public List<Actor> ActiveActors = new List<Actor>();
		/// <summary>
		/// Actors that have already had "Seen" fired, or were added with bForce, so each gets it at
		/// most once.
		/// </summary>
		HashSet<Actor> SeenActors = new HashSet<Actor>();
		/// <summary>
		/// Snapshot of ActiveActors without the hero, taken when the hero's turn ends; TurnIndex
		/// walks it during the monsters' phase.
		/// </summary>
		List<Actor> TurnOrder = new List<Actor>();
		int TurnIndex = 0;
		bool bPlayerTurn = true;
		/// <summary>
		/// Makes the begin-turn events fire once per turn although UpdateTurns runs every frame.
		/// </summary>
		bool bTurnBegun = false;
		float TurnWait = 0;
		/// <summary>
		/// Seconds an actor may take before UpdateTurns ends its turn for it.
		/// </summary>
		const float MonsterTurnTimeout = 5f;

		public Map CurrentMap
		{
			get
			{
				return CurrentMap_;
			}
			set
			{
				CurrentMap_ = value;
			}
		}

		/// <summary>
		/// Clamps to 0..MaxStamina (with 5, a value of 7 becomes 5 and -1 becomes 0) and then
		/// recolours the tiles.
		/// </summary>
		public int Stamina
		{
			get
			{
				return _Stamina;
			}
			set
			{
				_Stamina = Mathf.Clamp(value, 0, MaxStamina);
				UpdateStaminaTiles();
			}
		}

		public string ItemSlot
		{
			get
			{
				return _ItemSlot;
			}
			set
			{
				// Null becomes empty, UsesLeft is recomputed for the new item, and the Dungeon
				// view's item button is updated once that view exists.
				_ItemSlot = (value == null) ? string.Empty : value;
				UsesLeft = ItemUses(_ItemSlot);
				if (Views != null && Views.HasView("Dungeon"))
				{
					(Views["Dungeon"] as ViewDungeon).SetItem(_ItemSlot);
				}
			}
		}

		/// <summary>
		/// Covers a start where OnLevelWasLoaded has not run; bLoaded keeps setup from running
		/// twice.
		/// </summary>
		void Start()
		{
			if (!bLoaded)
			{
				OnLevelWasLoaded(1);
			}
		}

		/// <summary>
		/// Caps the frame rate, publishes this controller, drops the old static map and starts
		/// Setup.
		/// </summary>
		void OnLevelWasLoaded(int _Level)
		{
			if (bLoaded)
			{
				return;
			}
			Rules.FlushPrefs();
			QualitySettings.vSyncCount = 1;
			Application.targetFrameRate = 60;
			Controller = this;
			CurrentMap_ = null;
			bLoaded = true;
			StartCoroutine(Setup());
		}

		/// <summary>
		/// Until bStarted, draws LoadingStatus over the drawn-curtains image; the style is dropped
		/// once play starts.
		/// </summary>
		void OnGUI()
		{
			if (!bStarted)
			{
				if (LoadingStyle == null)
				{
					LoadingStyle = new GUIStyle();
					LoadingStyle.normal.background = (Texture2D)Resources.Load("Animations/loading screen/curtains_drawn");
					LoadingStyle.alignment = TextAnchor.LowerLeft;
					LoadingStyle.normal.textColor = Color.white;
					LoadingStyle.fontSize = 32;
					LoadingStyle.fontStyle = FontStyle.Bold;
				}

				LoadingT += Time.deltaTime;
				// A dot is added every half second: none, one, two, three, then the fourth append
				// empties the string again.
				if (LoadingT > 0.5)
				{
					LoadingT = 0;
					LoadingDots += ".";
					if (LoadingDots.Length > 3)
					{
						LoadingDots = string.Empty;
					}
				}

				GUI.Label(new Rect(0, 0, Screen.width, Screen.height), LoadingStatus + LoadingDots, LoadingStyle);
			}
			else
			{
				LoadingStyle = null;
			}
		}

		/// <summary>
		/// Each WaitForEndOfFrame lets OnGUI draw the new LoadingStatus before the next slow stage.
		/// </summary>
		IEnumerator Setup()
		{
			yield return new WaitForEndOfFrame();

			LoadingStatus = "Loading animations...";
			SoundManager.Init();
			SpriteManager.Release();
			ParticleManager.Release();
			SpriterAnimationManager.Init();
			SpriterAnimationManager.Instance.LoadAllAnimations();

			yield return new WaitForEndOfFrame();

			MetricsManager.Init();
			InputManager.Init();
			AchivementManager.Init();
			FlagManager.Init();
			LeanTween.init(2048);

			LoadingStatus = "Loading Blueprints...";
			yield return new WaitForEndOfFrame();
			ActorFactory.LoadBlueprints();
			DungeonFactory.LoadBlueprints();
			ClassManager.Init();
			EncounterManager.Init();

			LoadingStatus = "Initializing Particles...";
			ParticleManager.Init(1000);

			// Set before CreatePlayer and the views, since actors and views read the current
			// controller and cameras.
			CurrentController = this;
			GameTime = 0;
			MapCamera = GameObject.Find("Main Camera").GetComponent<Camera>();
			UICamera = GameObject.Find("_UICamera").GetComponent<Camera>();

			CurrentDifficulty = DifficultyOf(_CurrentDungeon);
			// Try Again (DungeonCompleteView) runs PickEquipmentView.Dungeon again; a new game sets only _CurrentDungeon.
			PickEquipmentView.Dungeon = _CurrentDungeon;
			// Per-turn and fear or rage counters are static and would otherwise carry over from
			// the last dungeon.
			Combat.KilledThisTurn = 0;
			Combat.AlliesKilledThisTurn = 0;
			Brain.Scary = 0;
			Brain.Rage = 0;

			if (OriginalWeapon == null)
			{
				OriginalWeapon = PickEquipmentView.Weapon;
				OriginalArmor = PickEquipmentView.Armor;
				OriginalAccessory = PickEquipmentView.Accessory;
				OriginalConsumable = PickEquipmentView.Consumable;
			}

			// The hero comes before the views: ViewDungeon builds its buttons from PlayerClass and _ItemSlot.
			LoadingStatus = "Creating hero...";
			yield return new WaitForEndOfFrame();
			CreatePlayer();

			LoadingStatus = "Creating views...";
			yield return new WaitForEndOfFrame();
			// The views are added only after the hero exists; each name given here is what SetView
			// and the indexer look up later.
			Views = new ViewManager("Adventure");
			Views.Init(GameObject.Find("_UICamera"));
			ViewSystem.Mode = "Dungeon";

			Views.AddView("Dungeon", 0, new ViewDungeon());
			Views.AddView("Blank", 1, new ViewBlank());
			Views.AddView("UseItem", 2, new ViewUseItem());
			Views.AddView("TargetedAbility", 3, new ViewTargetedAbility());
			Views.AddView("DungeonComplete", 4, new DungeonCompleteView());
			Views.AddView("Inventory", 5, new ViewInventory());
			Views.AddView("LevelUp", 6, new ViewLevelUp());
			Views.AddView("PickGear", 7, new ViewPickGear());
			Views.AddView("BuyKeys", 8, new ViewBuyKeys());
			Views.AddView("Credits", 9, new CreditsView());
			Views.AddView("System", 20, new ViewSystem());
			Views.AddView("Bindings", 21, new ViewBindings());
			Views.AddView("Debug", 22, new ViewAdventureDebug());

			Views.OnCommand += new _OnCommand(Views_OnCommand);

			FingerGestures.OnDragMove += new FingerGestures.DragMoveEventHandler(FingerGestures_OnDragMove);
			FingerGestures.OnDragEnd += new FingerGestures.DragEndEventHandler(FingerGestures_OnDragEnd);
			FingerGestures.OnDragBegin += new FingerGestures.DragBeginEventHandler(FingerGestures_OnDragBegin);
			FingerGestures.OnTap += new FingerGestures.TapEventHandler(FingerGestures_OnTap);
			FingerGestures.OnFingerDown += new FingerGestures.FingerDownEventHandler(FingerGestures_OnFingerDown);
			FingerGestures.OnPinchMove += new FingerGestures.PinchMoveEventHandler(FingerGestures_OnPinchMove);
			FingerGestures.OnSwipe += new FingerGestures.SwipeEventHandler(FingerGestures_OnSwipe);

			// Pie menu choices go through the same command path as view buttons.
			PieMenuManager.Instance.OnCommand += ViewManager.Manager.FireCommand;

			// Goes through the setter now that the Dungeon view exists, so the stamina tiles get
			// their colours.
			Stamina = _Stamina;

			// Waits for the whole LoadMap coroutine, so play starts only on a finished floor.
			yield return StartCoroutine(LoadMap());

			System.GC.Collect();
			ViewEffects.OpenCurtains(1.2f);
			bStarted = true;
			LoadingStatus = string.Empty;
		}

		/// <summary>
		/// A name suffix wins over the setting: "Swamp1_Hard" is Hard whatever the setting,
		/// "Woods2" with setting "Savage" is Savage, and any other value gives Easy. A null name
		/// falls back to the setting.
		/// </summary>
		static DungeonDifficulty DifficultyOf(string Dungeon)
		{
			string Difficulty = Rules.GetDifficulty();
			if (Dungeon != null && Dungeon.EndsWith("_Hard"))
			{
				Difficulty = "Hard";
			}
			else if (Dungeon != null && Dungeon.EndsWith("_Savage"))
			{
				Difficulty = "Savage";
			}
			else if (Dungeon != null && Dungeon.EndsWith("_Easy"))
			{
				Difficulty = "Easy";
			}
			if (Difficulty == "Hard")
			{
				return DungeonDifficulty.Hard;
			}
			if (Difficulty == "Savage")
			{
				return DungeonDifficulty.Savage;
			}
			return DungeonDifficulty.Easy;
		}

		/// <summary>
		/// Builds the hero from the "Player" blueprint, gives it the picked class and gear, and
		/// starts it at level 1.
		/// </summary>
		void CreatePlayer()
		{
			Player = ActorFactory.CreateActor("Player");
			Player.ID = "Player";

			PlayerClass = new AdventuringClass(PickClassView.SelectedClass);
			SelectDefaultMelee();

			// bNew is false, so equipping the starting gear records nothing in ItemEntries.
			Equip(PickEquipmentView.Weapon, false);
			Equip(PickEquipmentView.Armor, false);
			Equip(PickEquipmentView.Accessory, false);
			// The consumable wheel shows "NothingItem" when no consumable is owned
			_ItemSlot = (string.IsNullOrEmpty(PickEquipmentView.Consumable) || PickEquipmentView.Consumable == "NothingItem") ? string.Empty : PickEquipmentView.Consumable;
			UsesLeft = ItemUses(_ItemSlot);

			Level = 1;
			// Level 1 needs 0 XP, so the hero starts with none.
			XP = XPForLevel(1);
			UpgradePoints = 0;
			_Stamina = 0;
		}

		/// <summary>
		/// Empty or unknown items get 1 use. A potion carried with an accessory whose Sips tag is
		/// positive gets that many uses; otherwise a positive Uses tag counts, and anything else
		/// gives 1. A potion with Uses 2 carried with a Sips 3 accessory gets 3.
		/// </summary>
		static int ItemUses(string Item)
		{
			if (string.IsNullOrEmpty(Item) || !ActorFactory.Factory.Blueprints.ContainsKey(Item))
			{
				return 1;
			}
			int Uses;
			string Accessory = PickEquipmentView.Accessory;
			if (ActorFactory.Factory.Blueprints[Item].HasTag("Potion") && !string.IsNullOrEmpty(Accessory) && ActorFactory.Factory.Blueprints.ContainsKey(Accessory)
				&& int.TryParse(ActorFactory.Factory.Blueprints[Accessory].GetTag("Sips", "1"), out Uses) && Uses > 0)
			{
				// The Alchemist's Vial: each potion carried holds several sips.
				return Uses;
			}
			if (int.TryParse(ActorFactory.Factory.Blueprints[Item].GetTag("Uses", "1"), out Uses) && Uses > 0)
			{
				return Uses;
			}
			return 1;
		}

		// Builds floor _CurrentLevel of the current dungeon around the player, then shows it.
		IEnumerator LoadMap()
		{
			// Set before the first yield, so it is already true when StartCoroutine returns and
			// the next Update does not start a second load.
			bLoadingMap = true;
			LoadingStatus = "Generating map...";
			yield return new WaitForEndOfFrame();

			DungeonBlueprint Dungeon = CurrentDungeonBlueprint;
			// A dungeon with 3 levels and _CurrentLevel 5 builds floor 3; one without levels
			// builds floor 1 from an empty level blueprint.
			int Floor = Mathf.Clamp(_CurrentLevel, 1, Math.Max(1, Dungeon.Levels.Count));
			DungeonLevelBlueprint LevelBlueprint = (Dungeon.Levels.Count > 0) ? Dungeon.Levels[Floor - 1] : new DungeonLevelBlueprint();

			// The hero actor carries over to the new map, so it is taken out of its old cell
			// before the old map and its fog go.
			if (CurrentMap != null)
			{
				if (Player.CurrentCell != null)
				{
					Player.CurrentCell.RemoveActor(Player);
				}
				FogManager.ClearFogObjects();
				CurrentMap.Destroy();
			}

			Map NewMap = GenerateMap(Dungeon, LevelBlueprint, Floor);
			NewMap.Builders = LevelBlueprint.Builders ?? string.Empty;
			CurrentMap = NewMap;

			// Waits until the map's own Create coroutine has finished before anything is placed on
			// it.
			yield return StartCoroutine(NewMap.Create());

			LoadingStatus = "Populating...";
			yield return new WaitForEndOfFrame();
			// Populate re-adds the hero with bForce, so both lists start over per floor.
			ActiveActors.Clear();
			SeenActors.Clear();
			Populate(NewMap, Dungeon, Floor);

			FogManager.ClearFogObjects();
			FogManager.CreateFogObject(NewMap.Width, NewMap.Height, 100f, "Images/fog", FogLayerType.FogOfWar);
			FogManager.BeginLevel();

			// Visibility is worked out from the hero's new cell before the camera centres on it.
			Player.CurrentCell.CalculateVisibilityFromHere();
			Player.CenterCamera();

			CreateLevelText(Dungeon, Floor);

			bPlayerTurn = true;
			bTurnBegun = false;
			bLoadingMap = false;

			// A Blank view on screen is left in place; any other view returns to Dungeon.
			if (Views.CurrentView == null || Views.CurrentView.ViewID != "Blank")
			{
				Views.SetView("Dungeon");
			}
			// Fires "Seen" for actors already in sight when the floor opens.
			CheckSeen();
		}

		/// <summary>
		/// Picks a generator by dungeon name: Tutorial floor 1 uses Tutorial1Map and later floors
		/// Tutorial2Map; Swamp floors after the first use SwampCaveMap, and its first floor uses
		/// TreeSwampMap when Rules.Random(1, 2) returns 1, else SwampMap; every other name uses
		/// WoodsMap.
		/// </summary>
		Map GenerateMap(DungeonBlueprint Dungeon, DungeonLevelBlueprint LevelBlueprint, int Floor)
		{
			string Name = Dungeon.Name ?? _CurrentDungeon;
			if (Name.StartsWith("Tutorial"))
			{
				if (Floor <= 1)
				{
					return Tutorial1Map.Generate(Dungeon.Title);
				}
				return Tutorial2Map.Generate(LevelBlueprint);
			}
			if (Name.Contains("Swamp"))
			{
				if (Floor > 1)
				{
					return SwampCaveMap.Generate(LevelBlueprint);
				}
				if (Rules.Random(1, 2) == 1)
				{
					return TreeSwampMap.Generate(LevelBlueprint);
				}
				return SwampMap.Generate(LevelBlueprint);
			}
			return WoodsMap.Generate(LevelBlueprint);
		}

		void Populate(Map M, DungeonBlueprint Dungeon, int Floor)
		{
			// The Big Tree's council (CouncilSequenceManager) meets when the hero walks up to row 12: it starts below, the elders wait above.
			bool bCouncil = (Dungeon.Name ?? string.Empty).StartsWith("Woods3") && Floor >= Dungeon.Levels.Count;
			// On the council floor the hero starts near row 4; elsewhere near the middle row.
			Cell Start = FindStartCell(M, bCouncil ? 4 : M.Height / 2);
			if (Player.CurrentCell != null)
			{
				Player.CurrentCell.RemoveActor(Player);
			}
			Start.AddActor(Player);
			AddActiveActor(Player, true);

			// Tutorial floors get their fixed layout and no random monsters, features or exit.
			if ((Dungeon.Name ?? string.Empty).StartsWith("Tutorial"))
			{
				PopulateTutorial(M);
				return;
			}

			// Row int.MaxValue is never reached, so this gives the farthest walkable cell.
			Cell Far = FarthestWalkableCell(M, Start, int.MaxValue);
			if (Far != null && Far != Start)
			{
				// Boss only on the last floor and only when an encounter named "Boss_" plus the
				// dungeon name exists.
				if (Floor >= Dungeon.Levels.Count && EncounterManager.Encounters.ContainsKey("Boss_" + Dungeon.Name))
				{
					// The boss floor: the boss (and its company) stand at the far end; its BossDoor part leaves the chest that turns into the exit.
					foreach (string Boss in EncounterManager.Generate("Boss_" + Dungeon.Name))
					{
						// On the council floor each boss goes to the first empty cell found at row
						// 13 or above; elsewhere to the far cell if empty, or an empty cell within
						// 4 of it. A boss with no free cell is not placed.
						Cell At = bCouncil ? FarthestWalkableCell(M, Start, 13) : (Far.IsReallyEmpty() ? Far : Far.GetReallyEmptyCellWithin(4));
						if (At != null)
						{
							At.AddActor(Boss);
						}
					}
				}
				else if (Floor >= Dungeon.Levels.Count)
				{
					// Last floor without a boss encounter: an exit door; earlier floors get stairs
					// down.
					Far.AddActor("ExitDoor");
				}
				else
				{
					Far.AddActor("Stairs");
				}
			}

			// One monster per 80 cells, at least one: a 40 by 30 map gets 15, each at least 6 from
			// the start.
			int Monsters = Math.Max(1, (M.Width * M.Height) / 80);
			for (int i = 0; i < Monsters; i++)
			{
				string Monster = GetRandomMonster();
				if (!string.IsNullOrEmpty(Monster))
				{
					PlaceAwayFrom(M, Monster, Start, 6);
				}
			}

			// One feature roll per 150 cells, at least one (8 on 40 by 30); each roll may give
			// several features, each at least 2 from the start.
			int Features = Math.Max(1, (M.Width * M.Height) / 150);
			for (int i = 0; i < Features; i++)
			{
				foreach (string Feature in EncounterManager.Generate(CurrentFloor.Features))
				{
					PlaceAwayFrom(M, Feature, Start, 2);
				}
			}
		}

		// Tutorial1Map's hallway (row 11, x 1-31), walked east: the sheep that runs ahead to the door, the slimes and the chest of
		// each lesson in the order Tutorial1Manager comes to them, then the manager on the hero (its Register shows the intro).
		void PopulateTutorial(Map M)
		{
			// The hero is moved from the cell Populate chose to the west end of the hallway.
			Player.CurrentCell.RemoveActor(Player);
			M.Cells[1, 11].AddActor(Player);
			Tutorial1Manager Manager = new Tutorial1Manager();
			Manager.Sheep = M.Cells[4, 11].AddActor("TutorialSheep");
			Manager.Sheep.SetHostile(false);
			Manager.Slime1 = M.Cells[7, 11].AddActor("TutorialSlime1");
			Manager.Slime2 = M.Cells[9, 11].AddActor("TutorialSlime2");
			Manager.TutorialChest = M.Cells[11, 11].AddActor("TutorialChest");
			Manager.Slime3 = M.Cells[13, 11].AddActor("TutorialSlime3");
			Manager.Slime4 = M.Cells[16, 11].AddActor("TutorialSlime4");
			Manager.Slime5 = M.Cells[17, 11].AddActor("TutorialSlime5");
			Manager.Slime1b = M.Cells[23, 11].AddActor("TutorialSlime1b");
			Manager.Slime2b = M.Cells[26, 11].AddActor("TutorialSlime2b");
			Manager.Slime3b = M.Cells[29, 11].AddActor("TutorialSlime3b");
			Manager.Door = M.Cells[31, 11].AddActor("TutorialExitDoor");
			Player.AddPart(Manager);
			// The stage is set after the part is on the hero.
			Manager.Stage = Tutorial1Stage.Start;
		}

		/// <summary>
		/// The empty cell nearest to the target by steps in x plus steps in y; ties keep the first
		/// in AllCells order. The target is (Width/2, cy), or (0, Height/2) for tutorials, and the
		/// cell at the target is returned when no cell is empty.
		/// </summary>
		Cell FindStartCell(Map M, int cy)
		{
			Cell Best = null;
			int BestDistance = int.MaxValue;
			int cx = M.Width / 2;
			if (_CurrentDungeon.StartsWith("Tutorial"))
			{
				cx = 0;
				cy = M.Height / 2;
			}
			foreach (Cell C in M.AllCells)
			{
				if (!C.IsReallyEmpty())
				{
					continue;
				}
				int D = Math.Abs(C.x - cx) + Math.Abs(C.y - cy);
				if (D < BestDistance)
				{
					Best = C;
					BestDistance = D;
				}
			}
			return Best ?? M.GetCell(cx, cy);
		}

		// The walkable cell farthest from From, or the nearest empty one at or above row Row.
		static Cell FarthestWalkableCell(Map M, Cell From, int Row)
		{
			// Breadth-first search over ordinal neighbours that are walkable, counting steps from
			// From; From itself need not be walkable.
			Dictionary<Cell, int> Distance = new Dictionary<Cell, int>();
			Queue<Cell> Open = new Queue<Cell>();
			Distance[From] = 0;
			Open.Enqueue(From);
			Cell Far = From;
			while (Open.Count > 0)
			{
				Cell C = Open.Dequeue();
				// From is tested first, so a From at or above Row that is empty is returned
				// itself.
				if (C.y >= Row && C.IsReallyEmpty())
				{
					return C;
				}
				// Strictly greater, so among equally far cells the first one reached is kept.
				if (Distance[C] > Distance[Far])
				{
					Far = C;
				}
				foreach (string D in Cell.DirectionListOrdinalOnly)
				{
					Cell N = C.GetCellFromDirection(D);
					if (N != null && !Distance.ContainsKey(N) && N.IsWalkable())
					{
						Distance[N] = Distance[C] + 1;
						Open.Enqueue(N);
					}
				}
			}
			return Far;
		}

		/// <summary>
		/// Picks one empty cell at distance MinDistance or more from From at random and adds the
		/// blueprint there; returns null when there is none.
		/// </summary>
		Actor PlaceAwayFrom(Map M, string Blueprint, Cell From, int MinDistance)
		{
			List<Cell> Candidates = new List<Cell>();
			foreach (Cell C in M.AllCells)
			{
				if (C.IsReallyEmpty() && C.DistanceTo(From) >= MinDistance)
				{
					Candidates.Add(C);
				}
			}
			if (Candidates.Count == 0)
			{
				return null;
			}
			return Candidates[Rules.Random(0, Candidates.Count - 1)].AddActor(Blueprint);
		}

		/// <summary>
		/// Replaces the floor title; "Swamp" with 3 levels on floor 2 reads "Swamp - Floor 2", and
		/// a single-level dungeon shows only its title.
		/// </summary>
		void CreateLevelText(DungeonBlueprint Dungeon, int Floor)
		{
			if (LevelText != null)
			{
				Destroy(LevelText);
			}
			LevelText = AssetManager.MediumFontInstance;
			LevelText.name = "LevelText";
			string Title = string.IsNullOrEmpty(Dungeon.Title) ? Dungeon.Name : Dungeon.Title;
			if (Dungeon.Levels.Count > 1)
			{
				Title += " - Floor " + Floor;
			}
			LevelText.GetComponent<exSpriteFont>().text = Title;
			// Placed 200 in front of the UI camera along z.
			LevelText.transform.position = GameObject.Find("_UICamera").transform.position + new Vector3(0, 0, 200);
		}

		// The current floor's encounter table of that kind (Dungeons.xml <level Monsters Features>), or null.
		static DungeonLevelBlueprint CurrentFloor
		{
			get
			{
				DungeonBlueprint Dungeon;
				// Null when the dungeon is unknown or has no levels; otherwise the level is
				// clamped as LoadMap clamps it.
				if (!DungeonFactory.Factory.Dungeons.TryGetValue(_CurrentDungeon, out Dungeon) || Dungeon.Levels.Count == 0)
				{
					return null;
				}
				return Dungeon.Levels[Mathf.Clamp(_CurrentLevel, 1, Dungeon.Levels.Count) - 1];
			}
		}

		/// <summary>
		/// Null or empty tables give null; the encounter tables are set up before rolling, so this
		/// also works outside Setup.
		/// </summary>
		static string RollFrom(string Table)
		{
			if (string.IsNullOrEmpty(Table))
			{
				return null;
			}
			EncounterManager.Init();
			return EncounterManager.RollOneFrom(Table);
		}

		public static string GetRandomMonster()
		{
			return (CurrentFloor == null) ? null : RollFrom(CurrentFloor.Monsters);
		}

		public static string GetRandomFeature()
		{
			return (CurrentFloor == null) ? null : RollFrom(CurrentFloor.Features);
		}

		// Shop "random item": gives one not-yet-owned item of that type (Weapon, Armor, Accessory) for the class.
		public static string RollRandomItem(string Class, string Type)
		{
			// Candidates carry tag "Is" plus the type, suit the class and are not yet owned; the
			// pick is added and unlocked, and null means everything is owned.
			List<string> Candidates = new List<string>();
			foreach (ActorBlueprint Blueprint in ActorFactory.Factory.Blueprints.Values)
			{
				if (Blueprint.HasTag("Is" + Type) && ForClass(Blueprint, Class) && !Rules.HasItem(Blueprint.Name))
				{
					Candidates.Add(Blueprint.Name);
				}
			}
			if (Candidates.Count == 0)
			{
				return null;
			}
			string Picked = Candidates[Rules.Random(0, Candidates.Count - 1)];
			Rules.AddItem(Picked);
			Rules.UnlockItem(Picked);
			return Picked;
		}

		// An item is for a class when its Class tag is missing, "*" or names the class (as Rules.GetItemsOfType reads it).
		static bool ForClass(ActorBlueprint Blueprint, string Class)
		{
			string ItemClass = Blueprint.GetTag("Class", "*");
			// A substring test, so "Warrior" matches a Class of "Warrior,Wizard".
			return ItemClass == "*" || ItemClass.Contains(Class);
		}

		/// <summary>
		/// Ability 0 of the class is the melee one; the previous selection is turned off first.
		/// </summary>
		public void SelectDefaultMelee()
		{
			BaseAdventuringAbility Melee = PlayerClass._Abilites[0];
			if (SelectedAbility != null && SelectedAbility != Melee)
			{
				SelectedAbility.SetSelected(false);
			}
			SelectedAbility = Melee;
			Melee.SetSelected(true);
		}

		/// <summary>
		/// The selected ability's range when one is selected, else the class's.
		/// </summary>
		public int GetDisplayLowerDamage()
		{
			if (SelectedAbility != null)
			{
				return SelectedAbility.GetLowerDamage();
			}
			return PlayerClass.GetLowerDamage();
		}

		public int GetDisplayUpperDamage()
		{
			if (SelectedAbility != null)
			{
				return SelectedAbility.GetUpperDamage();
			}
			return PlayerClass.GetUpperDamage();
		}

		/// <summary>
		/// 5*(L-1)*L total XP: level 1 needs 0, 2 needs 10, 3 needs 30, 4 needs 60.
		/// </summary>
		public int XPForLevel(int _Level)
		{
			return 5 * (_Level - 1) * _Level;
		}

		public void GrantXP(int Amount)
		{
			XP += Amount;
			// Loops so one large award can give several levels: at level 1 with 0 XP, 35 XP
			// reaches level 3 with two points and two dings.
			while (XP >= XPForLevel(Level + 1))
			{
				Level++;
				UpgradePoints++;
				SoundManager.PlaySound("Ding");
				if (Player != null && !Player.bDestroyed)
				{
					ViewEffects.FloatingBannerText("Level up!");
				}
			}
		}

		/// <summary>
		/// Null, dead, destroyed or already listed actors are ignored; bForce also marks the actor
		/// as seen, so it never gets "Seen".
		/// </summary>
		public void AddActiveActor(Actor A, bool bForce = false)
		{
			if (A == null || A.bDestroyed || A.Dead || ActiveActors.Contains(A))
			{
				return;
			}
			ActiveActors.Add(A);
			if (bForce)
			{
				SeenActors.Add(A);
			}
		}

		public void ActorDestroyed(Actor A)
		{
			// TurnOrder is not touched here; UpdateTurns skips destroyed actors when it reaches
			// them.
			ActiveActors.Remove(A);
			SeenActors.Remove(A);
			FogManager.RemoveActor(A);
		}

		public bool IsPlayerTurn()
		{
			return bPlayerTurn;
		}

		/// <summary>
		/// During the monsters' phase, true while the actor whose turn it is is not hostile.
		/// </summary>
		public bool IsPlayerOrAllyTurn()
		{
			if (bPlayerTurn)
			{
				return true;
			}
			if (TurnIndex < TurnOrder.Count)
			{
				Actor A = TurnOrder[TurnIndex];
				return A != null && !A.IsHostile();
			}
			return false;
		}

		/// <summary>
		/// Screen pixels per world unit of the UI camera: a 768-pixel-high screen with orthographic
		/// size 384 gives 1.
		/// </summary>
		public Vector2 GetOnePix()
		{
			float Pixels = Screen.height / (2f * UICamera.orthographicSize);
			return new Vector2(Pixels, Pixels);
		}

		// Drops Count copies of Blueprint on random walkable, empty cells (within Where when given).
		public Actor Place(string Blueprint, int Count, List<Cell> Where)
		{
			if (string.IsNullOrEmpty(Blueprint) || CurrentMap == null)
			{
				return null;
			}
			List<Cell> Candidates = new List<Cell>();
			// Each cell is used at most once, so fewer than Count are placed when cells run out;
			// each placed actor is made active and seen, and the last one is returned, or null.
			foreach (Cell C in (Where ?? CurrentMap.AllCells))
			{
				if (C.IsReallyEmpty())
				{
					Candidates.Add(C);
				}
			}
			Actor Last = null;
			for (int i = 0; i < Count && Candidates.Count > 0; i++)
			{
				int Index = Rules.Random(0, Candidates.Count - 1);
				Last = Candidates[Index].AddActor(Blueprint);
				Candidates.RemoveAt(Index);
				AddActiveActor(Last, true);
			}
			return Last;
		}

		// Puts an item's part on the hero in place of the old one of the same slot.
		public void Equip(string Item, bool bNew)
		{
			// Unknown or empty items are ignored.
			if (string.IsNullOrEmpty(Item) || !ActorFactory.Factory.Blueprints.ContainsKey(Item))
			{
				return;
			}
			ActorBlueprint Blueprint = ActorFactory.Factory.Blueprints[Item];
			string[] Slots = new string[] { "WeaponPart", "ArmorPart", "AccessoryPart" };
			// A blueprint may carry several slot tags; each is handled in turn.
			foreach (string Slot in Slots)
			{
				if (!Blueprint.HasTag(Slot))
				{
					continue;
				}
				string Old = null;
				if (Slot == "WeaponPart")
				{
					Old = PickEquipmentView.Weapon;
					PickEquipmentView.Weapon = Item;
				}
				if (Slot == "ArmorPart")
				{
					Old = PickEquipmentView.Armor;
					PickEquipmentView.Armor = Item;
				}
				if (Slot == "AccessoryPart")
				{
					Old = PickEquipmentView.Accessory;
					PickEquipmentView.Accessory = Item;
				}
				// The old item's part is removed only when the item changes and the hero still has
				// that part.
				if (!string.IsNullOrEmpty(Old) && Old != Item && ActorFactory.Factory.Blueprints.ContainsKey(Old))
				{
					string OldPart = ActorFactory.Factory.Blueprints[Old].GetTag(Slot, string.Empty);
					if (!string.IsNullOrEmpty(OldPart) && Player.HasPart(OldPart))
					{
						Player.RemovePart(Player.GetPart(OldPart));
					}
				}
				Player.AddPart(Blueprint.GetTag(Slot, string.Empty));

				if (Slot == "WeaponPart" && Blueprint.HasTag("Image"))
				{
					// The weapon's image replaces the pitchfork sprite in the hero's skeleton.
					Player.pPhysics.Skeleton.AddRemap("blockhead_animation,blockhead_weapons_pitchfork", Blueprint.GetTag("Image", string.Empty));
				}
			}
			// bNew records an item in ItemEntries only the first time it is owned.
			if (bNew && !Rules.HasItem(Item))
			{
				Rules.AddItem(Item);
				ItemEntries.Add(new CollectionEntry(Item, 1));
			}
		}

		// Coins fly from C to the hero (each lands as one Gold); tables and chests also send an item.
		public void SpawnLoot(Cell C, int Amount, string Quality)
		{
			// No loot once the hero is dead or gone.
			if (C == null || Player == null || Player.Dead || Player.bDestroyed)
			{
				return;
			}
			if (Quality == null)
			{
				Quality = string.Empty;
			}
			Vector3 From = new Vector3(C.Center.x, C.Center.y + 32, 5);
			Vector3 To = new Vector3(Player.pPhysics.Position.x, Player.pPhysics.Position.y + 32, 5);

			// "Table:Name" sends only one item rolled from table Name: no coins and no gold tally.
			if (Quality.StartsWith("Table:"))
			{
				string Rolled = EncounterManager.RollOneFrom(Quality.Substring("Table:".Length));
				if (!string.IsNullOrEmpty(Rolled))
				{
					SendItem(Rolled, From, To);
				}
				return;
			}

			// Amount coin particles, each with a flight time of 0.85 plus a random tenth.
			for (int i = 0; i < Amount; i++)
			{
				ParticleManager.AddSpliner("TownUIAtlas1,icon_coin", From, To, 0.85f + Rules.Random(1, 5) / 10f, "Coin", 1);
			}
			if (Quality == "AlwaysHeart")
			{
				// A heart flies to the hero and heals it.
				ParticleManager.AddSpliner("AdventureUIAtlas1,Heart", From, To, 0.85f, "Ping", 1);
				// The heal is Rules.Random(3, 6) health, applied at once.
				Player.GetPart<Combat>().Health += Rules.Random(3, 6);
			}
			// Gold is tallied by source for the results: Monster and AlwaysHeart, Jar, Leaves, and
			// everything else as reward.
			if (Quality == "Monster" || Quality == "AlwaysHeart")
			{
				MonsterGoldCollected += Amount;
			}
			else if (Quality == "Jar")
			{
				JarGoldCollected += Amount;
			}
			else if (Quality == "Leaves")
			{
				LeafGoldCollected += Amount;
			}
			else
			{
				RewardGoldCollected += Amount;
			}

			if (Quality == "Boss" || Quality == "FirstTimeBoss")
			{
				// Boss kills also roll the dungeon's WinJewel and add the jewels to the player's
				// resources.
				int Jewels = CurrentDungeonBlueprint.WinJewel.Roll();
				if (Jewels > 0)
				{
					JewelsCollected += Jewels;
					JewelEntries.Add(new CollectionEntry("Jewel", Jewels));
					Rules.AddResource("Jewel", Jewels);
				}
			}
			if (Quality == "Boss" || Quality == "FirstTimeBoss" || Quality == "GoldChest" || Quality == "Chest" || Quality == "Normal")
			{
				string Item = RollLootItem();
				if (!string.IsNullOrEmpty(Item))
				{
					SendItem(Item, From, To);
				}
			}
		}

		/// <summary>
		/// Tier 1 by default, 2 for names with Swamp, 3 for Hills or Ice, which is checked last and
		/// so wins. The pool holds that tier's weapons, armor and accessories that exist, suit the
		/// class and are not owned, and one is picked at random; null when the pool is empty.
		/// </summary>
		static string RollLootItem()
		{
			int Tier = 1;
			if (_CurrentDungeon.Contains("Swamp"))
			{
				Tier = 2;
			}
			if (_CurrentDungeon.Contains("Hills") || _CurrentDungeon.Contains("Ice"))
			{
				Tier = 3;
			}
			List<string> Pool = new List<string>();
			List<string>[][] Tables = new List<string>[][]
			{
				new List<string>[] { WeaponLootTable1, ArmorLootTable1, AccessoryLootTable1 },
				new List<string>[] { WeaponLootTable2, ArmorLootTable2, AccessoryLootTable2 },
				new List<string>[] { WeaponLootTable3, ArmorLootTable3, AccessoryLootTable3 }
			};
			foreach (List<string> Table in Tables[Tier - 1])
			{
				foreach (string Item in Table)
				{
					if (ActorFactory.Factory.Blueprints.ContainsKey(Item) && ForClass(ActorFactory.Factory.Blueprints[Item], PickClassView.SelectedClass) && !Rules.HasItem(Item))
					{
						Pool.Add(Item);
					}
				}
			}
			if (Pool.Count == 0)
			{
				return null;
			}
			return Pool[Rules.Random(0, Pool.Count - 1)];
		}

		// The particle ends in ItemQueue as "Equipment:<bp>" or "Consumable:<bp>".
		void SendItem(string Item, Vector3 From, Vector3 To)
		{
			if (!ActorFactory.Factory.Blueprints.ContainsKey(Item))
			{
				return;
			}
			ActorBlueprint Blueprint = ActorFactory.Factory.Blueprints[Item];
			// Any slot tag makes it equipment, which flies with the "Clang2" sound; other items
			// use "Ping".
			bool bEquipment = Blueprint.HasTag("WeaponPart") || Blueprint.HasTag("ArmorPart") || Blueprint.HasTag("AccessoryPart");
			string Data = (bEquipment ? "Equipment:" : "Consumable:") + Item;
			ParticleManager.AddSpliner(Blueprint.GetTag("Image", string.Empty), From, To, 0.85f + Rules.Random(1, 5) / 10f, bEquipment ? "Clang2" : "Ping", 1, Data, default(Color), true);
		}

		/// <summary>
		/// Tiles are named Stamina0 upwards; the first _Stamina are opaque and the rest at quarter
		/// alpha: 3 of 5 lights Stamina0 to Stamina2.
		/// </summary>
		void UpdateStaminaTiles()
		{
			if (Views == null || !Views.HasView("Dungeon"))
			{
				return;
			}
			View Dungeon = Views["Dungeon"];
			for (int i = 0; i < MaxStamina; i++)
			{
				ViewImage Tile = Dungeon["Stamina" + i] as ViewImage;
				if (Tile != null && Tile.Sprite != null)
				{
					Tile.Sprite.color = (i < _Stamina) ? new Color(1, 1, 1, 1) : new Color(1, 1, 1, 0.25f);
				}
			}
		}

		/// <summary>
		/// Runs once; after the curtains close it resets the dungeon kill count, stops updates,
		/// unloads and loads Scene.
		/// </summary>
		public void Close(string Scene)
		{
			if (bClosed)
			{
				return;
			}
			bClosed = true;
			ViewEffects.CloseCurtains(delegate
			{
				Combat.KilledThisDungeon = 0;
				bStarted = false;
				Unload();
				Application.LoadLevel(Scene);
			});
		}

		/// <summary>
		/// The FingerGestures events are static, so without these removals they would keep calling
		/// this controller after the scene changes.
		/// </summary>
		public void Unload()
		{
			FingerGestures.OnDragMove -= FingerGestures_OnDragMove;
			FingerGestures.OnDragEnd -= FingerGestures_OnDragEnd;
			FingerGestures.OnDragBegin -= FingerGestures_OnDragBegin;
			FingerGestures.OnTap -= FingerGestures_OnTap;
			FingerGestures.OnFingerDown -= FingerGestures_OnFingerDown;
			FingerGestures.OnPinchMove -= FingerGestures_OnPinchMove;
			FingerGestures.OnSwipe -= FingerGestures_OnSwipe;
			if (Views != null)
			{
				PieMenuManager.Instance.OnCommand -= Views.FireCommand;
			}
			FogManager.ClearFogObjects();
			if (CurrentMap != null)
			{
				CurrentMap.Destroy();
				CurrentMap = null;
			}
			ActiveActors.Clear();
			SpriterAnimationManager.Shutdown();
			SpriteManager.Release();
			ParticleManager.Release();
			Controller = null;
		}

		void Views_OnCommand(string ID)
		{
			OnCommand(ID);
		}

		/// <summary>
		/// The hero may act only when play has started, no map is loading, the dungeon is not over,
		/// it is the hero's turn, the hero is alive and allowed to act, and the Dungeon view is on
		/// screen.
		/// </summary>
		bool CanAct()
		{
			return bStarted && !bLoadingMap && !Closing && !bFinished && bPlayerTurn && Player != null && !Player.Dead
				&& Player.AllowedToAct() && Views.CurrentView == Views["Dungeon"];
		}

		void Move(string Direction)
		{
			if (CanAct())
			{
				// A locked golden chest in the way opens the keys view instead of moving.
				if (LockedChest(Direction))
				{
					Views.SetView("BuyKeys");
					return;
				}
				Player.FireEvent(new ActorEvent("CommandMove", "Direction", Direction));
			}
		}

		// A closed golden chest opens with a key (resource "Key"), which it uses up; without one the keys view offers some.
		bool LockedChest(string Direction)
		{
			// Only the first closed golden chest in the target cell counts; a key is spent here
			// and the move then goes ahead.
			Cell C = Player.CurrentCell.GetCellFromDirection(Direction);
			if (C == null)
			{
				return false;
			}
			foreach (Actor A in C.Actors)
			{
				if (A.Blueprint == "GoldChest" && A.HasPart("Chest") && !A.GetPart<Chest>().Opened)
				{
					if (Rules.GetResource("Key", 0) > 0)
					{
						Rules.AddResource("Key", -1);
						return false;
					}
					return true;
				}
			}
			return false;
		}

		void Wait()
		{
			if (!CanAct())
			{
				return;
			}
			// The ability is asked only if the hero's BeforeWait event passes; marking the hero as
			// acted ends its turn.
			if (Player.FireEvent("BeforeWait") && SelectedAbility.BeforeWait())
			{
				Player.pPhysics.bActed = true;
				ViewEffects.ShakeCompass();
			}
		}

		void UseAbility(int Slot)
		{
			// Slots beyond the class's abilities are ignored.
			if (CanAct() && Slot < PlayerClass._Abilites.Count)
			{
				PlayerClass._Abilites[Slot].OnClickedInternal();
			}
		}

		public void OnCommand(string Command)
		{
			// "CommandMoveN" moves north; the suffix is the direction.
			if (Command.StartsWith("CommandMove"))
			{
				Move(Command.Substring("CommandMove".Length));
				return;
			}
			if (Command == "CommandWait")
			{
				Wait();
				return;
			}
			if (Command.EndsWith("CommandSystem"))
			{
				Views.SetView("System");
				return;
			}
			if (Command == "LevelUp")
			{
				if (UpgradePoints > 0)
				{
					Views.SetView("LevelUp");
				}
				return;
			}
			// Fleeing ends the dungeon at once and shows the results as Fled.
			if (Command == "Flee")
			{
				(Views["DungeonComplete"] as DungeonCompleteView).bWon = DungeonFinishState.Fled;
				bFinished = true;
				Views.SetView("DungeonComplete");
				return;
			}
		}

		void LateUpdate()
		{
			if (ViewManager.Manager != null && ViewManager.Manager.CurrentView != null)
			{
				ViewManager.Manager.LateUpdate();
			}
		}

		/// <summary>
		/// Managers tick every frame; then at most one of death countdown, door, next floor, queued
		/// item, or turns and keys is handled.
		/// </summary>
		void Update()
		{
			if (!bStarted)
			{
				return;
			}

			GameTime += Time.deltaTime;
			Views.Update();
			SoundManager.Update();
			ParticleManager.Update();
			FogManager.FrameUpdate();

			if (Closing)
			{
				CloseCountdown -= Time.deltaTime;
				if (CloseCountdown <= 0)
				{
					Closing = false;
					bFinished = true;
					(Views["DungeonComplete"] as DungeonCompleteView).bWon = DungeonFinishState.Lost;
					Views.SetView("DungeonComplete");
				}
				return;
			}

			if (bUsingDoor)
			{
				DoorCountdown += Time.deltaTime;
				// After 1.5 seconds a tutorial goes back to Town; other dungeons show the results.
				if (DoorCountdown >= 1.5f)
				{
					bUsingDoor = false;
					DoorCountdown = 0;
					bFinished = true;
					if (_CurrentDungeon.StartsWith("Tutorial"))
					{
						Close("Town");
					}
					else
					{
						Views.SetView("DungeonComplete");
					}
				}
				return;
			}

			// LoadMap sets bLoadingMap before returning, so the next frame stops at the check
			// below.
			if (bLoadNextMap && !bLoadingMap)
			{
				bLoadNextMap = false;
				_CurrentLevel++;
				StartCoroutine(LoadMap());
				return;
			}

			if (bLoadingMap || bFinished)
			{
				return;
			}

			// One queued item per frame, only on the hero's turn in the Dungeon view; its view
			// then takes over, so the next waits.
			if (Views.CurrentView == Views["Dungeon"] && ItemQueue.Count > 0 && bPlayerTurn && Player.AllowedToAct())
			{
				ShowQueuedItem(ItemQueue.Dequeue());
				return;
			}

			UpdateTurns();
			HandleKeys();
		}

		void ShowQueuedItem(string Entry)
		{
			// "Equipment:Sword_Pushing" gives Sword_Pushing, offered in the PickGear view;
			// consumables open as a popup not taken from the inventory.
			string Item = Entry.Substring(Entry.IndexOf(':') + 1);
			if (Entry.StartsWith("Equipment:"))
			{
				(Views["PickGear"] as ViewPickGear).NewItem = Item;
				Views.SetView("PickGear");
			}
			else if (Entry.StartsWith("Consumable:"))
			{
				ViewUseItem UseItem = Views["UseItem"] as ViewUseItem;
				UseItem.Item = Item;
				UseItem.InventoryItem = false;
				Views.ShowViewAsPopup("UseItem");
			}
		}

		void HandleKeys()
		{
			// Frames without a key press, or where the left mouse button went down, are ignored.
			if (!InputManager.anyKeyDown || InputManager.GetMouseButtonDown(0))
			{
				return;
			}
			if (Views.CurrentView == Views["Dungeon"])
			{
				// At most one action per frame, in this order of priority.
				if (InputManager.GetInputDown("North"))
				{
					Move("N");
				}
				else if (InputManager.GetInputDown("South"))
				{
					Move("S");
				}
				else if (InputManager.GetInputDown("East"))
				{
					Move("E");
				}
				else if (InputManager.GetInputDown("West"))
				{
					Move("W");
				}
				else if (InputManager.GetInputDown("Wait"))
				{
					Wait();
				}
				else if (InputManager.GetInputDown("Select Melee"))
				{
					UseAbility(0);
				}
				else if (InputManager.GetInputDown("Ability 1"))
				{
					UseAbility(1);
				}
				else if (InputManager.GetInputDown("Ability 2"))
				{
					UseAbility(2);
				}
				else if (InputManager.GetInputDown("Ability 3"))
				{
					UseAbility(3);
				}
				else if (InputManager.GetInputDown("Ability 4"))
				{
					UseAbility(4);
				}
			}
			// Open views get key presses whichever view is on screen.
			Views.AnyKeyDown();
		}

		// One round: the player acts (HasteRate times while Hasted), then each active actor in turn.
		void UpdateTurns()
		{
			if (Player == null || Player.Dead || Player.bDestroyed)
			{
				return;
			}
			if (bPlayerTurn)
			{
				// The begin events run once per turn; later frames only wait for the hero.
				if (!bTurnBegun)
				{
					BeginPlayerTurn();
					bTurnBegun = true;
				}
				if (!Player.DoneWithTurn())
				{
					return;
				}
				Player.FireEvent("EndTurn");
				CheckSeen();

				// With HasteRate 2 the first end raises iUsed to 1 and gives the hero another
				// action; the second resets it to 0 and passes the turn on.
				Hasted Haste = Player.GetEffect(typeof(Hasted)) as Hasted;
				if (Haste != null)
				{
					Haste.iUsed++;
					if (Haste.iUsed < Haste.HasteRate)
					{
						Player.pPhysics.bActed = false;
						return;
					}
					Haste.iUsed = 0;
				}

				bPlayerTurn = false;
				bTurnBegun = false;
				// Actors added during the round act from the next round on.
				TurnOrder = new List<Actor>(ActiveActors);
				TurnOrder.Remove(Player);
				TurnIndex = 0;
			}

			// An actor that is not done returns here, so its actions play out over several frames.
			while (TurnIndex < TurnOrder.Count)
			{
				Actor A = TurnOrder[TurnIndex];
				// Dead, destroyed or unplaced actors are skipped.
				if (A == null || A.Dead || A.bDestroyed || A.CurrentCell == null || A.pPhysics == null)
				{
					TurnIndex++;
					bTurnBegun = false;
					continue;
				}
				if (!bTurnBegun)
				{
					bTurnBegun = true;
					TurnWait = 0;
					BeginActorTurn(A);
				}
				if (!A.DoneWithTurn())
				{
					TurnWait += Time.deltaTime;
					if (TurnWait < MonsterTurnTimeout)
					{
						return;
					}
					// Past the timeout the pending wait is dropped and the actor counts as having
					// acted.
					A.WaitUntilDelegate = null;
					A.pPhysics.bActed = true;
				}
				if (!A.Dead && !A.bDestroyed)
				{
					A.FireEvent("EndTurn");
				}
				TurnIndex++;
				bTurnBegun = false;
				// A hero killed mid-round stops the round; the next call returns at the top.
				if (Player.Dead)
				{
					return;
				}
			}

			// Round over: new sightings are checked and the hero acts again.
			CheckSeen();
			bPlayerTurn = true;
			bTurnBegun = false;
		}

		void BeginPlayerTurn()
		{
			// A copy is walked because handlers may change ActiveActors.
			foreach (Actor A in ActiveActors.ToArray())
			{
				if (!A.Dead && !A.bDestroyed)
				{
					A.FireEvent("BeforeBeginPlayerTurn");
				}
			}
			Combat.KilledThisTurn = 0;
			Combat.AlliesKilledThisTurn = 0;
			Player.pPhysics.bActed = false;
			Player.FireEvent("BeforeBeginTurn");
			// Others in the hero's cell learn that a turn begins there.
			foreach (Actor Other in Player.CurrentCell.Actors.ToArray())
			{
				if (Other != Player)
				{
					Other.FireEvent(new ActorEvent("ActorBeginingTurnInCell", "Actor", Player));
				}
			}
			Player.FireEvent("BeginTurn");
			if (SelectedAbility != null)
			{
				SelectedAbility.BeginTurn();
			}
		}

		void BeginActorTurn(Actor A)
		{
			A.pPhysics.bActed = false;
			A.FireEvent("BeforeBeginTurn");
			if (A.CurrentCell != null)
			{
				foreach (Actor Other in A.CurrentCell.Actors.ToArray())
				{
					if (Other != A)
					{
						Other.FireEvent(new ActorEvent("ActorBeginingTurnInCell", "Actor", A));
					}
				}
			}
			// The cell events may have killed or removed the actor.
			if (A.Dead || A.bDestroyed)
			{
				return;
			}
			A.FireEvent("BeginTurn");
			// The AI acts only if BeginTurn did not already use the turn.
			if (!A.pPhysics.bActed && !A.Dead && !A.bDestroyed)
			{
				A.FireEvent("AITakeAction");
			}
			// An actor that did nothing and waits on no delegate is marked done, so it does not
			// hold the round until the timeout.
			if (!A.pPhysics.bActed && A.AfterDelegate == null && A.WaitUntilDelegate == null)
			{
				A.pPhysics.bActed = true;
			}
		}

		// Fires "Seen" once on each actor that comes into the hero's sight.
		void CheckSeen()
		{
			if (Player == null || Player.CurrentCell == null || CurrentMap == null)
			{
				return;
			}
			Cell From = Player.CurrentCell;
			for (int x = From.x - Visibility; x <= From.x + Visibility; x++)
			{
				for (int y = From.y - Visibility; y <= From.y + Visibility; y++)
				{
					Cell C = CurrentMap.GetCell(x, y);
					// A cell counts only when it is visible and in line of sight from the hero.
					if (C == null || !C.Visible || !CurrentMap.CalculateLOS(From.x, From.y, x, y))
					{
						continue;
					}
					foreach (Actor A in C.Actors.ToArray())
					{
						if (A == Player || A.Dead || A.bDestroyed || SeenActors.Contains(A))
						{
							continue;
						}
						SeenActors.Add(A);
						Brain B = A.GetPart<Brain>();
						if (B != null)
						{
							// Its Brain is told too, before the event fires.
							B.bSeen = true;
						}
						A.FireEvent("Seen");
					}
				}
			}
		}

		void FingerGestures_OnSwipe(Vector2 startPos, FingerGestures.SwipeDirection direction, float velocity)
		{
			Views.OnSwipe(startPos, direction, velocity);
		}

		void FingerGestures_OnPinchMove(Vector2 fingerPos1, Vector2 fingerPos2, float delta)
		{
			// Pinching is sent to the current view as a wheel change.
			Views.CurrentView.OnWheel(delta);
		}

		void FingerGestures_OnDragBegin(Vector2 fingerPos, Vector2 startPos)
		{
			Views.OnDragBegin(fingerPos);
		}

		void FingerGestures_OnDragEnd(Vector2 fingerPos)
		{
			Views.OnDragEnd(fingerPos);
		}

		void FingerGestures_OnDragMove(Vector2 fingerPos, Vector2 delta)
		{
			Views.OnDragMove(fingerPos, delta);
		}

		void FingerGestures_OnFingerDown(int fingerIndex, Vector2 fingerPos)
		{
			Views.OnFingerDown(fingerIndex, fingerPos);
		}

		// A tap that no control takes, on the map in the Dungeon or targeting view, becomes "Tile_x,y" for the selected ability.
		void FingerGestures_OnTap(Vector2 TapScreenPosition)
		{
			if (Views.OnTap(TapScreenPosition))
			{
				return;
			}
			if (CurrentMap == null || (Views.CurrentView != Views["Dungeon"] && Views.CurrentView != Views["TargetedAbility"]))
			{
				return;
			}
			Vector3 World = MapCamera.ScreenToWorldPoint(TapScreenPosition);
			// World to cell, with the map centred on the origin: with Width 40 and CellTileWidth
			// 64, x = 0 gives (0 + 1280) / 64 = 20. y is first lowered by 24.
			int x = (int)Math.Round((World.x + CurrentMap.Width / 2.0f * Map.CellTileWidth) / Map.CellTileWidth);
			int y = (int)Math.Round((World.y - 24 + CurrentMap.Height / 2.0f * Map.CellTileHeight) / Map.CellTileHeight);
			// Taps outside the map are ignored.
			if (CurrentMap.GetCell(x, y) != null)
			{
				Views.FireCommand("Tile_" + x + "," + y);
			}
		}
	}
}
