/*
 * Building handles two actor events: a tap on a building in the town, and a request for
 * decorate-mode actions. A tap does nothing on a building still under construction or on a plot.
 * Otherwise it collects one finished job of this building, if there is one. Failing that, it
 * builds radial actions from the blueprint's "Job*" property groups plus an Info entry and shows
 * them as the actor's pie menu. Decorate mode appends move, upgrade, downgrade and delete commands
 * to a list passed in the event, gated by the building's level and max level from BuildingManager.
 * UpdateOverlays keeps the overlay sprite bones matched to the current level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QualeVel.Parts
{
	public class Building : IPart
	{
		public Building()
		{
		}

		public override void Register(Actor Object)
		{
			Object.RegisterPartEvent(this, "OnClickBuilding");
			Object.RegisterPartEvent(this, "GetDecorateRadialActions");
		}

		// Shows the "UpgradeOverlay<n>" tag sprites for every level above the first
		public void UpdateOverlays(bool bAnimate)
		{
			ActorBlueprint Blueprint = ParentObject.GetBlueprint();
			int Level = BuildingManager.GetBuildingLevel(ParentObject.Blueprint);
			Skeleton Skeleton = ParentObject.pPhysics.Skeleton;

			// Only the tags UpgradeOverlay1 to UpgradeOverlay10 are looked at, and an overlay is
			// handled only if the blueprint carries its tag.
			for (int n = 1; n <= 10; n++)
			{
				string BoneName = "UpgradeOverlay" + n;
				if (!Blueprint.HasTag(BoneName))
				{
					continue;
				}

				// At Level 3, overlays 1 and 2 are shown and 3 to 10 are removed. At Level 1 every
				// overlay is removed.
				if (n < Level)
				{
					if (!Skeleton.HasNamedBone(BoneName))
					{
						// The tag's value is used as the sprite ID, anchored at bottom-center and
						// not taken from the reusable pool.
						Skeleton.AddNamedBone(BoneName, SpriteManager.Instance.CreateSprite(Blueprint.GetTag(BoneName, string.Empty), exPlane.Anchor.BotCenter, false));
						// Each overlay gets its own depth of -1 - n, so overlay 1 sits at z -2 and
						// overlay 3 at z -4. This keeps the stacking order fixed.
						Skeleton.NamedBones[BoneName].Offset = new Vector3(0, 0, -1 - n);
						// The punch and the hammering sound play only when a bone is newly added.
						// Calling this again at an unchanged level shows no animation.
						if (bAnimate)
						{
							LeanTween.punchscale(Skeleton.NamedBones[BoneName].BoneObject, new Vector3(0.4f, 0.4f, 0), 1);
							SoundManager.PlaySound("Hammering");
						}
					}
				}
				else
				{
					// Overlays at or above the current level are dropped, which is how a downgrade
					// removes the art of the lost level.
					Skeleton.DestroyNamedBone(BoneName);
				}
			}
		}

		public override bool FireEvent(ActorEvent E)
		{
			if (E.ID == "OnClickBuilding")
			{
				// A plot answers the same tap through its own PlotSlot part, so this part leaves
				// it alone.
				if (Rules.BuildingBeingBuilt(ParentObject.ID) || ParentObject.HasPart("PlotSlot"))
				{
					return true;
				}

				// Recorded before the job check, so the actor is set even when the tap only
				// collects a job.
				TownController.Instance.LastMenuActor = ParentObject;

				// A finished job shows its collect bubble over the building: the tap collects it
				foreach (string JobTypeID in JobController.RunningJobs.Keys)
				{
					// Jobs are checked in RunningJobs key order, and at most one job is collected
					// per tap.
					if (JobController.JobIsRunningAndComplete(JobTypeID, ParentObject.ID))
					{
						JobController.CompleteJob(JobTypeID, ParentObject.ID);
						return true;
					}
				}

				List<RadialAction> Actions = GetTownRadialActions();
				if (Actions.Count > 0)
				{
					ShowRadialMenu(Actions);
				}
				return true;
			}

			if (E.ID == "GetDecorateRadialActions")
			{
				List<RadialAction> Actions = E.GetParameter("List") as List<RadialAction>;
				string ID = ParentObject.ID;

				// Each command string carries the actor ID after '=', so the handler knows which
				// building to act on.
				Actions.Add(new RadialAction("Command:MoveBuilding=" + ID, "Decorate Move", "Images/Radial/move"));

				int Level = BuildingManager.GetBuildingLevel(ParentObject.Blueprint);
				int MaxLevel = BuildingManager.GetBuildingMaxLevel(ParentObject.Blueprint);
				// At Level 1 with MaxLevel 3, this adds Upgrade and skips Downgrade. At Level 3 it
				// is the other way round.
				if (Level < MaxLevel)
				{
					Actions.Add(new RadialAction("Command:UpgradeBuilding=" + ID, "Decorate Upgrade", "Images/Radial/upgrade"));
				}
				if (Level > 1)
				{
					Actions.Add(new RadialAction("Command:DowngradeBuilding=" + ID, "Decorate Downgrade", "Images/Radial/downgrade"));
				}

				// Plots and class buildings carry the town's progress, so only plain buildings and decorations can be removed
				if (!ParentObject.HasPart("PlotSlot") && !ParentObject.HasPart("ClassBuilding"))
				{
					Actions.Add(new RadialAction("Command:DeleteBuilding=" + ID, "Decorate Delete", "Images/Radial/delete"));
				}
				return true;
			}

			return true;
		}

		// One entry per "Job*" property group of the blueprint; class and building upgrades open their detail views
		List<RadialAction> GetTownRadialActions()
		{
			List<RadialAction> Actions = new List<RadialAction>();
			ClassBuilding ClassPart = ParentObject.GetPart<ClassBuilding>();

			// Menu order follows the enumeration order of the blueprint's property dictionary. A
			// group without an "ID" entry produces no button.
			foreach (string Key in ParentObject.GetBlueprint().Properties.Keys)
			{
				Dictionary<string, string> Job = ParentObject.GetBlueprint().Properties[Key];
				if (!Key.StartsWith("Job") || !Job.ContainsKey("ID"))
				{
					continue;
				}

				string Handler = Job.ContainsKey("Handler") ? Job["Handler"] : string.Empty;
				string Command = "Command:Job-" + Job["ID"];
				// With Class "Knight", a Handler of "UpgradeKnight_" opens the class detail
				// instead of running the job. The class test comes before the building test, so a
				// handler that matches both goes to the class detail.
				if (ClassPart != null && Handler == "Upgrade" + ClassPart.Class + "_")
				{
					Command = "Command:ClassDetail-" + Job["ID"];
				}
				else if (ClassPart != null && Handler == "Upgrade" + ClassPart.Building + "_")
				{
					Command = "Command:BuildingDetail-" + Job["ID"];
				}

				// A job group without an "Icon" entry falls back to Images/Radial/job.
				string Icon = Job.ContainsKey("Icon") ? Job["Icon"] : "job";
				Actions.Add(new RadialAction(Command, string.Empty, "Images/Radial/" + Icon));
			}

			Actions.Add(new RadialAction("Command:Info", string.Empty, "Images/Radial/info"));
			return Actions;
		}

		void ShowRadialMenu(List<RadialAction> Actions)
		{
			Actor A = ParentObject;
			// The PieMenu component is added once per actor and reused. Its Sprite is the first
			// skeleton bone's exSprite.
			if (A.Menu == null)
			{
				A.Menu = A.GO.AddComponent<PieMenu>();
				A.Menu.Sprite = A.pPhysics.Skeleton.Bones[0].BoneObject.GetComponent<exSprite>();
			}

			// The item array is rebuilt on every show, so items from an earlier menu never carry
			// over.
			A.Menu.menuItems = new PieMenuItem[Actions.Count];
			for (int i = 0; i < Actions.Count; i++)
			{
				A.Menu.menuItems[i] = new PieMenuItem();
				A.Menu.menuItems[i].command = Actions[i].Command;
				A.Menu.menuItems[i].Input = Actions[i].Input;
				A.Menu.menuItems[i].icon = Resources.Load(Actions[i].Icon) as Texture2D;
			}

			// The menu is placed 200 units nearer on z than the root bone, so it draws over the
			// building.
			A.Menu.transform.position = A.pPhysics.Skeleton.Bones[0].BoneObject.transform.position + new Vector3(0, 0, -200);
			A.Menu.spacing = 22;

			// Any other open pie menu is closed first, so only this one is shown.
			PieMenuManager.Instance.CloseAll();
			PieMenuManager.Instance.Show(A.Menu);
		}
	}
}
