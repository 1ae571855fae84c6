namespace QualeVel
{
	// Enthrall: the first creature in a direction becomes your ally.
	class ClassVampireAbilityEnthrall : BaseActivatedDirectionalAbility
	{
		public override string GetName()
		{
			return "Enthrall";
		}

		public override string GetID()
		{
			return "UA_V_En";
		}

		public override string GetCommand()
		{
			return "Enthrall";
		}

		public override string GetSprite()
		{
			return "FarmerAbilityAtlas,icon_skill_enthrall_highlight";
		}

		public override int GetStaminaCost()
		{
			if (Level >= 3)
			{
				return 2;
			}
			return 3;
		}

		public int GetRange()
		{
			if (Level >= 2)
			{
				return 5;
			}
			return 3;
		}

		public override string[] GetLevelTextLines()
		{
			return new string[] {
				"Turn the first enemy within 3 spaces into an ally.",
				"Reach enemies within 5 spaces.",
				"Enthralling costs 1 less stamina.",
			};
		}

		public override bool OnBeforeMove(string Dir)
		{
			if (Player.pPhysics.bActed || AdventureController.Controller.Stamina < GetStaminaCost())
			{
				return false;
			}
			Actor Target = FindTargetInDirection(Dir, GetRange());
			if (Target == null || !Target.IsHostile())
			{
				ViewEffects.FloatingBannerText("There's no enemy in that direction.");
				SoundManager.PlaySound("AbilityFail");
				return false;
			}
			if (Target.IsBoss())
			{
				ViewEffects.FloatingBannerText("That creature is too strong to enthrall.");
				SoundManager.PlaySound("AbilityFail");
				return false;
			}
			SpendTurn();
			Target.SetHostile(false);
			Player.PlaySound("Enthrall");
			AdventureController.Controller.SelectDefaultMelee();
			return false;
		}
	}
}
