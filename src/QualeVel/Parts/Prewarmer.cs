/*
 * When the actor first becomes visible, it plays the prewarm animation and jumps the first bone to
 * the end of that animation. FrameTime is set to the animation length minus one and CurrentFrame
 * to the second-last mainline key, so with 5 keys it becomes 3. The bone is then updated so the
 * actor appears already in its final pose.
 */
using System;

namespace QualeVel.Parts
{
    public class Prewarmer : IPart
    {
        private float T;

        private bool bH;

        private bool bVis;

        public Prewarmer()
        {
        }

        public override void Register(Actor Object)
        {
        }

        public override void Update()
        {
            if (!this.bVis && this.ParentObject.Visible)
            {
                this.ParentObject.PlaySpriterTagAnimation("Animation_Prewarm", null);
                this.ParentObject.pPhysics.Skeleton.Bones[0].Visible = true;
                (this.ParentObject.pPhysics.Skeleton.Bones[0] as SpriterAnimationBone).FrameTime = (this.ParentObject.pPhysics.Skeleton.Bones[0] as SpriterAnimationBone).Animation.Length - 1;
                (this.ParentObject.pPhysics.Skeleton.Bones[0] as SpriterAnimationBone).CurrentFrame = (this.ParentObject.pPhysics.Skeleton.Bones[0] as SpriterAnimationBone).Animation.MainlineKeys.Count - 2;
                (this.ParentObject.pPhysics.Skeleton.Bones[0] as SpriterAnimationBone).Update();
                // Set after the jump so later Update calls skip the block, even while the actor
                // stays visible.
                this.bVis = true;
            }
        }

        public override bool FireEvent(ActorEvent E)
        {
            return true;
        }
    }
}
