/*
 * The first "Seen" event shows the GoatressTalk chat once per instance unless Woods2 was won.
 * BeforeDeath writes the Goat1 game-state value as the Goat1 preference value plus one.
 */
using System;

namespace QualeVel.Parts
{
	public class BossGoatEasy : IPart
	{
		private bool bChat;

		public BossGoatEasy()
		{
		}

		public override void Register(Actor Object)
		{
			Object.RegisterPartEvent(this, "BeforeDeath");
			Object.RegisterPartEvent(this, "Seen");
		}

		public override bool FireEvent(ActorEvent E)
		{
			if (E.ID == "Seen" && !this.bChat && !Rules.WonDungeonOnAnyLevel("Woods2"))
			{
				this.bChat = true;
				ViewManager.Manager.QuickChat("GoatressTalk", null, false);
			}
			if (E.ID == "BeforeDeath")
			{
				Rules.SetGamestateInt("Goat1", Rules.GetPrefInt("Goat1") + 1);
			}
			return true;
		}
	}
}
