/*
 * Thief ultimate melee mode. While this ability is selected, basic attacks use its damage
 * multiplier. After one attack the stamina is charged and the default melee ability is selected
 * again, so the bonus covers a single hit.
 */
namespace QualeVel
{
	// Backstab: while selected, the next melee attack deals double (then triple) damage.
	class ClassThiefAbilityBackstab : BaseMeleeAbility
	{
		public ClassThiefAbilityBackstab()
		{
			bUltimate = true;
		}

		public override string GetName()
		{
			return "Backstab";
		}

		public override string GetID()
		{
			return "UA_T_BS";
		}

		public override string GetCommand()
		{
			return "Backstab";
		}

		public override string GetSprite()
		{
			return "FarmerAbilityAtlas,icon_skill_backstab_highlight";
		}

		public override string GetDescription()
		{
			return "Press icon to use, then attack an enemy next to you.";
		}

		public override int GetStaminaCost()
		{
			return 3;
		}

		/// <summary>
		/// A value of -1 means the current Level. Level 2 and above give 3, and anything lower
		/// gives 2.
		/// </summary>
		public override float GetDamageMultiplier(int _Level)
		{
			if (_Level == -1)
			{
				return GetDamageMultiplier(Level);
			}
			if (_Level >= 2)
			{
				return 3f;
			}
			return 2f;
		}

		public override string[] GetLevelTextLines()
		{
			return new string[] {
				"Your next attack deals double damage.",
				"Your next attack deals triple damage.",
			};
		}

		/// <summary>
		/// Stamina is only taken here, after the attack lands, not when the icon is pressed.
		/// Reselecting the default melee ability is what limits the bonus to one attack.
		/// </summary>
		public override void AfterBasicAttack(Actor Target, string Dir)
		{
			AdventureController.Controller.Stamina -= GetStaminaCost();
			Player.FireEvent(new ActorEvent("GenericWeaponTriggerUltimate", "Target", Target, "Cell", Target.CurrentCell));
			AdventureController.Controller.SelectDefaultMelee();
		}
	}
}
