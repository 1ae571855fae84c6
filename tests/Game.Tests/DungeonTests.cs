/*
 * Plays adventure runs through a scripted Session and checks the hero, the monsters, turn order,
 * the floor's view and how a run ends. Dungeon sets the static state that the class and equipment
 * pickers would leave, loads the Adventure scene, and runs frames until the controller has
 * started. The tests then place actors with Beside and Spawn, look them up with Find, and issue
 * taps or keys. Beside and Spawn change cells without taking a turn, so only the returned tap or
 * the frames that follow advance play.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QualeVel;
using QualeVel.Parts;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class DungeonTests
	{
		/// <summary>
		/// Holds each class's starting weapon and armour, in that order. Dungeon reads [0] and [1],
		/// and a class missing here throws KeyNotFoundException.
		/// </summary>
		static readonly Dictionary<string, string[]> StartingGear = new Dictionary<string, string[]>
		{
			{ "Farmer", new[] { "Pitchfork", "FarmerArmor1" } },
			{ "Thief", new[] { "Dagger1", "ThiefArmor1" } },
			{ "Vampire", new[] { "Fangs1", "VampireArmor1" } },
			{ "Archer", new[] { "Bow1", "ArcherArmor1" } },
			{ "Warrior", new[] { "Sword1", "WarriorArmor1" } },
			{ "Wizard", new[] { "Staff1", "WizardArmor1" } },
		};

		// Starts a run as the world map's "Begin Adventure" does: a fresh game (Rules.ResetGame), the dungeon at floor 1,
		// the class and its starting weapon and armour (no accessory, no carried item), then the Adventure scene, run until
		// the first floor is shown. _Setup runs last before the scene loads (e.g. to set PickEquipmentView.* or _CurrentLevel).
		public static Session Dungeon(string _Dungeon, string _Class, Action _Setup = null)
		{
			Session s = new Session("Adventure", () =>
			{
				Rules.ResetGame();
				ClassManager.UnlockClass(_Class);
				AdventureController._CurrentDungeon = _Dungeon;
				AdventureController._CurrentLevel = 1;
				// The Original* slots are null before the scene loads; the first test expects
				// OriginalWeapon to hold the starting weapon once the run has begun.
				AdventureController.OriginalWeapon = null;
				AdventureController.OriginalArmor = null;
				AdventureController.OriginalAccessory = null;
				AdventureController.OriginalConsumable = null;
				PickClassView.SelectedClass = _Class;
				PickEquipmentView.Dungeon = _Dungeon;
				PickEquipmentView.Weapon = StartingGear[_Class][0];
				PickEquipmentView.Armor = StartingGear[_Class][1];
				PickEquipmentView.Accessory = string.Empty;
				PickEquipmentView.Consumable = string.Empty;
				if (_Setup != null)
				{
					_Setup();
				}
			});
			// Runs frames until a controller exists and reports bStarted, for at most 600 frames.
			// Hitting the cap doesn't throw, so a run that never starts fails in the test's
			// asserts; the 30 extra frames let the first floor finish showing.
			for (int i = 0; i < 600 && (AdventureController.Controller == null || !AdventureController.Controller.bStarted); i++)
			{
				s.Game.Frame();
			}
			s.Run("frames 30");
			return s;
		}

		// Puts the hero on an empty cell beside _Target (north, east, south or west of it) and returns the compass command
		// that steps from there onto it, e.g. "tap CommandMoveE".
		public static string Beside(Actor _Target)
		{
			Actor Hero = AdventureController.Controller.Player;
			// Directions are tried in DirectionListOrdinalOnly order, and the first neighbour that
			// is the hero's own cell or really empty wins. The hero is moved by swapping cells
			// directly, which costs no turn.
			foreach (string Direction in Cell.DirectionListOrdinalOnly)
			{
				Cell From = _Target.CurrentCell.GetCellFromDirection(Direction);
				if (From != null && (From == Hero.CurrentCell || From.IsReallyEmpty()))
				{
					Hero.CurrentCell.RemoveActor(Hero);
					From.AddActor(Hero);
					// The returned direction runs from the chosen cell to the target, so tapping
					// it walks or bumps into the target.
					return "tap CommandMove" + From.GetDirectionFromCell(_Target.CurrentCell);
				}
			}
			// Throws when all four neighbours are off the map or taken.
			throw new InvalidOperationException("No room beside " + _Target.Blueprint);
		}

		// The first actor on the current floor whose blueprint is _Blueprint.
		public static Actor Find(string _Blueprint)
		{
			// Scans in AllCells order and returns the first match, or null when none is on this
			// floor.
			foreach (Cell C in AdventureController.Controller.CurrentMap.AllCells)
			{
				foreach (Actor A in C.Actors)
				{
					if (A.Blueprint == _Blueprint)
					{
						return A;
					}
				}
			}
			return null;
		}

		// Puts a new _Blueprint on an empty cell _Steps cells from the hero in a straight line over empty cells, and returns it.
		public static Actor Spawn(string _Blueprint, int _Steps = 1)
		{
			Cell From = AdventureController.Controller.Player.CurrentCell;
			foreach (string Direction in Cell.DirectionListOrdinalOnly)
			{
				Cell C = From;
				// A step off the map or onto a cell that isn't really empty sets C to null and
				// ends the loop, so every cell on the line must be empty, not just the last. With
				// _Steps 2, both the neighbour and the cell beyond must be free, and the actor
				// lands two cells away.
				for (int i = 0; i < _Steps && C != null; i++)
				{
					C = C.GetCellFromDirection(Direction);
					C = (C != null && C.IsReallyEmpty()) ? C : null;
				}
				if (C != null)
				{
					return C.AddActor(_Blueprint);
				}
			}
			// Throws when no direction has a clear line of that length.
			throw new InvalidOperationException("No room for " + _Blueprint);
		}

		static AdventureController Controller
		{
			get { return AdventureController.Controller; }
		}

		static Combat Health(Actor _Actor)
		{
			// The Combat part holds the actor's health here.
			return _Actor.GetPart<Combat>();
		}

		[Fact]
		public void ARunStartsWithTheHeroOnTheFirstFloor()
		{
			using (Session s = Dungeon("Woods1_Easy", "Farmer"))
			{
				string Shown = s.Run("show");
				Assert.Equal("Dungeon", s.View);
				Assert.Contains("\"Mossy Woods - Floor 1\"", Shown);
				Assert.Contains("\"1-3\"", Shown);
				Assert.Contains("\"40/40\"", Shown);
				Assert.Contains("DownCommand-CommandMoveN", Shown);
				Assert.Same(Controller.Player, GameController.CurrentController.Player);
				Assert.Same(Controller.CurrentMap, Controller.Player.CurrentCell.ParentMap);
				foreach (Cell C in Controller.CurrentMap.AllCells)
				{
					// Every cell beside the hero must be visible, and none farther than Visibility
					// + 1 may be.
					Assert.True(C.Visible || C.DistanceTo(Controller.Player.CurrentCell) > 1, "fog beside the hero");
					Assert.False(C.Visible && C.DistanceTo(Controller.Player.CurrentCell) > AdventureController.Visibility + 1, "seen too far");
				}
				// The Farmer has five abilities, the second being the hook, and the first is
				// selected at the start.
				Assert.Equal(5, Controller.PlayerClass._Abilites.Count);
				Assert.IsType<ClassFarmerAbilityHook>(Controller.PlayerClass._Abilites[1]);
				Assert.Same(Controller.PlayerClass._Abilites[0], Controller.SelectedAbility);
				Assert.Equal("Pitchfork", AdventureController.OriginalWeapon);
				Assert.NotNull(Find("Stairs"));
				Assert.Null(Find("ExitDoor"));
				int Monsters = 0;
				foreach (Cell C in Controller.CurrentMap.AllCells)
				{
					foreach (Actor A in C.Actors)
					{
						// Any actor with a Brain counts as a monster. Each must be one of the easy
						// floor's two kinds and start at least six cells from the hero.
						if (A.HasPart("Brain"))
						{
							Assert.Contains(A.Blueprint, new[] { "Frog_EASY", "PoisonSpider_EASY" });
							Assert.True(A.CurrentCell.DistanceTo(Controller.Player.CurrentCell) >= 6);
							Monsters++;
						}
					}
				}
				Assert.True(Monsters > 0);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void TheCompassAndTheKeysMoveTheHeroButAWallStopsIt()
		{
			using (Session s = Dungeon("Woods1_Easy", "Farmer"))
			{
				Actor Hero = Controller.Player;
				Cell Start = Hero.CurrentCell;
				string Free = null;
				string Wall = null;
				// Finds the first free direction and the first wall around the start; a wall here
				// is a cell that isn't walkable and holds no actor.
				foreach (string D in Cell.DirectionListOrdinalOnly)
				{
					Cell C = Start.GetCellFromDirection(D);
					if (C.IsReallyEmpty() && Free == null)
					{
						Free = D;
					}
					if (!C.IsWalkable() && C.Actors.Count == 0 && Wall == null)
					{
						Wall = D;
					}
				}
				s.Run("tap CommandMove" + Free, "frames 20");
				Assert.Same(Start.GetCellFromDirection(Free), Hero.CurrentCell);
				Assert.True(Controller.IsPlayerTurn());
				// Presses the W/A/S/D key for the opposite direction, so a free step N is undone
				// with S and E with A, and the hero ends back on Start.
				s.Run("key " + new Dictionary<string, string> { { "N", "S" }, { "S", "W" }, { "E", "A" }, { "W", "D" } }[Free], "frames 20");
				Assert.Same(Start, Hero.CurrentCell);
				// The start may have no wall beside it. When it does, tapping toward the wall must
				// neither move the hero nor spend its action.
				if (Wall != null)
				{
					s.Run("tap CommandMove" + Wall, "frames 5");
					Assert.Same(Start, Hero.CurrentCell);
					Assert.False(Hero.pPhysics.bActed);
				}
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void BumpingAMonsterKillsItForGoldStaminaAndALevel()
		{
			using (Session s = Dungeon("Woods1_Easy", "Farmer"))
			{
				// XP starts at 5 so this single kill is enough for level 2 and one upgrade point.
				Controller.XP = 5;
				Actor Frog = Spawn("Frog_EASY");
				// Health 1 makes one bump lethal.
				Health(Frog).SetHealthForced(1);
				Cell At = Frog.CurrentCell;
				int Gold = Rules.GetResource("Gold", 0);
				s.Run(Beside(Frog), "frames 150");
				Assert.True(Frog.Dead);
				Assert.DoesNotContain(Frog, At.Actors);
				// The kill fills one stamina pip: Stamina0 is opaque while Stamina1 stays faded.
				Assert.Equal(1, Controller.Stamina);
				Assert.Equal(1f, (ViewManager.Manager["Dungeon"]["Stamina0"] as ViewImage).Sprite.color.a);
				Assert.True((ViewManager.Manager["Dungeon"]["Stamina1"] as ViewImage).Sprite.color.a < 1f);
				// Gold rises by exactly one, which MonsterGoldCollected also counts.
				Assert.Equal(Gold + 1, Rules.GetResource("Gold", 0));
				Assert.Equal(1, Controller.MonsterGoldCollected);
				Assert.Equal(2, Controller.Level);
				Assert.Equal(1, Controller.UpgradePoints);
				Assert.Contains("\"lvl 2\"", s.Run("show"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void AWaitingHeroIsChasedAndHitByAMonsterItHasSeen()
		{
			using (Session s = Dungeon("Woods1_Easy", "Farmer"))
			{
				Actor Hero = Controller.Player;
				// Spawned two cells away so the frog has to close in before it can attack.
				Actor Frog = Spawn("Frog_EASY", 2);
				s.Run("tap CommandWait", "frames 10");
				// After one wait, the frog has joined the active actors and stepped adjacent
				// without hitting. After the second, it has hit for 1 or 2 out of 40.
				Assert.Contains(Frog, Controller.ActiveActors);
				Assert.Equal(1, Frog.CurrentCell.DistanceTo(Hero.CurrentCell));
				Assert.Equal(40, Health(Hero).Health);
				s.Run("tap CommandWait", "frames 70");
				Assert.InRange(Health(Hero).Health, 38, 39);
				Assert.True(Controller.IsPlayerTurn());
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void AHastedHeroActsTwiceBeforeTheMonsters()
		{
			using (Session s = Dungeon("Woods1_Easy", "Farmer"))
			{
				Actor Hero = Controller.Player;
				Actor Frog = Spawn("Frog_EASY", 2);
				// The frog is added to the active actors by hand so it takes turns without first
				// seeing the hero.
				Controller.AddActiveActor(Frog);
				Hero.ApplyEffect(new Hasted(3));
				// Under Hasted(3), the first wait leaves the frog two cells off; only the second
				// wait lets it step adjacent.
				s.Run("tap CommandWait", "frames 5");
				Assert.Equal(2, Frog.CurrentCell.DistanceTo(Hero.CurrentCell));
				s.Run("tap CommandWait", "frames 5");
				Assert.Equal(1, Frog.CurrentCell.DistanceTo(Hero.CurrentCell));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void LookingAtATileNamesWhatIsOnIt()
		{
			using (Session s = Dungeon("Woods1_Easy", "Farmer"))
			{
				Actor Frog = Spawn("Frog_EASY");
				// The tap point is 20 units above the frog's cell centre.
				Vector3 At = GameObject.Find("Main Camera").GetComponent<Camera>().WorldToScreenPoint(Frog.CurrentCell.Center + new Vector3(0, 20, 0));
				s.Run("tap CommandLook", "tapat " + (int)At.x + " " + (int)At.y, "frames 2");
				Assert.Equal("A fat frog with a mean streak.", (ViewManager.Manager["Dungeon"] as ViewDungeon).Details);
				Assert.Contains("\"Frog \"", s.Run("show"));
				Cell Before = Controller.Player.CurrentCell;
				// After CommandLook, a move toward the frog counts as looking: the hero stays put
				// and the frog survives.
				s.Run("tap CommandLook", "tap CommandMove" + Before.GetDirectionFromCell(Frog.CurrentCell), "frames 5");
				Assert.Same(Before, Controller.Player.CurrentCell);
				Assert.False(Frog.Dead);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void TheMinimapGrowsAndShrinks()
		{
			using (Session s = Dungeon("Woods1_Easy", "Farmer"))
			{
				GameObject Mesh = ViewManager.Manager["Dungeon"]["Minimap"].Elements["MapMesh"];
				// Each tap toggles the map mesh between scale 4 and 1 without leaving the Dungeon
				// view.
				s.Run("tap Minimap");
				Assert.Equal(4f, Mesh.transform.localScale.x);
				s.Run("tap Minimap");
				Assert.Equal(1f, Mesh.transform.localScale.x);
				Assert.Equal("Dungeon", s.View);
			}
		}

		[Fact]
		public void TheStairsLeadToTheNextFloorWithTheSameHero()
		{
			using (Session s = Dungeon("Woods1_Easy", "Farmer"))
			{
				Actor Hero = Controller.Player;
				// Health is lowered by 5 to show it carries over: 40 - 5 = 35 on floor 2.
				Health(Hero).Health -= 5;
				s.Run(Beside(Find("Stairs")), "frames 30");
				Assert.Equal(2, AdventureController._CurrentLevel);
				Assert.Same(Hero, Controller.Player);
				Assert.Same(Controller.CurrentMap, Hero.CurrentCell.ParentMap);
				Assert.Equal(35, Health(Hero).Health);
				// Floor 2 holds the boss and no stairs.
				Assert.NotNull(Find("IckyBoss_EASY"));
				Assert.Null(Find("Stairs"));
				Assert.Contains("\"Mossy Woods - Floor 2\"", s.Run("show"));
				Assert.Equal("Dungeon", s.View);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		// The tapat command for the point of the first line of show's _Shown that begins with _Name ("NAME @ X,Y").
		public static string TapAt(string _Shown, string _Name)
		{
			// With a line "Stairs @ 300,200" and _Name "Stairs @", this yields "tapat 300 200".
			// First throws when no line starts with _Name.
			string Line = _Shown.Split('\n').First(l => l.StartsWith(_Name));
			return "tapat " + Line.Substring(Line.IndexOf(" @ ") + 3).Replace(',', ' ');
		}

		[Fact]
		public void ShowListsTheActorsInSightAndTappingTheSeenStairsWalksDownThem()
		{
			using (Session s = Dungeon("Woods1_Easy", "Farmer"))
			{
				Spawn("PoisonSpider_EASY", 2);
				string Shown = s.Run("show");
				// show lists the hero at the screen point 512,384.
				Assert.Contains("\nPlayer @ 512,384\n", Shown);
				Assert.Contains("\nPoisonSpider_EASY @ ", Shown);
				// The frogs are under the fog of war or off the screen, the stairs far off in the fog.
				Assert.DoesNotContain("Frog_EASY", Shown);
				Assert.DoesNotContain("Stairs", Shown);
				// Beside's command is discarded: it only places the hero next to the stairs. After
				// 120 frames the stairs are in sight and listed, so tapping their listed point
				// walks down them.
				Beside(Find("Stairs"));
				s.Run("frames 120");
				s.Run(TapAt(s.Run("show"), "Stairs @"), "frames 30");
				Assert.Equal(2, AdventureController._CurrentLevel);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void TheExitDoorWinsTheDungeonAndReturnGoesToTheTown()
		{
			// The setup starts the run on floor 2, and the exit door spawned beside the hero is
			// bumped through Beside.
			using (Session s = Dungeon("Woods1_Easy", "Farmer", () => AdventureController._CurrentLevel = 2))
			{
				s.Run(Beside(Spawn("ExitDoor")), "frames 100");
				Assert.Equal("DungeonComplete", s.View);
				string Shown = s.Run("show");
				Assert.Contains("\"You defeated the dungeon!\"", Shown);
				// A win shows no TryAgain button.
				Assert.DoesNotContain("Command-TryAgain", Shown);
				Assert.True(Rules.WonDungeonWithClass("Woods1_Easy", "Farmer"));
				// Return loads the Town scene, clears OriginalWeapon and counts one adventure in
				// N_Adv.
				s.Run("tap Return", "frames 60");
				Assert.Equal("Town", s.Game.Scene);
				Assert.Null(AdventureController.OriginalWeapon);
				Assert.Equal(1, Rules.GetGamestateInt("N_Adv", 0));
			}
		}

		[Fact]
		public void DeathLosesAfterTheCountdownAndTryAgainRestartsWithTheOriginalGear()
		{
			using (Session s = Dungeon("Woods1_Easy", "Farmer", () => AdventureController._CurrentLevel = 2))
			{
				// The weapon pick is changed after the start, so TryAgain must restore the
				// original Pitchfork rather than this one.
				PickEquipmentView.Weapon = "Sword1";
				// Taking 100 from 40 health kills the hero at once and sets Closing. The Dungeon
				// view stays for 170 frames, and DungeonComplete is up by frame 185.
				Health(Controller.Player).Health -= 100;
				Assert.True(Controller.Closing);
				s.Run("frames 170");
				Assert.Equal("Dungeon", s.View);
				s.Run("frames 15");
				Assert.Equal("DungeonComplete", s.View);
				Assert.Contains("\"You died.\"", s.Run("show"));
				Assert.Equal(1, Rules.GetGamestateInt("N_Die", 0));
				AdventureController Old = Controller;
				s.Run("tap TryAgain", "frames 5");
				// Runs frames until a new, started controller replaces the old one, for at most
				// 300 frames.
				for (int i = 0; i < 300 && (Controller == null || Controller == Old || !Controller.bStarted); i++)
				{
					s.Game.Frame();
				}
				Assert.Equal("Adventure", s.Game.Scene);
				Assert.Equal(1, AdventureController._CurrentLevel);
				Assert.Equal("Pitchfork", PickEquipmentView.Weapon);
				Assert.False(Controller.Player.Dead);
				Assert.Equal("Dungeon", s.View);
			}
		}

		[Fact]
		public void FleeingEndsTheRunAsFled()
		{
			using (Session s = Dungeon("Woods1_Easy", "Farmer"))
			{
				// Flee sits on the Debug view, so the test switches to it directly.
				ViewManager.Manager.SetView("Debug");
				s.Run("tap Flee");
				Assert.Equal("DungeonComplete", s.View);
				Assert.Contains("\"You fled the dungeon.\"", s.Run("show"));
				// Fleeing counts in N_Fled and doesn't mark the dungeon as won.
				Assert.Equal(1, Rules.GetGamestateInt("N_Fled", 0));
				Assert.False(Rules.WonDungeon("Woods1_Easy"));
			}
		}
	}
}
