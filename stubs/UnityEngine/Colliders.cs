// Stand-in for the Unity engine's Collider, BoxCollider and MeshCollider (stubs/UnityEngine): shapes that Physics.RaycastAll tests as axis-aligned boxes.
namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		internal virtual bool GetWorldBounds(out Vector3 Min, out Vector3 Max)
		{
			Min = Max = new Vector3();
			return false;
		}

		/// <summary>
		/// Ignores rotation, so a rotated collider keeps its unrotated box, unlike Unity.
		/// </summary>
		protected bool ToWorld(Vector3 LocalMin, Vector3 LocalMax, out Vector3 Min, out Vector3 Max)
		{
			Vector3 Origin = transform.position;
			Vector3 Scale = transform.lossyScale;
			Vector3 a = Origin + new Vector3(LocalMin.x * Scale.x, LocalMin.y * Scale.y, LocalMin.z * Scale.z);
			Vector3 b = Origin + new Vector3(LocalMax.x * Scale.x, LocalMax.y * Scale.y, LocalMax.z * Scale.z);
			Min = new Vector3(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z));
			Max = new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z));
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = new Vector3(1, 1, 1);

		public Vector3 extents
		{
			get { return size * 0.5f; }
			set { size = value * 2; }
		}

		internal override bool GetWorldBounds(out Vector3 Min, out Vector3 Max)
		{
			return ToWorld(center - extents, center + extents, out Min, out Max);
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }

		/// <summary>
		/// Uses the mesh's bounding box, so rays hit empty corners that a Unity MeshCollider would
		/// miss.
		/// </summary>
		internal override bool GetWorldBounds(out Vector3 Min, out Vector3 Max)
		{
			Min = Max = new Vector3();
			if (sharedMesh == null || sharedMesh.vertices == null || sharedMesh.vertices.Length == 0)
			{
				return false;
			}
			Vector3 LocalMin = sharedMesh.vertices[0];
			Vector3 LocalMax = LocalMin;
			foreach (Vector3 v in sharedMesh.vertices)
			{
				LocalMin = new Vector3(Mathf.Min(LocalMin.x, v.x), Mathf.Min(LocalMin.y, v.y), Mathf.Min(LocalMin.z, v.z));
				LocalMax = new Vector3(Mathf.Max(LocalMax.x, v.x), Mathf.Max(LocalMax.y, v.y), Mathf.Max(LocalMax.z, v.z));
			}
			return ToWorld(LocalMin, LocalMax, out Min, out Max);
		}
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public float distance { get; internal set; }

		public Transform transform
		{
			get { return collider == null ? null : collider.transform; }
		}
	}
}
