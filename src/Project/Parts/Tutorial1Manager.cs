/*
 * Runs a scripted first tutorial as a part attached to an actor, walking the player through a
 * fixed sequence of Tutorial1Stage values. Stage changes go through the Stage setter, which logs
 * each stage and shows or hides dungeon controls, and through NextStage, which advances one enum
 * step and at once re-runs Update. Update does the per-frame work: it plays the timed intro text
 * and background fade, and it polls view state such as looking modes, the inventory screen and the
 * chosen weapon. FireEvent handles turn-based work on "BeginTurn", where it checks adjacent cells,
 * destroyed slimes and positions. Tutorial arrows are spawned by name and found again with
 * GameObject.Find, and some are guarded by "TA_" flags so per-frame calls create each arrow only
 * once.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace QualeVel.Parts {
    public class Tutorial1Manager : IPart {
        /// <summary>
        /// Backing store for Stage; write through the property so the logging and control
        /// visibility changes run.
        /// </summary>
        Tutorial1Stage _Stage;
        
        public Actor Sheep;
        
        public Actor Slime1;
        
        public Actor Slime2;
        
        public Actor Slime3;
        
        public Actor TutorialChest;
        
        public Actor Slime4;
        
        public Actor Slime5;
        
        public Actor Door;
        
        public Actor Slime1b;
        
        public Actor Slime2b;
        
        public Actor Slime3b;
        
        public GameObject BlackBackground;
        
        public GameObject[] Background;
        
        public GameObject[] IntroLines;
        
        /// <summary>
        /// Countdown in seconds (Update subtracts Time.deltaTime), starting at 9. Intro lines
        /// appear at 8, 6, 3, 2 and 1, so about 1, 3, 6, 7 and 8 seconds in. Everything fades out
        /// below -4 (about 13 seconds), and the Start stage may leave the intro at -7 or less
        /// (about 16 seconds).
        /// </summary>
        float BackgroundFade = 9;
        
        /// <summary>
        /// Set once the fade-out tweens start, so they are not restarted on every later frame.
        /// </summary>
        bool bFade = false;
        
        bool bShownPokeDialog = false;
        
        /// <summary>
        /// Becomes true on the first frame the Inventory view is current during WaitForEq;
        /// returning to Dungeon after that advances the stage.
        /// </summary>
        bool bHitEquipmentScreen = false;
		
		/// <summary>
		/// Found lazily in Update and kept once found; its sprite colour hides or shows the wait
		/// command.
		/// </summary>
		GameObject WaitButton;
		/// <summary>
		/// Sprite of the Wait control's "_InputHotkey" image, when that control exists; it is
		/// tinted along with WaitButton.
		/// </summary>
		GameObject WaitButtonHotkey;

        /// <summary>
        /// Every assignment, including NextStage's increment, logs a metrics event and a debug line
        /// and then adjusts the "Dungeon" view. The checks are separate ifs on the new value, so at
        /// most one of them applies per assignment.
        /// </summary>
        public Tutorial1Stage Stage {
            get {
                return _Stage;
            }
            set {
                _Stage = value; 
                MetricsManager.LogEvent("Tutorials:Tutorial1:" + _Stage);
                Debug.Log("SETSTAGE:"+_Stage);
                // On Start, the directional arrows other than east, plus the item button, minimap
                // and ability panel, are hidden so only the tutorial's controls remain.
                if (_Stage == Tutorial1Stage.Start) {
                    var dungeon = ViewManager.Manager["Dungeon"];
                    string[] classes = { "ArrowN1", "ArrowN1Glow", "ArrowS1", "ArrowS1Glow", "ArrowW1", "ArrowW1Glow", "ItemButton", "Minimap", "AbilityPanel"};
                    foreach (string cname in classes) {
                        dungeon[cname].bHidden = true;
                    }
                }
                if (_Stage == Tutorial1Stage.WaitForEq) {
                    var dungeon = ViewManager.Manager["Dungeon"];
                    dungeon["ArrowE1"].bHidden = true;
                    dungeon["ArrowE1Glow"].bHidden = true;
                }
                // KillSlime4 is the first stage that reveals the ability panel, which the poke
                // arrow in Update and BeginTurn points at.
                if (_Stage == Tutorial1Stage.KillSlime4) {
                    var dungeon = ViewManager.Manager["Dungeon"];
                    dungeon["ArrowE1"].bHidden = true;
                    dungeon["ArrowE1Glow"].bHidden = true;
                    dungeon["AbilityPanel"].bHidden = false;
                }
                if (_Stage == Tutorial1Stage.Wait) {
                    var dungeon = ViewManager.Manager["Dungeon"];
                    dungeon["ArrowE1"].bHidden = true;
                    dungeon["ArrowE1Glow"].bHidden = true;
                }
                // Unhides all four plain directional arrows with their glows off, so free movement
                // is offered again.
                if (_Stage == Tutorial1Stage.EnterDoor || _Stage == Tutorial1Stage.AfterWait) {
                    var dungeon = ViewManager.Manager["Dungeon"];
                    dungeon["ArrowE1"].bHidden = false;
                    dungeon["ArrowE1Glow"].bHidden = true;
                    dungeon["ArrowN1"].bHidden = false;
                    dungeon["ArrowN1Glow"].bHidden = true;
                    dungeon["ArrowS1"].bHidden = false;
                    dungeon["ArrowS1Glow"].bHidden = true;
                    dungeon["ArrowW1"].bHidden = false;
                    dungeon["ArrowW1Glow"].bHidden = true;
                }
            }
        }

        /// <summary>
        /// Set by the "BeforeAbilityHook" event; once true, Update stops re-creating the
        /// Tutorial4Arrow hint during KillSlime4.
        /// </summary>
        public bool bHooked;

        /// <summary>
        /// Subscribes to the four events FireEvent handles. It also switches to the "Blank" view so
        /// the intro plays over it until the Start stage switches to "Dungeon".
        /// </summary>
        public override void Register(Actor Object)
        {
            Object.RegisterPartEvent(this, "BeforeAbilityHook");
            Object.RegisterPartEvent(this, "BeforeWait");
            Object.RegisterPartEvent(this, "BeginTurn");
            Object.RegisterPartEvent(this, "EndTurn");

            ViewManager.Manager.SetView("Blank");
        }
		
        /// <summary>
        /// Polled logic. Because NextStage calls Update again, a stage reached part way through
        /// this method runs its own block in the nested call. The remaining checks in the outer
        /// call then see the newer stage too.
        /// </summary>
        public override void Update()
        {
            // Keeps the Dungeon view's Health control refreshing while another view, such as the
            // inventory, is on screen.
            if (ViewManager.Manager.CurrentView.ViewID != "Dungeon") ViewManager.Manager.GetView<ViewDungeon>().Controls["Health"].Update();
            if (InputManager.GetKeyDown(KeyCode.F1))
            {
                // F1 skips the intro: -50 is below every threshold, so all lines appear, the fade
                // starts and Start can advance in the same frame.
                BackgroundFade = -50;
            }
            BackgroundFade -= Time.deltaTime;
            // Each line is revealed only while its renderer is still disabled, so the fade-in
            // tween is started once per line.
            if (BackgroundFade <= 8 && IntroLines[0].GetComponent<Renderer>().enabled == false)
            {
                IntroLines[0].GetComponent<Renderer>().enabled = true;
                LeanTween.alphafrom(IntroLines[0],0f, 2f);
            }
            if (BackgroundFade <= 6 && IntroLines[1].GetComponent<Renderer>().enabled == false)
            {
                IntroLines[1].GetComponent<Renderer>().enabled = true;
                LeanTween.alphafrom(IntroLines[1], 0f, 2f);
            }
            if (BackgroundFade <= 3 && IntroLines[2].GetComponent<Renderer>().enabled == false)
            {
                IntroLines[2].GetComponent<Renderer>().enabled = true;
                LeanTween.alphafrom(IntroLines[2], 0f, 2f);
            }
            if (BackgroundFade <= 2 && IntroLines[3].GetComponent<Renderer>().enabled == false)
            {
                IntroLines[3].GetComponent<Renderer>().enabled = true;
                LeanTween.alphafrom(IntroLines[3], 0f, 2f);
            }
            if (BackgroundFade <= 1 && IntroLines[4].GetComponent<Renderer>().enabled == false)
            {
                IntroLines[4].GetComponent<Renderer>().enabled = true;
                LeanTween.alphafrom(IntroLines[4], 0f, 2f);
            }
            if (BackgroundFade < -4 && bFade == false)
            {
                bFade = true;
                foreach (GameObject g in Background) {
                    // Finishing any tween still running (for example a late fade-in) before
                    // starting the 3-second fade to zero keeps the two tweens from fighting over
                    // alpha.
                    LeanTween.finish(g);
                    LeanTween.alpha(g, 0.0f, 3.0f);
                }
                foreach (GameObject g in IntroLines)
                {
                    LeanTween.finish(g);
                    LeanTween.alpha(g, 0.0f, 3.0f);
                }
            }
            if (Stage == Tutorial1Stage.Start)
            {
                ViewManager.Manager["Dungeon"]["ArrowE1Glow"].bHidden = true;
                ViewManager.Manager["Dungeon"]["ArrowE1"].bHidden = true;
                // Leaves the intro only once LevelText exists and the countdown has passed -7,
                // about 3 seconds after the fade-out began. It then switches to the dungeon and
                // advances.
                if (AdventureController.Controller.LevelText != null && BackgroundFade <= -7) {
                    ViewManager.Manager.SetView("Dungeon");
                    NextStage();             
                }
            }
            if (Stage == Tutorial1Stage.LookingGlass0)
            {
                // The stage changes only inside the chat's close callback. That callback also
                // fades BlackBackground to zero over 0.5 s and hands it to Temporary with a 0.49
                // delay.
                ViewManager.Manager.ShowChat("Tutorial1", delegate ()
                {
                    iTween.FadeTo(BlackBackground, 0, 0.5f);
                    Temporary.Add(BlackBackground, 0.49f, 0f);
                    NextStage();
                });
            }
            if (Stage == Tutorial1Stage.LookingGlass1)
            {
                ViewManager.Manager.ShowChat("Tutorial1_1", delegate ()
                {
                    NextStage();
                });
            }
            // First look lesson. Outside the dungeon the arrows are removed. Otherwise the arrow
            // points at the Look button until tap-looking is on, then moves to the sheep's cell.
            // Details mentioning "sheep" ends the stage.
            if (Stage == Tutorial1Stage.LookingGlass2)
            {
                if (ViewManager.Manager.CurrentView.ViewID != "Dungeon") {
                    DestroyTutorialArrow("LookingGlass1a");
                    DestroyTutorialArrow("LookingGlass2b");
                } else {
                    if (ViewManager.Manager.GetView<ViewDungeon>().bTapLooking == false) {
                        GameObject go = CreateTutorialArrow("LookingGlass1a");
                        if (go != null) {
                            // Offset (-25, -42, -5) from the Look button face, with a horizontal
                            // flip, places the arrow beside the button. The same placement is
                            // reused in the other look stages.
                            go.transform.position = ViewManager.Manager.GetView<ViewDungeon>()["Look"].Elements["ButtonFace"].transform.position + new Vector3(-25, -42, -5);
                            go.GetComponent<ActorShell>().HFlip();
                        }
                        DestroyTutorialArrow("LookingGlass1b");
                    } else {
                        DestroyTutorialArrow("LookingGlass1a");
                        GameObject go = CreateTutorialArrow("LookingGlass1b");
                        if (go != null) {
                            go.transform.position = Sheep.CurrentCell.Center + new Vector3(0, -20, -200);
                        }
                    }
                }
                if (ViewManager.Manager.GetView<ViewDungeon>().Details.Contains("sheep")) {
                    DestroyTutorialArrow("LookingGlass1a");
                    DestroyTutorialArrow("LookingGlass1b");
                    NextStage();
                }
            }
            // Lesson for leaving look mode. While drag-looking nothing changes. While tap-looking
            // the arrow points back at the Look button. Once neither is on, the east arrow
            // returns, the stage advances and Pass ends the turn.
            if (Stage == Tutorial1Stage.LookingGlass3)
            {
                if (ViewManager.Manager.CurrentView.ViewID != "Dungeon") {
                    DestroyTutorialArrow("LookingGlass1a");
                    DestroyTutorialArrow("LookingGlass2b");
                } else {
                    if (ViewManager.Manager.GetView<ViewDungeon>().bDragLooking) {
                    } else if (ViewManager.Manager.GetView<ViewDungeon>().bTapLooking) {
                        GameObject go = CreateTutorialArrow("LookingGlass1a");
                        if (go != null) {
                            go.transform.position = ViewManager.Manager.GetView<ViewDungeon>()["Look"].Elements["ButtonFace"].transform.position + new Vector3(-25, -42, -5);
                            go.GetComponent<ActorShell>().HFlip();
                        }
                    } else {
                        DestroyTutorialArrow("LookingGlass1a");
                        ViewManager.Manager["Dungeon"]["ArrowE1Glow"].bHidden = false;
                        ViewManager.Manager["Dungeon"]["ArrowE1"].bHidden = false;
                        NextStage();
                        Pass();
                    }
                }
            }
            // Waits for a level above 1 with every upgrade point spent (UpgradePoints <= 0) before
            // the follow-up chat, hiding the east arrow meanwhile.
            if (_Stage == Tutorial1Stage.WaitForLevelUp)
            {
                ViewManager.Manager["Dungeon"]["ArrowE1"].bHidden = true;
                ViewManager.Manager["Dungeon"]["ArrowE1Glow"].bHidden = true;
                if (AdventureController.Controller.Level > 1 && AdventureController.Controller.UpgradePoints <= 0)
                {
                    ViewManager.Manager.ShowChat("Tutorial1_3b", delegate () {
                        NextStage();
                    });
                }
            }
            // Transitional stage: clears the static bLookedAtAbility flag so the next stage only
            // reacts to a look made from now on, then advances at once.
            if (Stage == Tutorial1Stage.LookingGlass2_0)
            {
                ViewManager.Manager["Dungeon"]["ArrowE1"].bHidden = true;
                ViewManager.Manager["Dungeon"]["ArrowE1Glow"].bHidden = true;
                ViewDungeon.bLookedAtAbility = false;
                NextStage();
            }
            if (Stage == Tutorial1Stage.LookingGlass2_2)
            {
                ViewManager.Manager["Dungeon"]["ArrowE1"].bHidden = true;
                ViewManager.Manager["Dungeon"]["ArrowE1Glow"].bHidden = true;
                if (ViewManager.Manager.CurrentView.ViewID != "Dungeon") {
                    DestroyTutorialArrow("LookingGlass1a");
                    DestroyTutorialArrow("LookingGlass2b");
                } else {
                    if (ViewManager.Manager.GetView<ViewDungeon>().bTapLooking == false) {
                        GameObject go = CreateTutorialArrow("LookingGlass1a");
                        if (go != null) {
                            go.transform.position = ViewManager.Manager.GetView<ViewDungeon>()["Look"].Elements["ButtonFace"].transform.position + new Vector3(-25, -42, -5);
                            go.GetComponent<ActorShell>().HFlip();
                        }
                        DestroyTutorialArrow("LookingGlass1b");
                    } else {
                        DestroyTutorialArrow("LookingGlass1a");
                        GameObject go4 = null;
                        // Searches Ability1Button to Ability4Button in order and takes the first
                        // one that exists and is visible. If none qualifies, no second arrow is
                        // made.
                        for (int i = 1; i <= 4; i++) {
                            if (ViewManager.Manager["Dungeon"]["AbilityPanel"].HasChild("Ability"+i+"Button")) {
                                if (ViewManager.Manager["Dungeon"]["AbilityPanel"]["Ability"+i+"Button"].bHidden == false) {
                                    go4 = ViewManager.Manager["Dungeon"]["AbilityPanel"]["Ability"+i+"Button"].Elements["ButtonFace"];
                                    break;
                                }
                            }
                        }
                        if (go4 != null) {
                            GameObject go = CreateTutorialArrow("LookingGlass1b");
                            if (go != null) {
                                go.transform.position = go4.transform.position + new Vector3(25, -32, -1);
                            }
                        }
                    }
                }
                // The look view is expected to set this static flag when an ability is inspected;
                // it ends the stage whichever branch ran above.
                if (ViewDungeon.bLookedAtAbility == true) {
                    DestroyTutorialArrow("LookingGlass1a");
                    DestroyTutorialArrow("LookingGlass1b");
                    NextStage();
                }
            }
            // Same exit-look lesson as LookingGlass3. Here leaving look mode also shows a further
            // chat after advancing.
            if (Stage == Tutorial1Stage.LookingGlass2_3)
            {
                ViewManager.Manager["Dungeon"]["ArrowE1"].bHidden = true;
                ViewManager.Manager["Dungeon"]["ArrowE1Glow"].bHidden = true;
                if (ViewManager.Manager.CurrentView.ViewID != "Dungeon") {
                    DestroyTutorialArrow("LookingGlass1a");
                    DestroyTutorialArrow("LookingGlass2b");
                } else {
                    if (ViewManager.Manager.GetView<ViewDungeon>().bDragLooking) {
                    } else if (ViewManager.Manager.GetView<ViewDungeon>().bTapLooking) {
                        GameObject go = CreateTutorialArrow("LookingGlass1a");
                        if (go != null) {
                            go.transform.position = ViewManager.Manager.GetView<ViewDungeon>()["Look"].Elements["ButtonFace"].transform.position + new Vector3(-25, -42, -5);
                            go.GetComponent<ActorShell>().HFlip();
                        }
                    } else {
                        DestroyTutorialArrow("LookingGlass1a");
                        ViewManager.Manager["Dungeon"]["ArrowE1Glow"].bHidden = false;
                        ViewManager.Manager["Dungeon"]["ArrowE1"].bHidden = false;
                        NextStage();
                        Pass();
                        ViewManager.Manager.ShowChat("Tutorial1_3c");
                    }
                }
            }
            // The east arrow is hidden once the chest is opened. The stage advances when the
            // chosen weapon is "Pitchfork_Flaming" or the "PickedItem" gamestate value is 1. The
            // chat callback then spawns Tutorial2Arrow near the "Inv" button.
            if (_Stage == Tutorial1Stage.WaitForChest)
            {
                if (TutorialChest.GetPart<Chest>().Opened)
                {
                    ViewManager.Manager["Dungeon"]["ArrowE1"].bHidden = true;
                    ViewManager.Manager["Dungeon"]["ArrowE1Glow"].bHidden = true;
                }
                if (PickEquipmentView.Weapon == "Pitchfork_Flaming" || Rules.GetGamestateInt("PickedItem", 0) == 1)
                {
                    NextStage();
                    ViewManager.Manager.ShowChat("Tutorial1_4b", delegate ()
                    {
                        Actor t = ActorFactory.Factory.CreateObject("YellowTutorialArrow");
                        GameObject TArrow = t.GetShell();
                        TArrow.name = "Tutorial2Arrow";
                        TArrow.transform.position = ViewManager.Manager.GetView<ViewDungeon>()["Inv"].Elements["ButtonFace"].transform.position + new Vector3(-30, -45, -5);
                        t.pPhysics.Skeleton.Flip = SkeletonAnimationFlipSetting.Flipped;
                    });
                }
            }
            if (_Stage == Tutorial1Stage.WaitForEq)
            {
                ViewManager.Manager["Dungeon"]["ArrowE1"].bHidden = true;
                ViewManager.Manager["Dungeon"]["ArrowE1Glow"].bHidden = true;
                if (ViewManager.Manager.CurrentView.ViewID == "Dungeon" && bHitEquipmentScreen)
                {
                    NextStage();
                    ViewManager.Manager.QuickChat("Tutorial1_4b2", delegate() {
                        ViewManager.Manager["Dungeon"]["ArrowE1"].bHidden = false;
                        ViewManager.Manager["Dungeon"]["ArrowE1Glow"].bHidden = false;
                    });
                }
                if (ViewManager.Manager.CurrentView.ViewID == "Inventory")
                {
                    // The inventory arrow is destroyed only on the first inventory frame; after
                    // that bHitEquipmentScreen is already true.
                    if (!bHitEquipmentScreen) GameObject.Destroy(GameObject.Find("Tutorial2Arrow"));
                    bHitEquipmentScreen = true;
                }
            }
            if (_Stage == Tutorial1Stage.GoRight6)
            {
                // Column 17 is where BeginTurn's GoRight6 check advances the stage, so the east
                // arrow is hidden there.
                if (Player.CurrentCell.x == 17)
                {
                    ViewManager.Manager["Dungeon"]["ArrowE1"].bHidden = true;
                    ViewManager.Manager["Dungeon"]["ArrowE1Glow"].bHidden = true;
                }
            }
            if (Stage == Tutorial1Stage.KillSlime4)
            {
                // The east arrow is shown only while the FarmerHook ability is selected, so the
                // player picks the ability before moving on.
                ViewManager.Manager["Dungeon"]["ArrowE1"].bHidden = !AdventureController.Controller.PlayerClass.AbilitiesByCommand["FarmerHook"].IsSelected;
                if (AdventureController.Controller.PlayerClass.AbilitiesByCommand["FarmerHook"].IsSelected) {
                    // After selection, the poke hint is removed once and the glow turned on. The
                    // Find check makes this run only while the arrow still exists.
                    if (GameObject.Find("Tutorial4Arrow") != null) {
                        ViewManager.Manager["Dungeon"]["ArrowE1Glow"].bHidden = false;
                        GameObject.Destroy(GameObject.Find("Tutorial4Arrow"));
                    }
                } else {
                    ViewManager.Manager["Dungeon"]["ArrowE1Glow"].bHidden = true;
                    // Re-creates the poke hint when it is missing, the dungeon is on screen and no
                    // hook has fired. The arrow is rotated 90 degrees and offset (25, -32, -1)
                    // from the Ability1Button face.
                    if (ViewManager.Manager.CurrentView.ViewID == "Dungeon" && GameObject.Find("Tutorial4Arrow") == null && !bHooked) {
                        Actor an = ActorFactory.Factory.CreateObject("YellowTutorialArrow");
                        GameObject b = an.GetShell();
                        b.name = "Tutorial4Arrow";
                        b.transform.rotation = Quaternion.EulerAngles(0, 0, 90);
                        GameObject go = ViewManager.Manager["Dungeon"]["AbilityPanel"]["Ability1Button"].Elements["ButtonFace"];
                        if (go == null) Debug.LogError("Couldn't find poke");
                        b.transform.position = go.transform.position + new Vector3(25, -32, -1);
                    }
                }
            } else if (GameObject.Find("Tutorial4Arrow") != null) GameObject.Destroy(GameObject.Find("Tutorial4Arrow"));
			
			// Searched again every frame until found, since the wait command may not exist yet.
			// The hotkey sprite is looked up only at that time.
			if (WaitButton == null) {
				WaitButton = GameObject.Find("DownCommand-CommandWait");
				if (ViewManager.Manager["Dungeon"]["Wait"].Controls.ContainsKey("_InputHotkey")) {
					WaitButtonHotkey = (ViewManager.Manager["Dungeon"]["Wait"]["_InputHotkey"] as ViewImage).Sprite.gameObject;
				}
			}
			
			if (WaitButton != null) {
				if (Stage == Tutorial1Stage.Wait) ViewManager.Manager["Dungeon"]["ArrowE1Glow"].bHidden = true;	

				// Depends on enum order. Stages before Wait make the wait button fully
				// transparent, and Wait up to Stage4a make it opaque white. From Stage4a on, this
				// code no longer touches the colour.
				if (Stage < Tutorial1Stage.Stage4a) {
					if (Stage < Tutorial1Stage.Wait) {					
						WaitButton.GetComponent<exSprite>().color = new Color(0, 0, 0, 0);
						if (WaitButtonHotkey != null) WaitButtonHotkey.GetComponent<exSprite>().color = new Color(0, 0, 0, 0);
					} else {
						WaitButton.GetComponent<exSprite>().color = new Color(1, 1, 1, 1);
						if (WaitButtonHotkey != null) WaitButtonHotkey.GetComponent<exSprite>().color = new Color(1, 1, 1, 1);
					}
				}
			}
			
        }
		
        /// <summary>
        /// Marks the parent actor as having acted, which ends its turn; it always returns true.
        /// </summary>
        public bool Pass() {
            ParentObject.pPhysics.bActed = true;
            return true;
        }

        /// <summary>
        /// Relies on Tutorial1Stage values being consecutive in play order. The immediate Update
        /// lets the new stage's polled block run without waiting for the next frame.
        /// </summary>
        public void NextStage() {
            Stage = Stage + 1;
            Update();
        }

        /// <summary>
        /// Builds the intro scene around LevelText's position. BeginTurn calls it once, while
        /// Background is still null. The black sheet uses a z offset of 1003, far beyond the other
        /// pieces' 1 and 2. The five text lines start hidden for Update to reveal.
        /// </summary>
        public void CreateAFancyBackground()
        {
            Background = new GameObject[7];
            BlackBackground = SpriteManager.Instance.CreateSprite("TownUIAtlas1,BackBlack");
            BlackBackground.transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3(0, -384, 1003);
            BlackBackground.GetComponent<exSprite>().width = 4096;
            BlackBackground.GetComponent<exSprite>().height = 4096;
            BlackBackground.name = "_!_blackback";
            Background[0] = SpriteManager.Instance.CreateDumbSprite("Images/UI/bg_tile");
            Background[0].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3(0, 0, 2);
            // Scale and mainTextureScale are both 40, so the texture repeats 40 times across the
            // enlarged quad instead of stretching.
            Background[0].transform.localScale = new Vector3(40, 40);
            Background[0].GetComponent<Renderer>().material.mainTextureScale = new Vector2(40, 40);
            Background[0].name = "_!_tile0";

            Background[1] = SpriteManager.Instance.CreateDumbSprite("Images/UI/balls_middle");
            Background[1].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3(0, 192, 1);
            Background[1].transform.localScale = new Vector3(15, 1);
            Background[1].GetComponent<Renderer>().material.mainTextureScale = new Vector2(15, 1);
            Background[1].name = "_!_tile1";

            Background[2] = SpriteManager.Instance.CreateDumbSprite("Images/UI/balls_edge");
            Background[2].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3(-296, 192, 1);
            // A 180-degree turn about Y mirrors the edge piece horizontally for the left end.
            // Rotations about X mirror the bottom row vertically.
            Background[2].transform.localRotation = Quaternion.Euler(0,180,0);
            Background[2].name = "_!_tile1";

            Background[3] = SpriteManager.Instance.CreateDumbSprite("Images/UI/balls_edge");
            Background[3].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3(311, 192, 1);
            Background[3].name = "_!_tile1";

            Background[4] = SpriteManager.Instance.CreateDumbSprite("Images/UI/balls_middle");
            Background[4].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3(0, -192, 1);
            Background[4].transform.localScale = new Vector3(15, 1);
            Background[4].transform.localRotation = Quaternion.Euler(180, 0, 0);
            Background[4].GetComponent<Renderer>().material.mainTextureScale = new Vector2(15, 1);
            Background[4].name = "_!_tile2";

            Background[5] = SpriteManager.Instance.CreateDumbSprite("Images/UI/balls_edge");
            Background[5].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3(-296, -192, 1);
            Background[5].transform.localRotation = Quaternion.Euler(180, 180, 0);
            Background[5].name = "_!_tile1";

            Background[6] = SpriteManager.Instance.CreateDumbSprite("Images/UI/balls_edge");
            Background[6].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3(311, -192, 1);
            Background[6].transform.localRotation = Quaternion.Euler(180, 0, 0);
            Background[6].name = "_!_tile1";

            // Lines are left-aligned at x -340 and spaced 70 units apart, from +140 down to -140.
            IntroLines = new GameObject[5];
            IntroLines[0] = AssetManager.MediumFontInstance;
            IntroLines[0].GetComponent<exSpriteFont>().text = "There once was an island called Clog,";
            IntroLines[0].GetComponent<exSpriteFont>().textAlign = exSpriteFont.TextAlign.Left;
            IntroLines[0].GetComponent<exSpriteFont>().anchor = exPlane.Anchor.MidLeft;
            IntroLines[0].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3(-340, 140, 1);
            IntroLines[0].GetComponent<Renderer>().enabled = false;

            IntroLines[1] = AssetManager.MediumFontInstance;
            IntroLines[1].GetComponent<exSpriteFont>().text = "Where Clogheads chased sheep through the fog,";
            IntroLines[1].GetComponent<exSpriteFont>().textAlign = exSpriteFont.TextAlign.Left;
            IntroLines[1].GetComponent<exSpriteFont>().anchor = exPlane.Anchor.MidLeft;
            IntroLines[1].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3(-340, 70, 1);
            IntroLines[1].GetComponent<Renderer>().enabled = false;

            IntroLines[2] = AssetManager.MediumFontInstance;
            IntroLines[2].GetComponent<exSpriteFont>().text = "They laughed on the double,";
            IntroLines[2].GetComponent<exSpriteFont>().textAlign = exSpriteFont.TextAlign.Left;
            IntroLines[2].GetComponent<exSpriteFont>().anchor = exPlane.Anchor.MidLeft;
            IntroLines[2].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3(-340, 0, 1);
            IntroLines[2].GetComponent<Renderer>().enabled = false;

            IntroLines[3] = AssetManager.MediumFontInstance;
            IntroLines[3].GetComponent<exSpriteFont>().text = "And never made trouble,";
            IntroLines[3].GetComponent<exSpriteFont>().textAlign = exSpriteFont.TextAlign.Left;
            IntroLines[3].GetComponent<exSpriteFont>().anchor = exPlane.Anchor.MidLeft;
            IntroLines[3].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3(-340, -70, 1);
            IntroLines[3].GetComponent<Renderer>().enabled = false;

            IntroLines[4] = AssetManager.MediumFontInstance;
            IntroLines[4].GetComponent<exSpriteFont>().text = "Until they met Sproggi of Sprog.";
            IntroLines[4].GetComponent<exSpriteFont>().textAlign = exSpriteFont.TextAlign.Left;
            IntroLines[4].GetComponent<exSpriteFont>().anchor = exPlane.Anchor.MidLeft;
            IntroLines[4].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3(-340, -140, 1);
            IntroLines[4].GetComponent<Renderer>().enabled = false;
        }
        
        /// <summary>
        /// Pathfinds from the parent's cell to A's. Any path with at least one step makes the east
        /// arrow glow, whatever the path's first direction is. If A has no cell or no path exists,
        /// the glow is cleared.
        /// </summary>
        public void Track(Actor A)
        {
            FindPath fp = new FindPath();
            if (A.CurrentCell != null) {
                fp.PerformPathfind2(ParentObject.CurrentCell.ParentMap, ParentObject.CurrentCell.x, ParentObject.CurrentCell.y, A.CurrentCell.x, A.CurrentCell.y, ParentObject, true, false, true, null, false);
                if (fp.Directions.Count > 0) ((ViewDungeon)ViewManager.Manager["Dungeon"]).GlowDirection("E"); else ((ViewDungeon)ViewManager.Manager["Dungeon"]).GlowDirection(null);
            } else {
                ((ViewDungeon)ViewManager.Manager["Dungeon"]).GlowDirection(null);
            }
        }

        /// <summary>
        /// The "TA_" flag records that an arrow by this name is live. While it is set this returns
        /// null, so callers in Update can run every frame without duplicates and must check for
        /// null.
        /// </summary>
        public static GameObject CreateTutorialArrow(string Name) {
            if (FlagManager.GetFlag ("TA_" + Name, false)) {
                return null;
            }
            Actor t = ActorFactory.Factory.CreateObject ("YellowTutorialArrow");
            GameObject go = t.GetShell ();
            go.name = Name;
            FlagManager.SetFlag ("TA_" + Name, true);
            return go;
        }

        /// <summary>
        /// A no-op unless the "TA_" flag is set. Clearing the flag lets CreateTutorialArrow make
        /// the arrow again later.
        /// </summary>
        public static void DestroyTutorialArrow(string Name) {
            if (!FlagManager.GetFlag("TA_" + Name, false)) {
                return;
            }
            GameObject.Destroy(GameObject.Find(Name));
            FlagManager.SetFlag("TA_" + Name, false);
        }

        /// <summary>
        /// Returns true for every event except "BeforeWait" during stages before Wait, where it
        /// returns false.
        /// </summary>
        public override bool FireEvent(ActorEvent E)
        {
            if (E.ID == "BeforeAbilityHook")
            {
                bHooked = true;
                return true;
            }
            if (E.ID == "BeforeWait")
            {
                // Before the Wait stage the wait attempt is answered with false. In the Wait stage
                // it removes the wait hint arrow, restores the east glow and advances.
                if (Stage < Tutorial1Stage.Wait) return false;
                if (Stage == Tutorial1Stage.Wait)
                {
                    if (GameObject.Find("Tutorial6bArrow") != null) {
						ViewManager.Manager["Dungeon"]["ArrowE1Glow"].bHidden = false;
						GameObject.Destroy(GameObject.Find("Tutorial6bArrow"));
					}
                    NextStage();
                }
            }
            if (E.ID == "BeginTurn")
            {
                // Background is null until the first turn, so the intro scene is built exactly
                // once here.
                if (Background == null)
                {
                    CreateAFancyBackground();
                }
                // During the intro each turn is passed automatically, so nothing happens in the
                // dungeon underneath.
                if (Stage == Tutorial1Stage.Start)
                {
                    Pass();
                }
                if (Stage == Tutorial1Stage.Dialog1)
                {
                    ViewManager.Manager.ShowChat("Tutorial1_1a", delegate () {
                        NextStage();
                        Debug.Log("Right arrow glow start");
                        Track(Sheep);
                    });
                }
                // Walking stages. Each turn re-aims the glow at the sheep while it exists, then
                // scans neighbouring cells for the chest and the first slimes.
                if (Stage == Tutorial1Stage.GoRight1 || Stage == Tutorial1Stage.GoRight2 || Stage == Tutorial1Stage.GoRight3 || Stage == Tutorial1Stage.GoRight4 || Stage == Tutorial1Stage.GoRight5 || Stage == Tutorial1Stage.GoRight6)
                {
                    if (!Sheep.bDestroyed) Track(Sheep);
                    foreach (Cell c in ParentObject.CurrentCell.GetAdjacentCells())
                    {
                        if (c.HasActor("TutorialChest")) {
                            // An already opened chest is skipped, so its chat is not shown again.
                            if (!c.GetActorWithBlueprint("TutorialChest").GetPart<Chest>().Opened)
                            {
                                ViewManager.Manager.ShowChat("Tutorial1_4", delegate () {
                                    NextStage();
                                    Debug.Log("Open Chest Start");
                                    Track(TutorialChest);
                                });
                            }
                        }
                        if (c.HasActor("TutorialSlime1"))
                        {
                            ViewManager.Manager.ShowChat("Tutorial1_2", delegate() {
                                NextStage();
                                Debug.Log("Kill Slime Start");
                                Track(Slime1);
                            });
                        } else if (c.HasActor("TutorialSlime2")) {
                            // This chat passes null as the second argument and advances in the
                            // third, unlike Tutorial1_2.
                            ViewManager.Manager.ShowChat("Tutorial1_3", null, delegate() {
                                Debug.Log("Kill Slime Start");
                                NextStage();
                            });
                        } else if (c.HasActor("TutorialSlime3")) { 

                        }
                    }
                    // Looks two cells east of the player so the Slime4 and Slime5 chats start
                    // before the player is adjacent.
                    Cell c2 = Player.CurrentCell.GetCellFromDirection("E").GetCellFromDirection("E");
                    if (c2.HasActor("TutorialSlime4"))
                    {
                        // On close, spawns the poke arrow beside Ability1Button (same offset as
                        // Update uses), retargets the glow at Slime4 and advances.
                        ViewManager.Manager.ShowChat("Tutorial1_5a", null, delegate () {
                            GameObject b = ActorFactory.Factory.CreateObject("YellowTutorialArrow").GetShell();
                            b.name = "Tutorial4Arrow";
                            b.transform.rotation = Quaternion.EulerAngles(0, 0, 90);
                            GameObject go = ViewManager.Manager["Dungeon"]["AbilityPanel"]["Ability1Button"].Elements["ButtonFace"];
                            if (go == null) Debug.LogError("Couldn't find poke");
                            b.transform.position = go.transform.position + new Vector3(25, -32, -1);
                            Track(Slime4);
                            NextStage();
                            Debug.Log("Kill Slime Start");
                        });

                    } else if (c2.HasActor("TutorialSlime5")) {
                        ViewManager.Manager.ShowChat("Tutorial1_5aii", delegate() {
                            NextStage();
                            Debug.Log("Kill Slime Start");
                            Track(Slime5);
                        });
                    }
                }
                if (Stage == Tutorial1Stage.KillSlime1)
                {
                    if (Slime1.bDestroyed)
                    {
                        // Clearing the field drops the destroyed actor; the stage has already
                        // moved on, so this block does not read it again.
                        Slime1 = null;
                        NextStage();
                        ViewManager.Manager.ShowChat("Tutorial1_2b");
                    }
                    else Track(Slime1);
                }
                if (Stage == Tutorial1Stage.KillSlime2) {
                    if (Slime2.bDestroyed) {
                        Slime2 = null;
                        NextStage();
                    } else Track(Slime2);
                }
                if (Stage == Tutorial1Stage.KillSlime3) {
                    if (Slime3.bDestroyed) {
                        Slime3 = null;
                        ViewManager.Manager.QuickChat("Tutorial1_4c");
                        NextStage();
                    } else Track(Slime3);
                }
                if (Stage == Tutorial1Stage.KillSlime4) {
                    if (Slime4.bDestroyed) {
                        if (GameObject.Find("Tutorial4Arrow") != null) GameObject.Destroy(GameObject.Find("Tutorial4Arrow"));
                        Slime4 = null;
                        NextStage();
                        ViewManager.Manager["Dungeon"]["ArrowE1"].bHidden = false;
                        ViewManager.Manager.ShowChat("Tutorial1_5ai");
                    } else Track(Slime4);
                }
                if (Stage == Tutorial1Stage.KillSlime5) {
                    if (Slime5.bDestroyed) {
                        Slime5 = null;
                        NextStage();
                        // After Slime5 the five stamina controls are unhidden and Tutorial5Arrow
                        // points at Stamina4. The arrow is removed when the chat closes.
                        Actor t = ActorFactory.Factory.CreateObject("YellowTutorialArrow");
                        GameObject TArrow = t.GetShell();
                        TArrow.name = "Tutorial5Arrow";
                        TArrow.transform.position = ViewManager.Manager.GetView<ViewDungeon>()["Stamina4"].Elements["ButtonFace"].transform.position + new Vector3(-25, -55, -5);
                        t.pPhysics.Skeleton.Flip = SkeletonAnimationFlipSetting.Flipped;
                        ViewManager.Manager["Dungeon"]["Stamina0"].bHidden = false;
                        ViewManager.Manager["Dungeon"]["Stamina1"].bHidden = false;
                        ViewManager.Manager["Dungeon"]["Stamina2"].bHidden = false;
                        ViewManager.Manager["Dungeon"]["Stamina3"].bHidden = false;
                        ViewManager.Manager["Dungeon"]["Stamina4"].bHidden = false;
                        ViewManager.Manager.ShowChat("Tutorial1_5aiii", delegate()
                        {
                            GameObject.Destroy(GameObject.Find("Tutorial5Arrow"));
                        });
                    } else Track(Slime5);
                }
                // Reaching column 17 in GoRight6 advances and hides the glow. The chat key gets
                // "Mobile" appended when hotkeys are off.
                if (Stage == Tutorial1Stage.GoRight6 && Player.CurrentCell.x == 17) {
                    NextStage();
                    ViewManager.Manager["Dungeon"]["ArrowE1Glow"].bHidden = true;
                    string t = "Tutorial1_4b3";
                    if (InputManager.bHotkeys == false) t = "Tutorial1_4b3Mobile";
                    ViewManager.Manager.ShowChat(t, null, delegate() {
						// Makes the wait button visible, then places Tutorial6bArrow at offset
						// (-20, -45, -5) from it. "BeforeWait" removes that arrow once the player
						// waits.
						if (WaitButton != null) {
							WaitButton.GetComponent<exSprite>().color = new Color(1, 1, 1, 1);
							if (WaitButtonHotkey != null) WaitButtonHotkey.GetComponent<exSprite>().color = new Color(1, 1, 1, 1);
						}
						
                        Actor arrow = ActorFactory.Factory.CreateObject("YellowTutorialArrow");
                        GameObject TArrow = arrow.GetShell();
                        TArrow.name = "Tutorial6bArrow";
                        TArrow.transform.position = WaitButton.transform.position + new Vector3(-20, -45, -5);
                        arrow.pPhysics.Skeleton.Flip = SkeletonAnimationFlipSetting.Flipped;
                    });
                }
                if (_Stage == Tutorial1Stage.AfterWait)
                {
                    // Uses Dead rather than bDestroyed, unlike the earlier slime stages.
                    if (Slime1b.Dead)
                    {
                        ViewManager.Manager.QuickChat("Tutorial1_4c");
                        NextStage();
                    }
                    
                }
                // Advances once map cell (31, 11) becomes visible to the player. DelayInput set to
                // 2 holds back input while the chat opens.
                if (Stage == Tutorial1Stage.EnterDoor && ParentObject.CurrentCell.ParentMap.Cells[31, 11].IsVisible()) {
                    ViewManager.Manager.ShowChat("Tutorial1_5");
                    Player.DelayInput = 2;
                    NextStage();
                }
                
                // Each "BeginTurn" reports true whatever stage ran.
                return true;
            }
            return true;
        }
    }
}
