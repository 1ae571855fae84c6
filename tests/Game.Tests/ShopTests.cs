/*
 * Tests the town's Shop and Storage views: switching tabs and classes, buying items and civic
 * boosts for gold, refused purchases, flipping cards, and the quests list. The Town helper starts
 * a Session with a quiet town, the given gold and unlocked items, and the two views' static tab
 * and class reset. Shop goes on from there to open one shop tab. Tests assert on the view, on
 * Rules, and on the text and commands that show returns.
 */
using System.Linq;
using QualeVel;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ShopTests
	{
		// A quiet town (no chat opens by itself) with these items unlocked for the shop and this much gold; the shop's
		// tab and class as a new process has them.
		static Session Town(int _Gold, params string[] _Unlocked)
		{
			// Runs as a setup before the town loads, so the gold and the unlocks are in the save
			// the town reads.
			return Session.Town(() =>
			{
				Rules.SetGamestateInt("TownTutorialStage", 5);
				Rules.SetResource("Gold", _Gold);
				foreach (string Item in _Unlocked)
				{
					Rules.UnlockItem(Item);
				}
				// Static tab and class fields outlive a Session, so each is set back to the value
				// a new process starts with; otherwise a tab picked in one test would open in the
				// next.
				ShopView.Tab = "Skills";
				ShopView.Class = "Farmer";
				StorageView.Tab = "Weapon";
				StorageView.Class = "Farmer";
			});
		}

		public static Session Shop(int _Gold, string _Tab, params string[] _Unlocked)
		{
			Session s = Town(_Gold, _Unlocked);
			// Opens the shop and picks a tab by name, such as Equipment, Consumables or Skills.
			s.Run("tap Town", "tap Shop", "tap PickTab:" + _Tab);
			return s;
		}

		[Fact]
		public void TheShopShowsItsTabsAndTheUnlockedClassesGearAndBackReturnsToTheTown()
		{
			using (Session s = Town(0, "Pitchfork_Flaming", "Sword_Bloodletter", "HealthPotion"))
			{
				// Farmer and Warrior are unlocked after the town starts and before the shop opens,
				// so these two are the only classes to step between.
				Rules.SetGamestateInt("U_Class_Farmer", 1);
				Rules.SetGamestateInt("U_Class_Warrior", 1);
				s.Run("tap Town", "tap Shop");
				Assert.Equal("Shop", s.View);
				Assert.Contains("\"Buy Civic Boosts\"", s.Run("show"));

				s.Run("tap PickTab:Equipment");
				string Shown = s.Run("show");
				Assert.Contains("\"Buy Farmer Gear\"", Shown);
				Assert.Contains("BuyItem:Pitchfork_Flaming", Shown);
				Assert.DoesNotContain("BuyItem:Sword_Bloodletter", Shown);
				// The trailing space stops this from matching BuyItem:Pitchfork_Flaming; the base
				// pitchfork must not be on sale.
				Assert.DoesNotContain("BuyItem:Pitchfork ", Shown);

				s.Run("tap ClickClass:Warrior");
				Shown = s.Run("show");
				Assert.Contains("\"Buy Warrior Gear\"", Shown);
				Assert.Contains("BuyItem:Sword_Bloodletter", Shown);
				Assert.DoesNotContain("BuyItem:Pitchfork_Flaming", Shown);

				// A locked class is ignored; E and Q step to the next unlocked class either way round.
				s.Run("tap ClickClass:Wizard");
				Assert.Equal("Warrior", ShopView.Class);
				// With two unlocked classes, E from Warrior wraps round to Farmer and Q goes back.
				s.Run("key E", "frames 1");
				Assert.Equal("Farmer", ShopView.Class);
				s.Run("key Q", "frames 1");
				Assert.Equal("Warrior", ShopView.Class);

				s.Run("tap PickTab:Consumables");
				Shown = s.Run("show");
				Assert.Contains("\"Buy Consumables\"", Shown);
				Assert.Contains("BuyItem:HealthPotion", Shown);
				// The Consumables tab lists no class buttons.
				Assert.DoesNotContain("ClickClass:", Shown);

				s.Run("tap Back");
				Assert.Equal("Town", s.View);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		// Before the tutorial unlocks any class (stage 31) Q/E find none to step to and leave the shop's class alone.
		[Fact]
		public void SteppingTheClassWithNoClassUnlockedKeepsTheClass()
		{
			using (Session s = Shop(0, "Equipment"))
			{
				s.Run("key E", "frames 1", "key Q", "frames 1");
				Assert.Equal("Farmer", ShopView.Class);
				Assert.Equal("Shop", s.View);
			}
		}

		[Fact]
		public void BuyingAnItemAsksAtTheMerchantPriceThenAddsItAndSpendsTheGold()
		{
			using (Session s = Shop(1000, "Equipment", "Pitchfork_Flaming"))
			{
				// A CHEAP level of 1 brings the asked price to 270, so 1000 gold leaves 730 after
				// the purchase.
				Rules.SetUpgradeLevel("CHEAP", 1);
				s.Run("tap BuyItem:Pitchfork_Flaming");
				Assert.Equal("_DialogYesNo", s.View);
				Assert.Contains("Do you want to buy Flaming Pitchfork for 270", s.Run("show"));

				s.Run("tap Yes", "frames 2");
				Assert.Equal("Shop", s.View);
				Assert.True(Rules.HasItem("Pitchfork_Flaming"));
				Assert.Equal(730, Rules.GetResource("Gold"));
				// An item that has been bought is no longer offered.
				Assert.DoesNotContain("BuyItem:Pitchfork_Flaming", s.Run("show"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void SayingNoToAPurchaseChangesNothing()
		{
			using (Session s = Shop(1000, "Consumables", "HealthPotion"))
			{
				s.Run("tap BuyItem:HealthPotion", "tap No", "frames 2");
				Assert.Equal("Shop", s.View);
				Assert.False(Rules.HasItem("HealthPotion"));
				Assert.Equal(1000, Rules.GetResource("Gold"));
				Assert.Contains("BuyItem:HealthPotion", s.Run("show"));
			}
		}

		[Fact]
		public void AnItemThePlayerCannotAffordIsRefused()
		{
			// 299 gold falls short of the price asked without a CHEAP level.
			using (Session s = Shop(299, "Equipment", "Pitchfork_Flaming"))
			{
				s.Run("tap BuyItem:Pitchfork_Flaming");
				Assert.Contains("You don't have enough gold.", s.Run("show"));
				Assert.False(Rules.HasItem("Pitchfork_Flaming"));
				Assert.Equal(299, Rules.GetResource("Gold"));
			}
		}

		[Fact]
		public void ACivicBoostSpendsGoldAndLevelsUpUntilTheNextLevelCostsTooMuch()
		{
			using (Session s = Shop(2000, "Skills"))
			{
				// Level 1 costs 750 of the 2000 gold, leaving 1250; level 2 then shows a price of
				// 1500, more than is left, so the second tap is refused and nothing changes.
				s.Run("tap BuyUpgradeClicked:MOREXP");
				Assert.Equal(1, Rules.GetUpgradeLevel("MOREXP"));
				Assert.Equal(1250, Rules.GetResource("Gold"));
				Assert.Contains("\"Boosted to Level 1!\"", s.Run("show"));
				Assert.Contains("\"1500\"", s.Run("show"));

				s.Run("frames 2", "tap BuyUpgradeClicked:MOREXP");
				Assert.Equal(1, Rules.GetUpgradeLevel("MOREXP"));
				Assert.Equal(1250, Rules.GetResource("Gold"));
				Assert.Contains("You don't have enough gold.", s.Run("show"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void TappingAnItemCardFlipsItOverAndBack()
		{
			using (Session s = Shop(0, "Equipment", "Pitchfork_Flaming"))
			{
				// The card is found by item ID in the Shop's BuildingPanel; the visibility of its
				// Cost renderer stands for the side facing up.
				BuyItemTileControl Card = ViewManager.Manager["Shop"]["BuildingPanel"]["Item:Pitchfork_Flaming"] as BuyItemTileControl;
				Renderer Cost = Card.Elements["Cost"].GetComponent<Renderer>();
				bool CostShown = Cost.enabled;
				s.Run("tap FlipCardPitchfork_Flaming", "frames 1");
				Assert.True(Card.Flipped);
				// Comparing with the first state keeps the test from depending on whether the cost
				// starts out visible.
				Assert.NotEqual(CostShown, Cost.enabled);
				s.Run("tap FlipCardPitchfork_Flaming", "frames 1");
				Assert.False(Card.Flipped);
				Assert.Equal(CostShown, Cost.enabled);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void TheQuestsViewListsTheActiveQuestsAndBackReturnsToTheTown()
		{
			using (Session s = Session.Town(() =>
			{
				Rules.SetGamestateInt("TownTutorialStage", 5);
				// Quest IDs in brackets are written to the save before the town loads, and the
				// view must show each quest's text.
				Rules.SetGamestateString("ActiveQuests", "[Goat1][Tree1]");
			}))
			{
				s.Run("tap Town", "tap Quests");
				string Shown = s.Run("show");
				Assert.Contains("Find the goat witch in the Goatress Glade.", Shown);
				Assert.Contains("Climb to the top of the Big Tree.", Shown);
				s.Run("tap Back");
				Assert.Equal("Town", s.View);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		// The items of the cards the Storage view shows, in order.
		static string[] StorageCards()
		{
			// Only ItemCardControl children of ItemPanel count, in the order of Controls.Values.
			return ViewManager.Manager["Storage"]["ItemPanel"].Controls.Values.OfType<ItemCardControl>().Select(c => c.ItemID).ToArray();
		}

		[Fact]
		public void StorageShowsTheOwnedItemsOfEachTypeForTheChosenClass()
		{
			using (Session s = Town(0))
			{
				// Items are added after the town starts; as the expected lists show, Pitchfork and
				// the class armors are already owned by a new game.
				Rules.AddItem("Pitchfork_Flaming");
				Rules.AddItem("HealthPotion");
				Rules.SetGamestateInt("U_Class_Warrior", 1);
				s.Run("tap Town", "tap Storage");
				Assert.Equal("Storage", s.View);
				Assert.Equal(new[] { "Pitchfork", "Pitchfork_Flaming" }, StorageCards());
				Assert.Contains("\"Pitchfork \" @ 212,", s.Run("show"));

				s.Run("tap PickTab:Armor");
				Assert.Equal(new[] { "FarmerArmor1" }, StorageCards());
				s.Run("tap ClickClass:Warrior");
				Assert.Equal(new[] { "WarriorArmor1" }, StorageCards());
				s.Run("tap PickTab:Consumable");
				Assert.Equal(new[] { "HealthPotion" }, StorageCards());

				s.Run("tap Back");
				Assert.Equal("Town", s.View);
				Assert.Empty(EngineHost.Exceptions);
			}
		}
	}
}
