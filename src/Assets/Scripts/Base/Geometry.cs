using UnityEngine;

// Meshes built in code: the town's staggered iso terrain, flat quads and the fog grid.
public static class Geometry
{
	public enum Plane2AnchorPoint
	{
		BottomLeft
	}

	public enum Plane2Orientation
	{
		Vertical
	}

	// One quad of pixelW/cols by pixelH/rows per tile, four vertices each (so that each tile has its own uv).
	// Rows are half a quad apart and odd rows are shifted half a quad right; tile (0,0) is centred on x = 0 with its
	// bottom on y = 0, as TownController.CheckTileHit reads taps.
	public static GameObject CreateIsoMesh(float _PixelWidth, float _PixelHeight, int _Cols, int _Rows, Plane2AnchorPoint _Anchor, string _Name, bool _bCollider)
	{
		float QuadWidth = _PixelWidth / _Cols;
		float QuadHeight = _PixelHeight / _Rows;
		Vector3[] Vertices = new Vector3[_Cols * _Rows * 4];
		Vector2[] Uv = new Vector2[Vertices.Length];
		int[] Triangles = new int[_Cols * _Rows * 6];

		for (int y = 0; y < _Rows; y++)
		{
			for (int x = 0; x < _Cols; x++)
			{
				int Quad = y * _Cols + x;
				float Left = x * QuadWidth + (y % 2 == 1 ? QuadWidth / 2 : 0) - QuadWidth / 2;
				float Bottom = y * QuadHeight / 2;
				SetQuad(Vertices, Uv, Triangles, Quad, Left, Bottom, QuadWidth, QuadHeight);
			}
		}

		return NewMeshObject(_Name, Vertices, Uv, null, Triangles, null, _bCollider);
	}

	// With blank placeholder atlases every sprite covers its atlas' whole texture.
	public static void SetIsoMeshQuadTexture(GameObject _Object, int _Cols, int _Rows, int _X, int _Y, string _Atlas, string _Sprite)
	{
		if (_X < 0 || _Y < 0 || _X >= _Cols || _Y >= _Rows)
		{
			return;
		}
		Mesh IsoMesh = _Object.GetComponent<MeshFilter>().mesh;
		Vector2[] Uv = IsoMesh.uv;
		int First = (_Y * _Cols + _X) * 4;
		Uv[First] = new Vector2(0, 0);
		Uv[First + 1] = new Vector2(1, 0);
		Uv[First + 2] = new Vector2(0, 1);
		Uv[First + 3] = new Vector2(1, 1);
		IsoMesh.uv = Uv;
	}

	// A square of the given side centred on the origin.
	public static Mesh CreateQuadMesh(float _Size)
	{
		Vector3[] Vertices = new Vector3[4];
		Vector2[] Uv = new Vector2[4];
		int[] Triangles = new int[6];
		SetQuad(Vertices, Uv, Triangles, 0, -_Size / 2, -_Size / 2, _Size, _Size);
		Mesh Quad = new Mesh();
		Quad.vertices = Vertices;
		Quad.uv = Uv;
		Quad.triangles = Triangles;
		Quad.normals = new Vector3[] { Vector3.forward, Vector3.forward, Vector3.forward, Vector3.forward };
		return Quad;
	}

	// A grid of QuadsWide x QuadsHigh quads over Width x Height with shared vertices, vertex (x, y) at index
	// x + y * (QuadsWide + 1), each white; the vertices are handed back in local coordinates.
	public static GameObject CreatePlane2(out Vector3[] _Vertices, int _Width, int _Height, int _QuadsWide, int _QuadsHigh, Plane2AnchorPoint _Anchor, Plane2Orientation _Orientation, Material _Material, bool _bCollider)
	{
		int Columns = _QuadsWide + 1;
		_Vertices = new Vector3[Columns * (_QuadsHigh + 1)];
		Vector2[] Uv = new Vector2[_Vertices.Length];
		Color[] Colors = new Color[_Vertices.Length];
		for (int y = 0; y <= _QuadsHigh; y++)
		{
			for (int x = 0; x <= _QuadsWide; x++)
			{
				int i = x + y * Columns;
				_Vertices[i] = new Vector3((float)x * _Width / _QuadsWide, (float)y * _Height / _QuadsHigh, 0);
				Uv[i] = new Vector2((float)x / _QuadsWide, (float)y / _QuadsHigh);
				Colors[i] = new Color(1, 1, 1, 1);
			}
		}

		int[] Triangles = new int[_QuadsWide * _QuadsHigh * 6];
		int t = 0;
		for (int y = 0; y < _QuadsHigh; y++)
		{
			for (int x = 0; x < _QuadsWide; x++)
			{
				int BottomLeft = x + y * Columns;
				int TopLeft = BottomLeft + Columns;
				Triangles[t++] = TopLeft;
				Triangles[t++] = BottomLeft + 1;
				Triangles[t++] = BottomLeft;
				Triangles[t++] = BottomLeft + 1;
				Triangles[t++] = TopLeft;
				Triangles[t++] = TopLeft + 1;
			}
		}

		return NewMeshObject("Plane2", _Vertices, Uv, Colors, Triangles, _Material, _bCollider);
	}

	// Vertices bottom-left, bottom-right, top-left, top-right, as DumbSprite lays them out.
	static void SetQuad(Vector3[] _Vertices, Vector2[] _Uv, int[] _Triangles, int _Quad, float _Left, float _Bottom, float _Width, float _Height)
	{
		int v = _Quad * 4;
		_Vertices[v] = new Vector3(_Left, _Bottom, 0);
		_Vertices[v + 1] = new Vector3(_Left + _Width, _Bottom, 0);
		_Vertices[v + 2] = new Vector3(_Left, _Bottom + _Height, 0);
		_Vertices[v + 3] = new Vector3(_Left + _Width, _Bottom + _Height, 0);
		_Uv[v] = new Vector2(0, 0);
		_Uv[v + 1] = new Vector2(1, 0);
		_Uv[v + 2] = new Vector2(0, 1);
		_Uv[v + 3] = new Vector2(1, 1);
		int t = _Quad * 6;
		_Triangles[t] = v + 2;
		_Triangles[t + 1] = v + 1;
		_Triangles[t + 2] = v;
		_Triangles[t + 3] = v + 1;
		_Triangles[t + 4] = v + 2;
		_Triangles[t + 5] = v + 3;
	}

	static GameObject NewMeshObject(string _Name, Vector3[] _Vertices, Vector2[] _Uv, Color[] _Colors, int[] _Triangles, Material _Material, bool _bCollider)
	{
		Mesh NewMesh = new Mesh();
		NewMesh.name = _Name;
		NewMesh.vertices = _Vertices;
		NewMesh.uv = _Uv;
		if (_Colors != null)
		{
			NewMesh.colors = _Colors;
		}
		NewMesh.triangles = _Triangles;

		GameObject go = new GameObject(_Name);
		go.AddComponent<MeshFilter>().mesh = NewMesh;
		MeshRenderer Renderer = go.AddComponent<MeshRenderer>();
		if (_Material != null)
		{
			Renderer.material = _Material;
		}
		if (_bCollider)
		{
			go.AddComponent<MeshCollider>().sharedMesh = NewMesh;
		}
		return go;
	}
}
