using UnityEngine;

namespace QualeVel
{
	// A decoration that drifts by Delta units a second and destroys its object when Duration runs out.
	public class Temporary : MonoBehaviour
	{
		public float Duration;
		public Vector3 Delta = new Vector3(0, 0, 0);
		float Delay;

		public static Temporary Add(GameObject _Object, float _Duration, float _Delay)
		{
			Temporary T = _Object.AddComponent<Temporary>();
			T.Duration = _Duration;
			T.Delay = _Delay;
			return T;
		}

		void Update()
		{
			if (Delay > 0)
			{
				Delay -= Time.deltaTime;
				return;
			}
			transform.position += Delta * Time.deltaTime;
			Duration -= Time.deltaTime;
			if (Duration <= 0)
			{
				Destroy(gameObject);
			}
		}
	}
}
