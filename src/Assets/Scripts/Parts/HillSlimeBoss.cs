/*
 * Shows the BigIckEnsi chat on the first "Seen" event. The guard is the HillSlimeBossChat
 * game-state value, so every instance reading that state stays silent afterwards.
 */
namespace QualeVel.Parts
{
	public class HillSlimeBoss : IPart
	{
		private bool bChat;

		public HillSlimeBoss()
		{
		}

		public override void Register(Actor Object)
		{
			Object.RegisterPartEvent(this, "Seen");
		}

		public override bool FireEvent(ActorEvent E)
		{
			if (E.ID == "Seen" && Rules.GetGamestateInt("HillSlimeBossChat", 0) == 0)
			{
				this.bChat = true;
				ViewManager.Manager.QuickChat("BigIckEnsi", null, false);
				Rules.SetGamestateInt("HillSlimeBossChat", 1);
			}
			return true;
		}
	}
}
