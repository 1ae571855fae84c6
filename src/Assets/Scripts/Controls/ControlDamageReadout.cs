/*
 * Damage readout anchored top-left: a background sprite with one font label parented to it.
 * SetDamage replaces the label's text and shrinks long values, and the Image setter swaps the
 * background and resizes the control to match.
 */
using UnityEngine;

namespace QualeVel
{
    class ControlDamageReadout : ViewControl
    {
        string Command;
        public ControlDamageReadout(Vector3 _Offset)
        {
            this.Command = "Damage Readout";
            this.Anchor = ViewControlAnchor.TopLeft;
            this.AddElement("ButtonFace", SpriteManager.Instance.CreateCollidableSprite("AdventureUIAtlas1,top_bar_dmg_text_field 1", exPlane.Anchor.MidCenter));
            this.Elements["ButtonFace"].name = "ViewImageFace";
            this.Elements["ButtonFace"].GetComponent<exSprite>().anchor = exPlane.Anchor.MidCenter;
            // The control's size comes from the background sprite.
            this.Width = this.Elements["ButtonFace"].GetComponent<exSprite>().width;
            this.Height = this.Elements["ButtonFace"].GetComponent<exSprite>().height;
            this.Offset = _Offset;

            // Runs once, creating the single label "Damage0" that SetDamage looks up by name; it
            // starts as "-".
            for (int i = 0; i < 1; i++)
            {
                this.AddElement("Damage" + i, AssetManager.MediumFontInstance, true);
                this.Elements["Damage" + i].transform.parent = this.Elements["ButtonFace"].transform;
                this.Elements["Damage" + i].transform.localPosition = new Vector3(-23, -7, -1);
                this.Elements["Damage" + i].GetComponent<exSpriteFont>().text = "-";
            }
        }

        public void SetDamage(string Value)
        {
            // Values longer than three characters render at 0.7 scale; for example "1234" shrinks
            // while "999" stays at full size.
            if (Value.Length > 3)
            {
                this.Elements["Damage" + 0].GetComponent<exSpriteFont>().ppfScale = new Vector2(.7f, .7f);
            }
            else
            {
                this.Elements["Damage" + 0].GetComponent<exSpriteFont>().ppfScale = new Vector2(1.0f, 1.0f);
            }
            this.Elements["Damage" + 0].GetComponent<exSpriteFont>().text = Value;
            InternalLayout();
        }
        public string Image
        {
            set
            {
                SpriteManager.Instance.SetSprite(this.Elements["ButtonFace"], value);
                // The control's size follows the new sprite after each swap.
                this.Width = this.Elements["ButtonFace"].GetComponent<exSprite>().width;
                this.Height = this.Elements["ButtonFace"].GetComponent<exSprite>().height;
            }
        }
    }
}
