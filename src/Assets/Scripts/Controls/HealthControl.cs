/*
 * Player health bar. Create builds a readout label, a background of two end caps with a stretched
 * middle, and a bar made of a fixed left cap, a stretchable middle and a moving right cap. Update
 * polls the player's Combat part every frame. A health change refreshes the text, sets a new
 * target fraction and restarts a wobble of the right cap. CurrentPercent then slides toward the
 * target and SetBar redraws the bar, while the wobble cycles the right cap through animation
 * frames until it dies out.
 */
using UnityEngine;

namespace QualeVel
{
    class HealthControl : ViewControl
    {
        float BarLeft = 5.5f;
        float BarTop = -15f;

        /// <summary>
        /// Width of the middle bar segment at 100%.
        /// </summary>
        float BarMidMax = 210f;

        float BarEndcapWidth;
        float BarEndcapHeight;

        QualeVel.Parts.Combat PlayerCombat;

        /// <summary>
        /// Starts at -1 so the first poll normally counts as a change and fills the readout.
        /// </summary>
        int LastHealth = -1;
        float CurrentPercent = 1.0f;
        float TargetPercent = 1.0f;

        /// <summary>
        /// BarSlosh is the wobble strength, from 1 down to 0; SloshTime is a millisecond clock that
        /// it drives; cn is the right-cap frame currently shown, -1 for none.
        /// </summary>
        float BarSlosh;
        float SloshTime;

        int cn = -1;

        public HealthControl(ViewControlAnchor _Anchor, Vector3 _Offset)
        {
             this.Width = 257;
             this.Height = 51;
             this.Offset = _Offset;
             this.Anchor = _Anchor;
        }
        public override void Create()
        {
            this.AddChild("HealthReadout", new ViewLabel("10/10", ViewLabelSize.Small, ViewControlAnchor.MidRight, new Vector3(-30f, -6f, -20f)));
            (this["HealthReadout"] as ViewLabel).Font.useOutline = false;
            (this["HealthReadout"] as ViewLabel).Font.useShadow = false;
            (this["HealthReadout"] as ViewLabel).Font.Commit();

            // Set up the container - ends
            AddChild("AdventureUIAtlas1,health_bar_bg_endLeft", new ViewImage("AdventureUIAtlas1,health_bar_bg_end", ViewControlAnchor.TopLeft, new Vector3(0, 0, 0)));
            AddChild("AdventureUIAtlas1,health_bar_bg_endRight", new ViewImage("AdventureUIAtlas1,health_bar_bg_end", ViewControlAnchor.TopRight, new Vector3(0, 0, 0)));
            this["AdventureUIAtlas1,health_bar_bg_endRight"].Elements["ButtonFace"].GetComponent<exSprite>().HFlip();

            // Set up the container - middle
            AddChild("HealthMiddle", new ViewImage("AdventureUIAtlas1,health_bar_bg_middle", exPlane.Anchor.MidCenter, ViewControlAnchor.TopCenter, new Vector3(0, 0, 0), false));
            this["HealthMiddle"].Elements["ButtonFace"].GetComponent<exSprite>().customSize = true;
            // The background middle fills the width between the two end caps, that is 257 minus
            // twice the cap width.
            this["HealthMiddle"].Elements["ButtonFace"].GetComponent<exSprite>().width = this.Width - (this["AdventureUIAtlas1,health_bar_bg_endLeft"].Width * 2);

            this.AddChild("BarLeft", new ViewImage("AdventureUIAtlas1,health_bar_end", ViewControlAnchor.TopLeft, new Vector3(BarLeft, BarTop, -5)));

            this.AddChild("BarRight", new ViewImage("AdventureUIAtlas1,health_bar_moving_end", ViewControlAnchor.TopLeft, new Vector3(BarLeft + 19 + 19, BarTop, -5)));
            // The moving end sprite's size is stored so later frame swaps can be forced back to
            // it.
            this.BarEndcapHeight = this["BarRight"].Height;
            this.BarEndcapWidth = this["BarRight"].Width;


            this.AddChild("BarMid", new ViewImage("AdventureUIAtlas1,health_bar_middle", ViewControlAnchor.TopLeft, new Vector3(BarLeft + 19, BarTop, -5)));
            this["BarMid"].Elements["ButtonFace"].GetComponent<exSprite>().customSize = true;

            SetBar(1);
        }
        public void SetBar(float Percent)
        {
            // The middle width is truncated to whole units, for example Percent 0.5 gives 105; the
            // right cap is then placed just past it.
            int MidWidth = (int)(this.BarMidMax * Percent);
            this["BarMid"].Elements["ButtonFace"].GetComponent<exSprite>().width = MidWidth;
            this["BarMid"].Width = MidWidth;

            // Exactly 1.0 shows the closed end cap; MoveTowards lands exactly on its target, so a
            // bar sliding to full reaches this branch.
            if (Percent == 1.0f)
            {
                (this["BarRight"] as ViewImage).Image = "AdventureUIAtlas1,health_bar_end_right";
                this["BarRight"].Offset = new Vector3(BarLeft + 19 + MidWidth + 2, BarTop, -5);
            }
            else
            {
                (this["BarRight"] as ViewImage).Image = "AdventureUIAtlas1,health_bar_moving_end";
                this["BarRight"].Offset = new Vector3(BarLeft + 19 + MidWidth + .5f, BarTop + .5f, -5);
            }
        }
        public override void Update()
        {
            if (this.PlayerCombat == null && AdventureController.Controller != null && AdventureController.Controller.Player != null)
            {
                PlayerCombat = AdventureController.Controller.Player.GetPart<QualeVel.Parts.Combat>();
            }
            if (PlayerCombat == null) return;

            // If there's any health change, update display.
            if (PlayerCombat.Health != LastHealth)
            {
                BarSlosh = 1.0f;
                LastHealth = PlayerCombat.Health;
                (this["HealthReadout"] as ViewLabel).Text = "" + PlayerCombat.Health + "/" + PlayerCombat._MaxHealth;
                // Fraction of max health; for example 7 of 10 gives 0.7.
                TargetPercent = PlayerCombat.Health / (float)PlayerCombat._MaxHealth;
            }

            // Update Bar
            if (CurrentPercent != TargetPercent)
            {
                // Moves one full bar per second, so sliding from 1.0 to 0.7 takes 0.3 s.
                CurrentPercent = Mathf.MoveTowards(CurrentPercent, TargetPercent, 1f * Time.deltaTime);
                SetBar(CurrentPercent);
                View.InternalLayout(false);
            }

            // Animate cursor
            if (this.BarSlosh <= .05 && cn == 4 || this.BarSlosh == 0)
            {
                // Reached when (BarSlosh <= .05 and the frame is 4) or BarSlosh is 0, since &&
                // binds tighter than ||. It settles on frame 4 with BarSlosh 0 and SloshTime 134,
                // a time inside frame 4's range.
                if (cn != 4)
                {
                    (this["BarRight"] as ViewImage).Image = "AdventureUIAtlas1,health_bar_animation_" + 4;
                    this["BarRight"].Height = this.BarEndcapHeight;
                    this["BarRight"].Width = this.BarEndcapWidth;
                    cn = 4;
                    this.SloshTime = 134;
                    this.BarSlosh = 0;
                }
            }
            else
            {
                // The wobble runs only while the bar is below full; at full, neither the frame nor
                // BarSlosh changes here.
                if (CurrentPercent != 1.0f)
                {
                    // The clock runs faster when the wobble is stronger. BarSlosh falls by 0.75
                    // per second, so a fresh wobble of 1.0 lasts about 1.33 s.
                    this.SloshTime += Time.deltaTime * 1000 * this.BarSlosh;
                    this.BarSlosh = Mathf.MoveTowards(this.BarSlosh, 0, Time.deltaTime * .75f);
                    // A 700 ms cycle steps the frames from 1 up to 7 and back down to 2; for
                    // example t = 300 gives frame 7 and t = 450 gives frame 5.
                    float t = this.SloshTime % 700;
                    int p = 1;
                    if (t > 39f) { p = 2; }
                    if (t > 86) { p = 3; }
                    if (t > 133f) { p = 4; }
                    if (t > 182f) { p = 5; }
                    if (t > 247f) { p = 6; }
                    if (t > 296f) { p = 7; }
                    if (t > 363f) { p = 6; }
                    if (t > 406f) { p = 5; }
                    if (t > 517f) { p = 4; }
                    if (t > 583f) { p = 3; }
                    if (t > 635f) { p = 2; }

                    // Frames are swapped only when they change, and the size is reset to the
                    // stored end-cap size after each swap.
                    if (p != cn)
                    {
                        (this["BarRight"] as ViewImage).Image = "AdventureUIAtlas1,health_bar_animation_" + p;
                        this["BarRight"].Height = this.BarEndcapHeight;
                        this["BarRight"].Width = this.BarEndcapWidth;
                        cn = p;
                    }
                }
            }
        }
    }
}
