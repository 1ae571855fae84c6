/*
 * Draws an experience bar across the screen width minus margins. The bar is split into four
 * alternating orange and yellow segments, with tick marks, end caps and a matching highlight
 * layer. Update polls the AdventureController each frame and calls SetBarPercent only when XP,
 * level or upgrade points change. It also drives the highlight alpha: a repeating pulse while
 * upgrade points remain, otherwise a short fade started by Pulse when XP changes. Create relies on
 * Width and BarMaxWidth set by the constructor, and parents every bar sprite to the Frame image's
 * ButtonFace element.
 */
namespace QualeVel
{
	using UnityEngine;
	using System;

	class XPControl : ViewControl
	{
		public override void Create()
		{
			AddChild("Frame", new ViewImage("BaseAtlas1,Blank", ViewControlAnchor.MidCenter, new Vector3(0, 0, 1), 1f, false));
			// Treated as a centered sprite, the border is shifted right by half the background
			// margin and narrowed by the whole margin. It keeps the right edge and starts that
			// margin further in.
			AddChild("Frame2", new ViewImage("AdventureUIAtlas1,xp_bar_border_middle", ViewControlAnchor.MidCenter, new Vector3(_BackgroundLeftMargin / 2, 0, 1), 1f, false));
			(this["Frame2"] as ViewImage).Sprite.customSize = true;			
			(this["Frame2"] as ViewImage).Sprite.width = Width - _BackgroundLeftMargin;

			// The left cap sits 13 units before the bar start, -Width/2 - BarLeftAnchor. Ticks and
			// segments measure from that same shifted point.
			AddElement("BarLeft", SpriteManager.Instance.CreateSprite("AdventureUIAtlas1,xp_bar_fill_orange_end", exPlane.Anchor.MidLeft, false), false);
			(Elements["BarLeft"]).transform.parent = this["Frame"].Elements["ButtonFace"].transform;
			(Elements["BarLeft"]).transform.localPosition = new Vector3(-Width / 2 - BarLeftAnchor - 13, 7.5f, -500);
			AddElement("BarRight", SpriteManager.Instance.CreateSprite("AdventureUIAtlas1,xp_bar_fill_yellow_end", exPlane.Anchor.MidLeft, false), false);
			(Elements["BarRight"]).transform.parent = this["Frame"].Elements["ButtonFace"].transform;
			(Elements["BarRight"]).transform.localPosition = new Vector3(Width / 2 + 11 + 4, 7.5f, -500);

			TickMarks = new float[4 + 1];

			// Each segment spans a quarter of BarMaxWidth + 26. With BarMaxWidth set to Width +
			// 195, a Width of 600 gives 821 / 4 = 205.25 per segment.
			float TickMarkSize = (BarMaxWidth + 26) / 4;

			for(int n = 1; n <= 3; n++)
			{
				AddElement("Tick" + n, SpriteManager.Instance.CreateSprite("AdventureUIAtlas1,xp_bar_vertical_line", exPlane.Anchor.MidCenter, false), false);
				(Elements["Tick" + n]).transform.parent = this["Frame"].Elements["ButtonFace"].transform;
				(Elements["Tick" + n]).transform.localPosition = new Vector3(-Width / 2 - BarLeftAnchor - 13 + TickMarkSize * n, 7.5f, -600);
			}

			// Segment 0 starts at the bar start itself, 13 units right of the others' reference
			// point. Together with its 13-unit-shorter width in SetBarPercent, a full segment 0
			// ends exactly at TickMarks[1].
			TickMarks[0] = -Width / 2 - BarLeftAnchor;
			TickMarks[1] = -Width / 2 - BarLeftAnchor - 13 + TickMarkSize * 1;
			TickMarks[2] = -Width / 2 - BarLeftAnchor - 13 + TickMarkSize * 2;
			TickMarks[3] = -Width / 2 - BarLeftAnchor - 13 + TickMarkSize * 3;
			TickMarks[4] = -Width / 2 - BarLeftAnchor - 13 + (BarMaxWidth + 26);

			for(int n = 0; n < 4; n++)
			{
				// Even segments are orange and odd ones yellow, each with a highlight sprite above
				// it. customSize lets SetBarPercent set their widths.
				if(n % 2 == 0)
				{
					AddElement("Bar" + n, SpriteManager.Instance.CreateSprite("AdventureUIAtlas1,xp_bar_fill_orange", exPlane.Anchor.MidLeft, false), false);
					AddElement("HighBar" + n, SpriteManager.Instance.CreateSprite("AdventureUIAtlas1,xp_bar_fill_orange_highlight", exPlane.Anchor.MidLeft, false), false);
				}
				else
				{
					AddElement("Bar" + n, SpriteManager.Instance.CreateSprite("AdventureUIAtlas1,xp_bar_fill_yellow", exPlane.Anchor.MidLeft, false), false);
					AddElement("HighBar" + n, SpriteManager.Instance.CreateSprite("AdventureUIAtlas1,xp_bar_fill_yellow_highlight", exPlane.Anchor.MidLeft, false), false);
				}
				(Elements["Bar" + n]).transform.parent = this["Frame"].Elements["ButtonFace"].transform;
				(Elements["Bar" + n]).transform.localPosition = new Vector3(TickMarks[n], 7, -500);
				(Elements["Bar" + n]).GetComponent<exSprite>().customSize = true;

				(Elements["HighBar" + n]).transform.parent = this["Frame"].Elements["ButtonFace"].transform;
				(Elements["HighBar" + n]).transform.localPosition = new Vector3(TickMarks[n], 7, -510);
				(Elements["HighBar" + n]).GetComponent<exSprite>().customSize = true;
				(Elements["HighBar" + n]).tag = "nouitweenserious";
			}

			// The highlight end caps start fully transparent; Update and Disable set their alpha
			// later.
			AddElement("HBarLeft", SpriteManager.Instance.CreateSprite("AdventureUIAtlas1,xp_bar_fill_orange_highlight_end", exPlane.Anchor.MidLeft, false), false);
			(Elements["HBarLeft"]).transform.parent = this["Frame"].Elements["ButtonFace"].transform;
			(Elements["HBarLeft"]).transform.localPosition = new Vector3(-Width / 2 - BarLeftAnchor - 13, 7.5f, -510);
			AddElement("HBarRight", SpriteManager.Instance.CreateSprite("AdventureUIAtlas1,xp_bar_fill_yellow_highlight_end_right", exPlane.Anchor.MidLeft, false), false);
			(Elements["HBarRight"]).transform.parent = this["Frame"].Elements["ButtonFace"].transform;
			(Elements["HBarRight"]).transform.localPosition = new Vector3(Width / 2 + 11 + 4, 7.5f, -510);

			(Elements["HBarLeft"]).tag = "nouitweenserious";
			(Elements["HBarRight"]).tag = "nouitweenserious";
			(Elements["HBarLeft"].GetComponent<exSprite>()).color = new Color(1, 1, 1, 0);
			(Elements["HBarRight"]).GetComponent<exSprite>().color = new Color(1, 1, 1, 0);
		}

		/// <summary>
		/// Starts the fade highlight by setting StabPulse to the full duration; Update then lowers
		/// it each frame.
		/// </summary>
		public void Pulse()
		{
			StabPulse = StabPulseDuration;
		}

		public void SetBarPercent(float Percent)
		{
			// Fills at or below 5% are drawn as empty, with the left caps blanked.
			if(Percent <= 0.05)
			{
				Percent = 0;
				SpriteManager.Instance.SetSprite(Elements["BarLeft"], "BaseAtlas1,Blank");
				SpriteManager.Instance.SetSprite(Elements["HBarLeft"], "BaseAtlas1,Blank");
			}
			else
			{
				SpriteManager.Instance.SetSprite(Elements["BarLeft"], "AdventureUIAtlas1,xp_bar_fill_orange_end");
				SpriteManager.Instance.SetSprite(Elements["HBarLeft"], "AdventureUIAtlas1,xp_bar_fill_orange_highlight_end");
			}

			// The right caps appear only at exactly 1. Update passes exactly 1 when the level is
			// complete or points are unspent.
			if(Percent != 1)
			{
				SpriteManager.Instance.SetSprite(Elements["BarRight"], "BaseAtlas1,Blank");
				SpriteManager.Instance.SetSprite(Elements["HBarRight"], "BaseAtlas1,Blank");
			}
			else
			{
				SpriteManager.Instance.SetSprite(Elements["BarRight"], "AdventureUIAtlas1,xp_bar_fill_yellow_end");
				SpriteManager.Instance.SetSprite(Elements["HBarRight"], "AdventureUIAtlas1,xp_bar_fill_yellow_highlight_end_right");
			}

			// Segments fill from last to first. Each takes the part of Percent above its own
			// threshold (0.75, 0.5, 0.25, then 0), up to 0.25. For 0.6, segment 3 gets 0, segment
			// 2 gets 0.1, which is 40% after scaling by 4, and segments 1 and 0 are full.
			float Trail = 0.75f;
			float Left = Percent;
			for(int n = 3; n >= 0; n--)
			{
				float Percentage = Mathf.Clamp(Left - Trail, 0, 0.25f);
				Left -= Percentage;
				Percentage *= 4;
				Trail -= 0.25f;

				if(Percentage <= 0)
				{
					Elements["Bar" + n].GetComponent<exSprite>().width = 0;
					Elements["HighBar" + n].GetComponent<exSprite>().width = 0;
				}
				else if(n == 0 || n == 3)
				{
					Elements["Bar" + n].GetComponent<exSprite>().width = Percentage * ((BarMaxWidth + 26)/ 4) - 13;
					Elements["HighBar" + n].GetComponent<exSprite>().width = Percentage * ((BarMaxWidth + 26)/ 4) - 13;
				}
				else
				{
					Elements["Bar" + n].GetComponent<exSprite>().width = Percentage * ((BarMaxWidth + 26)/ 4);
					Elements["HighBar" + n].GetComponent<exSprite>().width = Percentage * ((BarMaxWidth + 26)/ 4);
				}
			}
		}

		public override void Disable()
		{
			LeanTween.SetAlpha(Elements["HBarLeft"], 0);
			for(int n = 0; n < 4; n++)
				LeanTween.SetAlpha(Elements["HighBar" + n], 0);

			LeanTween.SetAlpha(Elements["HBarRight"], 0);

			base.Disable();
		}

		public override void Update()
		{
			PulseTime += Time.deltaTime;

			// While upgrade points are unspent, the highlights pulse. Alpha is the sine of
			// (PulseTime mod 0.5) times 2π, which rises from 0 to 1 and back every half second.
			if(AdventureController.Controller.UpgradePoints > 0)
			{
				bPulsing = true;
				float A = Mathf.Sin(PulseTime % 0.5f * Mathf.PI * 2);

				LeanTween.SetAlpha(Elements["HBarLeft"], A);
				for(int n = 0; n < 4; n++)
					LeanTween.SetAlpha(Elements["HighBar" + n], A);

				LeanTween.SetAlpha(Elements["HBarRight"], A);
			}
			else if(bPulsing)
			{
				LeanTween.SetAlpha(Elements["HBarLeft"], 0);
				for(int n = 0; n < 4; n++)
					LeanTween.SetAlpha(Elements["HighBar" + n], 0);

				LeanTween.SetAlpha(Elements["HBarRight"], 0);
				bPulsing = false;
			}
			else
			{
				// The fade alpha is StabPulse / StabPulseDuration, reapplied only when StabPulse
				// has changed. It steps from 1 toward 0 over about half a second after Pulse.
				if(LastStab != StabPulse)
				{
					LeanTween.SetAlpha(Elements["HBarLeft"], StabPulse / StabPulseDuration);
					for(int n = 0; n < 4; n++)
						LeanTween.SetAlpha(Elements["HighBar" + n], StabPulse / StabPulseDuration);

					LeanTween.SetAlpha(Elements["HBarRight"], StabPulse / StabPulseDuration);
					LastStab = StabPulse;
				}

				if(StabPulse > 0)
					StabPulse -= Time.deltaTime;
			}

			// The Last fields start at -1, so the first Update normally recomputes the bar. After
			// that, only a change in XP, level or points triggers a redraw.
			if(LastXP != AdventureController.Controller.XP
			|| LastLevel != AdventureController.Controller.Level
			|| LastPoints != AdventureController.Controller.UpgradePoints)
			{
				// The bar shows full once the next level's XP is reached or points are waiting to
				// be spent.
				if(AdventureController.Controller.XP >= AdventureController.Controller.XPForLevel(AdventureController.Controller.Level + 1)
				|| AdventureController.Controller.UpgradePoints > 0)
				{
					SetBarPercent(1);
				}
				else
				{
					// Progress within the current level: if XPForLevel gives 100 for this level
					// and 200 for the next, 150 XP yields 50 / 100 = 0.5.
					float Range = AdventureController.Controller.XPForLevel(AdventureController.Controller.Level + 1) - AdventureController.Controller.XPForLevel(AdventureController.Controller.Level);
					float Current = AdventureController.Controller.XP - AdventureController.Controller.XPForLevel(AdventureController.Controller.Level);

					SetBarPercent(Current / Range);

				}

				// Only XP changes start the fade; a level or point change alone redraws without
				// it.
				if(LastXP != AdventureController.Controller.XP)
				{
					Pulse();
				}

				LastXP = AdventureController.Controller.XP;
				LastLevel = AdventureController.Controller.Level;
				LastPoints = AdventureController.Controller.UpgradePoints;

			}
		}

		public Texture2D MapTexture;
		public float BarLeftAnchor = 180;
		/// <summary>
		/// The constructor overwrites this with Width + 195, so this initial value never reaches
		/// Create.
		/// </summary>
		public float BarMaxWidth = 165f + 195f + 86;
		
		public Vector3 OriginalOffset;

		public XPControl(float LeftMargin, float RightMargin, float BackgroundLeftMargin)
		{
			Anchor = ViewControlAnchor.TopLeft;

			// World width is the orthographic view height, twice orthographicSize, times the
			// screen aspect ratio. Size 5 on a 1920 by 1080 screen gives 10 by about 17.8, from
			// which both margins are then subtracted.
			float ScreenHeight = ViewManager.Manager.Camera.GetComponent<Camera>().orthographicSize * 2;
			float ScreenWidth = ScreenHeight * Screen.width / Screen.height;

			_LeftMargin = LeftMargin;
			_RightMargin = RightMargin;
			_BackgroundLeftMargin = BackgroundLeftMargin;

			Width = ScreenWidth - LeftMargin - RightMargin;
			BarMaxWidth = Width + 195;
			Height = 72;

			this.Offset =  new Vector3 (LeftMargin, 5, 0);
		}

		public float _LeftMargin;
		public float _RightMargin;
		public float _BackgroundLeftMargin;

		private float[] TickMarks;

		public int LastPoints = -1;
		public int LastXP = -1;
		public int LastLevel = -1;

		public float StabPulse;
		public float StabPulseDuration = 0.5f;
		float PulseTime;
		bool bPulsing;
		float LastStab;

	}
}
