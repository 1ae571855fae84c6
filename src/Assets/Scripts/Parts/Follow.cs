/*
 * Each frame, places its actor at the target's world position plus a fixed offset. The actor stops
 * moving once either actor is destroyed or dead, but the part stays attached.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using QualeVel.Parts;

namespace QualeVel.Parts {
    public class Follow : IPart
    {
        Actor FollowTarget;
        Vector3 FollowOffset;
        public Follow(Actor A, Vector3 Offset)
        {
            FollowTarget = A;
            FollowOffset = Offset;
        }
        public override void Update()
        {
            if (ParentObject != null && !FollowTarget.bDestroyed && !ParentObject.bDestroyed && !ParentObject.Dead && !FollowTarget.Dead)
            {
                ParentObject.WorldPosition = FollowTarget.WorldPosition + FollowOffset;
            }
        }
    }
}
