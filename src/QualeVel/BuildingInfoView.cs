/*
 * Shows a building blueprint's name, description and picture in a centred dialog. On a "Start"
 * command it places that building on the chosen plot. The caller sets Building and Plot before the
 * view is entered; the four tag properties read the blueprint on every access, and EnterView fills
 * the labels and image from them. Start destroys any building on a 4x4 block of cells from the
 * plot's cell, builds the new one, and marks its construction as already finished. It then returns
 * to the Town view. ViewLayout sizes the backdrop to ScreenPercentage of the panel and centres it
 * on each layout pass.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using QualeVel.Parts;

namespace QualeVel
{
	public class BuildingInfoView : View
	{
		/// <summary>
		/// Start only acts while this is non-null, and it reads Plot.ParentObject.CurrentCell as a
		/// TownCell. Start sets it back to null after building, so each placement needs the plot
		/// assigned again.
		/// </summary>
		public QualeVel.Parts.PlotSlot Plot;
		/// <summary>
		/// Blueprint key for ActorFactory.Factory.Blueprints; EnterView and every tag property
		/// index with it directly, so it must name an existing blueprint before the view is
		/// entered.
		/// </summary>
		public string Building = null;
		public string[] JobBuildings = new string[] {"Cottage","Farm", "Field"};
		public float          ScreenPercentage = 0.65f;
		/// <summary>
		/// EnterView resets this to null, and the Hurry and Complete commands only act while it is
		/// non-null.
		/// </summary>
		private string BuildingID = null;
		public BuildingInfoView() : base()
		{
			//Ctor
		}
		/// <summary>
		/// Each of these properties returns an empty string when the blueprint lacks the tag, so
		/// the labels they feed show nothing instead of failing.
		/// </summary>
		public string Duration 
			{ get { return ActorFactory.Factory.Blueprints[Building].GetTag("BuildTime", string.Empty); } }
		public string Cost
			{ get { return ActorFactory.Factory.Blueprints[Building].GetTag("BuildCost", string.Empty); } }
		public string Description
			{ get { return ActorFactory.Factory.Blueprints[Building].GetTag("BuildingDescription",string.Empty); } }
		public string Icon
			{ get { return ActorFactory.Factory.Blueprints[Building].GetTag("Image_Default",string.Empty); } }
		
		public override void CreateControls()
		{
			// The initial size uses the panel size at creation; ViewLayout recomputes it whenever
			// the view is laid out or resized.
			this.AddControl("DialogBackground", new ImagePanelControl("BuildingBackplate", ViewControlAnchor.TopLeft, new Vector3(0f, 0f, 0f), string.Empty, this.Panel.Width * this.ScreenPercentage, this.Panel.Height * this.ScreenPercentage));
			this.Controls["DialogBackground"].AddChild("BackButton", new ButtonControl("TownUIAtlas1,placement_button_bg", ViewControlAnchor.TopRight, new Vector3(-15f, -15f, -2f), "Command-Back", 1f));
			this.Controls["DialogBackground"]["BackButton"].AddChild("NoTick", new ViewImage("TownUIAtlas1,cross", exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3(0f, 0f, -1f), false, 1f));
			// Gives the cross image's face the same Command-Back name as the button, so a tap
			// landing on the icon still issues Back.
			this.Controls["DialogBackground"]["BackButton"]["NoTick"].Elements["ButtonFace"].name = "Command-Back";
			
			this.Controls["DialogBackground"].AddChild("BuildingBackground", new ViewImage("TownUIAtlas1,deco_bg", exPlane.Anchor.MidCenter, ViewControlAnchor.TopLeft, new Vector3(40f, -40f, -2f), false, 1f));
			this.Controls["DialogBackground"]["BuildingBackground"].AddChild("Building", new ViewImage("BaseAtlas1,Blank", exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3(0f, 0f, -1f), false, 1f));
			
			this.Controls["DialogBackground"].AddChild("JobText", new ViewLabel("Job Title", ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(300f,-40f,-2f)));
			this.Controls["DialogBackground"].AddChild("JobText2", new ViewLabel("Job Cost",ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(300f,-80f,-2f)));
			this.Controls["DialogBackground"].AddChild("JobText3", new ViewLabel("Job Time",ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(300f,-120f,-2f)));
			this.Controls["DialogBackground"].AddChild("JobText4", new ViewLabel("Job Description and Award",ViewLabelSize.Small, ViewControlAnchor.TopLeft, new Vector3(40f,-200f,-2f)));
			this.Controls["DialogBackground"].AddChild("JobText5", new ViewLabel(string.Empty,ViewLabelSize.Medium, ViewControlAnchor.BotCenter, new Vector3(0f,120f,-2f)));
		}
		
		// Called when the player touches this view
		public override bool OnTap(Vector2 FingerPos)
		{
			// A tap anywhere on the view that reaches this handler closes it the same way as the
			// Back button.
			this.OnCommand("Back");
			return true;
		}
		
		/// <summary>
		/// Returns true for every building name; the parameter is not read.
		/// </summary>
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
			// Centres the backdrop by offsetting it half the unused margin on each axis; with a
			// 1000x800 panel and 0.65, the backdrop is 650x520 and the offset is (175, -140, 1).
			this.Controls["DialogBackground"].Offset = new Vector3(this.Panel.Width*((1f - this.ScreenPercentage)/2f),-this.Panel.Height*((1f - this.ScreenPercentage)/2f),1f);
		}
		
		public override void Update()
		{
		}

		// Called when the view is switched to
		public override void EnterView()
		{
			//Reset the BuildingID
			BuildingID = null;

			//Populate the Left Side of the View
			(this.Controls["DialogBackground"]["JobText"] as ViewLabel).Text = string.Empty + Building; //this is the Building Name
			(this.Controls["DialogBackground"]["JobText2"] as ViewLabel).Text = string.Empty;
			(this.Controls["DialogBackground"]["JobText3"] as ViewLabel).Text = string.Empty;
			(this.Controls["DialogBackground"]["JobText4"] as ViewLabel).Text = Description;

			//Fetch and Populate the Building's Graphic
			SpriteManager.Instance.SetSprite(((ViewImage)((this.Controls["DialogBackground"]["BuildingBackground"])["Building"])).Elements["ButtonFace"], ActorFactory.Factory.Blueprints[Building].Tags["Image_Default"]);

			// Lays out the controls once so the backdrop size and offset are correct before the
			// view is shown.
			this.InternalLayout(false);
			this.Update();
		}
		// Called when a child calls the parent
		public override bool OnCommand(string Command)
		{
			if (Command == "Start")
			{
				// Start does nothing, and falls through to return false, when no plot is set or
				// the player cannot cover the blueprint's BuildCost tag.
				if ((Plot != null) && Rules.CheckResources(Cost,false,false))
				{
					TownCell ThisPlot = Plot.ParentObject.CurrentCell as TownCell;

					//Clear the Trees
					List<TownCell> Cells = new List<TownCell>();
					// Collects the 4x4 block of cells from the plot's cell; any building already
					// on those cells is destroyed so the new one can be placed.
					Cells = (Plot.ParentObject.CurrentCell as TownCell).GetIsoBlock(4,4);
					foreach (TownCell Cell in Cells)
					{
						if (Cell.Building != null) 
							{Cell.Building.Destroy();}
					}

					// BuildBuilding returns the new building's ID, which the two Rules calls below
					// need.
					string ThisBuilding = TownController.Instance.BuildBuilding(Building,ThisPlot.x,ThisPlot.y);
					// Setting the end time to now and then finishing makes the construction
					// complete at once rather than after its build time.
					Rules.SetBuildingConstructionEnd(ThisBuilding,DateTime.Now);
					Rules.FinishBuildingConstruction(ThisBuilding,true);
					SoundManager.PlaySound("Hammering");

					//Finish and Reset to Town View
					Plot = null;
					this.Update();
					ViewManager.Manager.SetView("Town");
					return true;
				}
			}
			// Hurry takes one Jewel and moves the construction end four hours earlier, but only
			// while construction still has seconds remaining; it never returns true.
			if (Command == "Hurry")
			{
				if (BuildingID != null && Rules.BuildBuiltSecondsRemaining(BuildingID) > 0)
				{
					if (Rules.GetResource("Jewel") >= 1)
					{
						Rules.AddResource("Jewel", -1);
						Rules.SetBuildingConstructionEnd(BuildingID,Rules.GetBuildingConstructionEnd(BuildingID) - new TimeSpan(4,0,0));
					}
				}
			}
			
			if (Command == "Complete")
			{
				// Finishing is only allowed once no seconds remain; the command is reported
				// handled either way.
				if (BuildingID != null && Rules.BuildBuiltSecondsRemaining(BuildingID) <= 0)
				{
					Manager.SetView("Town");
					Rules.FinishBuildingConstruction(BuildingID, true);
				}
				return true;
			}
			
			if (Command == "Back")
			{
				Manager.SetView("Town");
				return true;
			}
			
			return false;
		}
	}
}
