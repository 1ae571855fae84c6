/*
 * Spawns one-off visual feedback: gore splatters in an actor's cell, death effects that pull an
 * actor's first bone out into a Murderboat, temporary text labels, curtain transitions, and
 * punches on the camera or a button. Each method is a static fire-and-forget call, and what it
 * spawns is left to Temporary durations, tween fades, animation callbacks or Murderboat components
 * rather than being tracked here. The splatter and camera-shake calls check the Gore and
 * EnableShake gamestate values and return at once when these read 0. Most labels and the curtains
 * are placed relative to the object named _UICamera, which must exist, or the transform access
 * throws.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace QualeVel
{
	internal static class ViewEffects
    {
        /// <summary>
        /// Plays the door sound, calls HurryWalk, then lifts the first bone out of the actor's
        /// skeleton and gives its object a Murderboat with style Doorway and Life 1.0, against 0.35
        /// in Murder.
        /// </summary>
        public static void Doorway(Actor A, bool bBloodOnly = false)
        {
            SoundManager.PlaySound("Door");
            A.pPhysics.HurryWalk();			
			
            Bone R = A.pPhysics.Skeleton.Bones [0];
            // A blank Bone takes slot 0 before Detach, so the skeleton keeps the same number of
            // bones and never holds the detached one.
            A.pPhysics.Skeleton.Bones [0] = new Bone ();
            R.Detach ();
            R.BoneObject.AddComponent<Murderboat> ().B = R;
            R.BoneObject.GetComponent<Murderboat> ().Murderstyle = "Doorway";
            R.BoneObject.GetComponent<Murderboat> ().Life = 1.0f;

            // ExtraBone1 is removed only when present, so actors without it are unaffected.
            if (A.pPhysics.Skeleton.HasNamedBone ("ExtraBone1")) {
                A.pPhysics.Skeleton.DestroyNamedBone ("ExtraBone1");
            }
        }

        /// <summary>
        /// Derives a blood color, either a default red or the actor's BloodColor tag, and passes it
        /// to the current cell's Bloodsplatter.
        /// </summary>
        public static void Bloodsplatter(Actor A)
        {
            if (Rules.GetGamestateInt("Gore", 1) == 0)
                return;
            
            // The default is (184, 18, 52) out of 255, about (0.72, 0.07, 0.20) in Unity's 0 to 1
            // range.
            Color Blood = new Color (184.0f / 255.0f, 18.0f / 255.0f, 52.0f / 255.0f, 1.0f);                         
            // The tag must hold at least three comma-separated numbers with a dot decimal, for
            // example 0.2,0.8,0.1. Fewer parts throw IndexOutOfRangeException and text that isn't
            // a number throws FormatException. Alpha is always 1, so a fourth part is ignored.
            if (A.HasTag ("BloodColor")) {
                string bloodColor = A.GetBlueprint ().GetTag ("BloodColor", string.Empty);
                string[] bloodParts = bloodColor.Split (',');
                Blood = new Color (Convert.ToSingle (bloodParts [0], CultureInfo.InvariantCulture), Convert.ToSingle (bloodParts [1], CultureInfo.InvariantCulture), Convert.ToSingle (bloodParts [2], CultureInfo.InvariantCulture), 1.0f);
            }

            // Murder's Splatter branch passes these same arguments, while its other branch passes
            // 12 and 1 where this passes 70 and 1.25.
            A.CurrentCell.Bloodsplatter (Blood, 70, 1.5f, 1.5f, 0.25f, 1.25f, "droplet");
        }
        /// <summary>
        /// A white splatter with no tag lookup. It passes 10 and 1.0 where Bloodsplatter passes 70
        /// and the first 1.5.
        /// </summary>
        public static void Websplatter(Actor A)
        {
            if (Rules.GetGamestateInt("Gore", 1) == 0)
                return;
            
			Color Blood = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            A.CurrentCell.Bloodsplatter(Blood, 10, 1.0f, 1.5f, 0.25f, 1.25f, "droplet");
        }
        /// <summary>
        /// The caller picks the color and amount. The Gore check matches the other splatters.
        /// </summary>
        public static void SlimeSplatter(Actor A, Color C, int Amount)
        {
            if (Rules.GetGamestateInt("Gore", 1) == 0)
                return;
            
            A.CurrentCell.Bloodsplatter(C, Amount, 1.0f, 1.25f, 0.2f, 1.25f, "droplet");
        }
        /// <summary>
        /// Reads the blueprint's Murderstyle tag, or uses Typical when the tag is absent, then
        /// splatters blood in the actor's cell. Unless bBloodOnly is set, it also detaches the
        /// first bone into a Murderboat that carries that style with Life 0.35. Only Splatter is
        /// special-cased, with the larger splatter arguments (70 and 1.25 against 12 and 1).
        /// </summary>
        public static void Murder(Actor A, bool bBloodOnly = false)
        {
            string Murderstyle = "Typical";
            if (A.GetBlueprint().HasTag("Murderstyle"))
                Murderstyle = A.GetBlueprint().GetTag("Murderstyle", string.Empty);
            if (Murderstyle == "Splatter")
            {
                Color Blood = new Color(184.0f / 255.0f, 18.0f / 255.0f, 52.0f / 255.0f, 1.0f);
            
                // The same three-number BloodColor format as in Bloodsplatter applies here, with
                // the same exceptions on short or non-numeric values.
                if (A.HasTag("BloodColor"))
                {
                    string bloodColor = A.GetBlueprint().GetTag("BloodColor", string.Empty);
                    string[] bloodParts = bloodColor.Split(',');
                    Blood = new Color(Convert.ToSingle(bloodParts[0], CultureInfo.InvariantCulture), Convert.ToSingle(bloodParts[1], CultureInfo.InvariantCulture), Convert.ToSingle(bloodParts[2], CultureInfo.InvariantCulture), 1.0f);                
				}

                A.CurrentCell.Bloodsplatter(Blood, 70, 1.5f, 1.5f, 0.25f, 1.25f, "droplet");

                // With bBloodOnly the skeleton stays intact, so only the splatter shows.
                if (!bBloodOnly)
                {
                    Bone R = A.pPhysics.Skeleton.Bones[0];
                    // Filling slot 0 before Detach keeps the bone count unchanged while the old
                    // bone leaves.
                    A.pPhysics.Skeleton.Bones[0] = new Bone();
                    R.Detach();
                    R.BoneObject.AddComponent<Murderboat>().B = R;
                    R.BoneObject.GetComponent<Murderboat>().Murderstyle = Murderstyle;
                    R.BoneObject.GetComponent<Murderboat>().Life = 0.35f;
                }
            }
            else
            {
                Color Blood = new Color(184.0f / 255.0f, 18.0f / 255.0f, 52.0f / 255.0f, 1.0f);
            
                if (A.HasTag("BloodColor"))
                {
                    string bloodColor = A.GetBlueprint().GetTag("BloodColor", string.Empty);
                    string[] bloodParts = bloodColor.Split(',');
                    Blood = new Color(Convert.ToSingle(bloodParts[0], CultureInfo.InvariantCulture), Convert.ToSingle(bloodParts[1], CultureInfo.InvariantCulture), Convert.ToSingle(bloodParts[2], CultureInfo.InvariantCulture), 1.0f);                
				}

                // Any style other than Splatter, Typical included, gets this smaller splatter.
                A.CurrentCell.Bloodsplatter(Blood, 12, 1.5f, 1.5f, 0.25f, 1f, "droplet");

                // The bone handling matches the Splatter branch. Only the stored Murderstyle
                // string differs.
                if (!bBloodOnly)
                {
                    Bone R = A.pPhysics.Skeleton.Bones[0];
                    A.pPhysics.Skeleton.Bones[0] = new Bone();
                    R.Detach();
                    R.BoneObject.AddComponent<Murderboat>().B = R;
                    R.BoneObject.GetComponent<Murderboat>().Murderstyle = Murderstyle;
                    R.BoneObject.GetComponent<Murderboat>().Life = 0.35f;
                }
            }
        }

        /// <summary>
        /// Shows Text 250 units below the UI camera over a 4000-wide background strip, while a
        /// sweep sprite crosses the strip in 3 seconds. The label and background fade to
        /// transparent white over 3 seconds, and all three objects get a Temporary with the
        /// caller's Duration.
        /// </summary>
        public static void SweepText(string Text, float Duration = 5.0f)
        {            
            SoundManager.PlaySound("Harp");			
            GameObject Label = AssetManager.MediumFontInstance;
            Label.GetComponent<exSpriteFont>().text = Text;
            Label.GetComponent<exSpriteFont>().anchor = exPlane.Anchor.MidCenter;

            // The z offsets of 1 for the label, 2 for the sweep and 5 for the background put the
            // three at different depths.
            Label.transform.position = GameObject.Find("_UICamera").transform.position + new Vector3(0.0f, -250.0f, 1.0f);

            Label.AddComponent<Temporary>();
            Label.GetComponent<Temporary>().Duration = Duration;

            GameObject ColorShade = SpriteManager.Instance.CreateSprite("AdventureUIAtlas1,Flashbg");
            GameObject ColorShader = SpriteManager.Instance.CreateSprite("AdventureUIAtlas1,Flashsweep");
            ColorShade.transform.position = GameObject.Find("_UICamera").transform.position + new Vector3(0.0f, -250.0f, 5.0f);
            ColorShade.GetComponent<exSprite>().width = 4000.0f;
            ColorShade.GetComponent<exSprite>().anchor = exPlane.Anchor.MidCenter;

            ColorShader.transform.position = GameObject.Find("_UICamera").transform.position + new Vector3(-2000.0f, -250.0f, 2.0f);
            // MoveBy is relative, so a start at -2000 plus 4000 ends at +2000, spanning the
            // 4000-wide strip centred on the camera.
            iTween.MoveBy(ColorShader, new Vector3(4000.0f, 0.0f, 0.0f), 3.0f);
            ColorShader.GetComponent<exSprite>().anchor = exPlane.Anchor.MidCenter;
            ColorShade.AddComponent<Temporary>();
            ColorShade.GetComponent<Temporary>().Duration = Duration;
            ColorShader.AddComponent<Temporary>();
            ColorShader.GetComponent<Temporary>().Duration = Duration;

            // Only the background and the label are faded. The sweep sprite keeps its color.
            iTween.ColorTo(ColorShade, new Color(1.0f, 1.0f, 1.0f, 0.0f), 3.0f);
            iTween.ColorTo(Label, new Color(1.0f, 1.0f, 1.0f, 0.0f), 3.0f);
        }
		
        /// <summary>
        /// Centres a medium-font label on the UI camera. The LeanTween fade always takes 5 seconds,
        /// while Temporary gets the caller's Duration.
        /// </summary>
        public static void SplashText(string Text, float Duration)
        {
            GameObject Label = AssetManager.MediumFontInstance;
            Label.GetComponent<exSpriteFont>().text = Text;
		
            Label.transform.position = GameObject.Find("_UICamera").transform.position + new Vector3(0.0f, 0.0f, 1.0f);
            LeanTween.alpha(Label, 0.0f, 5.0f);

            Label.AddComponent<Temporary>();
            Label.GetComponent<Temporary>().Duration = Duration;
        }

        /// <summary>
        /// Starts the text 32 units above the actor's cell centre, with z shifted by -32, and hands
        /// off to the Vector3 overload.
        /// </summary>
        public static void FloatingResourceText(Actor StartPosition, string Resources)
        {
            FloatingResourceText(StartPosition.CurrentCell.Center + new Vector3(0.0f, 32.0f, -32.0f), Resources);
        }

        /// <summary>
        /// Spawns two FreezeIdleObject actors at the UI camera, the second flipped, both playing
        /// the curtain-close animation. After runs only from the first actor's completion callback,
        /// after that actor is destroyed, so it does not run during this call.
        /// </summary>
        public static void CloseCurtains(Action After)
        {
            Actor Wall = ActorFactory.CreateActor("FreezeIdleObject");
            Wall.pPhysics.Position = GameObject.Find("_UICamera").transform.position + new Vector3(0.0f, 2.0f, 1.0f);
            // Bones[0] is read after PlaySpriterAnimation and must be a SpriterAnimationBone,
            // since the as-cast gives null otherwise and setting ImageRemap throws.
            Wall.PlaySpriterAnimation(AssetManager.GetCurtainCloseAnimation(), () => {
                Wall.Destroy();
                After();
            });
            // Scales x by the aspect ratio over 4:3. At 1920x1080, 1.7778 / 1.3333 gives about
            // 1.333, and at 4:3 the scale is 1.
            Wall.pPhysics.Skeleton.Bones[0].BoneObject.transform.localScale = new Vector3(Screen.width / (float)Screen.height / 1.3333334f, 1.0f, 1.0f);

            (Wall.pPhysics.Skeleton.Bones[0] as SpriterAnimationBone).ImageRemap = AssetManager.GetCurtainRemap();
            Actor Wall2 = ActorFactory.CreateActor("FreezeIdleObject");
            Wall2.pPhysics.Position = GameObject.Find("_UICamera").transform.position + new Vector3(0.0f, 2.0f, 1.0f);
            Wall2.pPhysics.Skeleton.Flip = SkeletonAnimationFlipSetting.Flipped;
            // The mirrored copy's callback only destroys it and never calls After.
            Wall2.PlaySpriterAnimation(AssetManager.GetCurtainCloseAnimation(), () => {
                Wall2.Destroy();
            });
            Wall2.pPhysics.Skeleton.Bones[0].BoneObject.transform.localScale = new Vector3(Screen.width / (float)Screen.height / 1.3333334f, 1.0f, 1.0f);

            (Wall2.pPhysics.Skeleton.Bones[0] as SpriterAnimationBone).ImageRemap = AssetManager.GetCurtainRemap();
        }

        /// <summary>
        /// Uses the same setup as CloseCurtains but with the open animation and no completion
        /// action. The same Delay is written to the first bone of both halves.
        /// </summary>
        public static void OpenCurtains(float Delay = 0.0f)
        {
            Actor Wall = ActorFactory.CreateActor("FreezeIdleObject");
            Wall.pPhysics.Position = GameObject.Find("_UICamera").transform.position + new Vector3(0.0f, 2.0f, 1.0f);

            Wall.PlaySpriterAnimation(AssetManager.GetCurtainOpenAnimation(), () => {
                Wall.Destroy();
            });
            (Wall.pPhysics.Skeleton.Bones[0] as SpriterAnimationBone).Delay = Delay;
            Wall.pPhysics.Skeleton.Bones[0].BoneObject.transform.localScale = new Vector3(Screen.width / (float)Screen.height / 1.3333334f, 1.0f, 1.0f);
            (Wall.pPhysics.Skeleton.Bones[0] as SpriterAnimationBone).ImageRemap = AssetManager.GetCurtainRemap();
            Actor Wall2 = ActorFactory.CreateActor("FreezeIdleObject");
            Wall2.pPhysics.Position = GameObject.Find("_UICamera").transform.position + new Vector3(0.0f, 2.0f, 1.0f);
            Wall2.pPhysics.Skeleton.Flip = SkeletonAnimationFlipSetting.Flipped;
            Wall2.PlaySpriterAnimation(AssetManager.GetCurtainOpenAnimation(), () => {
                Wall2.Destroy();
            });
            (Wall2.pPhysics.Skeleton.Bones[0] as SpriterAnimationBone).Delay = Delay;
            Wall2.pPhysics.Skeleton.Bones[0].BoneObject.transform.localScale = new Vector3(Screen.width / (float)Screen.height / 1.3333334f, 1.0f, 1.0f);
            (Wall2.pPhysics.Skeleton.Bones[0] as SpriterAnimationBone).ImageRemap = AssetManager.GetCurtainRemap();
        }

        /// <summary>
        /// Parses Resources as comma-separated Type:Amount pairs. Each pair adds an icon bone at
        /// 0.3 scale and a tiny-font "+Amount" bone to a single Object actor, laid out left to
        /// right by CurX. The actor's shell then gets a 3-second Temporary and rises 128 units over
        /// 4 seconds, while each bone fades over 3 seconds.
        /// </summary>
        public static void FloatingResourceText(Vector3 StartPosition, string Resources)
        {
            Actor A = ActorFactory.CreateActor("Object");
            GameObject AObj = new GameObject("ResourceTextPiece");

            float CurX = 0.0f;
            string[] ResourceParts = Resources.Split(',');
            float Space = 0.0f;
            foreach (string ResourcePart in ResourceParts)
            {
                // A trailing comma, as in "X:3,", leaves an empty last part.
                if (string.IsNullOrEmpty(ResourcePart))
                {
                    //  skip empty entries.
                    continue;
                }

                string[] ResourceInfo = ResourcePart.Split(':');
                // Each part needs a colon followed by an integer. A part without a colon throws
                // IndexOutOfRangeException, a non-integer amount throws FormatException, and
                // fields after the second colon are ignored.
                int ResourceAmount = Convert.ToInt32(ResourceInfo[1]);
                string ResourceType = ResourceInfo[0];

                // got a fragment.
                string aResourceSprite = ViewResource.GetResourceSprite(ResourceType);
                A.pPhysics.Skeleton.AddBone(SpriteManager.Instance.CreateSprite(aResourceSprite));
                // The bone just added is addressed as Bones[Count - 1] for the rest of each step.
                A.pPhysics.Skeleton.Bones[A.pPhysics.Skeleton.Bones.Count - 1].BoneObject.GetComponent<exSprite>().scale = new Vector2(0.3f, 0.3f);
                A.pPhysics.Skeleton.Bones[A.pPhysics.Skeleton.Bones.Count - 1].BoneObject.GetComponent<exSprite>().Commit();
                A.pPhysics.Skeleton.Bones[A.pPhysics.Skeleton.Bones.Count - 1].Offset = new Vector3(CurX, 0.0f, -1.0f);

                LeanTween.alpha(A.pPhysics.Skeleton.Bones[A.pPhysics.Skeleton.Bones.Count - 1].BoneObject, 0.0f, 3.0f);

                // The width is multiplied by 0.3 to match the icon's scale, so a sprite 64 wide
                // advances CurX by 19.2.
                float Width = A.pPhysics.Skeleton.Bones[A.pPhysics.Skeleton.Bones.Count - 1].BoneObject.GetComponent<exSprite>().width * 0.3f;
                CurX += Width + Space;

                A.pPhysics.Skeleton.AddBone(AssetManager.TinyFontInstance);
                A.pPhysics.Skeleton.Bones[A.pPhysics.Skeleton.Bones.Count - 1].BoneObject.GetComponent<exSpriteFont>().text = "+" + ResourceAmount;
                A.pPhysics.Skeleton.Bones[A.pPhysics.Skeleton.Bones.Count - 1].BoneObject.GetComponent<exSpriteFont>().anchor = exPlane.Anchor.BotLeft;
                A.pPhysics.Skeleton.Bones[A.pPhysics.Skeleton.Bones.Count - 1].BoneObject.GetComponent<exSpriteFont>().Commit();

                LeanTween.alpha(A.pPhysics.Skeleton.Bones[A.pPhysics.Skeleton.Bones.Count - 1].BoneObject, 0.0f, 3.0f);

                Rect r = A.pPhysics.Skeleton.Bones[A.pPhysics.Skeleton.Bones.Count - 1].BoneObject.GetComponent<exSpriteFont>().boundingRect;
                Width = r.width;
                // The text is pulled 8 units back over the icon, and 8 is added after its width.
                // Starting at 0 with an icon width of 19.2 and a text width of 20, the text sits
                // at 11.2 and the next icon at 47.2, 16 units past the text's end. Space is 0, so
                // it adds nothing.
                A.pPhysics.Skeleton.Bones[A.pPhysics.Skeleton.Bones.Count - 1].Offset = new Vector3(CurX - 8.0f, 0.0f, -1.0f);
                CurX += Width + Space;
                CurX += 8.0f;
            }
            {
            // The bare block only scopes go. The shell sits 6 units left of StartPosition and is
            // refreshed through ForceUpate after all bones are added and it has moved.
            GameObject go = A.GetShell();			
            go.AddComponent<Temporary>().Duration = 3.0f;
            go.transform.position = StartPosition + new Vector3(-6.0f, 0.0f, 0.0f);
            // The rise takes 4 seconds, while both the Temporary duration and the bone fades are
            // 3.
            LeanTween.move(go, go.transform.position + (new Vector3(0.0f, 128.0f, 0.0f) * 1.0f), 4.0f);
            go.GetComponent<ActorShell>().ForceUpate();
            }
        }

        /// <summary>
        /// Shows a white small-font label with a 1-unit black outline, 64 units above the actor at
        /// z -500. It fades over 4 seconds, and its Temporary gets Duration 4 and Delta (0, 25, 0).
        /// </summary>
        public static void FloatingChatText(Actor A, string Text)
        {
            GameObject Label = AssetManager.SmallFontInstance;
            Label.GetComponent<exSpriteFont>().topColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            Label.GetComponent<exSpriteFont>().botColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            Label.GetComponent<exSpriteFont>().outlineColor = Color.black;
            Label.GetComponent<exSpriteFont>().outlineWidth = 1.0f;
            Label.GetComponent<exSpriteFont>().useOutline = true;
            Label.GetComponent<exSpriteFont>().text = Text;

            Label.transform.position = A.WorldPosition + new Vector3(0.0f, 64.0f, -500.0f);
            LeanTween.alpha(Label, 0.0f, 4.0f);

            Label.AddComponent<Temporary>();
            Label.GetComponent<Temporary>().Duration = 4.0f;
            Label.GetComponent<Temporary>().Delta = new Vector3(0.0f, 25.0f, 0.0f);
        }

        /// <summary>
        /// Uses white for both the top and bottom colors.
        /// </summary>
        public static void FloatingBannerText(string Text)
        {
            FloatingBannerText(Text, Color.white, Color.white);
        }

        /// <summary>
        /// Shows a medium-font label with a 3-unit outline at the UI camera centre, z +100. It
        /// fades over 5 seconds with a matching Temporary Duration and a Delta of (0, 25, 0).
        /// </summary>
        public static void FloatingBannerText(string Text, Color TopColor, Color BotColor)
        {
            GameObject Label = AssetManager.MediumFontInstance;
            Label.GetComponent<exSpriteFont>().topColor = TopColor;
            Label.GetComponent<exSpriteFont>().botColor = BotColor;
            Label.GetComponent<exSpriteFont>().outlineColor = Color.black;
            Label.GetComponent<exSpriteFont>().outlineWidth = 3.0f;
            Label.GetComponent<exSpriteFont>().useOutline = true;
            Label.GetComponent<exSpriteFont>().text = Text;

            Label.transform.position = GameObject.Find("_UICamera").transform.position + new Vector3(0.0f, 0.0f, 100.0f);
            LeanTween.alpha(Label, 0.0f, 5.0f);

            Label.AddComponent<Temporary>();
            Label.GetComponent<Temporary>().Duration = 5.0f;
            Label.GetComponent<Temporary>().Delta = new Vector3(0.0f, 25.0f, 0.0f);
        }

        /// <summary>
        /// Like the white FloatingBannerText, but with the tiny font, 256 units above centre, a
        /// 2-second fade and Duration, and a zero Delta.
        /// </summary>
        public static void NoteText(string Text)
        {
            Color TopColor = Color.white;
            Color BotColor = Color.white;
            GameObject Label = AssetManager.TinyFontInstance;
            Label.GetComponent<exSpriteFont>().topColor = TopColor;
            Label.GetComponent<exSpriteFont>().botColor = BotColor;
            Label.GetComponent<exSpriteFont>().outlineColor = Color.black;
            Label.GetComponent<exSpriteFont>().outlineWidth = 3.0f;
            Label.GetComponent<exSpriteFont>().useOutline = true;
            Label.GetComponent<exSpriteFont>().text = Text;

            Label.transform.position = GameObject.Find("_UICamera").transform.position + new Vector3(0.0f, 256.0f, 100.0f);
            LeanTween.alpha(Label, 0.0f, 2.0f);

            Label.AddComponent<Temporary>();
            Label.GetComponent<Temporary>().Duration = 2.0f;
            Label.GetComponent<Temporary>().Delta = new Vector3(0.0f, 0.0f, 0.0f);
        }

        /// <summary>
        /// Plays the hourglass overlay 96 units above the player and punches the Wait view's
        /// ButtonFace 25 degrees about z for 0.5 seconds. Unlike ShakeView it does not check
        /// EnableShake.
        /// </summary>
        public static void ShakeCompass()
        {
            AdventureController.Controller.Player.PlayOneoffOverlayAnimation("hour glass/hourglass_turning", 0.0f, new Vector3(0.0f, 96.0f, -20.0f), null, false, false);
            iTween.PunchRotation(ViewManager.Manager["Dungeon"]["Wait"].Elements["ButtonFace"], new Vector3(0.0f, 0.0f, 25.0f), 0.5f);
        }

        /// <summary>
        /// Punches Main Camera 20 degrees about z for 0.45 seconds. It does nothing when
        /// EnableShake reads 0 or no object with that name exists.
        /// </summary>
        public static void ShakeView()
        {
            if (Rules.GetGamestateInt("EnableShake", 1) == 0)
                return;

            GameObject M = GameObject.Find("Main Camera");
            if (M != null)
                iTween.PunchRotation(M, new Vector3(0.0f, 0.0f, 20.0f), 0.45f);
        }
    }
}
