/*
 * Draws a reward comparison: a left card with an image and caption, an arrow, and a right card
 * with its own image and caption under an unlocked icon, with a button below that carries the
 * command. The constructor only stores the strings and placement. Create builds the children from
 * them, and Highlight forwards to the button so that selecting this control shows on it.
 */
using UnityEngine;

namespace QualeVel
{
    internal class RewardUnlockControl : ViewControl
    {
        private string LeftImage;
        private string RightImage;
        private string LeftText;
        private string RightText;
        private string ButtonText;
        private string Command;
        /// <summary>
        /// Button width in pixels. The constructor always replaces it with WidthAdjustment, whose
        /// default is also 290.
        /// </summary>
        private int _WidthOverride = 290;

        public RewardUnlockControl(string _LeftImage, string _LeftText, string _RightImage, string _RightText, ViewControlAnchor _Anchor, Vector3 _Offset, string _ButtonText, string _Command, int WidthAdjustment = 290)
        {
            SelectedCommand = _Command;
            _WidthOverride = WidthAdjustment;
            Anchor = _Anchor;
            Offset = _Offset;
            Command = _Command;
            LeftImage = _LeftImage;
            RightImage = _RightImage;
            LeftText = _LeftText;
            RightText = _RightText;
            ButtonText = _ButtonText;
            // The control itself is sized 1 by 1, and its children are placed by offsets from the
            // centre.
            Width = 1;
            Height = 1;
        }

        public override void Create()
        {
            // The left card is centred at x -130. Its image sits at y 16 and its caption at y 116,
            // both at depth 8 against the card's 10.
            AddChild("LeftCard", new ViewImage("TownUIAtlas1,class_card", exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3(-130, 0, 10)));

            AddChild("LeftImage", new ViewImage(LeftImage, exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3(-130, 16, 8)));
            AddChild("LeftText", new ViewLabel(LeftText, ViewLabelSize.Tiny, ViewControlAnchor.MidCenter, new Vector3(-130, 116, 8)));

            AddChild("Arrow", new ViewImage("TownUIAtlas1,white_arrow", exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3(-18, 0, 12)));

            AddChild("RightCard", new ViewImage("TownUIAtlas1,class_card", exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3(130, 0, 10)));
            AddChild("RightImage", new ViewImage(RightImage, exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3(130, 16, 8)));
            AddChild("RightText", new ViewLabel(RightText, ViewLabelSize.Tiny, ViewControlAnchor.MidCenter, new Vector3(130, 116, 8)));

            // Small screens get a wider button, so the default 290 becomes 365.
            if (Rules.IsSmallFormFactor())
                _WidthOverride += 75;

            AddChild("Lock", new ViewImage("TownUIAtlas1,unlocked", exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3(130, 200, 10)));
            AddChild("Button", new ViewGenericButton(ButtonText, _WidthOverride, 100, ViewControlAnchor.MidCenter, new Vector3(0, -240, 0), Command));
        }
        public override void Highlight(bool bEnable, bool bDoSounds = true)
        {
            (this["Button"]).Highlight(bEnable, bDoSounds);
            base.Highlight(bEnable, bDoSounds);
        }
    }
}
