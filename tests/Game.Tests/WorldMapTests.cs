/*
 * Checks the world map and the screens reached from it: dungeon markers and locks, dungeon
 * details, the class pick, the equipment wheels, starting a run, mega chest rewards and quest
 * missives. Each test opens a town session through Map, which sets the tutorial stage, unlocks the
 * Farmer and runs any extra setup, and Won marks dungeon wins in the game state. Taps and show
 * listings drive the views, and the static state of PickEquipmentView, the controllers and the
 * rules is asserted.
 */
using System;
using QualeVel;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class WorldMapTests
	{
		// A town on the world map at the given tutorial stage, with the Farmer unlocked, after _Setup.
		static Session Map(int _TutorialStage, Action _Setup = null)
		{
			return Session.Town(() =>
			{
				Rules.SetGamestateInt("TownTutorialStage", _TutorialStage);
				ClassManager.UnlockClass("Farmer");
				if (_Setup != null)
				{
					_Setup();
				}
			});
		}

		/// <summary>
		/// Sets two flags, for the dungeon overall and for the class in it; Won("Woods1_Easy",
		/// "Farmer") sets DW_WOODS1_EASY and DW_FARMER_WOODS1_EASY.
		/// </summary>
		static void Won(string _Dungeon, string _Class)
		{
			Rules.SetGamestateInt("DW_" + _Dungeon.ToUpper(), 1);
			Rules.SetGamestateInt("DW_" + _Class.ToUpper() + "_" + _Dungeon.ToUpper(), 1);
		}

		/// <summary>
		/// The marker control named after the dungeon in the world map view, or null if it is not a
		/// DungeonControl.
		/// </summary>
		static DungeonControl Marker(string _Dungeon)
		{
			return ViewManager.Manager["WorldMap"][_Dungeon] as DungeonControl;
		}

		[Fact]
		public void TheMapUnlocksEachDungeonAfterTheOneBeforeAndReturnsToTown()
		{
			// Past the whole tutorial, with only the Mossy Woods won
			using (Session s = Map(72, () => Won("Woods1_Easy", "Farmer")))
			{
				Assert.Equal("WorldMap", s.View);
				// Winning Woods1 unlocks Woods2 and not Woods3; the locked dungeon's name is left
				// out of the listing, and tapping it leaves the map showing.
				Assert.True(Marker("Woods1").Unlocked);
				Assert.True(Marker("Woods2").Unlocked);
				Assert.False(Marker("Woods3").Unlocked);
				string Shown = s.Run("show");
				Assert.Contains("\"Goatress Glade\"", Shown);
				Assert.DoesNotContain("\"The Big Tree\"", Shown);
				s.Run("tap SelectDungeon:Woods3");
				Assert.Equal("WorldMap", s.View);
				s.Run("tap Town");
				Assert.Equal("Town", s.View);
				s.Run("tap Map");
				Assert.Equal("WorldMap", s.View);
				// After the trip to town and back, BackTo is "WorldMap".
				Assert.Equal("WorldMap", WorldmapView.BackTo);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void ADungeonIsLockedUntilTheTutorialReachesIt()
		{
			using (Session s = Map(1))
			{
				// At stage 1 a chat opens first; Woods1 stays locked, so selecting it does not
				// leave the map.
				s.Run("tap Skip");
				Assert.False(Marker("Woods1").Unlocked);
				s.Run("tap SelectDungeon:Woods1");
				Assert.Equal("WorldMap", s.View);
			}
		}

		[Fact]
		public void DungeonDetailsShowTheDungeonAndItsAchievementsAndTheDifficultyLeadsToTheClasses()
		{
			using (Session s = Map(5))
			{
				s.Run("tap SelectDungeon:Woods1");
				Assert.Equal("DungeonDetails", s.View);
				string Shown = s.Run("show");
				Assert.Contains("\"Mossy Woods\"", Shown);
				Assert.Contains("\"Beat Mossy Woods on Savage\"", Shown);
				Assert.DoesNotContain("Goatress", Shown);
				Assert.Contains("Command-ClickClass:Farmer", Shown);
				s.Run("tap Back");
				Assert.Equal("WorldMap", s.View);
				// The chosen difficulty is appended to the dungeon name, which gives
				// "Woods1_Savage".
				s.Run("tap SelectDungeon:Woods1", "tap Difficulty:Savage");
				Assert.Equal("Woods1_Savage", PickEquipmentView.Dungeon);
				Assert.Equal("PickClass", s.View);
				Shown = s.Run("show");
				// Only unlocked classes can be picked, so the Farmer is offered and the Warrior is
				// not.
				Assert.Contains("Command-PickClass:Farmer", Shown);
				Assert.DoesNotContain("Command-PickClass:Warrior", Shown);
				s.Run("tap Back");
				Assert.Equal("WorldMap", s.View);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void AClassGetsItsOwnGearAndAHardDungeonWantsTheEasyOneWonWithThatClass()
		{
			using (Session s = Map(72, () => Won("Woods1_Easy", "Warrior")))
			{
				// Hard Woods1 needs the easy one won with the same class; the Warrior has won it
				// and the Farmer has not, so the Farmer is refused with a message.
				s.Run("tap SelectDungeon:Woods1", "tap Difficulty:Hard", "tap PickClass:Farmer");
				Assert.NotEqual("PickEquipment", s.View);
				Assert.Contains("You must beat a dungeon on normal", s.Run("show"));
				// The tap at (500, 400) closes the message before the Warrior is picked.
				s.Run("frames 2", "tapat 500 400", "tap PickClass:Warrior");
				Assert.Equal("PickEquipment", s.View);
				// Each class has its own gear on the equipment screen, here the Warrior's sword
				// and armor.
				Assert.Equal("Sword1", PickEquipmentView.Weapon);
				Assert.Equal("WarriorArmor1", PickEquipmentView.Armor);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void TheWheelsTurnOverTheOwnedItemsAndTheChoiceIsRemembered()
		{
			using (Session s = Map(5, () => { Rules.AddItem("Pitchfork_Flaming"); Rules.AddItem("HealthPotion"); }))
			{
				s.Run("tap SelectDungeon:Woods1", "tap Difficulty:Easy", "tap PickClass:Farmer");
				Assert.Equal("Pitchfork", PickEquipmentView.Weapon);
				Assert.Equal("HealthPotion", PickEquipmentView.Consumable);
				// Scrolling moves the weapon wheel on to the owned Pitchfork_Flaming and saves it
				// under SelWeaponFarmer.
				s.Run("tap ScrollWheelDownWeapon");
				Assert.Equal("Pitchfork_Flaming", PickEquipmentView.Weapon);
				Assert.Equal("Pitchfork_Flaming", Rules.GetGamestateString("SelWeaponFarmer", string.Empty));
				s.Run("tap Back");
				Assert.Equal("DungeonDetails", s.View);
				// Coming back to the class pick restores the saved weapon.
				s.Run("tap Difficulty:Easy", "tap PickClass:Farmer");
				Assert.Equal("Pitchfork_Flaming", PickEquipmentView.Weapon);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void WithNoConsumableTheWheelShowsNothingAndTheRunStartsEmptyHanded()
		{
			using (Session s = Map(5))
			{
				s.Run("tap SelectDungeon:Woods1", "tap Difficulty:Easy", "tap PickClass:Farmer");
				// With no consumables owned the wheel holds NothingItem and the run begins with an
				// empty item slot.
				Assert.Equal("NothingItem", PickEquipmentView.Consumable);
				Assert.Contains("\"Nothing \"", s.Run("show"));
				s.Run("tap Adventure");
				// Steps single frames, up to 600, until the adventure controller has started.
				for (int i = 0; i < 600 && (AdventureController.Controller == null || !AdventureController.Controller.bStarted); i++)
				{
					s.Game.Frame();
				}
				Assert.Equal(string.Empty, AdventureController.Controller.ItemSlot);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void BeginAdventureStartsTheChosenDungeonWithTheChosenClass()
		{
			using (Session s = Map(5))
			{
				s.Run("tap SelectDungeon:Woods1", "tap Difficulty:Easy", "tap PickClass:Farmer", "tap Adventure");
				for (int i = 0; i < 600 && (AdventureController.Controller == null || !AdventureController.Controller.bStarted); i++)
				{
					s.Game.Frame();
				}
				Assert.Equal("Adventure", s.Game.Scene);
				// The difficulty is part of the dungeon name, and a run starts on level 1.
				Assert.Equal("Woods1_Easy", AdventureController._CurrentDungeon);
				Assert.Equal(1, AdventureController._CurrentLevel);
				Assert.Equal("Farmer", AdventureController.Controller.PlayerClass.Class);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void AWoodsMegaChestOpensAndItsRewardBuildsTheChosenBuildingAndUnlocksItsClass()
		{
			// Tutorial stage 8 points at the chest of the won Mossy Woods
			using (Session s = Map(8, () => Won("Woods1_Easy", "Farmer")))
			{
				int Gold = Rules.GetResource("Gold");
				// The chest is marked as opened straight away; after 60 frames PickReward shows
				// and the gold has gone up.
				s.Run("tap MegaChestWoods1");
				Assert.Equal(1, Rules.GetGamestateInt("Woods1_MegaChest", 0));
				s.Run("frames 60");
				Assert.Equal("PickReward", s.View);
				Assert.True(Rules.GetResource("Gold") > Gold);
				string Shown = s.Run("show");
				// Each choice pairs a building with a class, such as Forge with Warrior.
				Assert.Contains("Command-PickBuilding:Woodmill;Archer", Shown);
				Assert.Contains("Command-PickBuilding:Forge;Warrior", Shown);
				// Only the class that was picked is unlocked, and the BuildForge plot is replaced
				// by a Forge.
				s.Run("tap PickBuilding:Forge;Warrior");
				Assert.True(ClassManager.IsClassUnlocked("Warrior"));
				Assert.False(ClassManager.IsClassUnlocked("Archer"));
				Assert.NotNull(TownController.Instance.FindBuilding("Forge"));
				Assert.Null(TownController.Instance.FindBuilding("BuildForge"));
				// Passing 1 as the default means the check passes only if 0 is actually stored, so
				// the award has been used up.
				Assert.Equal(0, Rules.GetGamestateInt("Woods1_MegaAward", 1));
				// The tutorial moves on and greets the new forge
				Assert.Equal(-9000, TownController.Instance.TutorialStage);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void AWoodsMegaChestWithEveryWoodsClassUnlockedGoesStraightBackToTown()
		{
			using (Session s = Map(72, () => Won("Woods1_Easy", "Farmer")))
			{
				// At stage 72 both woods classes are already unlocked, so there is nothing to
				// choose and the chest goes back to the town.
				s.Run("tap MegaChestWoods1", "frames 60");
				Assert.Equal("Town", s.View);
				Assert.Equal(0, Rules.GetGamestateInt("Woods1_MegaAward", 1));
			}
		}

		[Fact]
		public void AnotherMegaChestOffersTwoUnownedItemsAndGivesTheOneChosen()
		{
			using (Session s = Map(72, () =>
			{
				// Swamp3 is won and the Swamp2 chest is already opened, which is the setup these
				// tests use for opening the Swamp3 chest.
				Won("Swamp2_Easy", "Farmer");
				Won("Swamp3_Easy", "Farmer");
				Rules.SetGamestateInt("Swamp2_MegaChest", 1);
			}))
			{
				s.Run("tap MegaChestSwamp3", "frames 60");
				Assert.Equal("PickReward", s.View);
				ItemCardControl First = ViewManager.Manager["PickReward"]["Choice1"] as ItemCardControl;
				ItemCardControl Second = ViewManager.Manager["PickReward"]["Choice2"] as ItemCardControl;
				// The two choices are different and neither is owned; only the one picked is
				// added.
				Assert.NotEqual(First.ItemID, Second.ItemID);
				Assert.False(Rules.HasItem(First.ItemID));
				s.Run("tap PickItem:" + First.ItemID);
				Assert.True(Rules.HasItem(First.ItemID));
				Assert.False(Rules.HasItem(Second.ItemID));
				Assert.Contains("\"New Item!\"", s.Run("show"));
				Assert.Equal(0, Rules.GetGamestateInt("Swamp3_MegaAward", 1));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void AnotherMegaChestWithEveryItemOwnedGoesStraightBackToTown()
		{
			using (Session s = Map(72, () =>
			{
				Won("Swamp2_Easy", "Farmer");
				Won("Swamp3_Easy", "Farmer");
				Rules.SetGamestateInt("Swamp2_MegaChest", 1);
			}))
			{
				// Every blueprint key is added as an owned item, which leaves no unowned item to
				// offer.
				foreach (string Item in ActorFactory.Factory.Blueprints.Keys)
				{
					Rules.AddItem(Item);
				}
				s.Run("tap MegaChestSwamp3", "frames 60");
				Assert.Equal("Town", s.View);
				Assert.Equal(0, Rules.GetGamestateInt("Swamp3_MegaAward", 1));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void ADungeonWithAnActiveQuestShowsAMissiveThatOpensTheQuests()
		{
			using (Session s = Map(5, () => Rules.SetGamestateString("ActiveQuests", "[SPROG1]")))
			{
				// Only the marker of the dungeon tied to SPROG1 has a Missive on its icon; Quests
				// opens the quest list and Back returns to the map.
				Assert.True(Marker("Woods1")["Icon"].HasChild("Missive"));
				Assert.False(Marker("Woods2")["Icon"].HasChild("Missive"));
				s.Run("tap Quests");
				Assert.Equal("Quests", s.View);
				s.Run("tap Back");
				Assert.Equal("WorldMap", s.View);
				Assert.Empty(EngineHost.Exceptions);
			}
		}
	}
}
