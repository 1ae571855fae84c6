/*
 * After its actor has sat in a cell for ShimmerDelay seconds of frame time, adds a DoorShimmer
 * actor to that cell, once only. FireEvent lets every event pass.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using QualeVel.Parts;

namespace QualeVel.Parts {
    public class ExitDoor : IPart
    {
        /// <summary>
        /// Counts down only while the actor has a cell, and bShimmer stops any further spawns.
        /// </summary>
        public float ShimmerDelay = 1.4f;
        bool bShimmer = false;
        public string DelayIncrement = "5";
        public override void Register(Actor Object)
        {
            Object.RegisterPartEvent(this, "EnteredCell");
            Object.RegisterPartEvent(this, "BeginTurn");
        }
        public override void Update()
        {
            if (!bShimmer)
            {
                if (ParentObject.CurrentCell != null)
                {
                    ShimmerDelay -= Time.deltaTime;
                    if (ShimmerDelay <= 0f)
                    {
                        Actor actor = ParentObject.CurrentCell.AddActor("DoorShimmer");
                        bShimmer = true;
                    }
                }
            }
        }
        public override bool FireEvent(ActorEvent E)
        {
            return true;
        }
    }
}
