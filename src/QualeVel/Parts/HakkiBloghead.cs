/*
 * Runs a one-time encounter with this actor. The first Seen event opens a chat, and the chat's
 * callback fires AfterSeen. AfterSeen sets the HakkiBlogheadSeen gamestate flag, starts a walk
 * away and takes the actor off the map. If the flag is already set when the actor enters a cell,
 * it destroys itself, so it is only met once.
 */
using System;
using UnityEngine;

namespace QualeVel.Parts
{
    public class HakkiBloghead : IPart
    {
        /// <summary>
        /// Keeps repeated Seen events from reopening the chat while this instance lives.
        /// </summary>
        bool bChat;
        public HakkiBloghead()
            : base()
        {
        }
        public override void Register(Actor Object)
        {
            Object.RegisterPartEvent(this, "EnteredCell");
            Object.RegisterPartEvent(this, "Seen");
            Object.RegisterPartEvent(this, "AfterSeen");
        }
        public override bool FireEvent(ActorEvent E)
        {
            if (E.ID == "EnteredCell")
            {
                if (Rules.GetGamestateInt("HakkiBlogheadSeen", 0) != 0)
                {
                    ParentObject.Destroy();
                }
                return true;
            }
            if (E.ID == "Seen")
            {
                if (!bChat)
                {
                    bChat = true;
                    ViewManager.Manager.QuickChat("MeetBizarroCloghead", delegate() { FireEvent(new ActorEvent("AfterSeen")); }, false);
                }
            }
            if (E.ID == "AfterSeen")
            {
                Rules.SetGamestateInt("HakkiBlogheadSeen", 1);
                ParentObject.PlaySpriterTagAnimation("Animation_Walk", null);
                // The walk target is 5000 units to the right. The actor leaves its cell at once,
                // while it is still walking away on screen.
                ParentObject.pPhysics.WalkTarget = ParentObject.pPhysics.Position + new Vector3(5000, 0, 0);
                ParentObject.CurrentCell.RemoveActor(ParentObject);
                ParentObject.CurrentCell = null;
                
            }
            return true;
        }
    }
}
