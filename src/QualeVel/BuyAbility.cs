/*
 * Shows one ability's name, cost, description and icon, and lets the player buy it. The static
 * AbilityID, BuildingID, LastScreen and bBuying must be set before the view is entered. Every
 * display property reads ClassManager.AbilityByID[AbilityID] on each access. Buying checks and
 * spends the cost, grants the ability, levels up the linked building and returns to LastScreen.
 * When bBuying is false, ViewLayout hides the Buy button so the dialog only shows the ability.
 */
using UnityEngine;
using QualeVel.Parts;

namespace QualeVel
{
	public class BuyAbilityView : View
	{
		/// <summary>
		/// Key into ClassManager.AbilityByID; each display property and the purchase depend on it,
		/// so it must exist before EnterView.
		/// </summary>
		public static string AbilityID;
		/// <summary>
		/// Building passed to BuildingManager.LevelUpBuilding after a successful purchase.
		/// </summary>
		public static string BuildingID;
		/// <summary>
		/// Name of the view that both Buy and Back switch to, so it must name a registered view.
		/// </summary>
		public static string LastScreen;
		public float          ScreenPercentage = 0.65f;
		/// <summary>
		/// ViewLayout hides the Buy button when this is false.
		/// </summary>
		public static bool bBuying = true;
		public BuyAbilityView() : base()
		{
			//Ctor
		}
		public string DisplayName 
			{ get { return ClassManager.AbilityByID[AbilityID].Name; } }
		/// <summary>
		/// Any cost string containing "Lumber" is replaced by the fixed "Gold:100". Other costs
		/// pass through unchanged in Name:Amount form. Buy checks and spends this same value, so
		/// the price shown and the price charged match.
		/// </summary>
		public string Cost
			{ get 
				{
				/*	Deprecating Lumber and Gold as an option */
					if (ClassManager.AbilityByID[AbilityID].Cost.Contains("Lumber"))
					{
						return "Gold:100"; 
					} else {
						return ClassManager.AbilityByID[AbilityID].Cost; 
					}
				} 
			}
		public string Description
			{ get { return ClassManager.AbilityByID[AbilityID].Description; } }
		public string Icon
			{ get { return ClassManager.AbilityByID[AbilityID].Icon; } }
		
		public override void CreateControls()
		{
			this.AddControl("DialogBackground", new ImagePanelControl("BuildingBackplate", ViewControlAnchor.TopLeft, new Vector3(0f, 0f, 0f), string.Empty, this.Panel.Width * this.ScreenPercentage, this.Panel.Height * this.ScreenPercentage));
			// This dialog's buttons use the TapCommand- prefix, whereas the other dialogs use
			// Command-.
			this.Controls["DialogBackground"].AddChild("BackButton", new ButtonControl("TownUIAtlas1,placement_button_bg", ViewControlAnchor.TopRight, new Vector3(-15f, -15f, -2f), "TapCommand-Back", 1f));
			this.Controls["DialogBackground"]["BackButton"].AddChild("NoTick", new ViewImage("TownUIAtlas1,cross", exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3(0f, 0f, -1f), false, 1f));
			this.Controls["DialogBackground"]["BackButton"]["NoTick"].Elements["ButtonFace"].name = "TapCommand-Back";
			
			this.Controls["DialogBackground"].AddChild("BuildingBackground", new ViewImage("TownUIAtlas1,deco_bg", exPlane.Anchor.MidCenter, ViewControlAnchor.TopLeft, new Vector3(40f, -40f, -2f), false, 1f));
			this.Controls["DialogBackground"]["BuildingBackground"].AddChild("Building", new ViewImage("BaseAtlas1,Blank", exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3(0f, 0f, -1f), false, 1f));
			
			this.Controls["DialogBackground"].AddChild("JobText", new ViewLabel("Job Title",ViewLabelSize.Medium, ViewControlAnchor.TopLeft,new Vector3(300f,-40f,-2f)));
			this.Controls["DialogBackground"].AddChild("JobText2", new ViewLabel("Job Cost",ViewLabelSize.Medium, ViewControlAnchor.TopLeft,new Vector3(300f,-80f,-2f)));
			this.Controls["DialogBackground"].AddChild("JobText3", new ViewLabel("Job Time",ViewLabelSize.Medium, ViewControlAnchor.TopLeft,new Vector3(300f,-120f,-2f)));
			this.Controls["DialogBackground"].AddChild("JobText4", new ViewLabel("Job Description and Award",ViewLabelSize.Small, ViewControlAnchor.TopLeft,new Vector3(40f,-200f,-2f)));
			this.Controls["DialogBackground"].AddChild("JobText5", new ViewLabel(string.Empty,ViewLabelSize.Medium, ViewControlAnchor.BotCenter,new Vector3(0f,120f,-2f)));
			
			// Only one action button exists here, and its visibility is set from bBuying on every
			// layout pass.
			this.Controls["DialogBackground"].AddChild("StartButton", new ViewGenericButton("Buy",256,90,ViewControlAnchor.BotCenter, new Vector3(0f, 15f, -2f), "TapCommand-Buy",string.Empty,true));
		}
		
		// Called when the player touches this view
		public override bool OnTap(Vector2 FingerPos)
		{
			// A tap on the view closes it just like Back, returning to LastScreen.
			this.OnCommand("Back");
			return true;
		}
		
		// Called when the view needs to be positioned with a new frame or resized
		public override void ViewLayout(bool bResized)
		{
			(this.Controls["DialogBackground"] as ImagePanelControl).Plate.GetComponent<exSpriteBorder>().width = this.Panel.Width * this.ScreenPercentage;
			(this.Controls["DialogBackground"] as ImagePanelControl).Plate.GetComponent<exSpriteBorder>().height = this.Panel.Height * this.ScreenPercentage;
			(this.Controls["DialogBackground"] as ImagePanelControl).Width = (this.Controls["DialogBackground"] as ImagePanelControl).Plate.GetComponent<exSpriteBorder>().width;
			(this.Controls["DialogBackground"] as ImagePanelControl).Height = (this.Controls["DialogBackground"] as ImagePanelControl).Plate.GetComponent<exSpriteBorder>().height;
			// With 0.65 and a 1000x800 panel, the backdrop is 650x520 and offset (175, -140, 1),
			// which centres it.
			this.Controls["DialogBackground"].Offset = new Vector3(this.Panel.Width*((1f - this.ScreenPercentage)/2f),-this.Panel.Height*((1f - this.ScreenPercentage)/2f),1f);
			this.Controls["DialogBackground"]["StartButton"].bHidden = !bBuying;
		}
		
		public override void Update()
		{
			
		}
		
		// Called when the view is switched to
		public override void EnterView()
		{
			
			(this.Controls["DialogBackground"]["JobText"] as ViewLabel).Text = DisplayName;
			(this.Controls["DialogBackground"]["JobText2"] as ViewLabel).Text = string.Empty; 
			(this.Controls["DialogBackground"]["JobText3"] as ViewLabel).Text = Cost; 

			(this.Controls["DialogBackground"]["JobText4"] as ViewLabel).Text = Description;
			
			// Sets the large image to the ability's icon, not a building image.
			SpriteManager.Instance.SetSprite(((ViewImage)((this.Controls["DialogBackground"]["BuildingBackground"])["Building"])).Elements["ButtonFace"], Icon);
			// The layout pass also applies bBuying to the Buy button, so the button's visibility
			// is settled before the view shows.
			this.InternalLayout(false);
			this.Update();
		}
		
		// Called when a child calls the parent
		public override bool OnCommand(string Command)
		{
			if (Command == "Buy")
			{
				// When the player cannot afford the cost, nothing happens and the command falls
				// through to return false.
				if (Rules.CheckResources(Cost,false,false))
				{
					// The ability is granted before the resources are taken; both use the same
					// Cost value checked just above.
					ClassManager.SetAbility(AbilityID);
					Rules.UseResources(Cost,false);
					SoundManager.PlaySound("Coin");
					ViewEffects.FloatingBannerText(DisplayName + " purchased!", Color.white, Color.white);
					MetricsManager.LogEvent("Purchase:Ability:" + AbilityID);
					// A purchase also levels up the building named by BuildingID, so that field
					// must be set whenever buying is possible.
					BuildingManager.LevelUpBuilding(BuildingID);
					Manager.SetView(LastScreen);
					return true;
				}
			}
			if (Command == "Back")
			{
				Manager.SetView(LastScreen);
				return true;
			}
			
			return false;
		}
	}
}
