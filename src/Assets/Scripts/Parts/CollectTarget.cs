/*
 * Shows a collect prompt above an actor while its job is done. Each frame it asks JobController
 * whether the job named by CollectTargetID is running and complete for this actor. The first time
 * it is, the code adds a collect button, the job's icon and a star as named skeleton bones, and it
 * spins the star on later frames. Once the job stops qualifying, the bones are removed and the
 * part takes itself off the actor. Unregister also removes the bones.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using QualeVel.Parts;

namespace QualeVel.Parts {
    public class CollectTarget : IPart
    {
        public string CollectTargetID;
        public CollectTarget(string ID)
        {
            CollectTargetID = ID;
        }
        public override void Update()
        {
            if (JobController.JobIsRunningAndComplete(CollectTargetID, ParentObject.ID))
            {
                if (!ParentObject.pPhysics.Skeleton.HasNamedBone("CollectTarget"))
                {
                    // The HasNamedBone("CollectTarget") check stops these bones being added again
                    // on later frames; all three bones are added and removed together.
                    ParentObject.pPhysics.Skeleton.AddNamedBone("CollectTarget", SpriteManager.Instance.CreateCollidableSprite("TownUIAtlas1,collectbutton"));
                    ParentObject.pPhysics.Skeleton.NamedBones["CollectTarget"].Offset = new Vector3(0, 128, -10);
                    ParentObject.pPhysics.Skeleton.NamedBones["CollectTarget"].BoneObject.name = "Command-Collect";
                    // The icon sprite name comes from the "Icon" property of the first entry under
                    // CollectTargetID in RunningJobs.
                    ParentObject.pPhysics.Skeleton.AddNamedBone("CollectTarget2", SpriteManager.Instance.CreateCollidableSprite("TownRadialAtlas," + JobController.RunningJobs[CollectTargetID][0].Properties["Icon"]));
                    ParentObject.pPhysics.Skeleton.NamedBones["CollectTarget2"].Offset = new Vector3(2, 128+50, -11);
                    ParentObject.pPhysics.Skeleton.NamedBones["CollectTarget2"].BoneObject.name = "Command-Collect";
                    ParentObject.pPhysics.Skeleton.AddNamedBone("HappyStar1", SpriteManager.Instance.CreateCollidableSprite("TownUIAtlas1,happystar"));
                    ParentObject.pPhysics.Skeleton.NamedBones["HappyStar1"].BoneObject.GetComponent<exSprite>().ppfScale = new Vector2(2, 2);
                    ParentObject.pPhysics.Skeleton.NamedBones["HappyStar1"].Offset = new Vector3(0, 128+62, -9);
                }
                else
                {
                    // The rotation is scaled by Time.deltaTime, so the spin speed does not depend
                    // on frame rate.
                    ParentObject.pPhysics.Skeleton.NamedBones["HappyStar1"].BoneObject.transform.RotateAroundLocal(new Vector3(0, 0, 1), 9f * Time.deltaTime);
                }
            }
            else
            {
                if (ParentObject.pPhysics.Skeleton.HasNamedBone("CollectTarget"))
                {
                    ParentObject.pPhysics.Skeleton.DestroyNamedBone("CollectTarget");
                    ParentObject.pPhysics.Skeleton.DestroyNamedBone("CollectTarget2");
                    ParentObject.pPhysics.Skeleton.DestroyNamedBone("HappyStar1");
                    // Only reached when the bones exist, so a part whose job never completed stays
                    // attached and keeps polling.
                    ParentObject.RemovePart(this);
                }
            }
        }
        public override void Unregister(Actor Object)
        {
            if (ParentObject.pPhysics.Skeleton.HasNamedBone("CollectTarget"))
            {
                ParentObject.pPhysics.Skeleton.DestroyNamedBone("CollectTarget");
                ParentObject.pPhysics.Skeleton.DestroyNamedBone("CollectTarget2");
                ParentObject.pPhysics.Skeleton.DestroyNamedBone("HappyStar1");
            }
        }
    }
}
