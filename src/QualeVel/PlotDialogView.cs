/*
 * Dialog for constructing the building named by Building on a plot. The Duration, Cost,
 * Description and Icon properties read tags from that building's blueprint on every access.
 * EnterView fills the labels and adds one resource row per "Name:Amount" cost entry, tinting in
 * red the ones the player cannot afford. Update polls Rules each frame to find an existing
 * building of this type and switches between a Build button, a countdown and a Complete button.
 * The Start, Hurry, Complete and Back commands drive construction through Rules and the "Town"
 * view.
 */
using System;
using System.Xml.Serialization;

using UnityEngine;


namespace QualeVel
{
	public class PlotDialogView : View
	{
		/// <summary>
		/// The plot whose parent object's cell is the build site; Start nulls it once a build
		/// begins, and Start does nothing while it is null.
		/// </summary>
		public Parts.PlotSlot Plot;
		public string Building;
		/// <summary>
		/// Fraction of the panel's width and height the dialog takes; ViewLayout centres it.
		/// </summary>
		public float ScreenPercentage = 0.7f;

		public string[] JobBuildings = new string[] {"Cottage", "Farm", "Field"};
		/// <summary>
		/// ID of an existing building of this type, looked up lazily in Update; null means none was
		/// found yet.
		/// </summary>
		private string BuildingID;


		/// <summary>
		/// Raw "BuildTime" tag text; Start converts it to whole seconds.
		/// </summary>
		public string Duration
		{
			get
			{
				return ActorFactory.Factory.Blueprints[Building].GetTag("BuildTime", string.Empty);
			}
		}

		/// <summary>
		/// Comma-separated "Name:Amount" pairs, parsed in EnterView and handed unchanged to Rules.
		/// </summary>
		public string Cost
		{
			get
			{
				return ActorFactory.Factory.Blueprints[Building].GetTag("BuildCost", string.Empty);
			}
		}

		public string Description
		{
			get
			{
				return ActorFactory.Factory.Blueprints[Building].GetTag("BuildingDescription", string.Empty);
			}
		}

		public string Icon
		{
			get
			{
				return ActorFactory.Factory.Blueprints[Building].GetTag("Image_Default", string.Empty);
			}
		}

		/// <summary>
		/// Builds the dialog once. StartButton and CollectButton share the same bottom-centre spot,
		/// and Update keeps at most one of them enabled.
		/// </summary>
		public override void CreateControls()
		{	

			AddControl("DialogBackground", new ImagePanelControl("BuildingBackplate", ViewControlAnchor.TopLeft, new Vector3(0,0,0), string.Empty, Panel.Width * ScreenPercentage, Panel.Height * ScreenPercentage) );
			Controls["DialogBackground"].AddChild("BackButton", new ButtonControl("TownUIAtlas1,placement_button_bg", ViewControlAnchor.TopRight, new Vector3(-15, -15, -2), "Command-Back", 1.0f) );
			Controls["DialogBackground"]["BackButton"].AddChild("NoTick", new ViewImage("TownUIAtlas1,cross", exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3(0, 0, -1), false, 1.0f ) );
			Controls["DialogBackground"]["BackButton"]["NoTick"].Elements["ButtonFace"].name = "Command-Back";
			Controls["DialogBackground"].AddChild("StartButton", new ViewGenericButton("Build", 256, 90, ViewControlAnchor.BotCenter, new Vector3(0, 15, -2), "Command-Start") );
            Controls["DialogBackground"].AddChild("CollectButton", new ViewGenericButton("Complete", 256, 90, ViewControlAnchor.BotCenter, new Vector3(0, 15, -2), "Command-Complete"));


			Controls["DialogBackground"].AddChild("BuildingBackground", new ViewImage("TownUIAtlas1,deco_bg", exPlane.Anchor.MidCenter, ViewControlAnchor.TopLeft, new Vector3(40, -40, -2), false, 1.0f ) );
			Controls["DialogBackground"]["BuildingBackground"].AddChild("Building", new ViewImage("BaseAtlas1,Blank", exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3(0,0,-1), false, 1.0f ) );

			Controls["DialogBackground"].AddChild("JobText", new ViewLabel("Job Title", ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(300,-40,-2), 0));
			Controls["DialogBackground"].AddChild("JobText2", new ViewLabel("Job Cost", ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(300,-80,-2), 0));
			Controls["DialogBackground"].AddChild("JobText3", new ViewLabel("Job Time", ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(300,-120,-2), 0));
			Controls["DialogBackground"].AddChild("JobText4", new ViewLabel("Job Description and Award", ViewLabelSize.Small, ViewControlAnchor.TopLeft, new Vector3(40,-200,-2), 0));
			Controls["DialogBackground"].AddChild("JobText5", new ViewLabel(string.Empty, ViewLabelSize.Medium, ViewControlAnchor.BotCenter, new Vector3(0,30,-2), 0));

		}

        /// <summary>
        /// Any tap on the view closes it through "Back".
        /// </summary>
        public override bool OnTap(Vector2 FingerPos)
        {
            OnCommand("Back");
            return true;
        }


		/// <summary>
		/// Returns true for every argument.
		/// </summary>
		public static bool HasJobs(string Building)
		{
			return true;
		}

		
		/// <summary>
		/// Sizes the plate to ScreenPercentage of the panel and centres it. For example, a 1000x800
		/// panel at 0.7 gives a 700x560 plate offset by (150, -120); y is negative because the
		/// anchor is top-left.
		/// </summary>
		public override void ViewLayout(bool bResized)
		{
			(Controls["DialogBackground"] as ImagePanelControl).Plate.GetComponent<exSpriteBorder>().width = Panel.Width * ScreenPercentage;
			(Controls["DialogBackground"] as ImagePanelControl).Plate.GetComponent<exSpriteBorder>().height = Panel.Height * ScreenPercentage;

			(Controls["DialogBackground"] as ImagePanelControl).Width = (Controls["DialogBackground"] as ImagePanelControl).Plate.GetComponent<exSpriteBorder>().width;
			(Controls["DialogBackground"] as ImagePanelControl).Height = (Controls["DialogBackground"] as ImagePanelControl).Plate.GetComponent<exSpriteBorder>().height;

			Controls["DialogBackground"].Offset = new Vector3((Panel.Width * (1.0f - ScreenPercentage)) / 2.0f, -(Panel.Height * (1.0f - ScreenPercentage)) / 2.0f, 1);
        }
		
		
		/// <summary>
		/// If no building is found, Build is enabled. If one is under construction with seconds
		/// left, both buttons are disabled and a countdown is shown; TimeSpan turns 3725 seconds
		/// into "01:02:05". Otherwise Complete is enabled.
		/// </summary>
		public override void Update()
		{
			 if (BuildingID == null)
			 {
				// The first ID found stays until EnterView resets BuildingID.
				Actor Cottage = TownController.Instance.FindBuilding(Building);
				if (Cottage != null)
				{
					BuildingID = Cottage.ID;
				}
			 }
            
            if (BuildingID == null)
            {
                Controls["DialogBackground"]["StartButton"].Enable();
                Controls["DialogBackground"]["CollectButton"].Disable();
                (Controls["DialogBackground"]["JobText5"] as ViewLabel).Text = string.Empty;
            }
            else if (
                Rules.BuildingBeingBuilt(BuildingID) &&
                Rules.BuildBuiltSecondsRemaining(BuildingID) > 0
                )
            {
                Controls["DialogBackground"]["StartButton"].Disable();
                Controls["DialogBackground"]["CollectButton"].Disable();
                (Controls["DialogBackground"]["JobText5"] as ViewLabel).Text = "Building... " + new TimeSpan(0, 0, (int)Rules.BuildBuiltSecondsRemaining(BuildingID)) + " remaining.";
            }
            else
            {
                    Controls["DialogBackground"]["StartButton"].Disable();
                    Controls["DialogBackground"]["CollectButton"].Enable();
                    (Controls["DialogBackground"]["JobText5"] as ViewLabel).Text = "Complete!";
            }

		}
		
		public override void EnterView()
		{
            // Reset so the lookup runs again for whatever Building is now set.
            BuildingID = null;
			(Controls["DialogBackground"]["JobText"] as ViewLabel).Text = "Build a " + Building;
			(Controls["DialogBackground"]["JobText2"] as ViewLabel).Text = Duration;
			(Controls["DialogBackground"]["JobText3"] as ViewLabel).Text = string.Empty;
			(Controls["DialogBackground"]["JobText4"] as ViewLabel).Text = Description;
			// Indexes Tags directly, unlike the Icon property, which falls back to an empty
			// string.
			SpriteManager.Instance.SetSprite((Controls["DialogBackground"]["BuildingBackground"]["Building"] as ViewImage).Elements["ButtonFace"], ActorFactory.Factory.Blueprints[Building].Tags["Image_Default"]);
			
			// Removes cost rows Cost0 to Cost3 left over from an earlier entry.
			for (int i=0; i<4; i++)
			{
				if (Controls["DialogBackground"].HasChild("Cost"+i))
				{
					Controls["DialogBackground"].RemoveChild("Cost"+i);
				}
			}
				
			if (Cost != string.Empty)
			{
				int CostCounter = 0;
				// For example, "Gold:100,Wood:20" gives Cost0 (Gold 100) at y 24 and Cost1 (Wood
				// 20) at y 79, stacked 55 units apart from the bottom-right corner. A part without
				// ":" makes index [1] throw.
				string[] Costs = Cost.Split(',');
				foreach (string CostPart in Costs)
				{
					string Name = CostPart.Split(':')[0];
					int Amount = Convert.ToInt32(CostPart.Split(':')[1]);
					Controls["DialogBackground"].AddChild("Cost"+CostCounter, new ViewResource(Name, ViewControlAnchor.BotRight, new Vector3(-120, 24+55*CostCounter, -10), Amount, 1.0f ));
					if (Amount > Rules.GetResource(Name))
					{
						(Controls["DialogBackground"]["Cost" + CostCounter] as ViewResource).Text.GetComponent<exSpriteFont>().topColor = new Color(1.0f, 0.1f, 0.1f, 1.0f);
						(Controls["DialogBackground"]["Cost" + CostCounter] as ViewResource).Text.GetComponent<exSpriteFont>().botColor = new Color(1.0f, 0.0f, 0.0f, 1.0f);
					}
					CostCounter++;
				}
			}

			// Layout, then one Update, so the buttons and status text are right before the first
			// frame.
			InternalLayout(false);

			Update();
		}
		
		/// <summary>
		/// "Start" requires a plot and enough resources. It destroys every building in the 4x4
		/// block from the plot's cell, builds the new one, sets its end time and spends the cost.
		/// "Hurry" spends one Jewel to move an unfinished build's end four hours earlier.
		/// "Complete" finishes a build whose timer has run out. Only "Complete" and "Back" return
		/// true.
		/// </summary>
		public override bool OnCommand(string Command)
		{
			if (Command == "Start")
			{
				if (Plot!= null && Rules.CheckResources(Cost, false, false))
				{
					TownCell BuildingCell = Plot.ParentObject.CurrentCell as TownCell;
				
					foreach (TownCell c in (Plot.ParentObject.CurrentCell as TownCell).GetIsoBlock(4,4))
					{
						if (c.Building != null)
						{
							c.Building.Destroy();
						}
					}
					string B1 = TownController.Instance.BuildBuilding(Building, BuildingCell.x, BuildingCell.y, false, false);
                    // BuildTime must parse as integer seconds; "600" ends ten minutes after the
                    // local DateTime.Now.
                    Rules.SetBuildingConstructionEnd(B1, DateTime.Now + new TimeSpan(0,0, Convert.ToInt32(ActorFactory.Factory.Blueprints[Building].GetTag("BuildTime",string.Empty))) );
					Rules.UseResources(Cost, false);
                    SoundManager.PlaySound("Hammering");
					// A BuildTime of 0 puts the end at now, so the building finishes at once.
					if (Rules.BuildBuiltSecondsRemaining(B1) <= 0)
					{
						Rules.FinishBuildingConstruction(B1, true);
					}
					
					Plot = null;
					
					Update();
					
					ViewManager.Manager.SetView("Town");
				}
			}
			else if (Command == "Hurry")
			{
                if (
                    BuildingID != null &&
                    Rules.BuildBuiltSecondsRemaining(BuildingID) > 0 &&
                    Rules.GetResource("Jewel") >= 1
                    )
                {
                    Rules.AddResource("Jewel", -1);
                    Rules.SetBuildingConstructionEnd(BuildingID, Rules.GetBuildingConstructionEnd(BuildingID) - new TimeSpan(4, 0, 0));
                }
			}
			else if (Command == "Complete")
			{
				if (
						BuildingID != null &&
						Rules.BuildBuiltSecondsRemaining(BuildingID) <= 0
					)
				{
					// The view switches to "Town" before construction is finished.
					Manager.SetView("Town");
					Rules.FinishBuildingConstruction(BuildingID, true);
				}
				return true;
			}
			else if (Command == "Back")
			{
				Manager.SetView("Town");
				return true;
			}

			return false;
		}
	}
}
