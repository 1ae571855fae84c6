/*
 * Builds one row of an input-remap panel: a label for an input entry and two binding buttons. Each
 * button fires a command carrying its slot (1 or 2) and the entry index. The constructor fixes the
 * row size from Scale, and Create lays out the children using the same stored scale.
 */
namespace QualeVel
{
    using System;
    using UnityEngine;

    internal class InputRemapControl : ViewControl
    {
        /// <summary>
        /// Index of the entry passed to cInput.GetText. Column 0 supplies the label text, and
        /// columns 1 and 2 supply the two button captions.
        /// </summary>
        private int Item;

        private float _Scale = 1f;

        /// <summary>
        /// Base size is 400 by 60, multiplied by Scale. For example, Scale 0.5 gives a 200 by 30
        /// row.
        /// </summary>
        public InputRemapControl(int _Item, Vector3 _Offset, float Scale = 1f)
        {
            this.Item = _Item;
            this.SelectedCommand = "Command-Remap:" + _Item;
            this.Anchor = ViewControlAnchor.TopLeft;
            this.Offset = _Offset;
            this.Height = 60f * Scale;
            this.Width = 400f * Scale;
            this._Scale = Scale;
        }

        public override void Create()
        {
            string ActionName = cInput.GetText(this.Item, 0);
            // Names marked "(2)" or "(3)" get an empty label and " (1)" is stripped, so "Jump (1)"
            // shows "Jump" and "Jump (2)" shows nothing.
            if (ActionName.Contains("(2)"))
            {
                ActionName = string.Empty;
            }

            if (ActionName.Contains("(3)"))
            {
                ActionName = string.Empty;
            }

            ActionName = ActionName.Replace(" (1)", string.Empty);

            // The label is placed at x 180 and then moved left by its own width, so its right edge
            // sits at 180, just before the first button at 210.
            this.AddChild("Text", new ViewLabel(ViewBindingButton.MapReadable(ActionName), ViewLabelSize.Tiny, ViewControlAnchor.MidLeft, new Vector3(180f, 0, 0), 0f));
            (this["Text"] as ViewLabel).Offset -= new Vector3((this["Text"] as ViewLabel).Width, 0, 0);
            this.AddChild("C1", new ViewBindingButton(cInput.GetText(this.Item, 1), (int)(220f * this._Scale), (int)(55f * this._Scale), ViewControlAnchor.MidLeft, new Vector3(210f, 0, 0), "Command-Remap:1:" + this.Item, string.Empty, true));
            // The second button starts 230*scale after the first, which is 220*scale wide, leaving
            // a 10*scale gap. At Scale 1 the first button spans 210–430 and the second starts at
            // 440.
            this.AddChild("C2", new ViewBindingButton(cInput.GetText(this.Item, 2), (int)(220f * this._Scale), (int)(55f * this._Scale), ViewControlAnchor.MidLeft, new Vector3(210f + (230f * this._Scale), 0, 0), "Command-Remap:2:" + this.Item, string.Empty, true));
        }
    }
}
