/*
 * Runs the conversation overlay, which shows a dialog blueprint one stage at a time with a speaker
 * portrait, a text box that grows to fit, and a tiled frame sized to the screen. Setting ChatID
 * loads the blueprint and enters stage 0. Each stage sets the portrait, the music and a speaker
 * header, wraps its line to 480 units, and grants quests and jewels. Update reveals the wrapped
 * line a few characters per frame with a blip sound, appending to Text, whose setter lays the box
 * out again. Input and taps advance the stages or end the chat, returning to QuickView or OldView.
 */
using UnityEngine;
using System;
using System.Text;

namespace QualeVel
{
	class ViewChat : View
	{	
		public string _Text = "";
		public string Text
		{
			get
			{
				return _Text;
			}
			set
			{
				// Equal text returns at once, so assigning the same value does no layout work.
				if (_Text == value)
					return;
				
				_Text = value;
				
				// Styling is reapplied on every change: left-aligned, top-left anchor, brown top
				// and bottom colour, no shadow or outline.
				this["Dialog"].Elements["Text"].GetComponent<exSpriteFont>().textAlign = exSpriteFont.TextAlign.Left;
				this["Dialog"].Elements["Text"].GetComponent<exSpriteFont>().anchor = exPlane.Anchor.TopLeft;
				this["Dialog"].Elements["Text"].GetComponent<exSpriteFont>().useShadow = false;
				this["Dialog"].Elements["Text"].GetComponent<exSpriteFont>().useOutline = false;
				this["Dialog"].Elements["Text"].GetComponent<exSpriteFont>().outlineColor = new Color(1, 1, 1);
				this["Dialog"].Elements["Text"].GetComponent<exSpriteFont>().topColor = new Color(0.5484375f, 0.2828125f, 0.1421875f);
				this["Dialog"].Elements["Text"].GetComponent<exSpriteFont>().botColor = new Color(0.5484375f, 0.2828125f, 0.1421875f);
				// The name holds the same TapChatDialog command string that OnCommand handles on
				// mobile.
				this["Dialog"].Elements["Text"].GetComponent<exSpriteFont>().name = "TapCommand{nopunch}-TapChatDialog";
				this["Dialog"].Elements["Text"].tag = "nouitween";
			
				this["Dialog"].Elements["Text"].GetComponent<exSpriteFont>().text = Text;
				this["Dialog"].Elements["Text"].GetComponent<exSpriteFont>().Commit();
				
				float Width = this["Dialog"].Elements["Text"].GetComponent<exSpriteFont>().boundingRect.width + 190;
				// Height is the committed text's bounding height plus the border image's top and
				// bottom borders. For example, text 60 high with 30-unit borders gives 120, which
				// makes an image 160 tall and puts the text at y 54.
				float Height = this["Dialog"].Elements["Text"].GetComponent<exSpriteFont>().boundingRect.height + this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().guiBorder.border.top + this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().guiBorder.border.bottom;
				
				this["Dialog"].Elements["Text"].transform.localPosition = new Vector3(-210, Height / 2 - 6, -4);
				this["Dialog"].Elements["Text"].GetComponent<exCollisionHelper>().UpdateCollider();

				// The image width is fixed at 580 and the control width at 650; only the heights
				// follow the text.
				this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().width = 580;
				this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().height = Height + 40;
				this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().Commit();
				
				// On mobile the border image also carries the tap command name, not just the text.
				if (Rules.IsMobile())
				{
					this["Dialog"].Elements["Image"].GetComponent<exSpriteBorder>().name = "TapCommand{nopunch}-TapChatDialog";
				}
				
				this["Dialog"].Width = 650;
				this["Dialog"].Height = Height + 40;
				
				// Runs on every change, including each chunk appended by Update's reveal.
				InternalLayout();
			}
		}
		
		public override void OnEnabled ()
		{
			// For a dialog with nobackground, every control whose ID starts with Background has
			// its tweens finished and its renderers hidden. This covers the overlay, the corners
			// and all edge tiles.
			if (Dialog.nobackground)
			{
				foreach (var c in Controls.Values)
				{
					if (c.ID.StartsWith("Background"))
					{
						foreach (var el in c.Elements.Values)
						{
							LeanTween.finish(el);
							el.GetComponent<Renderer>().enabled = false;
						}
					}
				}
			}
			
			// The Skip label shows only if Skippable was set before enabling. The flag is then
			// cleared, so each chat must set it again.
			if (!Skippable)
			{
				(this["Skip"] as ViewButtonLabel).Font.GetComponent<Renderer>().enabled = false;
			}
			else
			{
				(this["Skip"] as ViewButtonLabel).Font.GetComponent<Renderer>().enabled = true;
			}
			Skippable = false;
		}
		
		public override void EnterView ()
		{
			// chirptime starts at chirpspace, so the first frame that reveals text plays a blip at
			// once.
			t = 0;
			chirptime = chirpspace;
			base.EnterView ();
		}
		
		public override void CreateControls ()
		{
			AddControl("Background", new ViewBackground("BaseAtlas1,chat_bg_overlay", Depth + 101, 0.5f));
            AddControl("BackgroundULC", new ViewImage("BaseAtlas1,bg_corner", ViewControlAnchor.TopLeft, new Vector3(0, 0, 100), 1, false));
            AddControl("BackgroundURC", new ViewImage("BaseAtlas1,bg_corner", ViewControlAnchor.TopRight, new Vector3(0, 0, 100), 1, false));
            (this["BackgroundURC"] as ViewImage).Elements["ButtonFace"].transform.Rotate(new Vector3(0, 0, 1), 270);
			AddControl("Skip", new ViewButtonLabel("Skip", ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(20, 0, -100), "Command-Skip"));
			this["Skip"].SetNoTweenSerious();
			// Frame size is in world units: height is twice the camera's orthographic size and
			// width follows the screen aspect. Corners take 184 units at each end, and edges are
			// tiled in whole pieces of about 82 (top and bottom) or 100 (sides), then stretched to
			// fill the span exactly. For example, height 768 at 16:9 gives width 1365.3, so 12 top
			// tiles of 83.1 and 4 side tiles of 100.
			float Height = ViewManager.Manager.Camera.GetComponent<Camera>().orthographicSize * 2;
			float Width = Height * Screen.width / Screen.height;
			int TopBottomCount = (int)Mathf.Floor((Width - 184 - 184) / 82);
            float TopBottomSize = (Width - 184 - 184) / TopBottomCount;
            int LeftRightCount = (int)Mathf.Floor((Height - 184 - 184) / 100);
			float LeftRightSize = (Height - 184 - 184) / LeftRightCount;
            for (int i = 0; i < TopBottomCount; i++)
            {
                // Top tiles are turned 270 degrees and bottom tiles 90 degrees. Their sprite
                // height is set to the tile size because the rotation lays that height along the
                // edge.
                AddControl("BackgroundTop" + i, new ViewImage("BaseAtlas1,bg_side_long", ViewControlAnchor.TopLeft, new Vector3(184 + i * TopBottomSize, 0, 100), 1, false));
                (this["BackgroundTop" + i] as ViewImage).Elements["ButtonFace"].transform.Rotate(new Vector3(0, 0, 1), 270);
                (this["BackgroundTop" + i] as ViewImage).Elements["ButtonFace"].GetComponent<exSprite>().customSize = true;
				(this["BackgroundTop" + i] as ViewImage).Elements["ButtonFace"].GetComponent<exSprite>().height = TopBottomSize;
				(this["BackgroundTop" + i] as ViewImage).Width = TopBottomSize;
				(this["BackgroundTop" + i] as ViewImage).Height = 176;

                AddControl("BackgroundBot" + i, new ViewImage("BaseAtlas1,bg_side_long", ViewControlAnchor.BotLeft, new Vector3(184 + i * TopBottomSize, 0, 100), 1, false));
                (this["BackgroundBot" + i] as ViewImage).Elements["ButtonFace"].transform.Rotate(new Vector3(0, 0, 1), 90);
                (this["BackgroundBot" + i] as ViewImage).Elements["ButtonFace"].GetComponent<exSprite>().customSize = true;
				(this["BackgroundBot" + i] as ViewImage).Elements["ButtonFace"].GetComponent<exSprite>().height = TopBottomSize;
				(this["BackgroundBot" + i] as ViewImage).Width = TopBottomSize;
				(this["BackgroundBot" + i] as ViewImage).Height = 176;
            }
            for (int i = 0; i < LeftRightCount; i++)
            {
                // Left tiles are not rotated and right tiles are turned 180 degrees; both are
                // stretched to LeftRightSize.
                AddControl("BackgroundLeft" + i, new ViewImage("BaseAtlas1,bg_side_short", ViewControlAnchor.BotLeft, new Vector3(0, 184 + i * LeftRightSize, 100), 1, false));
                (this["BackgroundLeft" + i] as ViewImage).Elements["ButtonFace"].GetComponent<exSprite>().customSize = true;
				(this["BackgroundLeft" + i] as ViewImage).Elements["ButtonFace"].GetComponent<exSprite>().height = LeftRightSize;
				(this["BackgroundLeft" + i] as ViewImage).Height = LeftRightSize;

                AddControl("BackgroundRight" + i, new ViewImage("BaseAtlas1,bg_side_short", ViewControlAnchor.BotRight, new Vector3(0, 184 + i * LeftRightSize, 100), 1, false));
                (this["BackgroundRight" + i] as ViewImage).Elements["ButtonFace"].transform.Rotate(new Vector3(0, 0, 1), 180);
                (this["BackgroundRight" + i] as ViewImage).Elements["ButtonFace"].GetComponent<exSprite>().customSize = true;
				(this["BackgroundRight" + i] as ViewImage).Elements["ButtonFace"].GetComponent<exSprite>().height = LeftRightSize;
				(this["BackgroundRight" + i] as ViewImage).Height = LeftRightSize;
            }
			
            AddControl("BackgroundLLC", new ViewImage("BaseAtlas1,bg_corner", ViewControlAnchor.BotLeft, new Vector3(0, 0, 100), 1, false));
            (this["BackgroundLLC"] as ViewImage).Elements["ButtonFace"].transform.Rotate(new Vector3(0, 0, 1), 90);
            AddControl("BackgroundLRC", new ViewImage("BaseAtlas1,bg_corner", ViewControlAnchor.BotRight, new Vector3(0, 0, 100), 1, false));
            (this["BackgroundLRC"] as ViewImage).Elements["ButtonFace"].transform.Rotate(new Vector3(0, 0, 1), 180);
			
			AddControl("Dialog", new ImagePanelControl("ChatDialogBorder2Prefab", ViewControlAnchor.BotLeft, new Vector3(380.5f, 50, 0), ""));
			
			// The text element gets a box collider that resizes with the text and its length, so
			// the text itself can be hit by taps.
			this["Dialog"].Elements["Text"].AddComponent<exCollisionHelper>();
			this["Dialog"].Elements["Text"].tag = "nouitween";
			this["Dialog"].Elements["Text"].GetComponent<exCollisionHelper>().autoResizeCollision = true;
			this["Dialog"].Elements["Text"].GetComponent<exCollisionHelper>().autoLength = true;
			this["Dialog"].Elements["Text"].GetComponent<exCollisionHelper>().AddBoxCollider();
			this["Dialog"].Elements["Text"].GetComponent<exCollisionHelper>().UpdateCollider();
			
			this["Dialog"].Elements["Text"].name = "TapCommand{nopunch}-TapChatDialog";
			
			AddControl("Speaker", new DumbImageControl("Chat/Sproggi", ViewControlAnchor.BotLeft, new Vector3(0,0,-2)));
			
			// The arrow animation is added as a child of Dialog, placed 80 in and 50 up from its
			// bottom right.
			this["Dialog"].AddChild("Arrow", new ViewAnimation("chatarrow/dialog_arrow", null, ViewControlAnchor.BotRight, new Vector3(-80, 50, -4), false));
		}

		public void AdvanceCommand()
		{
			// c counts revealed characters of the current stage, so advancing is ignored until the
			// first character has appeared. A press in the same frame as a stage change therefore
			// does nothing.
			if (c <= 0)	// can't skip
				return;
			
			// Before the last stage this moves on; on the last stage the chat ends.
			if (Stage < Dialog.Chat.Count - 1)
				AdvanceStage();
			else
			{
				if (QuickView != null)
				{
					// Quick chats leave this view and make QuickView current directly rather than
					// through SetView. The callback is cleared before it runs, so a callback that
					// starts a new chat can set its own.
					InternalLeaveView();
					Manager.CurrentView = Manager[QuickView];
					if (AfterQuickChat != null)
					{
						var callback = AfterQuickChat;
						AfterQuickChat = null;
						callback();
					}
				}
				else
				{
					Manager.SetView(OldView);
				}
				// QuickView is cleared after either exit; the setter accepts null.
				QuickView = null;
			}
		}
		
		public string _QuickView = null;
		public string QuickView
		{
			get
			{
				return _QuickView;
			}
			set
			{
				// Chat is refused as a return target with an error, and the previous value is
				// kept.
				if (value == "Chat")
				{
					Debug.LogError("Don't set quickview view to Chat!");
					return;
				}
				_QuickView = value;
			}
		}
		public System.Action AfterQuickChat = null;
		
		public override bool OnCommand (string Command)
		{
			// TapChatDialog only advances on mobile. Elsewhere it is still swallowed, since every
			// command returns true here.
			if (Command == "TapChatDialog" && Rules.IsMobile())
			{
				AdvanceCommand();
				return true;
			}
			if (Command == "DialogArrowTap")
			{
				AdvanceCommand();
				return true;
			}
			// Wait advances only off mobile but is consumed on every platform.
			if (Command == "Wait")
			{
				if (!Rules.IsMobile())
				AdvanceCommand();
				return true;
			}
			if (Command == "Close" || Command == "Skip")
			{
				// Close moves to the next stage while one remains, while Skip always ends the
				// chat. Neither checks whether any text has appeared yet.
				if (Stage < Dialog.Chat.Count - 1 && Command != "Skip")
				{
					AdvanceStage();
				}
				else
				{
					if (QuickView != null)
					{
						InternalLeaveView();
						Manager.CurrentView = Manager[QuickView];
						if (AfterQuickChat != null)
						{
							var c = AfterQuickChat;
							AfterQuickChat = null;
							c();
						}
					}
					else
					{
						Manager.SetView(OldView);
					}
					QuickView = null;
				}
			}
			return true;
		}

		public void AdvanceStage()
		{
			// Stage moves on, and the reveal counters are reset. Stage must stay below
			// Dialog.Chat.Count, which the callers check, except the ChatID setter, which starts
			// from -1.
			Stage++;
			t = 0;
			c = 0;
			nLine = 0;
			
			// The portrait is the stage's Emote if it has one, else a thinking image when there is
			// no Speaker, else the Speaker's own image. Spencer uses the hat version while
			// IsMerryChristmas is set.
			if (!string.IsNullOrEmpty(Dialog.Chat[Stage].Emote))
			{
				string Emote = Dialog.Chat[Stage].Emote;
				if (Emote == "Spencer" && Rules.IsMerryChristmas)
					Emote = "spencer_hat";
				(this["Speaker"] as DumbImageControl).Image = "Chat/" + Emote;
			}
			else if (string.IsNullOrEmpty(Dialog.Chat[Stage].Speaker))
			{
				(this["Speaker"] as DumbImageControl).Image = "Chat/ThinkChat";
			}
			else
			{
				string Speaker = Dialog.Chat[Stage].Speaker;
				if (Speaker == "Spencer" && Rules.IsMerryChristmas)
					Speaker = "spencer_hat";
				
				(this["Speaker"] as DumbImageControl).Image = "Chat/" + Speaker;
			}
			
			// Music starts only for stages that name a track.
			if (!string.IsNullOrEmpty(Dialog.Chat[Stage].Music))
			{
				SoundManager.PlayMusicNow(Dialog.Chat[Stage].Music, false);
			}
			
			// The header is DisplayName or Speaker followed by a colon and newline, or empty for a
			// line with no speaker. Assigning Text here lays the box out before the reveal begins.
			if (!string.IsNullOrEmpty(Dialog.Chat[Stage].DisplayName))
			{
				string Speaker = Dialog.Chat[Stage].DisplayName;
				if (Speaker == "Spencer" && Rules.IsMerryChristmas)
					Speaker = "Merry Spencer";
				
				Text = Speaker+":\n";
			}
			else if (string.IsNullOrEmpty(Dialog.Chat[Stage].Speaker))
			{
				Text = "";
			}
			else
			{
				string Speaker = Dialog.Chat[Stage].Speaker;
				if (Speaker == "Spencer" && Rules.IsMerryChristmas)
					Speaker = "Merry Spencer";
				
				Text = Speaker+":\n";
			}
			// The line is wrapped to 480 units of on-screen width. Update then reveals ClippedText
			// into Text after the header.
			ClippedText = ClipText(Dialog.Chat[Stage].Text, this["Dialog"].Elements["Text"].GetComponent<exSpriteFont>(), 480);
			
			// Rewards are granted as the stage is entered, before its text shows: each GiveQuest
			// is added, each CompleteQuest message is queued, and each GiveJewel amount is added
			// as Jewel.
			foreach (string s in Dialog.Chat[Stage].GiveQuest)
			{
				QuestManager.AddQuest(s);
			}
			foreach (string s in Dialog.Chat[Stage].CompleteQuest)
			{
				QuestManager.CompletedQuestsMessages.Enqueue(s);
			}
			foreach (int i in Dialog.Chat[Stage].GiveJewel)
			{
				Rules.AddResource("Jewel", i);
			}
			
			
			InternalLayout();
		}

		public static float GetNextWordLength(string Input, ref int Position, exSpriteFont Font, ref bool Newline)
		{
			// Measures the word starting at Position and leaves Position on the space or newline
			// that ends it, or at the end of the input; Newline says which. The width sums each
			// glyph's xadvance plus tracking, skipping glyphs the font lacks, then adds one space
			// advance and one tracking. For example, "Hi there" from 0 stops at 2 and returns the
			// H, i and space advances plus three trackings.
			float Length = 0;
			Newline = false;
			
			while (Position < Input.Length)
			{
				if (Input[Position] == ' ' || Input[Position] == '\n')
				{
					if (Input[Position] == '\n')
						Newline = true;
					break;
				}
				
				exBitmapFont.CharInfo Info = Font.fontInfo.GetCharInfo(Input[Position]);
				if (Info != null)
				{
					Length += Info.xadvance;
					Length += Font.tracking;
				}
				Position++;
			}
			
			return Length + Font.fontInfo.GetCharInfo(' ').xadvance + Font.tracking;
		}

		public static string ClipText(string Input, exSpriteFont Font, float MaxWidth, bool bKeepNewlines = false)
		{
			// MaxWidth is converted to unscaled font units to match the glyph widths; for example,
			// 480 at x scale 0.5 becomes 960.
			MaxWidth = MaxWidth / Font.gameObject.transform.localScale.x;
			
			StringBuilder Result = new StringBuilder();
			int Position = 0;
			float LineWidth = 0;
			
			// The loop's Position++ steps over the space or newline that ended each word.
			for (; Position < Input.Length; Position++)
			{
				int Start = Position;
				bool Newline = false;
				float WordLength = GetNextWordLength(Input, ref Position, Font, ref Newline);
				
				// A word that would overflow gets a line break before it, and the new line starts
				// at its width plus 5. A break is added even on an empty line, so a first word
				// wider than MaxWidth is preceded by a newline.
				if (WordLength + LineWidth > MaxWidth)
				{
					Result.Append("\n");
					Result.Append(Input.Substring(Start, Position - Start));
					if (Newline && bKeepNewlines)
					{
						Result.Append("\n");
						LineWidth = 0;
					}
					else
					{
						Result.Append(" ");
						LineWidth = WordLength + 5;
					}
				}
				else
				{
					Result.Append(Input.Substring(Start, Position - Start));
					// Source newlines are kept only with bKeepNewlines, which also resets the line
					// width. Otherwise they become spaces, and every word, including the last, is
					// followed by one space.
					if (bKeepNewlines && Newline)
					{
						Result.Append("\n");
						LineWidth = 0;
					}
					else
					{
						Result.Append(" ");
						LineWidth += WordLength;
					}
				}
			}
			
			return Result.ToString();
		}

		/// <summary>
		/// Number of ClippedText characters already revealed in the current stage.
		/// </summary>
		private int c = 0;
		private int nLine = 0;
		
		/// <summary>
		/// Reveal time in seconds, used up in 10 ms steps by Update.
		/// </summary>
		private float t = 0;
		/// <summary>
		/// Time since the last blip; one blip plays per chirpspace (0.05 s) while text is being
		/// revealed.
		/// </summary>
		private float chirptime = chirpspace;
		
		private const float chirpspace = 0.05f;
         
		private DialogBlueprint Dialog;
         
		private string _ChatID;
		public string ChatID
		{
			get
			{
				return _ChatID;
			}
			set
			{
				// Clears bUpdated and loads the named blueprint. It then enters stage 0 by setting
				// Stage to -1 before AdvanceStage, which also grants stage 0's rewards.
				bUpdated = false;
				_ChatID = value;
				Dialog = DialogFactory.Factory.Dialogs[_ChatID];
				Stage = -1;
				AdvanceStage();
			}
		}

		private string ClippedText;
		private StringBuilder SB = new StringBuilder(10);
		private int Stage = 0;

		public bool bUpdated = false;
		public bool Skippable = false;

		public int NextLineBreak(int n)
		{
			// Returns how many characters from n come before the next space or newline in the
			// stage's raw text, with the scan stopping at the last index. For "ab cd" it returns 2
			// from 0, and 1 from 3, since the scan ends at index 4.
			int ret = n;
			
			for (; ret < Dialog.Chat[Stage].Text.Length-1; ret++)
			{
				if (Dialog.Chat[Stage].Text[ret] == '\n')
					break;
				if (Dialog.Chat[Stage].Text[ret] == ' ')
					break;
			}
			return ret - n;
		}
         
		/// <summary>
		/// View returned to when a chat with no QuickView ends.
		/// </summary>
		public string OldView = "Town";
		
		public override void Update ()
		{
			// The dungeon view, if there is one, keeps updating beneath the chat.
			if (ViewManager.Manager.HasView("Dungeon"))
				ViewManager.Manager["Dungeon"].Update();
			
			base.Update();
			
			// Back skips the whole chat, and Wait or Accept advance; both return before any reveal
			// this frame.
			if (InputManager.GetInputDown("Back"))
			{
				OnCommand("Skip");
				return;
			}
			
			if (InputManager.GetInputDown("Wait") || InputManager.GetInputDown("Accept"))
			{
				AdvanceCommand();
				return;
			}
			
			// Once the whole line is shown nothing below runs, so the blips stop with the text.
			if (c >=ClippedText.Length)
				return;
			
			chirptime+=Time.deltaTime;
			
			if (chirptime >= chirpspace)
			{
				SoundManager.PlaySound("Blip1");
				
				// Subtracting rather than zeroing carries leftover time into the next blip.
				chirptime-= chirpspace;
			}
			
			// do scrolling text
			SB.Length = 0;
			// Each frame adds at least 5 ms, so a frame shorter than that still counts as 5 ms
			// toward the reveal.
			t += Mathf.Max(Time.deltaTime, 5/1000.0f);
			
			if (t >= (10 / 1000.0f))
			{
				// One character is revealed per 10 ms elapsed. A 33 ms frame gives t 0.033 and n
				// 3, so three characters are appended and 0.003 is carried over.
				int n = (int)Mathf.Max(t / (10 / 1000.0f), 1);
				for (int i = 0; i < n && c < ClippedText.Length; i++)
				{
					SB.Append(ClippedText[c]);
					c++;
				}
				if (SB.Length > 0) // If we can, append to the dialog.
					Text += SB.ToString();
				t = Math.Max(0, t - (10 / 1000.0f) * n);
			}
		}
	}
	
}
