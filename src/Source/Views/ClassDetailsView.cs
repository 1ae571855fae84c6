/*
 * Shows the class trained at the building the player last opened from the town, and drives that
 * building's training job. EnterView derives the job ID from the static JobCommand and reads the
 * building from TownController's last menu actor. It then fills in the class name and level,
 * places the level arrow, sets icons for ability tiers 1 to 10, and lists the job's cost with
 * unaffordable amounts in red. Update switches between the Level Up, Stop and Collect buttons by
 * asking JobController whether the job is running and complete. OnCommand sends start, stop,
 * collect and hurry to JobController and Rules and ability views to ViewManager; Back returns to
 * Town.
 */
using QualeVel.Parts;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QualeVel
{
	internal class ClassDetailsView : View
	{
		/// <summary>
		/// Must hold a dash-separated command whose second part is the job ID, and must be set
		/// before the view is entered. For example, "Job-Knight" yields the job ID "Knight".
		/// </summary>
		public static string JobCommand = string.Empty;
		/// <summary>
		/// Used only to pick the building picture when CreateControls runs; EnterView replaces it
		/// with the blueprint of the last opened town actor.
		/// </summary>
		public static string Building = "Farm";
		/// <summary>
		/// Set in EnterView to the opened actor's ID; together with JobID it keys every
		/// JobController query in this view.
		/// </summary>
		public static string BuildingID = string.Empty;
		public static Parts.ClassBuilding ClassBuildingPart;
		public float ScreenPercentage = 0.9f;
		private string JobID;
		/// <summary>
		/// Row of the JobController.Jobs table for the current job, filled in EnterView.
		/// </summary>
		private Dictionary<string, string> JobProperties;
		/// <summary>
		/// The class captured in EnterView, so ViewAbility commands look up abilities of the class
		/// on screen.
		/// </summary>
		private string SelectedClass;

		public override void CreateControls()
		{
			this.AddControl("DialogBackground", new ImagePanelControl("BuildingBackplate", ViewControlAnchor.TopLeft, new Vector3(0, 0, 0), string.Empty, this.Panel.Width * this.ScreenPercentage, this.Panel.Height * this.ScreenPercentage));
			this.Controls["DialogBackground"].AddChild("BackButton", new ButtonControl("TownUIAtlas1,placement_button_bg", ViewControlAnchor.TopRight, new Vector3(-15, -15, -2), "Command-Back", 1.0f));
			this.Controls["DialogBackground"]["BackButton"].AddChild("NoTick", new ViewImage("TownUIAtlas1,cross", exPlane.Anchor.MidCenter, 
			                                                                                 ViewControlAnchor.MidCenter, 
			                                                                                 new Vector3(0.0f, 0.0f, -1), 
			                                                                                 false, 
			                                                                                 1.0f, 
			                                                                                 null, 
			                                                                                 false));
			this.Controls["DialogBackground"]["BackButton"]["NoTick"].Elements["ButtonFace"].name = "Command-Back";
			
			// Level Up and Collect share one position; Update enables one of them at a time
			// according to job state, while Stop sits 140 units to the left.
			this.Controls["DialogBackground"].AddChild("StartButton", new ViewGenericButton("Level Up", 256, 90, ViewControlAnchor.BotCenter, new Vector3(0, 15, -2), "Command-Start", string.Empty, true));
			this.Controls["DialogBackground"].AddChild("CollectButton", new ViewGenericButton("Collect", 256, 90, ViewControlAnchor.BotCenter, new Vector3(0, 15, -2), "Command-Collect", string.Empty, true));
			this.Controls["DialogBackground"].AddChild("StopButton", new ViewGenericButton("Stop", 256, 90, ViewControlAnchor.BotCenter, new Vector3(-140, 15, -2), "Command-Stop", string.Empty, true));
			

			this.Controls["DialogBackground"].AddChild("BuildingBackground", new ViewImage("TownUIAtlas1,deco_bg", exPlane.Anchor.MidCenter, ViewControlAnchor.TopLeft, new Vector3(40.0f, -40, -2), false, 1.0f));
			// Built from the static Building's Image_Default tag at creation time; EnterView swaps
			// the sprite for the opened building's.
			this.Controls["DialogBackground"]["BuildingBackground"].AddChild("Building", 
			                                                                  new ViewImage(ActorFactory.Factory.Blueprints[ClassDetailsView.Building].Tags["Image_Default"], 
			                                                                               exPlane.Anchor.MidCenter, 
			                                                                               ViewControlAnchor.MidCenter, 
			                                                                               new Vector3(0.0f, 0.0f, -1.0f), 
			                                                                               false, 
			                                                                               1.0f, 
			                                                                               null, 
			                                                                               false));
			this.Controls["DialogBackground"].AddChild("JobText", new ViewLabel("Job Title", ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(300.0f, -40.0f, -2.0f)));
			this.Controls["DialogBackground"].AddChild("JobText2", new ViewLabel("Job Cost", ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(300.0f, -80.0f, -2.0f)));
			this.Controls["DialogBackground"].AddChild("JobText3", new ViewLabel("Job Time", ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(300.0f, -120.0f, -2.0f)));
			this.Controls["DialogBackground"].AddChild("JobText4", new ViewLabel("Job Description and Award", ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(40.0f, -200.0f, -2.0f)));

			this.Controls["DialogBackground"].AddChild("JobText5", new ViewLabel(string.Empty, ViewLabelSize.Medium, ViewControlAnchor.BotCenter, new Vector3(0.0f, 120.0f, -2.0f)));

			
			// Marks the class's current tier on the number row; EnterView moves it to the class
			// level.
			this.Controls["DialogBackground"].AddChild("LevelArrow", new ViewImage("TownUIAtlas1,levelarrow", exPlane.Anchor.MidCenter, ViewControlAnchor.TopLeft, new Vector3(60.0f, -250, -1.0f), false, 1.0f, null, false));

			// Lays out ten tiers 80 units apart, with a number label at x = 30 + 80i and buttons
			// at x = -20 + 80i. For example, tier 3 puts its label at 270 and its button at 220.
			for (int i = 1; i <= 10; i++)
			{
				this.Controls["DialogBackground"].AddChild("AbilityText_" + i.ToString(), new ViewLabel(i.ToString(), ViewLabelSize.Small, ViewControlAnchor.TopLeft, new Vector3(30.0f + (80 * i), -250.0f, -1.0f)));
				
				// Tiers 1 to 4 get a single button named Ability_i at y -280. Tiers 5 to 10 get a
				// pair: Ability_iA at y -250 and Ability_iB 60 units lower at y -310.
				if (i <= 4)
				{
					ButtonControl abilityButton = this.Controls["DialogBackground"].AddChild("Ability_" + i.ToString(), new ButtonControl("AdventureUIAtlas1,icon_skill_button", ViewControlAnchor.TopLeft, new Vector3(-20.0f + (80 * i), -280, -1.0f), string.Empty, 1.0f)) as ButtonControl;
					// The button sprite is drawn at half scale, and SetAbilityIcon halves the icon
					// placed on it as well.
					abilityButton.Sprite.ppfScale = new Vector2(0.5f, 0.5f);
					// Each button receives a blank collidable icon sprite, parented to the button
					// sprite and set one unit toward negative z like the other overlays here.
					// SetAbilityIcon later swaps its image.
					Controls["DialogBackground"]["Ability_" + i.ToString()].AddElement("Icon", SpriteManager.Instance.CreateCollidableSprite("BaseAtlas1,Blank"), true);
					Controls["DialogBackground"]["Ability_" + i.ToString()].Elements["Icon"].transform.parent = (Controls["DialogBackground"]["Ability_" + i.ToString()] as ButtonControl).Sprite.gameObject.transform;
					Controls["DialogBackground"]["Ability_" + i.ToString()].Elements["Icon"].transform.localPosition = new Vector3(0, 0, -1);
				}
				else
				{
					ButtonControl abilityButtonA = this.Controls["DialogBackground"].AddChild("Ability_" + i.ToString() + "A", new ButtonControl("AdventureUIAtlas1,icon_skill_button", ViewControlAnchor.TopLeft, new Vector3(-20.0f + (80 * i), -250, -1.0f), string.Empty, 1.0f)) as ButtonControl;
					abilityButtonA.Sprite.ppfScale = new Vector2(0.5f, 0.5f);
					ButtonControl abilityButtonB = this.Controls["DialogBackground"].AddChild("Ability_" + i.ToString() + "B", new ButtonControl("AdventureUIAtlas1,icon_skill_button", ViewControlAnchor.TopLeft, new Vector3(-20.0f + (80 * i), -310, -1.0f), string.Empty, 1.0f)) as ButtonControl;
					abilityButtonB.Sprite.ppfScale = new Vector2(0.5f, 0.5f);

					Controls["DialogBackground"]["Ability_" + i.ToString() + "A"].AddElement("Icon", SpriteManager.Instance.CreateCollidableSprite("BaseAtlas1,Blank"), true);
					Controls["DialogBackground"]["Ability_" + i.ToString() + "A"].Elements["Icon"].transform.parent = (Controls["DialogBackground"]["Ability_" + i.ToString() + "A"] as ButtonControl).Sprite.gameObject.transform;
					Controls["DialogBackground"]["Ability_" + i.ToString() + "A"].Elements["Icon"].transform.localPosition = new Vector3(0, 0, -1);

					Controls["DialogBackground"]["Ability_" + i.ToString() + "B"].AddElement("Icon", SpriteManager.Instance.CreateCollidableSprite("BaseAtlas1,Blank"), true);
					Controls["DialogBackground"]["Ability_" + i.ToString() + "B"].Elements["Icon"].transform.parent = (Controls["DialogBackground"]["Ability_" + i.ToString() + "B"] as ButtonControl).Sprite.gameObject.transform;
					Controls["DialogBackground"]["Ability_" + i.ToString() + "B"].Elements["Icon"].transform.localPosition = new Vector3(0, 0, -1);
				}
			}
		}

		/// <summary>
		/// Any tap that reaches the view acts as Back and returns to Town.
		/// </summary>
		public override bool OnTap(Vector2 FingerPos)
		{
			this.OnCommand("Back");
			return true;
		}

		/// <summary>
		/// Return true if this plot has tasks associated with it
		/// </summary>
		public static bool HasJobs(string Building)
		{
			// Answers true for any building name.
			return true;
		}

		public override void ViewLayout(bool bResized)
		{
			(this.Controls["DialogBackground"] as ImagePanelControl).Plate.GetComponent<exSpriteBorder>().width = this.Panel.Width * this.ScreenPercentage;
			(this.Controls["DialogBackground"] as ImagePanelControl).Plate.GetComponent<exSpriteBorder>().height = this.Panel.Height * this.ScreenPercentage;
			(this.Controls["DialogBackground"] as ImagePanelControl).Width = (this.Controls["DialogBackground"] as ImagePanelControl).Plate.GetComponent<exSpriteBorder>().width;
			(this.Controls["DialogBackground"] as ImagePanelControl).Height = (this.Controls["DialogBackground"] as ImagePanelControl).Plate.GetComponent<exSpriteBorder>().height;
			// Uses the same centring as the store dialogs, but at 90% of the panel. For example, a
			// 1000 wide panel leaves 100 unused, giving an x offset of 50.
			this.Controls["DialogBackground"].Offset = new Vector3((this.Panel.Width - (this.Panel.Width * this.ScreenPercentage)) / 2, -(this.Panel.Height - (this.Panel.Height * this.ScreenPercentage)) / 2, 1);
		}

		public override void Update()
		{
			// If the job is not running, only Level Up is enabled and the status line is cleared.
			if (!JobController.IsJobRunning(JobID, BuildingID))
			{
				this.Controls["DialogBackground"]["StartButton"].Enable();
				this.Controls["DialogBackground"]["StopButton"].Disable();
				this.Controls["DialogBackground"]["CollectButton"].Disable();
				(this.Controls["DialogBackground"]["JobText5"] as ViewLabel).Text = string.Empty;
				
			}else{
				JobStatus Status = JobController.GetJobStatus(JobID, BuildingID);

				// A running, complete job enables only Collect. A running, unfinished job enables
				// only Stop and shows the time remaining from a second status query.
				if (Status.Complete)
				{
					this.Controls["DialogBackground"]["StartButton"].Disable();
					this.Controls["DialogBackground"]["StopButton"].Disable();
					this.Controls["DialogBackground"]["CollectButton"].Enable();
					(this.Controls["DialogBackground"]["JobText5"] as ViewLabel).Text = "Complete!";
				}
				else
				{
					this.Controls["DialogBackground"]["StartButton"].Disable();
					this.Controls["DialogBackground"]["StopButton"].Enable();
					this.Controls["DialogBackground"]["CollectButton"].Disable();
					(this.Controls["DialogBackground"]["JobText5"] as ViewLabel).Text = "Training... " + JobController.GetJobStatus(JobID, BuildingID).TimeRemaining;
				}
			}
		}

		/// <summary>
		/// Both properties query JobController live with the current JobID and BuildingID rather
		/// than caching a result.
		/// </summary>
		public bool IsJobStarted
		{
			get
			{
				return JobController.IsJobRunning(JobID, BuildingID);
			}
		}

		public JobStatus Status
		{
			get
			{
				return JobController.GetJobStatus(JobID, BuildingID);
			}
		}
		
		/// <summary>
		/// ID is a tier key such as "3" or "7A" and must match a button made in CreateControls. The
		/// icon and the button face are both renamed Command-ViewAbility:ID, so OnCommand can read
		/// the key after the colon.
		/// </summary>
		public void SetAbilityIcon(string ID, string Icon)
		{
			SpriteManager.Instance.SetSprite(Controls["DialogBackground"]["Ability_" + ID].Elements["Icon"], Icon);
			Controls["DialogBackground"]["Ability_" + ID].Elements["Icon"].GetComponent<exSprite>().ppfScale = new Vector2(0.5f, 0.5f);
			
			Controls["DialogBackground"]["Ability_" + ID].Elements["Icon"].name = "Command-ViewAbility:" + ID;
			Controls["DialogBackground"]["Ability_" + ID].Elements["ButtonFace"].name = "Command-ViewAbility:" + ID;
		}

		public override void EnterView()
		{
			// Takes the text after the first dash. JobCommand must contain a dash, otherwise the
			// split has no second element and indexing it throws.
			JobID = JobCommand.Split(new char[] { '-' })[1];
			Debug.Log("Entering view: " + JobID);
			
			// Prepare the Job
			JobProperties = JobController.Jobs[JobID];
			
			// Get the building ID
			Building = TownController.Instance.LastMenuActor.Blueprint;
			// The building comes from the actor last opened from the town menu, so this view
			// relies on being reached from that menu.
			BuildingID = TownController.Instance.LastMenuActor.ID;
			SpriteManager.Instance.SetSprite(Controls["DialogBackground"]["BuildingBackground"]["Building"].Elements["ButtonFace"], ActorFactory.Factory.Blueprints[Building].Tags["Image_Default"]);
			
			// Set the Building/Plot
			Actor BuildingActor = TownController.Instance.FindBuildingByID(BuildingID);
			// The found actor must carry a ClassBuilding part; its Class drives the title, level,
			// arrow and abilities below.
			ClassBuildingPart = BuildingActor.GetPart<Parts.ClassBuilding>();
						
			(Controls["DialogBackground"]["JobText"] as ViewLabel).Text = ClassBuildingPart.Class;
			(Controls["DialogBackground"]["JobText2"] as ViewLabel).Text = "Level " + ClassManager.GetClassLevel(ClassBuildingPart.Class);
			(Controls["DialogBackground"]["JobText3"] as ViewLabel).Text = string.Empty;
			(Controls["DialogBackground"]["JobText4"] as ViewLabel).Text = string.Empty;
			
			// Moves the arrow to x = 25 + 80 × level. For example, level 3 gives 265, just left of
			// that tier's label at 270, and y -215 places it above the number row at -250.
			Controls["DialogBackground"]["LevelArrow"].Offset = new Vector3(25.0f + (80 * ClassManager.GetClassLevel(ClassBuildingPart.Class)), -215, -1.0f);
			
			SelectedClass = ClassBuildingPart.Class;
			
			ClassInfo Class = ClassManager.Class[ClassBuildingPart.Class];
			// Show the abilities
			for (int i = 1; i <= 4; i++)
			{
				if (Class.Abilities.ContainsKey(i.ToString()))
				{
					SetAbilityIcon(i.ToString(), Class.Abilities[i.ToString()].Icon);
				}
				else
				{
					SetAbilityIcon(i.ToString(), "BaseAtlas1,Blank");
				}
			}
			
			for (int i = 5; i <= 10; i++)
			{
				if (Class.Abilities.ContainsKey(i.ToString() + "A"))
				{
					SetAbilityIcon(i.ToString() + "A", Class.Abilities[i.ToString() + "A"].Icon);
				}
				else
				{
					SetAbilityIcon(i.ToString() + "A", "BaseAtlas1,Blank");
				}
				
				if (Class.Abilities.ContainsKey(i.ToString() + "B"))
				{
					SetAbilityIcon(i.ToString() + "B", Class.Abilities[i.ToString() + "B"].Icon);
				}
				else
				{
					SetAbilityIcon(i.ToString() + "B", "BaseAtlas1,Blank");
				}
			}
			
			// Show the cost
			for (int i = 0; i < 4; i++)
			{
				if (Controls["DialogBackground"].HasChild("Cost" + i))
				{
					Controls["DialogBackground"].RemoveChild("Cost" + i);
				}
			}
						
			// Cost is a comma list of Name:Amount pairs. For example, "Gold:100,Jewel:5" gives
			// Cost0 for 100 Gold at y 24 and Cost1 for 5 Jewel at y 79, stacked upward from the
			// bottom right.
			string CostElements = JobController.Jobs[JobID]["Cost"];
			
			if (CostElements != string.Empty)
			{
				int Index = 0;
				string[] CostList = CostElements.Split(new char[]{','});
				foreach (string Cost in CostList)
				{
					string ResourceName = Cost.Split(new char[]{':'})[0];
					// The amount must be integer text, since Convert.ToInt32 throws on anything
					// else.
					int ResourceAmount =  Convert.ToInt32(Cost.Split(new char[]{':'})[1]);
			
					Controls["DialogBackground"].AddChild("Cost" + Index, new ViewResource(ResourceName,ViewControlAnchor.BotRight,new Vector3(-120,24 + (55 * Index),-10),ResourceAmount,1.0f));
		
					// Any amount larger than the player's current stock is tinted red to show what
					// is short.
					if (ResourceAmount > Rules.GetResource(ResourceName))
					{
						(Controls["DialogBackground"]["Cost" + Index] as ViewResource).Text.GetComponent<exSpriteFont>().topColor = new Color(1.0f, 0.1f, 0.1f, 1.0f);
						(Controls["DialogBackground"]["Cost" + Index] as ViewResource).Text.GetComponent<exSpriteFont>().botColor = new Color(1.0f, 0.0f, 0.0f, 1.0f);
					}
					
					Index++;
				}
			}
		
			// Layout runs after the cost rows are added, so they are positioned along with the
			// rest.
			this.InternalLayout(false);
		}

		public override bool OnCommand(string Command)
		{
			// Opens a dialog with the ability's description and name, using the key after the
			// colon (e.g. "5A") on SelectedClass. This branch does not return, so the later checks
			// still run and the method ends by returning false.
			if (Command.Contains("ViewAbility"))
			{
				ViewManager.Manager.ShowDialog(ClassManager.Class[SelectedClass].Abilities[Command.Split(new char[]{':'})[1]].Description, 
				                               ClassManager.Class[SelectedClass].Abilities[Command.Split(new char[]{':'})[1]].Name);
			}
			
			// Check if this is a collect request
			if (Command == "Collect")
			{
				// COMPLETE THE JOB
				JobController.CompleteJob(JobID, BuildingID);
			}
			
			// Check if we should start a jobs
			if (Command == "Start" && JobController.CheckJobResources(JobID))
			{
				JobController.StartJob(JobID, BuildingID);
			}
			
			// Hurry
			if (Command == "Hurry")
			{
				// Spends one Jewel and passes 240 minutes (four hours) as ticks to
				// UpdateJobEndtime for the current job status; with no Jewel nothing changes.
				if (Rules.GetResource("Jewel") >= 1)
				{
					Rules.AddResource("Jewel", -1);
					JobStatus Status = JobController.GetJobStatus(JobID, BuildingID);
					JobController.UpdateJobEndtime(Status, (new TimeSpan(0, 240, 0).Ticks));
				}
			}
			
			if (Command == "Stop")
			{
				JobController.StopJob(JobID, BuildingID);
			}

			if (Command == "Back")
			{
				// Only Back returns true; every other command, handled or not, reports false.
				Manager.SetView("Town");
				return true;
			}

			return false;
		}
	}
}
