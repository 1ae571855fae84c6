/*
 * Dialog shown after a quest is finished; it shows the quest held in the static Quest field and
 * lists its jewel rewards. The OK button, the Space key, or any command containing "Back" returns
 * to the MainView given at construction.
 */
using System;
using System.Xml.Serialization;
using System.Text;

using UnityEngine;

namespace QualeVel
{
	internal class QuestCompleteView : View
	{
        /// <summary>
        /// Static, so it must be set before the view is entered; EnterView looks it up through
        /// QuestManager.
        /// </summary>
        public static string Quest;
		public string MainView;
		/// <summary>
		/// Fraction of the panel the dialog covers; ViewLayout centres it the same way
		/// PlotDialogView does.
		/// </summary>
		public float ScreenPercentage = 0.5f;

		public QuestCompleteView(string _MainView)
		{
			MainView = _MainView;
		}
		
		public override void CreateControls()
		{
			
			
			AddControl("DialogBackground", new ImagePanelControl("BuildingBackplate", ViewControlAnchor.TopLeft, new Vector3(0,0,0), string.Empty, Panel.Width * ScreenPercentage, Panel.Height * ScreenPercentage) );
			
			Controls["DialogBackground"].AddChild("ReturnButton", new ViewGenericButton("Ok", 400, 90, ViewControlAnchor.BotCenter, new Vector3(0, 15, -2), "Command-Back") );
			
			Controls["DialogBackground"].AddChild("CompleteText", new ViewLabel("You completed the quest!", ViewLabelSize.Medium, ViewControlAnchor.TopCenter, new Vector3(0,-15,-2), 0));
			Controls["DialogBackground"].AddChild("GoldLabel", new ViewLabel("You acquired _ gold coins.", ViewLabelSize.Medium, ViewControlAnchor.MidCenter, new Vector3(0,60,-2), 0));
			
		}

        public override void OnEnabled()
        {
        }
		
		public override void ViewLayout(bool bResized)
		{
			
			(Controls["DialogBackground"] as ImagePanelControl).Plate.GetComponent<exSpriteBorder>().width = Panel.Width * ScreenPercentage;
			(Controls["DialogBackground"] as ImagePanelControl).Plate.GetComponent<exSpriteBorder>().height = Panel.Height * ScreenPercentage;

			(Controls["DialogBackground"] as ImagePanelControl).Width = (Controls["DialogBackground"] as ImagePanelControl).Plate.GetComponent<exSpriteBorder>().width;
			(Controls["DialogBackground"] as ImagePanelControl).Height = (Controls["DialogBackground"] as ImagePanelControl).Plate.GetComponent<exSpriteBorder>().height;

			Controls["DialogBackground"].Offset = new Vector3((Panel.Width * (1.0f - ScreenPercentage)) / 2.0f, -(Panel.Height * (1.0f - ScreenPercentage)) / 2.0f, 1);
		}
		
		public override void Update()
		{
			
		}

        /// <summary>
        /// Keeps only the "Jewel:N" parts of a comma-separated award and joins them with ", " and a
        /// final " and ". For example, "Gold:50,Jewel:1,Jewel:3" gives "1 jewel and 3 jewels". With
        /// no jewel parts it returns an empty string.
        /// </summary>
        public static string FormatAward(string Award)
        {
            StringBuilder sb = new StringBuilder();

            int PartIndex = 0;
            string[] CostParts = Array.FindAll(Award.Split(','), p => p.Split(':')[0] == "Jewel");
            foreach (string CostPart in CostParts)
            {
                string[] Parts = CostPart.Split(':');
                if (PartIndex > 0)
                {
                    // The last part gets " and ", earlier ones ", "; the first part gets no
                    // separator.
                    if (PartIndex == CostParts.Length - 1)
                    {
                        sb.Append(" and ");
                    }
                    else
                    {
                        sb.Append(", ");
                    }
                }

                if (Parts[0] == "Jewel")
                {
                    if (Parts[1] == "1")
                        sb.Append("1 jewel");
                    else
                        sb.Append(Parts[1] + " jewels");
                }
                PartIndex++;
		    }

            return sb.ToString();
        }
		
		public override void EnterView()
		{
			
			Controls["DialogBackground"].GetChild<ViewLabel>("CompleteText").Text = "You completed " + QuestManager.GetQuest(Quest).Name;

            // Rewards goes through FormatAward, so non-jewel rewards are left out of this text.
            Controls["DialogBackground"].GetChild<ViewLabel>("GoldLabel").Text = "Sproggi gives you " + FormatAward(QuestManager.GetQuest(Quest).Rewards) + "!";
			
			InternalLayout(false);
		}
		
        /// <summary>
        /// Space acts as "Back"; every key press returns true.
        /// </summary>
        public override bool AnyKeyDown()
        {
            if (UnityEngine.Input.GetKeyDown(KeyCode.Space))
            {
                OnCommand("Back");
            }
            return true;
        }


		/// <summary>
		/// Uses Contains, so both "Back" and "Command-Back" match; it returns false even after
		/// handling.
		/// </summary>
		public override bool OnCommand(string Command)
		{
			if (Command.Contains("Back"))
			{
				ViewManager.Manager.SetView(MainView);
			}

			
			return false;
		}
	}
}
