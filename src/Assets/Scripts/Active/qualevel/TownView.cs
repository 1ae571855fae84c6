/*
 * Builds the town screen's buttons and lets a game controller steer an on-screen cursor that the
 * camera follows. Pan calls MovePointer, which creates the pointer if needed, shows it, resets the
 * idle timer and sets PointerMoved. Update then turns an Accept press into a tap at the pointer's
 * screen position, or sends the selected button's command to OnCommand. After three idle seconds
 * the cursor fades if it was moved, otherwise a stick glyph is attached to it. EnterView creates
 * the pointer and LeaveView destroys it.
 */
using UnityEngine;

namespace QualeVel
{
	class TownView : View
	{
		/// <summary>
		/// Static, so the idle timer and moved flag are shared by every TownView instance and
		/// outlive view changes.
		/// </summary>
		public static float TimeSinceLastPointerMove = 0;
		public static bool PointerMoved = false;
		GameObject PointerButton;
		GameObject Pointer;
		GameObject Hotkey;		
		
		public TownView()
		{
		}
			
		public override void CreateControls ()
		{
			AddControl("MapButton", new ButtonControl("TownUIAtlas1,map",  "TownUIAtlas1,map_pressed", ViewControlAnchor.BotRight, new Vector2(-10, 10), "Command-Map"));
			this["MapButton"].EnableArrow(new Vector3(-16, 0, 0));

			if (Rules.IsSmallFormFactor())
			{
				(this["MapButton"] as ButtonControl).Elements["ButtonFace"].GetComponent<exSprite>().ppfScale = new Vector3(1.5f, 1.5f, 1);
				(this["MapButton"] as ButtonControl).Width *= 1.5f;
				(this["MapButton"] as ButtonControl).Height *= 1.5f;
			}
			
			// Buttons stack upward in steps of outerspace from bottomspace: Shop sits at y =
			// 145*4+25 = 605 and Settings at y = 25.
			int outerspace = 145;
			int bottomspace = 25;
			int leftspace = 25;
			
			AddControl("ShopButton", new TownButtonControl("TownBaseAtlas1,icon_shop",  "TownBaseAtlas1,icon_shop_highlight", ViewControlAnchor.BotLeft, new Vector3(leftspace, outerspace * 4 + bottomspace, 0), "Command-Shop", "Shop"));
			AddControl("StorageButton", new TownButtonControl("TownBaseAtlas1,icon_inventory",  "TownBaseAtlas1,icon_inventory_highlight", ViewControlAnchor.BotLeft, new Vector3(leftspace, outerspace * 3 + bottomspace, 0), "Command-Storage", "Storage"));
			AddControl("TrophyButton", new TownButtonControl("TownBaseAtlas1,icon_missives",  "TownBaseAtlas1,icon_missives_highlight", ViewControlAnchor.BotLeft, new Vector3(leftspace, outerspace * 2 + bottomspace, 0), "Command-Quests", "Quests"));
			if (Rules.IsSmallFormFactor())
			{
				// Placed over the quest button's top-right area, offset 90 instead of 80 on small
				// screens, with z -1 to draw in front of it.
				AddControl("QuestCountText", new ViewLabel("0", ViewLabelSize.Medium, ViewControlAnchor.BotLeft, new Vector3(leftspace + 90, outerspace * 2 + bottomspace + 90, -1), 0f));
			}
			else
			{
				AddControl("QuestCountText", new ViewLabel("0", ViewLabelSize.Small, ViewControlAnchor.BotLeft, new Vector3(leftspace + 80, outerspace * 2 + bottomspace + 80, -1), 0f));
			}
			AddControl("DecorateButton", new TownButtonControl("TownBaseAtlas1,icon_move",  "TownBaseAtlas1,icon_move_highlight", ViewControlAnchor.BotLeft, new Vector3(leftspace, outerspace + bottomspace, 0), "Command-Decorate", "Decoration"));
			AddControl("SettingsButton", new TownButtonControl("TownBaseAtlas1,icon_settings",  "TownBaseAtlas1,icon_settings_highlight", ViewControlAnchor.BotLeft, new Vector3(leftspace, bottomspace, 0), "Command-Settings", "Settings"));
			
			AddControl("Resources", new TownResourceControl(ViewControlAnchor.TopRight, new Vector3(0,0,0)));
		}
			
		public override void Update ()
		{
			// Returning here stops the same Accept press from also running the selected button's
			// command below.
			if (InputManager.GetInputDown("Accept") &&  PointerMoved)
			{
				var screenpoint = TownController.Instance.MainCamera.GetComponent<Camera>().WorldToScreenPoint(Pointer.transform.position);
				TownController.Instance.FingerGestures_OnTap (new Vector2(screenpoint.x, screenpoint.y));
				PointerMoved = false;
				return;
			}
			if (InputManager.GetInputDown("Accept") || InputManager.GetInputDown("Wait"))
			{
				if (CurrentlySelected==null||CurrentlySelected.SelectedCommand==null)
					return;
				// Strips either prefix, so "Command-Shop" becomes "Shop".
				OnCommand(CurrentlySelected.SelectedCommand.Replace("Command-","").Replace("Command{nopunch}-",""));
			}
			
			// Without a controller the idle timer never advances, so neither the fade nor the
			// glyph happens.
			if (!InputManager.ControllerConnected)
				return;
			
			TimeSinceLastPointerMove+=Time.deltaTime;
			
			if (TimeSinceLastPointerMove > 3)
			{
				if (PointerMoved)
				{
					// The large negative value makes the fade run once instead of every frame;
					// MovePointer sets the timer back to 0.
					FadeCursor();
					// keep kicking this backwards
					TimeSinceLastPointerMove = -9999;
				}
				else
				{
					// The null check limits the glyph to one at a time; UnfadeCursor destroys it
					// on the next move.
					if (Pointer != null && PointerButton == null)
					{
						// punch a stick glyph
						PointerButton = SpriteManager.Instance.CreateSprite("BaseAtlas1,stick_right");
						PointerButton.GetComponent<exSprite>().anchor = exPlane.Anchor.MidCenter;
						PointerButton.transform.parent = Pointer.transform;
						PointerButton.transform.localPosition = new Vector3(24, -16, -1);
						PointerButton.transform.localScale = new Vector3(0.75f, 0.75f, 1);
						LeanTween.punchscale(PointerButton, new Vector3(1,1,1), 1);
					}
				}
			}
		}

		public override bool AnyKeyDown ()
		{
			if (InputManager.GetInputDown("System"))
			{
				ViewManager.Manager.SetView("System");
			}
			
			// Always false, even after switching to the System view.
			return false;
		}
		
		#region IPannable implementation
		
		public override bool Pan (string Direction)
		{
			if (Direction == "North")
			{
				// Speed is 512 units per second; at 60 frames per second each call moves about 8.5
				// units.
				MovePointer(new Vector2 (0, 512 * Time.deltaTime));
			}
			if (Direction == "South")
			{
				MovePointer(new Vector2 (0, -(512 * Time.deltaTime)));
			}
			if (Direction == "West")
			{
				MovePointer(new Vector2 (512 * Time.deltaTime, 0));
			}
			if (Direction == "East")
			{
				MovePointer(new Vector2 (-(512 * Time.deltaTime), 0));
			}
			return true;
		}

		// faaade the pointer after 3 seconds
		
		public void FadeCursor()
		{
			// No fade while the pie menu is open, and running tweens on the pointer are finished
			// before the new alpha tween starts.
			if (Pointer != null && !PieMenuManager.Instance.ShowingMenu())
			{
				LeanTween.finish(Pointer);
				LeanTween.SetAlpha(Pointer, 0);
				LeanTween.alphafrom(Pointer, 1, 1);
			}
		}
		
		public void UnfadeCursor()
		{
			if (PointerButton != null)
			{
				// Clearing the reference lets Update create a fresh glyph after the next idle
				// period.
				Object.Destroy(PointerButton);
				PointerButton = null;
			}
			
			if (Pointer != null)
			{
				LeanTween.SetAlpha(Pointer, 1);
			}
		}
		
		/// <summary>
		/// Pan passes a Vector2, which converts to a Vector3 with z 0, so the pointer's depth is
		/// unchanged.
		/// </summary>
		public void MovePointer(Vector3 Delta)
		{
			if (!InputManager.ControllerConnected)
				return;
			
			PointerMoved = true;
			TimeSinceLastPointerMove = 0;
			UnfadeCursor();
			
			if (Pointer == null)
			{
				CreatePointer();
			}
			
			Pointer.transform.localPosition += Delta;
			// The camera follows the pointer's x and y but keeps its own z.
			TownController.Instance.MainCamera.transform.position = new Vector3(Pointer.transform.localPosition.x, Pointer.transform.localPosition.y, TownController.Instance.MainCamera.transform.position.z);
		}
		
		#endregion
		
		public override void AfterEnterView ()
		{
			bHeld = false;

			// Each row pairs a left-column button with the map button on the right, so every row
			// can reach the map.
			SetNavGrid(new string[,] {
				{ "ShopButton", "MapButton" },
				{ "StorageButton", "MapButton" },
				{ "TrophyButton", "MapButton" },
				{ "DecorateButton", "MapButton" },
				{ "SettingsButton", "MapButton" },
			});
			
			SelectDefault("ShopButton");
		}
		
		public void CreatePointer()
		{
			if (!InputManager.ControllerConnected)
				return;
			
			if (Pointer == null)
			{
				Pointer = SpriteManager.Instance.CreateSprite("TownUIAtlas1,cursor");
				Pointer.GetComponent<exSprite>().anchor = exPlane.Anchor.MidCenter;
			}
			
			// Also runs for an existing pointer, re-centering it on the camera's x and y at z 10.
			Pointer.transform.localPosition = new Vector3(TownController.Instance.MainCamera.transform.position.x, TownController.Instance.MainCamera.transform.position.y, 10);
		}
		
		public override void EnterView ()
		{
			CreatePointer();

			ViewSystem.Mode = "Town";
			WorldmapView.BackTo = "Town";
			base.EnterView ();
		}
		
		public override void LeaveView ()
		{
			if (Pointer != null)
			{
				Object.Destroy(Pointer);
			}
			if (Hotkey != null)
			{
				Object.Destroy(Hotkey);
			}
			
			// Clearing the fields makes CreatePointer build a new sprite on the next EnterView.
			Pointer = null;
			Hotkey = null;
			
			base.LeaveView ();
		}

		public override bool OnCommand (string Command)
		{
			// These are set on every command, before any of the branches below run.
			ViewSystem.Mode = "Town";
			WorldmapView.BackTo = "Town";
			
			if (Command == "Back")
			{
				ViewManager.Manager.SetView("System");
				return true;
			}
			
			if (Command == "Settings")
			{
				ViewSystem.Mode = "Town";
				ViewManager.Manager.SetView("System");
				return true;
			}
			
			if (Command == "Decorate")
			{
				Manager.SetView("Decorate");
				return true;
			}
			
			if (Command == "Storage")
			{
				Manager.SetView("Storage");
				return true;
			}
			
			if (Command == "Shop")
			{
				Manager.SetView("Shop");
				return true;
			}
			
			if (Command == "Social")
			{
				Manager.SetView("Social");
				return true;
			}
			
			if (Command == "Trophy")
			{
				// Consumed as handled without opening a view.
				return true;
			}
			
			if (Command == "Quests")
			{
				Manager.SetView("Quests");
				return true;
			}
			
			if (Command == "Map")
			{
				Manager.SetView("WorldMap");
				return true;
			}
			// Unrecognized commands return false.
			return false;
		}
	}
}
