/*
 * Runs timed building jobs. JobController.Init collects job definitions from actor blueprint
 * properties into Jobs, then InitJobs rebuilds RunningJobs from the '|'-separated "RunningJobs"
 * gamestate string. StartJob checks that the building is idle, calls the definition's Handler +
 * "Start" method in JobHandlers by reflection, sets an end time from "Duration", records the job
 * and deducts its "Cost". StopJob calls Handler + "Stop" and refunds the cost, and CompleteJob
 * calls Handler + "Complete" with the building ID once the end time has passed. Each running
 * JobStatus lives both in RunningJobs and as serialized text in gamestate, and adds, removes and
 * end-time changes edit both so they stay in step.
 */
using System;
using System.Reflection;
using QualeVel;
using UnityEngine;
using System.Collections.Generic;


namespace QualeVel
{
	/// <summary>
	/// Holds the hooks JobController finds by name as Handler + "Start", "Stop" or "Complete".
	/// Start and Stop methods must take no parameters and Complete methods must take the building
	/// ID string, because that is how they are invoked; a Start method returning false keeps the
	/// job from being created.
	/// </summary>
	public class JobHandlers
	{
		/// <summary>
		/// Available only when no entry under the "Cottage:1" key of RunningJobs belongs to this
		/// building.
		/// </summary>
		public static bool CottageSoup_IsAvailable(string BuildingID)
		{
			return 
				JobController.IsJobRunning("Cottage:1", BuildingID) == false;
		}
		 
		/// <summary>
		/// Returning true lets StartJob go on to record the job.
		/// </summary>
		public static bool CottageSoup_Start()
		{
			UnityEngine.Debug.LogWarning("Cottage start called!");
			return true;
		}
		
		public static bool CottageSoup_Complete(string BuildingID)
		{
			return true;
		}
	 
		public static bool UpgradeFarm_Complete(string BuildingID)
		{
			// Levels up by building type name; the given BuildingID is not used.
			BuildingManager.LevelUpBuilding("Farm"); 
	 		return true;	 		
		}		
		
		public static bool UpgradeFarmer_Complete(string BuildingID)
		{
			// The building ID is ignored here and in the other class upgrades; the class is
			// levelled up by name.
			ClassManager.LevelUpClass("Farmer");
	 		return true;
		}		
		
		public static bool UpgradeWarrior_Complete(string BuildingID)
		{
			ClassManager.LevelUpClass("Warrior");
	 		return true;
		}		
		
		public static bool UpgradeArcher_Complete(string BuildingID)
		{
			ClassManager.LevelUpClass("Archer");
	 		return true;
		}	

		
		public static bool UpgradeThief_Complete(string BuildingID)
		{
			ClassManager.LevelUpClass("Thief");
	 		return true;
		}	
		
		
		public static bool UpgradeWizard_Complete(string BuildingID)
		{
			ClassManager.LevelUpClass("Wizard");
	 		return true;
		}	
		
		
		public static bool UpgradeVampire_Complete(string BuildingID)
		{
			ClassManager.LevelUpClass("Vampire");
	 		return true;
		}			
		
		// Gather Jobs
		public static bool GatherLog_Complete(string BuildingID)
		{
			// Adds one unit and spawns one wood icon at the building, offset by -300 on z, with
			// values drawn from 45–135 and 700–1000 so the icons vary.
			Rules.AddResource("Lumber", 1);				
			QualeVel.Particles.ParticleManager.AddProjectile("TownUIAtlas1,icon_wood", 							
			TownController.Instance.FindBuildingByID(BuildingID).WorldPosition+
			 new Vector3(0, 0, -300), 
			 Rules.Random(45, 135), Rules.Random(700, 1000), new Vector3(0, -1800, 0), 1, 0, 1);
			return true;
		}		
		
		public static bool GatherOre_Complete(string BuildingID)
		{
			Rules.AddResource("Ore", 1);				
			QualeVel.Particles.ParticleManager.AddProjectile("TownUIAtlas1,icon_ore", 							
			TownController.Instance.FindBuildingByID(BuildingID).WorldPosition+
			 new Vector3(0, 0, -300), 
			 Rules.Random(45, 135), Rules.Random(700, 1000), new Vector3(0, -1800, 0), 1, 0, 1);
			return true;	
		}			
		
		public static bool GatherGold_Complete(string BuildingID)
		{
			// One coin icon is spawned per gold added, so the loop count of 25 matches the amount;
			// the building is looked up again on every pass.
			Rules.AddResource("Gold", 25);	
			for (int i = 0; i < 25; i++)
			{
				QualeVel.Particles.ParticleManager.AddProjectile("TownUIAtlas1,icon_coin", 							
				TownController.Instance.FindBuildingByID(BuildingID).WorldPosition+
				 new Vector3(0, 0, -300), 
				 Rules.Random(45, 135), Rules.Random(700, 1000), new Vector3(0, -1800, 0), 1, 0, 1);
			}
			return true;	
		}		
		
		// Farm
		public static bool FarmHarvest_Complete(string BuildingID)
		{
			// The dialog text is fixed, so it must be kept in line with the amount added below.
			ViewManager.Manager.ShowDialog("You collected 500 gold!", "Job Complete");
			Rules.AddResource("Gold", 500);
			return true;
		}
		
		public static bool FarmPumpkin_Complete(string BuildingID)
		{			
			// Records the unlock as a gamestate integer flag set to 1; the other farm unlocks
			// follow the same pattern.
			Rules.SetGamestateInt("UA_F_Pum", 1);
			ViewManager.Manager.ShowDialog("You unlocked Pumpkin Throw!", "Job Complete");
			return true;
		}
		
		public static bool FarmCornucopia_Complete(string BuildingID)
		{
			Rules.SetGamestateInt("UA_F_Cor", 1);
			ViewManager.Manager.ShowDialog("You unlocked Cornucopia!", "Job Complete");
			return true;
		}
		public static bool FarmOxageddon_Complete(string BuildingID)
		{
			Rules.SetGamestateInt("UA_F_Ox", 1);
			ViewManager.Manager.ShowDialog("You unlocked Oxageddon!", "Job Complete");
			return true;
		}
		
		// Inn
		public static bool UpgradeInn_Complete(string BuildingID)
		{
			// A missing level counts as 1, so the first upgrade stores 2; the Inn, found by name,
			// then gets UpdateOverlays(true).
			Rules.SetGamestateInt("Level_Inn", Rules.GetGamestateInt("Level_Inn", 1)+1);
			TownController.Instance.FindBuilding("Inn").GetPart < QualeVel.Parts.Building > ().UpdateOverlays(true);
			return true;
		}		
		
		// Forge
		
		public static bool UpgradeForge_Complete(string BuildingID)
		{
			Rules.SetGamestateInt("Level_Forge", Rules.GetGamestateInt("Level_Forge", 1)+1);
			TownController.Instance.FindBuilding("Forge").GetPart < QualeVel.Parts.Building > ().UpdateOverlays(true);
			return true;
		}		
		// Jobs
		public static bool ForgeSmelt_IsAvailable()
		{
			// Needs at least 5 ore, the amount ForgeSmelt_Start takes and ForgeSmelt_Stop gives
			// back.
			return Rules.GetResource("Ore") >= 5;
		}
		
		public static bool ForgeSmelt_Start()
		{
			// This deduction is separate from the definition's Cost, which StartJob also deducts
			// through UseResources.
			Rules.AddResource("Ore", -5);
			return true;
		}
		public static bool ForgeSmelt_Stop()
		{
			// Puts back the 5 ore taken at start; StopJob then also refunds the definition's Cost
			// through ReturnResources.
			Rules.AddResource("Ore", 5);
			return true;
		}
		
		public static bool ForgeSmelt_Complete(string BuildingID)
		{
			ViewManager.Manager.ShowDialog("You collected 1 Ingot!", "Job Complete");
			Rules.AddResource("Ingot", 1);
			return true;
		}
		
		// Trader
		public static bool UpgradeTrader_Complete(string BuildingID)
		{
			Rules.SetGamestateInt("Level_Trader", Rules.GetGamestateInt("Level_Trader", 1)+1);
			TownController.Instance.FindBuilding("Trader").GetPart < QualeVel.Parts.Building > ().UpdateOverlays(true);
			return true;
		}		
		
		// Tower
		public static bool UpgradeTower_Complete(string BuildingID)
		{
			Rules.SetGamestateInt("Level_Tower", Rules.GetGamestateInt("Level_Tower", 1)+1);
			TownController.Instance.FindBuilding("Tower").GetPart < QualeVel.Parts.Building > ().UpdateOverlays(true);
			return true;
		}	
		
		// Mansion
		public static bool UpgradeMansion_Complete(string BuildingID)
		{
			Rules.SetGamestateInt("Level_Mansion", Rules.GetGamestateInt("Level_Mansion", 1)+1);
			TownController.Instance.FindBuilding("Mansion").GetPart < QualeVel.Parts.Building > ().UpdateOverlays(true);
			return true;
		}	
		
		// Woodmill
		public static bool UpgradeWoodmill_Complete(string BuildingID)
		{
			Rules.SetGamestateInt("Level_Woodmill", Rules.GetGamestateInt("Level_Woodmill", 1)+1);
			TownController.Instance.FindBuilding("Woodmill").GetPart < QualeVel.Parts.Building > ().UpdateOverlays(true);
			return true;
		}		
			// Jobs
		public static bool WoodmillSaw_IsAvailable()
		{
			// Same 5-unit rule as the forge, using lumber.
			return Rules.GetResource("Lumber") >= 5;
		}
		
		public static bool WoodmillSaw_Start()
		{
			Rules.AddResource("Lumber", -5);
			return true;
		}
		public static bool WoodmillSaw_Stop()
		{
			Rules.AddResource("Lumber", 5);
			return true;
		}
		
		public static bool WoodmillSaw_Complete(string BuildingID)
		{
			ViewManager.Manager.ShowDialog("You collected 1 Plank!", "Job Complete");
			Rules.AddResource("Planks", 1);
			return true;
		}			
		
		public static bool TreeChop_Complete(string BuildingID)
		{															
			// Clones the tree's first skeleton bone before the building is destroyed below, so the
			// falling copy outlives it; the copy fades and turns to -90 on z over 2 seconds.
			GameObject falling = 
			GameObject.Instantiate(TownController.Instance.FindBuildingByID(BuildingID).pPhysics.Skeleton.Bones[0].BoneObject);
			SoundManager.PlaySound("treefall");
			LeanTween.alpha(falling, 0, 2);
			iTween.RotateTo(falling, new Vector3(0, 0, -90), 2);
			// The 2-second Duration matches the length of the fade and the rotation.
			falling.AddComponent < Temporary > ().Duration = 2;
			falling.name = "fallingtree";
			
			TownController.Instance.FindBuildingByID(BuildingID).Destroy();
				
			Rules.AddResource("Lumber", 1);		
			return true;			
		}			
	}
	
	/// <summary>
	/// One running job: ID is "&lt;job type&gt;:&lt;guid&gt;", EndTime is the DateTime tick count
	/// at which it finishes, and BuildingID is where it runs.
	/// </summary>
	public class JobStatus
	{
		public QualeVel.Parts.JobProgressBar ProgressBar;	
		/// <summary>
		/// Set by StopJob on the instance it removes, so anything still holding this object can
		/// tell it was stopped.
		/// </summary>
		public bool Cancelled = false;
		public string ID;
		public string BuildingID;
		public long EndTime;
	 
		
		/// <summary>
		/// Used by StartJob, which fills in the fields itself.
		/// </summary>
		public JobStatus()
		{
			
		}
		
		/// <summary>
		/// Parses one saved entry, as written by Seralize without its leading '|':
		/// "type:guid:endTicks:buildingId". Fields 0 and 1 rebuild ID, field 2 gives the end time
		/// and field 3 the building ID.
		/// </summary>
		public JobStatus(string s )
		{
			string[] x = s.Split(':');
			ID = x[0] + ":" + x[1];
			EndTime = Convert.ToInt64(x[2]);	
			BuildingID = x[3];		
		}
			
		/// <summary>
		/// Looks up the definition by job type, so it throws if Jobs is null or lacks that type.
		/// </summary>
		public Dictionary < string, string > Properties { get { return JobController.Jobs[JobTypeID]; } }		
			
		/// <summary>
		/// Reads "Duration", a number with an h, m or s suffix, and returns it in ticks; "30m"
		/// gives 30 × 60 × 10,000,000 = 18,000,000,000. Any other suffix yields 0.
		/// </summary>
		public long Duration
		{ 
			get
			{
				string dur = Properties["Duration"];
				long result = 0;
				if (dur[dur.Length-1] == 'h')
				{
					TimeSpan time = new TimeSpan(Convert.ToInt32(dur.Substring(0, dur.Length - 1)), 0, 0);					
					return time.Ticks;
				}
				
				if (dur[dur.Length-1] == 'm')
				{
					TimeSpan time = new TimeSpan(0, Convert.ToInt32(dur.Substring(0, dur.Length - 1)), 0);
					return time.Ticks;					
				}
				
				if (dur[dur.Length-1] == 's')
				{
					TimeSpan time = new TimeSpan(0, 0, Convert.ToInt32(dur.Substring(0, dur.Length - 1)));
					return time.Ticks;					
				}				
				return 0;
			}
		}	

		public float PercentComplete
		{
			get
			{
				// Fraction of the duration used up: with 30m in total and 10 minutes left it is 1
				// - 10/30 ≈ 0.67; it exceeds 1 once EndTime is in the past.
				return 1- (new DateTime(EndTime) - DateTime.Now).Ticks / (float)Duration;
			}
		}
				
		public double HoursLeft
		{
			get
			{
				// Negative once the end time has passed.
				return (new DateTime(EndTime) - DateTime.Now).TotalHours; 
			}
		}
		
		public string JobTypeID
		{
			get
			{
				// The first segment of ID, which is the key into both RunningJobs and Jobs.
				return ID.Split(':')[0];
			}
		}
		
		public bool Complete
		{
			get
			{				
				// True from the end tick onward; it reads local time, the same clock StartJob used
				// to set EndTime.
				return EndTime - DateTime.Now.Ticks <= 0;
			}
		}
		
		public string TimeRemaining
		{
		get{ 				
			long tl = EndTime - DateTime.Now.Ticks;
			if (tl <= 0)
			{
				return "Job Complete!";
			}	
			TimeSpan t = new TimeSpan(tl);
			string result = "";
			// Shows hours and minutes when the hour part is nonzero, otherwise minutes and
			// seconds: 1h05m gives "1 hour 5 minutes", and 45 seconds gives "0 minutes 45
			// seconds".
			if (t.Hours > 0)
			{				
				result = String.Format("{0} hour{1} {2} minute{3}", t.Hours, t.Hours != 1? "s" : String.Empty, t.Minutes, t.Minutes != 1? "s" : String.Empty);
			}
			else
			{				
				result = String.Format("{0} minute{1} {2} second{3}", t.Minutes, t.Minutes != 1? "s" : String.Empty, t.Seconds, t.Seconds != 1? "s" : String.Empty);
			}
			return result;
			}
			
			
		}
		
		public string Seralize
		{
			get
			{
				// The leading '|' lets entries be appended one after another and found or removed
				// by plain Contains and Replace; InitJobs splits on '|' and skips the empty piece
				// before the first entry.
				return "|" + ID + ":" + EndTime + ":" + BuildingID; 
			}
		}
	}	
	
	class JobController
	{
		/// <summary>
		/// Job definitions keyed by their "ID" property; null until Init runs.
		/// </summary>
		public static Dictionary < string, Dictionary < string, string > > Jobs = null;
		
		
		/// <summary>
		/// Running jobs grouped by job type (the part of JobStatus.ID before ':'); a list is
		/// dropped from here when it becomes empty.
		/// </summary>
		public static Dictionary < string, List < JobStatus > > RunningJobs =
		new	Dictionary < string, List < JobStatus > >(); 
		
		
		

	
		public static void Init()
		{
			Jobs = new Dictionary < string, Dictionary < string, string > > ();
			// Every blueprint property group whose key starts with "Job" and that has an "ID"
			// becomes a definition; when two share an ID, the first one met is kept.
			foreach (ActorBlueprint ab in ActorFactory.Factory.Blueprints.Values)
			{
				foreach (string k in ab.Properties.Keys)
				{
					if (k.StartsWith("Job"))
					{
						if (ab.Properties[k].ContainsKey("ID"))
						{						
							if (!Jobs.ContainsKey(ab.Properties[k]["ID"]))
								Jobs.Add(ab.Properties[k]["ID"], ab.Properties[k]);
						}
					}
				}
			}						
						
			InitJobs();
		}
		
		public static void Update()
		{
		}
		
		
		public static void ClearJobs()
		{
			
			RunningJobs.Clear();
			// Clears the saved string too; otherwise InitJobs would bring the jobs back.
			Rules.SetGamestateString("RunningJobs", string.Empty);
		}
		
		public static bool IsJobUpgradeComplete(string ID)
		{			
			return false;
		}
	
		
		/// <summary>
		/// Counts job types with at least one running job, not individual jobs, since empty lists
		/// are removed on stop and on remove.
		/// </summary>
		public static int RunningJobsCount
		{
		 get
		 { return RunningJobs.Keys.Count; }	
		}
	
	
		/// <summary>
		/// ID here is the job type key.
		/// </summary>
		public static bool IsAnyJobRunning(string ID)
		{			
			if (!RunningJobs.ContainsKey(ID))
				return false;
			
			return RunningJobs[ID].Count > 0;
		}

		/// <summary>
		/// Scans every type's list; StartJob uses this to allow only one job per building.
		/// </summary>
		public static bool IsAnyJobRunningForBuilding(string BuildingID)
		{			
			foreach(string k in RunningJobs.Keys)
			{
				for (int i = 0; i < RunningJobs[k].Count; i++)
				{					
					if (RunningJobs[k][i].BuildingID == BuildingID)
						return true;
				}
			}
			
			return false;
		}		
		
		public static bool IsJobRunning(string ID, string BuildingID)
		{			
			if (!RunningJobs.ContainsKey(ID))
				return false;
			
			for (int i = 0; i < RunningJobs[ID].Count; i++)
			{					
				if (RunningJobs[ID][i].BuildingID == BuildingID)
					return true;
			}
	
			return false;
		}		
		
		public static JobStatus GetJobStatus(string ID, string BuildingID)
		{			
			if (!RunningJobs.ContainsKey(ID))
				return null;
			
			for (int i = 0; i < RunningJobs[ID].Count; i++)
			{					
				if (RunningJobs[ID][i].BuildingID == BuildingID)
					return RunningJobs[ID][i];
			}
			
			return null;
		}		
		
		public static bool JobIsRunningAndComplete(string JobID, string BuildingID)
		{	
			if (RunningJobs.ContainsKey(JobID))
			{
				for (int i = 0; i < RunningJobs[JobID].Count; i++)
				{
					if (RunningJobs[JobID][i].BuildingID == BuildingID && 
					RunningJobs[JobID][i].Complete)
						return true;
				}
			}
			
			return false;		
		}
		
		
		
		public static void InitJobs()
		{
			// Clears first so that reloading does not double the jobs already in memory.
			RunningJobs.Clear();	
			string[] jobs = Rules.GetGamestateString("RunningJobs").Split('|');			
				
						
			foreach (string job in jobs)
			{
				if (job!=null && job != String.Empty)
				{
					JobStatus check = new JobStatus(job);					
					// AddJob will not append this entry again, because the saved string already
					// contains its text.
					AddJob(check);					
					DebugConsole.Log("Added new job " + job);
				}
			}				
		}
		
		/// <summary>
		/// Shortens the job by Ticks. The old text is captured before EndTime changes, because
		/// Replace must find the entry as it was saved; for example, 10 minutes left minus a
		/// 5-minute TimeSpan's ticks leaves 5.
		/// </summary>
		public static void UpdateJobEndtime(JobStatus Job, long Ticks)
		{
			string old = Job.Seralize;
			Job.EndTime -= Ticks;			
			Rules.SetGamestateString("RunningJobs", Rules.GetGamestateString("RunningJobs").Replace(old, Job.Seralize));
		}
		

		public static void AddJob(JobStatus NewJob)
		{
			string jid = NewJob.ID.Split(':')[0];
			if (!RunningJobs.ContainsKey(jid))
			{
				RunningJobs.Add(jid, 
				new	List < JobStatus > ());	
			}
			RunningJobs[jid].Add(NewJob);					
			
			// The Contains check keeps entries restored by InitJobs from being saved twice.
			if (!Rules.GetGamestateString("RunningJobs").Contains(NewJob.Seralize))			
				Rules.SetGamestateString("RunningJobs", Rules.GetGamestateString("RunningJobs") + NewJob.Seralize);
		}
		
		
		public static void RemoveJob(JobStatus Job)
		{
			if (RunningJobs.ContainsKey(Job.JobTypeID))
			{
				// Removes this exact instance, since JobStatus does not override Equals.
				RunningJobs[Job.JobTypeID].Remove(Job);
				if (RunningJobs[Job.JobTypeID].Count == 0)
				{
					RunningJobs.Remove(Job.JobTypeID);					
				}
			}
			

			Rules.SetGamestateString("RunningJobs", Rules.GetGamestateString("RunningJobs").Replace(Job.Seralize, String.Empty));
		}
		
		/// <summary>
		/// Cost is a comma list of "Resource:Amount" pairs, so "Gold:10,Ore:2" takes 10 gold and 2
		/// ore. An empty cost changes nothing, and balances are lowered here without any
		/// affordability test.
		/// </summary>
		public static bool UseResources(string ID)
		{
			string cost = Jobs[ID]["Cost"];
			
			if (cost == String.Empty)
				return true;
				
			string[] reqRes = cost.Split(',');            
				
			foreach (string s in reqRes)
			{
				string[] res = s.Split(':');                    
				Rules.SetResource(res[0], Rules.GetResource(res[0])-Convert.ToInt32(res[1]));															

			}		
			return true;			
		}
		
		/// <summary>
		/// Mirror of UseResources that adds each amount back; StopJob uses it to refund.
		/// </summary>
		public static bool ReturnResources(string ID)
		{
			string cost = Jobs[ID]["Cost"];
			
			if (cost == String.Empty)
				return true;
				
			string[] reqRes = cost.Split(',');            
				
			foreach (string s in reqRes)
			{
				string[] res = s.Split(':');                    
				Rules.SetResource(res[0], Rules.GetResource(res[0])+Convert.ToInt32(res[1]));

			}		
			return true;			
		}
		
		/// <summary>
		/// Tests whether the job's Cost is affordable via Rules.CheckResources; an unknown ID logs
		/// an error and returns false.
		/// </summary>
		public static bool CheckJobResources(string ID)
		{
			
			if (Jobs.ContainsKey(ID))
			{
				string cost = Jobs[ID]["Cost"];
			
				return Rules.CheckResources(cost, false, false);
			}
			else
				UnityEngine.Debug.LogError("Unknown job " + ID);
			
			return false;
		}
		

		
		public static void CompleteJob(string ID, string BuildingID)
		{		
			// Switches to the Town view first, even when no job matches.
			ViewManager.Manager.SetView("Town");
			
			if (RunningJobs.ContainsKey(ID))
			{
				foreach(JobStatus js in RunningJobs[ID])
				{
					// Only the first finished job of this type at this building is handled.
					if (js.Complete && js.BuildingID == BuildingID)
					{					
						MetricsManager.LogEvent("Job:" + ID + ":Complete");
						Dictionary < string, string > j = Jobs[js.JobTypeID];
						
						// A cost of "once" is recorded in gamestate as JobDone_<ID> = 1.
						if (j["Cost"] == "once")
							Rules.SetGamestateInt("JobDone_" + j["ID"], 1);			
						
						string handler = j["Handler"] + "Complete";
						MethodInfo method = typeof(JobHandlers).GetMethod(handler, BindingFlags.Public | 
						BindingFlags.Static | 
						BindingFlags.FlattenHierarchy);					
						
		
						if (method != null)
							method.Invoke(null, new System.Object[]{ BuildingID });
						else
						{
							UnityEngine.Debug.LogWarning("No implementation for " + handler);
						}
					
						RemoveJob(js);	
						// The break is required: RemoveJob changed the list this foreach is
						// walking, and continuing would throw.
						break;
					}
				}
			}
		}
		
		public static void StopJob(string ID, string BuildingID)
		{												
			if (RunningJobs.ContainsKey(ID))
			{
				for (int i = 0; i < RunningJobs[ID].Count; i++)
				{
					if (RunningJobs[ID][i].BuildingID == BuildingID)
					{				
						MetricsManager.LogEvent("Jobs:" + ID + ":Stop");					
						Dictionary < string, string > j = RunningJobs[ID][i].Properties;												
						string handler = j["Handler"] + "Stop";
						MethodInfo method = typeof(JobHandlers).GetMethod(handler, BindingFlags.Public | 
						BindingFlags.Static | 
						BindingFlags.FlattenHierarchy);						
						
		
						if (method != null)
							method.Invoke(null, null);
						else
						{
							UnityEngine.Debug.LogWarning("No implementation for " + handler);
						}
										
						JobStatus js = RunningJobs[ID][i];
						js.Cancelled = true;
						RunningJobs[ID].RemoveAt(i);
						if (RunningJobs[ID].Count == 0)
							RunningJobs.Remove(ID);
						// Same text removal as RemoveJob, done inline because the entry has
						// already been taken out of the list by index.
						Rules.SetGamestateString("RunningJobs", Rules.GetGamestateString("RunningJobs", string.Empty).Replace(js.Seralize, 
						string.Empty));
						// Refunds the definition's Cost; any handler-specific refund already ran
						// in the Stop handler above.
						ReturnResources(js.JobTypeID);						
						break;
					}
				}
			}		
		}
	

	    public static void StartJob(string ID, string BuildingID)
	    {					
			// Allows only one job per building at a time, whatever its type.
			if (IsAnyJobRunningForBuilding(BuildingID))
			{				
				ViewManager.Manager.ShowDialog("You already have another job running at this building.\n\nStop or collect it to start a new one.", "Job Message");
				return;
			}
			
			Dictionary < string, string > j = Jobs[ID];					
			string handler = j["Handler"] + "Start";
			MethodInfo method = typeof(JobHandlers).GetMethod(handler, BindingFlags.Public | 
			BindingFlags.Static | 
			BindingFlags.FlattenHierarchy);			
			
			if (method == null)
			{
				UnityEngine.Debug.LogWarning("No implementation for " + handler);
			}

			// A missing Start handler counts as success; a handler returning false ends the call
			// here with nothing recorded.
			if (((method == null) || System.Convert.ToBoolean(method.Invoke(null, null))))
			{				
				MetricsManager.LogEvent("Jobs:" + ID + ":Start");
				
				// Without a "Duration" property, or with a suffix other than h, m or s, no job is
				// recorded.
				if (j.ContainsKey("Duration"))
				{
						
					string dur = j["Duration"];
					long ticksToComplete = 0;

					if (dur[dur.Length-1] == 'h')
						ticksToComplete = DateTime.Now.Ticks + (new TimeSpan(Convert.ToInt32(dur.Substring(0, dur.Length - 1)), 0, 0).Ticks);				
					else if (dur[dur.Length-1] == 'm')
						ticksToComplete = DateTime.Now.Ticks + (new TimeSpan(0, Convert.ToInt32(dur.Substring(0, dur.Length - 1)), 0).Ticks);
					else if (dur[dur.Length-1] == 's')
						ticksToComplete = DateTime.Now.Ticks + (new TimeSpan(0, 0, Convert.ToInt32(dur.Substring(0, dur.Length - 1))).Ticks);	
					else
						return;
					
					JobStatus j2 = new JobStatus();
					// The GUID makes each run's ID unique, so runs of one type at different
					// buildings can share one list and the saved string; its default text uses
					// hyphens and no colons, which keeps the four ':' fields intact.
					j2.ID = ID + ":" + Guid.NewGuid();
					j2.BuildingID = BuildingID;
					j2.EndTime = ticksToComplete;
					AddJob(j2);
					
					// Cost is deducted only after the job has been recorded.
					UseResources(j2.JobTypeID);
				}
			}
	    }
	}
}
