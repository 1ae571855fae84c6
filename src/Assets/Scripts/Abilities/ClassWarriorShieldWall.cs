/*
 * Warrior defensive buff. It applies or refreshes the Shielded effect for level + 1 turns. From
 * level 3 that effect returns half the damage taken.
 */
namespace QualeVel
{
	// Shield Wall: block all damage for a few turns.
	class ClassWarriorShieldWall : BaseActivatedAbility
	{
		/// <summary>
		/// Static, so the length can be read without an instance. Levels below 1 count as 1, so
		/// level 0 or 1 gives 2 turns and level 3 gives 4.
		/// </summary>
		public static int GetDuration(int _Level)
		{
			if (_Level < 1)
			{
				_Level = 1;
			}
			return _Level + 1;
		}

		public override string GetName()
		{
			return "Shield Wall";
		}

		public override string GetID()
		{
			return "UA_W_SW";
		}

		public override string GetCommand()
		{
			return "ShieldWall";
		}

		public override string GetSprite()
		{
			return "FarmerAbilityAtlas,icon_skill_shield_wall_highlight";
		}

		public override int GetStaminaCost()
		{
			return 2;
		}

		public float GetDamageReturn()
		{
			if (Level >= 3)
			{
				return 0.5f;
			}
			return 0f;
		}

		public override string[] GetLevelTextLines()
		{
			return new string[] {
				"Block all damage for 2 turns.",
				"Block all damage for 3 turns.",
				"Block all damage for 4 turns and return half of it to attackers.",
			};
		}

		public override bool OnActivated()
		{
			if (Player.HasEffect("Shielded"))
			{
				// An existing shield has its duration reset, not added to. Only Duration is set
				// here, so the damage return it was created with stays.
				Player.GetEffect("Shielded").Duration = GetDuration(Level);
			}
			else
			{
				Player.ApplyEffect(new QualeVel.Parts.Shielded(GetDuration(Level), GetDamageReturn()));
			}
			AdventureController.Controller.Stamina -= GetStaminaCost();
			Player.PlaySound("WarriorShield");
			Player.PlaySpriterAnimation("blockhead/shield_wall_appear");
			return true;
		}
	}
}
