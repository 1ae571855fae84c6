/*
 * Runs the targeting screen for an adventure ability: it shows OK/Cancel buttons and a directional
 * pad, lets the player pick a cell or direction, and highlights the cells that pick covers
 * according to Shape. EnterView resets the selection and preallocates a pool of highlight sprites
 * sized for the shape. Select then places those sprites and, for line-style shapes, records the
 * covered cells in the static SelectedSquares. Keyboard input from Update and button or tile
 * commands all go through OnCommand, and OnOk or OnDirection hand the result to the OnSelected or
 * OnSelectedDirection callbacks. LeaveView destroys the highlights and clears every callback and
 * Ability, so they must be assigned again before the next use.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QualeVel
{
	internal class ViewTargetedAbility : View
	{
		public delegate void _OnSelected (int x, int y);

		public delegate void _OnSelectedDirection (string d);

		/// <summary>
		/// Number of steps a Line, Cone or MirroredLine extends from the player; it also sizes the
		/// highlight pool for those shapes.
		/// </summary>
		public int Range = 8;
		public Actor Building;
		/// <summary>
		/// Half-width of the affected area, so one row of it spans 2 * Radius + 1 cells; the
		/// default of 2 gives a 5 x 5 square of 25 cells.
		/// </summary>
		public int Radius = 2;
		public TargetedAbilityShape Shape = TargetedAbilityShape.Square;
		public BaseAdventuringAbility Ability;

		/// <summary>
		/// Makes OnOk and OnDirection act only once per visit; EnterView and LeaveView reset it to
		/// false.
		/// </summary>
		private bool bOKFired = false;

		public _OnSelected OnSelected;
		public System.Action OnCancelled;
		public _OnSelectedDirection OnSelectedDirection;
		/// <summary>
		/// Static, so it is shared by every instance. Only the Line, Cone and MirroredLine branches
		/// of Select fill it, clearing it first each time a new direction is accepted; LeaveView
		/// does not clear it.
		/// </summary>
		public static List<Vector2i> SelectedSquares = new List<Vector2i> ();

		private List<GameObject> Highlights = new List<GameObject> ();
		/// <summary>
		/// (-1, -1) means nothing is selected; Update disables the OK button while it holds that
		/// value.
		/// </summary>
		private Vector2i Selected = new Vector2i (-1, -1);

		#region View implementation

		public override void CreateControls ()
		{
			AddControl ("OKButton", new ButtonControl ("TownUIAtlas1,placement_button_bg", ViewControlAnchor.BotLeft, new Vector2 (10f, 10f), "Command-Ok"));
			this ["OKButton"].AddChild ("YesTick", new ViewImage ("TownUIAtlas1,tick", exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3 (0, 0, -1)));
			this ["OKButton"] ["YesTick"].Elements ["ButtonFace"].name = "Command-Ok";
			AddControl ("CancelButton", new ButtonControl ("TownUIAtlas1,placement_button_bg", ViewControlAnchor.BotLeft, new Vector2 (135f, 10f), "Command-Back"));
			this ["CancelButton"].AddChild ("NoTick", new ViewImage ("TownUIAtlas1,cross", exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3 (0, 0, -1)));
			this ["CancelButton"] ["NoTick"].Elements ["ButtonFace"].name = "Command-Back";

			// Pad layout constants, all in unscaled sprite units multiplied by scale; offset_dist
			// * scale is 121 * 1.25 = 151.25.
			float scale = 1.25f;
			float offset_dist = 121;
			float offset_n = -28 * scale;
			float offset_e = 28 * scale;
			float arrow_w = 43 * scale;
			float arrow_n = 56 * scale;

			// Four copies of one quarter-circle sprite, mirrored with HFlip/VFlip, form the round
			// pad anchored at the bottom-right corner.
			AddControl ("MoveNW", new ViewImage ("AdventureUIAtlas1,directions_circle", exPlane.Anchor.MidCenter, ViewControlAnchor.BotRight, new Vector3 (-offset_dist * scale + offset_n, offset_dist * scale + offset_e, 0)));
			AddControl ("MoveNE", new ViewImage ("AdventureUIAtlas1,directions_circle", exPlane.Anchor.MidCenter, ViewControlAnchor.BotRight, new Vector3 (offset_n, offset_dist * scale + offset_e, 0)));
			this ["MoveNE"].Elements ["ButtonFace"].GetComponent<exSprite> ().HFlip ();
			AddControl ("MoveSW", new ViewImage ("AdventureUIAtlas1,directions_circle", exPlane.Anchor.MidCenter, ViewControlAnchor.BotRight, new Vector3 (-offset_dist * scale + offset_n, offset_e, 0)));
			this ["MoveSW"].Elements ["ButtonFace"].GetComponent<exSprite> ().VFlip ();
			AddControl ("MoveSE", new ViewImage ("AdventureUIAtlas1,directions_circle", exPlane.Anchor.MidCenter, ViewControlAnchor.BotRight, new Vector3 (offset_n, offset_e, 0)));
			this ["MoveSE"].Elements ["ButtonFace"].GetComponent<exSprite> ().HFlip ();
			this ["MoveSE"].Elements ["ButtonFace"].GetComponent<exSprite> ().VFlip ();

			(this ["MoveNW"] as ViewImage).SetScale (scale, scale);
			(this ["MoveNE"] as ViewImage).SetScale (scale, scale);
			(this ["MoveSW"] as ViewImage).SetScale (scale, scale);
			(this ["MoveSE"] as ViewImage).SetScale (scale, scale);

			float waitFill = 0.92f;
			// The Wait button sits at the pad's centre, and the four arrows are reparented to its
			// face so they move with it.
			AddControl ("Wait", new ButtonControl ("AdventureUIAtlas1,button_wait", ViewControlAnchor.BotRight, new Vector3 (-offset_dist * scale + offset_n + 22.5f, offset_dist * scale + offset_e - 33.5f, -1), "DownCommand-Back"));
			this ["Wait"].Elements ["ButtonFace"].GetComponent<exSprite> ().anchor = exPlane.Anchor.MidCenter;

			// This anchor position is overwritten: after reparenting, the local position puts the
			// arrow offset_dist * scale * waitFill = 121 * 1.25 * 0.92 ≈ 139.15 units from the
			// Wait button's centre.
			AddControl ("ArrowN1", new ButtonControl ("AdventureUIAtlas1,directions_arrow", ViewControlAnchor.BotRight, new Vector3 (-offset_dist * scale, offset_dist * scale + offset_dist * scale * 0.15f, -3), "DownCommand-TargetN"));
			this ["ArrowN1"].Elements ["ButtonFace"].transform.parent = this ["Wait"].Elements ["ButtonFace"].transform;
			this ["ArrowN1"].Elements ["ButtonFace"].transform.localPosition = new Vector3 (0, offset_dist * scale * waitFill, -1);
			(this ["ArrowN1"] as ButtonControl).SetScale (scale, scale);

			AddControl ("ArrowS1", new ButtonControl ("AdventureUIAtlas1,directions_arrow", ViewControlAnchor.BotRight, new Vector3 (-offset_dist * scale, offset_dist * scale, -3), "DownCommand-TargetS"));
			this ["ArrowS1"].Elements ["ButtonFace"].transform.parent = this ["Wait"].Elements ["ButtonFace"].transform;
			this ["ArrowS1"].Elements ["ButtonFace"].transform.localPosition = new Vector3 (0, -1 * offset_dist * scale * waitFill, -1);
			(this ["ArrowS1"] as ButtonControl).SetScale (scale, scale);
			// Centre anchoring makes the 180° rotation below turn the arrow in place rather than
			// swinging it around a corner.
			this ["ArrowS1"].Elements ["ButtonFace"].GetComponent<exSprite> ().anchor = exPlane.Anchor.MidCenter;
			(this ["ArrowS1"] as ButtonControl).Elements ["ButtonFace"].transform.localRotation = Quaternion.Euler (0, 0, 180);

			AddControl ("ArrowW1", new ButtonControl ("AdventureUIAtlas1,directions_arrow", ViewControlAnchor.BotRight, new Vector3 (-offset_dist * 1.8f * scale + offset_n, offset_dist * scale + offset_e, -3), "DownCommand-TargetW"));
			this ["ArrowW1"].Elements ["ButtonFace"].transform.parent = this ["Wait"].Elements ["ButtonFace"].transform;
			this ["ArrowW1"].Elements ["ButtonFace"].transform.localPosition = new Vector3 (-1 * offset_dist * scale * waitFill, 0, -1);
			(this ["ArrowW1"] as ButtonControl).SetScale (scale, scale);

			(this ["ArrowW1"] as ButtonControl).Elements ["ButtonFace"].GetComponent<exSprite> ().HFlip ();
			// The West arrow is mirrored and then rotated 90°, while East is flipped both ways and
			// rotated 90°, so one arrow sprite serves all four directions.
			this ["ArrowW1"].Elements ["ButtonFace"].GetComponent<exSprite> ().anchor = exPlane.Anchor.MidCenter;
			(this ["ArrowW1"] as ButtonControl).Elements ["ButtonFace"].transform.localRotation = Quaternion.Euler (0, 0, 90);

			AddControl ("ArrowE1", new ButtonControl ("AdventureUIAtlas1,directions_arrow", ViewControlAnchor.BotRight, new Vector3 (offset_n + offset_dist * scale * 0.15f, offset_dist * scale + offset_e, -3), "DownCommand-TargetE"));
			this ["ArrowE1"].Elements ["ButtonFace"].transform.parent = this ["Wait"].Elements ["ButtonFace"].transform;
			this ["ArrowE1"].Elements ["ButtonFace"].transform.localPosition = new Vector3 (1 * offset_dist * scale * waitFill, 0, -1);
			(this ["ArrowE1"] as ButtonControl).SetScale (scale, scale);

			(this ["ArrowE1"] as ButtonControl).Elements ["ButtonFace"].GetComponent<exSprite> ().HFlip ();
			(this ["ArrowE1"] as ButtonControl).Elements ["ButtonFace"].GetComponent<exSprite> ().VFlip ();
			this ["ArrowE1"].Elements ["ButtonFace"].GetComponent<exSprite> ().anchor = exPlane.Anchor.MidCenter;
			(this ["ArrowE1"] as ButtonControl).Elements ["ButtonFace"].transform.localRotation = Quaternion.Euler (0, 0, 90);
		}

		/// <summary>
		/// Cell shape with a selection bypasses the once-only guard: every confirm calls OnSelected
		/// again and leaves the highlight in place. For other shapes the first confirm either
		/// returns to the Dungeon view, when there is no callback or no selection, or clears the
		/// highlights before invoking the callback.
		/// </summary>
		public void OnOk ()
		{
			if (Shape == TargetedAbilityShape.Cell && OnSelected != null && !(Selected.x == -1 && Selected.y == -1)) {
				OnSelected (Selected.x, Selected.y);
				return;
			}
			if (bOKFired)
				return;
			bOKFired = true;

			if (OnSelected == null || (Selected.x == -1 && Selected.y == -1)) {
				Manager.SetView ("Dungeon");
			} else {
				ClearHighlights ();
				OnSelected (Selected.x, Selected.y);
			}
		}

		/// <summary>
		/// Fires OnSelectedDirection at most once per visit; the delegate is invoked without a null
		/// check.
		/// </summary>
		public void OnDirection (string d)
		{
			if (bOKFired)
				return;
			bOKFired = true;
			OnSelectedDirection (d);
		}

		/// <summary>
		/// Direction shape skips the enable check, so the OK button stays as OnEnabled left it.
		/// </summary>
		public override void Update ()
		{
			if (Shape != TargetedAbilityShape.Direction) {
				if (Selected.x == -1 && Selected.y == -1) {
					if (this ["OKButton"].bEnabled) {
						this ["OKButton"].Disable ();
					}
				} else {
					if (!this ["OKButton"].bEnabled) {
						this ["OKButton"].Enable ();
					}
				}
			}

			// Inputs are tested in a fixed order and the first one pressed returns at once, so at
			// most one command is handled per frame.
			if (InputManager.GetInputDown ("North")) {
				OnCommand ("TargetN");
				return;
			}
			if (InputManager.GetInputDown ("West")) {
				OnCommand ("TargetW");
				return;
			}
			if (InputManager.GetInputDown ("East")) {
				OnCommand ("TargetE");
				return;
			}
			if (InputManager.GetInputDown ("South")) {
				OnCommand ("TargetS");
				return;
			}
			if (InputManager.GetInputDown ("Wait")) {
				// Wait becomes "Target_": in Cell shape it confirms, and in the other shapes
				// OnCommand passes "_" to OnSelectedDirection.
				OnCommand ("Target_");
				return;
			}
			if (InputManager.GetInputDown ("Accept")) {
				OnCommand ("Ok");
				return;
			}
			if (InputManager.GetInputDown ("Back")) {
				OnCommand ("Cancel");
				return;
			}
		}

		/// <summary>
		/// Sprites are appended to Highlights and then indexed from 0, so the list is expected to
		/// be empty on entry; LeaveView's ClearHighlights leaves it that way.
		/// </summary>
		public override void EnterView ()
		{
			bOKFired = false;
			
			Selected = new Vector2i (-1, -1);
			if (Shape == TargetedAbilityShape.Cell) {
				// Cell shape uses a single sprite and preselects the cell east of the player; if
				// that cell is invisible or off the map, Select ignores it and nothing stays
				// selected.
				Highlights.Add (SpriteManager.Instance.CreateReusableSprite ("AdventureUIAtlas1,range_target"));
				Highlights [0].SetActive (true);
				Select (AdventureController.Controller.Player.CurrentCell.x + 1, AdventureController.Controller.Player.CurrentCell.y);
			}
			if (Shape == TargetedAbilityShape.Building || Shape == TargetedAbilityShape.Square) {
				// One sprite per cell of the square: with Radius 2 that is 5 * 5 = 25.
				for (int i = 0; i < ((Radius * 2 + 1) * (Radius * 2 + 1)); i++) {
					Highlights.Add (SpriteManager.Instance.CreateReusableSprite ("AdventureUIAtlas1,range_target"));
					Highlights [i].SetActive (false);
				}
			}
			if (Shape == TargetedAbilityShape.Cone) {
				// One row of 2 * Radius + 1 per step: Range 8 and Radius 2 give 40 sprites, enough
				// for a Cone even though it uses fewer.
				for (int i = 0; i < Range * ((Radius * 2 + 1)); i++) {
					Highlights.Add (SpriteManager.Instance.CreateReusableSprite ("AdventureUIAtlas1,range_target"));
					Highlights [i].SetActive (false);
				}
			}
			if (Shape == TargetedAbilityShape.Line) {
				for (int i = 0; i < (Radius * 2 + 1) * Range; i++) {
					Highlights.Add (SpriteManager.Instance.CreateReusableSprite ("AdventureUIAtlas1,range_target"));
					Highlights [i].SetActive (false);
				}
			}
			if (Shape == TargetedAbilityShape.MirroredLine) {
				// Twice the Line pool, because the mirrored line extends both ways from the
				// player: Range 8 and Radius 2 give 80.
				for (int i = 0; i < (Radius * 2 + 1) * Range * 2; i++) {
					Highlights.Add (SpriteManager.Instance.CreateReusableSprite ("AdventureUIAtlas1,range_target"));
					Highlights [i].SetActive (false);
				}
			}
		}

		#endregion

		public override void OnEnabled ()
		{
			base.OnEnabled ();
			// In Cell shape the Wait button shows a tick and is renamed to the "Target_" command,
			// so pressing it confirms the cell; OK starts disabled until Update sees a selection.
			if (Shape == TargetedAbilityShape.Cell) {
				SpriteManager.Instance.SetSprite ((this ["Wait"] as ButtonControl).Sprite.gameObject, "TownUIAtlas1,tick");
				this ["Wait"].Elements ["ButtonFace"].name = "DownCommand-Target_";
				this ["OKButton"].Disable ();
			} else if (Shape == TargetedAbilityShape.Direction) {
				// In Direction shape OK and Cancel are both disabled, leaving the pad as the only
				// on-screen choice.
				SpriteManager.Instance.SetSprite ((this ["Wait"] as ButtonControl).Sprite.gameObject, "TownUIAtlas1,cross");
				this ["OKButton"].Disable ();
				this ["CancelButton"].Disable ();
				this ["Wait"].Elements ["ButtonFace"].name = "DownCommand-Wait";
			} else {
				// Shape is not Cell or Direction
				foreach (ViewControl vc in Controls.Values) {
					// The pad controls are matched by ID prefix, so any control whose ID starts
					// with Wait, Move or Arrow is disabled for area shapes.
					if (vc.ID.StartsWith ("Wait") || vc.ID.StartsWith ("Move") || vc.ID.StartsWith ("Arrow")) {
						vc.Disable ();
					}
				}
			}
		}

		/// <summary>
		/// Destroys the sprites rather than deactivating them and replaces the list, so the next
		/// EnterView builds a fresh pool.
		/// </summary>
		public void ClearHighlights ()
		{
			foreach (GameObject go in Highlights) {
				GameObject.Destroy (go);
			}
			Highlights = new List<GameObject> ();
		}

		#region View implementation

		/// <summary>
		/// Clearing the callbacks and Ability here means a later visit cannot fire a handler left
		/// over from a previous ability.
		/// </summary>
		public override void LeaveView ()
		{
			ClearHighlights ();
			OnCancelled = null;
			OnSelected = null;
			OnSelectedDirection = null;
			Ability = null;
			bOKFired = false;
			base.LeaveView ();
		}

		#endregion

		#region Treat this like a view that uses commands

		public void Select (int x, int y)
		{
			// A null cell covers coordinates outside the map; invisible cells are rejected too,
			// and in both cases the previous selection is kept unchanged.
			Cell targetCell = AdventureController.Controller.CurrentMap.GetCell (x, y);
			if (targetCell == null || !targetCell.Visible) {
				return; // don't allow selection of cells that are not visible
			}
			if (Shape == TargetedAbilityShape.Cell) {
				Selected.x = x;
				Selected.y = y;
				Highlights [0].SetActive (true);
				Highlights [0].transform.position = AdventureController.Controller.CurrentMap.Cells [x, y].Center - new Vector3 (0, 24, 100);
			}
			if (Shape == TargetedAbilityShape.Building || Shape == TargetedAbilityShape.Square) {
				Selected.x = x;
				Selected.y = y;
				int index = 0;
				for (int i = x - Radius; i <= x + Radius; i++) {
					for (int j = y - Radius; j <= y + Radius; j++) {
						// The lower bounds are i > 0 and j > 0, so row and column 0 are never
						// highlighted. index counts only the sprites actually placed.
						if (i > 0 && j > 0 && i < AdventureController.Controller.CurrentMap.Width && j < AdventureController.Controller.CurrentMap.Height) {
							Highlights [index].SetActive (true);
							Highlights [index].transform.position = AdventureController.Controller.CurrentMap.Cells [i, j].Center - new Vector3 (0, 24, 100);
							index++;
						}
					}
				}
			}
			// The direction is snapped to one axis. Player at (5,5): a tap on (8,5) gives east
			// (1,0); a tap on (2,8) gives north, because dy > 0 sets Yline first and blocks the dx
			// < 0 case; a tap on (2,3) gives west, because Xline is set before the dy < 0 test; a
			// tap on (8,7) sets both and is rejected below.
			if (Shape == TargetedAbilityShape.MirroredLine) {
				int dx = x - AdventureController.Controller.Player.CurrentCell.x;
				int dy = y - AdventureController.Controller.Player.CurrentCell.y;
				int Xline = 0;
				int Yline = 0;

				if (dx > 0) {
					Xline = 1;
				}
				if (dy > 0) {
					Yline = 1;
				}
				if (dx < 0 && Yline == 0) {
					Xline = -1;
				}
				if (dy < 0 && Xline == 0) {
					Yline = -1;
				}

				// select if selecting existing tile
				if (Selected.x == ((AdventureController.Controller.Player.CurrentCell.x) + Xline) && Selected.y == ((AdventureController.Controller.Player.CurrentCell.y) + Yline)) {
					// Selected is compared before the diagonal and zero checks, so tapping again
					// toward the already-chosen side confirms the ability.
					OnOk ();
					return;
				}

				//only a single line
				if (Xline != 0 && Yline != 0) {
					return;
				}
				if (Xline == 0 && Yline == 0) {
					return;
				}

				SelectedSquares.Clear ();

				Selected.x = AdventureController.Controller.Player.CurrentCell.x + Xline;
				Selected.y = AdventureController.Controller.Player.CurrentCell.y + Yline;

				int mirroredLineSX = AdventureController.Controller.Player.CurrentCell.x + Xline;
				int mirroredLineSY = AdventureController.Controller.Player.CurrentCell.y + Yline;
				int mirroredLineMX = AdventureController.Controller.Player.CurrentCell.x - Xline;
				int mirroredLineMY = AdventureController.Controller.Player.CurrentCell.y - Yline;

				int index = 0;
				// All renderers are hidden first so that highlights from a previously chosen
				// direction vanish; only the cells placed below are shown again.
				foreach (GameObject go in Highlights) {
					go.GetComponent<Renderer>().enabled = false;
				}
				// Step i walks the S pointer outward on the chosen side and the M pointer outward
				// on the opposite side; j spreads each step across the perpendicular axis, giving
				// up to two cells per j.
				for (int i = 0; i < Range; i++) {
					for (int j = -Radius; j <= Radius; j++) {
						Cell TestCell;
						if (Yline == 0) {
							TestCell = AdventureController.Controller.CurrentMap.GetCell (mirroredLineSX, mirroredLineSY + j);
						} else {
							TestCell = AdventureController.Controller.CurrentMap.GetCell (mirroredLineSX + j, mirroredLineSY);
						}
						if (TestCell != null) {
							SelectedSquares.Add (new Vector2i (TestCell.x, TestCell.y));
							Highlights [index].SetActive (true);
							Highlights[index].GetComponent<Renderer>().enabled = true;
							Highlights[index].transform.position = TestCell.Center - new Vector3 (0, 24, 100);
							index++;
						}
						if (Yline == 0) {
							TestCell = AdventureController.Controller.CurrentMap.GetCell (mirroredLineMX, mirroredLineMY + j);
						} else {
							TestCell = AdventureController.Controller.CurrentMap.GetCell (mirroredLineMX + j, mirroredLineMY);
						}
						if (TestCell != null) {
							SelectedSquares.Add (new Vector2i (TestCell.x, TestCell.y));
							Highlights [index].SetActive (true);
							Highlights [index].GetComponent<Renderer>().enabled = true;
							Highlights [index].transform.position = TestCell.Center - new Vector3 (0, 24, 100);
							index++;
						}
					}
					mirroredLineSX += Xline;
					mirroredLineSY += Yline;
					mirroredLineMX -= Xline;
					mirroredLineMY -= Yline;
				}
			}
			// Line and Cone use the same axis snapping and confirm-on-repeat rule as the mirrored
			// line above, but extend only to one side.
			if (Shape == TargetedAbilityShape.Cone || Shape == TargetedAbilityShape.Line) {
				int dx = x - AdventureController.Controller.Player.CurrentCell.x;
				int dy = y - AdventureController.Controller.Player.CurrentCell.y;
				int Xline = 0;
				int Yline = 0;

				if (dx > 0) {
					Xline = 1;
				}
				if (dy > 0) {
					Yline = 1;
				}
				if (dx < 0 && Yline == 0) {
					Xline = -1;
				}
				if (dy < 0 && Xline == 0) {
					Yline = -1;
				}
				// select if selecting existing tile
				if (Selected.x == ((AdventureController.Controller.Player.CurrentCell.x) + Xline) && Selected.y == ((AdventureController.Controller.Player.CurrentCell.y) + Yline)) {
					OnOk ();
					return;
				}

				//only a single line
				if (Xline != 0 && Yline != 0) {
					return;
				}
				if (Xline == 0 && Yline == 0) {
					return;
				}

				SelectedSquares.Clear ();

				Selected.x = AdventureController.Controller.Player.CurrentCell.x + Xline;
				Selected.y = AdventureController.Controller.Player.CurrentCell.y + Yline;
				
				int lineX = AdventureController.Controller.Player.CurrentCell.x + Xline;
				int lineY = AdventureController.Controller.Player.CurrentCell.y + Yline;
				int index = 0;
				foreach (GameObject go in Highlights) {
					go.GetComponent<Renderer>().enabled = false;
				}
				for (int i = 0; i < Range; i++) {
					for (int j = -Radius; j <= Radius; j++) {
						Cell TestCell;
						if (Yline == 0) {
							TestCell = AdventureController.Controller.CurrentMap.GetCell (lineX, lineY + j);
						} else {
							TestCell = AdventureController.Controller.CurrentMap.GetCell (lineX + j, lineY);
						}
						// The Cone widens by one cell each side per step: step 0 covers only the
						// centre cell, step 1 covers 3 cells, and with Radius 2 and Range 4 the
						// widths are 1, 3, 5 and 5, for 14 cells in all.
						if (TestCell != null && (Shape == TargetedAbilityShape.Line || (Mathf.Abs (j) <= i))) {
							SelectedSquares.Add (new Vector2i (TestCell.x, TestCell.y));
							Highlights [index].SetActive (true);
							Highlights[index].GetComponent<Renderer>().enabled = true;
							Highlights[index].transform.position = TestCell.Center - new Vector3 (0, 24, 100);
							index++;
						}
					}
					lineX += Xline;
					lineY += Yline;
				}
			}
		}

		/// <summary>
		/// Commands are matched with Contains, so the checks run in this order: "Ok" is tested
		/// before "Cancel" or "Back", and "Tile_" before "Target".
		/// </summary>
		public override bool OnCommand (string Command)
		{
			if (Command.Contains ("Ok")) {
				OnOk ();
				return false;
			}
			if (Command.Contains ("Cancel") || Command.Contains ("Back")) {
				// An exception from OnCancelled is logged, so the switch back to the Dungeon view
				// still happens.
				try {
					if (OnCancelled != null) {
						OnCancelled ();
					}
				} catch (System.Exception e) {
					Debug.LogError ("exception cancelling targeting " + e.Message);
				}
				Manager.SetView ("Dungeon");
				return false;
			}
			if (Command.Contains ("Tile_")) {
				if (Shape == TargetedAbilityShape.Direction)
					return true;

				// "Tile_3,4" splits into the part "3,4", giving X = 3 and Y = 4.
				string part = Command.Split ('_') [1];
				int X = System.Convert.ToInt32 (part.Split (',') [0]);
				int Y = System.Convert.ToInt32 (part.Split (',') [1]);
				if (Shape == TargetedAbilityShape.Building || Shape == TargetedAbilityShape.Square) {
					// For Square and Building, tapping the current centre a second time confirms
					// instead of reselecting.
					if (Selected.x == X && Selected.y == Y) {
						OnOk ();
						return false;
					}
				}
				Select (X, Y);
				return false;
			}
			if (Command.Contains ("Target")) {
				// In Cell shape each direction moves the selection one cell, with north as y + 1;
				// Select refuses invisible cells, so the selection stays put at those.
				if (Shape == TargetedAbilityShape.Cell) {
					if (Command == ("TargetN")) {
						Select (Selected.x, Selected.y + 1);
					}
					if (Command == ("TargetS")) {
						Select (Selected.x, Selected.y - 1);
					}
					if (Command == ("TargetE")) {
						Select (Selected.x + 1, Selected.y);
					}
					if (Command == ("TargetW")) {
						Select (Selected.x - 1, Selected.y);
					}
					if (Command == ("Target_")) {
						OnOk ();
						return true;
					}
				} else {
					if (OnSelectedDirection != null) {
						// Passes the final character of the command: "TargetN" gives "N" and
						// "Target_" gives "_".
						OnSelectedDirection (Command [Command.Length - 1].ToString ());
					}
				}
			}
			if (Command.Contains ("Ability_")) {
				// Ability commands are looked up by the text after "Ability_" and forwarded to the
				// player class's ability, even while targeting is active.
				AdventureController.Controller.PlayerClass.AbilitiesByCommand [Command.Replace ("Ability_", string.Empty)].OnClicked ();
			}
			return false;
		}

		#endregion
	}
}
