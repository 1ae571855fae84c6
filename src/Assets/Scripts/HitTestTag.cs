using UnityEngine;

namespace QualeVel
{
	// Marks a bone's object as belonging to an actor, for tap hit tests.
	public class HitTestTag : MonoBehaviour
	{
		public Actor ParentActor;
	}
}
