/*
 * Archer's ultimate targeted ability. Picking a cell in the targeting view runs the inherited
 * range check, then a non-fire burst centred on that cell. The burst uses a range of 8 and a
 * radius set by level.
 */
namespace QualeVel
{
	// Magic Arrow: an arrow that bursts over an area, hitting every enemy in it.
	class ClassArcherAbilityMagicArrow : BaseTargetedAbility
	{
		public ClassArcherAbilityMagicArrow()
		{
			bUltimate = true;
		}

		public override string GetName()
		{
			return "Magic Arrow";
		}

		public override string GetID()
		{
			return "UA_A_MA";
		}

		public override string GetCommand()
		{
			return "MagicArrow";
		}

		public override string GetSprite()
		{
			return "FarmerAbilityAtlas,icon_skill_magic_arrow_highlight";
		}

		public override int GetStaminaCost()
		{
			return 3;
		}

		/// <summary>
		/// At level 1 the radius is 1, which the level text calls a 3x3 area. From level 2 the
		/// radius is 2, a 5x5 area.
		/// </summary>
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
			return 8;
		}

		public override string[] GetLevelTextLines()
		{
			return new string[] {
				"Shoot a magic arrow that hits every enemy in a 3x3 area.",
				"The burst covers a 5x5 area.",
			};
		}

		public override ViewTargetedAbility._OnSelected GetOnSelected()
		{
			return delegate (int x, int y) {
				if (InRange(x, y))
				{
					Burst(x, y, "blockhead/throw", "zap", false);
				}
			};
		}
	}
}
