/*
 * Abilities that act on click: after checking that the player may act and use it, OnActivated runs
 * and, if it returns true, ends the player's turn.
 */
namespace QualeVel
{
	public abstract class BaseActivatedAbility : BaseAdventuringAbility
	{
		public override BaseAdventuringAbilityType GetAbilityType()
		{
			return BaseAdventuringAbilityType.Activated;
		}

		// Fires at once. true: it took the player's turn.
		public virtual bool OnActivated()
		{
			return true;
		}

		public override void OnClickedInternal()
		{
			// CanUse already shows the refusal banner and sound.
			if (Player == null || !Player.AllowedToAct() || !CanUse())
			{
				return;
			}
			if (OnActivated())
			{
				Player.pPhysics.bActed = true;
			}
		}
	}
}
