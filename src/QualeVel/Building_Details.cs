/*
 * Shows the details of the building tied to the town's last menu actor: its name, level, ability
 * icons and the cost of a job run there. It also drives that job through start, stop and collect.
 * EnterView takes the job key from the static JobCommand and the building from
 * TownController.Instance.LastMenuActor, and fills every label, icon and cost row. Update reads
 * the job's status from JobController and enables exactly one of the Start, Stop and Collect
 * buttons, or none. OnCommand turns button commands into JobController calls and returns to the
 * Shop view on Back. The static fields are shared by every instance and are overwritten by each
 * EnterView.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using QualeVel.Parts;

namespace QualeVel
{
	class BuildingDetailsView : View
	{
		/// <summary>
		/// Must hold a '-'-separated command whose second part is the job key; EnterView takes
		/// element 1 of the split, so a value without '-' throws IndexOutOfRangeException.
		/// </summary>
		public static string JobCommand = string.Empty;
		/// <summary>
		/// CreateControls reads this blueprint's Image_Default tag to build the building image, so
		/// it must name an existing blueprint before controls are created; EnterView later replaces
		/// it with the selected actor's blueprint.
		/// </summary>
		public static string Building = "Farm";
		/// <summary>
		/// Actor ID of the selected building; it is paired with JobID in every JobController call.
		/// </summary>
		public static string BuildingID = string.Empty;
		public static ClassBuilding ClassBuildingPart;
		public float          ScreenPercentage = 0.90f;
		
		//Adventure Building
		private string JobID;
		/// <summary>
		/// Job definition looked up by JobID; it is set in EnterView.
		/// </summary>
		private Dictionary<string, string> JobProperties;
		/// <summary>
		/// Name of the building held in the ClassBuilding part; it keys BuildingManager.Building
		/// for levels and abilities.
		/// </summary>
		private string SelectedBuilding;

		public BuildingDetailsView() : base()
		{
		}

		public override void CreateControls()
		{
			// ScreenPercentage is 0.90 here, so this dialog covers more of the panel than the 0.65
			// dialogs.
			this.AddControl("DialogBackground", new ImagePanelControl("BuildingBackplate", ViewControlAnchor.TopLeft, new Vector3(0f, 0f, 0f), string.Empty, this.Panel.Width * this.ScreenPercentage, this.Panel.Height * this.ScreenPercentage));

			// DIALOG //

			this.Controls["DialogBackground"].AddChild("BackButton", new ButtonControl("TownUIAtlas1,placement_button_bg", ViewControlAnchor.TopRight, new Vector3(-15f, -15f, -2f), "Command-Back", 1f));
			// The cross image is named Command-Back so a tap on the icon issues the same command
			// as the button under it.
			this.Controls["DialogBackground"]["BackButton"].AddChild("NoTick", new ViewImage("TownUIAtlas1,cross", exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3(0f, 0f, -1f), false, 1f));
			this.Controls["DialogBackground"]["BackButton"]["NoTick"].Elements["ButtonFace"].name = "Command-Back";
			

			// Start and Collect share the same spot; Update enables at most one of them at a time.
			this.Controls["DialogBackground"].AddChild("StartButton", new ViewGenericButton("Level Up",256,90,ViewControlAnchor.BotCenter, new Vector3(0f, 15f, -2f), "Command-Start",string.Empty,true));
			this.Controls["DialogBackground"].AddChild("CollectButton", new ViewGenericButton("Collect",256,90,ViewControlAnchor.BotCenter, new Vector3(0f, 15f, -2f), "Command-Collect",string.Empty,true));
			this.Controls["DialogBackground"].AddChild("StopButton", new ViewGenericButton("Stop",256,90,ViewControlAnchor.BotCenter, new Vector3(-140f, 15f, -2f), "Command-Stop",string.Empty,true));

			this.Controls["DialogBackground"].AddChild("BuildingBackground", new ViewImage("TownUIAtlas1,deco_bg", exPlane.Anchor.MidCenter, ViewControlAnchor.TopLeft, new Vector3(40f, -40f, -2f), false, 1f));
			// Shows the Farm image until EnterView swaps in the selected building's sprite.
			this.Controls["DialogBackground"]["BuildingBackground"].AddChild("Building", new ViewImage(ActorFactory.Factory.Blueprints[Building].Tags["Image_Default"], exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3(0f, 0f, -1f), false, 1f));

			this.Controls["DialogBackground"].AddChild("JobText", new ViewLabel("Job Title",ViewLabelSize.Medium, ViewControlAnchor.TopLeft,new Vector3(300f,-40f,-2f)));
			this.Controls["DialogBackground"].AddChild("JobText2", new ViewLabel("Job Cost",ViewLabelSize.Medium, ViewControlAnchor.TopLeft,new Vector3(300f,-80f,-2f)));
			this.Controls["DialogBackground"].AddChild("JobText3", new ViewLabel("Job Time",ViewLabelSize.Medium, ViewControlAnchor.TopLeft,new Vector3(300f,-120f,-2f)));
			this.Controls["DialogBackground"].AddChild("JobText4", new ViewLabel("Job Description and Award",ViewLabelSize.Medium, ViewControlAnchor.TopLeft,new Vector3(40f,-200f,-2f)));
			this.Controls["DialogBackground"].AddChild("JobText5", new ViewLabel(string.Empty,ViewLabelSize.Medium, ViewControlAnchor.BotCenter,new Vector3(0f,120f,-2f)));
			
			// Placed at a fixed spot here; EnterView moves it above the current level's number.
			this.Controls["DialogBackground"].AddChild("LevelArrow", new ViewImage("TownUIAtlas1,levelarrow", exPlane.Anchor.MidCenter, ViewControlAnchor.TopLeft, new Vector3(60f, -250f, -1f), false, 1f));

			// Builds one numbered column per level 1 to 5, 80 units apart; the labels sit at x =
			// 30 + 80*I, so level 1 is at 110 and level 5 at 430.
			for (int I = 1; I <= 5; I++)
			{
				this.Controls["DialogBackground"].AddChild("AbilityText_" + I, new ViewLabel(I.ToString(), ViewLabelSize.Small, ViewControlAnchor.TopLeft, new Vector3(30+(80*I),-250f,-1f)));

				// Levels 1 and 2 get one ability button each, named Ability_1 and Ability_2.
				// Levels 3 to 5 get two buttons stacked at y -250 and -310, named with an A or B
				// suffix such as Ability_3A. SetAbilityIcon relies on these names.
				if (I <=2 )
				{
					this.Controls["DialogBackground"].AddChild("Ability_" + I, new ButtonControl("AdventureUIAtlas1,icon_skill_button", ViewControlAnchor.TopLeft, new Vector3(-20 + (80*I), -280,-1f),string.Empty,1f));
					(this.Controls["DialogBackground"]["Ability_" + I] as ButtonControl).Sprite.ppfScale = new Vector2(0.5f,0.5f);
					// Each button gets a blank collidable Icon sprite, parented to the button
					// sprite and set one unit in front of it; SetAbilityIcon later swaps its
					// image.
					this.Controls["DialogBackground"]["Ability_" + I].AddElement("Icon",SpriteManager.Instance.CreateCollidableSprite("BaseAtlas1,Blank"), true);
					this.Controls["DialogBackground"]["Ability_" + I].Elements["Icon"].transform.parent = (this.Controls["DialogBackground"]["Ability_" + I] as ButtonControl).Sprite.gameObject.transform;
					this.Controls["DialogBackground"]["Ability_" + I].Elements["Icon"].transform.localPosition = new Vector3(0f, 0f, -1f);
				} else {
					(this.Controls["DialogBackground"].AddChild("Ability_" + I + "A", new ButtonControl("AdventureUIAtlas1,icon_skill_button", ViewControlAnchor.TopLeft, new Vector3(-20 + (80*I), -250,-1f),string.Empty,1f)) as ButtonControl).Sprite.ppfScale = new Vector2(0.5f,0.5f);
					(this.Controls["DialogBackground"].AddChild("Ability_" + I + "B", new ButtonControl("AdventureUIAtlas1,icon_skill_button", ViewControlAnchor.TopLeft, new Vector3(-20 + (80*I), -310,-1f),string.Empty,1f)) as ButtonControl).Sprite.ppfScale = new Vector2(0.5f,0.5f);
					this.Controls["DialogBackground"]["Ability_" + I + "A"].AddElement("Icon",SpriteManager.Instance.CreateCollidableSprite("BaseAtlas1,Blank"), true);
					this.Controls["DialogBackground"]["Ability_" + I + "A"].Elements["Icon"].transform.parent = (this.Controls["DialogBackground"]["Ability_" + I + "A"] as ButtonControl).Sprite.gameObject.transform;
					this.Controls["DialogBackground"]["Ability_" + I + "A"].Elements["Icon"].transform.localPosition = new Vector3(0f, 0f, -1f);
					this.Controls["DialogBackground"]["Ability_" + I + "B"].AddElement("Icon",SpriteManager.Instance.CreateCollidableSprite("BaseAtlas1,Blank"), true);
					this.Controls["DialogBackground"]["Ability_" + I + "B"].Elements["Icon"].transform.parent = (this.Controls["DialogBackground"]["Ability_" + I + "B"] as ButtonControl).Sprite.gameObject.transform;
					this.Controls["DialogBackground"]["Ability_" + I + "B"].Elements["Icon"].transform.localPosition = new Vector3(0f, 0f, -1f);
				}
			}
		}
		
		// Called when the player touches this view
		public override bool OnTap(Vector2 FingerPos)
		{
			this.OnCommand("Back");
			return true;
		}
		
		public static bool HasJobs(string Building)
		{
			return true;
		}
		
		// Called when the view needs to be positioned with a new frame or resized
		public override void ViewLayout(bool bResized)
		{
			(this.Controls["DialogBackground"] as ImagePanelControl).Plate.GetComponent<exSpriteBorder>().width = this.Panel.Width * this.ScreenPercentage;
			(this.Controls["DialogBackground"] as ImagePanelControl).Plate.GetComponent<exSpriteBorder>().height = this.Panel.Height * this.ScreenPercentage;
			(this.Controls["DialogBackground"] as ImagePanelControl).Width = (this.Controls["DialogBackground"] as ImagePanelControl).Plate.GetComponent<exSpriteBorder>().width;
			(this.Controls["DialogBackground"] as ImagePanelControl).Height = (this.Controls["DialogBackground"] as ImagePanelControl).Plate.GetComponent<exSpriteBorder>().height;
			this.Controls["DialogBackground"].Offset = new Vector3(this.Panel.Width*((1f - this.ScreenPercentage)/2f),-this.Panel.Height*((1f - this.ScreenPercentage)/2f),1f);
		}
		
		public override void Update()
		{
			// Three states: no running job enables only Start; a running, complete job enables
			// only Collect and shows "Complete!"; a running, unfinished job enables only Stop and
			// shows the remaining time.
			if (!JobController.IsJobRunning(JobID,BuildingID))
			{
				this.Controls["DialogBackground"]["StartButton"].Enable();
                this.Controls["DialogBackground"]["StopButton"].Disable();
                this.Controls["DialogBackground"]["CollectButton"].Disable();
				(this.Controls["DialogBackground"]["JobText5"] as ViewLabel).Text = string.Empty;
			}
			else
			{
				// Only read once IsJobRunning is true, so it is never asked for a job that is not
				// running.
				JobStatus ThisJob = JobController.GetJobStatus(JobID,BuildingID);

				if (ThisJob.Complete)
				{
					this.Controls["DialogBackground"]["StartButton"].Disable();
					this.Controls["DialogBackground"]["StopButton"].Disable();
					this.Controls["DialogBackground"]["CollectButton"].Enable();
					(this.Controls["DialogBackground"]["JobText5"] as ViewLabel).Text = "Complete!";

				} else {
					this.Controls["DialogBackground"]["StartButton"].Disable();
					this.Controls["DialogBackground"]["StopButton"].Enable();
					this.Controls["DialogBackground"]["CollectButton"].Disable();

					(this.Controls["DialogBackground"]["JobText5"] as ViewLabel).Text = "Training... " + JobController.GetJobStatus(JobID,BuildingID).TimeRemaining;
				}
			}
		}
		/// <summary>
		/// Live query against JobController on each access; nothing is cached.
		/// </summary>
		public bool IsJobStarted
		{
			get{ return JobController.IsJobRunning(JobID,BuildingID); }
		}
		public JobStatus Status
		{
			get { return JobController.GetJobStatus(JobID,BuildingID); }
		}

		/// <summary>
		/// ID is a column key such as "1" or "3A". Both the icon and the button face are renamed to
		/// Command-ViewAbility:ID, so a tap on either part opens that ability's description in
		/// OnCommand.
		/// </summary>
		public void SetAbilityIcon(string ID, string Icon)
		{
			SpriteManager.Instance.SetSprite(this.Controls["DialogBackground"]["Ability_"+ID].Elements["Icon"],Icon);
			// Resets the icon to half scale after SetSprite, matching the half-scale button under
			// it.
			this.Controls["DialogBackground"]["Ability_"+ID].Elements["Icon"].GetComponent<exSprite>().ppfScale = new Vector2(0.5f,0.5f);
			this.Controls["DialogBackground"]["Ability_"+ID].Elements["Icon"].name = "Command-ViewAbility:" + ID;  
			this.Controls["DialogBackground"]["Ability_"+ID].Elements["ButtonFace"].name = "Command-ViewAbility:" + ID;  
		}
		
		// Called when the view is switched to
		public override void EnterView()
		{
			// For example, a JobCommand of "Job-Train" gives the job key "Train";
			// JobController.Jobs must hold that key or the next line throws.
			JobID = JobCommand.Split(new char[]{'-'})[1];
			Debug.Log("Entering view: " +JobID);
			JobProperties = JobController.Jobs[JobID];
			// Takes the building from the actor that last opened a town menu, so that actor must
			// be set before this view is entered.
			Building = TownController.Instance.LastMenuActor.Blueprint;
			BuildingID = TownController.Instance.LastMenuActor.ID;
			SpriteManager.Instance.SetSprite(this.Controls["DialogBackground"]["BuildingBackground"]["Building"].Elements["ButtonFace"], ActorFactory.Factory.Blueprints[Building].Tags["Image_Default"]);

			Actor selectedActor = TownController.Instance.FindBuildingByID(BuildingID);
			// The selected actor must carry a ClassBuilding part; its Building name keys the
			// level, ability and label lookups below.
			ClassBuildingPart = selectedActor.GetPart<ClassBuilding>();
			SelectedBuilding = ClassBuildingPart.Building;

			(this.Controls["DialogBackground"]["JobText"] as ViewLabel).Text = SelectedBuilding;
			(this.Controls["DialogBackground"]["JobText2"] as ViewLabel).Text = "Level " + BuildingManager.GetBuildingLevel(SelectedBuilding);
			(this.Controls["DialogBackground"]["JobText3"] as ViewLabel).Text = string.Empty;
			(this.Controls["DialogBackground"]["JobText4"] as ViewLabel).Text = string.Empty;
			
			// Moves the arrow over the current level's column: x = 25 + 80*level, so level 1 gives
			// 105 and level 3 gives 265, close to the number labels at 110 and 270.
			this.Controls["DialogBackground"]["LevelArrow"].Offset = new Vector3(25 + (80 * BuildingManager.GetBuildingLevel(ClassBuildingPart.Building)), -215, -1f);

   			BuildingInfo Info = BuildingManager.Building[ClassBuildingPart.Building];
            // Levels 1 and 2 use plain keys "1" and "2"; any missing ability shows the blank
            // sprite so an icon from an earlier visit does not remain.
            for (int I = 1; I <= 2; I++)
            {
				if (Info.Abilities.ContainsKey(I.ToString()))
				{
					this.SetAbilityIcon(I.ToString(),Info.Abilities[I.ToString()].Icon);
				} else {
					this.SetAbilityIcon(I.ToString(),"BaseAtlas1,Blank");
				}
            }
			// Levels 3 to 5 look up "3A"/"3B" through "5A"/"5B", matching the A and B buttons made
			// in CreateControls.
			for (int I = 3; I <= 5; I++)
			{
	            if (Info.Abilities.ContainsKey(I.ToString()+"A"))
				{
					this.SetAbilityIcon(I.ToString()+"A",Info.Abilities[I.ToString()+"A"].Icon);
				} else {
					this.SetAbilityIcon(I.ToString()+"A","BaseAtlas1,Blank");
				}
	            if (Info.Abilities.ContainsKey(I.ToString()+"B"))
				{
					this.SetAbilityIcon(I.ToString()+"B",Info.Abilities[I.ToString()+"B"].Icon);
				} else {
					this.SetAbilityIcon(I.ToString()+"B","BaseAtlas1,Blank");
				}
			}
			// Removes the cost rows Cost0 to Cost3 left by an earlier EnterView before new ones
			// are added under the same names.
			for (int I = 0; I < 4; I++)
			{
				if (this.Controls["DialogBackground"].HasChild("Cost"+I))
				{
					this.Controls["DialogBackground"].RemoveChild("Cost"+I);	
				}
			}
			// Cost has the form Name:Amount,Name:Amount. An empty string adds no cost rows. An
			// entry without ':' throws IndexOutOfRangeException, and a non-numeric amount makes
			// Convert.ToInt32 throw FormatException.
			string Cost = JobController.Jobs[JobID]["Cost"];
			if (Cost != string.Empty)
			{
				int CountOut = 0;
				string[] Results = Cost.Split(new char[]{','});

				foreach(string ThisResource in Results)
				{
					string ResourceName = ThisResource.Split(new char[]{':'})[0];
					int ResourceCostAmt = Convert.ToInt32(ThisResource.Split(new char[]{':'})[1]);
				
					// Rows stack upward from the bottom right, 55 units apart:
					// "Gold:100,Lumber:20" gives Cost0 for Gold 100 at y 24 and Cost1 for Lumber
					// 20 at y 79.
					this.Controls["DialogBackground"].AddChild("Cost" + CountOut, new ViewResource(ResourceName, ViewControlAnchor.BotRight, new Vector3(-120f,24 + (55*CountOut),-10f), ResourceCostAmt, 1f));
					// Amounts the player cannot currently afford are tinted red; affordable ones
					// keep the default colour.
					if (ResourceCostAmt > Rules.GetResource(ResourceName))
					{
						(this.Controls["DialogBackground"]["Cost" + CountOut] as ViewResource).Text.GetComponent<exSpriteFont>().topColor = new Color(1f,0.1f,0.1f,1f);
						(this.Controls["DialogBackground"]["Cost" + CountOut] as ViewResource).Text.GetComponent<exSpriteFont>().botColor = new Color(1f,0f,0f,1f);
					}
					CountOut++;
				}
			}
			this.InternalLayout(false);
		}
		
		// Called when a child calls the parent
		public override bool OnCommand(string Command)
		{
			// The text after ':' is the ability key set by SetAbilityIcon, such as "3A"; both the
			// description and the name are read from SelectedBuilding's abilities, so the key must
			// exist there.
			if (Command.Contains("ViewAbility"))
			{
				ViewManager.Manager.ShowDialog(BuildingManager.Building[SelectedBuilding].Abilities[Command.Split(new char[]{':'})[1]].Description, BuildingManager.Building[SelectedBuilding].Abilities[Command.Split(new char[]{':'})[1]].Name);
			}
			
			//Adventure building
			if (Command == "Collect")
			{
	        	// The command checks here are separate ifs, not else-ifs; only Back returns true,
	        	// and every other command falls through to return false even after acting.
	        	JobController.CompleteJob(JobID,BuildingID);
			}
			if (Command == "Start")
			{
				// The job only starts when JobController confirms its resources.
				if (JobController.CheckJobResources(JobID))
				{
					JobController.StartJob(JobID,BuildingID);
				}
			}
			if (Command == "Hurry")
			{
				if (Rules.GetResource("Jewel") >= 1)
				{
					Rules.AddResource("Jewel", -1);
					JobStatus UpdateStatus = JobController.GetJobStatus(JobID, BuildingID);
					
					// Four hours is 144,000,000,000 ticks; that tick count is what
					// UpdateJobEndtime receives for each Jewel spent.
					TimeSpan Reduction = new TimeSpan(4,0,0);
					JobController.UpdateJobEndtime(UpdateStatus, Reduction.Ticks);
				}
			}
			if (Command == "Stop")
			{
				JobController.StopJob(JobID,BuildingID);
			}
			if (Command == "Back")
			{
				// Back leads to the Shop view here, not to Town.
				Manager.SetView("Shop");
				return true;
			}
			return false;
		}
	}
}
