/*
 * The first "Seen" event on this instance shows the RumakkoSpeaks chat once, unless Swamp1 has
 * been won on any level; events are never blocked.
 */
using System;

namespace QualeVel.Parts
{
	public class BossFrog : IPart
	{
		private bool bChat;

		public BossFrog()
		{
		}

		public override void Register(Actor Object)
		{
			Object.RegisterPartEvent(this, "Seen");
		}

		public override bool FireEvent(ActorEvent E)
		{
			if (E.ID == "Seen" && !this.bChat && !Rules.WonDungeonOnAnyLevel("Swamp1"))
			{
				this.bChat = true;
				ViewManager.Manager.QuickChat("RumakkoSpeaks", null, false);
			}
			return true;
		}
	}
}
