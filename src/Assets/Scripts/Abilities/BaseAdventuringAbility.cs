using System;
using System.Collections.Generic;

namespace QualeVel
{
	public enum BaseAdventuringAbilityType
	{
		Activated,
		Directional,
		Targeted,
		CellTarget,
		Melee
	}

	public abstract class BaseAdventuringAbility
	{
		public int Level = 0;
		public bool bCanLevel = true;
		public bool bUltimate = false;
		public bool IsSelected = false;
		public ViewAbilityButton Button;
		public event Action OnToggled;

		public Actor Player
		{
			get
			{
				return AdventureController.Controller.Player;
			}
		}

		public void ClearOnToggled()
		{
			OnToggled = null;
		}

		// The one place that changes IsSelected: runs OnSelected/OnDeselected and tells the button.
		public void SetSelected(bool bSelected)
		{
			if (IsSelected == bSelected)
			{
				return;
			}
			IsSelected = bSelected;
			if (bSelected)
			{
				OnSelected();
			}
			else
			{
				OnDeselected();
			}
			if (OnToggled != null)
			{
				OnToggled();
			}
		}

		public virtual string GetName()
		{
			return GetType().Name;
		}

		public virtual string GetID()
		{
			return string.Empty;
		}

		public virtual string GetDescription()
		{
			return "Press icon to use.";
		}

		public virtual string GetSprite()
		{
			return "FarmerAbilityAtlas,icon_skill_pitchfork_highlight";
		}

		public virtual string GetCommand()
		{
			return GetType().Name;
		}

		public virtual int GetStaminaCost()
		{
			return 0;
		}

		public virtual string[] GetLevelTextLines()
		{
			return new string[] { GetLevelText() };
		}

		public virtual string GetLevelText()
		{
			return GetDescription();
		}

		public virtual int GetDamageModifier()
		{
			return 0;
		}

		// _Level -1 means the current level.
		public virtual float GetDamageMultiplier(int _Level)
		{
			return 1f;
		}

		public abstract BaseAdventuringAbilityType GetAbilityType();

		public virtual int GetLowerDamage()
		{
			return Math.Max(0, (int)(AdventureController.Controller.PlayerClass.GetLowerDamage() * GetDamageMultiplier(-1)) + GetDamageModifier());
		}

		public virtual int GetUpperDamage()
		{
			return Math.Max(0, (int)(AdventureController.Controller.PlayerClass.GetUpperDamage() * GetDamageMultiplier(-1)) + GetDamageModifier());
		}

		// false: the move was used by the ability and the player does not step.
		public virtual bool OnBeforeMove(string Dir)
		{
			return true;
		}

		public virtual bool BeforeAttack(Actor Target)
		{
			return true;
		}

		public virtual void AfterAttack(Actor Target, string Dir)
		{
		}

		public virtual void BeforeBasicAttack(Actor Target, string Dir)
		{
		}

		public virtual void AfterBasicAttack(Actor Target, string Dir)
		{
		}

		public virtual void OnAfterAttack(int Damage)
		{
		}

		// A tap on a cell next to the player steps (or attacks) that way.
		public virtual bool OnTileClicked(int x, int y)
		{
			if (Player == null || Player.CurrentCell == null || !Player.AllowedToAct())
			{
				return false;
			}
			Cell Target = AdventureController.Controller.CurrentMap.GetCell(x, y);
			if (Target == null || Player.CurrentCell.DistanceTo(Target) != 1)
			{
				return false;
			}
			AdventureController.Controller.OnCommand("CommandMove" + Player.CurrentCell.GetDirectionFromCell(Target));
			return true;
		}

		// Clicked from the targeting view: leave it, and use this ability unless it was the one being aimed.
		public virtual void OnClicked()
		{
			ViewTargetedAbility Targeting = AdventureController.Controller.Views["TargetedAbility"] as ViewTargetedAbility;
			bool bWasAiming = Targeting != null && Targeting.Ability == this;
			AdventureController.Controller.Views.SetView("Dungeon");
			if (!bWasAiming)
			{
				OnClickedInternal();
			}
		}

		// Default for directional, cell-target and melee abilities: toggle the selection.
		public virtual void OnClickedInternal()
		{
			if (IsSelected)
			{
				AdventureController.Controller.SelectDefaultMelee();
				return;
			}
			if (!CanUse())
			{
				return;
			}
			BaseAdventuringAbility Previous = AdventureController.Controller.SelectedAbility;
			if (Previous != null && Previous != this)
			{
				Previous.SetSelected(false);
			}
			AdventureController.Controller.SelectedAbility = this;
			SetSelected(true);
		}

		public virtual void LevelUp()
		{
			Level++;
		}

		public virtual void BeginTurn()
		{
		}

		// false: the wait was used by the ability.
		public virtual bool BeforeWait()
		{
			return true;
		}

		public virtual void OnSelected()
		{
		}

		public virtual void OnDeselected()
		{
		}

		protected bool CanUse()
		{
			if (bCanLevel && Level <= 0)
			{
				return Refuse("You haven't unlocked that ability yet.");
			}
			if (AdventureController.Controller.Stamina < GetStaminaCost())
			{
				return Refuse("Not enough stamina.");
			}
			return true;
		}

		protected void SpendTurn()
		{
			AdventureController.Controller.Stamina -= GetStaminaCost();
			Player.pPhysics.bActed = true;
		}

		// Says why the ability can't be used; false, so a caller can return it.
		protected bool Refuse(string _Text)
		{
			ViewEffects.FloatingBannerText(_Text);
			SoundManager.PlaySound("AbilityFail");
			return false;
		}

		// Hits every enemy within _Radius of _Center with this ability's damage; returns them.
		protected List<Actor> HitEnemiesAround(Cell _Center, int _Radius, string _DamageType = "")
		{
			List<Actor> Targets = GetEnemiesAround(_Center, _Radius);
			foreach (Actor A in Targets)
			{
				Player.pPhysics.AttackActor(this, A, 0, null, _DamageType);
			}
			return Targets;
		}

		// Moves the player up to _Steps empty spaces towards _Dir and spends the stamina; refuses when the first space is taken.
		protected bool Dash(string _Dir, int _Steps)
		{
			Cell Destination = Player.CurrentCell;
			for (int i = 0; i < _Steps; i++)
			{
				Cell Next = Destination.GetCellFromDirection(_Dir);
				if (Next == null || !Next.IsWalkable() || Next.CombatObject != null)
				{
					break;
				}
				Destination = Next;
			}
			if (Destination == Player.CurrentCell)
			{
				return Refuse("There's something in the way.");
			}
			AdventureController.Controller.Stamina -= GetStaminaCost();
			Destination.AddActor(Player);
			Player.pPhysics.HurryWalk();
			Player.PlaySound("leaves");
			return true;
		}

		// Spends the turn and hits one creature with this ability's damage.
		protected void Shoot(Actor _Target, string _Animation)
		{
			SpendTurn();
			Player.pPhysics.Skeleton.PlaySpriterAnimation(_Animation);
			Player.PlaySound("zap");
			Player.pPhysics.AttackActor(this, _Target, 0, null);
		}

		// First visible creature (not the player) in a straight line, stopping at walls.
		protected Actor FindTargetInDirection(string Dir, int Range)
		{
			Cell C = Player.CurrentCell;
			for (int i = 0; i < Range && C != null; i++)
			{
				C = C.GetCellFromDirection(Dir);
				if (C == null || C.IsOccluding())
				{
					return null;
				}
				if (C.CombatObject != null && C.Visible && !C.CombatObject.IsPlayer())
				{
					return C.CombatObject;
				}
			}
			return null;
		}

		protected List<Actor> GetEnemiesAround(Cell Center, int Radius)
		{
			List<Actor> Result = new List<Actor>();
			foreach (Cell C in Center.GetAdjacentCells(Radius, true))
			{
				if (C.CombatObject != null && C.CombatObject.IsHostile() && !Result.Contains(C.CombatObject))
				{
					Result.Add(C.CombatObject);
				}
			}
			return Result;
		}
	}
}
