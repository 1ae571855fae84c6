// Stand-in for the ex2D asset's exCollisionHelper (stubs/Plugins): fits a BoxCollider or MeshCollider on the same object to the plane's boundingRect.
using UnityEngine;

public class exCollisionHelper : MonoBehaviour
{
	public const float Depth = 1f;

	float _Scale = 1f;

	public bool autoLength { get; set; }

	public bool autoResizeCollision { get; set; } = true;

	// Grows or shrinks the collider about the plane's centre.
	public float Scale
	{
		get { return _Scale; }
		set
		{
			_Scale = value;
			UpdateCollider();
		}
	}

	public void AddBoxCollider()
	{
		BoxCollider Box = GetComponent<BoxCollider>();
		if (Box == null)
		{
			Box = gameObject.AddComponent<BoxCollider>();
		}
		FitBox(Box);
	}

	public void AddMeshCollider()
	{
		MeshCollider MeshCol = GetComponent<MeshCollider>();
		if (MeshCol == null)
		{
			MeshCol = gameObject.AddComponent<MeshCollider>();
		}
		FitMesh(MeshCol);
	}

	public void UpdateCollider()
	{
		BoxCollider Box = GetComponent<BoxCollider>();
		if (Box != null)
		{
			FitBox(Box);
		}
		MeshCollider MeshCol = GetComponent<MeshCollider>();
		if (MeshCol != null)
		{
			FitMesh(MeshCol);
		}
	}

	Rect PlaneRect()
	{
		exPlane Plane = GetComponent<exPlane>();
		if (Plane == null)
		{
			return new Rect(0f, 0f, 0f, 0f);
		}
		return Plane.boundingRect;
	}

	void FitBox(BoxCollider _Box)
	{
		Rect r = PlaneRect();
		_Box.center = new Vector3(r.x + r.width * 0.5f, r.y + r.height * 0.5f, 0f);
		_Box.size = new Vector3(r.width * _Scale, r.height * _Scale, Depth);
	}

	void FitMesh(MeshCollider _MeshCol)
	{
		Mesh m = _MeshCol.sharedMesh;
		if (m == null)
		{
			m = new Mesh();
		}
		FillQuad(m, PlaneRect(), _Scale);
		// Set again so that the collider sees the new vertices.
		_MeshCol.sharedMesh = m;
	}

	// Writes the four corners of the rect, scaled about its centre, into the mesh as one quad.
	internal static void FillQuad(Mesh _Mesh, Rect _Rect, float _Scale)
	{
		float cx = _Rect.x + _Rect.width * 0.5f;
		float cy = _Rect.y + _Rect.height * 0.5f;
		float hw = _Rect.width * 0.5f * _Scale;
		float hh = _Rect.height * 0.5f * _Scale;

		_Mesh.vertices = new Vector3[]
		{
			new Vector3(cx - hw, cy - hh, 0f),
			new Vector3(cx - hw, cy + hh, 0f),
			new Vector3(cx + hw, cy + hh, 0f),
			new Vector3(cx + hw, cy - hh, 0f),
		};
		_Mesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
	}
}
