/*
 * Results screen shown after a dungeon run ends. CreateControls builds a header, footer, buttons
 * and one reward tile per award, item, jewel and gold entry. Create then stacks the tiles
 * vertically and sets the scroll range. EnterView records the outcome, rebuilds the screen, and
 * adjusts text, header width and buttons to a win, loss or flight. Until the player scrolls,
 * Update slowly scrolls the tile list on its own, and the Accept key runs the selected button's
 * command.
 */
using System;
using UnityEngine;

namespace QualeVel
{
	internal class DungeonCompleteView : View
	{
		public override void CreateControls()
		{
			AddControl("DialogBackground", new ViewBackground("AdventureUIAtlas1,bg", 0f, 1f));
			this["DialogBackground"].Offset = new Vector3(0f, 0f, 50f);
			// The scroll range of -10000 to 10000 is only provisional; Create replaces it once the
			// tile heights are known.
			AddControl("TilePanel", new ViewPanel(ViewPanelScrolling.Vertical, ViewControlAnchor.TopCenter));
			((ViewPanel)this["TilePanel"]).Position = new Vector3(0f, 0f, 0f);
			this["TilePanel"].Offset = new Vector3(50f, -140f, 0f);
			((ViewPanel)this["TilePanel"]).ScrollMin = -10000f;
			((ViewPanel)this["TilePanel"]).ScrollMax = 10000f;
			this["TilePanel"].AddChild("HeaderLeft", new ViewImage("AdventureUIAtlas1,header_bg_side", ViewControlAnchor.TopCenter, new Vector3(-200f, -20f, 1f), 1f, false));
			this["TilePanel"].AddChild("HeaderMid", new ViewImage("AdventureUIAtlas1,header_bg_middle", ViewControlAnchor.TopCenter, new Vector3(0f, -20f, 1f), 1f, false));
			((ViewImage)this["TilePanel"]["HeaderMid"]).Sprite.width = 400f;
			this["TilePanel"].AddChild("HeaderRight", new ViewImage("AdventureUIAtlas1,header_bg_side", ViewControlAnchor.TopCenter, new Vector3(200f, -20f, 1f), 1f, false));
			((ViewImage)this["TilePanel"]["HeaderRight"]).Sprite.HFlip();
			this["TilePanel"].AddChild("CompleteText", new ViewLabel("You won!", ViewLabelSize.Medium, ViewControlAnchor.TopCenter, new Vector3(0f, -35f, -2f), 0f));
			AddControl("FooterLeft", new ViewImage("AdventureUIAtlas1,screen_bottom_bg_corner", ViewControlAnchor.BotLeft, new Vector3(0f, 0f, -10f), 1f, false));
			((ViewImage)this["FooterLeft"]).Sprite.HFlip();
			AddControl("FooterMid", new ViewImage("AdventureUIAtlas1,screen_bottom_bg_middle", ViewControlAnchor.BotCenter, new Vector3(0f, 0f, -10f), 1f, false));
			((ViewImage)this["FooterMid"]).Sprite.width = Screen.width - 44f * AdventureController.Controller.GetOnePix().x;
			AddControl("FooterRight", new ViewImage("AdventureUIAtlas1,screen_bottom_bg_corner", ViewControlAnchor.BotRight, new Vector3(0f, 0f, -10f), 1f, false));
			int num = 1;
			foreach (string text in AdventureController.Controller.AwardsCollected)
			{
				// A "G:" award sets the gold reward to a flat 1000 and makes no tile. A "J" award
				// makes no tile here either, since jewels get the single JewelTile below. Every
				// other award becomes AwardTile1, AwardTile2 and so on.
				if (text.StartsWith("G:"))
				{
					AdventureController.Controller.RewardGoldCollected = 1000;
				}
				else if (text != "J")
				{
					if (!Panel.Controls.ContainsKey("TilePanel"))
					{
						Debug.Log("Hrm");
					}
					this["TilePanel"].AddChild("AwardTile" + num, new ResultRewardTile(ViewControlAnchor.TopCenter, "Award:" + text, new Vector3(0f, -120f, 20f)));
					num++;
				}
			}
			num = 1;
			foreach (AdventureController.CollectionEntry collectionEntry in AdventureController.Controller.ItemEntries)
			{
				this["TilePanel"].AddChild("ItemTile" + num, new ResultRewardTile(ViewControlAnchor.TopCenter, "Item:" + collectionEntry.Message, new Vector3(0f, -120f, 20f)));
				num++;
			}
			// One jewel tile stands for all jewels, shown if there are any jewel entries or any
			// jewel count.
			if (AdventureController.Controller.JewelEntries.Count > 0 || AdventureController.Controller.JewelsCollected > 0)
			{
				this["TilePanel"].AddChild("JewelTile", new ResultRewardTile(ViewControlAnchor.TopCenter, "Jewel", new Vector3(0f, -540f, 20f)));
			}
			this["TilePanel"].AddChild("GoldTile", new ResultRewardTile(ViewControlAnchor.TopCenter, "Gold", new Vector3(0f, -120f, 20f)));
			AddControl("ReturnButton", new ViewGenericButton("Return to Map", AssetManager.BrownButtonPrefab, 240, 65, ViewControlAnchor.BotCenter, new Vector3(-150f, 20f, -52f), "Command-Return", string.Empty, true));
			AddControl("TryAgainButton", new ViewGenericButton("Try Again", AssetManager.BrownButtonPrefab, 240, 65, ViewControlAnchor.BotCenter, new Vector3(150f, 20f, -52f), "Command-TryAgain", string.Empty, true));
		}

		public override void OnWheel(float Amount)
		{
			// Any manual scroll ends the auto-scroll for good. A positive Amount scrolls by -6
			// times Amount.
			this.bForceScroll = false;
			((ViewPanel)this["TilePanel"]).Scroll(0f, -Amount * 6f, true);
		}

		public override void Update()
		{
			if (ViewManager.Manager.Camera == null)
			{
				return;
			}
			// The orthographic size is half the visible height. With size 384 on a 1920x1080
			// screen, height is 768 and width is 768 × 1920 / 1080 ≈ 1365, so the footer middle is
			// about 1321 wide.
			float num = ViewManager.Manager.Camera.GetComponent<Camera>().orthographicSize * 2f;
			float width = num * Screen.width / Screen.height;
			((ViewImage)this["FooterMid"]).Sprite.width = width - 44f;
			// Once the panel is dragged or bForceScroll is cleared, auto-scroll stays off.
			// Otherwise it pushes 120 units per second.
			if (((ViewPanel)this["TilePanel"]).BeingScrolled || !this.bForceScroll)
			{
				this.bForceScroll = false;
			}
			else
			{
				((ViewPanel)this["TilePanel"]).VScrollForce(Time.deltaTime * 120f);
			}
			if (InputManager.GetInput("North"))
			{
				this.OnWheel(Time.deltaTime * 100f);
			}
			if (InputManager.GetInput("South"))
			{
				this.OnWheel(Time.deltaTime * -100f);
			}
			// Accept or Wait runs the selected control's command. The "Command-" or
			// "Command{nopunch}-" prefix is stripped first, so OnCommand sees a bare name.
			if (!InputManager.GetInputDown("Accept") && !InputManager.GetInputDown("Wait"))
			{
				return;
			}
			if (this.CurrentlySelected == null || this.CurrentlySelected.SelectedCommand == null)
			{
				return;
			}
			string command = this.CurrentlySelected.SelectedCommand.Replace("Command-", string.Empty).Replace("Command{nopunch}-", string.Empty);
			this.OnCommand(command);
		}

		public override void Create()
		{
			base.Create();
			// Tiles are stacked from y -120, each one 40 below the previous tile's bottom. The
			// scroll range is the sum of every tile's height plus 40, except the last. Heights of
			// 100, 200 and 150 give offsets -120, -260 and -500, and a ScrollMax of 380.
			float num = -120f;
			float scrollMax = 0f;
			float num2 = 0f;
			foreach (ViewControl viewControl in this["TilePanel"].Controls.Values)
			{
				if (viewControl.ID.Contains("Tile"))
				{
					scrollMax += num2;
					viewControl.Offset = new Vector3(0f, num, 20f);
					num -= viewControl.Height + 40f;
					num2 = viewControl.Height + 40f;
				}
			}
			((ViewPanel)this["TilePanel"]).ScrollMin = 0f;
			((ViewPanel)this["TilePanel"]).ScrollMax = scrollMax;
			((ViewPanel)this["TilePanel"]).Scroll(0f, 0f, false);
		}

		public override bool OnUINavigate(string Dir)
		{
			// North and South are claimed here because Update uses them to scroll.
			return Dir == "North" || Dir == "South";
		}

		public override void EnterView()
		{
			// A win is recorded before Recreate, against the chosen dungeon and class.
			if (this.bWon == DungeonFinishState.Won)
            {
				SoundManager.PlaySound("Win");
				Rules.SetWonDungeon(PickEquipmentView.Dungeon, PickClassView.SelectedClass, true);
			}
			// Recreate rebuilds every control, so the text and layout changes below must come
			// after it.
			this.Recreate();
			if (this.bWon == DungeonFinishState.Won)
			{
				((ViewLabel)((ViewPanel)this["TilePanel"])["CompleteText"]).Text = "You defeated the dungeon!";
				((ViewImage)((ViewPanel)this["TilePanel"])["HeaderLeft"]).Offset = new Vector3(-300f, -20f, 1f);
				((ViewImage)((ViewPanel)this["TilePanel"])["HeaderMid"]).Sprite.width = 600f;
				((ViewImage)((ViewPanel)this["TilePanel"])["HeaderRight"]).Offset = new Vector3(300f, -20f, 1f);
				// A win offers only Return, centred, as the single navigation cell.
				this["TryAgainButton"].Disable();
				this["TryAgainButton"].bHidden = true;
				this["ReturnButton"].Offset = new Vector3(0f, 20f, -52f);
				this.SetNavGrid(new string[,]
				{
					{
						"ReturnButton"
					}
				});
				base.SelectDefault("ReturnButton");
			}
			else
			{
				this["ReturnButton"].Offset = new Vector3(-150f, 20f, -52f);
				this["TryAgainButton"].Offset = new Vector3(150f, 20f, -52f);
				this.SetNavGrid(new string[,]
				{
					{
						"ReturnButton",
						"TryAgainButton"
					}
				});
			}
			// A death counts toward "N_Die" and preselects Try Again. A flight counts toward
			// "N_Fled" and preselects Return.
			if (this.bWon == DungeonFinishState.Lost)
			{
				SoundManager.PlayMusicNow("Sad", true);
				Rules.SetGamestateInt("N_Die", Rules.GetGamestateInt("N_Die", 0) + 1);
				((ViewLabel)((ViewPanel)this["TilePanel"])["CompleteText"]).Text = "You died.";
				((ViewImage)((ViewPanel)this["TilePanel"])["HeaderLeft"]).Offset = new Vector3(-200f, -20f, 1f);
				((ViewImage)((ViewPanel)this["TilePanel"])["HeaderMid"]).Sprite.width = 400f;
				((ViewImage)((ViewPanel)this["TilePanel"])["HeaderRight"]).Offset = new Vector3(200f, -20f, 1f);
				base.SelectDefault("TryAgainButton");
			}
			if (this.bWon == DungeonFinishState.Fled)
			{
				Rules.SetGamestateInt("N_Fled", Rules.GetGamestateInt("N_Fled", 0) + 1);
				((ViewLabel)((ViewPanel)this["TilePanel"])["CompleteText"]).Text = "You fled the dungeon.";
				((ViewImage)((ViewPanel)this["TilePanel"])["HeaderLeft"]).Offset = new Vector3(-200f, -20f, 1f);
				((ViewImage)((ViewPanel)this["TilePanel"])["HeaderMid"]).Sprite.width = 400f;
				((ViewImage)((ViewPanel)this["TilePanel"])["HeaderRight"]).Offset = new Vector3(200f, -20f, 1f);
				base.SelectDefault("ReturnButton");
			}
			base.InternalLayout(false);
		}

		public override bool AnyKeyDown()
		{
			// Space or Escape returns to town, and T retries. Both checks run, and the method
			// always reports the key as handled.
			if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Escape))
			{
				this.OnCommand("Return");
			}
			if (Input.GetKeyDown(KeyCode.T))
			{
				this.OnCommand("TryAgain");
			}
			return true;
		}

		public override bool OnCommand(string Command)
		{
			// Commands are matched with Contains, so "Command-TryAgain" also matches. A retry
			// restarts the same dungeon at level 1 with the equipment saved at the start.
			if (Command.Contains("TryAgain"))
			{
				AdventureController._CurrentDungeon = PickEquipmentView.Dungeon;
				AdventureController._CurrentLevel = 1;
				PickEquipmentView.Weapon = AdventureController.OriginalWeapon;
				PickEquipmentView.Armor = AdventureController.OriginalArmor;
				PickEquipmentView.Accessory = AdventureController.OriginalAccessory;
				PickEquipmentView.Consumable = AdventureController.OriginalConsumable;
				AdventureController.Controller.Close("Adventure");
			}
			else if (Command.Contains("Return"))
			{
				// Returning discards the saved starting equipment and counts one more finished
				// adventure in "N_Adv".
				AdventureController.OriginalWeapon = null;
				AdventureController.OriginalAccessory = null;
				AdventureController.OriginalArmor = null;
				AdventureController.OriginalConsumable = null;
				Rules.SetGamestateInt("N_Adv", Rules.GetGamestateInt("N_Adv", 0) + 1);
				AdventureController.Controller.Close("Town");
			}
			return false;
		}

		/// <summary>
		/// EnterView reads this to choose the win, loss or flight layout.
		/// </summary>
		public DungeonFinishState bWon;

		public float ScreenPercentage = 1f;

		/// <summary>
		/// Auto-scroll is on when the screen opens and stays off after the first manual scroll or
		/// drag.
		/// </summary>
		public bool bForceScroll = true;

		public static string JobCommand = string.Empty;

		public static string Building = "Farm";
	}
}
