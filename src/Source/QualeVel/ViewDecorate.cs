/*
 * Runs a town decorating mode in which a controller-driven pointer pans the camera, previews the
 * selected decoration, road tile or building as a translucent ghost over footprint tiles, and
 * places it on the map. Populate rebuilds DecorationList for the current Tab, and UpdateDecoration
 * turns the Selected entry into the preview image, label and ghost footprint. MovePointer and
 * Update feed UpdateCursor and ClickCursor, which raycast under the pointer. A hit building opens
 * its pie menu through ClickBuilding; otherwise the ghost is shown, or ClickTile applies the
 * choice. Building placement and moves are handed to the PlaceBuilding view through OnCommand.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace QualeVel
{
	class ViewDecorate : View
	{
		/// <summary>
		/// Half-transparent preview sprite of the selected entry, created lazily by UpdateGhost and
		/// removed by DestroyGhost.
		/// </summary>
		GameObject Ghost = null;
		/// <summary>
		/// Controller cursor sprite whose world position drives the camera and every raycast; it
		/// stays null when no controller is connected.
		/// </summary>
		GameObject Pointer = null;
		/// <summary>
		/// Stick hint sprite parented to Pointer after three idle seconds; UnfadeCursor removes it
		/// on the next move.
		/// </summary>
		GameObject PointerButton = null;
		GameObject Hotkey = null;
		/// <summary>
		/// Tile sprites under the ghost footprint, reused by index on each UpdateGhost so they are
		/// not recreated every frame.
		/// </summary>
		List<GameObject> Highlights = new List<GameObject>();
		/// <summary>
		/// Current tab, one of "Move", "Road", "Build" or "Villagers"; Populate, ClickTile and
		/// OnUINavigate all branch on it.
		/// </summary>
		public string Tab = "Move";
		
		/// <summary>
		/// World offsets and footprint size of the ghost, read from blueprint tags in
		/// UpdateDecoration; a size of 0 on either axis means no footprint highlights.
		/// </summary>
		float ghostxoffset = 0;
		float ghostyoffset = 0;
		int ghostxsize = 0;
		int ghostysize = 0;
		
		/// <summary>
		/// Set by the first pointer move; Update uses it to choose between fading the cursor and
		/// showing the stick hint.
		/// </summary>
		public bool PointerMoved = false;
		public float TimeSinceLastPointerMove = 0;
		/// <summary>
		/// Index into DecorationList; Populate resets it to 0 and the scroll commands wrap it at
		/// both ends.
		/// </summary>
		int Selected = 0;
		
		/// <summary>
		/// Result of the last footprint check; false when any footprint cell fails Kosher().
		/// </summary>
		public bool bPlaceOk = true;
		/// <summary>
		/// Bottom-right anchor point of the picker; the scroll arrows and picker background are
		/// placed relative to it.
		/// </summary>
		float PickX = -80;
		float PickY = 100;
		
		/// <summary>
		/// Building whose pie menu is open, so ClickBuilding can skip rebuilding the menu for the
		/// same building.
		/// </summary>
		Actor CurrentMenu = null;

		public List<DecorationEntry> DecorationList = new List<DecorationEntry>();
		
		public ViewDecorate()
		{
		}
		
		/// <summary>
		/// Runs after three idle seconds. It is skipped while a pie menu is open, so the cursor
		/// stays on the menu. Otherwise it tweens the pointer's alpha and removes the ghost and
		/// footprint.
		/// </summary>
		public void FadeCursor()
		{
			if (Pointer != null && !PieMenuManager.Instance.ShowingMenu())
			{
				LeanTween.finish(Pointer);
				LeanTween.SetAlpha(Pointer, 0f);
				LeanTween.alphafrom(Pointer, 1f, 1f);
				
				DestroyGhost();
			}
		}
		
		/// <summary>
		/// Called on every pointer move: removes the idle stick hint and makes the pointer fully
		/// opaque again.
		/// </summary>
		public void UnfadeCursor()
		{
			if (PointerButton != null)
			{
				UnityEngine.Object.Destroy(PointerButton);
				PointerButton = null;
			}

			if (Pointer != null)
			{
				LeanTween.SetAlpha(Pointer, 1f);
			}
		}
		
		/// <summary>
		/// Creates the cursor once and centres it on the camera's x and y at z 10; with no
		/// controller connected no pointer exists.
		/// </summary>
		public void CreatePointer()
		{
			if (!InputManager.ControllerConnected)
			{
				return;
			}

			if (Pointer == null)
			{
				Pointer = SpriteManager.Instance. CreateSprite("TownUIAtlas1,cursor");
				Pointer.GetComponent<exSprite>().anchor = exPlane.Anchor.MidCenter;
			}

			Pointer.transform.localPosition = new Vector3(TownController.Instance.MainCamera.transform.position.x, TownController.Instance.MainCamera.transform.position.y, 10f);
		}
		
		/// <summary>
		/// Closes any open pie menu before the pointer appears, so a menu left from earlier does
		/// not stay on screen.
		/// </summary>
		public override void EnterView()
		{
			ClickBuilding(null);
			CreatePointer();
			base.EnterView();
		}
		
		/// <summary>
		/// Repositions the footprint highlights and ghost on the cell under the pointer and
		/// recomputes bPlaceOk, which is reset to true first so a cell that blocked placement
		/// earlier does not keep it blocked.
		/// </summary>
		public void UpdateGhost()
		{
			bPlaceOk = true;

			if (!InputManager.ControllerConnected)
			{
				return;
			}

			if (Pointer == null)
				return;
			if (TownController.Instance == null)
				return;
			// Projects the pointer to screen space, because CheckTileHit takes a screen point.
			Vector3 CursorScreen = TownController.Instance.MainCamera.GetComponent<Camera>().WorldToScreenPoint(Pointer.transform.position);
			Vector2i TileHit = TownController.Instance.CheckTileHit(CursorScreen);
			TownCell hoverCell = TownController.Instance.Map.GetCell(TileHit.x, TileHit.y);

			// Off-map pointer: clear the preview instead of leaving it on the last valid cell.
			if (hoverCell == null)
			{
				DestroyGhost();
				return;
			}

			int i = 0;
			if (ghostxsize > 0 && ghostysize > 0)
			{
				// One highlight per footprint cell; e.g. a 2x3 footprint gives six tiles, red
				// where Kosher() fails and green elsewhere.
				foreach (TownCell c in hoverCell.GetIsoBlock(ghostxsize, ghostysize))
				{
					if (Highlights.Count <= i)
					{
						Highlights.Add(SpriteManager.Instance.CreateSprite("TownBaseAtlas1,greentile"));
					}

					if (c.Kosher() == false)
					{
						bPlaceOk = false;
						SpriteManager.Instance.SetSprite(Highlights[i], "TownBaseAtlas1,redtile");
					}
					else
					{
						SpriteManager.Instance.SetSprite(Highlights[i], "TownBaseAtlas1,greentile");
					}

					// z -400 draws the tiles in front of the map and behind the ghost at -500.
					Highlights[i].transform.position = c.Center + new Vector3(0, 0, -400f);
					i++;
				}

				// Trims the list to the i cells used this frame, for when the footprint got
				// smaller.
				for (int n = Highlights.Count-1; n >= i; n--)
				{
					Highlights.RemoveAt(n);
				}
			}

			// Reads DecorationList[Selected], so the list must not be empty here.
			string sprite = DecorationList[Selected].Sprite;
			if (Ghost == null)
			{
				Ghost = SpriteManager.Instance.CreateSprite(sprite);
				Ghost.GetComponent<exSprite>().color = new Color(1f, 1f, 1f, 0.5f);
			}
			else
			{
				SpriteManager.Instance.SetSprite(Ghost, sprite);
			}
			
			Ghost.transform.position = hoverCell.Center + new Vector3(ghostxoffset, ghostyoffset, -500f);
		}
		
		/// <summary>
		/// Clears the ghost and all highlight tiles; it is safe to call repeatedly because each
		/// part is checked or cleared.
		/// </summary>
		public void DestroyGhost()
		{
			if (Ghost != null)
			{
				UnityEngine.Object.Destroy(Ghost);
			}
			Ghost = null;
			
			foreach(GameObject go in Highlights)
			{
				UnityEngine.Object.Destroy(go);
			}
			
			Highlights.Clear();
		}

		/// <summary>
		/// Tears down everything this view created in the scene, so no cursor, ghost or menu
		/// remains in the next view.
		/// </summary>
		public override void LeaveView()
		{
			DestroyGhost();
			ClickBuilding(null);

			if (Pointer != null)
			{
				UnityEngine.Object.Destroy(Pointer);
			}

			if (Hotkey != null)
			{
				UnityEngine.Object.Destroy(Hotkey);
			}

			Pointer = null;
			Hotkey = null;
		}
		
		/// <summary>
		/// Moves the pointer at 256 units per second in the given direction; the result is true for
		/// every direction, including unknown ones.
		/// </summary>
		public override bool Pan(string Direction)
		{
			if (Direction == "North")
			{
				MovePointer(new Vector2(0f, 256f * Time.deltaTime));
			}
			
			if (Direction == "South")
			{
				MovePointer(new Vector2(0f, -(256f * Time.deltaTime)));
			}
			
			if (Direction == "West")
			{
				MovePointer(new Vector2(256f * Time.deltaTime, 0f));
			}
			
			if (Direction == "East")
			{
				MovePointer(new Vector2(-(256f * Time.deltaTime), 0f));
			}
			return true;
		}
		
		/// <summary>
		/// Each move resets the idle timer and restores the cursor, then makes the camera follow
		/// the pointer at its own z. UpdateCursor then refreshes the hover state.
		/// </summary>
		public void MovePointer(Vector3 Delta)
		{
			PointerMoved = true;
			TimeSinceLastPointerMove = 0f;
			UnfadeCursor();

			if (!InputManager.ControllerConnected)
			{
				return;
			}

			// The controller may have connected after EnterView, so the pointer is created on the
			// first move.
			if (Pointer == null)
			{
				CreatePointer();
			}

			Pointer.transform.localPosition += Delta;
			TownController.Instance.MainCamera.transform.position = new Vector3(Pointer.transform.localPosition.x, Pointer.transform.localPosition.y, TownController.Instance.MainCamera.transform.position.z);
			UpdateCursor();
		}
		
		public override void AfterEnterView()
		{
		}

		/// <summary>
		/// Builds the sidebar, tab buttons and picker. On small form factors controls are scaled by
		/// 1.5 and the sidebar is stretched 200 units taller. Populate runs last because it needs
		/// these controls.
		/// </summary>
		public override void CreateControls()
		{
			float ScaleFactor = 1f;
			if (Rules.IsSmallFormFactor())
				ScaleFactor = 1.5f;

			AddControl("BackButton", new ButtonControl("TownUIAtlas1,button_arrow", "BaseAtlas1,cr_button_arrow_highlight", ViewControlAnchor.TopLeft, new UnityEngine.Vector3(2f, -2f, -5f), "Command-OtherBack", ScaleFactor));
			
			AddControl("TopSide", new ViewImage("TownBaseAtlas1,shop_sidebar_top", exPlane.Anchor.MidCenter, ViewControlAnchor.TopLeft, new Vector3(0,0,0), false, ScaleFactor));
			AddControl("Extender1", new ViewImage("TownUIAtlas1,storagesidebar", exPlane.Anchor.MidCenter, ViewControlAnchor.TopLeft, new Vector3(-6, -43f, 0f), false, 1f, null, false));

			if (Rules.IsSmallFormFactor())
			{
				(this["Extender1"] as ViewImage).Height += 200f;
				(this["Extender1"] as ViewImage).Elements["ButtonFace"].GetComponent<exSprite>().height += 200f;
			}

			// Bottom cap sits at y -484 normally, or 200 lower (-684) on small form factors to
			// match the taller extender.
			int bottomy = 5;
			if (Rules.IsSmallFormFactor())
				bottomy -= 200;

			AddControl("BottomSide", new ViewImage("TownBaseAtlas1,shop_sidebar_bottom", exPlane.Anchor.MidCenter, ViewControlAnchor.TopLeft, new Vector3(0, -489 + bottomy, 0)));

			AddControl("TitleBox", new BorderControl(AssetManager.NewBorder("Prefabs/ShopTitleBorder"), ViewControlAnchor.TopLeft, new UnityEngine.Vector3(250f, 50f, -150f), "topTitle", 380, 120));
			this["TitleBox"].AddChild("TitleBoxText", new ViewLabel("Decorate", ViewLabelSize.Medium, ViewControlAnchor.MidCenter, new Vector3(0, -15f, -1f), 0));
			(this["TitleBox"]["TitleBoxText"] as ViewLabel).SetBrown();
			
			// Tab buttons stack downward at y = -boty - vmod * index. For example Move, Road and
			// Build sit at -100, -220 and -340 normally, and at -150, -330 and -510 on small form
			// factors.
			int boty = 100;
			int mod = 24;

			mod = -14;
			int vmod = 120;

			if (Rules.IsSmallFormFactor())
			{
				boty = 150;
				vmod = 180;
				mod = 6;
			}

			AddControl("Button:Move", new ShopButtonControl("TownBaseAtlas1,shop_icon_house_deco", ViewControlAnchor.TopLeft, new Vector3(mod, -boty + (-vmod * 0), -10), "Command-PickTab:Move", ScaleFactor));
			AddControl("Button:Road", new ShopButtonControl("TownBaseAtlas1,shop_icon_house_road", ViewControlAnchor.TopLeft, new Vector3(mod, -boty + (-vmod * 1), -10), "Command-PickTab:Road", ScaleFactor));
			AddControl("Button:Build", new ShopButtonControl("TownBaseAtlas1,shop_icon_house", ViewControlAnchor.TopLeft, new Vector3(mod, -boty + (-vmod * 2), -10), "Command-PickTab:Build", ScaleFactor));

			// Scroll arrows are spread wider on small form factors. With PickX -80, ScrollLeft
			// sits at x -330 and ScrollRight at -130 normally, or -355 and -85 when small.
			int addLBtn = 0;
			int addRBtn = 0;
			if (Rules.IsSmallFormFactor())
			{
				addLBtn = -25;
				addRBtn = 45;
			}

			AddControl("ScrollLeft", new ButtonControl("blockhead_animation,chatarrow_dialog_arrow", ViewControlAnchor.BotRight, new Vector3(PickX - 250f + addLBtn, PickY + 30f, 0), "Command-ScrollLeft", ScaleFactor));
			(this["ScrollLeft"] as ButtonControl).Sprite.HFlip();
			AddControl("ScrollRight", new ButtonControl("blockhead_animation,chatarrow_dialog_arrow", ViewControlAnchor.BotRight, new Vector3(PickX - 50f + addRBtn, PickY + 30f, 0), "Command-ScrollRight", ScaleFactor));

			AddControl("PickBackground", new ViewImage("TownUIAtlas1,deco_bg", ViewControlAnchor.BotRight, new Vector3(PickX - 45, PickY - 50f, 55f), 0.5f));
			this["PickBackground"].AddChild("PickText", new ViewLabel("<Item>", Rules.IsSmallFormFactor() ? ViewLabelSize.Medium : ViewLabelSize.Small, ViewControlAnchor.BotCenter, new Vector3(0, 10, 0), 0));
			(this["PickBackground"]["PickText"] as ViewLabel).Font.textAlign = exSpriteFont.TextAlign.Center;

			this["PickBackground"].AddChild("PickImage", new ViewImage("TownUIAtlas1,class_farmer", ViewControlAnchor.MidCenter, new Vector3(0, -12, 0), 0.5f));
			(this["PickBackground"]["PickImage"] as ViewImage).Sprite.anchor = exPlane.Anchor.BotCenter;

			Populate();
		}

		/// <summary>
		/// East and West cycle the selection. North and South step through Move, Road and Build and
		/// stop at either end. The result is true for those four directions and false for any
		/// other.
		/// </summary>
		public override bool OnUINavigate(string Dir)
		{
			if (Dir == "East")
			{
				OnCommand("ScrollRight");
				return true;
			}

			if (Dir == "West")
			{
				OnCommand("ScrollLeft");
				return true;
			}

			if (Dir == "North")
			{
				if (Tab == "Road")
				{
					Tab = "Move";
					Populate();
					return true;
				}

				if (Tab == "Build")
				{
					Tab = "Road";
					Populate();
					return true;
				}

				return true;
			}
			
			if (Dir == "South")
			{
				if (Tab == "Move")
				{
					Tab = "Road";
					Populate();
					return true;
				}

				if (Tab == "Road")
				{
					Tab = "Build";
					Populate();
					return true;
				}

				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Handles the Accept press. The raycast runs from z -10000 along +z and keeps the building
		/// with the smallest z that also passes a pixel-perfect sprite test.
		/// </summary>
		public void ClickCursor()
		{
			Vector3 CursorScreen = TownController.Instance.MainCamera.GetComponent<Camera>().WorldToScreenPoint(Pointer.transform.position);
			
			bool blockedByBuilding = false;
			Vector3 vp = Pointer.transform.position;

			Actor useActor = null;
			float dist = 999999f;
			
			RaycastHit[] hits = Physics.RaycastAll(new Vector3(vp.x, vp.y, -10000), new Vector3(0, 0, 1));
			foreach (RaycastHit h in hits)
			{
				if (h.collider.name.Contains("tileiso"))
					blockedByBuilding = true;
				HitTestTag t = h.collider.GetComponent<HitTestTag>();
				if (t != null && t.ParentActor != null && t.ParentActor.HasPart("Building") && h.collider.GetComponent<Renderer>().enabled)
				{
					Vector3 ActorPos = t.ParentActor.pPhysics.Position;
					if (ActorPos.z < dist)
					{
						exSprite sprite = h.collider.gameObject.GetComponent<exSprite>();
						if (sprite != null && SpriteManager.PixelPerfectHitTest(new Vector2(vp.x, vp.y), sprite))
						{
							dist = t.ParentActor.pPhysics.Position.z;
							useActor = t.ParentActor;
						}
					}
				}
			}

			// A building under the cursor takes the click, and no tile is changed; its menu was
			// already opened by UpdateCursor.
			if (useActor != null)
			{
				return;
			}

			// A tile placement happens only when some hit collider's name contains "tileiso"; the
			// hit tile is found again from the screen point.
			if (blockedByBuilding)
			{
				ClickBuilding(null);
				Vector2i TileHit = TownController.Instance.CheckTileHit(CursorScreen);
				ClickTile(TileHit.x, TileHit.y);
			}
		}

		/// <summary>
		/// Hover counterpart of ClickCursor using the same raycast: over a building it opens that
		/// building's pie menu and hides the ghost, otherwise it shows the ghost for the tile.
		/// </summary>
		public void UpdateCursor()
		{
			Vector3 CursorScreen = TownController.Instance.MainCamera.GetComponent<Camera>().WorldToScreenPoint(Pointer.transform.position);

			bool blockedByBuilding = false;
			Vector3 vp = Pointer.transform.position;

			Actor useActor = null;
			float dist = 999999f;

			RaycastHit[] hits = Physics.RaycastAll(new Vector3(vp.x, vp.y, -10000), new Vector3(0, 0, 1));
			foreach (RaycastHit h in hits)
			{
				if (h.collider.name.Contains("tileiso"))
					blockedByBuilding = true;
				HitTestTag t = h.collider.GetComponent<HitTestTag>();
				if (t != null && t.ParentActor != null && t.ParentActor.HasPart("Building") && h.collider.GetComponent<Renderer>().enabled)
				{
					Vector3 ActorPos = t.ParentActor.pPhysics.Position;
					if (ActorPos.z < dist)
					{
						exSprite sprite = h.collider.gameObject.GetComponent<exSprite>();
						if (sprite != null && SpriteManager.PixelPerfectHitTest(new Vector2(vp.x, vp.y), sprite))
						{
							dist = t.ParentActor.pPhysics.Position.z;
							useActor = t.ParentActor;
						}
					}
				}
			}

			if (useActor != null)
			{
				DestroyGhost();
				ClickBuilding(useActor);
				return;
			}

			if (blockedByBuilding)
			{
				ClickBuilding(null);
				UpdateGhost();
			}
		}

		/// <summary>
		/// Runs only with a controller. After more than three idle seconds it either fades a cursor
		/// that has moved or shows the stick hint on one that has not. It also handles Accept and
		/// the scroll inputs.
		/// </summary>
		public override void Update()
		{
			if (!InputManager.ControllerConnected)
			{
				return;
			}

			TimeSinceLastPointerMove += Time.deltaTime;
			if (TimeSinceLastPointerMove > 3f)
			{
				if (PointerMoved)
				{
					FadeCursor();
					// Pushes the timer far below the threshold so the fade fires once; the next
					// MovePointer resets it to 0.
					TimeSinceLastPointerMove = -9999f;
				}
				else
				{
					if (Pointer != null)
					{
						if (PointerButton == null)
						{
							PointerButton = SpriteManager.Instance.CreateSprite("BaseAtlas1,stick_right");
							PointerButton.GetComponent<exSprite>().anchor = exPlane.Anchor.MidCenter;
							PointerButton.transform.parent = Pointer.transform;
							PointerButton.transform.localPosition = new Vector3(24, -16, -1);
							PointerButton.transform.localScale = new Vector3(0.75f, 0.75f, 1f);
							LeanTween.punchscale(PointerButton, new Vector3(1f, 1f, 1f), 1f);
						}
					}
				}
			}

			if (Pointer != null)
			{
				if (InputManager.GetInputDown("Accept"))
				{
					ClickCursor();
				}
			}

			// The triggers or Q/E cycle the selection the same way as the picker arrows.
			if (InputManager.GetInputDown("RightTrigger(H)") || Input.GetKeyDown(KeyCode.E))
			{
				OnCommand("ScrollRight");
			}

			if (InputManager.GetInputDown("LeftTrigger(H)") || Input.GetKeyDown(KeyCode.Q))
			{
				OnCommand("ScrollLeft");
			}
		}

		/// <summary>
		/// Back returns to the screen that WorldmapView.BackTo names, through the OtherBack
		/// command.
		/// </summary>
		public override bool LateUpdate()
		{
			if (InputManager.GetInputDown("Back"))
			{
				OnCommand("OtherBack");
			}
			return true;
		}

		/// <summary>
		/// Refreshes the picker and ghost for DecorationList[Selected]. The preview is drawn at
		/// 0.812 of the entry's offset and scale.
		/// </summary>
		public void UpdateDecoration()
		{
			DestroyGhost();

			(this["PickBackground"]["PickImage"] as ViewImage).SetImageNoSize(DecorationList[Selected].Sprite);
			(this["PickBackground"]["PickImage"] as ViewImage).Offset = new Vector3(0f, 0f, -1f) + 0.812f * DecorationList[Selected].Offset;
			(this["PickBackground"]["PickImage"] as ViewImage).Sprite.ppfScale = new Vector2(0.812f * DecorationList[Selected].Scale, 0.812f * DecorationList[Selected].Scale);
			
			(this["PickBackground"]["PickImage"] as ViewImage).Width = 0;
			(this["PickBackground"]["PickImage"] as ViewImage).Height = 0;

			string Text = DecorationList[Selected].Name;
			
			// Defaults for entries without blueprint tags, such as road tiles: no footprint and no
			// ghost offset.
			ghostxoffset = 0;
			ghostyoffset = 0;
			ghostxsize = 0;
			ghostysize = 0;

			if (ActorFactory.Factory.Blueprints.ContainsKey(Text))
			{
				if (ActorFactory.Factory.Blueprints[Text].HasTag("TownSize"))
				{
					// TownSize is read as "x,y"; e.g. "2,3" gives ghostxsize 2 and ghostysize 3.
					// Non-numeric parts make Convert.ToInt32 throw.
					string[] split = ActorFactory.Factory.Blueprints[Text].GetTag("TownSize", "0,0").Split(new char[] { ',' });
					ghostxsize = Convert.ToInt32(split[0]);
					ghostysize = Convert.ToInt32(split[1]);
				}

				if (ActorFactory.Factory.Blueprints[Text].HasTag("XCellOffset"))
				{
					ghostxoffset = Convert.ToInt32(ActorFactory.Factory.Blueprints[Text].GetTag("XCellOffset", "0"));
				}

				if (ActorFactory.Factory.Blueprints[Text].HasTag("YCellOffset"))
				{
					ghostyoffset = Convert.ToInt32(ActorFactory.Factory.Blueprints[Text].GetTag("YCellOffset", "0"));
				}

				if (ActorFactory.Factory.Blueprints[Text].HasTag("DisplayName"))
				{
					// The blueprint's DisplayName, when present, replaces the internal name on the
					// label; without the tag the label keeps the blueprint name.
					Text = ActorFactory.Factory.Blueprints[Text].GetTag("DisplayName", Text);
				}
			}

			(this["PickBackground"]["PickText"] as ViewLabel).Text = Text;

			UpdateGhost();
			InternalLayout();
		}

		/// <summary>
		/// Marks the pressed tab button and rebuilds DecorationList for Tab with Selected reset to
		/// 0. Each branch ends in UpdateDecoration, which reads entry 0, so the new list needs at
		/// least one entry.
		/// </summary>
		public void Populate()
		{
			(this["Button:Move"] as ShopButtonControl).SetPressed(Tab == "Move" ? true : false);
			(this["Button:Road"] as ShopButtonControl).SetPressed(Tab == "Road" ? true : false);
			(this["Button:Build"] as ShopButtonControl).SetPressed(Tab == "Build" ? true : false);
			
			if (Tab == "Move")
			{
				(this["TitleBox"]["TitleBoxText"] as ViewLabel).Text = "Decorations";

				this["ScrollLeft"].bHidden = false;
				this["ScrollRight"].bHidden = false;
				this["PickBackground"]["PickImage"].bHidden = false;
				this["PickBackground"]["PickText"].bHidden = false;
				this["PickBackground"].bHidden = false;
				
				DecorationList = new List<DecorationEntry>();
				Selected = 0;
				foreach (ActorBlueprint blueprint in ActorFactory.Factory.Blueprints.Values)
				{
					// Only blueprints that inherit Tree, Rock or Decoration are listed; the base
					// blueprints themselves and hidden or still-locked ones are skipped.
					if (blueprint.Inherits == "Tree" || blueprint.Inherits == "Rock"  || blueprint.Inherits == "Decoration" )
					{
						if (blueprint.HasTag("Hidden"))	continue;
						if (blueprint.Name == "Tree")	continue;
						if (blueprint.Name == "Rock")	continue;
						if (blueprint.Name == "Decoration")	continue;
						
						if (blueprint.HasTag("Locked") && !BuildingManager.IsBuildingUnlocked(blueprint.Name)) continue;

						Vector3 offset = new Vector3(0f, -25f, -5f);
						float scale = 1f;
						string[] array2 = blueprint.GetTag("DecorationBubbleOffset", "0,0,0").Split(new char[]
						{
							','
						});
						// The bubble offset is added to the default; e.g. DecorationBubbleOffset
						// "10,-5,0" gives (10,-30,-5).
						offset += new Vector3(Convert.ToInt32(array2[0]), Convert.ToInt32(array2[1]), Convert.ToInt32(array2[2]));
						// Invariant culture, so a value such as "1.5" parses the same under every
						// locale.
						scale = Convert.ToSingle(blueprint.GetTag("DecorationBubbleScale", "1"), NumberFormatInfo.InvariantInfo);
						
						DecorationList.Add(new DecorationEntry(blueprint.GetTag("Image_Default", string.Empty), blueprint.Name, blueprint.Name, offset, scale));
					}
				}
				UpdateDecoration();
			}

			if (Tab == "Road")
			{
				(this["TitleBox"]["TitleBoxText"] as ViewLabel).Text = "Roads and Grass";

				this["ScrollLeft"].bHidden = false;
				this["ScrollRight"].bHidden = false;
				this["PickBackground"]["PickImage"].bHidden = false;
				this["PickBackground"]["PickText"].bHidden = false;
				this["PickBackground"].bHidden = false;

				DecorationList = new List<DecorationEntry>();
				Selected = 0;

				// The loop runs over six tile characters. Each entry's Value is its index as a
				// string, e.g. "4" for Clay Path, which ClickTile maps back to its tile character.
				char[] uniqueMapping = new char[]{ '1', '2', '3', '4', '5', '6' };
				int i = 0;
				foreach(char c in uniqueMapping)
				{
					string name = "Grass";
					if (c == '1') name = "Grass A";
					if (c == '2') name = "Grass B";
					if (c == '3') name = "Grass C";
					if (c == '4') name = "Grass D";
					if (c == '5') name = "Clay Path";
					if (c == '6') name = "Stone Path";
					if (c == 'W') name = "Puddle";

					// The road preview uses the matching TownBaseAtlas1 sprite with the "_b"
					// suffix, shown at 1.5 scale.
					DecorationList.Add(new DecorationEntry(TownMap.CharToSpriteID(c).Replace("TownTileAtlas1,", "TownBaseAtlas1,") + "_b", name, i.ToString(), new Vector3(0,-24,0), 1.5f));
					i++;
				}
				
				UpdateDecoration();
			}

			if (Tab == "Build")
			{
				(this["TitleBox"]["TitleBoxText"] as ViewLabel).Text = "Buildings";

				this["ScrollLeft"].bHidden = false;
				this["ScrollRight"].bHidden = false;
				this["PickBackground"]["PickImage"].bHidden = false;
				this["PickBackground"]["PickText"].bHidden = false;
				this["PickBackground"].bHidden = false;

				DecorationList = new List<DecorationEntry>();
				Selected = 0;
				foreach(ActorBlueprint blueprint in ActorFactory.Factory.Blueprints.Values)
				{
					if (blueprint.Inherits == "Building")
					{
						if (blueprint.HasTag("Hidden")) continue;
						if (blueprint.Name == "Tree") continue;
						// Buildings without an Image_Default tag are skipped, because the ghost
						// and preview need a sprite.
						if (blueprint.GetTag("Image_Default", string.Empty) == string.Empty) continue;
						if (blueprint.HasTag("Locked") && !BuildingManager.IsBuildingUnlocked(blueprint.Name)) continue;
						
						Vector3 offset = new Vector3(0f, -25f, -5f);
						float scale = 1f;
						string[] array2 = blueprint.GetTag("DecorationBubbleOffset", "0,0,0").Split(new char[]
						{
							','
						});
						offset += new Vector3(Convert.ToInt32(array2[0]), Convert.ToInt32(array2[1]), Convert.ToInt32(array2[2]));
						scale = Convert.ToSingle(blueprint.GetTag("DecorationBubbleScale", "1"), NumberFormatInfo.InvariantInfo);
						
						DecorationList.Add(new DecorationEntry(blueprint.GetTag("Image_Default", string.Empty), blueprint.Name, blueprint.Name, offset, scale));
					}
				}
				UpdateDecoration();
			}

			if (Tab == "Villagers")
			{
				(this["DecorateTitle"] as ViewLabel).Text = "Villager Mode!";

				this["ScrollLeft"].bHidden = false;
				this["ScrollRight"].bHidden = false;
				this["PickBackground"]["PickImage"].bHidden = false;
				this["PickBackground"]["PickText"].bHidden = false;
				this["PickBackground"].bHidden = false;

				DecorationList = new List<DecorationEntry>();
				Selected = 0;
				foreach(ActorBlueprint blueprint in ActorFactory.Factory.Blueprints.Values)
				{
					if (blueprint.Inherits == "Villager")
					{
						DecorationList.Add(new DecorationEntry("BaseAtlas1,Blank", blueprint.Name, blueprint.Name, new Vector3(0f, 0f, 0f), 1f));
					}
				}
				UpdateDecoration();
			}
		}

		/// <summary>
		/// Applies the current selection to cell (x, y). The cell must exist and have a cell in
		/// direction "S", otherwise nothing happens.
		/// </summary>
		public void ClickTile(int x, int y)
		{
			TownCell selectedCell = TownController.Instance.Map.GetCell(x, y);
			if (selectedCell == null)
				return;
			if (selectedCell.GetIsoCellFromDirection("S") == null)
				return;
			
			if (Tab == "Road")
			{
				char[] mapping = new char[] { '1', '2', '3', '4', '5', '6', 'W' };
				// The entry's Value is an index into mapping; e.g. Value "4" selects '5', the Clay
				// Path tile. The index is also stored as the cell's Floor.
				int choice = Convert.ToInt32(DecorationList[Selected].Value);
				
				selectedCell.Floor = choice;
				TownController.Instance.Map.SetGroundTileAt(selectedCell.x, selectedCell.y, mapping[selectedCell.Floor]);
				string sprite = TownMap.CharToSpriteID(mapping[selectedCell.Floor]);
				
				// Repaints only this cell's quad on the town mesh, passing the atlas and sprite
				// names split from "atlas,sprite".
				Geometry.SetIsoMeshQuadTexture(TownController.Instance.TownIso, TownController.Instance.Map.Width, TownController.Instance.Map.Height, selectedCell.x, selectedCell.y, sprite.Split(new char[] { ',' })[0], sprite.Split(new char[] { ',' })[1]);
			}

			if ((Tab == "Build") || (Tab == "Move"))
			{
				bPlaceOk = true;
				// The whole footprint is checked again at click time instead of reusing bPlaceOk,
				// because the click may come without a fresh UpdateGhost.
				foreach (TownCell c in selectedCell.GetIsoBlock(ghostxsize, ghostysize))
				{
					if (c.Kosher() == false)
						bPlaceOk = false;
				}

				if (!bPlaceOk)
				{
					SoundManager.PlaySound("AbilityFail");
					ViewEffects.FloatingBannerText("Something's in the way.");
				}
				else
				{
					// A new GUID identifies the building so the PlaceBuilding command can find it
					// by ID.
					string newid = System.Guid.NewGuid().ToString();

					TownController.Instance.AddBuilding(DecorationList[Selected].Value, x, y, newid);
					OnCommand("Command:PlaceBuilding=" + newid);
				}
			}

			if (Tab == "Villagers")
			{
				TownController.Instance.AddVillager(DecorationList[Selected].Value, x, y);
				SoundManager.PlaySound("poof");
			}
		}

		/// <summary>
		/// Opens the decorate pie menu for a building, or closes all menus when Building is null.
		/// Actions come from the building's handlers for the "GetDecorateRadialActions" event; with
		/// no actions, no menu is shown.
		/// </summary>
		public void ClickBuilding (Actor Building)
		{
			if (Building == null)
			{
				CurrentMenu = null;
				PieMenuManager.Instance.CloseAll();
				return;
			}

			// Hovering the same building keeps its open menu, so the menu is not rebuilt on every
			// pointer move.
			if (CurrentMenu == Building && PieMenuManager.Instance.ShowingMenu())
				return;

			CurrentMenu = Building;


			ActorEvent e = new ActorEvent("GetDecorateRadialActions", "List", new List<RadialAction>());
			Building.FireEvent(e);

			if ((e.GetParameter("List") as List<RadialAction>).Count <= 0)
				return;

			// The PieMenu component is added on first use and anchored to the sprite of the
			// building's first bone.
			if (Building.Menu == null)
			{
				Building.GO.AddComponent<PieMenu>();
				Building.Menu = Building.GO.GetComponent<PieMenu>();
				Building.Menu.Sprite = Building.pPhysics.Skeleton.Bones[0].BoneObject.GetComponent<exSprite>();
			}
			
			Building.Menu.menuItems = new PieMenuItem[(e.GetParameter("List") as List<RadialAction>).Count];
			int i = 0;
			foreach (RadialAction r in (e.GetParameter("List") as List<RadialAction>))
			{
				Building.Menu.menuItems[i] = new PieMenuItem();
				Building.Menu.menuItems[i].command = r.Command;
				Building.Menu.menuItems[i].Input = r.Input;
				Building.Menu.menuItems[i].icon = Resources.Load(r.Icon) as Texture2D;
			
				i++;
			}

			GameObject mainCamera = GameObject.Find("Main Camera");
			Building.Menu.transform.position = Building.pPhysics.Skeleton.Bones[0].BoneObject.transform.position + new Vector3(0, 0, -200);
			Building.Menu.spacing = 22;

			Vector3 cln = mainCamera.GetComponent<Camera>().WorldToScreenPoint(Building.pPhysics.Skeleton.Bones[0].BoneObject.transform.position);
			// Nudges the menu 130 units sideways when the building is within 130 pixels of the
			// left or right screen edge, and 100 units vertically when it is above y 650 or below
			// y 100.
			if(cln.x < 130)  Building.Menu.transform.position += new Vector3(130, 0, 0);
			if(cln.x > Screen.width - 130)  Building.Menu.transform.position += new Vector3(-130, 0, 0);
			if(cln.y > 650)  Building.Menu.transform.position += new Vector3(0, -100, 0);
			if(cln.y < 100)  Building.Menu.transform.position += new Vector3(0, 100, 0);
			
			PieMenuManager.Instance.Show(Building.Menu);
		}
		
		/// <summary>
		/// Handles picker scrolling, tab picks, back, and the building commands sent from pie
		/// menus. Building commands carry the building ID after '='.
		/// </summary>
		public override bool OnCommand(string Command)
		{
			if (Command == "ScrollLeft")
			{
				Selected--;
				
				// Wraps to the last entry; e.g. with three entries, 0 becomes 2.
				if (Selected < 0)
				{
					Selected = DecorationList.Count - 1;
				}
				
				UpdateDecoration();
				return true;				
			}
			
			if (Command == "ScrollRight")
			{
				Selected++;
				
				if (Selected >= DecorationList.Count)
				{
					Selected = 0;
				}
				
				UpdateDecoration();
				return true;
			}

			if (Command.StartsWith("Command:UpgradeBuilding="))
			{
				// The text after '=' is the building ID used to look up the building.
				string ID = Command.Split(new char[] { '=' })[1];
				Actor b = TownController.Instance.FindBuildingByID(ID);
				BuildingManager.SetBuildingLevel(b.Blueprint, BuildingManager.GetBuildingLevel(b.Blueprint) + 1);
				return true;
			}
			
			if (Command.StartsWith("Command:DowngradeBuilding="))
			{
				string ID = Command.Split(new char[] { '=' })[1];
				Actor b = TownController.Instance.FindBuildingByID(ID);
				BuildingManager.SetBuildingLevel(b.Blueprint, BuildingManager.GetBuildingLevel(b.Blueprint) - 1);
				return true;
			}			

			if (Command.StartsWith("Command:MoveBuilding="))
			{
				string ID = Command.Split(new char[] { '=' })[1];
				Actor b = TownController.Instance.FindBuildingByID(ID);
				
				(ViewManager.Manager["PlaceBuilding"] as PlaceBuildingView).BuildingToPlace = b;
				(ViewManager.Manager["PlaceBuilding"] as PlaceBuildingView).Moving = true;
				ViewManager.Manager.SetView("PlaceBuilding");
				return true;
			}
			
			if (Command.StartsWith("Command:PlaceBuilding="))
			{
				string ID = Command.Split(new char[] { '=' })[1];
				Actor b = TownController.Instance.FindBuildingByID(ID);
				
				(ViewManager.Manager["PlaceBuilding"] as PlaceBuildingView).BuildingToPlace = b;
				(ViewManager.Manager["PlaceBuilding"] as PlaceBuildingView).Moving = false;
				ViewManager.Manager.SetView("PlaceBuilding");
				return true;
			}
			
			if (Command.StartsWith("PickTab"))
			{
				// The tab name follows the colon; e.g. "PickTab:Road" gives "Road".
				string Picked = Command.Split(new char[] { ':' })[1];
				Tab = Picked;
				Populate();
			}

			if (Command.StartsWith("Command:DeleteBuilding="))
			{
				string ID = Command.Split(new char[] { '=' })[1];
				Actor b = TownController.Instance.FindBuildingByID(ID);
				
				b.Destroy();
				return true;
			}
			
			if (Command == "OtherBack")
			{
				// Leaves decorate mode for the screen that WorldmapView.BackTo names.
				Manager.SetView(WorldmapView.BackTo);
				return true;
			}
			return false;
		}
	}
}
