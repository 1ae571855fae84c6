/*
 * Counts down a slime's acting turns, then hatches it into a larger slime picked by dungeon
 * difficulty, leaves a fading sprite of the small slime and destroys it. EnteredCell adds the
 * slime to the controller's active actors. BeginTurn and AITakeAction share one countdown, guarded
 * by the physics bActed flag.
 */
using System;
using UnityEngine;

using QualeVel.Parts;

namespace QualeVel.Parts {
	public class BlackSlime : IPart	{
		public string HardObject = "BigBlackSlime_HARD";
		public string EasyObject = "BigBlackSlime_EASY";
		public string SavageObject = "BigBlackSlime_SAVAGE";
		/// <summary>
		/// Acting turns left before hatching; with the default 7, the seventh counted turn hatches.
		/// </summary>
		public int Count = 7;
		
		public BlackSlime()	{
		}
		
		public override void Register(Actor Object)
		{
			Object.RegisterPartEvent(this, "EnteredCell");
			Object.RegisterPartEvent(this, "BeginTurn");
			Object.RegisterPartEvent(this, "AITakeAction");
		}
		
		public override bool FireEvent(ActorEvent E)
		{
			if (E.ID == "EnteredCell") {
				AdventureController.Controller.AddActiveActor(ParentObject, true);
			}
			if (E.ID == "BeginTurn" || E.ID == "AITakeAction")
			{
				// Both turn events can arrive in one turn; once bActed is set, a later event skips
				// the countdown instead of ticking it again.
				if (ParentObject.pPhysics.bActed)
					return true;

				ParentObject.pPhysics.bActed = true;
				Count--;
				if (Count <= 0)
				{
					if	(ParentObject.CurrentCell	!= null) {
						Actor A = null;
						if (ParentObject.CurrentCell.CombatObject != null)
							return true;
						// Easy and Savage choose their own blueprint; every other difficulty falls
						// back to HardObject.
						if (AdventureController.CurrentDifficulty == AdventureController.DungeonDifficulty.Easy)
							A = ParentObject.CurrentCell.AddActor(EasyObject);
						else if (AdventureController.CurrentDifficulty == AdventureController.DungeonDifficulty.Savage)
							A = ParentObject.CurrentCell.AddActor(SavageObject);
						else
							A = ParentObject.CurrentCell.AddActor(HardObject);

						if (A != null) {
							// The hatched slime is flagged NoLoot and grows in from zero scale
							// over half a second.
							A.SetLongProperty("NoLoot", 1);
							LeanTween.scalefrom(A.pPhysics.Skeleton.SkeletonRoot, new Vector3(0, 0, 0), 0.5f);
						}

						SoundManager.PlaySound("slurp");
					}
					// This also runs when the slime has no cell: the sprite shrinks and fades over
					// one second, and Temporary keeps it one second.
					GameObject Object = SpriteManager.Instance.CreateSprite("DungeonAtlas3,BlackSlime");
					Object.transform.position = ParentObject.pPhysics.Position;
					Temporary.Add(Object, 1f, 0);
					iTween.ScaleTo(Object, new Vector3(0, 0, 1f), 1f);
					LeanTween.alpha(Object, 0, 1f);
					ParentObject.Destroy();
				} else	{
					// Not ready yet: the root bone gets a short scale pulse.
					LeanTween.punchscale(ParentObject.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(0.15f, 0.15f, 1f), 1f);
				}
			}
			return true;
		}
	}
}
