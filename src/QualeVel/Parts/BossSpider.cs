/*
 * On the first Seen event the instance sets bChat, unless the Swamp2 dungeon has been won on any
 * level; every event then returns true.
 */
using System;

namespace QualeVel.Parts
{
    [Serializable]
    public class BossSpider : IPart
    {
        public override void Register(Actor Object)
        {
            Object.RegisterPartEvent(this, "Seen");
        }

        private bool bChat;

        public override bool FireEvent(ActorEvent E)
        {
            if (E.ID == "Seen")
            {
                if (bChat == false && !Rules.WonDungeonOnAnyLevel("Swamp2"))
                {
                    bChat = true;
                }
            }
            return true;
        }
    }
}
