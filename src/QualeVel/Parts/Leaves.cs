/*
 * Leaf pile covering a cell. When placed, it picks a sprite prefix from the dungeon's name and
 * level and builds 20 randomly offset and rotated leaf bones on the object's skeleton. When the
 * player enters its cell, it sends ClearedLeaves and then either drops loot or, by a second
 * chance, may pop out mushroom creatures around it. It then scatters 15 leaf particles if visible,
 * and destroys itself. The static colour helper returns a randomised leaf tint.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QualeVel.Particles;

namespace QualeVel.Parts
{
    public class Leaves : IPart
    {
        /// <summary>
        /// Limits the mushroom spawn to once per leaf pile.
        /// </summary>
        public bool Fired=false;
        private string LeafAtlas = "LeafAtlas1";
        private string LeafPrefix = "g_";
        private string LeafShadow = "shadow_forest";
        public bool Visible = true;
        /// <summary>
        /// Percent checked as a roll of 1 to 100 at or below this value. SpawnChance is only tried
        /// when this loot roll fails.
        /// </summary>
        public int LootChance = 25;
        public int SpawnChance = 50;
        public string CreatureSavage = "MushroomGuy_SAVAGE";
        public string CreatureHard  = "MushroomGuy_Hard";
        public string CreatureEasy = "MushroomGuy";
        /// <summary>
        /// Dice text rolled for how many mushrooms to place.
        /// </summary>
        public string Number = "1d2+1";

        public Leaves()
            : base()
        { }

        public override void Register(Actor Object)
        {
            Object.RegisterPartEvent(this, "PlayerEnteringCell");
            Object.RegisterPartEvent(this, "EnteredCell");
        }

        /// <summary>
        /// Hills dungeons get one yellowish base colour with per-channel jitter. Elsewhere, a roll
        /// of 2 or 3 picks between a darker and a lighter base, each jittered by up to 10, 20 and 4
        /// on red, green and blue before dividing by 255. Color.green is returned for any other
        /// roll value.
        /// </summary>
        public static Color GetRandomLeafColor()
		{
			if(AdventureController.CurrentDungeon.Contains("Hills"))
			{
				Rules.Random(1,3);
				return new Color((147+Rules.Random(-20,20))/235f,(141+Rules.Random(-30,30))/235f,(20+Rules.Random(-4,4))/455f);
			}
            int f = Rules.Random(2, 3);
            switch (f)
            {
                case 2:
                    return new Color((59 + Rules.Random(-10, 10)) / 255f, (61 + Rules.Random(-20, 20)) / 255f, (4 + Rules.Random(-4, 4)) / 255f);
                case 3:
                    return new Color((117 + Rules.Random(-10, 10)) / 255f, (111 + Rules.Random(-20, 20)) / 255f, (20 + Rules.Random(-4, 4)) / 255f);

            }
            return Color.green;
		}
		
		public override bool FireEvent(ActorEvent E)
		{

            if (E.ID == "EnteredCell")
            {
                // An invisible pile builds no leaf bones.
                if (!Visible)
                {
                    return true;
                }
				
				// Names are tested in order Woods, Swamp, Hills, Ice, and the first match wins.
				// Any other name keeps the current prefix, which starts as "g_". For Woods, Swamp
				// and Ice, level 1 or below uses the surface set and deeper levels the cave set;
				// Hills ignores the level.
				if(AdventureController.CurrentDungeonBlueprint.Name.Contains("Woods"))
				{
					if(AdventureController._CurrentLevel<=1)
					{
						LeafShadow="shadow_forest";
						LeafPrefix="f_";
					}
					else
					{
						LeafShadow="shadow_forest_cave";
						LeafPrefix="fc_";						
					}
				}
				else if(AdventureController.CurrentDungeonBlueprint.Name.Contains("Swamp"))
				{
					if(AdventureController._CurrentLevel<=1)
					{
						LeafShadow="shadow_forest";
						LeafPrefix="s_";
					}
					else
					{
						LeafShadow="shadow_forest_cave";
						LeafPrefix="sc_";						
					}
				}
                else if (AdventureController.CurrentDungeonBlueprint.Name.Contains("Hills"))
                {
                    LeafShadow = "shadow_hills";
                    LeafPrefix = "h_";
                }
				else if(AdventureController.CurrentDungeonBlueprint.Name.Contains("Ice"))
				{
					if(AdventureController._CurrentLevel<=1)
					{
						LeafShadow="shadow_ice_cave";
						LeafPrefix="i_";
					}
					else
					{
						LeafShadow="shadow_ice_maze";
						LeafPrefix="ic_";						
					}
				}

                // Builds bones leaf_0 to leaf_19, each with a sprite such as "LeafAtlas1,f_leaf7"
                // from a leaf number of 1 to 10.
                for (Int32 i = 0; i < 20; i++)
                {
                    Int32 LeafN = Rules.Random(1, 10);

                    this.ParentObject.pPhysics.Skeleton.AddNamedBone("leaf_" + i, SpriteManager.Instance.CreateSprite(LeafAtlas + "," + LeafPrefix + "leaf" + LeafN), true);
                    // Two summed draws give a wider, centre-weighted spread: x from two draws of
                    // -10 to 10, y from two draws of 15 to 25. z is minus the leaf number, so each
                    // sprite's depth follows which leaf image it uses.
                    this.ParentObject.pPhysics.Skeleton.NamedBones["leaf_"+i].Offset=new Vector3(Rules.Random(-10, 10) + Rules.Random(-10, 10),  Rules.Random(15, 25) + Rules.Random(15, 25), -LeafN);

                    this.ParentObject.pPhysics.Skeleton.NamedBones["leaf_" + i].BoneObject.transform.rotation = UnityEngine.Quaternion.Euler(0f, 0f, Rules.Random(1, 360));

                }
                return true;
            }

			if(E.ID=="PlayerEnteringCell")
			{
                // ClearedLeaves is sent on every clearing, whatever the loot or spawn result.
                Player.FireEvent("ClearedLeaves");
				if(Rules.Random(1,100)<=LootChance)
				{
					AdventureController.Controller.SpawnLoot(this.ParentObject.CurrentCell,1,"Leaves");
				}
				else
				{
					if(Rules.Random(1,100)<=SpawnChance)
					{
						// Mushrooms only appear once Woods1 has been won on any level, or when the
						// game state value "forcemushroom" is 1.
						if(Rules.WonDungeonOnAnyLevel("Woods1") || Rules.GetGamestateInt("forcemushroom",0)==1)
						{
						Actor PlayerActor = Player;
						if(!Fired && PlayerActor.IsPlayer())
						{
							// Holds player input for a second while the mushrooms appear.
							PlayerActor.DelayInput=1.0f;
							
							Fired=true;
							SoundManager.PlaySound("Popping");
							List<Cell> Cells = this.ParentObject.CurrentCell.GetAdjacentCells();
                            Cell[] Cs = Wintellect.PowerCollections.Algorithms.RandomShuffle(Cells);
							int Number=Rules.Roll(this.Number);				
                            // One GUID shared by every mushroom of this clearing, stored as their
                            // SpawnerBatch property so they can be identified as one group.
                            String Batch = System.Guid.NewGuid().ToString();
							foreach(Cell C in Cs)
							{
								if(C.IsUnoccupied())
								{
                                    Actor Mush = null;
                                    // The creature blueprint follows the current difficulty:
                                    // Savage, Hard or Easy.
                                    if (AdventureController.CurrentDifficulty == AdventureController.DungeonDifficulty.Savage)
                                    {
                                        Mush = ActorFactory.CreateActor(CreatureSavage);
                                    }
                                    if (AdventureController.CurrentDifficulty == AdventureController.DungeonDifficulty.Hard)
                                    {
                                        Mush = ActorFactory.CreateActor(CreatureHard);
                                    }
                                    if (AdventureController.CurrentDifficulty == AdventureController.DungeonDifficulty.Easy)
                                    {
                                        Mush = ActorFactory.CreateActor(CreatureEasy);
                                    }

									C.AddActor(Mush);
									// New mushrooms start with attacks suppressed, are registered
									// as active actors, and scale up from zero over one second.
									Mush.GetPart<Brain>().bAttackSurpressed = true;
                                    AdventureController.Controller.AddActiveActor(Mush, true);
                                    Mush.Property.Add("SpawnerBatch", Batch);
									LeanTween.scalefrom(Mush.pPhysics.Skeleton.Bones[0].BoneObject,new UnityEngine.Vector3(0f,0f,0f),1f);
								    // Stops after the rolled number is placed. If fewer adjacent
								    // cells are unoccupied, fewer mushrooms appear.
								    Number--;
								    if(Number<=0)
								    {
									    break;
								    }
								
								}
							}
						}
						
						
					    }
					}
			}
			if(Visible)
			{
				
                // Fifteen leaf particles, each with a random leaf sprite from the current prefix.
                // The second-to-last argument is either 0 or 0.1.
                for (int i = 0; i < 15; i++)
                {
                    ParticleManager.AddProjectile(
                        LeafAtlas + "," + LeafPrefix + "leaf" + Rules.Random(1, 10),
                        new UnityEngine.Color(1.0F, 1.0F, 1.0F, 1.0F),
                        ParentObject.CurrentCell.Center + new UnityEngine.Vector3(0f, 0f, -300f),
                        Rules.Random(0, 180),
                        Rules.Random(150, 400),
                        new UnityEngine.Vector3(0, 150, 0),
                        new UnityEngine.Vector3(0, -700, 0),
                        .6f,
                        Rules.Random(-720, 720),
                        Rules.Random(650,800),
                        0.1f * Rules.Random(0, 1), 1f);
                }

                SoundManager.PlaySound("Leaves");
				}
				// Every player entry destroys the pile, whether it was visible or not.
				this.ParentObject.Destroy();
				return true;
			}
			return true;
		}
    }
}
