/*
 * Runs the title screen. CreateControls lays out a backdrop, title, splash, four buttons b1–b4 and
 * a mute toggle, placed according to form factor. The Set…State methods relabel the same four
 * buttons, and OnCommand reads State to decide what a b1–b4 command means. Continuing a slot or
 * starting a new game sets bClosing and closes the curtains. The curtain callback then flags the
 * controller as loading, prepares game state, calls the controller's Close and loads the Town or
 * Adventure scene. The first entry plays a reveal, which an early tap can trigger at once.
 */
using System;
using UnityEngine;
using eDialogMode = QualeVel.DialogView.eDialogMode;

namespace QualeVel
{
	class MainMenuView : View
	{
		public readonly static string DataRevision = "Datarev5";
		
		public enum MenuState
		{
			Main,
			NewGame,
			PickDifficulty,
			PickSlotNew,
			PickSlotContinue
		}
		
		
		MenuState State = MenuState.Main;
		public bool bClosing = false;
		
		public MainMenuView()
		{
		}
		
		/// <summary>
		/// Switches to the FadeToBlack view and fades Background in from alpha 0. The tween always
		/// lasts 2 seconds; FadeTime only sets the delay before _After runs.
		/// </summary>
		public void Show(System.Action _After, float FadeTime = 2.0f)
		{
			ViewManager.Manager.SetView("FadeToBlack");
			LeanTween.alphafrom(this["Background"].Elements["ButtonFace"], 0.0f, 2.0f);
			
			if(_After != null)
			{
				After(FadeTime, _After);
			}
		}
		/// <summary>
		/// This flag stays true until Reveal has run once, and it decides what EnterView and
		/// OnBeforeTap do.
		/// </summary>
		bool bFirstUpdate = true;
		/// <summary>
		/// When true, a new game loads the Adventure scene; otherwise it loads Town.
		/// </summary>
		public bool bEnableTutorial = true;
		
		/// <summary>
		/// The title tween is finished before the base class leaves, then the title is made fully
		/// transparent until EnterView shows it again.
		/// </summary>
		public override void LeaveView ()
		{
			iTween.Finish(this["Title"].Elements["ButtonFace"]);
			base.LeaveView ();
			this["Title"].Elements["ButtonFace"].GetComponent<exSprite>().color = new Color(1, 1, 1, 0);
		}
		
		/// <summary>
		/// After the first reveal, re-entering shows the title at full alpha straight away; the
		/// first entry schedules Reveal 0.1 seconds later instead.
		/// </summary>
		public override void EnterView ()
		{
			if(bFirstUpdate == false)
			{
				this["Title"].Elements["ButtonFace"].GetComponent<exSprite>().color = new Color(1,1,1,1);
			}
			else
			{
				After(0.1f, () => {
					Reveal();
				});
			}
			base.EnterView ();
		}
		
		public override void AfterEnterView ()
		{
			// Sets up a single column for directional navigation, with mute on top and b1 to b4
			// below it.
			SetNavGrid(new string[,]{
				{"mute"},
				{"b1"},
				{"b2"},
				{"b3"},
				{"b4"}
				});
			
			// b1 is the default only when a save exists, because its "continue" label is empty
			// otherwise.
			if(Rules.AnySlotExists())
			{
				SelectDefault("b1");
			}
			else
			{
				SelectDefault("b2");
			}
		}
		
		public override void Update()
		{
			// On the main screen, Back acts as b3 (quit); on the difficulty screen it acts as b4
			// (back to main) and selects b2. In both slot screens, Back does nothing.
			if(InputManager.GetInputDown("Back"))
			{
				if(State == MenuState.Main)
				{
					OnCommand("b3");
				}
				else if(State == MenuState.PickDifficulty)
				{
					OnCommand("b4");
					SelectDefault("b2");				
				}
			}
			else if(InputManager.GetInputDown("Accept") || InputManager.GetInputDown("Wait"))
			{
				if(CurrentlySelected == null || CurrentlySelected.SelectedCommand == null)
					return;
				
			
				// Strips both command prefixes, so "Command{nopunch}-b2" becomes "b2" and
				// "Command{nopunch}-Music" becomes "Music".
				OnCommand(CurrentlySelected.SelectedCommand.Replace("Command-", string.Empty).Replace("Command{nopunch}-", string.Empty));
				
			}
		}
		
		public void Reveal()
		{
			if(bFirstUpdate)
			{
				GameObject.Find("_UICamera").GetComponent<Camera>().backgroundColor = new Color(0.17578125f, 0.296875f, 0.4609375f);
				
				// The backdrop fades out over 1.5 seconds and the splash over 0.5 seconds,
				// revealing the camera's background colour.
				iTween.FadeTo(this["BrownBack"].Elements["ButtonFace"], 0, 1.5f);
				iTween.FadeTo(this["Splash"].Elements["ButtonFace"],0, 0.5f);
				
				SoundManager.PlayMusicNow("Into the Boggy Wastes", true);
				
				// Alpha is set to 1 before FadeFrom, so the title animates from 0 up to full;
				// ScaleFrom grows it from 0.6 over 2.5 seconds.
				this["Title"].Elements["ButtonFace"].GetComponent<exSprite>().color = new Color(1,1,1,1);
				iTween.FadeFrom(this["Title"].Elements["ButtonFace"], 0,  1.5f);
				
				iTween.ScaleFrom(this["Title"].Elements["ButtonFace"],new Vector3(0.6f, 0.6f, 1f),2.5f, false);
				
				bFirstUpdate = false;
			}
		}
		
		public void SetMainState()
		{
			(this["b1"] as ViewButtonLabel).Text = Rules.AnySlotExists() ? "continue" : string.Empty;
			(this["b2"] as ViewButtonLabel).Text = "new game";
			(this["b3"] as ViewButtonLabel).Text = "quit";
			(this["b4"] as ViewButtonLabel).Text = "credits";
			State = MenuState.Main;
		}
		
		public void SetNewSlotState()
		{
			(this["b1"] as ViewButtonLabel).Text = Rules.GameExists(0) ? "slot 1" : "<empty>";
			(this["b2"] as ViewButtonLabel).Text = Rules.GameExists(1) ? "slot 2" : "<empty>";
			(this["b3"] as ViewButtonLabel).Text = Rules.GameExists(2) ? "slot 3" : "<empty>";
			(this["b4"] as ViewButtonLabel).Text = "back";
			State = MenuState.PickSlotNew;
		}
		
		public void SetContinueSlotState()
		{
			(this["b1"] as ViewButtonLabel).Text = Rules.GameExists(0) ? "slot 1" : "<empty>";
			(this["b2"] as ViewButtonLabel).Text = Rules.GameExists(1) ? "slot 2" : "<empty>";
			(this["b3"] as ViewButtonLabel).Text = Rules.GameExists(2) ? "slot 3" : "<empty>";
			(this["b4"] as ViewButtonLabel).Text = "back";
			State = MenuState.PickSlotContinue;
		}
		
		public void SetDifficultyState()
		{
			(this["b1"] as ViewButtonLabel).Text = "easy difficulty";
			(this["b2"] as ViewButtonLabel).Text = "normal difficulty";
			(this["b3"] as ViewButtonLabel).Text = "savage difficulty";
			(this["b4"] as ViewButtonLabel).Text = "back";
			
			State = MenuState.PickDifficulty;
		}
		
		
		/// <summary>
		/// The first tap only triggers the reveal and returns false; later taps return true.
		/// </summary>
		public override bool OnBeforeTap (Vector2 FingerPos)
		{
			if(bFirstUpdate)
			{
				Reveal();
				return false;
			}
			return true;
		}
		
		public override bool AnyKeyDown ()
		{
			return true;
		}
		
		
		
		public override bool OnCommand(string Command)
		{
			// Once a transition has started, every command is ignored.
			if(bClosing == true)
				return true;
			
			if(State == MenuState.PickSlotNew)
			{
				// A slot is taken whether or not it is occupied; overwriting is confirmed later,
				// on the difficulty screen.
				if(Command == "b1")
				{
					Rules.currentGameSlot = 0;
					SetDifficultyState();	
				}
				else if(Command == "b2")
				{
					Rules.currentGameSlot = 1;
					SetDifficultyState();
				}
				else if(Command == "b3")
				{
					Rules.currentGameSlot = 2;
					SetDifficultyState();
				}
				else if(Command == "b4")
				{
					SetMainState();
				}
			}
			else if(State == MenuState.PickSlotContinue)
			{
				if(Command == "b1")
				{
					// Picking an empty slot does nothing.
					if(!Rules.GameExists(0))
						return true;
					
					Rules.currentGameSlot = 0;
					bClosing = true;
					// In the curtain callback, the loading screen starts first, then the save
					// loads, then the controller's Close runs before the Town scene loads.
					ViewEffects.CloseCurtains(()=>
					{					
						MainMenuController.Controller.bLoading = true;
						Rules.LoadGame(Rules.currentGameSlot);
						MetricsManager.LogEvent("SessionStart");
						MainMenuController.Controller.Close();
						Application.LoadLevel("Town");
					});
					
				}
				else if(Command == "b2")
				{
					if(!Rules.GameExists(1))
						return true;
					
					Rules.currentGameSlot = 1;
					bClosing = true;
					ViewEffects.CloseCurtains(()=>
					{					
						MainMenuController.Controller.bLoading = true;
						Rules.LoadGame(Rules.currentGameSlot);
						MetricsManager.LogEvent("SessionStart");
						MainMenuController.Controller.Close();
						Application.LoadLevel("Town");
					});
				}
				else if(Command == "b3")
				{
					if(!Rules.GameExists(2))
						return true;
					
					Rules.currentGameSlot = 2;
					bClosing = true;
					ViewEffects.CloseCurtains(()=>
					{					
						MainMenuController.Controller.bLoading = true;
						Rules.LoadGame(Rules.currentGameSlot);
						MetricsManager.LogEvent("SessionStart");
						MainMenuController.Controller.Close();
						Application.LoadLevel("Town");
					});
				}
				else if(Command == "b4")
				{
					SetMainState();
				}
			}
			else if(State == MenuState.PickDifficulty)
			{
				// b1, b2 and b3 store "Easy", "Hard" and "Savage"; b2, which is labelled normal,
				// stores "Hard".
				if(Command == "b1" || Command == "b2" || Command == "b3")
				{				
					// An occupied slot needs a yes from the dialog, and bClosing is set only
					// inside that callback. The method returns at once, so the dialog's callback
					// runs after OnCommand has finished.
					if(Rules.GameExists(Rules.currentGameSlot))
					{
						ViewGenericYesNo.Show("Overwrite Game", 
							"Are you sure you want to overwrite the game in slot "+(Rules.currentGameSlot + 1)+"?\n\nALL SAVE DATA IN THIS SLOT WILL BE LOST FOREVER!\n",
							() => 
						{
							bClosing = true;
							ViewEffects.CloseCurtains(()=>
							{					
								MainMenuController.Controller.bLoading = true;
								MetricsManager.LogEvent("Navigate:NewGame");
								
					
								// The saved game is reset before the Farmer class, data revision,
								// difficulty and starting kit are written.
								Rules.ResetGame();
								ClassManager.UnlockClass("Farmer");
								Rules.SetGamestateInt(DataRevision, 1);
								// CompassSize becomes 0 only on small devices that have no stored
								// value; in every other case it becomes 2, replacing any stored
								// value, for example an earlier 1.
								if(Rules.IsSmallFormFactor() && PlayerPrefs.HasKey("CompassSize") == false)
								{
									PlayerPrefs.SetInt("CompassSize", 0);
								}
								else
								{
									PlayerPrefs.SetInt("CompassSize", 2);
								}
								if(Command == "b1")
								{
									Rules.SetGamestateString("Difficulty","Easy");
								}
								if(Command == "b2")
								{
									Rules.SetGamestateString("Difficulty","Hard");
								}
								if(Command == "b3")
								{
									Rules.SetGamestateString("Difficulty","Savage");
								}
								
								PickEquipmentView.Accessory = string.Empty;
									
								PickEquipmentView.Armor = "FarmerArmor1";
								
								PickEquipmentView.Consumable = string.Empty;
								
								AdventureController._CurrentDungeon = "Tutorial1";
								
								PickEquipmentView.Weapon = "Pitchfork";
								
								
								PickClassView.SelectedClass = "Farmer";
								
								MetricsManager.LogEvent("SessionStart");
								MainMenuController.Controller.Close();
								if(bEnableTutorial)
								{
									Application.LoadLevel("Adventure");
								}
								else
								{
									Application.LoadLevel("Town");
								}
							});
						}, null);
						return true;
					}
					
					// For an empty slot, the same new-game steps run with no confirmation.
					bClosing = true;
					ViewEffects.CloseCurtains(()=>
					{					
						MainMenuController.Controller.bLoading = true;
						MetricsManager.LogEvent("Navigate:NewGame");
						
			
						Rules.ResetGame();
						ClassManager.UnlockClass("Farmer");
						Rules.SetGamestateInt(DataRevision, 1);
						
						if(Rules.IsSmallFormFactor() && PlayerPrefs.HasKey("CompassSize") == false)
						{
							PlayerPrefs.SetInt("CompassSize", 0);
						}
						else
						{
							PlayerPrefs.SetInt("CompassSize", 2);
						}
						if(Command == "b1")
						{
							Rules.SetGamestateString("Difficulty","Easy");
						}
						if(Command == "b2")
						{
							Rules.SetGamestateString("Difficulty","Hard");
						}
						if(Command == "b3")
						{
							Rules.SetGamestateString("Difficulty","Savage");
						}
						
						PickEquipmentView.Accessory = string.Empty;
							
						PickEquipmentView.Armor = "FarmerArmor1";
						
						PickEquipmentView.Consumable = string.Empty;
						
						AdventureController._CurrentDungeon = "Tutorial1";
						
						PickEquipmentView.Weapon = "Pitchfork";
						
						
						PickClassView.SelectedClass = "Farmer";
						
						MetricsManager.LogEvent("SessionStart");
						MainMenuController.Controller.Close();
						if(bEnableTutorial)
						{
							Application.LoadLevel("Adventure");
						}
						else
						{
							Application.LoadLevel("Town");
						}
					});
				}
				else if(Command == "b4")
				{
					SetMainState();
				}
			}
			else if(State == MenuState.Main)
			{
				if(Command == "b1")
				{
					// With no saves, b1 has no label and does nothing.
					if(!Rules.AnySlotExists())
						return true;
					SetContinueSlotState();			
				}
				else if(Command == "b2")
				{
					SetNewSlotState();	
				}
				else if(Command == "b3")
				{
					// Quitting calls SteamManager.Quit and then closes the curtains; the callback
					// only turns on the loading screen.
					bClosing = true;
					SteamManager.Quit();
					ViewEffects.CloseCurtains(()=>
					{					
						MainMenuController.Controller.bLoading = true;
					});
				}
				else if(Command == "b4")
				{
					ViewManager.Manager.SetView("Credits");
				}
			}
			
			// Music is checked after the state-specific branch, so the mute toggle works in every
			// state.
			if(Command == "Music")
			{
				SoundManager.GlobalSoundMute = !SoundManager.GlobalSoundMute;
				(this["mute"] as ButtonControl).Image = !SoundManager.GlobalSoundMute ? "MainMenuAltas1,music_on" : "MainMenuAltas1,music_off";
			}
			
			return true;
			
		}
		
		public override void CreateControls()
		{
			Debug.Log("IsMobile = " + Rules.IsMobile());
			
			Debug.Log("FormFactor = " + (Rules.IsSmallFormFactor() ? "Small" : "Large"));
			
			
			// Sets the title's y position: -222 on large screens and -45 on small ones.
			int y = -222;
			if(Rules.IsSmallFormFactor())
			{
				y = -45;
			}

			
			string BackdropSprite = "MainMenuAltas1,BrownBlock";
			BackdropSprite = "BaseAtlas1,Blank";
			GameObject.Find("_UICamera").GetComponent<Camera>().backgroundColor = new Color(0.17578125f, 0.296875f, 0.4609375f);
			AddControl("BrownBack", new ViewBackground(BackdropSprite, 2.0f, 1.0f));
			
			
			
			AddControl("Background", new ViewImage("MainMenuAltas1,bg 1", ViewControlAnchor.TopCenter, new Vector3(0.0f, 0.0f, 1000.0f), 1.0f, false));
		
			AddControl("Title", new ViewImage("MainMenuAltas1,title2", ViewControlAnchor.TopCenter, new Vector3(0.0f, y, 950), 0.74f, false));
			
			// The title starts fully transparent, and Reveal makes it visible.
			this["Title"].Elements["ButtonFace"].GetComponent<exSprite>().color = new Color(1,1,1,0);
			
			AddControl("Splash", new ViewImage("BaseAtlas1,Blank", ViewControlAnchor.MidCenter, new Vector3(0.0f, 0.0f, 1f), 1.0f, false));

			// The y of button n (0 to 3) is yshift + yoffset*n, giving -135, -180, -225 and -270
			// on large screens, or 50, -70, -190 and -310 on small ones.
			int yshift = 135*(-1);
			int yoffset = -45;
			if(Rules.IsSmallFormFactor())
			{
				 yshift = 50;
				 yoffset = -120;
			}
			
			AddControl("b1", new ViewButtonLabel(Rules.AnySlotExists() ? "continue" : string.Empty, ViewLabelSize.Menu, 
				ViewControlAnchor.MidCenter, new Vector3(0, yoffset*0+ yshift,500), "Command{nopunch}-b1", 0.0f));

			AddControl("b2", new ViewButtonLabel("new game", ViewLabelSize.Menu, 
				ViewControlAnchor.MidCenter, new Vector3(0, yoffset+ yshift,500), "Command{nopunch}-b2", 0.0f));
			
			AddControl("b3", new ViewButtonLabel("quit", ViewLabelSize.Menu, 
				ViewControlAnchor.MidCenter, new Vector3(0, yoffset*2+ yshift,500), "Command{nopunch}-b3", 0.0f));
			
			AddControl("b4", new ViewButtonLabel("credits", ViewLabelSize.Menu, 
				ViewControlAnchor.MidCenter, new Vector3(0, yoffset*3+ yshift,500), "Command{nopunch}-b4", 0.0f));
				
			
			AddControl("mute", new ButtonControl(!SoundManager.GlobalSoundMute ? "MainMenuAltas1,music_on" : "MainMenuAltas1,music_off", ViewControlAnchor.TopRight, new Vector3(-5, -5, 500), "Command{nopunch}-Music", 1.0f));
			// The mute button is shown at half scale on large screens and at full scale on small
			// ones.
			if(Rules.IsLargeFormFactor())
			{
				this["mute"].Elements["ButtonFace"].transform.localScale = new Vector3(0.5f,0.5f,1f);
			}
			if(Rules.IsSmallFormFactor())
			{
				this["mute"].Elements["ButtonFace"].transform.localScale = new Vector3(1,1,1);
			}
			
			
			
			this["Title"].SetNoTweenSerious();
			this["BrownBack"].SetNoTweenSerious();
			this["Splash"].SetNoTweenSerious();

		}
	}
}
