namespace QualeVel
{
	public enum TargetedAbilityShape
	{
		Square,
		Cell,
		Direction,
		Line,
		MirroredLine,
		Cone,
		Building
	}

	// Internal because GetOnSelected returns a nested type of the internal ViewTargetedAbility.
	internal abstract class BaseTargetedAbility : BaseAdventuringAbility
	{
		public override BaseAdventuringAbilityType GetAbilityType()
		{
			return BaseAdventuringAbilityType.Targeted;
		}

		public override string GetDescription()
		{
			return "Press icon to use, then tap a target and press the tick.";
		}

		public virtual int GetRadius()
		{
			return 0;
		}

		public virtual int GetRange()
		{
			return 6;
		}

		public virtual TargetedAbilityShape GetShape()
		{
			return TargetedAbilityShape.Square;
		}

		public abstract ViewTargetedAbility._OnSelected GetOnSelected();

		public override void OnClickedInternal()
		{
			if (Player == null || !Player.AllowedToAct() || !CanUse())
			{
				return;
			}
			ViewTargetedAbility Targeting = AdventureController.Controller.Views["TargetedAbility"] as ViewTargetedAbility;
			Targeting.Range = GetRange();
			Targeting.Radius = GetRadius();
			Targeting.Shape = GetShape();
			Targeting.OnSelected = GetOnSelected();
			Targeting.Ability = this;
			AdventureController.Controller.Views.SetView("TargetedAbility");
		}

		// True when the cell is in sight and within range; otherwise says so and closes the targeting view.
		protected bool InRange(int x, int y)
		{
			Cell C = AdventureController.Controller.CurrentMap.GetCell(x, y);
			if (C == null || !C.Visible || Player.CurrentCell.DistanceTo(C) > GetRange())
			{
				ViewEffects.FloatingBannerText("That's out of range.");
				SoundManager.PlaySound("AbilityFail");
				AdventureController.Controller.Views.SetView("Dungeon");
				return false;
			}
			return true;
		}
	}
}
