// Stand-in for the Unity engine's Renderer, MeshRenderer and MeshFilter (stubs/UnityEngine): plain data holders; nothing is drawn.
namespace UnityEngine
{
	public class Renderer : Component
	{
		Material _Material;

		public bool enabled { get; set; } = true;

		public Material material
		{
			get
			{
				if (_Material == null)
				{
					_Material = new Material();
				}
				return _Material;
			}
			set { _Material = value; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }

		public Mesh mesh
		{
			get
			{
				if (sharedMesh == null)
				{
					sharedMesh = new Mesh();
				}
				return sharedMesh;
			}
			set { sharedMesh = value; }
		}
	}
}
