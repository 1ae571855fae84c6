/*
 * On the first sight of this instance, unless Woods1 was won, shows the BigIckyScream chat once.
 * On BeforeDeath it plays a fading death effect in the boss's cell after 0.05 seconds. While
 * Woods1 is still unwon, a MushroomGuy then fades and grows in on the cell to the east and walks
 * off after its chat.
 */
using System;
using UnityEngine;

namespace QualeVel.Parts
{
	public class IckyDeathSequence : IPart
	{
		private bool bChat;

		public IckyDeathSequence()
		{
		}

		public override void Register(Actor Object)
		{
			Object.RegisterPartEvent(this, "Seen");
			Object.RegisterPartEvent(this, "BeforeDeath");
		}

		public override bool FireEvent(ActorEvent E)
		{
			if (E.ID == "Seen" && !this.bChat && !Rules.WonDungeonOnAnyLevel("Woods1"))
			{
				this.bChat = true;
				ViewManager.Manager.QuickChat("BigIckyScream", null, false);
			}
			if (E.ID == "BeforeDeath")
			{
				// The cell is captured now because the delayed callback runs later and must not
				// depend on the boss's state at that time.
				Cell BossCell = this.ParentObject.CurrentCell;
				Player.After(0.05f, delegate
				{
					Actor actor = ActorFactory.Factory.CreateObject("Object");
					// This property is one of the markers that BossPart's AfterDeath sweep skips.
					actor.Property.Add("nobossdeath", "true");
					BossCell.AddActor(actor);
					actor.PlaySpriterAnimation("boss slime/idle");
					actor.Update();
					(actor.pPhysics.Skeleton.Bones[0] as SpriterAnimationBone).bStopped = true;
					// The effect is shifted 32 units right, then squashed to zero height and faded
					// to 0.25 alpha over 2.5 seconds; the shell's 3.5 second Temporary duration
					// outlasts the tweens.
					actor.pPhysics.Positionx += 32f;
					LeanTween.scale(actor.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(1.2f, 0f, 1f), 2.5f);
					LeanTween.alpha(actor.pPhysics.Skeleton.Bones[0].BoneObject, 0.25f, 2.5f);
					GameObject shell = actor.GetShell();
					shell.AddComponent<Temporary>();
					shell.GetComponent<Temporary>().Duration = 3.5f;
					if (!Rules.WonDungeonOnAnyLevel("Woods1"))
					{
						Actor Shroom = ActorFactory.Factory.CreateObject("MushroomGuy");
						BossCell.GetCellFromDirection("E").AddActor(Shroom);
						Shroom.PlaySpriterTagAnimation("Animation_Idle", null);
						(Shroom.pPhysics.Skeleton.Bones[0] as SpriterAnimationBone).bStopped = true;
						LeanTween.scalefrom(Shroom.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(0.2f, 0.2f), 2f);
						LeanTween.alphafrom(Shroom.pPhysics.Skeleton.Bones[0].BoneObject, 0f, 2f);
						// The mushroom is removed from the cell list and its CurrentCell cleared
						// while its sprite stays in place.
						Shroom.CurrentCell.RemoveActor(Shroom);
						Shroom.CurrentCell = null;
						Player.After(2f, delegate
						{
							Shroom.PlaySpriterTagAnimation("Animation_Walk", null);
							ViewManager.Manager.ShowChat("ShroomEep", delegate
							{
								// The walk target is 5000 units to the right, set only once the
								// ShroomEep chat invokes its callback.
								Shroom.pPhysics.WalkTarget = Shroom.pPhysics.Position + new Vector3(5000f, 0f, 0f);
								Player.After(2f, delegate
								{
								});
							}, null);
						});
					}
				});
			}
			return true;
		}
	}
}
