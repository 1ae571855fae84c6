/*
 * Implements a directional pitchfork ability that scans outward from the player's cell in one, two
 * or every ordinal direction, depending on Level and an equipped part, and stops each scan at the
 * first visible combat object. For each hit, and for each direction left without a hit, it
 * attaches a Throw component to a new sprite, which animates the fork in three timed stages and
 * then destroys itself. With the grappling part it also adds a RopeObject2Object line from the
 * fork to the player and may pull the player along the chosen direction. Stamina is charged at
 * most once per use, and the attacks themselves run after a 0.2 second delay through the player's
 * After callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QualeVel
{
    /// <summary>
    /// Draws a four-point line from a moving object, or from a fixed point, to a point 16 units
    /// above an actor, for Life seconds.
    /// </summary>
    class RopeObject2Object : MonoBehaviour
    {
	    public LineRenderer R;
	    public Vector3 P1;
    public Actor P2;
    public GameObject GO1;
	    public float Life=1f;
	    public Color C = new Color(.95f,.95f,1f);
	    public Color C2 = new Color(.95f,.95f,1f);

	    /// <summary>
	    /// Runs while the component is being added, before callers can set GO1 or P2, so the vertex
	    /// colours take their alpha from the default Life of 1 and are not updated afterwards.
	    /// </summary>
	    public void Awake()
	    {
		    UnityEngine.Debug.Log("Lightning Awake");
		    R = gameObject.AddComponent<LineRenderer>();
		    R.material =Resources.Load("RopeMaterial") as Material;
		    R.SetWidth(4f,4f);
		    R.SetColors(new Color(C.r,C.g,C.b,Life),new Color(C2.r,C2.g,C2.b,Life));
		    R.SetVertexCount(4);
	    }
	    public void Update()
	    {
		    // Counts down frame time; with the default Life of 1 the line lasts about one second
		    // before its object is destroyed.
		    Life -= Time.deltaTime;
		    if (Life <= 0)
		    {
			    Destroy(gameObject);
		    }
		    else
		    {
			    // When GO1 is set the start point follows it each frame; otherwise the last P1 is
			    // kept. P2 must be assigned before the first Update, since it is read
			    // unconditionally.
			    if (GO1 != null)
			    {
				    P1 = GO1.transform.position + new Vector3(0,0,0);
			    }
			    R.SetPosition(0,P1);
			    // The two middle vertices sit one third and two thirds of the way between the
			    // ends.
			    R.SetPosition(1, Vector3.Lerp(P1, P2.WorldPosition+ new Vector3(0,16,0),.33f) + new Vector3(Rules.Random(0,0),Rules.Random(0,0),0));
			    R.SetPosition(2, Vector3.Lerp(P1, P2.WorldPosition + new Vector3(0,16,0),.66f) + new Vector3(Rules.Random(0, 0), Rules.Random(0, 0), 0));
			    R.SetPosition(3, P2.WorldPosition + new Vector3(0, 16, 0));
		    }
	    }

    }

    /// <summary>
    /// Moves a sprite from P1 toward an actor or a cell in three stages: 0.15 s travelling, 0.25 s
    /// resting at the target, then 0.25 s fading out, after which the object is destroyed.
    /// </summary>
    class Throw : MonoBehaviour
    {
	    public int Stage = 0;
	    public float CurrentLife = 0;

	    public Vector3 P1;
	    public Vector3 LastP2;



    public Actor P2;
    public Cell C2;
	    public float Life=0.15f;

	    public void Update()
	    {
		    string Dir = "left";
		    CurrentLife += Time.deltaTime;
		    // When a stage's time runs out, the stage advances and the timer restarts; the new
		    // Life sets how long the next stage lasts.
		    if (CurrentLife - Life > 0)
		    {
			    Stage++;
			    CurrentLife = 0;
			    if (Stage == 1)
			    {
				    Life = 0.25f;
			    }
			    if (Stage == 2)
			    {
				    iTween.FadeTo(gameObject, 0f, 0.25f);
				    Life = 0.25f;
			    }
		    }
		    // Stage 3 is reached only after the fade stage has ended.
		    if (Stage > 2)
		    {
			    Destroy(gameObject);
				return;
		    }
		    // While the target actor lives its position is tracked; once it dies LastP2 keeps its
		    // last value. With no actor the cell's centre is used instead. Both are pushed to z
		    // -500, the same depth the ability gives P1.
		    if (P2 != null && !P2.Dead)
		    {
				LastP2 = P2.WorldPosition + new Vector3(0,0,-500);
			}
		    if (P2 == null)
		    {
			    LastP2 = C2.Center + new Vector3(0,0,-500);
			}
		    Vector3 V = new Vector3(0,0,0);
		    // A horizontal difference wins over a vertical one: y is compared only when the x
		    // values are equal. Each branch rotates the sprite and picks an offset V that is added
		    // to both ends of the path. For example, a throw to the left (P1.x greater) rotates 90
		    // degrees and shifts by (64,16,0).
		    if (P1.x > LastP2.x)
		    {
			    Dir = "left";
			    V = new Vector3(64,16,0);
			    gameObject.transform.rotation = Quaternion.Euler(0f,0f,90f);
		    } else 
		    if (P1.x < LastP2.x)
		    {
			    Dir = "right";
			    V = new Vector3(-64,16,0);
			    gameObject.transform.rotation = Quaternion.Euler(0f,0f,270f);
			} else 
		    if (P1.y > LastP2.y)
		    {
			    Dir = "down";
			    V = new Vector3(0,64,0);
			    gameObject.transform.rotation = Quaternion.Euler(0f,0f,180f);
			}
		    else
		    {
			    Dir = "up";
			    V = new Vector3(0,-64,0);
			    gameObject.transform.rotation = Quaternion.identity;
			}
	    // During stage 0 the fraction CurrentLife / Life rises from 0 to 1; for example, 0.075 s
	    // into the 0.15 s flight places the sprite halfway.
	    if (Stage == 0)
	    {
		    gameObject.transform.position = Vector3.Lerp(P1+V, LastP2+V, (CurrentLife / Life));
	    }
	    else
	    {
		    // Vector3.Lerp clamps its fraction to 1, so 100 pins the sprite at the end point
		    // during the rest and fade stages.
		    gameObject.transform.position = Vector3.Lerp(P1+V, LastP2+V, 100);
	    }
	}
    }

    class ClassFarmerAbilityHook : BaseActivatedDirectionalAbility
	{
        public override string GetName() {
        return "Pitch Fork";
        }

        public override string GetDescription()
        {
        return "Press icon to use, then press arrow to choose direction.";
        }

        public override string GetID()
        {
        return "UA_F_Hok";
        }

        public override string GetCommand()
        {
        return "FarmerHook";
        }

        public override string GetSprite()
        {
        return "FarmerAbilityAtlas,icon_skill_pull_highlight";
        }
        public override int GetDamageModifier() {
        return 0;
        }
        public override int GetStaminaCost() {
        return 1;
        }

        public override float GetDamageMultiplier(int _Level) {
        return 1;
        }
	public override string[] GetLevelTextLines()
	{
		return new string[] {
			"Hurl a pitchfork in a direction at an enemy.", //Base ability
			"Hurl an extra pitchfork backwards.", //One upgrade
			"Hurl a pitchfork in each direction.", //Two upgrades
		};
	}

        public override string GetLevelText()
        {
            if (Level <= 0)
            {
                return "Hurls a pitchfork in a chosen direction, hitting the first enemy.";
            }
            else if (Level == 1)
            {
                return "Hurls a pitchfork in a chosen direction, hitting the first enemy.\n" +
                    "\n" +
                    "Next level:\n" +
                    "Also hurls a pitchfork backwards..";
            }
            else if (Level == 2)
            {
                return "Hurls a pitchfork in two directions. \n" +
                    "\n" +
                    "Next level:\n" +
                    "Hurls a pitchfork in four directions.";
            }
            else
            {
                return "Hurls a pitchfork in four directions.";
            }
        }


        /// <summary>
        /// This is not an override; OnBeforeMove scans GetRange() - 1 cells, that is 6, per
        /// direction.
        /// </summary>
        public int GetRange() {
            return 7;
        }



        /// <summary>
        /// Acts only when the ability is selected and stamina covers the cost of 1, and returns
        /// false on every path.
        /// </summary>
        public override bool OnBeforeMove(string Dir)
        {
            if (IsSelected && AdventureController.Controller.Stamina >= GetStaminaCost())
            {
                // Level 2 and above adds the opposite direction. Level 3 and above, or the
                // WeaponmodManyheads part, replaces the list with Rules.OrdinalDirections.
                string[] MoveDirA = new string[] { Dir };
                if (Level >= 2)
                {
                    MoveDirA = new string[] { Dir, Rules.GetOppositeDirection(Dir) };
                }
                if (Level >= 3)
                {
                    MoveDirA = Rules.OrdinalDirections;
                }
                if (Player.HasPart("WeaponmodManyheads"))
                {
                    MoveDirA = Rules.OrdinalDirections;
                }
                // DirList starts with every direction and loses each one where an enemy is hit.
                // Afterwards it holds the directions that get a throw with no target.
                List<string> DirList = new List<string>(MoveDirA);
                if (Player.CurrentCell != null)
                {
                    Player.FireEvent("BeforeAbilityHook");
                    Cell c = Player.CurrentCell;
                    List<Actor> Enemies = new List<Actor>();
                    bool UseStamina = false;
                    foreach (string S in MoveDirA)
                    {
                        Cell FirstCell = Player.CurrentCell.GetCellFromDirection(S);
                        Cell c2 = FirstCell;
                        // With a range of 7 the loop examines at most 6 cells, starting with the
                        // adjacent one. It stops early at an occluding cell or at the map edge.
                        int attempts = GetRange() - 1;
                        while (FirstCell != null && attempts > 0)
                        {
                            attempts -= 1;
                            if (FirstCell.IsOccluding())
                            {
                                break;
                            }
                            if (FirstCell.CombatObject != null && FirstCell.Visible)
                            {
                                // UseStamina is shared across all directions, so hitting enemies
                                // in several directions still costs 1 stamina in total.
                                if (UseStamina == false)
                                {
                                    AdventureController.Controller.Stamina -= GetStaminaCost();
                                }
                                UseStamina = true;


                                Actor A = FirstCell.CombatObject;
                                Enemies.Add(A);




                                string Sprite = "BaseItemAtlas1,pitchfork_wood";
                            // An entry in the skeleton's ImageRemap overrides the default
                            // pitchfork sprite; the same lookup is repeated for the throws below
                            // that hit nothing.
                            if (Player.pPhysics.Skeleton.ImageRemap.ContainsKey("blockhead_weapons_pitchfork")){
                                Sprite = Player.pPhysics.Skeleton.ImageRemap["blockhead_weapons_pitchfork"].FullSpritePath;
                            }

                            GameObject GOThrow = SpriteManager.Instance.CreateSprite(Sprite);

	                    // Create throw thing here, feed in target so it throws to the enemy.
	                    Throw T = GOThrow.AddComponent<Throw>();
	                    T.P1 = c.Center + new Vector3(0,0,-500);
	                    T.P2 = A;
	                    // Calling Update by hand places and rotates the sprite before its first
	                    // rendered frame.
	                    T.Update();
	                    T.name = "!Throw";
	                    if (Player.HasPart("WeaponmodGrapplingFork"))
	                    {
		                    GameObject L = new GameObject();
		                    RopeObject2Object r = L.AddComponent<RopeObject2Object>();
		                    r.GO1 = GOThrow;
		                    r.P2 = Player;
	                    }

                                Player.PlaySpriterAnimation("whirlwind/whirlwind");
                                Player.PlaySound("Hook_Pitchfork_3.L");



                                Player.pPhysics.bActed = true;
                                AdventureController.Controller.SelectDefaultMelee();

                                // Only the first combat object in each direction is taken; the
                                // break below ends that direction's scan.
                                DirList.Remove(S);
			
                                // For the tutorial sheep the method returns at once after showing
                                // a chat. This happens before the grapple check and before the
                                // delayed attack is scheduled, so the sheep is not attacked,
                                // although stamina has already been charged and the throw sprite
                                // created.
                                if (A.Blueprint == "TutorialSheep")
                                {
                                    ViewManager.Manager.ShowChat("Tutorial_SheepHook");
                                    return false;
                                }

                                break;
                            }
                            else
                            {
                                FirstCell = FirstCell.GetCellFromDirection(S);
                            }
                        }
                    }

                    bool bGrapple = false;
                    bool GrappleForkCheck = false;
                    {
                        // The grapple walk follows only the chosen direction Dir, for up to 7
                        // steps. It stops at the first next cell that is off the map, not walkable
                        // or not empty, leaving HookCell as the last free cell reached.
                        if (Player.HasPart("WeaponmodGrapplingFork"))
                        {
                            GrappleForkCheck = true;
                            bool IsWalled = false;

                            Cell HookCell = Player.CurrentCell;
                            for (int i = 7; HookCell != null && i > 0; i--)
                            {
                                Cell NextCell = HookCell.GetCellFromDirection(Dir);
                                if (NextCell == null)
                                {
                                    IsWalled=true;
                                    break;
                                }
                                if (NextCell.IsWalkable() == false)
                                {
                                    IsWalled = true;
                                    break;
                                }
                                if (NextCell.IsEmpty() == false)
                                {
                                    IsWalled = true;
                                    break;
                                }
                                HookCell = NextCell;
                            }
                            // The pull happens only when something blocked the walk and at least
                            // one free cell was crossed. If the very first cell is blocked,
                            // nothing moves and no stamina is taken here. The move itself runs 0.5
                            // s later.
                            if (IsWalled && HookCell != null && HookCell != Player.CurrentCell)
                            {
                                if (UseStamina == false)
                                {
                                    AdventureController.Controller.Stamina -= GetStaminaCost();
                                }

                                Player.After(.5f, () => {
                                HookCell.AddActor(Player);
                                    Player.pPhysics.HurryWalkSpeed = 1500;
                                });

                                Player.pPhysics.bActed = true;
                                bGrapple = true;
                            }
                            // Seven free cells with nothing struck count as a miss, and the use is
                            // cancelled without cost.
                            if (IsWalled == false && Enemies.Count == 0)
                            {
                                ViewEffects.FloatingBannerText("Nothing is close enough to grapple.");
                                SoundManager.PlaySound("AbilityFail");
                                return false;
                            }
                        }

                        // Each direction without a hit gets a throw toward the solid cell found
                        // within 8 cells; the rope is drawn only for the chosen direction.
                        if (Enemies.Count > 0 || bGrapple)
                        {
                            foreach (string s2 in DirList)
                            {
                                string Sprite = "BaseItemAtlas1,pitchfork_wood";
		                if (Player.pPhysics.Skeleton.ImageRemap.ContainsKey("blockhead_weapons_pitchfork")){
		                    Sprite = Player.pPhysics.Skeleton.ImageRemap["blockhead_weapons_pitchfork"].FullSpritePath;
		                }

                                GameObject GOThrow = SpriteManager.Instance.CreateSprite(Sprite);

		                // Create throw thing here, feed in target so it throws to the enemy.
		                Throw T = GOThrow.AddComponent<Throw>();
		                T.P1 = c.Center + new Vector3(0,0,-500);
		                T.P2 = null;
		                T.C2 = c.GetSolidCellFromDirection(s2,8);
		                T.Update();
		                T.name = "!Throw";

		                if (GrappleForkCheck && s2 == Dir)
		                {
			                GameObject L = new GameObject();
			                RopeObject2Object r = L.AddComponent<RopeObject2Object>();
			                r.GO1 = GOThrow;
			                r.P2 = Player;
		                }

                            }
                        }


                        if (Enemies.Count > 0)
                        {
                            // The effects fire 0.2 s later, after the throws have started, and the
                            // direction is read from the player's cell at that moment. All three
                            // weapon trigger events fire for each target before the alive check,
                            // so if a handler kills or destroys the target, the attack is skipped.
                            Player.After(.2f, () => {
                                foreach (Actor A in Enemies)
                                {
                                    string Direction = Player.CurrentCell.GetDirectionFromCell(A.CurrentCell);
                                    DirList.Remove(Direction);
                                    Player.FireEvent(new ActorEvent("GenericWeaponTrigger", "Target", A, "Cell", A.CurrentCell));
                                    Player.FireEvent(new ActorEvent("FreezingWeaponTrigger", "Target", A, "Direction", Direction));
                                    Player.FireEvent(new ActorEvent("FlamingWeaponTrigger", "Direction", Direction, "Cell", A.CurrentCell));
                                    if (A.Dead == false && A.bDestroyed == false)
                                    {



                                        ViewEffects.Murder(A, true);
                                        Player.pPhysics.AttackActor(this, A, 0, null, "hook");
                                    }


                                }
                            });
                        }
                        else
                        {
                            // Without the grappling part a miss cancels the use. With it, a miss
                            // whose first cell is blocked falls through to the closing lines
                            // below.
                            if (Player.HasPart("WeaponmodGrapplingFork") == false)
                            {
                                ViewEffects.FloatingBannerText("There's no enemy in that direction.");
                                SoundManager.PlaySound("AbilityFail");
                                return false;
                            }
                        }







                    }
                }
                // Reached on every path that is not cancelled, including when the player has no
                // current cell; it plays a sound and switches back to the default melee ability.
                Player.PlaySound("leaves");
                AdventureController.Controller.SelectDefaultMelee();
                return false;
            }
            return false;
        }
    }
}
