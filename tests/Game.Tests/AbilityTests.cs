/*
 * Drives the adventure game through a Session's scripted commands (taps, keys and frame steps) to
 * check the player classes' abilities: level-up picks, stamina gating, and what each ability does
 * on the map. The static helpers start a run with abilities unlocked, move the hero to a spot with
 * enough empty cells in a line, and place monsters or chests a set number of cells away. The tests
 * then tap ability buttons and move commands and assert on stamina, health, cells and the current
 * view. All of them read the shared AdventureController.Controller and ViewManager.Manager, so
 * each one builds a fresh run inside a using block and ends by asserting EngineHost.Exceptions is
 * empty.
 */
using System;
using QualeVel;
using QualeVel.Parts;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class AbilityTests
	{
		/// <summary>
		/// Shortcuts to the shared controller and its player. They are read again on every access,
		/// so they follow whichever run the current test has built.
		/// </summary>
		static AdventureController Controller
		{
			get { return AdventureController.Controller; }
		}

		static Actor Hero
		{
			get { return Controller.Player; }
		}

		// A run of _Class on Woods1 with every class ability unlocked (level 1) and _Stamina stamina.
		static Session Ready(string _Class, int _Stamina = 5)
		{
			Session s = DungeonTests.Dungeon("Woods1_Easy", _Class);
			// Only abilities with bCanLevel are raised to level 1; the others keep their level.
			foreach (BaseAdventuringAbility A in Controller.PlayerClass._Abilites)
			{
				if (A.bCanLevel)
				{
					A.Level = 1;
				}
			}
			// The dungeon view's ability controls are refreshed after the levels change, so its
			// buttons match the new levels before the two frames run and any tap is made.
			ViewManager.Manager.GetView<ViewDungeon>().UpdateAbilityControls();
			Controller.Stamina = _Stamina;
			s.Run("frames 2");
			return s;
		}

		// Moves the hero to an empty cell with _Steps empty cells one way and one the other way; returns the first way.
		static string Room(int _Steps)
		{
			foreach (Cell From in Controller.CurrentMap.AllCells)
			{
				foreach (string Way in Cell.DirectionListOrdinalOnly)
				{
					// From must be really empty and the cell opposite Way must be free; the loop
					// then needs _Steps more free cells along Way. For example, _Steps 3 asks for
					// five cells in a line: the opposite cell, From, and three cells towards Way.
					bool bRoom = From.IsReallyEmpty() && Free(From.GetCellFromDirection(Rules.GetOppositeDirection(Way)));
					Cell C = From;
					for (int i = 0; i < _Steps && bRoom; i++)
					{
						C = C.GetCellFromDirection(Way);
						bRoom = Free(C);
					}
					if (bRoom)
					{
						// The hero is moved by hand, not by a turn. HurryWalk and CenterCamera are
						// then called, so the hero's position and the camera follow the new cell;
						// TapAt turns cells into screen points through the Main Camera.
						Hero.CurrentCell.RemoveActor(Hero);
						From.AddActor(Hero);
						Hero.pPhysics.HurryWalk();
						Hero.CenterCamera();
						return Way;
					}
				}
			}
			// Thrown when no cell on the map has that much room, so the test fails instead of
			// running in a cramped spot.
			throw new InvalidOperationException("No room");
		}

		static bool Free(Cell _Cell)
		{
			// A null cell counts as not free, so a walk that leaves the map ends the search for
			// that direction.
			return _Cell != null && _Cell.IsReallyEmpty();
		}

		// Puts _Blueprint _Steps cells from the hero towards _Way.
		static Actor Put(string _Blueprint, string _Way, int _Steps = 1)
		{
			// Walks from the hero's cell without checking each cell on the way; callers first
			// reserve the cells with Room.
			Cell C = Hero.CurrentCell;
			for (int i = 0; i < _Steps; i++)
			{
				C = C.GetCellFromDirection(_Way);
			}
			return C.AddActor(_Blueprint);
		}

		static BaseAdventuringAbility Ability(string _Command)
		{
			return Controller.PlayerClass.AbilitiesByCommand[_Command];
		}

		static int Health(Actor _Actor)
		{
			return _Actor.GetPart<Combat>().Health;
		}

		// The tap on the screen over _Cell.
		public static string TapAt(Cell _Cell)
		{
			// Projects a point 24 units above the cell's centre to the screen through the Main
			// Camera and truncates x and y to whole pixels, giving a command such as "tapat 512
			// 300".
			Vector3 At = GameObject.Find("Main Camera").GetComponent<Camera>().WorldToScreenPoint(_Cell.Center + new Vector3(0, 24, 0));
			return "tapat " + (int)At.x + " " + (int)At.y;
		}

		[Fact]
		public void ThePlusKeyOpensTheLevelUpAndAPickUnlocksAnAbility()
		{
			// With no upgrade points the Plus key leaves the Dungeon view. With one point the
			// LevelUp button appears after a frame, Plus opens the LevelUp view, and Pick0 raises
			// FarmerHook to level 1, spends the point and replaces the LevelUp button with the
			// ability's button.
			using (Session s = DungeonTests.Dungeon("Woods1_Easy", "Farmer"))
			{
				Assert.DoesNotContain("Command-Ability_FarmerHook", s.Run("show"));
				s.Run("key Plus", "frames 2");
				Assert.Equal("Dungeon", s.View);
				Controller.UpgradePoints = 1;
				Assert.Contains("Command-LevelUp", s.Run("frames 1", "show"));
				s.Run("key Plus", "frames 2");
				Assert.Equal("LevelUp", s.View);
				s.Run("tap Pick0", "frames 2");
				Assert.Equal("Dungeon", s.View);
				Assert.Equal(1, Ability("FarmerHook").Level);
				Assert.Equal(0, Controller.UpgradePoints);
				string Shown = s.Run("show");
				Assert.Contains("Command-Ability_FarmerHook", Shown);
				Assert.DoesNotContain("Command-LevelUp", Shown);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void ALevelUpPickIsRefusedBelowTheRequiredHeroLevelAndAtTheMaximum()
		{
			using (Session s = Ready("Farmer"))
			{
				Controller.UpgradePoints = 1;
				// PumpkinBomb is set to 3 by hand while the hero is below level 4. Both picks then
				// show a level requirement and no pick button, and firing Pick0 and Pick1 directly
				// through the manager changes no level and keeps the point. Once the hero reaches
				// level 4, Pick0 raises FarmerHook to 2 and returns to the Dungeon view.
				Ability("PumpkinBomb").Level = 3;
				s.Run("frames 1", "tap LevelUp", "frames 2");
				string Shown = s.Run("show");
				Assert.Contains("\"Requires level 4\"", Shown);
				Assert.Contains("\"Requires level 10\"", Shown);
				Assert.DoesNotContain("Command-Pick", Shown);
				ViewManager.Manager.FireCommand("Pick0");
				ViewManager.Manager.FireCommand("Pick1");
				Assert.Equal(1, Ability("FarmerHook").Level);
				Assert.Equal(3, Ability("PumpkinBomb").Level);
				Assert.Equal(1, Controller.UpgradePoints);
				Assert.Equal("LevelUp", s.View);
				Controller.Level = 4;
				ViewManager.Manager.FireCommand("Pick0");
				Assert.Equal(2, Ability("FarmerHook").Level);
				Assert.Equal("Dungeon", s.View);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void AnAbilityButtonIsGreyedWithoutStaminaAndRefuses()
		{
			// Starts with 0 stamina. The stamina icon shows the no_stamina sprite and a tap only
			// shows a message without selecting the ability; one point of stamina and a frame
			// switch the sprite back.
			using (Session s = Ready("Farmer", 0))
			{
				ViewAbilityButton Button = Ability("FarmerHook").Button;
				Assert.Equal("AdventureUIAtlas1,icon_no_stamina_1", SpriteName(Button));
				string Shown = s.Run("tap Ability_FarmerHook", "frames 1", "show");
				Assert.Contains("\"Not enough stamina.\"", Shown);
				Assert.False(Ability("FarmerHook").IsSelected);
				Controller.Stamina = 1;
				s.Run("frames 1");
				Assert.Equal("AdventureUIAtlas1,icon_stamina_1", SpriteName(Button));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		static string SpriteName(ViewAbilityButton _Button)
		{
			return _Button.Elements["ButtonStamina"].GetComponent<SpriteInfo>().ID;
		}

		[Fact]
		public void TheHookTakesTheNextDirectionAndHitsTheFirstEnemyThere()
		{
			using (Session s = Ready("Farmer"))
			{
				// Room(3) leaves three empty cells towards Way, and the frog goes on the third. A
				// tap the other way is refused and spends nothing. The tap towards the frog spends
				// 1 of 5 stamina, leaves the frog below 6 health and the hero on his start cell,
				// and the selection falls back to the class's first ability.
				string Way = Room(3);
				string Other = Rules.GetOppositeDirection(Way);
				Actor Frog = Put("Frog_EASY", Way, 3);
				Cell Start = Hero.CurrentCell;
				s.Run("tap Ability_FarmerHook");
				Assert.True(Ability("FarmerHook").IsSelected);
				Assert.Contains("\"There's no enemy in that direction.\"", s.Run("tap CommandMove" + Other, "frames 1", "show"));
				Assert.Equal(5, Controller.Stamina);
				s.Run("tap CommandMove" + Way, "frames 80");
				Assert.Same(Start, Hero.CurrentCell);
				Assert.Equal(4, Controller.Stamina);
				Assert.True(Health(Frog) < 6);
				Assert.Same(Controller.PlayerClass._Abilites[0], Controller.SelectedAbility);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void APumpkinBombIsPlantedThatWayAndBurstsUnderTheNextEnemy()
		{
			using (Session s = Ready("Farmer"))
			{
				string Way = Room(3);
				// A chest on the opposite cell makes that direction refused with stamina unspent.
				// Planting towards Way takes stamina from 5 to 3, and the bomb sits on the next
				// cell towards Way.
				Actor Wall = Put("Chest", Rules.GetOppositeDirection(Way));
				s.Run("tap Ability_PumpkinBomb");
				Assert.Contains("\"There's something blocking the way.\"", s.Run("tap CommandMove" + Rules.GetOppositeDirection(Way), "frames 1", "show"));
				Assert.Equal(5, Controller.Stamina);
				s.Run("tap CommandMove" + Way, "frames 30");
				Assert.Equal(3, Controller.Stamina);
				Cell Planted = Hero.CurrentCell.GetCellFromDirection(Way);
				Assert.True(Planted.HasActor("PumpkinBomb"));
				Actor Frog = Put("Frog_EASY", Way, 3);
				// The frog is moved onto the bomb's cell by hand. Within 80 frames the frog must
				// be hurt and the bomb gone.
				Frog.CurrentCell.RemoveActor(Frog);
				Planted.AddActor(Frog);
				s.Run("frames 80");
				Assert.True(Health(Frog) < 6);
				Assert.False(Planted.HasActor("PumpkinBomb"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void OxageddonOpensTheTargetingAndBurnsTheLineChosenByTaps()
		{
			using (Session s = Ready("Farmer"))
			{
				string Way = Room(3);
				Actor Frog = Put("Frog_EASY", Way, 3);
				// The first tap opens the targeting view and Back cancels it. The second tap, then
				// a tap at the frog's cell and Ok, casts the ability for 3 of 5 stamina.
				s.Run("tap Ability_ClassFarmerOxageddon", "frames 1");
				Assert.Equal("TargetedAbility", s.View);
				s.Run("tap Back", "frames 1");
				Assert.Equal("Dungeon", s.View);
				s.Run("tap Ability_ClassFarmerOxageddon", "frames 1", TapAt(Frog.CurrentCell), "frames 1");
				Assert.Equal("TargetedAbility", s.View);
				s.Run("tap Ok", "frames 80");
				Assert.Equal("Dungeon", s.View);
				Assert.Equal(2, Controller.Stamina);
				// One hit of the ability's damage, not two.
				BaseAdventuringAbility Oxageddon = Ability("ClassFarmerOxageddon");
				// The frog's loss from 6 must fall in the ability's damage range; for example, a
				// range of 1 to 3 accepts an ending health of 3 to 5.
				Assert.InRange(6 - Health(Frog), Oxageddon.GetLowerDamage(), Oxageddon.GetUpperDamage());
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void CornucopiaHealsAtOnceWithoutUsingTheTurn()
		{
			using (Session s = Ready("Farmer"))
			{
				// Health is set to 10. After the ability it must be 40 and stamina 2 (from 5),
				// while it is still the player's turn.
				Hero.GetPart<Combat>().Health = 10;
				s.Run("tap Ability_Cornucopia", "frames 2");
				Assert.Equal(40, Health(Hero));
				Assert.Equal(2, Controller.Stamina);
				Assert.True(Controller.IsPlayerTurn());
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void TeleportMovesItsTargetWithTheArrowsAndGoesThereOnWait()
		{
			using (Session s = Ready("Wizard"))
			{
				string Way = Room(3);
				Cell Start = Hero.CurrentCell;
				// A chest goes on the first cell towards Way. Target is then set by hand to that
				// cell, so Wait is refused with a message.
				Put("Chest", Way, 1);
				s.Run("tap Ability_ClassWizardTeleport");
				ClassWizardTeleport Teleport = (ClassWizardTeleport)Ability("ClassWizardTeleport");
				Teleport.Target = Start.GetCellFromDirection(Way);
				Assert.Contains("\"There's something in the way.\"", s.Run("tap CommandWait", "frames 1", "show"));
				// With Teleport selected, a move tap shifts the target one more cell along Way,
				// past the chest, and leaves the hero where he was. Wait then moves the hero there
				// for 1 stamina, and the selection falls back to the first ability.
				s.Run("tap CommandMove" + Way, "frames 1");
				Assert.Same(Start, Hero.CurrentCell);
				Cell Target = Start.GetCellFromDirection(Way).GetCellFromDirection(Way);
				Assert.Same(Target, Teleport.Target);
				s.Run("tap CommandWait", "frames 60");
				Assert.Same(Target, Hero.CurrentCell);
				Assert.Equal(4, Controller.Stamina);
				Assert.Same(Controller.PlayerClass._Abilites[0], Controller.SelectedAbility);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void CleaveChangesTheBumpIntoAHitOnEveryoneAround()
		{
			using (Session s = Ready("Warrior"))
			{
				string Way = Room(1);
				// Room(1) keeps one free cell on each side, and a frog goes on each. One bump with
				// Cleave selected must hurt both frogs and take stamina from 5 to 3.
				Actor Frog = Put("Frog_EASY", Way);
				Actor Other = Put("Frog_EASY", Rules.GetOppositeDirection(Way));
				s.Run("tap Ability_Cleave");
				Assert.True(Ability("Cleave").IsSelected);
				s.Run("tap CommandMove" + Way, "frames 80");
				Assert.True(Health(Frog) < 6);
				Assert.True(Health(Other) < 6);
				Assert.Equal(3, Controller.Stamina);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void ALevelFiveChoiceTakesItsParentsSlotAndPokesOnABump()
		{
			// The callback given to DungeonTests.Dungeon makes the Farmer level 5 with choice "A"
			// at level 5. The second ability slot then holds the poke and FarmerHook is gone from
			// the command table.
			using (Session s = DungeonTests.Dungeon("Woods1_Easy", "Farmer", () =>
			{
				ClassManager.SetClassLevel("Farmer", 5);
				ClassManager.SetSelectedAbility("Farmer", 5, "A");
			}))
			{
				Assert.IsType<ClassFarmerAbilityPoke>(Controller.PlayerClass._Abilites[1]);
				Assert.False(Controller.PlayerClass.AbilitiesByCommand.ContainsKey("FarmerHook"));
				// Ready is not used here, so the poke is levelled, the buttons refreshed and
				// stamina set by hand. The bump that follows must leave the hero in place, hurt
				// the frog and spend 1 stamina.
				Ability("PitchforkPoke").Level = 1;
				ViewManager.Manager.GetView<ViewDungeon>().UpdateAbilityControls();
				Controller.Stamina = 5;
				string Way = Room(1);
				Actor Frog = Put("Frog_EASY", Way);
				Cell Start = Hero.CurrentCell;
				s.Run("frames 2", "tap Ability_PitchforkPoke");
				Assert.True(Ability("PitchforkPoke").IsSelected);
				s.Run("tap CommandMove" + Way, "frames 80");
				Assert.Same(Start, Hero.CurrentCell);
				Assert.True(Health(Frog) < 6);
				Assert.Equal(4, Controller.Stamina);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void AnEffectShowsItsIconCountsDownEachTurnAndExpires()
		{
			using (Session s = Ready("Thief"))
			{
				// Hiding gives the Hidden effect, and the Effect1 icon shows 2, then 1 after a
				// wait. A second wait ends the effect and removes the icon from the Dungeon view.
				s.Run("tap Ability_HideInShadows", "frames 5");
				Assert.True(Hero.HasEffect("Hidden"));
				ViewControl Icon = ViewManager.Manager["Dungeon"]["Effect1"];
				Assert.Equal("2", Icon.Elements["Text"].GetComponent<exSpriteFont>().text);
				s.Run("tap CommandWait", "frames 5");
				Assert.Equal("1", Icon.Elements["Text"].GetComponent<exSpriteFont>().text);
				s.Run("tap CommandWait", "frames 5");
				Assert.False(Hero.HasEffect("Hidden"));
				Assert.False(ViewManager.Manager["Dungeon"].HasChild("Effect1"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		// Summon Yeti holds a frog still for the 2 turns that its text gives.
		[Fact]
		public void SummonYetiFreezesAFrogForTwoTurns()
		{
			using (Session s = Ready("Wizard"))
			{
				Actor Frog = Put("Frog_EASY", Room(2), 2);
				Cell Start = Frog.CurrentCell;
				// Turn and Wait settle the frames before and after each tap, so each call is one
				// round with the monsters answering. The frog stays on its cell and is Frozen
				// after one wait, and is free after the next.
				CreatureTests.Turn(s, "tap Ability_SummonYeti");
				CreatureTests.Wait(s, 1);
				Assert.Same(Start, Frog.CurrentCell);
				Assert.True(Frog.HasEffect("Frozen"));
				CreatureTests.Wait(s, 1);
				Assert.False(Frog.HasEffect("Frozen"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		// Enthrall turns a frog to the hero's side for the 5 turns that its text gives.
		[Fact]
		public void EnthrallKeepsAFrogFriendlyForFiveTurns()
		{
			using (Session s = Ready("Vampire"))
			{
				string Way = Room(2);
				Actor Frog = Put("Frog_EASY", Way, 2);
				// Enthrall is selected, then the move tap towards the frog spends the casting
				// turn. After that turn and 4 waits the frog is not hostile; one more wait makes
				// it hostile again.
				s.Run("tap Ability_Enthrall", "frames 1");
				CreatureTests.Turn(s, "tap CommandMove" + Way);
				CreatureTests.Wait(s, 4);
				Assert.False(Frog.IsHostile());
				CreatureTests.Wait(s, 1);
				Assert.True(Frog.IsHostile());
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		// Each class ability of the class, used on a frog beside the hero (the moves away from it) as a player would.
		[Theory]
		[InlineData("Thief")]
		[InlineData("Archer")]
		[InlineData("Warrior")]
		[InlineData("Wizard")]
		[InlineData("Vampire")]
		public void EveryAbilityOfTheClassActsAndSpendsItsStamina(string _Class)
		{
			using (Session s = Ready(_Class))
			{
				foreach (BaseAdventuringAbility A in Controller.PlayerClass._Abilites)
				{
					if (!A.bCanLevel)
					{
						continue;
					}
					// Runs up to 200 frames until it is the player's turn and the hero has not
					// acted, so the last ability has finished before the next is set up.
					for (int i = 0; i < 200 && !(Controller.IsPlayerTurn() && !Hero.pPhysics.bActed); i++)
					{
						s.Game.Frame();
					}
					// A fresh Room(2) spot is found for each ability; the frog goes on the first
					// cell towards Way, and the cell opposite stays free.
					string Way = Room(2);
					string Away = Rules.GetOppositeDirection(Way);
					Actor Frog = Put("Frog_EASY", Way);
					Controller.Stamina = 5;
					s.Run("tap Ability_" + A.GetCommand(), "frames 1");
					switch (A.GetAbilityType())
					{
						case BaseAdventuringAbilityType.Directional:
							// Juke and Roll are tapped Away, into the free cell opposite the frog;
							// every other directional ability is aimed at the frog.
							s.Run("tap CommandMove" + ((A is ClassThiefAbilityJuke || A is ClassArcherAbilityRoll) ? Away : Way));
							break;
						case BaseAdventuringAbilityType.Targeted:
							s.Run(TapAt(Frog.CurrentCell), "frames 1", "tap Ok");
							break;
						case BaseAdventuringAbilityType.CellTarget:
							// Cell-targeted abilities aim at the free cell opposite the frog and
							// are confirmed with Wait, with 35 frames to play out.
							s.Run(TapAt(Hero.CurrentCell.GetCellFromDirection(Away)), "frames 1", "tap CommandWait", "frames 35");
							break;
						case BaseAdventuringAbilityType.Melee:
							s.Run("tap CommandMove" + Way);
							break;
					}
					s.Run("frames 1");
					// The ability's name is the failure message, so a failing run shows which
					// ability spent no stamina.
					Assert.True(Controller.Stamina < 5, A.GetName());
					Assert.Equal("Dungeon", s.View);
					Assert.Empty(EngineHost.Exceptions);
					// A frog that survived is destroyed so it does not take up a cell when Room
					// looks for the next spot.
					if (!Frog.bDestroyed)
					{
						Frog.Destroy();
					}
				}
			}
		}
	}
}
