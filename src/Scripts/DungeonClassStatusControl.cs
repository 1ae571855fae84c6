/*
 * Shows one class's standing in a dungeon as a clickable button, a class icon and a star medal.
 * Create builds the three children and must run before Enter, because Enter looks them up by the
 * keys "Icon" and Class+"Star". Enter swaps the images based on the class's state. A locked class
 * gets a smaller lock icon and a blank star. An unlocked class gets its own icon and a star chosen
 * from its best recorded win tier in this dungeon. Both methods use the same scale choice, so the
 * icon size matches whichever method ran last.
 */
namespace QualeVel
{
    class DungeonClassStatusControl : ViewControl
    {
        private string Class;
        public string Dungeon;
        // Technically there's an Offset in ViewControl already
        // but we need to retain it so we can tween this and
        // the control we sit on top of
        private UnityEngine.Vector3 Offset;

        public DungeonClassStatusControl(string _Dungeon, string _Class, UnityEngine.Vector3 _Offset)
        {
            Dungeon=_Dungeon;
            Class = _Class;
            Offset = _Offset;
            Anchor = ViewControlAnchor.BotCenter;
        }

        public override void Create()
        {
            // On small form factors everything scales by 1.5, so the icon's ppfScale becomes
            // 0.65*1.5 = 0.975.
            float Scale=1;

            if (Rules.IsSmallFormFactor())
                Scale = 1.5f;

            SelectedCommand = "Command-ClickClass:"+Class;
            AddChild("Button", new ButtonControl("TownUIAtlas1,char_bg", ViewControlAnchor.MidCenter, Offset+new UnityEngine.Vector3(0,0,0), "Command-ClickClass:"+Class, Scale));
            AddChild("Icon", new ViewImage("TownUIAtlas1,ClassIcon"+Class, ViewControlAnchor.MidCenter, Offset+new UnityEngine.Vector3(0,0,-1), Scale));
            (this["Icon"] as ViewImage).Sprite.ppfScale=new UnityEngine.Vector2(0.65f*Scale, 0.65f*Scale);
            // The star child is keyed by the class name plus "Star" rather than a fixed name, so
            // Enter must build the same key. Subtracting (0,-15,-1) moves the star 15 units up and
            // 1 unit back in z from Offset. Unlike the button and icon, the star ignores Scale.
            AddChild(Class+"Star", new ViewImage("TownUIAtlas1,star_empty", exPlane.Anchor.MidCenter, ViewControlAnchor.BotCenter, Offset-new UnityEngine.Vector3(0,-15,-1)));
            Width = 200;
            // Height is the button's height plus a fixed 64, whatever the scale.
            Height = Controls["Button"].Height + 64;
        }

        public void Enter()
        {
            float Scale=1;

            if (Rules.IsSmallFormFactor())
                Scale = 1.5f;


            // A locked class hides its medal entirely: the icon becomes a lock image at
            // 0.35*Scale, and the star becomes a blank sprite.
            if (ClassManager.IsClassUnlocked(Class))
            {
                (this["Icon"] as ViewImage).Image="TownUIAtlas1,ClassIcon"+Class;
                (this["Icon"] as ViewImage).Sprite.ppfScale=new UnityEngine.Vector2(0.65f*Scale, 0.65f*Scale);

                if (Rules.WonDungeonWithClass(Dungeon, Class))
                {
                    // Tiers are tested from highest to lowest, so a class with both a savage and a
                    // hard win shows red. A hard win alone shows gold, and any other win shows
                    // silver.
                    if (Rules.WonDungeonSavageWithClass(Dungeon, Class))
                    {
                        (this[Class+"Star"] as ViewImage).Image = "TownUIAtlas1,star_red";
                    }
                    else if (Rules.WonDungeonHardWithClass(Dungeon, Class))
                    {
                        (this[Class+"Star"] as ViewImage).Image = "TownUIAtlas1,star_gold";
                    }
                    else
                    {
                        (this[Class+"Star"] as ViewImage).Image = "TownUIAtlas1,star_silver";
                    }
                }
                else
                {
                    (this[Class+"Star"] as ViewImage).Image = "TownUIAtlas1,star_empty";
                }
            }
            else
            {
                (this["Icon"] as ViewImage).Image="TownUIAtlas1,Locked";
                (this["Icon"] as ViewImage).Sprite.ppfScale=new UnityEngine.Vector2(0.35f*Scale, 0.35f*Scale);
                (this[Class+"Star"] as ViewImage).Image = "BaseAtlas1,Blank";
            }
        }
    }
}
