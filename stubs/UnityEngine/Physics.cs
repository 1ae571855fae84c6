// Stand-in for the Unity engine's Physics (stubs/UnityEngine): RaycastAll against the enabled colliders of active objects, each an axis-aligned box;
// objects on layer 2 (Ignore Raycast) are skipped, as by Unity's default layer mask.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics
	{
		const int IgnoreRaycastLayer = 2;

		public static RaycastHit[] RaycastAll(Vector3 _Origin, Vector3 _Direction)
		{
			List<RaycastHit> Hits = new List<RaycastHit>();
			foreach (GameObject Go in EngineHost.Objects.ToArray())
			{
				if (!Go.activeInHierarchy || Go.layer == IgnoreRaycastLayer)
				{
					continue;
				}
				foreach (Component c in Go.Components.ToArray())
				{
					Collider Col = c as Collider;
					Vector3 Min, Max;
					if (Col == null || !Col.enabled || !Col.GetWorldBounds(out Min, out Max))
					{
						continue;
					}
					float Distance;
					if (Intersects(_Origin, _Direction, Min, Max, out Distance))
					{
						RaycastHit Hit = new RaycastHit();
						Hit.collider = Col;
						// Distance counts lengths of _Direction, not world units as in Unity,
						// which normalizes the direction.
						Hit.distance = Distance;
						Hit.point = _Origin + _Direction * Distance;
						Hits.Add(Hit);
					}
				}
			}
			return Hits.ToArray();
		}

		static bool Intersects(Vector3 o, Vector3 d, Vector3 Min, Vector3 Max, out float Distance)
		{
			float Near = 0;
			float Far = float.MaxValue;
			float[] Origin = { o.x, o.y, o.z };
			float[] Dir = { d.x, d.y, d.z };
			float[] Lo = { Min.x, Min.y, Min.z };
			float[] Hi = { Max.x, Max.y, Max.z };
			Distance = 0;
			for (int i = 0; i < 3; i++)
			{
				if (Dir[i] == 0)
				{
					if (Origin[i] < Lo[i] || Origin[i] > Hi[i])
					{
						return false;
					}
					continue;
				}
				float t1 = (Lo[i] - Origin[i]) / Dir[i];
				float t2 = (Hi[i] - Origin[i]) / Dir[i];
				Near = Mathf.Max(Near, Mathf.Min(t1, t2));
				Far = Mathf.Min(Far, Mathf.Max(t1, t2));
				if (Near > Far)
				{
					return false;
				}
			}
			// A ray whose origin is inside a box hits it at distance 0, unlike Unity, which
			// ignores such colliders.
			Distance = Near;
			return true;
		}
	}
}
