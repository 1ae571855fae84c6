/*
 * A dialog for one job at one building. EnterView reads the job id from the static JobCommand and
 * takes the building from the town's last menu actor, then fills in the labels, job tile, building
 * image and cost rows. Update asks JobController for the job's state each frame and enables Start;
 * Stop and Hurry; or Collect. The buttons send commands to OnCommand, which calls JobController,
 * and Back returns to the Town view. JobCommand must be set before the view is entered.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace QualeVel
{
	internal class JobDialogView : View
	{
		/// <summary>
		/// EnterView takes the text after the first dash as the job id, so "Job-Forge" gives
		/// "Forge"; a value with no dash throws there.
		/// </summary>
		public static string JobCommand = string.Empty;
		/// <summary>
		/// Fraction of the panel the dialog covers, used by both CreateControls and ViewLayout; 0.9
		/// leaves a 5% margin on each side.
		/// </summary>
		public float ScreenPercentage = 0.9f;
		private string JobID;
		private string BuildingID;
		/// <summary>
		/// The job's string properties from JobController.Jobs, read through GetProperty so that a
		/// missing key gives a default.
		/// </summary>
		private Dictionary<string, string> JobProperties;

		public override void CreateControls()
		{
			this.AddControl("DialogBackground", new ImagePanelControl("BuildingBackplate", ViewControlAnchor.TopLeft, new Vector3(0, 0, 0), string.Empty, this.Panel.Width * this.ScreenPercentage, this.Panel.Height * this.ScreenPercentage));
			this.Controls["DialogBackground"].AddChild("BackButton", new ButtonControl("TownUIAtlas1,placement_button_bg", ViewControlAnchor.TopRight, new Vector3(-15, -15, -2), "Command-Back", 1.0f));
			this.Controls["DialogBackground"]["BackButton"].AddChild("NoTick", new ViewImage("TownUIAtlas1,cross", exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3(0, 0, -1), false, 1.0f, null, false));
			this.Controls["DialogBackground"]["BackButton"]["NoTick"].Elements["ButtonFace"].name = "Command-Back";

			this.Controls["DialogBackground"].AddChild("StartButton", new ViewGenericButton("Start", 256, 90, ViewControlAnchor.BotCenter, new Vector3(0, 15, -2), "Command-Start", string.Empty, true));
			// Collect sits at the same offset as Start; Update never enables both at once.
			this.Controls["DialogBackground"].AddChild("CollectButton", new ViewGenericButton("Collect", 256, 90, ViewControlAnchor.BotCenter, new Vector3(0, 15, -2), "Command-Collect", string.Empty, true));
			this.Controls["DialogBackground"].AddChild("StopButton", new ViewGenericButton("Stop", 256, 90, ViewControlAnchor.BotCenter, new Vector3(-140, 15, -2), "Command-Stop", string.Empty, true));
			this.Controls["DialogBackground"].AddChild("HurryButton", new ViewGenericButton("Hurry", 256, 90, ViewControlAnchor.BotCenter, new Vector3(140, 15, -2), "Command-Hurry", string.Empty, true));

			this.Controls["DialogBackground"].AddChild("BuildingBackground", new ViewImage("TownUIAtlas1,deco_bg", exPlane.Anchor.MidCenter, ViewControlAnchor.TopLeft, new Vector3(40, -40, -2), false, 1.0f));
			this.Controls["DialogBackground"]["BuildingBackground"].AddChild("Building", new ViewImage("BaseAtlas1,Blank", exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3(0, 0, -1), false, 1.0f));

			this.Controls["DialogBackground"].AddChild("JobText2", new ViewLabel("Job Building", ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(300, -40, -2)));
			this.Controls["DialogBackground"].AddChild("JobText3", new ViewLabel("Job Time", ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(300, -80, -2)));
			this.Controls["DialogBackground"].AddChild("JobText5", new ViewLabel(string.Empty, ViewLabelSize.Medium, ViewControlAnchor.BotCenter, new Vector3(0, 120, -2)));
		}

		/// <summary>
		/// Any tap the view receives takes the same path as the Back button.
		/// </summary>
		public override bool OnTap(Vector2 FingerPos)
		{
			this.OnCommand("Back");
			return true;
		}

		public override void ViewLayout(bool bResized)
		{
			(this.Controls["DialogBackground"] as ImagePanelControl).Plate.GetComponent<exSpriteBorder>().width = this.Panel.Width * this.ScreenPercentage;
			(this.Controls["DialogBackground"] as ImagePanelControl).Plate.GetComponent<exSpriteBorder>().height = this.Panel.Height * this.ScreenPercentage;
			(this.Controls["DialogBackground"] as ImagePanelControl).Width = (this.Controls["DialogBackground"] as ImagePanelControl).Plate.GetComponent<exSpriteBorder>().width;
			(this.Controls["DialogBackground"] as ImagePanelControl).Height = (this.Controls["DialogBackground"] as ImagePanelControl).Plate.GetComponent<exSpriteBorder>().height;
			// Moves the background right by half the unused width and down by half the unused
			// height, centring it: an 800 x 600 panel at 0.9 gives an offset of (40, -30).
			this.Controls["DialogBackground"].Offset = new Vector3((this.Panel.Width - (this.Panel.Width * this.ScreenPercentage)) / 2, -(this.Panel.Height - (this.Panel.Height * this.ScreenPercentage)) / 2, 1);
		}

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

		public override void Update()
		{
			ViewControl Dialog = this.Controls["DialogBackground"];
			// Three states: not started, started and complete, or still running; the running
			// branch reads Status twice.
			if (!IsJobStarted)
			{
				Dialog["StartButton"].Enable();
				Dialog["StopButton"].Disable();
				Dialog["HurryButton"].Disable();
				Dialog["CollectButton"].Disable();
				(Dialog["JobText5"] as ViewLabel).Text = string.Empty;
			}
			else if (Status.Complete)
			{
				Dialog["StartButton"].Disable();
				Dialog["StopButton"].Disable();
				Dialog["HurryButton"].Disable();
				Dialog["CollectButton"].Enable();
				(Dialog["JobText5"] as ViewLabel).Text = "Complete!";
			}
			else
			{
				Dialog["StartButton"].Disable();
				Dialog["StopButton"].Enable();
				Dialog["HurryButton"].Enable();
				Dialog["CollectButton"].Disable();
				(Dialog["JobText5"] as ViewLabel).Text = "Working... " + Status.TimeRemaining;
			}
		}

		public override void EnterView()
		{
			JobID = JobCommand.Split(new char[] { '-' })[1];
			JobProperties = JobController.Jobs[JobID];

			// BuildingID, taken from whichever actor last opened a town menu, goes with every
			// JobController call this view makes.
			Actor Building = TownController.Instance.LastMenuActor;
			BuildingID = Building.ID;

			ViewControl Dialog = this.Controls["DialogBackground"];
			(Dialog["JobText2"] as ViewLabel).Text = Building.GetBlueprint().GetTag("DisplayName", Building.Blueprint);
			(Dialog["JobText3"] as ViewLabel).Text = "Time: " + FormatDuration(GetProperty("Duration", string.Empty));
			// EnterView runs on each entry, so the tile from an earlier visit is removed before a
			// new one is added.
			if (Dialog.HasChild("JobTile"))
			{
				Dialog.RemoveChild("JobTile");
			}
			Dialog.AddChild("JobTile", new JobTileControl(JobProperties, ViewControlAnchor.TopCenter, new Vector3(0, -200, -2)));
			SpriteManager.Instance.SetSprite(Dialog["BuildingBackground"]["Building"].Elements["ButtonFace"], Building.GetBlueprint().GetTag("Image_Default", "BaseAtlas1,Blank"));

			// Clears the rows Cost0 to Cost3 left by an earlier job.
			for (int i = 0; i < 4; i++)
			{
				if (Dialog.HasChild("Cost" + i))
				{
					Dialog.RemoveChild("Cost" + i);
				}
			}

			// Cost is a comma-separated list of name:amount pairs, such as "Ore:5,Wood:2", which
			// gives Cost0 at y 24 and Cost1 at y 79, stacking up from the bottom-right corner.
			string CostElements = GetProperty("Cost", string.Empty);
			if (CostElements != string.Empty)
			{
				int Index = 0;
				foreach (string Cost in CostElements.Split(new char[] { ',' }))
				{
					string ResourceName = Cost.Split(new char[] { ':' })[0];
					// A pair without a colon or with a non-numeric amount throws here.
					int ResourceAmount = Convert.ToInt32(Cost.Split(new char[] { ':' })[1]);

					Dialog.AddChild("Cost" + Index, new ViewResource(ResourceName, ViewControlAnchor.BotRight, new Vector3(-120, 24 + (55 * Index), -10), ResourceAmount, 1.0f));
					// Amounts the player can't cover are tinted red; this only marks them, and
					// Start makes its own checks.
					if (ResourceAmount > Rules.GetResource(ResourceName))
					{
						(Dialog["Cost" + Index] as ViewResource).Text.GetComponent<exSpriteFont>().topColor = new Color(1.0f, 0.1f, 0.1f, 1.0f);
						(Dialog["Cost" + Index] as ViewResource).Text.GetComponent<exSpriteFont>().botColor = new Color(1.0f, 0.0f, 0.0f, 1.0f);
					}
					Index++;
				}
			}

			this.InternalLayout(false);
		}

		/// <summary>
		/// Returns Default when Key is absent, so a job without Duration or Cost gives an empty
		/// value instead of throwing.
		/// </summary>
		string GetProperty(string Key, string Default)
		{
			string Value;
			if (JobProperties.TryGetValue(Key, out Value))
			{
				return Value;
			}
			return Default;
		}

		// The handler's <Handler>IsAvailable (ForgeSmelt_ needs 5 ore, WoodmillSaw_ 5 lumber), when it has one
		bool IsAvailable()
		{
			// Looks on JobHandlers for a public static method named by the Handler property
			// followed by IsAvailable; an empty Handler looks for plain "IsAvailable".
			MethodInfo Method = typeof(JobHandlers).GetMethod(GetProperty("Handler", string.Empty) + "IsAvailable", BindingFlags.Public | BindingFlags.Static);
			// A handler without such a method always counts as available.
			if (Method == null)
			{
				return true;
			}
			// A method with no parameters is called without arguments; any other gets the building
			// id as its single argument.
			return (bool)Method.Invoke(null, Method.GetParameters().Length == 0 ? null : new object[] { BuildingID });
		}

		// "<n>h", "<n>m" or "<n>s", as JobController.StartJob reads it
		static string FormatDuration(string Duration)
		{
			if (Duration.Length < 2)
			{
				return Duration;
			}
			string Number = Duration.Substring(0, Duration.Length - 1);
			// Only exactly "1" is singular, so "1h" gives "1 hour" and "01h" gives "01 hours".
			string Plural = Number == "1" ? string.Empty : "s";
			switch (Duration[Duration.Length - 1])
			{
				case 'h': return Number + " hour" + Plural;
				case 'm': return Number + " minute" + Plural;
				case 's': return Number + " second" + Plural;
			}
			return Duration;
		}

		public override bool OnCommand(string Command)
		{
			if (Command == "Collect")
			{
				JobController.CompleteJob(JobID, BuildingID);
				return true;
			}

			// The handler's IsAvailable is checked first and shows a message when it fails; if
			// CheckJobResources then returns false, nothing starts and this view shows no message.
			if (Command == "Start")
			{
				if (!IsAvailable())
				{
					SoundManager.PlaySound("AbilityFail");
					ViewManager.Manager.ShowDialog("You don't have enough resources for this job.", "Insufficent Resources");
				}
				else if (JobController.CheckJobResources(JobID))
				{
					JobController.StartJob(JobID, BuildingID);
				}
				return true;
			}

			if (Command == "Hurry")
			{
				// Hurry acts only on a started job that isn't complete; otherwise it does nothing
				// and costs nothing.
				if (IsJobStarted && !Status.Complete)
				{
					if (Rules.GetResource("Jewel") >= 1)
					{
						Rules.AddResource("Jewel", -1);
						// One jewel buys 240 minutes, four hours, passed as ticks.
						JobController.UpdateJobEndtime(Status, new TimeSpan(0, 240, 0).Ticks);
					}
					else
					{
						SoundManager.PlaySound("AbilityFail");
						ViewManager.Manager.ShowDialog("You don't have enough jewels.", "Insufficent Resources");
					}
				}
				return true;
			}

			if (Command == "Stop")
			{
				JobController.StopJob(JobID, BuildingID);
				return true;
			}

			if (Command == "Back")
			{
				// Back only switches views; it doesn't stop the job.
				Manager.SetView("Town");
				return true;
			}

			return false;
		}
	}
}
