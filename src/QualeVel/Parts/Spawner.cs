/*
 * Spawns creatures around the owner on a rolled delay while the player is near. The first
 * EnteredCell rolls Delay into Count. Count goes down on each BeginTurn in which both actors have
 * a cell and the owner is visible, within 7 cells of the player and not Frozen. When Count drops
 * below zero, Delay is re-rolled, the owner animates, and up to a rolled Number of Creature actors
 * go into shuffled unoccupied adjacent cells. Exceptions are logged.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Wintellect.PowerCollections;

namespace QualeVel.Parts
{
	public class Spawner : IPart {
		public string Creature = "MushroomGuy";
		public string Delay = "1d3";
		public string Number = "1";
		/// <summary>
		/// -1 means not yet rolled. If a qualifying BeginTurn comes before any EnteredCell, Count
		/// falls to -2 and spawns at once.
		/// </summary>
		public int Count = -1;

		public Spawner()	{	
		}

		public override void Register(Actor Object)
		{
			Object.RegisterPartEvent(this, "BeginTurn");
			Object.RegisterPartEvent(this, "EnteredCell");
		}
		
		public override bool FireEvent(ActorEvent E)
		{
			if (E.ID == "EnteredCell") {
				if (Count == -1) {
					Count = Rules.Roll(Delay);
				}
				return true;
			}
			if (E.ID == "BeginTurn")
			{
				try {
				if (ParentObject.CurrentCell != null && Player.CurrentCell != null && 
				    ParentObject.Visible && ParentObject.CellDistanceTo(Player) <= 7 && 
				    !ParentObject.HasEffect("Frozen"))
				{
					Count--;
					// The test is below zero, not at zero: a Delay roll of 2 counts 2 to 1, 1 to
					// 0, 0 to -1, and spawns on the third qualifying turn.
					if (Count < 0)
					{
						Count = Rules.Roll(Delay);
						SoundManager.PlaySound("Popping");
						List<Cell> Cells = ParentObject.CurrentCell.GetAdjacentCells();
						Cell[] RandCells = Algorithms.RandomShuffle<Cell>(Cells);
						LeanTween.finish(ParentObject.pPhysics.Skeleton.Bones[0].BoneObject);
						LeanTween.punchscale(ParentObject.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(0.45f, 0.45f), 0.95f);
						LeanTween.punchrotate(ParentObject.pPhysics.Skeleton.Bones[0].BoneObject, 4f, 0.95f);
						int i = Rules.Roll(Number);
						foreach (Cell C in RandCells)
						{
							if (C.IsUnoccupied())
							{
								Actor A = C.AddActor(ActorFactory.CreateActor(Creature));
								AdventureController.Controller.AddActiveActor(A, true);
								// The new creature is sent to the spawner's position and then back
								// to its own cell at HurryWalkSpeed 150, while its skeleton scales
								// in from zero.
								Vector3 MyPosition = A.WorldPosition;
								A.WalkTo(this.ParentObject.WorldPosition);
								A.pPhysics.HurryWalkSpeed = 150f;
								A.WalkTo(MyPosition);
								LeanTween.scalefrom(A.pPhysics.Skeleton.SkeletonRoot, new Vector3(0, 0, 1), 0.25f);
								// Stops after Number creatures; fewer appear when there are not
								// enough unoccupied cells.
								i--;
								if (i <= 0)
									return true;
							}
						}
					}
				}
				} catch (Exception ex) {
					Debug.LogError("Error during spawner BeginTurn: " + ex.ToString());
				}
			}
			return base.FireEvent(E);
		}
	}
}
