/*
 * A selectable ability that aims at one cell. Selecting it puts the target one step east of the
 * player, and direction presses and taps move it across visible cells. Setting Target keeps a
 * reusable marker sprite on that cell.
 */
using UnityEngine;

namespace QualeVel
{
	// While selected, directions move Target (shown by a marker) and waiting confirms it (BeforeWait).
	public abstract class BaseCellTargetAbility : BaseAdventuringAbility
	{
		private Cell _Target;
		private GameObject Marker;

		public Cell Target
		{
			get
			{
				return _Target;
			}
			set
			{
				_Target = value;
				// SetSelected changes IsSelected before OnSelected or OnDeselected runs, so
				// selecting shows the marker and deselecting destroys it.
				if (_Target == null || !IsSelected)
				{
					if (Marker != null)
					{
						GameObject.Destroy(Marker);
						Marker = null;
					}
					return;
				}
				if (Marker == null)
				{
					Marker = SpriteManager.Instance.CreateReusableSprite("AdventureUIAtlas1,range_target");
					Marker.SetActive(true);
				}
				Marker.transform.position = _Target.Center - new Vector3(0, 24, 100);
			}
		}

		public override BaseAdventuringAbilityType GetAbilityType()
		{
			return BaseAdventuringAbilityType.CellTarget;
		}

		public override string GetDescription()
		{
			return "Press icon to use, then use arrows to select target space, then press center icon.";
		}

		public override void BeginTurn()
		{
			if (IsSelected && Target == null && Player.CurrentCell != null)
			{
				// Restores a target that was lost, for example when no cell lay east of the
				// player.
				Target = Player.CurrentCell.GetCellFromDirection("E");
			}
		}

		public override void OnSelected()
		{
			Target = Player.CurrentCell.GetCellFromDirection("E");
		}

		public override void OnDeselected()
		{
			Target = null;
		}

		public override bool OnBeforeMove(string Dir)
		{
			if (Target != null)
			{
				Cell Next = Target.GetCellFromDirection(Dir);
				if (Next != null && Next.Visible)
				{
					Target = Next;
				}
			}
			// Always false, so steering the target never moves the player.
			return false;
		}

		public override bool OnTileClicked(int x, int y)
		{
			Cell C = AdventureController.Controller.CurrentMap.GetCell(x, y);
			if (C != null && C.Visible)
			{
				Target = C;
			}
			// Returns true even for an off-map or hidden cell, so a tap never falls through to
			// stepping.
			return true;
		}
	}
}
