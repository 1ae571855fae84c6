/*
 * Builds a quest tile whose width follows the camera's visible width. The tile shows the quest
 * name in a bordered panel with a tab image, and for the "Yule1" quest it adds present and
 * decoration progress lines. Create lays out the children and then grows the border to fit the
 * label text, and the tile's own size is taken from that border. OnEnabled recolours the resource
 * labels held in ResourceTexts against the matching amounts in ResourceCosts.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace QualeVel
{
    class ControlQuestTile : ViewControl
    {
        private string Command;

        private string QuestID;

        private Dictionary<string, exSpriteFont> ResourceTexts = new Dictionary<string, exSpriteFont>();
        private Dictionary<string, int> ResourceCosts = new Dictionary<string, int>();


        public ControlQuestTile(string Quest, ViewControlAnchor _Anchor, UnityEngine.Vector3 _Offset)
		{
            // The command string is the prefix plus the quest ID, so the quest "Yule1" gives
            // "Command-PickQuest:Yule1".
            Command = "Command-PickQuest:"+Quest;
            Anchor = _Anchor;
            Offset = _Offset;
            QuestID = Quest;
        }

        public override void Create()
        {
            // Calculate the size of the frustrum so we can size the tile to the screen
            float height = ViewManager.Manager.Camera.GetComponent<UnityEngine.Camera>().orthographicSize * 2;
            // Width is the visible height times the screen aspect. For example, an
            // orthographicSize of 384 gives a height of 768, and a 1024x768 screen then gives a
            // width of 1024. That yields an 804-wide panel, a 664 label wrap width and a tile
            // Width of 824.
            float width = height * UnityEngine.Screen.width / UnityEngine.Screen.height;

            AddChild("Background2", new ImagePanelControl("QuestBorderPrefab", ViewControlAnchor.MidCenter, new UnityEngine.Vector3(0, 0, 0), String.Empty, width-220, 180));

            string Extra=string.Empty;
            if (QuestID=="Yule1")
            {
                // The opened count is 8 minus the number of entries BuildPresentList returns, so a
                // list of 3 gives "Presents opened: 5 of 8".
                Extra="\n\nPresents opened: "+(8-Parts.YulePresent.BuildPresentList(false).Count).ToString()+" of 8";
                Extra+="\nDecorations placed: "+Parts.YulePresent.PresentsBuilt().ToString()+" of 8";
            }

            (this["Background2"] as ImagePanelControl).AddChild("Text", new ViewLabel(QuestFactory.Factory.Quests[QuestID].Name+Extra, Rules.IsSmallFormFactor() ? ViewLabelSize.FormLabelLarge : ViewLabelSize.FormLabelMedium, ViewControlAnchor.MidLeft, new UnityEngine.Vector3(100, 4, -1), width-360));

            (this["Background2"] as ImagePanelControl).AddChild("Tab", new ViewImage("TownBaseAtlas1,questtab", exPlane.Anchor.MidCenter, ViewControlAnchor.MidLeft, new UnityEngine.Vector3(60, 0, -1)));

            (this["Background2"] as ImagePanelControl).Elements["Image"].GetComponent<exSpriteBorder>().height = (this["Background2"]["Text"] as ViewLabel).Height + 75;

            // The tile is 20 units wider than its panel (width-200 against width-220). Its height
            // is the border height set just above, which is the label's height plus 75, so the
            // tile grows as the quest name wraps onto more lines.
            Width = width-200;
            Height = (this["Background2"] as ImagePanelControl).Elements["Image"].GetComponent<exSpriteBorder>().height;
        }

        public override void OnEnabled()
        {
            foreach (string Resource in ResourceTexts.Keys)
            {
                // Each key in ResourceTexts must also be in ResourceCosts, or the indexer throws.
                // A label turns red when the player holds less than its cost and white otherwise,
                // including at exactly the cost.
                if (Rules.GetResource(Resource) < ResourceCosts[Resource])
                {
                    ResourceTexts[Resource].topColor = new UnityEngine.Color(0.8f, 0.2f, 0.2f);
                    ResourceTexts[Resource].botColor = new UnityEngine.Color(0.8f, 0.2f, 0.2f);
                }
                else
                {
                    ResourceTexts[Resource].topColor = new UnityEngine.Color(1f, 1f, 1f);
                    ResourceTexts[Resource].botColor = new UnityEngine.Color(1f, 1f, 1f);
                }
            }
        }
    }
}
