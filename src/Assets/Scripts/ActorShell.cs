/*
 * Bridges a Unity GameObject to its Actor: scene moves are copied to the actor, and destroying the
 * GameObject destroys the actor.
 */
using UnityEngine;
using QualeVel;

namespace QualeVel
{
	public class ActorShell : MonoBehaviour
	{
		public Actor A;
        private Vector3 LastPosition = new Vector3(0, 0, 0);
        private Quaternion LastRotation = Quaternion.identity;
		
		public ActorShell ()
		{
		}
		
		public void HFlip(){
			A.pPhysics.Skeleton.Flip = SkeletonAnimationFlipSetting.Flipped;
		}
		
		/// <summary>
		/// Pushes the position only when it changed since the last frame, so an unmoved object
		/// makes no SetPosition call.
		/// </summary>
		void Update (){
			
			if (LastPosition != gameObject.transform.position) {
				A.SetPosition(gameObject.transform.position);
                LastPosition = gameObject.transform.position;
			}
		}

        public void ForceUpate()
        {
            A.SetPosition(this.gameObject.transform.position);
            A.Update();
        }
		
        void OnDestroy()
        {
			A.Destroy();
		}
	}
}
