using System.Collections.Generic;

namespace QualeVel
{
	// Cleave: one swing that hits every enemy next to you.
	class ClassWarriorActivatedCleave : BaseActivatedAbility
	{
		public override string GetName()
		{
			return "Cleave";
		}

		public override string GetID()
		{
			return "UA_W_Clv";
		}

		public override string GetCommand()
		{
			return "ActivatedCleave";
		}

		public override string GetSprite()
		{
			return "FarmerAbilityAtlas,icon_skill_cleave_highlight";
		}

		public override int GetStaminaCost()
		{
			return 2;
		}

		public override int GetDamageModifier()
		{
			if (Level >= 2)
			{
				return Level - 1;
			}
			return 0;
		}

		public override string[] GetLevelTextLines()
		{
			return new string[] {
				"Hit every enemy next to you.",
				"Cleave deals 1 extra damage.",
				"Cleave deals 2 extra damage.",
			};
		}

		public override bool OnActivated()
		{
			List<Actor> Targets = GetEnemiesAround(Player.CurrentCell, 1);
			if (Targets.Count == 0)
			{
				ViewEffects.FloatingBannerText("There's no enemy next to you.");
				SoundManager.PlaySound("AbilityFail");
				return false;
			}
			AdventureController.Controller.Stamina -= GetStaminaCost();
			Player.PlaySound("cleave");
			Player.PlaySpriterAnimation("blockhead/warrior_cleave");
			foreach (Actor A in Targets)
			{
				A.PlaySound("Splat");
				Player.pPhysics.AttackActor(this, A, 0, null);
			}
			return true;
		}
	}
}
