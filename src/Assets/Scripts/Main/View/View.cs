/*
 * Base class for one UI screen. It owns a ViewPanel of named controls, a grid of control IDs used
 * for directional navigation, and the control that is currently highlighted. Callers drive it
 * through _Update and _LateUpdate each frame, through InternalEnterView and InternalLeaveView when
 * it is shown or hidden, and through InternalLayout to fit the panel to the camera. Subclasses
 * fill in the virtual hooks. Init must run first, because it creates the panel that every control
 * lookup goes through.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using QualeVel;
using System.Globalization;

namespace QualeVel
{
	public class View
	{

		/// <summary>
		/// Cells hold a control ID, a comma path to a nested child, or an "@" reference. Null or
		/// empty cells are skipped by NavSearch.
		/// </summary>
		public string[,] NavGrid;
		public ViewControl CurrentlySelected;
		public string DefaultSelect;
		public ViewPanel Panel = null;

		public GameObject Camera;
		public ViewManager Manager;
		public int nView = 0;

		public string ViewID;
		/// <summary>
		/// Grid cell of the current selection; -1 means none has been found yet.
		/// </summary>
		public int GridX = -1;
		public int GridY = -1;
		public float Depth;

		/// <summary>
		/// Seconds between auto-repeated moves once a direction has been held past HoldRate.
		/// </summary>
		public float UIRepeatRate = 0.12f;
		public float UIRepeatTimer;

		public float HoldRate = 0.75f;
		public float Hold;

		public bool bHeld;

		public float xOffset = 0;

		List<ViewAfterEntries> AfterList = new List<ViewAfterEntries>();

		/// <summary>
		/// A null camera is only logged, so the failure shows up later in InternalLayout. Only
		/// CreateControls runs here; Create runs through Recreate.
		/// </summary>
		public void Init(ViewManager _Manager, GameObject _Camera, int _n, string _ID)
		{

			if (_Camera == null)
			{

				Debug.LogError("Setting null camera!");

			}
			Panel = new ViewPanel();
			Panel.View = this;
			nView = _n;
			ViewID = _ID;
			Manager = _Manager;
			Camera = _Camera;

			CreateControls();
		}


		public void SetNavGrid(string[,] Grid)
		{
			NavGrid = Grid;
		}

		/// <summary>
		/// "@" references count as present without a check. A comma path must resolve one child at
		/// a time. A missing plain ID makes the indexer log an error and throw, and the catch turns
		/// that into false.
		/// </summary>
		public bool NavControlExists(string ID)
		{
			try
			{

				if (ID == null)
				{

					return false;
				}


				if (ID.StartsWith("@"))
				{

					return true;
				}
				ViewControl Control;
				if (ID.Contains(","))
				{

					string[] Parts = ID.Split(',');

					if (!HasChild(Parts[0]))
					{

						return false;
					}

					Control = this[Parts[0]];

					for (int i = 1; i < Parts.Length; i++)
					{

						if (!Control.HasChild(Parts[i]))
						{

							return false;
						}

						Control = Control[Parts[i]];
					}


				}
				else
				{
					Control = this[ID];
				}
				return true;
			}
			catch (Exception e)
			{
				return false;
			}
		}


		/// <summary>
		/// Steps from the start cell by (XDel, YDel), wrapping at both edges, and returns the first
		/// ID that NavControlExists accepts. For example, with an upper bound of 2 in the first
		/// dimension, a step of XDel -1 from 0 wraps to 2. A GridX of -1 also wraps to the upper
		/// bound on the first pass.
		/// </summary>
		public string NavSearch(int StartX, int StartY, int YDel, int XDel)
		{
			int iX = StartX + XDel;
			int iY = StartY + YDel;

			int n = 0;
			while (true)
			{
				n++;
				// After 20 misses, the coordinate that is not moving also advances by one each
				// step, so the search sweeps neighbouring lines instead of circling a single one.
				if (n > 20)
				{


					if (YDel == 0)
					{

						iY++;
					}
					if (XDel == 0)
					{

						iX++;
					}
				}


				if (iX < 0)
				{

					iX = NavGrid.GetUpperBound(0);
				}
				if (iY < 0)
				{

					iY = NavGrid.GetUpperBound(1);
				}
				if (iX > NavGrid.GetUpperBound(0))
				{

					iX = 0;
				}
				if (iY > NavGrid.GetUpperBound(1))
				{

					iY = 0;
				}


				if (!string.IsNullOrEmpty(NavGrid[iX, iY]))
				{
					if (NavControlExists(NavGrid[iX, iY]))
					{

						return NavGrid[iX, iY];
					}
				}


				iX += XDel;
				iY += YDel;
			}
		}

		public virtual bool OnUINavigate(string Dir)
		{

			return false;
		}

		public virtual void AfterUINavigate()
		{

		}

		/// <summary>
		/// Resetting the repeat timer here paces held-direction repeats in _LateUpdate. A subclass
		/// that returns true from OnUINavigate replaces the grid search.
		/// </summary>
		public void UINavigate(string Dir)
		{

			UIRepeatTimer = UIRepeatRate;

			if (OnUINavigate(Dir))
			{

				AfterUINavigate();
				return;
			}


			if (NavGrid == null)
			{

				return;
			}


			// The fourth argument of NavSearch is XDel, so North and West move the first grid
			// index and South and East move the second.
			if (Dir == "North")
			{

				Select(NavSearch(GridX, GridY, 0, -1));
			}


			if (Dir == "South")
			{

				Select(NavSearch(GridX, GridY, 0, 1));
			}

			if (Dir == "East")
			{

				Select(NavSearch(GridX, GridY, 1, 0));
			}


			if (Dir == "West")
			{

				Select(NavSearch(GridX, GridY, -1, 0));
			}

			AfterUINavigate();
		}


		public void SelectDefault(string ID)
		{

			DefaultSelect = ID;

			if (InputManager.ControllerConnected)
			{

				Select(DefaultSelect, false);
			}
		}

		/// <summary>
		/// When the ID appears in several cells, the last match in scan order sets GridX and GridY.
		/// </summary>
		public void Select(string ID, bool bDoSounds = true)
		{
			for (int x = 0; NavGrid != null && x <= NavGrid.GetUpperBound(0); x++)
			{
				for (int y = 0; y <= NavGrid.GetUpperBound(1); y++)
				{
					if (NavGrid[x, y] == ID)
					{

						GridX = x;
						GridY = y;
					}

				}
			}
			ViewControl C = null;

			// "@a,b" selects whatever sits at NavGrid[b, a]; for example, "@2,1" reads NavGrid[1,
			// 2]. The recursive call then resolves that cell's ID.
			if (ID.StartsWith("@"))
			{

				ID = ID.Substring(1);

				string[] C2 = ID.Split(',');

				int X = Convert.ToInt32(C2[0], CultureInfo.InvariantCulture);
				int Y = Convert.ToInt32(C2[1], CultureInfo.InvariantCulture);

				Select(NavGrid[Y, X], bDoSounds);

				return;
			}


			if (ID.Contains(","))
			{

				string[] Parts = ID.Split(',');

				if (!Controls.ContainsKey(Parts[0]))
				{

					return;
				}

				C = this[Parts[0]];

				// Path parts that are not found are skipped, so C stays on the deepest ancestor
				// that was found instead of the selection failing.
				for (int i = 1; i < Parts.Length; i++)
				{

					if (C.HasChild(Parts[i]))
					{

						C = C[Parts[i]];
					}
				}
			}
			else
			{

				if (!Controls.ContainsKey(ID))
				{

					return;
				}

				C = this[ID];
			}

			Select(C, bDoSounds);
		}

		/// <summary>
		/// Passing null clears the highlight and leaves nothing selected.
		/// </summary>
		public void Select(ViewControl Control, bool bDoSound = true)
		{

			if (CurrentlySelected != null)
			{

				CurrentlySelected.Highlight(false, bDoSound);
			}
			CurrentlySelected = Control;
			if (CurrentlySelected != null)
			{

				CurrentlySelected.Highlight(true, bDoSound);
			}
		}

		public void LayoutFancyBackground(bool bResized)
		{

			// Unless the screen was resized, an existing background is kept and nothing is
			// rebuilt.
			if (!bResized)
			{

				if (Controls.ContainsKey("F_Background"))
				{

					return;
				}
			}

			int Depth = 498;

			// World height is twice the orthographic size, and width follows from the screen's
			// aspect ratio.
			float H = ViewManager.Manager.Camera.GetComponent<Camera>().orthographicSize * 2;
			float W = H * Screen.width / Screen.height;


			// Tiles fill the span between the 184-unit margins and are stretched to fit it
			// exactly. For example, W = 1000 gives floor(632 / 82) = 7 tiles, each 632 / 7 ≈ 90.3
			// wide.
			int nWidthElements = (int)Mathf.Floor((W - 184 - 184) / 82);
			float ElementWidth = (((float)W - 184 - 184) / nWidthElements);

			int nHeightElements = (int)Mathf.Floor((H - 184 - 184) / 100);
			float ElementHeight = (((float)H - 184 - 184) / nHeightElements);

			// IDs are collected first because removing entries from the dictionary while
			// enumerating it would throw.
			List<string> Destroy = new List<string>();

			foreach (ViewControl C in Controls.Values)
			{

				if (C.ID.StartsWith("F_Background"))
				{

					Destroy.Add(C.ID);
				}
			}

			foreach (string D in Destroy)
			{

				DestroyControl(D);
			}

			AddControl("F_Background", new ViewBackground("BaseAtlas1,shop_bg_overlay", 100, 500)).Offset = new Vector3(0, 0, Depth + 10);

			AddControl("F_BackgroundULC", new ViewImage("BaseAtlas1,shop_bg_corner", ViewControlAnchor.TopLeft, new Vector3(
				0, 0, Depth
			), 1));
			((ViewImage)AddControl("F_BackgroundURC", new ViewImage("BaseAtlas1,shop_bg_corner", ViewControlAnchor.TopRight, new Vector3(
				0, 0, Depth
			), 1))).Elements["ButtonFace"].transform.Rotate(new Vector3(0, 0, 1), 270);

			// The long side sprite is rotated 90 or 270 degrees, so its sprite height is what
			// spans horizontally; that is why it is set to ElementWidth.
			for (int i = 0; i < nWidthElements; i++)
			{

				((ViewImage)AddControl("F_BackgroundTop" + i, new ViewImage("BaseAtlas1,shop_bg_side_long", ViewControlAnchor.TopLeft, new Vector3(184 + (i * ElementWidth), 0, Depth), 1))).Elements["ButtonFace"].transform.Rotate(new Vector3(0, 0, 1), 270);
				((ViewImage)this["F_BackgroundTop" + i]).Elements["ButtonFace"].GetComponent<exSprite>().customSize = true;
				((ViewImage)this["F_BackgroundTop" + i]).Elements["ButtonFace"].GetComponent<exSprite>().height = ElementWidth;
				((ViewImage)this["F_BackgroundTop" + i]).Width = ElementWidth;
				((ViewImage)this["F_BackgroundTop" + i]).Height = 176;

				((ViewImage)AddControl("F_BackgroundBot" + i, new ViewImage("BaseAtlas1,shop_bg_side_long", ViewControlAnchor.BotLeft, new Vector3(184 + (i * ElementWidth), 0, Depth), 1))).Elements["ButtonFace"].transform.Rotate(new Vector3(0, 0, 1), 90);
				((ViewImage)this["F_BackgroundBot" + i]).Elements["ButtonFace"].GetComponent<exSprite>().customSize = true;
				((ViewImage)this["F_BackgroundBot" + i]).Elements["ButtonFace"].GetComponent<exSprite>().height = ElementWidth;
				((ViewImage)this["F_BackgroundBot" + i]).Width = ElementWidth;
				((ViewImage)this["F_BackgroundBot" + i]).Height = 176;
			}


			for (int i = 0; i < nHeightElements; i++)
			{

				AddControl("F_BackgroundLeft" + i, new ViewImage("BaseAtlas1,shop_bg_side_short", ViewControlAnchor.BotLeft, new Vector3(26, 184 + (i * ElementHeight), Depth), 1));
				((ViewImage)this["F_BackgroundLeft" + i]).Elements["ButtonFace"].GetComponent<exSprite>().customSize = true;
				((ViewImage)this["F_BackgroundLeft" + i]).Elements["ButtonFace"].GetComponent<exSprite>().height = ElementHeight;
				((ViewImage)this["F_BackgroundLeft" + i]).Height = ElementHeight;

				((ViewImage)AddControl("F_BackgroundRight" + i, new ViewImage("BaseAtlas1,shop_bg_side_short", ViewControlAnchor.BotRight, new Vector3(-26, 184 + (i * ElementHeight), Depth), 1))).Elements["ButtonFace"].transform.Rotate(new Vector3(0, 0, 1), 180);
				((ViewImage)this["F_BackgroundRight" + i]).Elements["ButtonFace"].GetComponent<exSprite>().customSize = true;
				((ViewImage)this["F_BackgroundRight" + i]).Elements["ButtonFace"].GetComponent<exSprite>().height = ElementHeight;
				((ViewImage)this["F_BackgroundRight" + i]).Height = ElementHeight;
			}

			((ViewImage)AddControl("F_BackgroundLLC", new ViewImage("BaseAtlas1,shop_bg_corner", ViewControlAnchor.BotLeft, new Vector3(
				0, 0, Depth
			), 1))).Elements["ButtonFace"].transform.Rotate(new Vector3(0, 0, 1), 90);

			((ViewImage)AddControl("F_BackgroundLRC", new ViewImage("BaseAtlas1,shop_bg_corner", ViewControlAnchor.BotRight, new Vector3(
				0, 0, Depth
			), 1))).Elements["ButtonFace"].transform.Rotate(new Vector3(0, 0, 1), 180);

			// The new pieces are only enabled here when this view is the current one.
			if (ViewManager.Manager.CurrentView == this)
			{

				EnableFancyBackground();
			}

		}

		public void EnableFancyBackground()
		{

			foreach (ViewControl C in Controls.Values)
			{

				if (C.ID.StartsWith("F_Background"))
				{

					C.Enable();
				}
			}
		}
		/// <summary>
		/// Clears the panel first, then rebuilds in a fixed order: controls, Create, the OnRecreate
		/// hook, and finally layout.
		/// </summary>
		public void Recreate()
		{
			Panel.Clear();
			CreateControls();
			Create();
			OnRecreate();
			InternalLayout();
		}

		public virtual void OnRecreate()
		{

		}

		public virtual void CreateControls()
		{

		}
		public bool bActive { get { return Manager.CurrentView == this; } }

		public virtual void OnWheel(float Amount)
		{

		}

		/// <summary>
		/// A missing key is logged with its name and then rethrown to the caller.
		/// </summary>
		public ViewControl this[string s]
		{
			get
			{
				try
				{
					return Panel.Controls[s];
				}
				catch (Exception e)
				{
					Debug.LogError(s + " not found!: " + e.ToString());
					throw;
				}
			}
		}

		public virtual bool OnMove(string Direction)
		{
			return true;
		}

		public bool HasChild(string s)
		{
			return Panel.Controls.ContainsKey(s);
		}

		/// <summary>
		/// Throws if the key is missing, and returns null if the control is not of type T.
		/// </summary>
		public T GetChild<T>(string s) where T : ViewControl
		{
			return Controls[s] as T;
		}

		public Dictionary<string, ViewControl> Controls { get { return Panel.Controls; } }

		public virtual void Create()
		{
		}
		public virtual void Update()
		{

		}

		public virtual bool LateUpdate()
		{

			return true;
		}

		/// <summary>
		/// Queues Action to run after Time seconds, counted down by _Update with frame delta time.
		/// </summary>
		public void After(float Time, Action Action)
		{

			ViewAfterEntries Entry = new ViewAfterEntries();
			Entry.Time = Time;
			Entry.Action = Action; AfterList.Add(Entry);
		}

		public void _Update(bool bDoAfters = true)
		{

			// The subclass Update runs before every control's own update.
			Update();

			foreach (ViewControl C in Panel.Controls.Values)
			{

				C._Update();
			}

			if (bDoAfters)
			{

				// Every pending entry counts down first, so time passes for all of them even when
				// one fires.
				foreach (ViewAfterEntries P in AfterList)
				{
					P.Time -= Time.deltaTime;
				}

				// At most one expired entry runs and is removed per frame, and the break ends the
				// loop right after the removal. When two entries expire together, the second runs
				// on the next frame. An entry is still removed when its action throws.
				foreach (ViewAfterEntries P in AfterList)
				{
					if (P.Time <= 0)
					{
						if (P.Action != null)
						{
							try
							{
								P.Action();
							}
							catch (Exception E)
							{
								Debug.LogError("Exception execution dungeon after event: " + E.ToString());
							}
						}
						AfterList.Remove(P);
						break;
					}
				}
			}

			// Pan is polled every frame, so it keeps firing for as long as the input is held.
			if (InputManager.GetInput("Pan North"))
			{
				Pan("North");
			}
			if (InputManager.GetInput("Pan South"))
			{
				Pan("South");
			}
			if (InputManager.GetInput("Pan West"))
			{
				Pan("West");
			}
			if (InputManager.GetInput("Pan East"))
			{
				Pan("East");
			}

		}

		public void _LateUpdate()
		{

			// A subclass returns false from LateUpdate to turn off keyboard and controller
			// navigation for the frame.
			if (!LateUpdate())
			{
				return;
			}
			bHeld = false;
			// Hold counts down only while some direction is held, and it resets to HoldRate as
			// soon as none is.
			if (InputManager.GetInput("North") || InputManager.GetInput("South") || InputManager.GetInput("East") || InputManager.GetInput("West"))
			{

				Hold -= Time.deltaTime;
			}
			else
			{
				Hold = HoldRate;
			}

			if (UIRepeatTimer > 0)
			{

				UIRepeatTimer -= Time.deltaTime;
			}

			// A fresh press always moves. For example, when North is held, a move fires at once;
			// from 0.75 s on, Hold is at or below zero, so a move fires each time the 0.12 s timer
			// reset by UINavigate runs out.
			if (InputManager.GetInputDown("North") || (UIRepeatTimer <= 0 && Hold <= 0 && InputManager.GetInput("North")))
			{

				UINavigate("North");
			}

			if (InputManager.GetInputDown("South") || (UIRepeatTimer <= 0 && Hold <= 0 && InputManager.GetInput("South")))
			{

				UINavigate("South");
			}

			if (InputManager.GetInputDown("East") || (UIRepeatTimer <= 0 && Hold <= 0 && InputManager.GetInput("East")))
			{

				UINavigate("East");
			}

			if (InputManager.GetInputDown("West") || (UIRepeatTimer <= 0 && Hold <= 0 && InputManager.GetInput("West")))
			{

				UINavigate("West");
			}
		}

		public void _Pan(string Direction)
		{

			if (Pan(Direction))
			{

				return;
			}


		}

		public virtual bool Pan(string Direction)
		{
			return false;
		}


		/// <summary>
		/// Every control gets the key event whatever it returns; only the view's own AnyKeyDown
		/// decides the result.
		/// </summary>
		public bool _AnyKeyDown()
		{

			foreach (ViewControl C in Controls.Values)
			{

				C._AnyKeyDown();
			}

			return AnyKeyDown();
		}


		public virtual bool AnyKeyDown()
		{

			return false;
		}


		public virtual void ViewLayout(bool bResized)
		{

		}

		/// <summary>
		/// Null panel or camera is only logged before use.
		/// </summary>
		public void InternalLayout(bool bResized = false)
		{

			if (Panel == null)
			{

				Debug.LogError("NULL PANEL");
			}

			if (Camera == null)
			{

				Debug.LogError("NULL CAMERA");
			}



			Panel.Anchor = ViewControlAnchor.MidCenter;


			// The panel is centred on the camera, shifted by xOffset, and placed at this view's
			// Depth.
			float xPos = 0;
			xPos = Camera.transform.position.x;
			float yPos = 0;
			yPos = Camera.transform.position.y;

			xPos += xOffset;

			Panel.Position = new Vector3(xPos, yPos, Depth);
			// Width and height are the world distance between opposite screen corners, so the
			// panel covers exactly what the camera shows. They are set before ViewLayout so a
			// subclass lays out against the current size.
			Panel.Width = Camera.GetComponent<Camera>().ScreenToWorldPoint(new Vector3(Screen.width, 0, 0)).x - Camera.GetComponent<Camera>().ScreenToWorldPoint(new Vector3(0, 0, 0)).x;
			Panel.Height = Camera.GetComponent<Camera>().ScreenToWorldPoint(new Vector3(0, Screen.height, 0)).y - Camera.GetComponent<Camera>().ScreenToWorldPoint(new Vector3(0, 0, 0)).y;

			ViewLayout(bResized);

			Panel.InternalLayout();
		}

		/// <summary>
		/// The dictionary indexer throws if the ID is not present. The entry is removed from the
		/// dictionary before the control is disabled and cleared.
		/// </summary>
		public void DestroyControl(string ID)
		{

			ViewControl Control = Panel.Controls[ID];
			Panel.Controls.Remove(ID);
			Control.Disable();
			Control.Clear();
		}

		public ViewControl AddControl(string ID, ViewControl Control)
		{

			return Panel.AddChild(ID, Control);
		}
		public virtual void OnEnabled()
		{
		}

		/// <summary>
		/// EnterView runs before the panel is enabled, while OnEnabled, each control's AfterEnabled
		/// and AfterEnterView run after it.
		/// </summary>
		public void InternalEnterView()
		{
			EnterView();
			Panel.Enable();

			OnEnabled();

			foreach (ViewControl C in Controls.Values)
			{

				C.AfterEnabled();
			}

			AfterEnterView();
		}

		public virtual void AfterEnterView()
		{

		}

		public virtual void EnterView()
		{

		}


		public void InternalLeaveView()
		{
			// The highlight is removed silently, and any exception it throws is swallowed so that
			// leaving the view always goes ahead.
			if (CurrentlySelected != null)
			{

				try
				{
					CurrentlySelected.Highlight(false, false);
				}
				catch (Exception e)
				{

				}
			}

			CurrentlySelected = null;

			Panel.Disable();
			LeaveView();
		}
		public virtual void LeaveView()
		{

		}


		public virtual bool OnDragBegin(Vector2 FingerPos)
		{

			return false;
		}

		public virtual bool OnDragEnd(Vector2 FingerPos)
		{

			return false;
		}

		public virtual bool OnDragMove(Vector2 FingerPos, Vector2 Delta)
		{

			return false;
		}

		public virtual bool OnFinalFingerDown(int FingerIndex, Vector2 FingerPos)
		{

			return false;
		}

		public virtual bool OnFingerDown(int FingerIndex, Vector2 FingerPos)
		{

			return false;
		}

		public virtual bool OnFingerUp(int fingerIndex, Vector2 fingerPos, float timeHeldDown)
		{

			return false;
		}

		/// <summary>
		/// Unlike the other input hooks, this one returns true by default.
		/// </summary>
		public virtual bool OnBeforeTap(Vector2 FingerPos)
		{

			return true;
		}

		public virtual void OnSwipe(string Command, FingerGestures.SwipeDirection direction, float velocity)
		{



		}

		public virtual bool OnTap(Vector2 FingerPos)
		{

			return false;
		}

		/// <summary>
		/// Offers the command to each control in turn, and stops at the first control that handles
		/// it.
		/// </summary>
		public bool ControlOnCommand(string Command)
		{

			if (Panel != null)
			{

				if (Controls != null)
				{
					foreach (ViewControl C in Controls.Values)
					{

						if (C.ControlOnCommand(Command))
						{

							return true;
						}
					}
				}
			}

			return false;
		}
		public virtual bool OnCommand(string Command)
		{

			return false;
		}
	}

	/// <summary>
	/// One pending action queued by View.After. Time is the number of seconds left, and it can go
	/// negative before the action runs.
	/// </summary>
	public class ViewAfterEntries
	{

		public float Time;
		public Action Action;

	}
}
