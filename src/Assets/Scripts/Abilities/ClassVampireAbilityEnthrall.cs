/*
 * Vampire control ability. It finds the first target in the chosen direction and, if it is hostile
 * and not a boss, applies Enthralled to it. At level 3 it also puts a 2-turn Enthralling effect on
 * the player.
 */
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
				"Turn the first enemy within 3 spaces into an ally for 5 turns.",
				"Reach enemies within 5 spaces.",
				"Every other enemy also holds still for 2 turns.",
			};
		}

		public override bool OnBeforeMove(string Dir)
		{
			if (Player.pPhysics.bActed || AdventureController.Controller.Stamina < GetStaminaCost())
			{
				return false;
			}
			// The reach is 3 cells, or 5 from level 2.
			Actor Target = FindTargetInDirection(Dir, GetRange());
			// A creature that is not hostile gets the same refusal as an empty direction. The boss
			// check only runs after this.
			if (Target == null || !Target.IsHostile())
			{
				return Refuse("There's no enemy in that direction.");
			}
			if (Target.IsBoss())
			{
				return Refuse("That creature is too strong to enthrall.");
			}
			SpendTurn();
			// The creature's count runs out at the start of its sixth turn, when it turns back.
			Target.ApplyEffect(new Parts.Enthralled(5 + 1));
			if (Level >= 3)
			{
				Player.ApplyEffect(new Parts.Enthralling(2));
			}
			Player.PlaySound("Enthrall");
			AdventureController.Controller.SelectDefaultMelee();
			return false;
		}
	}
}
