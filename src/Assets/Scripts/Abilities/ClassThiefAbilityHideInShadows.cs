/*
 * Thief self-buff that applies or extends the Hidden effect. The length is 3, 5 or 8 turns by
 * level. It always charges stamina and plays a smoke puff.
 */
namespace QualeVel
{
	// Hide in Shadows: become hidden for a few turns.
	class ClassThiefAbilityHideInShadows : BaseActivatedAbility
	{
		public override string GetName()
		{
			return "Hide in Shadows";
		}

		public override string GetID()
		{
			return "UA_T_Hid";
		}

		public override string GetCommand()
		{
			return "HideInShadows";
		}

		public override string GetSprite()
		{
			return "FarmerAbilityAtlas,icon_skill_hide_in_shadows_highlight";
		}

		public override int GetStaminaCost()
		{
			return 2;
		}

		public int GetDuration()
		{
			if (Level >= 3)
			{
				return 8;
			}
			if (Level == 2)
			{
				return 5;
			}
			return 3;
		}

		public override string[] GetLevelTextLines()
		{
			return new string[] {
				"Hide for 3 turns. Enemies lose track of you.",
				"Hide for 5 turns.",
				"Hide for 8 turns.",
			};
		}

		public override bool OnActivated()
		{
			// An existing Hidden effect is lengthened, not replaced. For example, 2 turns left
			// plus a level 2 use leaves 7. The effect images are refreshed afterwards so the new
			// count shows.
			if (Player.HasEffect("Hidden"))
			{
				Player.GetEffect("Hidden").Duration += GetDuration();
				Player.UpdateEffectImages();
			}
			else
			{
				Player.ApplyEffect(new QualeVel.Effects.Hidden(GetDuration()));
			}
			// Stamina is taken in both branches, after the effect is set.
			AdventureController.Controller.Stamina -= GetStaminaCost();
			Player.CurrentCell.PlayOneoffAnimation("blockhead/smoke_puff", 0, new UnityEngine.Vector3(0, -24, -100));
			Player.PlaySound("poof");
			return true;
		}
	}
}
