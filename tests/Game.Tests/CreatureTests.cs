/*
 * Checks monsters, bosses and map objects by playing real turns. Settle runs frames until the hero
 * may act again, and Turn wraps one hero tap between two settles; other helpers place new
 * creatures near the hero or down a free line. Boss tests start on a dungeon's last floor through
 * BossFloor, drop the boss to 1 health and step into it, then clear the chest's views until the
 * exit door opens and the DungeonComplete view shows. Other tests set a part's timer, chance or
 * delay so an effect happens within a turn or two, then assert on counts of actors by blueprint,
 * cells, effects, animations and health. Every test ends by asserting EngineHost.Exceptions is
 * empty.
 */
using System;
using System.Collections.Generic;
using QualeVel;
using QualeVel.Parts;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class CreatureTests
	{
		static AdventureController Controller
		{
			get { return AdventureController.Controller; }
		}

		static Actor Hero
		{
			get { return Controller.Player; }
		}

		/// <summary>
		/// An "as" cast, so this is null if the Chat view is of some other type.
		/// </summary>
		static ViewChat Chat
		{
			get { return ViewManager.Manager["Chat"] as ViewChat; }
		}

		/// <summary>
		/// Returns the Combat part, not a number, so callers read .Health from it or call
		/// SetHealthForced on it.
		/// </summary>
		static Combat Health(Actor _Actor)
		{
			return _Actor.GetPart<Combat>();
		}

		// Starts a run on the last floor of _Dungeon (where its boss waits).
		static Session BossFloor(string _Dungeon)
		{
			// Sets the static AdventureController._CurrentLevel through the setup callback that
			// DungeonTests.Dungeon takes, and always plays the Farmer.
			return DungeonTests.Dungeon(_Dungeon, "Farmer", () => AdventureController._CurrentLevel = 2);
		}

		// Runs frames until the hero may act again (the monsters have had their turns).
		static void Settle(Session _Session)
		{
			_Session.Run("frames 2");
			// Gives up after 80 rounds of 5 frames (400 frames after the first 2) instead of
			// hanging when the hero never gets a turn; the caller's asserts then fail.
			for (int i = 0; i < 80 && !(Controller.IsPlayerTurn() && Hero.AllowedToAct()); i++)
			{
				_Session.Run("frames 5");
			}
		}

		// The hero takes one turn with _Tap (e.g. "tap CommandMoveN"), and the monsters answer.
		internal static void Turn(Session _Session, string _Tap)
		{
			// Settling first means the tap is given only once the hero may act, and settling
			// afterwards lets the monsters finish their answer.
			Settle(_Session);
			_Session.Run(_Tap);
			Settle(_Session);
		}

		// The hero waits _Turns turns.
		internal static void Wait(Session _Session, int _Turns)
		{
			for (int i = 0; i < _Turns; i++)
			{
				Turn(_Session, "tap CommandWait");
			}
		}

		// Puts a new active _Blueprint on a random empty cell 2 to 3 cells from the hero.
		static Actor Near(string _Blueprint)
		{
			List<Cell> Cells = new List<Cell>();
			foreach (Cell C in Hero.CurrentCell.GetAdjacentCells(3))
			{
				// Cells within 3 of the hero are kept only at distance 2 or more, so the creature
				// never starts beside the hero; Controller.Place with a count of 1 then puts it on
				// one of them.
				if (C.DistanceTo(Hero.CurrentCell) >= 2)
				{
					Cells.Add(C);
				}
			}
			return Controller.Place(_Blueprint, 1, Cells);
		}

		static int Count(string _Blueprint)
		{
			return Controller.CurrentMap.GetActors(_Blueprint).Count;
		}

		// Puts the hero beside _Target, lets it see the target, and returns the tap that steps onto it.
		static string Meet(Session _Session, Actor _Target)
		{
			string Step = DungeonTests.Beside(_Target);
			// Beside moves the hero next to the target and returns the step towards it. Visibility
			// is recalculated from the new cell and one turn is waited, so the game has reacted to
			// the sighting before the caller asserts.
			Hero.CurrentCell.CalculateVisibilityFromHere();
			Wait(_Session, 1);
			return Step;
		}

		[Fact]
		public void TheWoodsBossSpeaksWhenSeenAndItsDefeatLeavesTheChestThatOpensTheWayOut()
		{
			using (Session s = BossFloor("Woods1_Easy"))
			{
				Actor Boss = DungeonTests.Find("IckyBoss_EASY");
				Assert.NotNull(Boss);
				Assert.True(Boss.IsBoss());
				Assert.Null(DungeonTests.Find("ExitDoor"));
				// A frog spawned on the floor must die along with the boss.
				Actor Minion = DungeonTests.Spawn("Frog_EASY", 3);
				string Step = Meet(s, Boss);
				Assert.Equal("Chat", s.View);
				Assert.Equal("BigIckyScream", Chat.ChatID);
				s.Run("tap Skip", "frames 5");
				Assert.Equal("Dungeon", s.View);
				Cell At = Boss.CurrentCell;
				// Health 1 makes the next bump lethal; XP is set to -1000 before that bump.
				Health(Boss).SetHealthForced(1);
				Controller.XP = -1000;
				Turn(s, Step);
				Assert.True(Boss.Dead);
				Assert.True(Minion.Dead);
				// The win is recorded as gamestate Ick1 = 1, and the boss's cell now holds a
				// GoldBossChest.
				Assert.Equal(1, Rules.GetGamestateInt("Ick1", 0));
				Assert.NotNull(At.GetActorWithBlueprint("GoldBossChest"));
				// 200 frames let the next chat, ShroomEep, begin.
				s.Run("frames 200");
				Assert.Equal("ShroomEep", Chat.ChatID);
				s.Run("tap Skip", "frames 120");
				// Up to 8 rounds clear whatever views the loot opens: PickGear keeps the old gear,
				// UseItem keeps the item, and any other view gets 30 frames, until the view is
				// Dungeon and the item queue is empty.
				for (int i = 0; i < 8 && (s.View != "Dungeon" || Controller.ItemQueue.Count > 0); i++)
				{
					s.Run(s.View == "PickGear" ? "tap UseOld" : (s.View == "UseItem" ? "tap Keep" : "frames 30"), "frames 30");
				}
				// Bumping the chest again leaves an ExitDoor on its cell, and the plain step onto
				// the door ends the dungeon.
				Turn(s, Step);
				Assert.NotNull(At.GetActorWithBlueprint("ExitDoor"));
				s.Run(Step, "frames 100");
				Assert.Equal("DungeonComplete", s.View);
				Assert.True(Rules.WonDungeonWithClass("Woods1_Easy", "Farmer"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Theory]
		[InlineData("Woods2_Easy", "GoatBoss_EASY", "GoatressTalk")]
		[InlineData("Swamp1_Hard", "FrogBoss_HARD", "RumakkoSpeaks")]
		[InlineData("Swamp3_Easy", "WispBoss_EASY", "MeetIgnis")]
		[InlineData("Hills1_Easy", "SlimeBoss_EASY", "BigIckEnsi")]
		public void EachAreaBossWaitsOnItsLastFloorAndSpeaksWhenSeen(string _Dungeon, string _Boss, string _Chat)
		{
			using (Session s = BossFloor(_Dungeon))
			{
				// Each row names a dungeon, the boss blueprint on its last floor and the chat it
				// starts when met; the boss must carry a BossDoor part.
				Actor Boss = DungeonTests.Find(_Boss);
				Assert.NotNull(Boss);
				Assert.True(Boss.HasPart("BossDoor"));
				Meet(s, Boss);
				Assert.Equal(_Chat, Chat.ChatID);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void SapiusSplitsWhenHitHardAndOnlyTheLastOneLeavesTheChest()
		{
			using (Session s = BossFloor("Hills2_Easy"))
			{
				Actor Sapius = DungeonTests.Find("Sapius2_EASY");
				Assert.NotNull(Sapius);
				// One point of damage destroys Sapius at once and leaves two actors of the same
				// blueprint, the first with 15 health.
				Health(Sapius).Health -= 1;
				Assert.True(Sapius.bDestroyed);
				Assert.Equal(2, Count("Sapius2_EASY"));
				List<Actor> Halves = Controller.CurrentMap.GetActors("Sapius2_EASY");
				Assert.Equal(15, Health(Halves[0]).Health);
				Health(Halves[0]).SetHealthForced(1);
				// Killing the first half leaves no chest and the second half alive; only when the
				// second dies does a GoldBossChest appear.
				Health(Halves[0]).Health -= 1;
				Assert.Null(DungeonTests.Find("GoldBossChest"));
				Assert.False(Halves[1].Dead);
				Health(Halves[1]).SetHealthForced(1);
				Health(Halves[1]).Health -= 1;
				Assert.NotNull(DungeonTests.Find("GoldBossChest"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Theory]
		[InlineData("Woods3_Easy", "CouncilMoot1", "MushroomElder3")]
		[InlineData("Ice1_Easy", "OldCapUkku", "FrozenSurma")]
		public void TheStorySequenceUnmasksSproggiAndWakesTheTreeBossWhoseDefeatOpensTheWayOut(string _Dungeon, string _FirstChat, string _Disguise)
		{
			using (Session s = BossFloor(_Dungeon))
			{
				Assert.NotNull(DungeonTests.Find(_Disguise));
				Cell North = Hero.CurrentCell;
				// Walks up the hero's column until y is 15, then puts the hero there by hand. Two
				// frames are enough to start the first chat, without a turn.
				while (North.y < 15)
				{
					North = Controller.CurrentMap.GetCell(North.x, North.y + 1);
				}
				Hero.CurrentCell.RemoveActor(Hero);
				North.AddActor(Hero);
				s.Run("frames 2");
				Assert.Equal(_FirstChat, Chat.ChatID);
				s.Run("tap Skip", "frames 5");
				// Skipping the first chat brings out Sproggi and removes the disguised actor;
				// after 150 frames the second chat begins, and skipping it removes Sproggi.
				Assert.NotNull(DungeonTests.Find("Sproggi"));
				Assert.Null(DungeonTests.Find(_Disguise));
				s.Run("frames 150");
				Assert.Equal("CouncilMoot2", Chat.ChatID);
				s.Run("tap Skip", "frames 5");
				Assert.Null(DungeonTests.Find("Sproggi"));
				// The boss blueprint follows the difficulty in upper case, for example
				// TreeBoss_EASY on an easy floor.
				Actor Tree = DungeonTests.Find("TreeBoss_" + Rules.GetDifficulty().ToUpper());
				Assert.NotNull(Tree);
				Assert.True(Tree.IsBoss());
				string Step = Meet(s, Tree);
				Cell At = Tree.CurrentCell;
				Health(Tree).SetHealthForced(1);
				Controller.XP = -1000;
				Turn(s, Step);
				Assert.True(Tree.Dead);
				Assert.NotNull(At.GetActorWithBlueprint("GoldBossChest"));
				Turn(s, Step);
				Assert.NotNull(At.GetActorWithBlueprint("ExitDoor"));
				s.Run(Step, "frames 100");
				Assert.Equal("DungeonComplete", s.View);
				Assert.True(Rules.WonDungeonWithClass(_Dungeon, "Farmer"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void TheCouncilWaitsAboveRow12UntilTheHeroWalksUpToIt()
		{
			using (Session s = BossFloor("Woods3_Easy"))
			{
				Actor Elder = DungeonTests.Find("MushroomElder3");
				Assert.True(Hero.CurrentCell.y < 12);
				Assert.All(new[] { Elder, DungeonTests.Find("MushroomElder1"), DungeonTests.Find("MushroomElder4") }, A => Assert.True(A.CurrentCell.y > 12));
				FindPath Route = new FindPath();
				// The path is found from the hero to the elder with the hero as the mover, and its
				// Directions are then tapped in order.
				Route.PerformPathfind2(Controller.CurrentMap, Hero.CurrentCell.x, Hero.CurrentCell.y, Elder.CurrentCell.x, Elder.CurrentCell.y, Hero, true);
				foreach (string Step in Route.Directions)
				{
					// A monster in the way is fought until the step is free.
					Cell From = Hero.CurrentCell;
					// Up to 10 turns are spent on each step; the loop ends as soon as the hero has
					// left From.
					for (int i = 0; i < 10 && Hero.CurrentCell == From; i++)
					{
						Assert.Equal("Dungeon", s.View);
						Turn(s, "tap CommandMove" + Step);
					}
					// The walk stops once the hero reaches row 12. The chat must have started by
					// then, with the elder within AdventureController.Visibility of the hero.
					if (Hero.CurrentCell.y >= 12)
					{
						break;
					}
				}
				Assert.Equal("CouncilMoot1", Chat.ChatID);
				Assert.True(Hero.CurrentCell.DistanceTo(Elder.CurrentCell) <= AdventureController.Visibility);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void AScarecrowMakesMonstersFleeAndARagecrowTurnsThemAwayFromTheHero()
		{
			using (Session s = DungeonTests.Dungeon("Woods1_Easy", "Farmer"))
			{
				Actor Frog = DungeonTests.Spawn("Frog_EASY");
				Controller.AddActiveActor(Frog, true);
				Actor Crow = DungeonTests.Spawn("Scarecrow");
				Controller.AddActiveActor(Crow, true);
				// Brain.Scary reads 1 while the scarecrow is active and 0 once it has been
				// destroyed; Brain.Rage reads 1 for the ragecrow.
				Assert.Equal(1, Brain.Scary);
				Wait(s, 1);
				// After one wait the hero still has 40 health and the frog is not on the hero's
				// cell; after 3 more waits the scarecrow has been destroyed.
				Assert.Equal(40, Health(Hero).Health);
				Assert.True(Frog.CurrentCell.DistanceTo(Hero.CurrentCell) >= 1);
				Wait(s, 3);
				Assert.True(Crow.bDestroyed);
				Assert.Equal(0, Brain.Scary);
				Actor Rage = DungeonTests.Spawn("Ragecrow");
				Controller.AddActiveActor(Rage, true);
				Assert.Equal(1, Brain.Rage);
				// With the ragecrow active the hero is put beside the frog, and after 2 waits he
				// has still taken no damage.
				DungeonTests.Beside(Frog);
				Wait(s, 2);
				Assert.Equal(40, Health(Hero).Health);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void SlimePuddlesHurtWhoeverStepsInAndAreUsedUp()
		{
			using (Session s = DungeonTests.Dungeon("Swamp1_Easy", "Farmer"))
			{
				Actor Slime = DungeonTests.Spawn("BabyBlueSlime_EASY");
				Cell At = Slime.CurrentCell;
				Health(Slime).SetHealthForced(1);
				string Step = DungeonTests.Beside(Slime);
				Turn(s, Step);
				Actor Puddle = At.GetActorWithBlueprint("BlueSlimePuddle");
				Assert.NotNull(Puddle);
				// Takes the last character of the tap as the direction; for example, "tap
				// CommandMoveN" gives "N".
				Cell Beyond = At.GetCellFromDirection(Step.Substring(Step.Length - 1));
				Turn(s, Step);
				Assert.True(Puddle.bDestroyed);
				// Stepping into the blue puddle uses it up and costs the hero 1 or 2 of his 40
				// health. He ends on the cell beyond it if that cell is walkable, otherwise on the
				// puddle's cell.
				Assert.InRange(Health(Hero).Health, 38, 39);
				Assert.Same(Beyond.IsWalkable() ? Beyond : At, Hero.CurrentCell);
				Actor Ice = DungeonTests.Spawn("IceSlimePuddle");
				// The ice puddle is stepped on with s.Run, not Turn, so the Frozen effect is
				// checked before any settling; Settle then waits it out.
				s.Run(DungeonTests.Beside(Ice));
				Assert.True(Ice.bDestroyed);
				Assert.True(Hero.HasEffect("Frozen"));
				Settle(s);
				Actor Purple = DungeonTests.Spawn("PurpleSlimePuddle");
				int Before = Health(Hero).Health;
				Turn(s, DungeonTests.Beside(Purple));
				Assert.True(Purple.bDestroyed);
				// The purple puddle must take at least 4 health.
				Assert.True(Health(Hero).Health <= Before - 4);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void SlimesBurstIntoSmallerSlimesAndPuddlesPullThemselvesBackTogether()
		{
			using (Session s = DungeonTests.Dungeon("Swamp1_Easy", "Farmer"))
			{
				int Babies = Count("BabyBlueSlime_EASY");
				Actor Big = Near("BigBlueSlime_EASY");
				Health(Big).Health -= 100;
				// Killing a big blue slime with 100 damage adds exactly 2 babies to the floor's
				// count.
				Assert.Equal(Babies + 2, Count("BabyBlueSlime_EASY"));
				Actor Black = Near("BabyBlackSlime_EASY");
				Cell BlackCell = Black.CurrentCell;
				Health(Black).Health -= 100;
				// The dead black slime leaves a BlackSlimePuddle, which must be among the active
				// actors.
				Actor Egg = BlackCell.GetActorWithBlueprint("BlackSlimePuddle");
				Assert.Contains(Egg, Controller.ActiveActors);
				Actor Green = Near("GreenSlime");
				Cell GreenCell = Green.CurrentCell;
				Health(Green).Health -= 100;
				Assert.NotNull(GreenCell.GetActorWithBlueprint("GreenSlimePuddle"));
				// The green puddle reforms into a GreenSlime within 5 waits. The black puddle
				// lasts those 5 and is gone after 2 more, leaving a BigBlackSlime_EASY on its
				// cell.
				Wait(s, 5);
				Assert.NotNull(GreenCell.GetActorWithBlueprint("GreenSlime"));
				Assert.False(Egg.bDestroyed);
				Wait(s, 2);
				Assert.True(Egg.bDestroyed);
				Assert.NotNull(BlackCell.GetActorWithBlueprint("BigBlackSlime_EASY"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void AWebHoldsWhoeverWalksIntoItForATurn()
		{
			using (Session s = DungeonTests.Dungeon("Ice1_Easy", "Farmer"))
			{
				Actor Web = DungeonTests.Spawn("Web");
				Cell At = Web.CurrentCell;
				s.Run(DungeonTests.Beside(Web));
				// Walking into the web destroys it and leaves the hero on the web's cell.
				Assert.True(Web.bDestroyed);
				Assert.Same(At, Hero.CurrentCell);
				Settle(s);
				Actor Frog = DungeonTests.Spawn("Frog_EASY");
				Controller.AddActiveActor(Frog, true);
				// A frog given Webbed(1) does no harm to the hero in one wait, and the effect is
				// gone after it.
				Frog.ApplyEffect(new Webbed(1));
				Wait(s, 1);
				Assert.Equal(40, Health(Hero).Health);
				Assert.False(Frog.HasEffect("Webbed"));
				Actor Spider = Near("IceSpider_EASY");
				// Chance 100 makes the spider spin on this turn: after one wait it has moved, is
				// not webbed itself, and stands on a new web.
				Spider.GetPart<Spinner>().Chance = 100;
				Controller.AddActiveActor(Spider, true);
				Cell From = Spider.CurrentCell;
				Wait(s, 1);
				Assert.NotSame(From, Spider.CurrentCell);
				Assert.False(Spider.HasEffect("Webbed"));
				Assert.NotNull(Spider.CurrentCell.GetActorWithBlueprint("Web"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void TheSpiderBossSummonsWebsAroundItselfWhenItsTimerRunsOut()
		{
			using (Session s = DungeonTests.Dungeon("Swamp2_Easy", "Farmer"))
			{
				Actor Boss = Near("SpiderBoss_EASY");
				// Timer 0 makes the summon fire on the boss's first turn. The boss must stay put
				// while 2 or 3 new webs appear in the cells around it.
				Boss.GetPart<Summoner>().Timer = 0;
				Controller.AddActiveActor(Boss, true);
				Cell From = Boss.CurrentCell;
				int Before = WebsAround(From);
				Wait(s, 1);
				Assert.Same(From, Boss.CurrentCell);
				Assert.InRange(WebsAround(From) - Before, 2, 3);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		static int WebsAround(Cell _Cell)
		{
			int Webs = 0;
			foreach (Cell C in _Cell.GetAdjacentCells(1, true))
			{
				Webs += C.HasActor("Web") ? 1 : 0;
			}
			return Webs;
		}

		[Fact]
		public void AWebbedJarLetsOutSpidersThreeTimesThenBreaksForGold()
		{
			using (Session s = DungeonTests.Dungeon("Woods1_Easy", "Farmer"))
			{
				Actor Jar = DungeonTests.Spawn("WebJar");
				string Step = DungeonTests.Beside(Jar);
				int Gold = Rules.GetResource("Gold", 0);
				// Each of the three bumps lets out 1 to 3 tiny spiders, which are destroyed so the
				// next count starts clean. A fourth bump and 120 frames break the jar and raise
				// the Gold resource.
				for (int i = 0; i < 3; i++)
				{
					int Spiders = Count("TinySpider");
					Turn(s, Step);
					Assert.InRange(Count("TinySpider") - Spiders, 1, 3);
					foreach (Actor Spider in Controller.CurrentMap.GetActors("TinySpider"))
					{
						Spider.Destroy();
					}
				}
				Turn(s, Step);
				s.Run("frames 120");
				Assert.True(Jar.bDestroyed);
				Assert.True(Rules.GetResource("Gold", 0) > Gold);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void ASporeMoundInSightPopsOutMushroomMen()
		{
			using (Session s = DungeonTests.Dungeon("Hills1_Easy", "Farmer"))
			{
				Actor Mound = Near("MushroomSpawner");
				// Meet lets the hero see the mound, which must then be active. After 4 waits at
				// least one MushroomGuy exists, and the first one is active.
				Meet(s, Mound);
				Assert.Contains(Mound, Controller.ActiveActors);
				Wait(s, 4);
				Assert.True(Count("MushroomGuy") > 0);
				Actor Guy = Controller.CurrentMap.GetActors("MushroomGuy")[0];
				Assert.Contains(Guy, Controller.ActiveActors);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void KillingOneBurrowerSendsItsPackUnderGroundToComeUpBesideTheHero()
		{
			using (Session s = DungeonTests.Dungeon("Hills1_Easy", "Farmer"))
			{
				Actor First = Near("Burrower_EASY");
				Actor Second = Near("Burrower_EASY");
				// Only the second burrower is made active, and the first is killed outright. The
				// second then goes from Triggered, to Burrowed and off the map after one wait, to
				// Normal within 2 cells of the hero after 6 more.
				Controller.AddActiveActor(Second, true);
				Health(First).Health -= 100;
				Assert.Equal(BurrowSpawnPackState.Triggered, Second.GetPart<BurrowSpawnPack>().State);
				Wait(s, 1);
				Assert.Equal(BurrowSpawnPackState.Burrowed, Second.GetPart<BurrowSpawnPack>().State);
				Assert.Null(Second.CurrentCell);
				Wait(s, 6);
				Assert.Equal(BurrowSpawnPackState.Normal, Second.GetPart<BurrowSpawnPack>().State);
				Assert.NotNull(Second.CurrentCell);
				Assert.True(Second.CurrentCell.DistanceTo(Hero.CurrentCell) <= 2);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void CreaturesBurstOutOfADyingSpiderAndOutOfAWoundedWisp()
		{
			using (Session s = DungeonTests.Dungeon("Swamp3_Easy", "Farmer"))
			{
				int Tiny = Count("TinySpider");
				Actor Spider = Near("IceSpider_EASY");
				Health(Spider).Health -= 100;
				// A dying ice spider adds 1 or 2 tiny spiders; a single point of damage to the
				// wisp boss adds exactly one Wisp_EASY.
				Assert.InRange(Count("TinySpider") - Tiny, 1, 2);
				int Wisps = Count("Wisp_EASY");
				Actor Ignis = Near("WispBoss_EASY");
				Health(Ignis).Health -= 1;
				Assert.Equal(Wisps + 1, Count("Wisp_EASY"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void AFlamingGoatfolkChargesDownALineAndItsFlamesScatterThoseBesideIt()
		{
			using (Session s = DungeonTests.Dungeon("Woods2_Easy", "Farmer"))
			{
				Actor Goat = InLine("FlamingGoatfolk_EASY");
				Controller.AddActiveActor(Goat, true);
				Wait(s, 1);
				Assert.True(Goat.GetPart<Brain>().bTriggered);
				Cell HeroCell = Hero.CurrentCell;
				// Landing is the hero's neighbour in the direction GetDirectionFromCell gives for
				// the goat's cell. After the charge the goat must not be there, and the hero must
				// be hurt and off his cell.
				Cell Landing = HeroCell.GetCellFromDirection(HeroCell.GetDirectionFromCell(Goat.CurrentCell));
				Wait(s, 1);
				s.Run("frames 30");
				Assert.True(Health(Hero).Health < 40);
				Assert.NotSame(HeroCell, Hero.CurrentCell);
				Assert.NotSame(Landing, Goat.CurrentCell);
				Assert.True(Goat.GetPart<Brain>().ChargeDelay > 0);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void TheGoatressOpensGoatDoorsThatLetGoatfolkThroughAndThenLeaveTheFloor()
		{
			using (Session s = DungeonTests.Dungeon("Woods2_Easy", "Farmer"))
			{
				Actor Goatress = Near("GoatBoss_EASY");
				// Delay 1 makes the Goatress open a GoatDoor on her first turn. MaxSpawns 1 and
				// Delay 1 then make the door let out one creature (counted by Creatures) and leave
				// the map on the next wait.
				Goatress.GetPart<DoorWizard>().Delay = 1;
				Controller.AddActiveActor(Goatress, true);
				Wait(s, 1);
				Actor Door = DungeonTests.Find("GoatDoor");
				Assert.NotNull(Door);
				Assert.Contains(Door, Controller.ActiveActors);
				GoatDoor Part = Door.GetPart<GoatDoor>();
				Part.MaxSpawns = 1;
				Part.Delay = 1;
				Cell DoorCell = Door.CurrentCell;
				int Before = Creatures();
				Wait(s, 1);
				Assert.Equal(Before + 1, Creatures());
				Assert.Null(Door.CurrentCell);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void TheBizarroClogheadSpeaksOnceThenWalksOffAndStaysGone()
		{
			using (Session s = BossFloor("Swamp2_Easy"))
			{
				Actor Bizarro = DungeonTests.Find("BizarroCloghead");
				Assert.NotNull(Bizarro);
				Assert.NotNull(DungeonTests.Find("SpiderBoss_EASY"));
				Meet(s, Bizarro);
				Assert.Equal("MeetBizarroCloghead", Chat.ChatID);
				s.Run("tap Skip", "frames 5");
				// After the chat the Cloghead is off the map and HakkiBlogheadSeen is 1. A second
				// one placed afterwards is destroyed at once.
				Assert.Null(Bizarro.CurrentCell);
				Assert.Equal(1, Rules.GetGamestateInt("HakkiBlogheadSeen", 0));
				Actor Again = Controller.Place("BizarroCloghead", 1, null);
				Assert.True(Again.bDestroyed);
				Assert.Empty(EngineHost.Exceptions);
			}
		}
		static string Anim(Actor _Actor)
		{
			// Reads the animation ID of the first skeleton bone, or "null" when that bone is not a
			// SpriterAnimationBone.
			SpriterAnimationBone B = _Actor.pPhysics.Skeleton.Bones[0] as SpriterAnimationBone;
			return B == null ? "null" : B.Animation.ID;
		}

		static int Creatures()
		{
			int Count = 0;
			foreach (Cell C in Controller.CurrentMap.AllCells)
			{
				// Counts cells that hold a CombatObject, so each cell adds at most one.
				Count += C.CombatObject != null ? 1 : 0;
			}
			return Count;
		}

		// Puts a new _Blueprint three cells from the hero down a free straight line.
		static Actor InLine(string _Blueprint)
		{
			// Tries the directions in DirectionListOrdinalOnly order and takes the first with
			// three really empty cells in a row; the creature goes on the third.
			foreach (string D in Cell.DirectionListOrdinalOnly)
			{
				Cell C = Hero.CurrentCell.GetCellFromDirection(D);
				Cell C2 = C.GetCellFromDirection(D);
				Cell C3 = C2.GetCellFromDirection(D);
				if (C.IsReallyEmpty() && C2.IsReallyEmpty() && C3.IsReallyEmpty())
				{
					return C3.AddActor(_Blueprint);
				}
			}
			throw new InvalidOperationException("No free line from the hero");
		}

		[Fact]
		public void AGoatDoorIsShownOpenOnceSeenAndASeenDoorClosesBeforeItGoes()
		{
			using (Session s = DungeonTests.Dungeon("Woods2_Easy", "Farmer"))
			{
				Actor Door = DungeonTests.Spawn("GoatDoor");
				// A hidden door shows door_idle. Once it is visible it shows door_open for a
				// frame, then goes back to idle within 5 frames.
				Door.Visible = false;
				s.Run("frames 5");
				Assert.Equal("dungeon exit/door_idle", Anim(Door));
				Door.Visible = true;
				s.Run("frames 1");
				Assert.Equal("dungeon exit/door_open", Anim(Door));
				s.Run("frames 5");
				Assert.Equal("dungeon exit/door_idle", Anim(Door));
				GoatDoor Part = Door.GetPart<GoatDoor>();
				Part.MaxSpawns = 1;
				Part.Delay = 1;
				// The door is added to the active actors only if it is not already among them.
				if (!Controller.ActiveActors.Contains(Door))
				{
					Controller.AddActiveActor(Door, true);
				}
				// With one spawn and Delay 1, the door leaves its cell on the next wait and plays
				// door_close while it still exists; it is destroyed within 120 frames.
				Wait(s, 1);
				Assert.Null(Door.CurrentCell);
				Assert.Equal("dungeon exit/door_close", Anim(Door));
				Assert.False(Door.bDestroyed);
				s.Run("frames 120");
				Assert.True(Door.bDestroyed);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void MeltingHeartsFollowAHurtCreatureUntilTheyHaveMelted()
		{
			using (Session s = DungeonTests.Dungeon("Woods1_Easy", "Farmer"))
			{
				Actor Frog = DungeonTests.Spawn("Frog_EASY", 2);
				List<Actor> Old = Followers();
				// The pool's queue is emptied first, so the single entry it must hold once the
				// hearts have melted comes from this hit.
				TemporaryFontPool.SmallFontQueue.Clear();
				Health(Frog).Health -= 1;
				List<Actor> Hearts = Followers();
				// Followers that existed before the hit are removed, leaving the two hearts that
				// it made.
				Hearts.RemoveAll(A => Old.Contains(A));
				Assert.Equal(2, Hearts.Count);
				s.Run("frames 1");
				Assert.Equal("heart_animation/heart_melting", Anim(Hearts[0]));
				Vector3 Offset = Hearts[0].WorldPosition - Frog.WorldPosition;
				// The frog is moved 64 units along x, and one frame later the heart must keep the
				// same offset from it.
				Frog.WorldPosition += new Vector3(64, 0, 0);
				s.Run("frames 1");
				Assert.Equal(Frog.WorldPosition + Offset, Hearts[0].WorldPosition);
				s.Run("frames 120");
				Assert.True(Hearts[0].bDestroyed && Hearts[1].bDestroyed);
				// The damage number's text goes back to its pool once.
				Assert.Single(TemporaryFontPool.SmallFontQueue);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		static List<Actor> Followers()
		{
			List<Actor> Result = new List<Actor>();
			// Scans every engine object for an ActorUpdateHook whose parent is not destroyed and
			// has a Follow part.
			foreach (GameObject Go in EngineHost.Objects)
			{
				ActorUpdateHook Hook = Go.GetComponent<ActorUpdateHook>();
				if (Hook != null && Hook.Parent != null && !Hook.Parent.bDestroyed && Hook.Parent.HasPart("Follow"))
				{
					Result.Add(Hook.Parent);
				}
			}
			return Result;
		}

		[Fact]
		public void AChargerWindsUpForATurnRestsForItsCooldownAndOnSavageChargesAtOnce()
		{
			using (Session s = DungeonTests.Dungeon("Woods2_Easy", "Farmer"))
			{
				Actor Goat = InLine("FlamingGoatfolk_EASY");
				Brain Mind = Goat.GetPart<Brain>();
				// With the hero in line, CheckCharge returns true and marks the goat as having
				// acted.
				Assert.True(Mind.CheckCharge());
				Assert.True(Goat.pPhysics.bActed);
				Mind.bTriggered = false;
				// With ChargeDelay set to ChargeCooldown, each of the next ChargeCooldown checks
				// refuses; for example, a cooldown of 3 gives 3 refusals.
				Mind.ChargeDelay = Mind.ChargeCooldown;
				for (int i = 0; i < Mind.ChargeCooldown; i++)
				{
					Assert.False(Mind.CheckCharge());
				}
				Goat.pPhysics.bActed = false;
				AdventureController.CurrentDifficulty = AdventureController.DungeonDifficulty.Savage;
				// CurrentDifficulty is static, so finally puts it back to Easy even if an assert
				// fails. On Savage the check succeeds without marking the goat as having acted.
				try
				{
					Assert.True(Mind.CheckCharge());
					Assert.False(Goat.pPhysics.bActed);
				}
				finally
				{
					AdventureController.CurrentDifficulty = AdventureController.DungeonDifficulty.Easy;
				}
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void AFrogBrainAwayFromItsPreyRoamsNowAndThenAndAlwaysEndsItsTurn()
		{
			using (Session s = DungeonTests.Dungeon("Woods1_Easy", "Farmer"))
			{
				Actor Frog = Near("Frog_EASY");
				Frog.GetPart<Brain>().Behavior = "Frog";
				Cell Start = Frog.CurrentCell;
				int Moves = 0;
				for (int i = 0; i < 24; i++)
				{
					// bActed is cleared before each of 24 AITakeAction events, and every event
					// must set it again. A move must be exactly one cell, and the frog is then put
					// back so each try starts from Start.
					Frog.pPhysics.bActed = false;
					Frog.FireEvent(new ActorEvent("AITakeAction"));
					Assert.True(Frog.pPhysics.bActed);
					if (Frog.CurrentCell != Start)
					{
						Moves++;
						Assert.Equal(1, Frog.CurrentCell.DistanceTo(Start));
						Frog.CurrentCell.RemoveActor(Frog);
						Start.AddActor(Frog);
					}
				}
				// Between 1 and 12 of the 24 tries must move the frog, and the hero must still
				// have 40 health.
				Assert.InRange(Moves, 1, 12);
				Assert.Equal(40, Health(Hero).Health);
				Assert.Empty(EngineHost.Exceptions);
			}
		}
	}
}
