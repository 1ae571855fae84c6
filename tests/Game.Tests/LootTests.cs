/*
 * Runs whole dungeon sessions through Session scripts to check loot: consumables used from the
 * carried slot, gold and jewel payouts from SpawnLoot, gear offers and swaps, chests, shrines and
 * other floor features. Each test opens a Session with DungeonTests.Dungeon. An optional setup
 * action chooses the starting equipment or level. The test then mixes direct writes to the shared
 * AdventureController, Rules and hero state with scripted taps and frame advances, and checks the
 * resulting view name and values. Clear and Open prepare an empty floor and a roomy spot before a
 * feature is spawned, so its effect lands where the test looks. Most tests end by checking that
 * EngineHost.Exceptions is empty.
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
	public class LootTests
	{
		/// <summary>
		/// Read afresh on each access rather than stored, so a test always gets the controller
		/// current at that moment.
		/// </summary>
		static AdventureController Controller
		{
			get { return AdventureController.Controller; }
		}

		/// <summary>
		/// Hit points sit on the Combat part; returning it lets tests read and write Health and
		/// StoneHealth directly.
		/// </summary>
		static Combat Health(Actor _Actor)
		{
			return _Actor.GetPart<Combat>();
		}

		// A Woods run as a Farmer that carries _Consumable.
		static Session Carrying(string _Consumable, Action _Setup = null)
		{
			return DungeonTests.Dungeon("Woods1_Easy", "Farmer", () =>
			{
				// An empty _Consumable starts the run with nothing carried;
				// EveryPotionAndScrollWorksFromTheSlot relies on that and fills the slot itself
				// through Use.
				PickEquipmentView.Consumable = _Consumable;
				// _Setup runs after the consumable is chosen, so it can add further picks such as
				// the accessory in WithTheAlchemistsVialAPotionHoldsSips.
				if (_Setup != null)
				{
					_Setup();
				}
			});
		}

		[Fact]
		public void TheCarriedHealthPotionHealsAndEmptiesTheSlot()
		{
			using (Session s = Carrying("HealthPotion"))
			{
				// The hero is hurt by 10 first so the heal has something to restore; after use the
				// check expects health 40 and an emptied slot.
				Health(Controller.Player).Health -= 10;
				Assert.Contains("\"Health Potion\"", s.Run("show"));
				s.Run("tap Item", "frames 2");
				Assert.Equal("UseItem", s.View);
				s.Run("tap Use", "frames 2");
				Assert.Equal("Dungeon", s.View);
				Assert.Equal(40, Health(Controller.Player).Health);
				Assert.Equal(string.Empty, Controller.ItemSlot);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		// Takes every monster and feature off the floor, so that only what a test puts there acts.
		static void Clear(Session _Session)
		{
			foreach (Cell C in Controller.CurrentMap.AllCells)
			{
				// ToArray walks a copy of each cell's actors, so destroying one does not disturb
				// the enumeration of that cell; the player is skipped so the run goes on.
				foreach (Actor A in C.Actors.ToArray())
				{
					if (A != Controller.Player)
					{
						A.Destroy();
					}
				}
			}
			// Two frames pass after the removals before the caller spawns anything new.
			_Session.Run("frames 2");
		}

		// Moves the hero to an open spot: a cell whose neighbours up to 2 cells away in each direction are empty.
		static void Open()
		{
			Actor Hero = Controller.Player;
			foreach (Cell C in Controller.CurrentMap.AllCells)
			{
				// A candidate must itself be empty and more than 3 cells from where the hero
				// stands now.
				bool bOpen = C.IsReallyEmpty() && C.DistanceTo(Hero.CurrentCell) > 3;
				// In each ordinal direction the cells 1 and 2 steps away must exist and be empty;
				// once one check fails, bOpen stays false and the inner loops of the remaining
				// directions do nothing.
				foreach (string D in Cell.DirectionListOrdinalOnly)
				{
					Cell N = C;
					for (int i = 0; i < 2 && bOpen; i++)
					{
						N = N.GetCellFromDirection(D);
						bOpen = N != null && N.IsReallyEmpty();
					}
				}
				// The first qualifying cell in AllCells order wins; if none qualifies, the hero
				// stays where it was and the method returns without error.
				if (bOpen)
				{
					// The hero is taken out of its old cell before being added to C, then the
					// search stops.
					Hero.CurrentCell.RemoveActor(Hero);
					C.AddActor(Hero);
					return;
				}
			}
		}

		// Puts _Item in the carried slot and uses it from the dungeon: "tap Item" opens the use view, "tap Use" uses it.
		static void Use(Session _Session, string _Item)
		{
			// Writing ItemSlot directly skips looting; the view check before "tap Use" makes a
			// failure point at the opening step rather than the use.
			Controller.ItemSlot = _Item;
			_Session.Run("tap Item", "frames 2");
			Assert.Equal("UseItem", _Session.View);
			_Session.Run("tap Use", "frames 2");
		}

		[Fact]
		public void EveryPotionAndScrollWorksFromTheSlot()
		{
			using (Session s = Carrying(string.Empty))
			{
				Actor Hero = Controller.Player;
				Use(s, "BeserkerPotion");
				Assert.True(Hero.HasEffect("Beserk"));
				Use(s, "HastePotion");
				Assert.True(Hero.HasEffect("Hasted"));
				Use(s, "InvisibilityPotion");
				Assert.True(Hero.HasEffect("Hidden"));
				Use(s, "StoneskinPotion");
				// Stoneskin is expected to give 6 stone health and the stamina potion 5 stamina.
				Assert.Equal(6, Health(Hero).StoneHealth);
				Use(s, "StaminaPotion");
				Assert.Equal(5, Controller.Stamina);
				// Stamina and stone health are zeroed and the hero hurt by 10 before GoatsMilk, so
				// the 40 health and 5 stamina checked next can come only from the milk.
				Controller.Stamina = 0;
				Health(Hero).StoneHealth = 0;
				Health(Hero).Health -= 10;
				Use(s, "GoatsMilk");
				Assert.Equal(40, Health(Hero).Health);
				Assert.Equal(5, Controller.Stamina);

				// One frog is the target of the cone, enthrallment and pottery scrolls in turn.
				Actor Frog = DungeonTests.Spawn("Frog_EASY");
				Use(s, "FrostyConeScroll");
				Assert.True(Frog.HasEffect("Frozen"));
				Use(s, "ScrollEnthrallment");
				Assert.False(Frog.IsHostile());
				// The frog's cell is saved first because PotteryScroll should destroy the frog and
				// leave an actor with a Jar part in that cell.
				Cell At = Frog.CurrentCell;
				Use(s, "PotteryScroll");
				s.Run("frames 2");
				Assert.True(Frog.bDestroyed);
				Assert.Contains(At.Actors, A => A.HasPart("Jar"));

				Use(s, "ScrollSummoning");
				// Counts non-hostile combat actors with a Brain part up to 2 cells away; 2 or 3
				// allies pass.
				int Friends = 0;
				foreach (Cell C in Hero.CurrentCell.GetAdjacentCells(2, false))
				{
					if (C.CombatObject != null && !C.CombatObject.IsHostile() && C.CombatObject.HasPart("Brain"))
					{
						Friends++;
					}
				}
				Assert.InRange(Friends, 2, 3);

				Actor Chest = DungeonTests.Spawn("Chest", 1);
				// With every cell hidden first, the chest's cell can be visible afterwards only if
				// TreasureFindScroll revealed it.
				foreach (Cell C in Controller.CurrentMap.AllCells)
				{
					C.Visible = false;
				}
				Use(s, "TreasureFindScroll");
				Assert.True(Chest.CurrentCell.Visible);

				// Counts actors of the listed feature kinds over the whole map after ScrollWonder;
				// at least 8 must exist, a count that also includes any features already on the
				// floor.
				int Features = 0;
				Use(s, "ScrollWonder");
				foreach (Cell C in Controller.CurrentMap.AllCells)
				{
					foreach (Actor A in C.Actors)
					{
						Features += A.HasPart("Jar") || A.HasPart("Chest") || A.HasPart("Leaves") || A.HasPart("Shrine") || A.HasPart("HeartShrine") || A.HasPart("MushroomPatch") || A.HasPart("WebJar") ? 1 : 0;
					}
				}
				Assert.True(Features >= 8);

				// The ability in slot 1 is held by reference; after IdentityCrisisPotion a
				// different object must fill that slot.
				BaseAdventuringAbility Hook = Controller.PlayerClass._Abilites[1];
				Use(s, "IdentityCrisisPotion");
				s.Run("frames 2");
				Assert.NotSame(Hook, Controller.PlayerClass._Abilites[1]);
				Assert.Equal("Dungeon", s.View);
				Assert.Equal(string.Empty, Controller.ItemSlot);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void AFireballScrollBurnsTheMonstersInTheChosenDirection()
		{
			using (Session s = Carrying("FireballScroll"))
			{
				Actor Frog = DungeonTests.Spawn("Frog_EASY");
				// The direction from the hero to the frog is appended to "tap Target" so the
				// fireball aims at it.
				string Towards = Controller.Player.CurrentCell.GetDirectionFromCell(Frog.CurrentCell);
				s.Run("tap Item", "frames 2", "tap Use", "frames 2");
				Assert.Equal("TargetedAbility", s.View);
				s.Run("tap Target" + Towards, "frames 30");
				Assert.Equal("Dungeon", s.View);
				// Passes on a kill or on health below 6.
				Assert.True(Frog.Dead || Health(Frog).Health < 6);
				Assert.Equal(string.Empty, Controller.ItemSlot);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void ATeleportScrollRefusesAWallAndTakesTheHeroToAFreeTile()
		{
			using (Session s = Carrying("TeleportScroll"))
			{
				Cell Start = Controller.Player.CurrentCell;
				Cell Wall = null;
				Cell Free = null;
				// Scans cells up to 3 away for the first visible unwalkable cell and the first
				// visible, really empty cell at least 2 from the start; the test needs the
				// Woods1_Easy start to offer both.
				foreach (Cell C in Start.GetAdjacentCells(3, false))
				{
					if (Wall == null && !C.IsWalkable() && C.Visible)
					{
						Wall = C;
					}
					if (Free == null && C.IsReallyEmpty() && C.Visible && C.DistanceTo(Start) >= 2)
					{
						Free = C;
					}
				}
				s.Run("tap Item", "frames 2", "tap Use", "frames 2");
				Assert.Equal("TargetedAbility", s.View);
				// "Tile_x,y" picks a tile through the view manager and "tap Target_" confirms it;
				// the wall must be refused, leaving the hero in place, the targeting view open and
				// the refusal message shown.
				ViewManager.Manager.FireCommand("Tile_" + Wall.x + "," + Wall.y);
				s.Run("tap Target_", "frames 2");
				Assert.Equal("TargetedAbility", s.View);
				Assert.Same(Start, Controller.Player.CurrentCell);
				Assert.Contains("\"You can only teleport to visible, empty tiles.\"", s.Run("show"));
				// The same open view then takes the free tile, returns to Dungeon with the hero
				// moved and uses up the scroll.
				ViewManager.Manager.FireCommand("Tile_" + Free.x + "," + Free.y);
				s.Run("tap Target_", "frames 2");
				Assert.Equal("Dungeon", s.View);
				Assert.Same(Free, Controller.Player.CurrentCell);
				Assert.Equal(string.Empty, Controller.ItemSlot);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void WithTheAlchemistsVialAPotionHoldsSips()
		{
			using (Session s = Carrying("StaminaPotion", () => PickEquipmentView.Accessory = "Accessory_AlchemistsVial"))
			{
				// With the vial the stamina potion starts at 3 uses; one use gives 5 stamina,
				// keeps the potion in the slot and lowers the label to 2 sips.
				Assert.Equal(3, Controller.UsesLeft);
				Assert.Contains("\"Stamina Potion (3 sips)\"", s.Run("show"));
				s.Run("tap Item", "frames 2", "tap Use", "frames 2");
				Assert.Equal(5, Controller.Stamina);
				Assert.Equal("StaminaPotion", Controller.ItemSlot);
				Assert.Contains("\"Stamina Potion (2 sips)\"", s.Run("show"));
				// Assigning a scroll straight to the slot resets UsesLeft to 1.
				Controller.ItemSlot = "TeleportScroll";
				Assert.Equal(1, Controller.UsesLeft);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void CashingTheCarriedItemEmptiesTheSlotForGold()
		{
			using (Session s = Carrying("HealthPotion"))
			{
				int Gold = Rules.GetResource("Gold", 0);
				// Discard from the use view cashes the potion: gold rises by 3, the same 3 count
				// as reward gold, and 120 frames let the coins land.
				s.Run("tap Item", "frames 2", "tap Discard", "frames 120");
				Assert.Equal("Dungeon", s.View);
				Assert.Equal(string.Empty, Controller.ItemSlot);
				Assert.Equal(Gold + 3, Rules.GetResource("Gold", 0));
				Assert.Equal(3, Controller.RewardGoldCollected);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		// Lets queued items and coins land: particles fly for about a second.
		static void Land(Session _Session)
		{
			_Session.Run("frames 120");
		}

		[Fact]
		public void LootOfEveryQualityPaysTheHeroAndFillsTheJournal()
		{
			// Accessory_Useless keeps the accessory slot filled; an accessory for an empty slot is
			// worn at once instead of offered, as the accessory test below shows.
			using (Session s = DungeonTests.Dungeon("Woods1_Easy", "Farmer", () => PickEquipmentView.Accessory = "Accessory_Useless"))
			{
				Cell At = Controller.Player.CurrentCell;
				int Gold = Rules.GetResource("Gold", 0);
				int Jewels = Rules.GetResource("Jewel", 0);
				// Amounts by source are Monster 2, Jar 3, Leaves 1, Shrine 4 and an empty source
				// 6; after landing, gold rises by 2 + 3 + 1 + 4 + 6 = 16, and the Shrine 4 and
				// empty-source 6 count together as 10 reward gold.
				Controller.SpawnLoot(At, 2, "Monster");
				Controller.SpawnLoot(At, 3, "Jar");
				Controller.SpawnLoot(At, 1, "Leaves");
				Controller.SpawnLoot(At, 4, "Shrine");
				Controller.SpawnLoot(At, 6, string.Empty);
				// The hero loses 20 before an AlwaysHeart drop of amount 0, and health is read at
				// once, before any frames run, and must land between 23 and 26.
				Health(Controller.Player).Health -= 20;
				Controller.SpawnLoot(At, 0, "AlwaysHeart");
				Assert.InRange(Health(Controller.Player).Health, 23, 26);
				Land(s);
				Assert.Equal(Gold + 16, Rules.GetResource("Gold", 0));
				Assert.Equal(2, Controller.MonsterGoldCollected);
				Assert.Equal(3, Controller.JarGoldCollected);
				Assert.Equal(1, Controller.LeafGoldCollected);
				Assert.Equal(10, Controller.RewardGoldCollected);
				Assert.Empty(Controller.ItemQueue);
				Assert.Equal("Dungeon", s.View);

				// FirstTimeBoss pays jewels straight into the Rules total and, after 60 frames,
				// offers a tier 1 item in PickGear.
				Controller.SpawnLoot(At, 0, "FirstTimeBoss");
				Assert.True(Controller.JewelsCollected > 0);
				Assert.Equal(Jewels + Controller.JewelsCollected, Rules.GetResource("Jewel", 0));
				s.Run("frames 60");
				Assert.Equal("PickGear", s.View);
				string Item = (ViewManager.Manager["PickGear"] as ViewPickGear).NewItem;
				Assert.Contains(Item, AdventureController.WeaponLootTable1.Concat(AdventureController.ArmorLootTable1).Concat(AdventureController.AccessoryLootTable1));
				// GetTag's "*" default makes an item without a Class tag count as fit for any
				// class.
				Assert.Contains(ActorFactory.Factory.Blueprints[Item].GetTag("Class", "*"), new[] { "Farmer", "*" });
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void ALootedConsumableIsKeptInTheSlotAndTheOldOneCashed()
		{
			using (Session s = Carrying("HealthPotion"))
			{
				int Gold = Rules.GetResource("Gold", 0);
				// Loot from a scroll table while a potion is carried opens UseItem; Keep stores
				// the new scroll and cashes the old potion for 3 gold.
				Controller.SpawnLoot(Controller.Player.CurrentCell, 0, "Table:JarContents_Scrolls");
				s.Run("frames 60");
				Assert.Equal("UseItem", s.View);
				string Item = (ViewManager.Manager["UseItem"] as ViewUseItem).Item;
				Assert.EndsWith("Scroll", Item.Replace("Scroll" + Item.Substring(Math.Min(Item.Length, 6)), "Scroll"));
				s.Run("tap Keep", "frames 120");
				Assert.Equal("Dungeon", s.View);
				Assert.Equal(Item, Controller.ItemSlot);
				Assert.Equal(Gold + 3, Rules.GetResource("Gold", 0));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void PickingUpGearSwapsThePartOnTheHeroOrKeepsTheOld()
		{
			using (Session s = DungeonTests.Dungeon("Woods1_Easy", "Farmer"))
			{
				Actor Hero = Controller.Player;
				Controller.ItemQueue.Enqueue("Equipment:Pitchfork_Flaming");
				s.Run("frames 2");
				Assert.Equal("PickGear", s.View);
				string Shown = s.Run("show");
				Assert.Contains("\"Keep Old\"", Shown);
				Assert.Contains("\"Use New\"", Shown);
				// UseOld keeps the plain Pitchfork and adds no flaming mod; the same item is then
				// queued again to take it.
				s.Run("tap UseOld", "frames 2");
				Assert.Equal("Dungeon", s.View);
				Assert.Equal("Pitchfork", PickEquipmentView.Weapon);
				Assert.False(Hero.HasPart("WeaponmodFlaming"));

				Controller.ItemQueue.Enqueue("Equipment:Pitchfork_Flaming");
				// Taking Pitchfork_Flaming swaps the weapon, adds WeaponmodFlaming, records
				// ownership and a found-item journal entry, and the class's lower damage becomes
				// 2.
				s.Run("frames 2", "tap UseNew", "frames 2");
				Assert.Equal("Dungeon", s.View);
				Assert.Equal("Pitchfork_Flaming", PickEquipmentView.Weapon);
				Assert.True(Hero.HasPart("WeaponmodFlaming"));
				Assert.True(Rules.HasItem("Pitchfork_Flaming"));
				Assert.Contains(Controller.ItemEntries, E => E.Message == "Pitchfork_Flaming");
				Assert.Equal(2, Controller.PlayerClass.GetLowerDamage());

				Controller.ItemQueue.Enqueue("Equipment:FarmerArmor_Potter");
				s.Run("frames 2", "tap UseNew", "frames 2");
				Assert.True(Hero.HasPart("ArmormodPotter"));
				// A second armor swap must remove ArmormodPotter as it adds ArmormodPumpkinSack,
				// so armor mods do not pile up.
				Controller.ItemQueue.Enqueue("Equipment:FarmerArmor_PumpkinSack");
				s.Run("frames 2", "tap UseNew", "frames 2");
				Assert.False(Hero.HasPart("ArmormodPotter"));
				Assert.True(Hero.HasPart("ArmormodPumpkinSack"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void AnAccessoryForAnEmptySlotIsWornAtOnceAndTheInventoryShowsTheGear()
		{
			using (Session s = DungeonTests.Dungeon("Woods1_Easy", "Farmer"))
			{
				Controller.ItemQueue.Enqueue("Equipment:Accessory_LuckyCoin");
				// With no accessory worn, a queued accessory skips PickGear: it is equipped, and
				// the Inventory view opens listing all three pieces.
				s.Run("frames 3");
				Assert.Equal("Inventory", s.View);
				Assert.Equal("Accessory_LuckyCoin", PickEquipmentView.Accessory);
				Assert.True(Controller.Player.HasPart("AccessorymodLuckyCoin"));
				string Shown = s.Run("show");
				Assert.Contains("\"Pitchfork \"", Shown);
				Assert.Contains("\"Overalls \"", Shown);
				Assert.Contains("\"Lucky Coin \"", Shown);
				s.Run("tap Back", "frames 2");
				Assert.Equal("Dungeon", s.View);
				s.Run("tap Inventory", "frames 2");
				Assert.Equal("Inventory", s.View);
				// Escape closes the Inventory just as Back does.
				s.Run("key Escape", "frames 2");
				Assert.Equal("Dungeon", s.View);

				// An offer for a weapon while one is worn shows a Reroll label.
				Controller.ItemQueue.Enqueue("Equipment:Pitchfork_Rousing");
				s.Run("frames 2");
				Assert.Contains("\"Reroll\"", s.Run("show"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void TheShopsJewelPurchaseGivesAnUnownedItemOfTheClass()
		{
			using (Session s = DungeonTests.Dungeon("Woods1_Easy", "Farmer"))
			{
				HashSet<string> Rolled = new HashSet<string>();
				string Item;
				// RollRandomItem is called until it returns null; each result must be new, a
				// Farmer weapon, and owned and unlocked right after rolling.
				while ((Item = AdventureController.RollRandomItem("Farmer", "Weapon")) != null)
				{
					Assert.True(Rolled.Add(Item));
					Assert.Equal("Farmer", ActorFactory.Factory.Blueprints[Item].GetTag("Class", string.Empty));
					Assert.True(ActorFactory.Factory.Blueprints[Item].HasTag("IsWeapon"));
					Assert.True(Rules.HasItem(Item));
					Assert.Contains(Item, Rules.UnlockedItems);
				}
				// Six distinct rolls are expected against the seven Farmer weapons that Rules
				// lists.
				Assert.Equal(6, Rolled.Count);
				Assert.Equal(7, Rules.GetItemsOfType("Weapon", "Farmer").Count);
			}
		}

		[Fact]
		public void LootIsRolledAmongUnownedGearAndOnlyNewGearIsListedAsFound()
		{
			using (Session s = DungeonTests.Dungeon("Woods1_Easy", "Farmer", () => PickEquipmentView.Accessory = "Accessory_Useless"))
			{
				// Owning every tier 1 item but the vial leaves it the only unowned choice, so the
				// chest must offer it.
				foreach (string Item in AdventureController.WeaponLootTable1.Concat(AdventureController.ArmorLootTable1).Concat(AdventureController.AccessoryLootTable1).Where(I => I != "Accessory_AlchemistsVial"))
				{
					Rules.AddItem(Item);
				}
				Controller.SpawnLoot(Controller.Player.CurrentCell, 0, "Chest");
				s.Run("frames 60");
				Assert.Equal("Accessory_AlchemistsVial", (ViewManager.Manager["PickGear"] as ViewPickGear).NewItem);
				s.Run("tap UseNew", "frames 2");
				// Pitchfork_Flaming is already owned here, so taking it adds no journal entry and
				// ItemEntries holds only the vial.
				Controller.ItemQueue.Enqueue("Equipment:Pitchfork_Flaming");
				s.Run("frames 2", "tap UseNew", "frames 2");
				Assert.Equal("Pitchfork_Flaming", PickEquipmentView.Weapon);
				Assert.Equal(new[] { "Accessory_AlchemistsVial" }, Controller.ItemEntries.Select(E => E.Message));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void AChestPaysGoldAndOffersGear()
		{
			using (Session s = DungeonTests.Dungeon("Woods1_Easy", "Farmer", () => PickEquipmentView.Accessory = "Accessory_Useless"))
			{
				Actor Chest = DungeonTests.Spawn("Chest");
				int Gold = Rules.GetResource("Gold", 0);
				// The first bump opens the chest for 6 gold and a gear offer; after UseOld a
				// second bump leaves gold unchanged and the view at Dungeon.
				s.Run(DungeonTests.Beside(Chest), "frames 120");
				Assert.True(Chest.GetPart<Chest>().Opened);
				Assert.Equal(Gold + 6, Rules.GetResource("Gold", 0));
				Assert.Equal("PickGear", s.View);
				s.Run("tap UseOld", "frames 2");
				Cell Before = Controller.Player.CurrentCell;
				s.Run(DungeonTests.Beside(Chest), "frames 60");
				Assert.Equal("Dungeon", s.View);
				Assert.Equal(Gold + 6, Rules.GetResource("Gold", 0));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void TheBossChestLeavesTheExitDoorAndPaysJewels()
		{
			using (Session s = DungeonTests.Dungeon("Woods1_Easy", "Farmer"))
			{
				Actor Chest = DungeonTests.Spawn("BossChest");
				Cell At = Chest.CurrentCell;
				// Two frames are enough: the boss chest is gone, an ExitDoor stands in its cell,
				// and the jewel journal holds an entry equal to the total collected.
				s.Run(DungeonTests.Beside(Chest), "frames 2");
				Assert.True(Chest.bDestroyed);
				Assert.Contains(At.Actors, A => A.Blueprint == "ExitDoor");
				Assert.True(Controller.JewelsCollected > 0);
				Assert.Contains(Controller.JewelEntries, E => E.Amount == Controller.JewelsCollected);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void AGoldChestWithoutKeysOffersKeysThatAreNeverBought()
		{
			using (Session s = DungeonTests.Dungeon("Woods1_Easy", "Farmer", () => PickEquipmentView.Accessory = "Accessory_Useless"))
			{
				Actor Chest = DungeonTests.Spawn("GoldChest");
				// The bump command is computed once here and reused later for the attempt with a
				// key.
				string Bump = DungeonTests.Beside(Chest);
				s.Run("frames 60");
				// Tapping the chest without keys opens BuyKeys; Buy changes nothing and keeps the
				// view, and Discard returns without opening.
				s.Run(AbilityTests.TapAt(Chest.CurrentCell), "frames 2");
				Assert.Equal("BuyKeys", s.View);
				Assert.Contains("\"You don't have any keys!\"", s.Run("show"));
				s.Run("tap Buy", "frames 2");
				Assert.Equal("BuyKeys", s.View);
				Assert.Equal(0, Rules.GetResource("Key", 0));
				s.Run("tap Discard", "frames 2");
				Assert.Equal("Dungeon", s.View);
				Assert.False(Chest.GetPart<Chest>().Opened);

				// With one key, a bump opens the chest, spends the key, pays 3 gold and offers
				// gear.
				Rules.AddResource("Key", 1);
				int Gold = Rules.GetResource("Gold", 0);
				s.Run(Bump, "frames 120");
				Assert.True(Chest.GetPart<Chest>().Opened);
				Assert.Equal(0, Rules.GetResource("Key", 0));
				Assert.Equal(Gold + 3, Rules.GetResource("Gold", 0));
				Assert.Equal("PickGear", s.View);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void AFloorCanHoldAGoldChestThatAKeyOpens()
		{
			// Level 2 is set before the run; the test expects that floor of Swamp1_Savage to
			// generate a GoldChest that Find can return.
			using (Session s = DungeonTests.Dungeon("Swamp1_Savage", "Farmer", () => AdventureController._CurrentLevel = 2))
			{
				Actor Chest = DungeonTests.Find("GoldChest");
				Rules.AddResource("Key", 1);
				s.Run(DungeonTests.Beside(Chest), "frames 120");
				Assert.True(Chest.GetPart<Chest>().Opened);
				Assert.Equal(0, Rules.GetResource("Key", 0));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void TheTutorialChestGivesTheFlamingPitchforkAndTheAccessoryChestTheVial()
		{
			using (Session s = DungeonTests.Dungeon("Woods1_Easy", "Farmer"))
			{
				Actor Chest = DungeonTests.Spawn("TutorialChest");
				s.Run(DungeonTests.Beside(Chest), "frames 90");
				Assert.Contains("Pitchfork_Flaming", Rules.UnlockedItems);
				Assert.Equal("PickGear", s.View);
				Assert.Equal("Pitchfork_Flaming", (ViewManager.Manager["PickGear"] as ViewPickGear).NewItem);
				s.Run("tap UseNew", "frames 2");

				// The accessory chest's vial goes straight onto the hero and opens Inventory, as
				// with an empty accessory slot.
				Chest = DungeonTests.Spawn("AccessoryChest");
				s.Run(DungeonTests.Beside(Chest), "frames 90");
				Assert.Equal("Accessory_AlchemistsVial", PickEquipmentView.Accessory);
				Assert.Equal("Inventory", s.View);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void ShrinesAnswerPrayersOnceAndAHeartShrineHeals()
		{
			using (Session s = DungeonTests.Dungeon("Woods1_Easy", "Farmer"))
			{
				Clear(s);
				Actor Shrine = DungeonTests.Spawn("Shrine");
				string Bump = DungeonTests.Beside(Shrine);
				// The shrine's cell is not walkable, so the hero cannot step onto it.
				Assert.False(Shrine.CurrentCell.IsWalkable());
				s.Run(Bump, "frames 30");
				Assert.True(Shrine.GetPart<Shrine>().bTriggered);
				Assert.Contains("\"Your prayers", s.Run("show"));

				Clear(s);
				// The floor is cleared again and the hero moved to open ground before the heart
				// shrine is spawned.
				Open();
				// From 5 health the heart shrine must restore the hero into the 35 to 40 range.
				Health(Controller.Player).Health = 5;
				Actor Heart = DungeonTests.Spawn("HeartShrine");
				s.Run(DungeonTests.Beside(Heart), "frames 30");
				Assert.InRange(Health(Controller.Player).Health, 35, 40);
				Assert.Contains("\"You are blessed with restored life.\"", s.Run("show"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void JarsLeavesAndMushroomsGiveWayUnderfoot()
		{
			using (Session s = DungeonTests.Dungeon("Woods1_Easy", "Farmer", () => Rules.SetGamestateInt("forcemushroom", 1)))
			{
				Clear(s);
				Actor Jar = DungeonTests.Spawn("Jar");
				s.Run(DungeonTests.Beside(Jar), "frames 90");
				Assert.True(Jar.bDestroyed);
				// A plain jar pays between 1 and 3 gold.
				Assert.InRange(Controller.JarGoldCollected, 1, 3);

				Actor Potions = DungeonTests.Spawn("PotionJar");
				s.Run(DungeonTests.Beside(Potions), "frames 90");
				Assert.Equal("UseItem", s.View);
				Assert.True(ActorFactory.Factory.Blueprints[(ViewManager.Manager["UseItem"] as ViewUseItem).Item].HasTag("Potion"));
				s.Run("tap Discard", "frames 90");

				Open();
				Actor Web = DungeonTests.Spawn("WebJar");
				string Bump = DungeonTests.Beside(Web);
				Cell Before = Controller.Player.CurrentCell;
				// A web jar does not give way: the hero stays in its cell, the jar is left with 2
				// hits and a TinySpider appears.
				s.Run(Bump, "frames 10");
				Assert.Same(Before, Controller.Player.CurrentCell);
				Assert.Equal(2, Web.GetPart<WebJar>().HitsLeft);
				Assert.NotNull(DungeonTests.Find("TinySpider"));

				Open();
				Actor Leaves = DungeonTests.Spawn("Leaves");
				s.Run(DungeonTests.Beside(Leaves), "frames 70");
				Assert.True(Leaves.bDestroyed);

				Open();
				Actor Patch = DungeonTests.Spawn("MushroomPatch");
				s.Run(DungeonTests.Beside(Patch), "frames 10");
				Assert.True(Patch.GetPart<MushroomPatch>().Fired);
				Assert.NotNull(DungeonTests.Find("MushroomGuy"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void LilypadsAndGoatCheeseActOnTheHero()
		{
			using (Session s = DungeonTests.Dungeon("Swamp1_Easy", "Farmer"))
			{
				Clear(s);
				Actor Hero = Controller.Player;
				Actor Pad = DungeonTests.Spawn("LilypadTeleport");
				// Place adds a second pad so the first has a partner; stepping onto the first must
				// move the hero to the other's cell.
				Actor Other = Controller.Place("LilypadTeleport", 1, null);
				s.Run(DungeonTests.Beside(Pad), "frames 40");
				Assert.Same(Other.CurrentCell, Hero.CurrentCell);

				Clear(s);
				Open();
				Actor Frog = DungeonTests.Spawn("Frog_EASY", 1);
				Actor Fire = DungeonTests.Spawn("LilypadFire", 1);
				s.Run(DungeonTests.Beside(Fire), "frames 40");
				Assert.True(Fire.bDestroyed);

				Clear(s);
				Open();
				Actor Wisp = DungeonTests.Spawn("LilypadWisp");
				s.Run(DungeonTests.Beside(Wisp), "frames 40");
				Assert.True(Wisp.bDestroyed);
				Assert.NotNull(DungeonTests.Find("Wisp_EASY"));

				Clear(s);
				Health(Hero).Health = 10;
				Open();
				Actor Cheese = DungeonTests.Spawn("GoatCheese");
				s.Run(DungeonTests.Beside(Cheese), "frames 150");
				Assert.True(Cheese.Dead);
				// From 10 health the cheese must heal into the 13 to 16 range.
				Assert.InRange(Health(Hero).Health, 13, 16);

				// The cloud check starts from the health left after the cheese; waiting a turn in
				// the cloud must lower it.
				int Health0 = Health(Hero).Health;
				Open();
				Actor Cloud = DungeonTests.Spawn("GoatCheeseCloud");
				s.Run(DungeonTests.Beside(Cloud), "frames 30", "tap CommandWait", "frames 30");
				Assert.Same(Cloud.CurrentCell, Hero.CurrentCell);
				Assert.True(Health(Hero).Health < Health0);

				Open();
				Actor Bell = DungeonTests.Spawn("BizGoatfolk_EASY");
				// Taking 100 health from the BizGoatfolk must bring out a GoatfolkMauler at once,
				// without running any frames.
				Health(Bell).Health -= 100;
				Assert.NotNull(DungeonTests.Find("GoatfolkMauler_EASY"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void TeleportPadsArePlacedInPairs()
		{
			using (Session s = DungeonTests.Dungeon("Swamp1_Easy", "Farmer", () => AdventureController._CurrentLevel = 2))
			{
				// Level 2 of Swamp1_Easy must generate exactly two teleport pads.
				Assert.Equal(2, Controller.CurrentMap.GetActors("LilypadTeleport").Count);
			}
		}

		[Fact]
		public void EveryGearModGoesOnTheHeroAndActsInAFight()
		{
			using (Session s = DungeonTests.Dungeon("Woods1_Easy", "Farmer"))
			{
				Clear(s);
				Actor Hero = Controller.Player;
				// Every tier of weapon, armor and accessory table is gathered with duplicates
				// removed, and each item is equipped in turn.
				IEnumerable<string> Gear = AdventureController.WeaponLootTable1.Concat(AdventureController.WeaponLootTable2).Concat(AdventureController.WeaponLootTable3)
					.Concat(AdventureController.ArmorLootTable1).Concat(AdventureController.ArmorLootTable2).Concat(AdventureController.ArmorLootTable3)
					.Concat(AdventureController.AccessoryLootTable1).Concat(AdventureController.AccessoryLootTable2).Concat(AdventureController.AccessoryLootTable3).Distinct();
				HashSet<string> Parts = new HashSet<string>();
				foreach (string Item in Gear)
				{
					Controller.Equip(Item, true);
					foreach (string Slot in new[] { "WeaponPart", "ArmorPart", "AccessoryPart" })
					{
						// Each blueprint names its mod in a WeaponPart, ArmorPart or AccessoryPart
						// tag; "-" stands for a missing tag.
						string Part = ActorFactory.Factory.Blueprints[Item].GetTag(Slot, "-");
						if (Part != "-")
						{
							Assert.True(Hero.HasPart(Part), Item + " " + Part);
							Parts.Add(Part);
						}
					}
				}
				// Reflection lists every IPart subclass whose name starts with Weaponmod, Armormod
				// or Accessorymod; each must be reachable from some item in the loot tables.
				IEnumerable<string> Mods = typeof(IPart).Assembly.GetTypes().Where(T => T.IsSubclassOf(typeof(IPart)) && (T.Name.StartsWith("Weaponmod") || T.Name.StartsWith("Armormod") || T.Name.StartsWith("Accessorymod"))).Select(T => T.Name);
				Assert.Empty(Mods.Except(Parts));

				// Every mod at once on the hero: a bump, the weapon triggers that abilities fire, a monster's blow and a broken jar.
				foreach (string Part in Parts)
				{
					Hero.AddPart(Part);
				}
				Open();
				Actor Frog = DungeonTests.Spawn("Frog_EASY");
				Actor Other = DungeonTests.Spawn("Frog_EASY", 2);
				// 40 health keeps the frog alive through the first hits so later triggers still
				// have a target.
				Health(Frog).Health = 40;
				Controller.AddActiveActor(Frog);
				Controller.AddActiveActor(Other);
				string Direction = Hero.CurrentCell.GetDirectionFromCell(Frog.CurrentCell);
				s.Run(DungeonTests.Beside(Frog), "frames 60");
				// The weapon triggers and JarDestroyed are fired directly on the hero instead of
				// through abilities and jars.
				Hero.FireEvent(new ActorEvent("GenericWeaponTrigger", "Target", Frog, "Cell", Frog.CurrentCell));
				Hero.FireEvent(new ActorEvent("FreezingWeaponTrigger", "Target", Frog, "Direction", Direction));
				Hero.FireEvent(new ActorEvent("FlamingWeaponTrigger", "Direction", Direction, "Cell", Frog.CurrentCell));
				Hero.FireEvent(new ActorEvent("GenericWeaponTriggerUltimate", "Target", Frog, "Cell", Frog.CurrentCell));
				Hero.FireEvent("JarDestroyed");
				s.Run("tap CommandWait", "frames 40");
				Assert.True(Frog.Dead || Health(Frog).Health < 40);
				Assert.Empty(EngineHost.Exceptions);
			}
		}
	}
}
