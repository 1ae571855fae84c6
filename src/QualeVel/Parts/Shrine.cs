/*
 * Runs a shrine that grants a random gift when the player bumps it. Entering a cell sets that
 * cell's Wall to 5. A bump plays drums and a deactivation animation, and 0.3 seconds later nine
 * outcomes are possible: loot, flames, freezing, healing, jars, hostile summons, a rebuff, XP or a
 * chest. A player with the AccessorymodGodKey part gets two bumps before the shrine locks. Place
 * is shared by the summon gifts and scatters creatures around the player. Most effects centre on
 * the player's cell; the loot, the XP particles and the chest use the shrine's cell.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Wintellect.PowerCollections;
using QualeVel.Particles;

namespace QualeVel.Parts
{
	public class Shrine: IPart
	{
		/// <summary>
		/// Once true, further bumps only return; it is set on the final allowed bump.
		/// </summary>
		public bool bTriggered;
		/// <summary>
		/// Records that the first god-key bump has happened, so the next bump is the final one.
		/// </summary>
		public bool KeyTriggered = false;

		public Shrine() {
		}

		public override void Register(Actor Object) {
			Object.RegisterPartEvent(this, "PlayerBumpingCell");
			Object.RegisterPartEvent(this, "EnteredCell");
		}

		public override bool FireEvent(ActorEvent E) {
			if (E.ID == "EnteredCell") {
				ParentObject.CurrentCell.Wall = 5;
				return true;
			}
			if (E.ID == "PlayerBumpingCell") {
				if (!bTriggered) {
					ParentObject.PlaySound("Drums");
					// With the key, the first bump only sets KeyTriggered and leaves bTriggered
					// false. A second bump then grants another gift, locks the shrine and freezes
					// its idle animation. Without the key, the first bump locks at once. Every
					// bump that gets this far schedules its own gift below.
					if (Player.HasPart("AccessorymodGodKey")) {
						if (!KeyTriggered) {
							ParentObject.PlaySpriterAnimation("shrine/shrine_deactivate");
							KeyTriggered = true;
						} else {
							bTriggered = true;
							ParentObject.PlaySpriterAnimation("shrine/shrine_deactivate");
							ParentObject.SetLongProperty("FreezeIdle", 1);
						}
					} else {
						bTriggered = true;
						ParentObject.PlaySpriterAnimation("shrine/shrine_deactivate");
						ParentObject.SetLongProperty("FreezeIdle", 1);
					}
					// The gift is resolved 0.3 seconds after the bump through Player.After. bHeal
					// records whether the closing buff animation should play.
					Player.After(0.3f, delegate() {
						bool bHeal = false;
						// Each block below tests a single value of Gift as an independent if, so
						// at most one block runs per bump.
						int Gift = Rules.Random(1, 9);

						// 1. Treasure
						if (Gift == 1) {
							ViewEffects.FloatingBannerText("Your prayers are answered with the wealth of ages.", Color.white, new Color(220, 255, 255));
							// Loot is spawned at the shrine's cell, not the player's.
							AdventureController.Controller.SpawnLoot(ParentObject.CurrentCell, 15, "Shrine");
						}

						// 2. Vengeful flames
						if (Gift == 2) {
							ViewEffects.FloatingBannerText("Your prayers are answered with vengeful flames.", Color.white, new Color(220, 255, 255));
							// Each cell within radius 7 of the player gets Flames with a value of
							// about 0.1 to 1 from Random(10, 100) / 100f. Non-player combatants
							// there lose Random(6, 9) health.
							List<Cell> Cells = Player.CurrentCell.GetAdjacentCells(7);
							foreach(Cell C in Cells) {
								C.Flames(Rules.Random(10, 100) / 100f);
								if (C.CombatObject != null && !C.CombatObject.IsPlayer())
									C.CombatObject.GetPart<Combat>().Health -= Rules.Random(6, 9);
							}
							Player.PlaySound("Blast1");
						}
					
						// 3. Wintry tides
						if (Gift == 3) {
							ViewEffects.FloatingBannerText("Your prayers are answered with the wintry tides.", Color.white, new Color(220, 255, 255));
							List<Cell> Cells = Player.CurrentCell.GetAdjacentCells(7);
							foreach(Cell C in Cells) {
								C.PlayOneoffAnimation("spells/groundice", Rules.Random(10, 100) / 100f, new Vector3(0, 0, -50));
								
								// Non-player combatants within radius 7 get a Frozen effect
								// constructed with 11.
								if (C.CombatObject != null && !C.CombatObject.IsPlayer())
									C.CombatObject.ApplyEffect(new Frozen(11));
							}
							Player.PlaySound("Crystal1");
						}


						// 4. Divine convalescence
						if (Gift == 4) {
							ViewEffects.FloatingBannerText("Your prayers are answered with divine convalescence.", Color.white, new Color(220, 255, 255));
							// Health is set to _MaxHealth and stamina to MaxStamina. bHeal asks
							// for the buff animation after the gift blocks.
							Player.GetPart<Combat>().Health = Player.GetPart<Combat>()._MaxHealth;
							AdventureController.Controller.Stamina = AdventureController.Controller.MaxStamina;
							bHeal = true;
						}

						// 5. Wonder of pottery
						if (Gift == 5) {
							ViewEffects.FloatingBannerText("Your prayers are answered with the wonder of pottery.", Color.white, new Color(220, 255, 255));
							int Count = 0;

							// Jarify everything adjacent
							List<Cell> Cells = Player.CurrentCell.GetAdjacentCells(7);
							// First pass: each non-player combatant within radius 7 that lacks the
							// BossDoor part is destroyed and replaced in its cell by the first
							// actor generated from the ScrollTransmuteJars encounter.
							foreach(Cell C in Cells) {
								if (C.CombatObject != null && !C.CombatObject.IsPlayer() && !C.CombatObject.HasPart("BossDoor")) {
									C.CombatObject.Destroy();
									C.AddActor(EncounterManager.Encounters["ScrollTransmuteJars"].Generate()[0]);
									Count++;
								}
							}

							// Jar up to 3 adjacent.
							Count = 0;
							// Second pass: up to three more jars go into unoccupied cells within
							// radius 4 of the player, in the order GetAdjacentCells returns them.
							List<Cell> SuperCells = Player.CurrentCell.GetAdjacentCells(4);
							foreach(Cell C in SuperCells) {
								if (C.IsUnoccupied()) {
									C.AddActor(EncounterManager.Encounters["ScrollTransmuteJars"].Generate()[0]);
									Count += 1;
								}
								if (Count >= 3)
									break;
							}

							Player.PlaySound("Frozen");
						}

						// 6. Prayers Rebuffed
						if (Gift == 6) {
							// SubGift picks one of four hostile summon groups. Each group chooses
							// blueprints by difficulty and passes random counts to Place.
							int SubGift = Rules.Random(1, 4);
							if (SubGift == 1) {
								ViewEffects.FloatingBannerText("Your prayers are answered with slimy companionship!", Color.white, new Color(220, 255, 255));
								// The slime group checks the Rules difficulty string for Savage
								// before the enum checks. Any difficulty that matches nothing
								// falls back to the Savage set.
								if (Rules.GetDifficulty() == "Savage") {
									Place(Rules.Random(1, 2), "BabyYellowSlime_SAVAGE");
									Place(Rules.Random(1, 2), "BigYellowSlime_SAVAGE");
									Place(Rules.Random(1, 2), "BabyBlueSlime_SAVAGE");
									Place(Rules.Random(1, 2), "BigBlueSlime_SAVAGE");
									Place(Rules.Random(0, 2), "BabyRedSlime_SAVAGE");
									Place(Rules.Random(0, 2), "BigRedSlime_SAVAGE");
									Place(Rules.Random(0, 2), "BabyBlackSlime_SAVAGE");
									Place(Rules.Random(0, 2), "BigBlackSlime_SAVAGE");
									Place(Rules.Random(0, 1), "BabyPurpleSlime_SAVAGE");
									Place(Rules.Random(0, 1), "BigPurpleSlime_SAVAGE");
									Place(Rules.Random(0, 1), "BabyIceSlime_SAVAGE");
									Place(Rules.Random(0, 1), "BigIceSlime_SAVAGE");

								} else if (AdventureController.CurrentDifficulty == AdventureController.DungeonDifficulty.Easy) {
									Place(Rules.Random(1, 2), "BabyYellowSlime_EASY");
									Place(Rules.Random(1, 2), "BigYellowSlime_EASY");
									Place(Rules.Random(1, 2), "BabyBlueSlime_EASY");
									Place(Rules.Random(1, 2), "BigBlueSlime_EASY");
									Place(Rules.Random(0, 2), "BabyRedSlime_EASY");
									Place(Rules.Random(0, 2), "BigRedSlime_EASY");
									Place(Rules.Random(0, 2), "BabyBlackSlime_EASY");
									Place(Rules.Random(0, 2), "BigBlackSlime_EASY");
									Place(Rules.Random(0, 1), "BabyPurpleSlime_EASY");
									Place(Rules.Random(0, 1), "BigPurpleSlime_EASY");
									Place(Rules.Random(0, 1), "BabyIceSlime_EASY");
									Place(Rules.Random(0, 1), "BigIceSlime_EASY");

								} else if (AdventureController.CurrentDifficulty == AdventureController.DungeonDifficulty.Hard) {
									Place(Rules.Random(1, 2), "BabyYellowSlime_HARD");
									Place(Rules.Random(1, 2), "BigYellowSlime_HARD");
									Place(Rules.Random(1, 2), "BabyBlueSlime_HARD");
									Place(Rules.Random(1, 2), "BigBlueSlime_HARD");
									Place(Rules.Random(0, 2), "BabyRedSlime_HARD");
									Place(Rules.Random(0, 2), "BigRedSlime_HARD");
									Place(Rules.Random(0, 2), "BabyBlackSlime_HARD");
									Place(Rules.Random(0, 2), "BigBlackSlime_HARD");
									Place(Rules.Random(0, 1), "BabyPurpleSlime_HARD");
									Place(Rules.Random(0, 1), "BigPurpleSlime_HARD");
									Place(Rules.Random(0, 1), "BabyIceSlime_HARD");
									Place(Rules.Random(0, 1), "BigIceSlime_HARD");

								} else {
									Place(Rules.Random(1, 2), "BabyYellowSlime_SAVAGE");
									Place(Rules.Random(1, 2), "BigYellowSlime_SAVAGE");
									Place(Rules.Random(1, 2), "BabyBlueSlime_SAVAGE");
									Place(Rules.Random(1, 2), "BigBlueSlime_SAVAGE");
									Place(Rules.Random(0, 2), "BabyRedSlime_SAVAGE");
									Place(Rules.Random(0, 2), "BigRedSlime_SAVAGE");
									Place(Rules.Random(0, 2), "BabyBlackSlime_SAVAGE");
									Place(Rules.Random(0, 2), "BigBlackSlime_SAVAGE");
									Place(Rules.Random(0, 1), "BabyPurpleSlime_SAVAGE");
									Place(Rules.Random(0, 1), "BigPurpleSlime_SAVAGE");
									Place(Rules.Random(0, 1), "BabyIceSlime_SAVAGE");
									Place(Rules.Random(0, 1), "BigIceSlime_SAVAGE");
								}
							}if (SubGift == 2) {
								ViewEffects.FloatingBannerText("Your prayers are answered with creepy companionship!", Color.white, new Color(220, 255, 255));
								// Spiders, frogs and goats each handle Easy and Hard, and use the
								// Savage set for everything else.
								if (AdventureController.CurrentDifficulty == AdventureController.DungeonDifficulty.Easy) {
									Place(Rules.Random(2, 4), "BabySpider_EASY");
									Place(Rules.Random(2, 3), "PoisonSpider_EASY");
									Place(Rules.Random(1, 3), "VoiderSpider_EASY");
									Place(Rules.Random(1, 2), "IceSpider_EASY");

								} else if (AdventureController.CurrentDifficulty == AdventureController.DungeonDifficulty.Hard) {
									Place(Rules.Random(2, 4), "BabySpider_HARD");
									Place(Rules.Random(2, 3), "PoisonSpider_HARD");
									Place(Rules.Random(1, 3), "VoiderSpider_HARD");
									Place(Rules.Random(1, 2), "IceSpider_HARD");
								} else {
									Place(Rules.Random(2, 4), "BabySpider_SAVAGE");
									Place(Rules.Random(2, 3), "PoisonSpider_SAVAGE");
									Place(Rules.Random(1, 3), "VoiderSpider_SAVAGE");
									Place(Rules.Random(1, 2), "IceSpider_SAVAGE");
								}
							}if (SubGift == 3) {
								ViewEffects.FloatingBannerText("Your prayers are answered with the companionship of frogs!", Color.white, new Color(220, 255, 255));
								if (AdventureController.CurrentDifficulty == AdventureController.DungeonDifficulty.Easy) {
									Place(Rules.Random(4, 6), "Frog_EASY");
									Place(Rules.Random(1, 2), "PurpleFrog_EASY");
								} else if (AdventureController.CurrentDifficulty == AdventureController.DungeonDifficulty.Hard) {
									Place(Rules.Random(4, 6), "Frog_HARD");
									Place(Rules.Random(1, 2), "PurpleFrog_HARD");
								} else {
									Place(Rules.Random(4, 6), "Frog_SAVAGE");
									Place(Rules.Random(1, 2), "PurpleFrog_SAVAGE");
								}
							}if (SubGift == 4) {
								ViewEffects.FloatingBannerText("Your prayers are answered with the companionship of goats!", Color.white, new Color(220, 255, 255));
								if (AdventureController.CurrentDifficulty == AdventureController.DungeonDifficulty.Easy) {
									Place(Rules.Random(6, 8), "GoatfolkMauler_EASY");
									Place(1, "BizGoatfolk_EASY");
								} else if (AdventureController.CurrentDifficulty == AdventureController.DungeonDifficulty.Hard) {
									Place(Rules.Random(6, 8), "GoatfolkMauler_HARD");
									Place(1, "BizGoatfolk_HARD");
								} else {
									Place(Rules.Random(6, 8), "GoatfolkMauler_SAVAGE");
									Place(1, "BizGoatfolk_SAVAGE");
								}
							}
						}

						// 7. Temporal Displeasure
						if (Gift == 7) {
							ViewEffects.FloatingBannerText("Your prayers are rebuffed. Be gone from this place!", Color.white, new Color(220, 255, 255));
							ArmormodMongoose.BlinkObject(Player, 32);
						}

						// 8. Wisdom of Ages
						if (Gift == 8) {
							ViewEffects.FloatingBannerText("Your prayers are answered with the wisdom of ages.", Color.white, new Color(220, 255, 255));

							// The shrine's world position is converted through the main camera to
							// screen space, then through the UI camera back to world space. This
							// makes the eight star particles start over the shrine on the UI layer
							// and fly to the XP bar's button face before the XP is granted.
							Vector3 Pos = GameObject.Find("Main Camera").GetComponent<Camera>().WorldToScreenPoint(ParentObject.pPhysics.Position);
							Vector3 Pos2 = GameObject.Find("_UICamera").GetComponent<Camera>().ScreenToWorldPoint(Pos);
							Vector3 Pos3 = ViewManager.Manager.GetView<ViewDungeon>()["XPBar"]["Frame"].Elements["ButtonFace"].transform.position;

							for (int ii = 0; ii < 8; ii++)
								ParticleManager.AddSplinerUnhinged("AdventureUIAtlas1,BigStar", Pos2, Pos3, 0.75f, "Ping");
							
							AdventureController.Controller.GrantXP(Rules.Random(110, 250));
						}
						
						// 9. Joy of Loot
						if (Gift == 9) {
							ViewEffects.FloatingBannerText("Your prayers have been answered with the joy of loot.", Color.white, new Color(220, 255, 255));
							bool bPlaced = false;
							// Searches GetAdjacentCells around the shrine with radius 1, then 2,
							// up to 7. The first walkable cell without a combatant gets one Chest.
							// If nothing qualifies by radius 7, no chest appears, but the coin
							// sound still plays.
							for (int ii = 1; ii < 8 && !bPlaced; ii++) {
								List<Cell> AdjacentCells = ParentObject.CurrentCell.GetAdjacentCells(ii);
								foreach (Cell AdjacentCell in AdjacentCells) {
									if (AdjacentCell.IsWalkable() && AdjacentCell.CombatObject == null) {
										AdjacentCell.AddActor("Chest");
										bPlaced = true;
										break;
									}
								}
							}
							Player.PlaySound("Coin");
						}
						
						if (bHeal) {
							// Only the healing gift sets bHeal; the end animation is chained as
							// the start animation's callback.
							Player.PlayOneoffOverlayAnimation("buff animation/buff_animation_start", 0f, new Vector3(0, 0, -50), delegate {
								Debug.Log("BuffEnd");
								Player.PlayOneoffOverlayAnimation("buff animation/buff_animation_end", 0.4f, new Vector3(0, 40, 20));
							});
						}
					});
				}
				return true;
			}
			return true;
		}

		/// <summary>
		/// Places up to n actors of Blueprint in random really-empty cells within radius 7 of the
		/// player, and stops early when the cells run out.
		/// </summary>
		public void Place(int n, string Blueprint, bool bInitial = true) {
			List<Cell> Cells = Player.CurrentCell.GetAdjacentCells(7);
			Cell[] RandCells = Algorithms.RandomShuffle<Cell>(Cells);
			// For SpecialJar blueprints, each JARS upgrade level adds a 20 percent chance of one
			// extra placement. For example, level 2 gives 40, so a roll of 1 to 40 places a bonus.
			// The recursive call passes bInitial false, so the bonus cannot roll again.
			if (bInitial && ActorFactory.Factory.Blueprints[Blueprint].HasTag("SpecialJar")) {
				int Chance = Rules.GetUpgradeLevel("JARS") * 20;
				if (Rules.Random(1, 100) <= Chance)
					Place(1, Blueprint, false);
			}
			foreach (Cell C in RandCells) {
				if (C.IsReallyEmpty()) {
					C.AddActor(ActorFactory.CreateActor(Blueprint));
					n -= 1;
					if (n <= 0)
						return;
				}
			}
		}

	}
}
