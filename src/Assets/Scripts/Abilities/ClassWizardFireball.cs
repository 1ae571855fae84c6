/*
 * Wizard ultimate. Once a cell is picked in range, it runs the fire version of the shared burst
 * there. The radius is 1, or 2 from level 2, the range is 7, and the damage bonus is a flat 2.
 */
namespace QualeVel
{
	// Fireball: a blast of fire over an area.
	class ClassWizardFireball : BaseTargetedAbility
	{
		public ClassWizardFireball()
		{
			bUltimate = true;
		}

		public override string GetName()
		{
			return "Fireball";
		}

		public override string GetID()
		{
			return "UA_WZ_FB";
		}

		public override string GetCommand()
		{
			return "Fireball";
		}

		public override string GetSprite()
		{
			return "FarmerAbilityAtlas,icon_skill_fireball_highlight";
		}

		public override int GetStaminaCost()
		{
			return 3;
		}

		public override int GetRadius()
		{
			if (Level >= 2)
			{
				return 2;
			}
			return 1;
		}

		public override int GetRange()
		{
			return 7;
		}

		/// <summary>
		/// The +2 bonus applies at every level.
		/// </summary>
		public override int GetDamageModifier()
		{
			return 2;
		}

		public override string[] GetLevelTextLines()
		{
			return new string[] {
				"Hurl a fireball that burns a 3x3 area.",
				"The fireball burns a 5x5 area.",
			};
		}

		public override ViewTargetedAbility._OnSelected GetOnSelected()
		{
			// Passing true to Burst shows flames on each cell and tags the damage "Fire".
			return delegate (int x, int y) {
				if (InRange(x, y))
				{
					Burst(x, y, "blockhead/staff_attack", "Blast1", true);
				}
			};
		}
	}
}
