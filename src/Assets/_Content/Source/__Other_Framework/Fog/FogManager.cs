/*
 * Builds and updates map-sized fog meshes whose per-vertex alpha hides or dims the dungeon.
 * FogManager.CreateFogObject makes one plane per layer with world-space vertices, and its static
 * calls fan out to every layer. Darkness layers add and subtract light around Lit-tagged actors as
 * they move, fog-of-war layers keep vertices revealed once their cell is seen, and cloud layers
 * scroll their texture. Layers edit a cached colors array and assign it back, since Unity's
 * mesh.colors returns a copy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QualeVel.Parts
{
	/// <summary>
	/// Inclusive vertex-index bounds of a region to repaint; the constructor takes left, right,
	/// bottom and top in that order.
	/// </summary>
	public struct FogRect
	{
		public FogRect(int l, int r, int b, int t)
		{
			this.left = l;
			this.right = r;
			this.bottom = b;
			this.top = t;
		}
		public int left;
		public int right;
		public int top;
		public int bottom;
	}

	public class FogLayer
	{
		public FogLayer()
		{
		}
		
		public virtual void OnCreate()
		{
			
		}
		public virtual void Destroy()
		{
			UnityEngine.Object.Destroy(this.FogObject);
		}
		public virtual void ObjectRemoved(Actor A)
		{
			
		}
		public virtual void FrameUpdate()
		{
			
		}
		public virtual void CellVisChange(int x, int y, bool Vis)
		{
			
		}
		public virtual void BeginLevel()
		{
			
		}
		/// <summary>
		/// Border pads the map size on each axis before multiplying by 5 into the QW and QH quad
		/// counts. Verticies holds world-space positions indexed x + y * (QW + 1).
		/// </summary>
		public int Border;
		public int QW;
		public int QH;
		public float Size;
		public GameObject FogObject;
		public Mesh FogMesh;
		public Vector2 Offset;
		public Vector3[] Verticies;
	}
	public class ColoredFogLayer : FogLayer
	{
		public Color[] colors;
		public Color[] targetcolors;
		public ColoredFogLayer()
		{
		}
		
		/// <summary>
		/// Writes a 4×4 block of target colors, jittering alpha by Rules.Random(-5, 5) / 50, so a
		/// roll of 5 adds 0.1. Here x is a vertex column used directly, while y steps four rows of
		/// QW + 1 at a time.
		/// </summary>
		public void SetFogVertexTargetColor(int x, int y, float a)
		{
			for (int i = 0; i < 4; i++)
			{
				for (int j = 0; j < 4; j++)
				{
					float a2 = Mathf.Clamp(a + Rules.Random(-5, 5) / 50f, 0f, 1f);
					this.targetcolors[x + i + (y + j) * (this.QW + 1) * 4] = new Color(1f, 1f, 1f, a2);
				}
			}
		}
		
		/// <summary>
		/// Fills the same 4×4 block in the live colors, but x and y are multiplied by 4 and the
		/// jitter is a quarter as large (roll / 200).
		/// </summary>
		public void SetFogVertexColor(int x, int y, float a)
		{
			for (int i = 0; i < 4; i++)
			{
				for (int j = 0; j < 4; j++)
				{
					float a2 = Mathf.Clamp(a + Rules.Random(-5, 5) / 200f, 0f, 1f);
					this.colors[x * 4 + i + (y * 4 + j) * (this.QW + 1)] = new Color(1f, 1f, 1f, a2);
				}
			}
		}
	}
	public class CloudLayer  : FogLayer
	{
		public CloudLayer()
		{
		}
		/// <summary>
		/// Scrolls the texture 0.02 UV per second on both axes, scaled by frame time.
		/// </summary>
		public override void FrameUpdate()
		{
			if(this.FogObject != null)
			{
				this.FogObject.GetComponent<MeshRenderer>().material.mainTextureOffset += new Vector2(0.02f*Time.deltaTime,0.02f*Time.deltaTime);
			}
		}
	}

	public class DarknessLayer : ColoredFogLayer
	{
		public DarknessLayer()
		{
		}
		/// <summary>
		/// Creates one light value per mesh vertex, starting at the 0.45 ambient level.
		/// </summary>
		public override void OnCreate ()
		{
			this.LightValue = new float[this.FogObject.GetComponent<MeshFilter>().mesh.colors.Length];
			this.ClearLight();
		}
		
		/// <summary>
		/// Stores the position and cell of each lit actor when its light was last added, keyed by
		/// iID, so that exact light can be subtracted later.
		/// </summary>
		Dictionary<long, Vector3> LastPositions = new Dictionary<long, Vector3>();
		Dictionary<long, Vector2i> LastCellPositions = new Dictionary<long, Vector2i>();
		public override void ObjectRemoved(Actor A)
		{
			if(this.LastPositions.ContainsKey(A.iID))
			{
				this.RemoveObjectLight(A, this.LastPositions[A.iID], this.LastCellPositions[A.iID]);
				this.LastPositions.Remove(A.iID);
				this.LastCellPositions.Remove(A.iID);
			}
		}
		void RemoveObjectLight(Actor A, Vector3 Position, Vector2i CPos)
		{
			this.AddObjectLight(A, Position, CPos, -1.0f);
		}
		/// <summary>
		/// Adds Mul times a linear falloff to each vertex in a box around the actor's cell. With
		/// Border 18, cell (2,3) maps to vertex (44,51). A Lit tag of 0.5 gives num 9, a box of x
		/// 32–53 and y 39–60, and a radius of 144 units, so a vertex 72 units away gains 0.5. The
		/// subtraction through Mul -1 cancels exactly only if Lit has not changed since the add.
		/// </summary>
		void AddObjectLight(Actor A, Vector3 Position, Vector2i CPos, float Mul = 1.0f)
		{
			int x = (CPos.x + this.Border / 2) * 4;
			int y = (CPos.y + this.Border / 2) * 4+3;
			int num = (int)(18f * A.GetFloatTag("Lit"));
			FogRect itm = new FogRect(Mathf.Clamp(x-num-3, 0, this.QW-1), Mathf.Clamp(x+num, 0, this.QW-1), Mathf.Clamp(y-num-3, 0, this.QH-1), Mathf.Clamp(y+num, 0, this.QH-1));
			for(int x1 = itm.left; x1 <= itm.right; x1++)
			{
				for(int y1 = itm.bottom; y1 <= itm.top; y1++)
				{
					 float dist = Vector2.Distance(Position, new Vector2(this.Verticies[x1 + y1 * (QW+1)].x,this.Verticies[x1 + y1 * (QW+1)].y));
					 this.LightValue[x1 + y1 * (QW+1)] += (Mul * (1f - Mathf.Clamp(dist / (num * 16), 0f, 1f)));
				}
			}
			this.InvalidateRects.Add(itm);
		}
		
		
		
		/// <summary>
		/// Resets every vertex to 0.45 light, which a repaint turns into 0.55 alpha.
		/// </summary>
		public void ClearLight()
		{
			for(int i =0;i<this.LightValue.Length;i++)
			{
				this.LightValue[i] = 0.45f;
			}
		}
		
		
		float[] LightValue;
		List<FogRect> InvalidateRects;
		public override void FrameUpdate ()
		{
			// Runs on one frame in three. Its first run queues the whole mesh for repaint, and
			// later runs start from an empty queue.
			if(Time.frameCount % 3 != 0)
			{
				return;
			}
			if(this.InvalidateRects == null)
			{
				this.InvalidateRects = new List<FogRect>();
				this.InvalidateRects.Add(new FogRect(0,QW-1,0,QH-1));
			}
			else
			{
				if(this.InvalidateRects.Count > 0)
				{
					this.InvalidateRects.Clear();
				}
			}
			foreach(Actor litActor in FogManager.LitActors)
			{
				if(!this.LastPositions.ContainsKey(litActor.iID))
				{
					this.LastPositions.Add(litActor.iID, litActor.WorldPosition);
					this.LastCellPositions.Add(litActor.iID, new Vector2i(litActor.CurrentCell.x, litActor.CurrentCell.y));
					
					this.AddObjectLight(litActor, this.LastPositions[litActor.iID], this.LastCellPositions[litActor.iID]);
				}
				else
				{
					// A moved actor's old light is removed at its stored position before the new
					// light is added, so LightValue stays the sum of current lights.
					if(litActor.WorldPosition != this.LastPositions[litActor.iID])
					{
						this.RemoveObjectLight(litActor, this.LastPositions[litActor.iID],this.LastCellPositions[litActor.iID]);
						this.LastPositions[litActor.iID] = litActor.WorldPosition;
						this.LastCellPositions[litActor.iID] = new Vector2i(litActor.CurrentCell.x, litActor.CurrentCell.y);
						this.AddObjectLight(litActor, this.LastPositions[litActor.iID], this.LastCellPositions[litActor.iID]);
					}
				}
			}
			
			if(this.InvalidateRects.Count > 0)
			{
				if(this.colors == null)
				{
					this.colors = this.FogObject.GetComponent<MeshFilter>().mesh.colors;
				}
				foreach(FogRect tr in this.InvalidateRects)
				{
					for(int x = tr.left; x <= tr.right; x++)
					{
						for(int y = tr.bottom; y <= tr.top; y++)
						{
							int position = x + y * (this.QW+1);
							// Alpha is one minus the accumulated light, clamped, so light of 1 or
							// more clears the fog fully.
							this.colors[position] = new Color(1f,1f,1f, Mathf.Clamp(1.0f - this.LightValue[position],0f,1f));
						}
					}
				}
				this.FogObject.GetComponent<MeshFilter>().mesh.colors = this.colors;
				this.InvalidateRects.Clear();
			}
		}
	}

	public class FogOfWarLayer : ColoredFogLayer
	{
		public FogOfWarLayer()
		{
		}
		
		/// <summary>
		/// Sets light to 0 everywhere, then reveals each cell already visible on the current map.
		/// </summary>
		public override void OnCreate ()
		{
			this.LightValue = new float[this.FogObject.GetComponent<MeshFilter>().mesh.colors.Length];
			this.ClearLight();
			for(int x = 0;x<AdventureController.Controller.CurrentMap.Width;x++)
			{
				for(int y = 0;y<AdventureController.Controller.CurrentMap.Height;y++)
				{
					if(AdventureController.Controller.CurrentMap.GetCell(x,y).Visible)
					{
						this.CellVisChange(x,y, true);
					}
				}
			}
		}
		
		Dictionary<long, Vector3> LastPositions = new Dictionary<long, Vector3>();
		Dictionary<long, Vector2i> LastCellPositions = new Dictionary<long, Vector2i>();
		public override void ObjectRemoved(Actor A)
		{
			if(this.LastPositions.ContainsKey(A.iID))
			{
				this.LastPositions.Remove(A.iID);
				this.LastCellPositions.Remove(A.iID);
			}
		}
		
		public override void BeginLevel ()
		{
			AdventureController.Controller.Player.CurrentCell.CalculateVisibilityFromHere();
		}
		
		public override void CellVisChange (int cx, int cy, bool Vis)
		{
			// Cells leaving view are ignored, so revealed areas stay revealed, and cells whose
			// Wall value is 255 are skipped.
			if(!Vis)
			{
				return;
			}
			if(AdventureController.Controller.CurrentMap.GetCell(cx, cy).Wall==255)
			{
				return;
			}
			int x = (cx + this.Border / 2) * 4;
			int y = (cy + this.Border / 2) * 4+3;
			int num = 1;

			int num2 = (AdventureController.Controller.CurrentMap.GetVisibilityFromDirection(cx, cy, "N") ? 1 : 0);
			int num3 = (AdventureController.Controller.CurrentMap.GetVisibilityFromDirection(cx, cy, "S") ? 1 : 0);
			int num4 = (AdventureController.Controller.CurrentMap.GetVisibilityFromDirection(cx, cy, "E") ? 1 : 0);
			int num5 = (AdventureController.Controller.CurrentMap.GetVisibilityFromDirection(cx, cy, "W") ? 1 : 0);
			if(colors == null)
			{
				this.colors = this.FogObject.GetComponent<MeshFilter>().mesh.colors;
			}
			bDirty = true;
			// The box spans one vertex around the cell's anchor, plus one more toward each
			// direction that has visibility. With Border 18, cell (0,0) anchors at (36,39); if
			// only N and E are visible, it covers x 35–38 and y 38–41.
			FogRect itm = new FogRect(Mathf.Clamp(x-num-num5, 0, this.QW-1), Mathf.Clamp(x+num+num4, 0, this.QW-1), Mathf.Clamp(y-num-num3, 0, this.QH-1), Mathf.Clamp(y+num+num2, 0, this.QH-1));
			for(int x1 = itm.left; x1 <= itm.right; x1++)
			{
				for(int y1 = itm.bottom; y1 <= itm.top; y1++)
				{
					int position = x1 + y1 * (this.QW+1);
					this.LightValue[position] = 1;
					this.colors[position] = new Color(1f,1f,1f, Mathf.Clamp(1 - this.LightValue[position],0f,1f));
				}
			}
		}
		
		public override void FrameUpdate ()
		{
			// Colors are uploaded once per frame, however many cells changed.
			if(this.bDirty)
			{
				this.FogObject.GetComponent<MeshFilter>().mesh.colors = this.colors;
				this.bDirty = false;
			}
		}
		public void ClearLight()
		{
			for(int i =0;i<this.LightValue.Length;i++)
			{
				this.LightValue[i] = 0f;
			}
		}
		
		public bool bDirty;
		float[] LightValue;
	}

	public static class FogManager
	{
		
		/// <summary>
		/// Size 64 gives 16 world units per quad. QuadsWide 40 with Border 18 makes QW 290, a plane
		/// 4640 units wide placed at x -1856. Clouds keep Border 0.
		/// </summary>
		public static void CreateFogObject(int QuadsWide, int QuadsHigh, float ZPos, string Image, FogLayerType Type)
		{
			
		    FogLayer desiredResult = null;
			if (Type == FogLayerType.Clouds)
			{
                desiredResult = new CloudLayer();
				
			}

			if (Type == FogLayerType.Darkness)
			{
                desiredResult = new DarknessLayer();
                desiredResult.Border = 18;
			}
			
			if (Type == FogLayerType.FogOfWar)
			{
				desiredResult = new FogOfWarLayer();
				desiredResult.Border = 18;
			}
			
            desiredResult.Size = 4f * 16f;
			desiredResult.QW = (QuadsWide + desiredResult.Border) * 5;
			desiredResult.QH = (QuadsHigh + desiredResult.Border) * 5;
			Debug.Log(QuadsWide+"x"+QuadsHigh);
			
			Vector3[] verticies;
            desiredResult.FogObject = global::Geometry.CreatePlane2(out verticies, (int)(desiredResult.Size / 4f) * desiredResult.QW, (int)(desiredResult.Size / 4f) * desiredResult.QH, desiredResult.QW, desiredResult.QH, global::Geometry.Plane2AnchorPoint.BottomLeft, global::Geometry.Plane2Orientation.Vertical, null, false);
			desiredResult.FogObject.name = "__!fog";
            desiredResult.FogObject.transform.position = new Vector3(-(32f * (QuadsWide + desiredResult.Border)), -(32f * (QuadsHigh + desiredResult.Border)), ZPos);
			if(Type == FogLayerType.FogOfWar)
			{
				// The fog-of-war plane shifts down 12 units (integer -16/4*3) and 100 along z.
				desiredResult.FogObject.transform.position += new Vector3(0,-16/4*3,100f);
			}
			int num4;
			// Vertices move to world space here so light distances compare directly with actor
			// world positions.
			for (num4 = 0; num4 < verticies.Length; num4++)
			{
				verticies[num4] += desiredResult.FogObject.transform.position;
			}
			desiredResult.Verticies = verticies;

			// The copied material uses a vertex-coloured transparent shader, so each layer's
			// vertex alpha controls its own fog.
			Material material = GameObject.Instantiate(desiredResult.FogObject.GetComponent<Renderer>().material);
			material.shader = Shader.Find("Unlit Transparent Vertex Colored");
			material.mainTexture = Resources.Load(Image) as Texture;
			Debug.Log("fog mat shader: "+material.shader.name);
			Debug.Log("fog mat tex: "+material.mainTexture.name);
			
			desiredResult.FogObject.GetComponent<Renderer>().material = material;
			desiredResult.FogMesh = desiredResult.FogObject.GetComponent<MeshFilter>().mesh;
			// OnCreate runs only after FogObject is set, because the darkness and fog-of-war
			// layers read its mesh colors there.
			desiredResult.OnCreate();
			FogManager.FogObjects.Add(desiredResult);

		}
		
		public static void BeginLevel()
		{
			foreach(FogLayer desiredResult in FogManager.FogObjects)
			{
				desiredResult.BeginLevel();
			}
		}
		
		public static void ClearFogObjects()
		{
			
			foreach(FogLayer desiredResult in FogManager.FogObjects)
			{
				if(desiredResult.FogObject != null)
			{
					desiredResult.Destroy();
				}
			}
			FogManager.FogObjects = new List<FogLayer>();
            FogManager.LitActors = new List<Actor>();
		}
		
		public static void CellVisChange(int x, int y, bool Vis)
		{
			foreach(FogLayer desiredResult in FogManager.FogObjects)
			{
				desiredResult.CellVisChange(x, y, Vis);
			}
		}
		
		public static void AddObject(Actor A)
		{
			if(A.HasTag("Lit"))
			{
				if(!FogManager.LitActors.Contains(A))
				{
					FogManager.LitActors.Add(A);
				}
			}
		}
		
		/// <summary>
		/// Layers are told first, so a darkness layer can subtract the actor's light at its stored
		/// position.
		/// </summary>
		public static void RemoveActor(Actor A)
		{
			foreach(FogLayer desiredResult in FogManager.FogObjects)
			{
				desiredResult.ObjectRemoved(A);
			}
			FogManager.LitActors.Remove(A);
		}
		
		public static void FrameUpdate()
		{
		
			if(ViewManager.Manager.CurrentView.ViewID != "Dungeon")
			{
				return;
			}
			bool bRemoved = true;
			// Each removal restarts the scan, because RemoveActor changes LitActors, which a
			// running foreach over a List does not allow.
			while(bRemoved)
			{
				bRemoved = false;
				foreach(Actor item in FogManager.LitActors)
				{
					if(item.bDestroyed || item.Dead)
					{
						RemoveActor(item);
						bRemoved = true;
						break;
					}
				}
			}
			foreach(FogLayer desiredResult in FogManager.FogObjects)
			{
				desiredResult.FrameUpdate();
			}
		}
		
		public static List<FogLayer> FogObjects = new List<FogLayer>();
        public static List<Actor> LitActors = new List<Actor>();
	}
}
