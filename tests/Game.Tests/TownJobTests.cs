/*
 * Tests the town's timed jobs, started from a building's pie menu and collected when done: class
 * training, building upgrades, harvests, gathering and crafting. JobTown starts a quiet town with
 * a fixed set of buildings. TapBuilding and Open reach a job by tapping a building on screen, and
 * Finish moves a job's end time up so the job can be collected within the test. Assertions read
 * gold and other resources, gamestate values, JobController's running jobs and the dialog text.
 */
using System;
using QualeVel;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class TownJobTests
	{
		// A quiet town (no chat opens by itself) laid out as a save holds it: the Farm, a Forge, a Woodmill, a Cottage,
		// two rocks and two trees, each with its job.
		static Session JobTown(Action _Setup = null)
		{
			return Session.Town(() =>
			{
				Rules.SetGamestateInt("TownTutorialStage", 5);
				// Each entry ends with the building ID that FindBuildingByID and the tests use,
				// such as F1 for the Farm and T1 for the Spruce.
				Rules.SetGamestateString("Buildings", "10.26.Farm.F1,20.44.Forge.G1,14.20.Woodmill.W1,20.30.Cottage.C1,5.16.Rock1.R1,7.16.Rock2.R2,9.16.DeadTree1.D1,11.16.Spruce.T1,");
				// The ground is 30*60 = 1800 copies of the same character.
				Rules.SetGamestateString("TownGround", new string('5', 30 * 60));
				if (_Setup != null)
				{
					_Setup();
				}
			});
		}

		static Camera MainCamera
		{
			// The camera is looked up by name on each read, so it comes from whichever scene is
			// loaded.
			get { return GameObject.Find("Main Camera").GetComponent<Camera>(); }
		}

		// Brings the building into view and taps the middle of its sprite, as a player taps it.
		static void TapBuilding(Session _s, string _ID)
		{
			Actor A = TownController.Instance.FindBuildingByID(_ID);
			// The camera moves first and one frame runs, so the screen point below is taken from
			// the camera's new position.
			A.CenterCamera();
			_s.Run("frames 1");
			exSprite Sprite = A.pPhysics.Skeleton.Bones[0].BoneObject.GetComponent<exSprite>();
			Rect r = Sprite.boundingRect;
			// This is the screen position of the centre of the first bone's sprite bounding rect,
			// offset from the sprite's transform.
			Vector3 Screen = MainCamera.WorldToScreenPoint(Sprite.transform.position + new Vector3(r.x + r.width / 2, r.y + r.height / 2, 0));
			// Invariant culture keeps a dot as the decimal separator in the tapat command,
			// whatever the machine's locale.
			_s.Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "tapat {0} {1}", Screen.x, Screen.y));
		}

		// Opens a job from the building's pie menu.
		static void Open(Session _s, string _Building, string _Command)
		{
			// Tapping Town is skipped when the town view is already showing, as it is between jobs
			// within one test.
			if (_s.View != "Town")
			{
				_s.Run("tap Town");
			}
			TapBuilding(_s, _Building);
			_s.Run("tap " + _Command);
		}

		// The words of the dialog on screen (the dialog breaks its lines to fit)
		static string DialogText
		{
			// Splitting on null separators with RemoveEmptyEntries breaks on any whitespace, so
			// line breaks and repeated spaces collapse to single spaces.
			get { return string.Join(" ", (ViewManager.Manager["_Dialog"] as ViewGenericDialog).Text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)); }
		}

		// Time can't be waited out: the job's end time is moved to now, through the job record and the "RunningJobs" save.
		static void Finish(string _Job, string _Building)
		{
			JobStatus Status = JobController.GetJobStatus(_Job, _Building);
			// The second argument is the time still left, in ticks; for a job with an hour to run,
			// it is about an hour of ticks.
			JobController.UpdateJobEndtime(Status, Status.EndTime - DateTime.Now.Ticks);
		}

		[Fact]
		public void TrainingFarmersLevelsTheClassAndUnlocksItsNextAbility()
		{
			using (Session s = JobTown(() => Rules.SetResource("Gold", 1000)))
			{
				Open(s, "F1", "Command:ClassDetail-FarmerTrain");
				Assert.Equal("ClassDetails", s.View);
				string Shown = s.Run("show");
				Assert.Contains("\"Farmer\"", Shown);
				Assert.Contains("\"Level 1\"", Shown);
				// 250 is the training cost, charged on Start, so 1000 gold becomes 750.
				Assert.Contains("\"250\"", Shown);
				s.Run("tap ViewAbility:2");
				Assert.Contains("\"Pumpkin Bomb\"", s.Run("show"));
				s.Run("tap Back", "tap Start", "frames 1");
				Assert.Equal(750, Rules.GetResource("Gold"));
				// After one frame, a one-hour job shows 59 minutes 59 seconds left.
				Assert.Contains("\"Training... 59 minutes 59 seconds\"", s.Run("show"));
				Finish("FarmerTrain", "F1");
				s.Run("frames 1", "tap Collect");
				Assert.Equal(2, ClassManager.GetClassLevel("Farmer"));
				// Level 2 unlocks Pumpkin Bomb, recorded in the UA_F_Pum gamestate int.
				Assert.Equal(1, Rules.GetGamestateInt("UA_F_Pum", 0));
				Assert.Equal("Your Farmers reach level 2! You've unlocked Pumpkin Bomb Plant a pumpkin that bursts on the next creature to step on it.", DialogText);
				Assert.False(JobController.IsAnyJobRunning("FarmerTrain"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void StoppingTrainingRefundsItsCost()
		{
			using (Session s = JobTown(() => Rules.SetResource("Gold", 1000)))
			{
				Open(s, "F1", "Command:ClassDetail-FarmerTrain");
				// Start then Stop must give back the 250 gold and clear RunningJobs to an empty
				// string.
				s.Run("tap Start", "frames 1", "tap Stop", "frames 1");
				Assert.Equal(1000, Rules.GetResource("Gold"));
				Assert.False(JobController.IsAnyJobRunning("FarmerTrain"));
				Assert.Equal("", Rules.GetGamestateString("RunningJobs"));
				Assert.Contains("\"Level Up\"", s.Run("show"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void TrainingWithoutEnoughGoldShowsTheCostInRedAndIsRefused()
		{
			using (Session s = JobTown(() => Rules.SetResource("Gold", 100)))
			{
				Open(s, "F1", "Command:ClassDetail-FarmerTrain");
				ViewResource Cost = ViewManager.Manager["ClassDetails"].Controls["DialogBackground"]["Cost0"] as ViewResource;
				// The cost is shown in red because the 100 gold is less than the price.
				Assert.Equal(new Color(1.0f, 0.1f, 0.1f, 1.0f), Cost.Text.GetComponent<exSpriteFont>().topColor);
				s.Run("tap Start");
				Assert.Equal("_Dialog", s.View);
				Assert.Equal("You don't have enough gold.", DialogText);
				Assert.False(JobController.IsAnyJobRunning("FarmerTrain"));
				Assert.Equal(100, Rules.GetResource("Gold"));
			}
		}

		[Fact]
		public void AnotherJobAtTheSameBuildingIsRefused()
		{
			using (Session s = JobTown(() => Rules.SetResource("Gold", 1000)))
			{
				Open(s, "F1", "Command:Job-Farm1");
				// The harvest keeps F1 busy, so a second job there is refused before any gold is
				// taken.
				s.Run("tap Start", "tap Back");
				Open(s, "F1", "Command:ClassDetail-FarmerTrain");
				s.Run("tap Start");
				Assert.Equal("You already have another job running at this building. Stop or collect it to start a new one.", DialogText);
				Assert.False(JobController.IsAnyJobRunning("FarmerTrain"));
				Assert.Equal(1000, Rules.GetResource("Gold"));
			}
		}

		[Fact]
		public void UpgradingTheFarmRaisesItsLevelAndShowsItsOverlay()
		{
			using (Session s = JobTown(() => Rules.SetResource("Gold", 1000)))
			{
				Open(s, "F1", "Command:BuildingDetail-FarmUpgrade");
				Assert.Equal("BuildingDetails", s.View);
				string Shown = s.Run("show");
				Assert.Contains("\"Level 1\"", Shown);
				Assert.Contains("\"500\"", Shown);
				s.Run("tap Start", "frames 1");
				// The upgrade costs 500 of the 1000 gold.
				Assert.Equal(500, Rules.GetResource("Gold"));
				Finish("FarmUpgrade", "F1");
				s.Run("frames 1", "tap Collect");
				Assert.Equal(2, Rules.GetGamestateInt("Level_Farm", 1));
				// At level 2 the farm gains an UpgradeOverlay1 bone on its skeleton.
				Assert.True(TownController.Instance.FindBuildingByID("F1").pPhysics.Skeleton.HasNamedBone("UpgradeOverlay1"));
				Assert.Equal("Town", s.View);
				Open(s, "F1", "Command:BuildingDetail-FarmUpgrade");
				s.Run("tap Back");
				// Back from the details, reopened after the upgrade, lands on the Shop view.
				Assert.Equal("Shop", s.View);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void AHarvestHurriedWithJewelsIsCollectedFromItsBubble()
		{
			using (Session s = JobTown(() => Rules.SetResource("Jewel", 2)))
			{
				Open(s, "F1", "Command:Job-Farm1");
				Assert.Equal("JobDialog", s.View);
				string Shown = s.Run("show");
				Assert.Contains("\"Harvest\"", Shown);
				Assert.Contains("\"Harvest the fields for 500 gold.\"", Shown);
				Assert.Contains("\"Time: 8 hours\"", Shown);
				s.Run("tap Start", "frames 1");
				// Each Hurry costs a jewel and cuts four hours: 7:59 falls to 3:59, and the second
				// Hurry completes the job and spends the last jewel.
				Assert.Contains("\"Working... 7 hours 59 minutes\"", s.Run("show"));
				s.Run("tap Hurry", "frames 1");
				Assert.Contains("\"Working... 3 hours 59 minutes\"", s.Run("show"));
				s.Run("tap Hurry", "frames 1");
				Assert.Equal(0, Rules.GetResource("Jewel"));
				Assert.Contains("\"Complete!\"", s.Run("show"));
				s.Run("tap Back", "frames 2");
				// Back in the town, a CollectTarget bone marks the finished job for collection.
				Assert.True(TownController.Instance.FindBuildingByID("F1").pPhysics.Skeleton.HasNamedBone("CollectTarget"));
				s.Run("tap Collect");
				Assert.Equal(500, Rules.GetResource("Gold"));
				Assert.Equal("You collected 500 gold!", DialogText);
				Assert.False(JobController.IsAnyJobRunning("Farm1"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void HurryWithoutAJewelIsRefused()
		{
			using (Session s = JobTown())
			{
				Open(s, "F1", "Command:Job-Farm1");
				s.Run("tap Start", "tap Hurry");
				Assert.Equal("You don't have enough jewels.", DialogText);
				// More than 7.9 hours left shows that the refused Hurry took no time off the
				// eight-hour job.
				Assert.True(JobController.GetJobStatus("Farm1", "F1").HoursLeft > 7.9);
			}
		}

		[Fact]
		public void SmeltingNeedsFiveOreAndGivesAnIngot()
		{
			using (Session s = JobTown())
			{
				Open(s, "G1", "Command:Job-ForgeSmelt");
				s.Run("tap Start");
				// With no ore the job is refused; once there are 5 ore it starts and uses all 5.
				Assert.Equal("You don't have enough resources for this job.", DialogText);
				Assert.False(JobController.IsAnyJobRunning("ForgeSmelt"));
				Rules.SetResource("Ore", 5);
				s.Run("tap Back", "tap Start", "frames 1");
				Assert.Equal(0, Rules.GetResource("Ore"));
				Finish("ForgeSmelt", "G1");
				s.Run("frames 1", "tap Collect");
				Assert.Equal(1, Rules.GetResource("Ingot"));
				Assert.Equal("You collected 1 Ingot!", DialogText);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		// Each of the other jobs: started from its building's pie menu, finished, and collected with a tap on the building.
		[Fact]
		public void EveryOtherTownJobRunsFromItsBuildingsPieMenu()
		{
			using (Session s = JobTown(() => { Rules.SetResource("Gold", 1000); Rules.SetResource("Lumber", 5); }))
			{
				// Pairs of building ID and job name. Each job is started, finished and collected
				// by tapping its building, and any result dialog is closed before the next job.
				foreach (string[] Job in new[]
				{
					new[] { "W1", "WoodmillSaw" }, new[] { "F1", "FarmPumpkin" }, new[] { "F1", "FarmCornucopia" }, new[] { "F1", "FarmOxageddon" },
					new[] { "R1", "GatherOre" }, new[] { "R2", "GatherGold" }, new[] { "D1", "GatherLog" }, new[] { "T1", "TreeChop" }, new[] { "C1", "CottageSoup" }
				})
				{
					Open(s, Job[0], "Command:Job-" + Job[1]);
					s.Run("tap Start", "tap Back");
					// The job name is passed as the assert message, so a failure names the job.
					Assert.True(JobController.IsJobRunning(Job[1], Job[0]), Job[1]);
					Finish(Job[1], Job[0]);
					s.Run("frames 1");
					TapBuilding(s, Job[0]);
					Assert.False(JobController.IsAnyJobRunning(Job[1]), Job[1]);
					if (s.View == "_Dialog")
					{
						s.Run("tap Back");
					}
				}
				Assert.Equal(1, Rules.GetResource("Planks"));
				Assert.Equal(1, Rules.GetGamestateInt("UA_F_Pum", 0));
				Assert.Equal(1, Rules.GetGamestateInt("UA_F_Cor", 0));
				Assert.Equal(1, Rules.GetGamestateInt("UA_F_Ox", 0));
				Assert.Equal(1, Rules.GetResource("Ore"));
				// Gold must end at 175 or more: 1000, less the 100, 500 and 250 spent, plus 25
				// earned.
				Assert.True(Rules.GetResource("Gold") >= 1000 - 100 - 500 - 250 + 25);
				// Lumber falls from 5 to 2.
				Assert.Equal(2, Rules.GetResource("Lumber"));
				// Chopping T1 removes the tree from the town.
				Assert.Null(TownController.Instance.FindBuildingByID("T1"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void ARunningJobSurvivesAReloadWithItsProgressBar()
		{
			long End = (DateTime.Now + new TimeSpan(2, 0, 0)).Ticks;
			// The record holds the job name, a new GUID, an end two hours ahead and the building
			// ID, separated by colons, after a leading pipe.
			using (Session s = JobTown(() => Rules.SetGamestateString("RunningJobs", "|Farm1:" + Guid.NewGuid() + ":" + End + ":F1")))
			{
				s.Run("tap Town", "frames 1");
				Assert.True(JobController.IsJobRunning("Farm1", "F1"));
				Assert.True(TownController.Instance.FindBuildingByID("F1").HasPart("JobProgressBar"));
				// Some time has passed since End was taken, so less than two hours remain.
				Assert.Contains("\"1 hour 59 minutes\"", s.Run("show"));
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void ReachingLevelFiveAsksForOneOfTwoAbilities()
		{
			// Training from level 4 reaches level 5, where an ability choice is asked for.
			using (Session s = JobTown(() => { Rules.SetResource("Gold", 1000); Rules.SetGamestateInt("Farmer_Level", 4); }))
			{
				Open(s, "F1", "Command:ClassDetail-FarmerTrain");
				s.Run("tap Start");
				Finish("FarmerTrain", "F1");
				s.Run("frames 1", "tap Collect");
				Assert.Equal("PickClassAbility", s.View);
				string Shown = s.Run("show");
				Assert.Contains("\"Select your level 5 Farmer ability.\"", Shown);
				Assert.Contains("\"Pitchfork Poke\"", Shown);
				Assert.Contains("\"Pumpkin Throw\"", Shown);
				s.Run("tap SelectOptionB");
				// SelectOptionB stores B as the level 5 choice and returns to the town.
				Assert.Equal("B", ClassManager.GetSelectedAbility("Farmer", 5));
				Assert.Equal("Town", s.View);
				Assert.Empty(EngineHost.Exceptions);
			}
		}

		[Fact]
		public void AnUnpickedLevelFiveAbilityIsAskedForWhenTheTownLoads()
		{
			// At level 5 with no choice saved, the pick is asked for as soon as the town loads,
			// before any tap.
			using (Session s = JobTown(() => Rules.SetGamestateInt("Farmer_Level", 5)))
			{
				Assert.Equal("PickClassAbility", s.View);
				s.Run("tap SelectOptionA");
				Assert.Equal("A", ClassManager.GetSelectedAbility("Farmer", 5));
			}
		}
	}
}
