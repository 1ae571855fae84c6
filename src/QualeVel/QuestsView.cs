/*
 * Shows a scrollable list of active quests over a world-map background. EnterView rebuilds the
 * panel with one ControlQuestTile per name in QuestManager.ActiveQuests, spaced 150 units apart.
 * The map is shown only when WorldmapView.BackTo is "WorldMap", and the Back button is the only
 * navigable control. Going back returns to whatever view WorldmapView.BackTo names.
 */
using System;

using UnityEngine;

namespace QualeVel
{		
	internal class QuestsView : View
	{
        public QuestsView() : base()
        {
        }

        /// <summary>
        /// A "TitleBarMid" control, when present, is stretched to 4096 wide before the shared
        /// background is laid out.
        /// </summary>
        public override void ViewLayout(bool bResized)
        {
            if (Controls.ContainsKey("TitleBarMid"))
            {
                (Controls["TitleBarMid"] as ViewImage).Sprite.width = 4096;
            }
            LayoutFancyBackground(bResized);
        }

        public override void OnEnabled()
        {
            base.OnEnabled();
            EnableFancyBackground();
        }

        /// <summary>
        /// "Accept" runs the selected control's command after stripping the "Command-" and
        /// "Command{nopunch}-" prefixes; for example, "Command-Back" becomes "Back". Nothing
        /// happens when no command is selected.
        /// </summary>
        public override void Update()
        {
            if (InputManager.GetInputDown("Accept"))
            {


                if (CurrentlySelected.SelectedCommand == null || CurrentlySelected.SelectedCommand == null)
                    return;

                OnCommand(CurrentlySelected.SelectedCommand.Replace("Command-",string.Empty).Replace("Command{nopunch}-", string.Empty));
            }

            
        }
		
		public override void CreateControls()
		{
			// On small form factors the back button and the top sidebar image are scaled by 1.5.
			float ButtonScale = 1.0f;
			if (Rules.IsSmallFormFactor())
			{
				ButtonScale = 1.5f;
			}

            AddControl("BackButton", new ButtonControl("TownUIAtlas1,button_arrow", "BaseAtlas1,cr_button_arrow_highlight", ViewControlAnchor.TopLeft, new Vector3(2, -2, -5), "Command-Back", ButtonScale));
            AddControl("TopSide", new ViewImage("TownBaseAtlas1,shop_sidebar_top", exPlane.Anchor.MidCenter, ViewControlAnchor.TopLeft, new Vector3(0, 0, 0), false, ButtonScale));

            AddControl("TitleBox", new BorderControl(AssetManager.NewBorder("Prefabs/ShopTitleBorder"), ViewControlAnchor.TopLeft, new Vector3(250, 0 + 50, -150), "topTitle", 380, 120));
            this["TitleBox"].AddChild("TitleBoxText", new ViewLabel("Quests", ViewLabelSize.Medium, ViewControlAnchor.MidCenter, new Vector3(0, -15, -1)));
            (this["TitleBox"]["TitleBoxText"] as ViewLabel).SetBrown();

            AddControl("MapBackground", new ViewImage(AssetManager.GetMapSprite("worldmap_wide"), ViewControlAnchor.MidCenter, new Vector3(0, 0, 200), 1, false));
            (this["MapBackground"] as ViewImage).Elements["ButtonFace"].GetComponent<exSprite>().ppfScale = AssetManager.GetMapScale();
            this["MapBackground"].SetNoTweenSerious();

            // Vertical scrolling panel 2000 units tall starting just below the top bar; quest
            // tiles are added to it in EnterView.
            AddControl("QuestPanel", new ViewPanel(ViewPanelScrolling.Vertical));
            (this["QuestPanel"]).Anchor = ViewControlAnchor.TopLeft;
            this["QuestPanel"].Position = new Vector3(0, 0, 0);
            this["QuestPanel"].Offset = new Vector3(0, -64);
            this["QuestPanel"].Width = 1024;
            this["QuestPanel"].Height = 2000;
            (this["QuestPanel"] as ViewPanel).ScrollMin = 0;

		}
		
		public override void EnterView()
		{
			// Emptied first so tiles from an earlier visit are not duplicated.
			this["QuestPanel"].Clear();

            int Line = 0;
            if (QuestManager.ActiveQuests != null)
            {
                foreach (string QuestName in QuestManager.ActiveQuests)
                {
                    this["QuestPanel"].AddChild("QuestTile-" + QuestName, new ControlQuestTile(QuestName, ViewControlAnchor.TopLeft, new Vector3(50, -90 - 150 * Line, 30.5f) ));
                    Line++;
                }
            }


            // The map is opaque white only when arriving from the world map and fully transparent
            // otherwise; LeaveView hides it again.
            if (WorldmapView.BackTo == "WorldMap")
            {
                (this["MapBackground"] as ViewImage).Sprite.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            }
            else
            {
                (this["MapBackground"] as ViewImage).Sprite.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
            }

			SetNavGrid(
				new string[,] 
				{
					{ "BackButton" }
				} );
			
			SelectDefault( "BackButton" );
			
			InternalLayout(false);
		}

        public override void LeaveView()
        {
            (this["MapBackground"] as ViewImage).Sprite.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        }
		
		/// <summary>
		/// Only "Back" is handled; it goes to the view named by WorldmapView.BackTo.
		/// </summary>
		public override bool OnCommand(string Command)
		{
			if (Command == "Back")
			{
                Manager.SetView(WorldmapView.BackTo);
				return true;
			}
			return false;
		}
		

	}
}
