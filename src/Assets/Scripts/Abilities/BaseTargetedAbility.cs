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
				AdventureController.Controller.Views.SetView("Dungeon");
				return Refuse("That's out of range.");
			}
			return true;
		}

		// Spends the turn and bursts over the selected area (fire, or a magic burst), hitting every enemy in it.
		protected void Burst(int x, int y, string _Animation, string _Sound, bool bFire)
		{
			Cell Center = AdventureController.Controller.CurrentMap.GetCell(x, y);
			SpendTurn();
			Player.PlaySpriterAnimation(_Animation);
			Player.PlaySound(_Sound);
			int n = 0;
			foreach (Cell C in Center.GetAdjacentCells(GetRadius(), true))
			{
				if (bFire)
				{
					C.Flames(n * 0.03f);
				}
				else
				{
					C.PlayOneoffAnimation("spells/groundfire", 0.1f, new UnityEngine.Vector3(0, 0, -50));
				}
				n++;
			}
			HitEnemiesAround(Center, GetRadius(), bFire ? "Fire" : string.Empty);
			Player.FireEvent(new ActorEvent("GenericWeaponTriggerUltimate", "Cell", Center));
			AdventureController.Controller.Views.SetView("Dungeon");
		}
	}
}
