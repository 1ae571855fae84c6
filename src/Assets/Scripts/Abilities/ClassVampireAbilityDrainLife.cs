namespace QualeVel
{
	// Drain Life: strike the first enemy in a direction and heal for the damage dealt.
	class ClassVampireAbilityDrainLife : BaseActivatedDirectionalAbility
	{
		int HealthBefore;

		public override string GetName()
		{
			return "Drain Life";
		}

		public override string GetID()
		{
			return "UA_V_DL";
		}

		public override string GetCommand()
		{
			return "DrainLife";
		}

		public override string GetSprite()
		{
			return "FarmerAbilityAtlas,icon_skill_drain_life_highlight";
		}

		public override int GetStaminaCost()
		{
			return 1;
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
				"Drain the first enemy within 3 spaces, healing you for the damage dealt.",
				"Reach enemies within 5 spaces.",
				"Heal for double the damage dealt.",
			};
		}

		public override bool BeforeAttack(Actor Target)
		{
			HealthBefore = Target.GetPart<Parts.Combat>().Health;
			return true;
		}

		public override void AfterAttack(Actor Target, string Dir)
		{
			int Drained = HealthBefore - System.Math.Max(0, Target.GetPart<Parts.Combat>().Health);
			if (Drained <= 0)
			{
				return;
			}
			if (Level >= 3)
			{
				Drained *= 2;
			}
			Player.GetPart<Parts.Combat>().Health += Drained;
			Player.PlaySound("slurp");
		}

		public override bool OnBeforeMove(string Dir)
		{
			if (Player.pPhysics.bActed || AdventureController.Controller.Stamina < GetStaminaCost())
			{
				return false;
			}
			Actor Target = FindTargetInDirection(Dir, GetRange());
			if (Target == null)
			{
				ViewEffects.FloatingBannerText("There's no enemy in that direction.");
				SoundManager.PlaySound("AbilityFail");
				return false;
			}
			SpendTurn();
			Player.pPhysics.AttackActor(this, Target, 0, null, "Vampric");
			AdventureController.Controller.SelectDefaultMelee();
			return false;
		}
	}
}
