/*
 * Lets the player move or place a building actor on the isometric town grid before committing it.
 * On entry, EnterView does several things: it tints the building semi-transparent, gives its first
 * bone a named box collider so it can be grabbed, and stops the original cell drawing it. It also
 * reads the footprint size from the blueprint "TownSize" tag and remembers the covered cells as
 * StartingCells. Taps, drags and UI navigation all move BuildingToPlaceLocation and call
 * HighlightCells, which paints one tile per footprint cell and sets bPlaceOK. "BuildOk" commits
 * the move only while bPlaceOK holds, and LeaveView restores the actor's look and tidies up.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

using UnityEngine;

namespace QualeVel
{
	class PlaceBuildingView : View
	{
		/// <summary>
		/// Pool of tile sprites, one per footprint cell, reused by index across HighlightCells
		/// calls instead of being recreated each time.
		/// </summary>
		List<GameObject> Highlights = new List<GameObject>();
		/// <summary>
		/// When false, LeaveView destroys any actor still held; BuildOk nulls BuildingToPlace
		/// first, so only an uncommitted placement is discarded.
		/// </summary>
		public bool Moving = false;
		public Actor BuildingToPlace;
		/// <summary>
		/// Footprint size in cells; EnterView overwrites both values from the blueprint "TownSize"
		/// tag, so 2x2 applies only before that.
		/// </summary>
		int xSize = 2;
		int ySize = 2;
		/// <summary>
		/// Anchor cell the footprint is drawn from; when null, HighlightCells removes every tile.
		/// </summary>
		TownCell BuildingToPlaceLocation = null;
		/// <summary>
		/// Cell the actor stood on at EnterView; a commit removes the actor from here, and a cancel
		/// while Moving adds it back here.
		/// </summary>
		TownCell OriginalLocation = null;
		List<Cell> HighlightedCells;
        /// <summary>
        /// Cells the building covered at its starting spot; HighlightCells treats them as free so
        /// the building never blocks its own move. LeaveView clears them.
        /// </summary>
        List<TownCell> StartingCells = new List<TownCell>();
		
		/// <summary>
		/// Set by OnDragBegin when the drag starts on the footprint or the building collider; it
		/// decides whether OnDragMove moves the building or pans the camera.
		/// </summary>
		bool bDraggingBuilding = false;
		Vector2 DragStartPosition;
		Vector2 DragBeginDelta;
		/// <summary>
		/// Result of the last HighlightCells pass; BuildOk refuses to commit while this is false.
		/// </summary>
		bool bPlaceOK = false;
		
		void ClearHighlightedCells()
		{
			foreach (GameObject g in Highlights)
			{
				GameObject.Destroy(g);
			}
			Highlights.Clear();
		}

		/// <summary>
		/// Walks the cells from GetIsoBlock(xSize, ySize) and gives each one a pooled tile,
		/// creating a sprite only when the pool is shorter than the current index. A cell fails
		/// when Kosher() is false and it is not in StartingCells. Any failure clears bPlaceOK and
		/// turns that tile red. For example, shifting a 2x2 building by one cell overlaps two of
		/// its old cells; those stay green even though the building itself occupies them.
		/// </summary>
		void HighlightCells()
		{
			// Placement is assumed valid until some cell fails the check below.
			bPlaceOK = true;

			if (BuildingToPlaceLocation != null)
			{
                int i =0;
				foreach (TownCell c in BuildingToPlaceLocation.GetIsoBlock(xSize, ySize) )
				{
					if (Highlights.Count <= i)
					{
						Highlights.Add(SpriteManager.Instance.CreateSprite("TownBaseAtlas1,greentile"));
					}
					
					if (!c.Kosher() && !StartingCells.Contains(c) )
					{
						bPlaceOK = false;
						
						SpriteManager.Instance.SetSprite(Highlights[i], "TownBaseAtlas1,redtile");
					}
					else
					{
						SpriteManager.Instance.SetSprite(Highlights[i], "TownBaseAtlas1,greentile");
					}

					Highlights[i].transform.position = c.Center + new Vector3(0, 0, -400);
					i++;
				}

                // Drops pool entries past the number of cells just drawn, so Highlights.Count
                // matches the current footprint.
                for (int j = Highlights.Count-1; j >= i; j--)
                {
                    Highlights.RemoveAt(j);
                }
			}
			else
			{
				// With no anchor cell every tile goes and bPlaceOK stays true.
				ClearHighlightedCells();
			}
		}

        /// <summary>
        /// Consumes the end of a building drag; the end of a camera-pan drag returns false so other
        /// handlers can still see it.
        /// </summary>
        public override bool OnDragEnd(Vector2 FingerPos)
        {
            if (bDraggingBuilding)
            {
                bDraggingBuilding = false;
                return true;
            }


            return false;
        }

		/// <summary>
		/// A touch jumps the building to the tapped cell. Nothing moves unless the touch hits a
		/// tile whose cell exists and has an "S" neighbour. The blueprint tags XCellOffset and
		/// YCellOffset are parsed with the invariant culture, so "1.5" reads the same in any
		/// locale; ZCellOffset must be an integer. These offsets shift the sprite from the cell
		/// centre. Highlights are redrawn only when the anchor cell actually changes. The method
		/// returns false so the touch is not consumed.
		/// </summary>
		public override bool OnFinalFingerDown(int FingerIndex, Vector2 FingerPos)
		{
			
			Vector2i H1 = TownController.Instance.CheckTileHit(FingerPos);
			if (H1 == null)
				return false;
			TownCell T1 = TownController.Instance.Map.GetCell(H1.x, H1.y);
			if (T1 == null)
				return false;
			if (T1.GetIsoCellFromDirection("S") == null)
				return false;
			
            float YCellOffset = 0;
            float XCellOffset = 0;
            int ZCellOffset = 0;
            string Offset = BuildingToPlace.GetBlueprint().GetTag("YCellOffset", string.Empty);
            if (Offset != string.Empty)
            {
                YCellOffset = (float)Convert.ToDouble(Offset, System.Globalization.CultureInfo.InvariantCulture);
            }

            Offset = BuildingToPlace.GetBlueprint().GetTag("XCellOffset", string.Empty);
            if (Offset != string.Empty)
            {
                XCellOffset = (float)Convert.ToDouble(Offset, System.Globalization.CultureInfo.InvariantCulture);
            }

            Offset = BuildingToPlace.GetBlueprint().GetTag("ZCellOffset", string.Empty);
            if (Offset != string.Empty)
            {
                ZCellOffset = Convert.ToInt32(Offset);
            }

			// Unlike OnDragMove and OnUINavigate, the z here has no -500 base; only ZCellOffset is
			// added.
			BuildingToPlace.WorldPosition = TownController.Instance.Map.GetCell(H1.x, H1.y).Center + new Vector3(XCellOffset, YCellOffset, ZCellOffset);
			
			if (BuildingToPlaceLocation != TownController.Instance.Map.GetCell(H1.x, H1.y))
			{
				BuildingToPlaceLocation = TownController.Instance.Map.GetCell(H1.x, H1.y);
				HighlightCells();
			}
                        
            return false;
		}
		
		/// <summary>
		/// Keyboard or controller "Accept" and "Back" go through the same OnCommand path as the
		/// on-screen commands.
		/// </summary>
		public override void Update()
		{
			if (InputManager.GetInputDown("Accept"))
			{
				OnCommand("BuildOk");
			}
			if (InputManager.GetInputDown("Back"))
			{
				OnCommand("BuildCancel");
			}
		}

		/// <summary>
		/// Steps the anchor one isometric cell: North maps to NW, East to NE, West to SW and South
		/// to SE, and any other value falls back to NW. It does nothing at the map edge or when
		/// there is no anchor. The building is placed at a fixed offset of (0, 8, -500) from the
		/// cell centre rather than the blueprint offsets. The method always returns true, so the
		/// navigation input is consumed.
		/// </summary>
		public override bool OnUINavigate(string Dir)
		{
			if (BuildingToPlaceLocation == null)
				return true;
			
			string Direction = "NW";
			if (Dir == "North")
				Direction = "NW";
			if (Dir == "East")
				Direction = "NE";
			if (Dir == "West")
				Direction = "SW";
			if (Dir == "South")
				Direction = "SE";
			TownCell T = BuildingToPlaceLocation.GetIsoCellFromDirection(Direction);
			if (T == null)
				return true;
			
			BuildingToPlace.WorldPosition = T.Center + new Vector3(0, 8, -500);
			BuildingToPlaceLocation = T;
			HighlightCells();
			
			return true;
		}
		
		public override bool OnDragMove(Vector2 FingerPos, Vector2 Delta)
		{
			// Pixel-to-world scale for panning. With a 768-pixel-high screen and orthographicSize
			// 384, Move is 1.0; at 1536 pixels high it is 0.5. XMove uses 1024 as its reference
			// width.
			float Move = 768.0f / Screen.height * GameObject.Find("Main Camera").GetComponent<Camera>().orthographicSize / 384.0f;
			float XMove = 1024.0f / Screen.width * GameObject.Find("Main Camera").GetComponent<Camera>().orthographicSize / 384.0f;
			
			
			// A building drag follows the finger cell by cell, using the same tag offsets as
			// OnFinalFingerDown plus -500 on z.
			if (bDraggingBuilding)
			{
				Vector2i H1 = TownController.Instance.CheckTileHit(FingerPos);
				if (H1 == null)
					return false;
				TownCell T1 = TownController.Instance.Map.GetCell(H1.x, H1.y);
				if (T1 == null)
					return false;
				if (T1.GetIsoCellFromDirection("S") == null)
					return false;

                float YCellOffset = 0;
                float XCellOffset = 0;
                int ZCellOffset = 0;
                string Offset = BuildingToPlace.GetBlueprint().GetTag("YCellOffset", string.Empty);
                if (Offset != string.Empty)
                {
                    YCellOffset = (float)Convert.ToDouble(Offset, System.Globalization.CultureInfo.InvariantCulture);
                }

                Offset = BuildingToPlace.GetBlueprint().GetTag("XCellOffset", string.Empty);
                if (Offset != string.Empty)
                {
                    XCellOffset = (float)Convert.ToDouble(Offset, System.Globalization.CultureInfo.InvariantCulture);
                }

                Offset = BuildingToPlace.GetBlueprint().GetTag("ZCellOffset", string.Empty);
                if (Offset != string.Empty)
                {
                    ZCellOffset = Convert.ToInt32(Offset);
                }

                BuildingToPlace.WorldPosition = TownController.Instance.Map.GetCell(H1.x, H1.y).Center + new Vector3(XCellOffset, YCellOffset, -500 + ZCellOffset);

                if (BuildingToPlaceLocation != TownController.Instance.Map.GetCell(H1.x, H1.y))
				{
					BuildingToPlaceLocation = TownController.Instance.Map.GetCell(H1.x, H1.y);
					HighlightCells();
				}
			}
			else
			{
				// Otherwise the camera moves opposite to the finger delta, so the map appears to
				// follow the finger.
				GameObject.Find("Main Camera").transform.position += new Vector3(-Delta.x * XMove, -Delta.y * Move, 0);
			}
			
			return false;
		}
		
		
		/// <summary>
		/// Decides whether a drag grabs the building. It first checks whether the touched tile is
		/// one of the current footprint cells. Failing that, it raycasts for the collider EnterView
		/// named "!BuildingBeingPlaced". If neither matches, OnDragMove pans the camera instead. It
		/// returns false when the touch misses the map and true otherwise.
		/// </summary>
		public override bool OnDragBegin(Vector2 FingerPos)
		{
			Vector2i H1 = TownController.Instance.CheckTileHit(FingerPos);
			if (H1 == null)
				return false;
			TownCell T1 = TownController.Instance.Map.GetCell(H1.x,H1.y);
			if (T1 == null)
				return false;
			if (T1.GetIsoCellFromDirection("S") == null)
				return false;
			
			if (H1 != null)
			{
				if (BuildingToPlaceLocation != null)
				{
					foreach (Cell C in BuildingToPlaceLocation.GetIsoBlock(xSize,ySize)  )
					{
						if (H1.x == C.x && H1.y == C.y)
						{
							// Stores the finger's screen offset from the anchor cell centre.
							DragBeginDelta = FingerPos - (Vector2)GameObject.Find("Main Camera").GetComponent<Camera>().WorldToScreenPoint(BuildingToPlaceLocation.Center);
							bDraggingBuilding = true;
							break;
						}
					}
				}
			}

			if (!bDraggingBuilding)
			{
				Vector3 V = GameObject.Find("Main Camera").GetComponent<Camera>().ScreenToWorldPoint(FingerPos);
				
				// The ray starts at z -10000 and points along +z, and RaycastAll returns every
				// collider under the touch, not just the nearest.
				foreach (RaycastHit H in Physics.RaycastAll(new Vector3(V.x, V.y, -10000), new Vector3(0, 0, 1)))
				{
					if (H.collider.name == "!BuildingBeingPlaced")
					{
						DragBeginDelta = FingerPos - (Vector2)GameObject.Find("Main Camera").GetComponent<Camera>().WorldToScreenPoint(BuildingToPlaceLocation.Center);
						bDraggingBuilding = true;
						break;
					}
				}
			}
			
			return true;
		}

		/// <summary>
		/// Prepares placement. The grey level follows GameTime: sin(((GameTime mod 2.5) / 2.5) * π)
		/// rises from 0 to 1 and back over 2.5 seconds, so the grey runs from 0.5 to 1.0. For
		/// example, GameTime 1.25 gives sin(π/2) = 1 and a grey of 1.0. Alpha stays at 0.5.
		/// </summary>
		public override void EnterView()
		{
			Vector2i v = TownController.Instance.CheckTileHit(new Vector3(Screen.width / 2, Screen.height / 2, 0));
			if (v == null)
			{
				v = new Vector2i(5,5);
			}
			if (BuildingToPlace != null)
			{
				float Alpha = ((float)0.5 + (float) Math.Sin((TownController.Instance.GetComponent<GameController>().GameTime % 2.5) / 2.5 * Math.PI) * (float)0.5);
				BuildingToPlace.Color = new Color(Alpha, Alpha, Alpha, 0.5f);
				// The first bone's object gets the name and box collider that OnDragBegin's
				// raycast looks for.
				GameObject BO = BuildingToPlace.pPhysics.Skeleton.Bones[0].BoneObject;
                BO.name = "!BuildingBeingPlaced";
                BO.AddComponent<exCollisionHelper>();
                BO.GetComponent<exCollisionHelper>().autoResizeCollision = true;
                BO.GetComponent<exCollisionHelper>().AddBoxCollider();
                BO.GetComponent<exCollisionHelper>().UpdateCollider();
			}


			// The actor's current cell must be a TownCell; that cell stops drawing the actor's
			// images until LeaveView adds them back.
			OriginalLocation = (TownCell) BuildingToPlace.CurrentCell;
			BuildingToPlaceLocation = OriginalLocation;
			OriginalLocation.RemoveActorImages(BuildingToPlace);

			// "TownSize" must read "x,y"; for example "3,2" gives xSize 3 and ySize 2. A missing
			// or malformed tag makes the conversion throw.
			string TownSize = BuildingToPlace.GetBlueprint().GetTag("TownSize", string.Empty);
			xSize = Convert.ToInt32(TownSize.Split(',')[0]);
			ySize = Convert.ToInt32(TownSize.Split(',')[1]);

            if (BuildingToPlaceLocation != null)
            {
                // Snapshot of the footprint at the starting spot, taken before any move.
                foreach (TownCell c in BuildingToPlaceLocation.GetIsoBlock(xSize, ySize))
                {
                    StartingCells.Add(c);
                }
            }
			HighlightCells();
		}
		
		/// <summary>
		/// Restores full colour and the images at OriginalLocation. Unless Moving is set, any actor
		/// still held is destroyed. Highlights and StartingCells are always cleared so the next
		/// entry starts fresh.
		/// </summary>
		public override void LeaveView()
		{
			if (BuildingToPlace != null)
			{
				BuildingToPlace.Color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
				OriginalLocation.AddActorImages(BuildingToPlace);
			}
			
			if (Moving)
			{
			}
			else
			{
				if (BuildingToPlace != null)
				{
					BuildingToPlace.Destroy();
					BuildingToPlace = null;
				}
			}
			
			ClearHighlightedCells();
            StartingCells.Clear();
		}
		
		/// <summary>
		/// For "BuildOk", a blocked footprint plays a failure sound, shows a banner and stays in
		/// the view. Otherwise the actor moves from OriginalLocation to the anchor cell, and the
		/// field is nulled so LeaveView will not destroy it. "BuildCancel" restores the colour and,
		/// when Moving, re-adds the actor at OriginalLocation. Both commands switch to "Decorate"
		/// and return true; other commands return false.
		/// </summary>
		public override bool OnCommand(string Command)
		{
			if (Command == "BuildOk")
			{
				if (!bPlaceOK)
				{
					SoundManager.PlaySound("AbilityFail");
					ViewEffects.FloatingBannerText("Something's in the way.");
					return true;
				}
				if (BuildingToPlace != null)
				{
					BuildingToPlace.Color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
				}
				
				if (BuildingToPlace != null)
				{
                    foreach (TownCell c in BuildingToPlaceLocation.GetIsoBlock(xSize, ySize))
					{
						
					}
				}
				
				
				OriginalLocation.RemoveActor(BuildingToPlace);
				BuildingToPlaceLocation.AddActor(BuildingToPlace);
				
					
				BuildingToPlace = null;
				Manager.SetView("Decorate");
				return true;
			}
			else if (Command == "BuildCancel")
			{
				if (BuildingToPlace != null)
				{
					BuildingToPlace.Color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
				}
				if (Moving)
				{
					OriginalLocation.AddActor(BuildingToPlace);
					Manager.SetView("Decorate");
				}
				else
				{
					Manager.SetView("Decorate");
				}
				return true;
			}

			return false;
		}
	}
}
