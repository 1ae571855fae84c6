/*
 * Draws one dungeon marker on the map: a pin button with shadow, ring, name label and one star per
 * class, recolored from saved progress each time it is enabled. Create builds the children once.
 * OnEnabled decides whether the marker is locked, picks grey, red, gold or green art, fans out the
 * stars of unlocked classes and may add a mega chest. Tapping the chest reaches OnCommand, which
 * plays the reward effects and sets the _MegaAward and _MegaChest gamestate ints. CheckMegaAward
 * runs half a second later and after each enable, and opens the PickReward view while _MegaAward
 * is above zero. CheckMissives adds or removes a quest icon on the pin.
 */
using System;
using System.Linq;
using UnityEngine;


namespace QualeVel
{
	class DungeonControl : ViewControl
	{
		/// <summary>
		/// Dungeon key used to build gamestate keys, commands and the initial label text; Previous
		/// is the dungeon that must be won first, and a null Previous skips that check.
		/// </summary>
		String Dungeon;
		String Previous;
        /// <summary>
        /// When set, an unwon Previous dungeon no longer locks the marker, but the tutorial-stage
        /// check still applies.
        /// </summary>
        bool bForceUnlock;
		/// <summary>
		/// Set once the chest is tapped open, so Highlight goes back to the pin instead of the
		/// fading chest.
		/// </summary>
		public bool bChestOpened;
		/// <summary>
		/// Always overwritten by the constructor argument, whose default is 3; OnEnabled locks the
		/// marker while the tutorial stage is below it.
		/// </summary>
		int MinimumTutorial = 2;
        /// <summary>
        /// Result of the most recent lock check in OnEnabled.
        /// </summary>
        public bool Unlocked;
        /// <summary>
        /// Multiplier for sprite sizes and the star radius; Create raises it to 1.4 on small form
        /// factors.
        /// </summary>
        float Scale = 1.0f;

		public DungeonControl(String _Dungeon, String _Previous, UnityEngine.Vector3 _Offset, bool bForceUnlocked = false, int MinTutorial = 3)
		{
            bForceUnlock = bForceUnlocked;
			Previous = _Previous;
			Dungeon = _Dungeon;
			Offset = _Offset;
			MinimumTutorial = MinTutorial;
		}

		public override void Create()
		{
            if (Rules.IsSmallFormFactor())
            {
                Scale = 1.4f;
            }

            // The pin must be added first, because Width and Height below are derived from its
            // size; its command selects this dungeon.
            AddChild("Icon", new ButtonControl("MapAtlas1,location_green", ViewControlAnchor.MidCenter, new Vector3(0, 0, 0), "Command-SelectDungeon:" + Dungeon));
            ((ButtonControl)this["Icon"]).Sprite.ppfScale = new Vector2(.5f * Scale, .5f * Scale);
			Anchor = ViewControlAnchor.MidCenter;
			// A quarter of the icon size, plus 64 extra in height; the label sits at Height / 2 +
			// 25 from the center. For example, an icon 128 high gives Height 96 and label y 73.
			Width = Controls["Icon"].Width * .25f;
			Height = (Controls["Icon"].Height * .25f) + 64f;
			
			// Shadow, ring, icon, label and stars differ in the third offset component (6, 5, 0,
			// -1, -2), which sets their depth order.
			AddChild("Shadow", new ViewImage("MapAtlas1,location_shadow", ViewControlAnchor.MidCenter, new Vector3(0, 0, 6), Scale));
			AddChild("Ring", new ViewImage("MapAtlas1,location_white_circle", ViewControlAnchor.MidCenter, new Vector3(0, 0, 5), Scale));
			((ViewImage)this["Ring"]).Sprite.ppfScale = new Vector2(.5f * Scale, .5f * Scale);
			
            // Small screens get the medium font scaled to 0.8; other screens use the tiny size
            // unscaled.
            if (Rules.IsSmallFormFactor())
            {
                AddChild("Label", new ViewLabel(Dungeon, ViewLabelSize.Medium, ViewControlAnchor.MidCenter, new Vector3(0, (Height / 2) + 25, -1)));
                ((ViewLabel)this["Label"]).Font.ppfScale = new Vector2(.8f, .8f);
            }
            else
            {
                AddChild("Label", new ViewLabel(Dungeon, ViewLabelSize.Tiny, ViewControlAnchor.MidCenter, new Vector3(0, (Height / 2) + 25, -1)));
            }
			
            // One star is added per class key, even for locked classes, so OnEnabled can look each
            // one up as "Star" + class name; OnEnabled replaces this position with a point on an
            // arc for unlocked classes.
            foreach (string _Class in ClassManager.Class.Keys)
            {
                AddChild("Star" + _Class, new ViewImage("MapAtlas1,star_empty", exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, -new Vector3(-15, ((Controls["Icon"].Height / 2) + 26), -2)));
				((ViewImage)this["Star" + _Class]).Sprite.ppfScale = new Vector2(.5f * Scale, .5f * Scale);
            }

			// OnEnabled resets this, and switches it to the chest command when a chest is added.
			SelectedCommand = "SelectDungeon:" + Dungeon;
			SetNoTween();
		}

		/// <summary>
		/// Completes any running star tween, such as the reveal fade, before hiding each star.
		/// </summary>
		public override void OnDisable()
		{
			foreach (String Class in ClassManager.Class.Keys)
			{
				iTween.Finish(this["Star" + Class].Elements["ButtonFace"]);
				this["Star" + Class].Hide();
			}
		}

		/// <summary>
		/// Opens the reward picker while the _MegaAward flag is above zero. Nothing in this class
		/// sets the flag back to zero, so each call repeats the view switch while the flag stays
		/// above zero.
		/// </summary>
		public void CheckMegaAward()
		{
			if (Rules.GetGamestateInt(Dungeon + "_MegaAward", 0) > 0)
            {
                ViewPickReward.Dungeon = Dungeon;
                SoundManager.PlaySound("Win");
                ViewManager.Manager.SetView("PickReward");
            }
		}

		public override bool OnCommand(String ID)
		{
			// Matches the command carried by the chest button added in OnEnabled. The command is
			// consumed (returns true) even when there is no chest or it was already opened.
			if (ID == "MegaChest" + Dungeon)
			{
				// A _MegaChest value of 0 means unopened; this check stops a second tap from
				// replaying the effects.
				if (this["Icon"].HasChild("Chest") && Rules.GetGamestateInt(Dungeon + "_MegaChest", 0) == 0)
				{
					// Clears the highlight while it still points at the chest, before bChestOpened
					// redirects Highlight to the pin.
					Highlight(false, false);
					this["Icon"].GetChild<ButtonControl>("Chest").Image = "BaseItemAtlas1,GoldChestOpen";
					iTween.FadeTo(this["Icon"].GetChild<ButtonControl>("Chest").Sprite.gameObject, 0, 1.25f);
					bChestOpened = true;

					// The reward spray depends on the dungeon name. Woods or Swamp2 give an iron
					// bar plus 7 coins (i from -3 to 3), Hills2 gives a tome plus 7 coins, and any
					// other dungeon gives 31 coins (i from -15 to 15). Each projectile starts at
					// the chest with random values drawn from 45–135 and 700–1000.
					if (Dungeon.Contains("Woods") || Dungeon.Contains("Swamp2"))
					{
						QualeVel.Particles.ParticleManager.AddProjectile("TownUIAtlas1,icon_iron_bar", this["Icon"].GetChild<ButtonControl>("Chest").Sprite.gameObject.transform.position, Rules.Random(45, 135), Rules.Random(700, 1000), new Vector3(0, -1800, 0), 1f, 0f, 1f);
						
						for (int i = -3; i <= 3; i++)
							QualeVel.Particles.ParticleManager.AddProjectile("TownUIAtlas1,icon_coin", this["Icon"].GetChild<ButtonControl>("Chest").Sprite.gameObject.transform.position, Rules.Random(45, 135), Rules.Random(700, 1000), new Vector3(0, -1800, 0), 1f, 0f, 1f);
					}
					else if (Dungeon.Contains("Hills2"))
					{
						QualeVel.Particles.ParticleManager.AddProjectile("BaseAtlas1,Tome", this["Icon"].GetChild<ButtonControl>("Chest").Sprite.gameObject.transform.position, Rules.Random(45, 135), Rules.Random(700, 1000), new Vector3(0, -1800, 0), 1f, 0f, 1f);
						
						for (int i = -3; i <= 3; i++)
							QualeVel.Particles.ParticleManager.AddProjectile("TownUIAtlas1,icon_coin", this["Icon"].GetChild<ButtonControl>("Chest").Sprite.gameObject.transform.position, Rules.Random(45, 135), Rules.Random(700, 1000), new Vector3(0, -1800, 0), 1f, 0f, 1f);
					}
					else
					{
						for (int i = -15; i <= 15; i++)
							QualeVel.Particles.ParticleManager.AddProjectile("TownUIAtlas1,icon_coin", this["Icon"].GetChild<ButtonControl>("Chest").Sprite.gameObject.transform.position, Rules.Random(45, 135), Rules.Random(700, 1000), new Vector3(0, -1800, 0), 1f, 0f, 1f);
					}
					
					SoundManager.PlaySound("Coin");
					
					// Both flags are written before the delayed check runs, so CheckMegaAward sees
					// _MegaAward as 1, and the chest is not added again on the next enable.
					Rules.SetGamestateInt(Dungeon + "_MegaAward", 1);
					Rules.SetGamestateInt(Dungeon + "_MegaChest", 1);

					After(.5f, () => { CheckMegaAward(); });


				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Waits half a second after enabling, then checks for a pending award.
		/// </summary>
		public override void AfterEnabled()
		{
			After(.5f, ()=>{ CheckMegaAward(); });
		}

		/// <summary>
		/// Shows a message button on the pin while any active quest names this dungeon, and removes
		/// it when none does; if ActiveQuests is null, the pin is left unchanged.
		/// </summary>
		public void CheckMissives()
		{
			bool HasMissive = false;
			// Refreshes the quest list before it is read.
			QuestManager.Update();
			if (QuestManager.ActiveQuests != null)
            {
                foreach (String QuestID in QuestManager.ActiveQuests)
                {
                    // Quest IDs without a factory entry are skipped.
                    if (QuestFactory.Factory.Quests.ContainsKey(QuestID))
                    {
                        if (QuestFactory.Factory.Quests[QuestID].Dungeon == Dungeon)
                        {
                            HasMissive = true;
                            // The button is added only once, even when several quests match;
                            // InternalLayout then places the new child.
                            if (!this["Icon"].HasChild("Missive"))
                            {
                                this["Icon"].AddChild("Missive", new ButtonControl("TownUIAtlas1,icon_message", ViewControlAnchor.MidCenter, new Vector3(64, 32, -20), "Command-Quests")).Enable();
                                this["Icon"]["Missive"].Elements["ButtonFace"].transform.localScale = new Vector3(.5f * Scale, .5f * Scale, 1);
                                InternalLayout();
                            }
                        }
                    }
                }
                if (!HasMissive)
                {
                    if (this["Icon"].HasChild("Missive"))
                    {
                        this["Icon"].DestroyControl("Missive");
                    }
                }
            }
		}

        /// <summary>
        /// Sends the highlight to the chest while it is shown and unopened, and to the pin
        /// otherwise; the click sound plays only when enabling with sounds on.
        /// </summary>
        public override void Highlight(bool bEnable, bool bDoSounds)
        {
            if (this["Icon"].HasChild("Chest") && !bChestOpened)
            {
                this["Icon"]["Chest"].Highlight(bEnable, bDoSounds);
            }
            else
            {
                this["Icon"].Highlight(bEnable, bDoSounds);
            }

            if (bEnable)
            {
                if (bDoSounds) { SoundManager.PlaySound("blip_click"); }
            }
        }

        /// <summary>
        /// Rebuilds the marker's whole appearance from saved progress on every enable, so wins made
        /// since it was last shown appear.
        /// </summary>
        public override void OnEnabled()
        {
            SelectedCommand = "SelectDungeon:" + Dungeon;
            foreach (ViewControl Control in Controls.Values)
            {
                // Child controls whose ID contains Dot get their face tagged nouitween.
                if (Control.ID.Contains("Dot"))
                {
                    ((ViewImage)this[Control.ID]).Elements["ButtonFace"].tag = "nouitween";
                }
            }
            
            ((ButtonControl)this["Icon"]).HighlightOffset = new Vector3(-11, 0, 0);
            CheckMissives();
            

            // Angle of the first star in degrees; -90 gives the offset (0, -Radius).
            int Angle = -90;
            //Handle first dungeon separate, as it's always available no matter what
            if ((Dungeon != "Woods1" || TownController.Instance.TutorialStage != -4000)
                && (TownController.Instance.TutorialStage < MinimumTutorial || (!bForceUnlock && Previous != null && !Rules.WonDungeonOnAnyLevel(Previous)))) //Tutorial status hides some of these
            {
                // The marker is locked when the tutorial stage is below MinimumTutorial, or when
                // Previous is set, has not been won on any level and bForceUnlock is off. Woods1
                // at tutorial stage -4000 is exempt from both tests. For example, with
                // MinimumTutorial 3 and stage 2, every other marker is locked regardless of wins.
                Unlocked = false;
                ((ViewImage)this["Ring"]).Image = "MapAtlas1,location_grey_circle";
                ((ViewImage)this["Ring"]).Sprite.ppfScale = new Vector2(.5f * Scale, .5f * Scale);
                ((ButtonControl)this["Icon"]).Image = "MapAtlas1,location_grey";
                ((ButtonControl)this["Icon"]).BaseSprite = "MapAtlas1,location_grey";
                ((ButtonControl)this["Icon"]).HighlightImage = "MapAtlas1,location_grey_light";
                ((ButtonControl)this["Icon"]).Sprite.ppfScale = new Vector2(.5f * Scale, .5f * Scale);

                foreach (ViewControl Control in Controls.Values)
                {
                    if (Control.ID.Contains("Dot"))
                    {
                        ((ViewImage)this[Control.ID]).Image = "MapAtlas1,dot_grey";
                        ((ViewImage)this[Control.ID]).Sprite.ppfScale = new Vector2(.5f * Scale, .5f * Scale);
                    }
                }

                // A locked marker blanks every star and empties the label.
                foreach (String Class in ClassManager.Class.Keys)
                {
                    ((ViewImage)this["Star" + Class]).Image = "BaseAtlas1,Blank";
                }
                ((ViewLabel)this["Label"]).Text = String.Empty;
            }
            else
            {
                Unlocked = true;
                ((ViewImage)this["Ring"]).Image = "MapAtlas1,location_white_circle";
                ((ViewImage)this["Ring"]).Sprite.ppfScale = new Vector2(.5f * Scale, .5f * Scale);

                // Pin color is red until the dungeon is won on any level, green once it is won
                // with every class, and gold in between.
                if (!Rules.WonDungeonOnAnyLevel(Dungeon))
                {
                    ((ButtonControl)this["Icon"]).Image = "MapAtlas1,location_red";
                    ((ButtonControl)this["Icon"]).BaseSprite = "MapAtlas1,location_red";
                    ((ButtonControl)this["Icon"]).HighlightImage = "MapAtlas1,location_red_light";
                    ((ButtonControl)this["Icon"]).Sprite.ppfScale = new Vector2(.5f * Scale, .5f * Scale);
                }
                else if (Rules.WonDungeonWithEveryClass(Dungeon))
                {
                    ((ButtonControl)this["Icon"]).Image = "MapAtlas1,location_green";
                    ((ButtonControl)this["Icon"]).BaseSprite = "MapAtlas1,location_green";
                    ((ButtonControl)this["Icon"]).HighlightImage = "MapAtlas1,location_green_light";
                    ((ButtonControl)this["Icon"]).Sprite.ppfScale = new Vector2(.5f * Scale, .5f * Scale);
                }
                else
                {
                    ((ButtonControl)this["Icon"]).Image = "MapAtlas1,location_gold";
                    ((ButtonControl)this["Icon"]).BaseSprite = "MapAtlas1,location_gold";
                    ((ButtonControl)this["Icon"]).HighlightImage = "MapAtlas1,location_gold_light";
                    ((ButtonControl)this["Icon"]).Sprite.ppfScale = new Vector2(.5f * Scale, .5f * Scale);
                }

                foreach (ViewControl Control in Controls.Values)
                {
                    if (Control.ID.Contains("Dot"))
                    {
                        ((ViewImage)this[Control.ID]).Image = "MapAtlas1,dot_white";
                        ((ButtonControl)this["Icon"]).Sprite.ppfScale = new Vector2(.5f * Scale, .5f * Scale);
                    }
                }

                // Counts the unlocked classes so the arc of stars can be centered below the pin.
                int ClassesShown = 0;
                foreach (String Class in ClassManager.Class.Keys) //This down-pushes the stars when some of them would be hidden
                {
                    if (ClassManager.IsClassUnlocked(Class))
                    {
                        ClassesShown++;
                    }
                }
                // Shifts the start so that stars 30 degrees apart sit evenly around -90. With 3
                // shown classes, Angle starts at -60 and the stars land at -60, -90 and -120.
                Angle += (15 * (ClassesShown - 1));
                foreach (String Class in ClassManager.Class.Keys)
                {
                    // Locked classes get a blank star and do not advance Angle.
                    if (ClassManager.IsClassUnlocked(Class))
                    {
                        ((ViewLabel)this["Label"]).Text = DungeonFactory.Factory.Dungeons[Dungeon + "_Easy"].Title;

                        // Each class's star is red for a savage win, gold for a hard win, silver
                        // for any other win, and empty when not yet won. The label switches from
                        // the dungeon key to the Easy entry's title only if at least one class is
                        // unlocked.
                        if (Rules.WonDungeonWithClass(Dungeon, Class))
                        {
                            if (Rules.WonDungeonSavageWithClass(Dungeon, Class))
                            {
                                ((ViewImage)this["Star" + Class]).Image = "MapAtlas1,star_red";
                            }
                            else if (Rules.WonDungeonHardWithClass(Dungeon, Class))
                            {
                                ((ViewImage)this["Star" + Class]).Image = "MapAtlas1,star_gold";
                            }
                            else
                            {
                                ((ViewImage)this["Star" + Class]).Image = "MapAtlas1,star_silver";
                            }
                            // On the first display of a won star, the star is hidden, then shown
                            // after 2 seconds with a fade and a sound. The flag is saved at once,
                            // so the reveal happens only once even if the marker is re-enabled
                            // within those 2 seconds.
                            if (Rules.GetGamestateInt(Dungeon + Class + "_Reveal", 0) == 0)
                            {
                                string StarName = "Star" + Class;
                                ((ViewImage)this[StarName]).Sprite.color = new Color(1f, 1f, 1f, 0f);
                                After(2, () => { ((ViewImage)this[StarName]).Sprite.color = new Color(1f, 1f, 1f, 1f); iTween.FadeFrom(((ViewImage)this[StarName]).Elements["ButtonFace"], 0, 1); SoundManager.PlaySound("starreveal"); });

                                Rules.SetGamestateInt(Dungeon + Class + "_Reveal", 1);
                            }
                            // A won class with an unopened mega chest adds the chest button once.
                            // The chest's command becomes the marker's SelectedCommand, and the
                            // current view is laid out again to place it.
                            if (Rules.GetGamestateInt(Dungeon + "_MegaChest", 0) == 0 && !this["Icon"].Controls.ContainsKey("Chest"))
                            {
                                this["Icon"].AddChild("Chest", new ButtonControl("BaseItemAtlas1,GoldChestClosed", ViewControlAnchor.MidCenter, new Vector3(80, 45, -50), "TapCommand{nopunch}-MegaChest" + Dungeon)).Enable();
                                SelectedCommand = "MegaChest" + Dungeon;
                                ViewManager.Manager.CurrentView.InternalLayout(false);
                            }
                        }
                        else
                        {
                            ((ViewImage)this["Star" + Class]).Image = "MapAtlas1,star_empty";
                        }

                        // Converts degrees to radians; the star goes to (-cos, sin) times Radius.
                        // With Scale 1, Radius is 45, so -60 degrees gives about (-22.5, -39) and
                        // -90 gives (0, -45).
                        double StarX = (Math.PI * Angle) / 180;
                        float sX = (float)Math.Cos(StarX);
                        float sY = (float)Math.Sin(StarX);
                        float Radius = 45f * Scale;
                        this["Star" + Class].Offset = new Vector3(-sX * Radius, sY * Radius, -2);

                        // Moves the next unlocked class's star 30 degrees further along the arc.
                        Angle -= 30;
                    }
                    else
                    {
                        ((ViewImage)this["Star" + Class]).Image = "BaseAtlas1,Blank";
                    }
                }
            }
            // Lays out the children again after their images and offsets changed.
            InternalLayout();
        }
	}
}
