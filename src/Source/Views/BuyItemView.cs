/*
 * Shows a store dialog for one item, named by the static Item, and buys it once per Buy command.
 * CreateControls builds the control tree once, ViewLayout sizes and centres the backplate, and
 * EnterView fills the title, price, description and picture from the Item blueprint's tags. A
 * purchase is checked against StorePrice, adds the item, deducts the price, shows a floating
 * banner and leaves straight for the Shop view. Back and any tap also go to the Shop.
 */
using UnityEngine;

namespace QualeVel
{
	/// <summary>Store dialog for buying an item, with info and actions
	/// </summary>
	public class BuyItemView : View
	{
		public Parts.PlotSlot Plot = null; // The building/build task that this dialog should be targetmed to
		private string BuildingID; // Plot ID, for true building plots
		public float ScreenPercentage = 0.65f; // How much of the screen will be used to display the dialog
		public string[] JobBuildings = new string[] { "Cottage", "Farm", "Field" };
		/// <summary>
		/// Static and shared by all instances. It must name a blueprint before EnterView, because
		/// every property below indexes Blueprints with it on each read.
		/// </summary>
		public static string Item; // Which item this dialog will handle
		
		/// <summary>
		/// Reads the DisplayName tag on each access; the banner shown after a purchase uses it too.
		/// </summary>
		public string DisplayName {
			get {
				return ActorFactory.Factory.Blueprints[Item].GetTag("DisplayName", string.Empty);
			}
		}

		/// <summary>
		/// The price string is passed unparsed to Rules.CheckResources and Rules.UseResources.
		/// </summary>
		public string Cost {
			get {
				return ActorFactory.Factory.Blueprints[Item].GetTag("StorePrice", string.Empty);
			}
		}

		public string Description {
			get {
				return ActorFactory.Factory.Blueprints[Item].GetTag("Text", string.Empty);
			}
		}

		public string Icon {
			get {
				return ActorFactory.Factory.Blueprints[Item].GetTag("Image_Default", string.Empty);
			}
		}

		public override void CreateControls()
		{
			// The backplate starts at 65% of the panel size; ViewLayout later recomputes the size
			// and centres the plate.
			AddControl("DialogBackground", new ImagePanelControl("BuildingBackplate", ViewControlAnchor.TopLeft, new Vector3(0, 0, 0), string.Empty, Panel.Width * ScreenPercentage, Panel.Height * ScreenPercentage));

			Controls["DialogBackground"].AddChild("BackButton", new ButtonControl("TownUIAtlas1,placement_button_bg", ViewControlAnchor.TopRight, new Vector3(-15, -15, -2), "Command-Back", 1.0f));
			Controls["DialogBackground"]["BackButton"].AddChild("NoTick", new ViewImage("TownUIAtlas1,cross", exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3(0.0f, 0.0f, -1), false, 1.0f));
			// Gives the cross sprite the back button's command name, so touching the icon or the
			// button beneath it both lead to Back.
			Controls["DialogBackground"]["BackButton"]["NoTick"].Elements["ButtonFace"].name = "Command-Back";

			
			Controls["DialogBackground"].AddChild("BuildingBackground", new ViewImage("TownUIAtlas1,deco_bg", exPlane.Anchor.MidCenter, ViewControlAnchor.TopLeft, new Vector3(40.0f, -40, -2), false, 1.0f));
			Controls["DialogBackground"]["BuildingBackground"].AddChild("Building", new ViewImage("BaseAtlas1,Blank", exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3(0.0f, 0.0f, -1.0f), false, 1.0f));
			
			Controls["DialogBackground"].AddChild("JobText", new ViewLabel("Job Title", ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(300.0f, -40.0f, -2.0f)));
			Controls["DialogBackground"].AddChild("JobText2", new ViewLabel("Job Cost", ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(300.0f, -80.0f, -2.0f)));
			Controls["DialogBackground"].AddChild("JobText3", new ViewLabel("Job Time", ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(300.0f, -120.0f, -2.0f)));
			Controls["DialogBackground"].AddChild("JobText4", new ViewLabel("Job Description and Award", ViewLabelSize.Small, ViewControlAnchor.TopLeft, new Vector3(40.0f, -200.0f, -2.0f)));
			
			Controls["DialogBackground"].AddChild("JobText5", new ViewLabel(string.Empty, ViewLabelSize.Medium, ViewControlAnchor.BotCenter, new Vector3(0.0f, 120.0f, -2.0f)));
		
			// Sends the Buy command handled in OnCommand.
			Controls["DialogBackground"].AddChild("StartButton", new ViewGenericButton("Buy", 256, 90, ViewControlAnchor.BotCenter, new Vector3(0, 15, -2), "Command-Buy" , string.Empty, true));
		}
		
		/// <summary>
		/// Any tap that reaches the view acts as Back and closes the dialog to the Shop.
		/// </summary>
		public override bool OnTap(Vector2 FingerPos)
		{
			OnCommand("Back");
			return true;
		}
		
		///<summary>Return true if this plot has tasks associated with it
		///</summary>
		public static bool HasJobs( string Building )
		{	
			return true;
		}

		public override void ViewLayout(bool bResized)
		{
			(Controls["DialogBackground"] as ImagePanelControl).Plate.GetComponent<exSpriteBorder>().width = Panel.Width * ScreenPercentage;
			(Controls["DialogBackground"] as ImagePanelControl).Plate.GetComponent<exSpriteBorder>().height = Panel.Height * ScreenPercentage;
			(Controls["DialogBackground"] as ImagePanelControl).Width = (Controls["DialogBackground"] as ImagePanelControl).Plate.GetComponent<exSpriteBorder>().width;
			(Controls["DialogBackground"] as ImagePanelControl).Height = (Controls["DialogBackground"] as ImagePanelControl).Plate.GetComponent<exSpriteBorder>().height;
			// Centres the plate by offsetting it half the unused width to the right and half the
			// unused height downward. For example, a 1000 by 600 panel gives an offset of (175,
			// -105).
			Controls["DialogBackground"].Offset = new Vector3((Panel.Width - (Panel.Width * ScreenPercentage)) / 2, -(Panel.Height - (Panel.Height * ScreenPercentage)) / 2, 1);
		}
		
		public override void Update()
		{
			
		}

		public override void EnterView()
		{
			BuildingID = null;
			
			(Controls["DialogBackground"]["JobText"] as ViewLabel).Text = DisplayName;
			(Controls["DialogBackground"]["JobText2"] as ViewLabel).Text = string.Empty;
			(Controls["DialogBackground"]["JobText3"] as ViewLabel).Text = Cost;
			(Controls["DialogBackground"]["JobText4"] as ViewLabel).Text = Description;

			// Sets the picture from the blueprint's Image tag, read directly from Tags, not from
			// the Image_Default tag that Icon returns.
			SpriteManager.Instance.SetSprite((Controls["DialogBackground"]["BuildingBackground"]["Building"] as ViewImage).Elements["ButtonFace"], ActorFactory.Factory.Blueprints[Item].Tags["Image"]);

			
			// Lays out again after the label texts change; the Update call that follows has an
			// empty body here.
			InternalLayout(false);
			this.Update();
		}

		public override bool OnCommand(string Command)
		{
			// The third argument to CheckResources is true here, and UseResources below also gets
			// true; nothing is added or spent unless the check passes.
			if( Command == "Buy" && Rules.CheckResources(Cost, false, true))
			{	
				// Grant the resources
				Rules.AddItem(Item);
					
				// Remove the resources
				Rules.UseResources(Cost, true);
						
				SoundManager.PlaySound("Coin");

				// Confirms the purchase with a banner that uses the blueprint's display name,
				// because the dialog closes right after.
				ViewEffects.FloatingBannerText("You bought the " + DisplayName, Color.white, Color.white);

				// A successful purchase closes the dialog, so an item is bought at most once per
				// opening.
				Manager.SetView("Shop");
				return true;
			}

			if( Command == "Back" )
			{
				// Back and OnTap both lead here.
				Manager.SetView("Shop");

				return true;
			}

			return false;
		}
	}
}
