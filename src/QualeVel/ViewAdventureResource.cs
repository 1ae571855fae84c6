/*
 * Shows one town resource as an icon plus a number that counts up toward the current value. The
 * view builds a backplate, an icon and a font label, then attaches a ViewResourceUpdater to the
 * label. From then on, the updater polls Rules every 0.05 seconds and steps the displayed number
 * toward the stored amount.
 */
using System;
using UnityEngine;

namespace QualeVel
{
    class ViewAdventureResource : ViewControl
    {
        private int Amount;

        public ViewAdventureResource(String _Resource, ViewControlAnchor _Anchor, Vector3 _Offset, bool bBackground = true)
        {
            Anchor = _Anchor;

            string Sprite = String.Empty;


            // Each known resource name maps to one sprite. Other names leave Sprite as set above.
            if (_Resource == "Gold")
                Sprite = "TownUIAtlas1,icon_coin";
            if (_Resource == "Jewel")
                Sprite = "TownUIAtlas1,icon_diamond";
            if (_Resource == "Lumber")
                Sprite = "TownUIAtlas1,icon_wood";
            if (_Resource == "Planks")
                Sprite = "TownUIAtlas1,icon_planks";
            if (_Resource == "Ore")
                Sprite = "TownUIAtlas1,icon_ore";
            if (_Resource == "Ingot")
                Sprite = "TownUIAtlas1,icon_iron_bar";
            if (_Resource == "Workers")
                Sprite = "TownUIAtlas1,town";

            // With bBackground false, a blank sprite stands in for the plate, so the icon and
            // label keep the same parent and offsets.
            string BackPlate = "AdventureUIAtlas1,top_bar_resources_text_field";
            if (!bBackground)
                BackPlate = "BaseAtlas1,Blank";

            AddElement("ResourceBackplate", SpriteManager.Instance.CreateSprite(BackPlate, exPlane.Anchor.MidCenter, false), false);
            Elements["ResourceBackplate"].transform.localPosition = new Vector3(0, 0, 2);
            
            AddElement("ResourceIcon", SpriteManager.Instance.CreateSprite(Sprite, exPlane.Anchor.MidLeft, false), false);
            Elements["ResourceIcon"].transform.parent = Elements["ResourceBackplate"].transform;
            Elements["ResourceIcon"].transform.localPosition = new Vector3(-88, 0, -1);

            // The label is parented to the backplate rather than added as an element. Its renderer
            // is turned off here.
            GameObject Label = AssetManager.SmallFontInstance;
            Label.GetComponent<Renderer>().enabled = false;
            Label.transform.parent = Elements["ResourceBackplate"].transform;
            Label.transform.localPosition = new Vector3(-16, 5, -1);
            Label.GetComponent<exSpriteFont>().text = "0";
            Label.GetComponent<exSpriteFont>().anchor = exPlane.Anchor.MidLeft;
            Label.AddComponent<ViewResourceUpdater>().ResourceString = _Resource;

            Width = Elements["ResourceBackplate"].GetComponent<exSprite>().width;
            Height = Elements["ResourceBackplate"].GetComponent<exSprite>().height;
            Offset = _Offset;
            return;
        }
    }

    class ViewResourceUpdater : MonoBehaviour
    {
        public string ResourceString;
        /// <summary>
        /// -999 marks "not read yet" for both ResourceAmount and LastValue.
        /// </summary>
        public int ResourceAmount = -999;

        private float UpdateRate;

        public int LastValue = -999;

        /// <summary>
        /// With GenericControl set, the label just shows whatever ResourceAmount a caller stores
        /// and never polls Rules. ResourceString must still be non-empty, or the check below
        /// returns first.
        /// </summary>
        public bool GenericControl = false;
        public int TickRate = 1;

        /// <summary>
        /// Lets other code run a refresh on demand, outside Unity's own Update call.
        /// </summary>
        public void DoUpdate()
        {
            Update();
        }
        private void Update()
        {
            if (String.IsNullOrEmpty(ResourceString))
            {
                Debug.LogWarning("Hrm");
                return;
            }

            int DisplayValue = 0;

            if (GenericControl)
            {
                this.GetComponent<exSpriteFont>().text = this.ResourceAmount.ToString();
                return;
            }
            
            // The first read shows the value at once with no count-up. It also seeds LastValue so
            // later changes animate from there.
            if (ResourceAmount == -999)
            {
                ResourceAmount = Rules.GetResource(ResourceString);
                gameObject.GetComponent<exSpriteFont>().text = ResourceAmount.ToString();
                LastValue = ResourceAmount;
                return;
            }

            // UpdateRate starts at 0, so the first pass after seeding goes through. After that,
            // the polling runs at most once per 0.05 seconds.
            UpdateRate -= Time.deltaTime;
            if (UpdateRate > 0)
            {
                return;
            }
            UpdateRate = 0.05f;

            if (ResourceString == "Workers")
                ResourceAmount = Rules.TownSize;
            else
                ResourceAmount = Rules.GetResource(ResourceString);

            if (ResourceAmount == -999)
            {
                return;
            }

            if (this.LastValue != ResourceAmount)
            {

                // A rise is shown in steps whose size depends on the remaining gap, and the step
                // never shrinks mid-count. From 0 to 1500, the gap of 1500 sets a step of 500,
                // showing 500 and then 1000. The last gap of 500 keeps the step at 500, and since
                // 1000+500 reaches 1500 the display lands exactly and the step resets to 1.
                if (LastValue < ResourceAmount)
                {

                    if (ResourceAmount - LastValue >= 10000)
                        TickRate = 5000;
                    else if (ResourceAmount - LastValue >= 1000)
                    {
                        if (TickRate < 500)
                            TickRate = 500;
                    }
                    else if (ResourceAmount - LastValue >= 100)
                    {
                        if (TickRate < 200)
                            TickRate = 200;
                    }
                    else if (TickRate < 5)
                        TickRate = 5;

                    if (LastValue + TickRate >= ResourceAmount)
                    {
                        DisplayValue = ResourceAmount;
                        TickRate = 1;
                    }
                    else
                        DisplayValue = LastValue + TickRate;

                    if (ResourceString == "Gold")
                        SoundManager.PlaySound("Coin_3", false, 0.1f, 0, -0.2f, 0);
                }
                else
                {
                    // A fall is shown at once, without stepping.
                    DisplayValue = ResourceAmount;
                }

                gameObject.GetComponent<exSpriteFont>().text = DisplayValue.ToString();
                LastValue = DisplayValue;
            }
        }
    }
}
