/*
 * Handles two one-time actions, each tracked by its own per-instance flag. The first EnteredCell
 * adds the owner to the controller's active actors, and the first Seen shows the MeetIgnis chat
 * unless Swamp3 has been won on any level.
 */
using System;

namespace QualeVel.Parts
{
    [Serializable]
    public class BossWisp : IPart
    {
        private bool bChat;
        private bool bFirst;
        public override void Register(Actor Object)
        {
            Object.RegisterPartEvent(this, "EnteredCell");
            Object.RegisterPartEvent(this, "Seen");
        }

        public override bool FireEvent(ActorEvent E)
        {
            if (E.ID == "EnteredCell")
            {
                if (bFirst == false)
                {
                    AdventureController.Controller.AddActiveActor(ParentObject);
                    bFirst = true;
                }

                // Returning here keeps EnteredCell events out of the Seen check below.
                return true;
            }

            if (E.ID == "Seen")
            {
                if (bChat == false && !Rules.WonDungeonOnAnyLevel("Swamp3"))
                {
                    bChat = true;
                    ViewManager.Manager.QuickChat("MeetIgnis");
                }
            }
            return true;
        }
    }
}
