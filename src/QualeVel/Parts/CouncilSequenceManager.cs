/*
 * Runs a scripted council scene and its supporting visuals. Update acts only in Stage1: once the
 * player reaches row 12 or higher, it opens a chat and then calls NextStage. The chat's nested
 * callbacks remove costumed actors with fly-off tweens, reveal Sproggi, and after two seconds open
 * a second chat that clears three more actors and spawns tree bosses sized to the difficulty.
 * CreateAFancyBackground is static and fills two static arrays, shared by every instance, with a
 * tiled backdrop and five hidden poem lines placed around LevelText. Track pathfinds from the
 * owner to another actor and glows the first step.
 */
using System;
using UnityEngine;
using QualeVel.Particles;

namespace QualeVel.Parts
{
    public class CouncilSequenceManager : IPart
    {
        public Actor
            Sheep,
            Slime1,
            Slime2,
            Slime3,
            Slime4,
            Slime5,
            Door,
            Slime1b,
            Slime2b,
            Slime3b;

        bool bFade;
        float BackgroundFade = 9f;
        private CouncilSequenceStage _Stage;
        public CouncilSequenceStage Stage { get { return _Stage; } set { _Stage = value; } }
        
        bool bShownPokeDialog;
        /// <summary>
        /// Static, so one set is shared by every instance; both arrays stay null until
        /// CreateAFancyBackground runs.
        /// </summary>
        public static GameObject[] Background;
        public static GameObject[] IntroLines;

        /// <summary>
        /// FireEvent below returns true for all three of these events without acting on them.
        /// </summary>
        public override void Register(Actor Object)
        {
            Object.RegisterPartEvent(this, "BeforeWait");
            Object.RegisterPartEvent(this, "BeginTurn");
            Object.RegisterPartEvent(this, "EndTurn");
        }
        public override void Update()
        {
            // No other stage has any behavior here, so Update falls through to return for them.
            if (Stage == CouncilSequenceStage.Stage1)
            {
                if (Player.CurrentCell != null)
                {
                    // The scene triggers once the player's cell has y of 12 or more, for example
                    // on stepping from row 11 to row 12.
                    if (Player.CurrentCell.y >= 12)
                    {
                        // The steps are nested: each later step is the callback of the chat or
                        // timer before it, so the scene keeps this order.
                        ViewManager.Manager.ShowChat("CouncilMoot1", null,
                            delegate
                            {
                                // The actor is looked up by name and taken out of its cell before
                                // the tween, so the map no longer holds it while its first bone
                                // flies away.
                                Actor ME3Actor = Player.CurrentCell.ParentMap.FindObject("MushroomElder3");
                                Cell ME3Cell = ME3Actor.CurrentCell;
                                ME3Cell.RemoveActor(ME3Actor);
                                // Make the thing fall
                                LeanTween.alpha(ME3Actor.pPhysics.Skeleton.Bones[0].BoneObject, 0f, 2f);
                                // The three tweens overlap: the bone fades over 2 seconds, spins
                                // 1000 degrees about z over 3 seconds, and moves by (10000, 10000)
                                // over 5 seconds, carrying it far out of view.
                                LeanTween.rotate(ME3Actor.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(0f, 0f, 1000f), 3f);
                                LeanTween.moveby(ME3Actor.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(10000f, 10000f, 0f), 5f);
                                // Sproggi is placed in the same cell the costumed actor just left.
                                ME3Cell.AddActor("Sproggi");
                                ViewEffects.FloatingBannerText("Sproggi's mushroom costume falls off!", new Color(1f, 1f, 1f, 1f), new Color(1f, 1f, 1f, 1f));
                                // The second chat waits 2 seconds after the banner.
                                Player.After(2f, delegate
                                {
                                    string chat = "CouncilMoot2";
                                    // Savage difficulty swaps in its own version of the second
                                    // chat; every other difficulty uses CouncilMoot2.
                                    if (Rules.GetDifficulty() == "Savage")
                                    {
                                        chat = "CouncilMoot2Savage";
                                    }
                                    ViewManager.Manager.ShowChat(chat, null,
                            delegate
                            {
                                // Three actors leave with the same fade and spin but in different
                                // directions: MushroomElder1 by (10000, 10000), Sproggi by
                                // (-10000, -10000) and MushroomElder4 by (0, -10000).
                                Actor PreviousActor = Player.CurrentCell.ParentMap.FindObject("MushroomElder1");
                                LeanTween.alpha(PreviousActor.pPhysics.Skeleton.Bones[0].BoneObject, 0f, 2f);
                                LeanTween.rotate(PreviousActor.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(0f, 0f, 1000f), 3f);
                                LeanTween.moveby(PreviousActor.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(10000f, 10000f, 0f), 5f);
                                PreviousActor.CurrentCell.RemoveActor(PreviousActor);
                                PreviousActor = Player.CurrentCell.ParentMap.FindObject("Sproggi");
                                // Sproggi's cell coordinates are saved before it is removed,
                                // because the boss positions below are worked out from them.
                                int tree1x = PreviousActor.CurrentCell.x;
                                int tree1y = PreviousActor.CurrentCell.y;
                                LeanTween.alpha(PreviousActor.pPhysics.Skeleton.Bones[0].BoneObject, 0f, 2f);
                                LeanTween.rotate(PreviousActor.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(0f, 0f, 1000f), 3f);
                                LeanTween.moveby(PreviousActor.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(-10000f, -10000f, 0f), 5f);
                                PreviousActor.CurrentCell.RemoveActor(PreviousActor);
                                PreviousActor = Player.CurrentCell.ParentMap.FindObject("MushroomElder4");
                                LeanTween.alpha(PreviousActor.pPhysics.Skeleton.Bones[0].BoneObject, 0f, 2f);
                                LeanTween.rotate(PreviousActor.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(0f, 0f, 1000f), 3f);
                                LeanTween.moveby(PreviousActor.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(0f, -10000f, 0f), 5f);
                                PreviousActor.CurrentCell.RemoveActor(PreviousActor);
                                ViewEffects.ShakeView();
                                Player.PlaySound("Blast1");
                                // Savage spawns two savage bosses, one at y-1 and one at x-3, y-4.
                                // Sproggi at (10, 15) gives (10, 14) and (7, 11). Hard spawns one
                                // hard boss at (x, y-1), and any other difficulty spawns one easy
                                // boss there.
                                if (Rules.GetDifficulty() == "Savage")
                                {
                                    Player.CurrentCell.ParentMap.GetCell(tree1x, tree1y - 1).AddActor("TreeBoss_SAVAGE");
                                    Player.CurrentCell.ParentMap.GetCell(tree1x - 3, tree1y - 4).AddActor("TreeBoss_SAVAGE");
                                }
                                else if (Rules.GetDifficulty() == "Hard")
                                {
                                    Player.CurrentCell.ParentMap.GetCell(tree1x, tree1y-1).AddActor("TreeBoss_HARD");
                                }
                                else
                                {
                                    Player.CurrentCell.ParentMap.GetCell(tree1x, tree1y-1).AddActor("TreeBoss_EASY");
                                }
                            });
                                });
                            });
                        // NextStage runs right after the first chat is requested, not inside its
                        // callback, so later Updates no longer match Stage1 and the chat cannot
                        // open twice.
                        NextStage();
                    }
                }
            }
            return;
        }
        /// <summary>
        /// Marks the owner as having acted this turn and reports success; nothing in this class
        /// calls it.
        /// </summary>
        public bool Pass()
        {
            this.ParentObject.pPhysics.bActed = true;
            return true;
        }
        public void NextStage()
        {
            // Enum arithmetic moves Stage1 to the next declared stage. The re-entered Update then
            // finds no matching stage and returns.
            Stage = Stage + 1;
            Update(); // Enables us to do checks for these stages right away!
        }
        public static void CreateAFancyBackground()
        {
            // Index 0 is a 40x40 tiled backdrop at z+2. Indexes 1 and 4 are the top and bottom
            // strips at y ±192, 15 units wide. Indexes 2, 3, 5 and 6 are end caps at x -296 and x
            // +311. Each texture scale matches its local scale, so the texture repeats instead of
            // stretching.
            Background = new GameObject[7];
            Background[0] = SpriteManager.Instance.CreateDumbSprite("Images/UI/bg_tile");
            Background[0].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3(0f, 0f, 2f);
            Background[0].transform.localScale = new Vector3(40f, 40f, 0f);
            Background[0].GetComponent<Renderer>().material.mainTextureScale = new Vector2(40f, 40f);
            Background[0].name = "_!_tile0";
            Background[1] = SpriteManager.Instance.CreateDumbSprite("Images/UI/balls_middle");
            Background[1].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3(0f, 192f, 1f);
            Background[1].transform.localScale = new Vector3(15f, 1f, 0f);
            Background[1].GetComponent<Renderer>().material.mainTextureScale = new Vector2(15f, 1f);
            Background[1].name = "_!_tile1";
            Background[2] = SpriteManager.Instance.CreateDumbSprite("Images/UI/balls_edge");
            Background[2].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3(-296f, 192f, 1f);
            // A 180-degree turn about y mirrors this end cap left to right, so it faces the
            // opposite way from the right cap at index 3.
            Background[2].transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            Background[2].name = "_!_tile1";
            Background[3] = SpriteManager.Instance.CreateDumbSprite("Images/UI/balls_edge");
            Background[3].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3(311f, 192f, 1f);
            Background[3].name = "_!_tile1";
            Background[4] = SpriteManager.Instance.CreateDumbSprite("Images/UI/balls_middle");
            Background[4].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3(0f, -192f, 1f);
            Background[4].transform.localScale = new Vector3(15f, 1f, 0f);
            // A 180-degree turn about x flips the bottom strip upside down; the bottom caps at
            // indexes 5 and 6 are flipped the same way.
            Background[4].transform.localRotation = Quaternion.Euler(180f, 0f, 0f);
            Background[4].GetComponent<Renderer>().material.mainTextureScale = new Vector2(15f, 1f);
            Background[4].name = "_!_tile2";
            Background[5] = SpriteManager.Instance.CreateDumbSprite("Images/UI/balls_edge");
            Background[5].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3(-296f, -192f, 1f);
            Background[5].transform.localRotation = Quaternion.Euler(180f, 180f, 0f);
            Background[5].name = "_!_tile1";
            Background[6] = SpriteManager.Instance.CreateDumbSprite("Images/UI/balls_edge");
            Background[6].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3(311f, -192f, 1f);
            Background[6].transform.localRotation = Quaternion.Euler(180f, 0f, 0f);
            Background[6].name = "_!_tile1";
            // Each of the five lines is left-aligned and anchored mid-left at x -340, stepping
            // down 70 units from y 140 to y -140.
            IntroLines = new GameObject[5];
            IntroLines[0] = AssetManager.MediumFontInstance;
            IntroLines[0].GetComponent<exSpriteFont>().text = "There once was an island called Clog,";
            IntroLines[0].GetComponent<exSpriteFont>().textAlign = exSpriteFont.TextAlign.Left;
            IntroLines[0].GetComponent<exSpriteFont>().anchor = exPlane.Anchor.MidLeft;
            IntroLines[0].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3(-340f, 140f, 1f);
            // The renderer is off, so the line starts hidden.
            IntroLines[0].GetComponent<Renderer>().enabled = false;
            IntroLines[1] = AssetManager.MediumFontInstance;
            IntroLines[1].GetComponent<exSpriteFont>().text = "Where Clogheads chased sheep through the fog,";
            IntroLines[1].GetComponent<exSpriteFont>().textAlign = exSpriteFont.TextAlign.Left;
            IntroLines[1].GetComponent<exSpriteFont>().anchor = exPlane.Anchor.MidLeft;
            IntroLines[1].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3(-340f, 70f, 1f);
            IntroLines[1].GetComponent<Renderer>().enabled = false;
            IntroLines[2] = AssetManager.MediumFontInstance;
            IntroLines[2].GetComponent<exSpriteFont>().text = "They laughed on the double,";
            IntroLines[2].GetComponent<exSpriteFont>().textAlign = exSpriteFont.TextAlign.Left;
            IntroLines[2].GetComponent<exSpriteFont>().anchor = exPlane.Anchor.MidLeft;
            IntroLines[2].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3(-340f, 0f, 1f);
            IntroLines[2].GetComponent<Renderer>().enabled = false;
            IntroLines[3] = AssetManager.MediumFontInstance;
            IntroLines[3].GetComponent<exSpriteFont>().text = "And never made trouble,";
            IntroLines[3].GetComponent<exSpriteFont>().textAlign = exSpriteFont.TextAlign.Left;
            IntroLines[3].GetComponent<exSpriteFont>().anchor = exPlane.Anchor.MidLeft;
            IntroLines[3].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3(-340f, -70f, 1f);
            IntroLines[3].GetComponent<Renderer>().enabled = false;
            IntroLines[4] = AssetManager.MediumFontInstance;
            IntroLines[4].GetComponent<exSpriteFont>().text = "Until they met Sproggi of Sprog.";
            IntroLines[4].GetComponent<exSpriteFont>().textAlign = exSpriteFont.TextAlign.Left;
            IntroLines[4].GetComponent<exSpriteFont>().anchor = exPlane.Anchor.MidLeft;
            IntroLines[4].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3(-340f, -140f, 1f);
            IntroLines[4].GetComponent<Renderer>().enabled = false;
        }
        public void Track(Actor A)
        {
            // A new FindPath is built on every call, so no path is kept between calls.
            FindPath fp = new FindPath();
            if (A.CurrentCell != null)
            {
                // Pathfinds from the owner's cell to the target's cell on the owner's map, and the
                // flags are passed through unchanged.
                fp.PerformPathfind2(ParentObject.CurrentCell.ParentMap, ParentObject.CurrentCell.x, ParentObject.CurrentCell.y, A.CurrentCell.x, A.CurrentCell.y, ParentObject, true, false, true, null, false);
                // Only the first step is glowed; an empty path clears the glow with null, and so
                // does a target with no cell.
                if (fp.Directions.Count > 0)
                {
                    (ViewManager.Manager["Dungeon"] as ViewDungeon).GlowDirection(fp.Directions[0]);
                }
                else
                {
                    (ViewManager.Manager["Dungeon"] as ViewDungeon).GlowDirection(null);
                }
            }
            else
            {
                (ViewManager.Manager["Dungeon"] as ViewDungeon).GlowDirection(null);
            }
        }
        /// <summary>
        /// Accepts every event, including the registered ones, without doing anything.
        /// </summary>
        public override bool FireEvent(ActorEvent E)
        {
            return true;
        }
    }
}
