/*
 * Shows a full-screen image as a transition view. Show swaps in the picture, switches to this
 * view, fades the image in and hands an optional callback to After. LeaveView fades the image out
 * unless bSkipUnload asks for an immediate exit.
 */
using UnityEngine;

namespace QualeVel
{
    internal class ViewFadeToBlack : View
    {
        /// <summary>
        /// Read once by the next LeaveView and then reset, so it skips only one fade-out.
        /// </summary>
        public static bool bSkipUnload;

        public ViewFadeToBlack()
        {
        }

        public void Show(System.Action _After, float FadeTime, string BackgroundImage)
        {
            (this["Background"] as ViewImage).Image = BackgroundImage;
            ViewManager.Manager.SetView("FadeToBlack");
            if (FadeTime >= 0)
                LeanTween.alphafrom(this["Background"].Elements["ButtonFace"], 0, 2);
            if (_After != null)
                After(FadeTime, _After);
        }

        public override void LeaveView()
        {
            if (!bSkipUnload)
            {
                (this["Background"] as ViewImage).Sprite.color = new Color(1, 1, 1, 0);
                this["Background"].SetNoTweenSerious();
                LeanTween.alphafrom(this["Background"].Elements["ButtonFace"], 1, 2);
            }
            else
            {
                this["Background"].SetNoTween();
            }
            bSkipUnload = false;
            base.LeaveView();
        }

        public override void EnterView()
        {
            base.EnterView();
        }

        public override void CreateControls()
        {
            AddControl("Background", new ViewImage("TownUIAtlas1,BackBlack", ViewControlAnchor.MidCenter, new Vector3(0, 0, 200), 1.0f, false));
            this["Background"].SetNoTween();
        }
    }
}
