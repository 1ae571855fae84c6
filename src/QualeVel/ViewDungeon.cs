using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using QualeVel;
using QualeVel.Parts;

namespace QualeVel
{
	internal class ViewDungeon : View
	{
		public int LastLevel = -1;
		public int LastLowDamage = -1;
		public int LastHighDamage = -1;
		public static int CompassSize;
		public Cell LookingAtCell;
		public string _GlowDirection;
		public Vector3 MousePosition = new Vector2(0, 0);
		public Actor Building;
		public bool WatchHover = true;
		public float HoverTime;
		
		public override void OnEnabled()
	    {
	    	// For tutorial 1
			LeanTween.SetAlpha(this["ArrowN1Glow"].Elements["ButtonFace"], 0f);
			LeanTween.SetAlpha(this["ArrowS1Glow"].Elements["ButtonFace"], 0f);
			LeanTween.SetAlpha(this["ArrowE1Glow"].Elements["ButtonFace"], 0f);
			LeanTween.SetAlpha(this["ArrowW1Glow"].Elements["ButtonFace"], 0f);
	    }
		
	    public void UpdateAbilityControls()
	    {
        	// Hide un-learnable abilities
	    	foreach( ViewControl Control in this["AbilityPanel"].Controls.Values )
			{
				if( Control is ViewAbilityButton )
				{
					if( (Control as ViewAbilityButton).Ability.Level > 0 || (Control as ViewAbilityButton).Ability.bCanLevel == false )
					{
						(Control as ViewAbilityButton).bHidden = false;
					}
					else
					{
						(Control as ViewAbilityButton).bHidden = true;
					}
				}
			}
	    }

		public override bool OnMove(string Direction)
		{
        	if( bTapLooking )
			{
        		if( LookingAtCell == null )
				{
        			LookingAtCell = AdventureController.Controller.Player.CurrentCell;
					Cell NextCell = LookingAtCell.GetCellFromDirection( Direction );
					
					if( NextCell == null )
						return true;
					
        			LookingAtCell = NextCell;
					Vector2 Pos = MainCamera.GetComponent<Camera>().WorldToScreenPoint(NextCell.Center);
					
					bTapLooking = true;
					LookAt(Pos);
        		}
				else
				{
					Vector2 Pos = LastPos;
					
					if( Direction == "N" )
			 		 	Pos += new Vector2(0,64f);
					if( Direction == "S" )
			 		 	Pos += new Vector2(0,-64f);
					if( Direction == "E" )
			 		 	Pos += new Vector2(64f,0f);
					if( Direction == "W" )
			 		 	Pos += new Vector2(-64f,0f);
					
					LookAt(Pos);
        		}
				
				return false;
			}
	 		return true;
		}
		
		public override void CreateControls()
	    {
			// Get Compass Size
			CompassSize = PlayerPrefs.GetInt( "CompassSize", 0 );
			
			// Set Initial XOffset
			if( CompassSize == 4 ) // Minimized Compass
				xOffset = 10000f;
			else
				xOffset = 0;
			
			ViewControlAnchor AbilityAnchor = ViewControlAnchor.BotLeft;
			float SideConstant = 1f;
			if( Rules.GetHandedness() == "Left" )
			 {
			 	AbilityAnchor = ViewControlAnchor.BotRight;
			 	SideConstant = -1f;
			 }
			

			// Ability Panel
			AddControl("AbilityPanel", new ViewPanel(ViewPanelScrolling.Neither, AbilityAnchor));
			this["AbilityPanel"].Offset = new Vector3(0,0,0);
			this["AbilityPanel"].Position = new Vector3(0,0,0);
			
			List<BaseAdventuringAbility> Abilities = AdventureController.Controller.PlayerClass.GetAbilities();
			int AbilityIndex = 0;
			
			foreach( BaseAdventuringAbility ability in Abilities )
			{
				ability.Button = (ViewAbilityButton)(this["AbilityPanel"] as ViewPanel).AddChild("Ability" + AbilityIndex
					+ "Button", new ViewAbilityButton(ability, AbilityAnchor, new Vector3(24f * SideConstant, AbilityIndex * 128 + 24,0),true, AbilityIndex ));
				ability.Button.bHidden = true;
				
				// Scale Ability Buttons Per Compass Size
				if( CompassSize == 3 )
				{
			 		ability.Button.Elements["ButtonFace"].transform.localScale = new Vector3( 0.75f, 0.75f, 1f );	
				}
				
				AbilityIndex++;
			}

			// Item Button
			AddControl("ItemButton", new ButtonControl("AdventureUIAtlas1,icon_skill_button", AbilityAnchor, new Vector3(180f * SideConstant,32,1f), "Command-Item"));
			this["ItemButton"].AddChild("Item", new ButtonControl("BaseItemAtlas1,RedPotion", ViewControlAnchor.BotLeft, new Vector3(10,-10,-2f), "Command-Item"));
			this["ItemButton"]["Item"].AddChild("ItemText", new ViewLabel(string.Empty, ViewLabelSize.Tiny, ViewControlAnchor.BotCenter, new Vector3(0,-16,-2f) ));
			
			// Key Input
			bool IndicateKeys = true;
			
#if !UNITY_IPHONE && !UNITY_ANDROID
			IndicateKeys = false;
#endif
			if( IndicateKeys )
			{
				var ConsumableKeyPrompt = InputManager.GetControllerSpriteForInput("Use Item");
				
				if( ConsumableKeyPrompt != null )
				{
					this["ItemButton"].AddChild("KeyTab", new ViewImage( ConsumableKeyPrompt,ViewControlAnchor.TopLeft,new Vector3(-16,16,-1f), 0.75f ));
				}
				else
				{
					this["ItemButton"].AddChild("KeyTab", new ViewImage( "AdventureUIAtlas1,skill_pckey_bg", ViewControlAnchor.TopLeft,new Vector3(0,0,-1f)));
					this["ItemButton"]["KeyTab"].AddChild("Keybind", new ViewLabel( InputManager.GetKeyText("Use Item"), ViewLabelSize.Tiny, ViewControlAnchor.MidCenter, new Vector3(-1,1,-1f)));
				}
			}
			this["ItemButton"].bHidden = true;
			
			float inc_x = 0;

			
			ViewControlAnchor ButtonAnchor = ViewControlAnchor.TopRight;
			
			float ButtonScale = 1f;
			if( Rules.GetHandedness() == "Left" )
			{
				ButtonAnchor = ViewControlAnchor.TopLeft;
				ButtonScale = -1f;
			}
			
			if( Rules.IsSmallFormFactor() )
			{
				AddControl("Look", new ButtonControl("BaseAtlas1,Look", ButtonAnchor, new Vector3(-160 * ButtonScale, -120,-1),"TapCommand-CommandLook",1.5f));
	 			this["Look"].AddControllerHotkey("Look");
				AddControl("Inv", new ButtonControl("BaseAtlas1,InventoryButton", ButtonAnchor, new Vector3( -10 * ButtonScale, -121) ,"TapCommand-Inventory",1.5f));
				this["Inv"].AddControllerHotkey("Inventory");
				AddControl("Minimap", new MinimapControl(new Vector3(-60f*ButtonScale,-300f,-1),0.75f));
			}
			else
			{
				AddControl("Look", new ButtonControl("BaseAtlas1,Look", ButtonAnchor, new Vector3((-20 + inc_x) * ButtonScale, -240,-1),"TapCommand-CommandLook"));
	 			this["Look"].AddControllerHotkey("Look");
				AddControl("Inv", new ButtonControl("BaseAtlas1,InventoryButton", ButtonAnchor, new Vector3( (-20 + inc_x) * ButtonScale, -140, -1) ,"TapCommand-Inventory"));
				this["Inv"].AddControllerHotkey("Inventory");
				AddControl("Minimap", new MinimapControl(new Vector3(-160f*ButtonScale,-170,-1)));
			}

			// Move Buttons preperation
			const float NormalScale = 1.25f;
			const float LargeScale = 1.55f;
			const float SmallScale = 0.95f;
			
			float ButtonFaceScale = NormalScale;
			float NormalFaceScale = 1f;
			if( CompassSize == 0 )
			{
				NormalFaceScale = 1.25f;
				ButtonFaceScale = NormalScale;
			}
			if( CompassSize == 1 )
			{
				NormalFaceScale = 1.55f;
				ButtonFaceScale = LargeScale;
			}
			if( CompassSize == 2 )
			{
				NormalFaceScale = 1.0f;
				ButtonFaceScale = SmallScale;
			}
			
		
			if( Rules.IsSmallFormFactor() )
			{
				NormalFaceScale += 0.15f;
			}
			
			// Close Hand
			float Pos1 = -28 * ButtonFaceScale;
 			float Pos2 = 28 * ButtonFaceScale;
			
			// Middle Hand
 			float Pos3 = +43 * ButtonFaceScale;
			float Pos4 = +56 * ButtonFaceScale;

			// Calculate Orthographic Size
			float camera_height = ViewManager.Manager.Camera.GetComponent<Camera>().orthographicSize*2;
			float camera_width = camera_height * Screen.width / Screen.height;
			
			if( CompassSize == 3 || CompassSize == 4 || CompassSize == 5 ) // Off-screen
			{
				Pos1 += 10000f;
			}
			else if( Rules.GetHandedness() == "Left" )
			{
				Pos1 -= camera_width - 300 * ButtonFaceScale;
			}
 			
			float MoveSize = 121;
			// 4 Direction Hand
			AddControl("MoveNW", new ViewImage("AdventureUIAtlas1,directions_circle", exPlane.Anchor.MidCenter, ViewControlAnchor.BotRight, new Vector3( -MoveSize * ButtonFaceScale + Pos1, MoveSize * ButtonFaceScale + Pos2,0)));
 			AddControl("MoveNE", new ViewImage("AdventureUIAtlas1,directions_circle", exPlane.Anchor.MidCenter, ViewControlAnchor.BotRight, new Vector3(Pos1, MoveSize * ButtonFaceScale + Pos2,0) ));
	 		(this["MoveNE"] as ViewImage).Elements["ButtonFace"].GetComponent<exSprite>().HFlip();
	 		AddControl("MoveSW", new ViewImage("AdventureUIAtlas1,directions_circle", exPlane.Anchor.MidCenter, ViewControlAnchor.BotRight, new Vector3( -MoveSize * ButtonFaceScale + Pos1,Pos2,0) ));
	 		(this["MoveSW"] as ViewImage).Elements["ButtonFace"].GetComponent<exSprite>().VFlip();
	 		AddControl("MoveSE", new ViewImage("AdventureUIAtlas1,directions_circle", exPlane.Anchor.MidCenter, ViewControlAnchor.BotRight,  new Vector3( Pos1 ,Pos2,0) ));
	 		(this["MoveSE"] as ViewImage).Elements["ButtonFace"].GetComponent<exSprite>().HFlip();
	 		(this["MoveSE"] as ViewImage).Elements["ButtonFace"].GetComponent<exSprite>().VFlip();
			
	 		(this["MoveNW"] as ViewImage).SetScale( ButtonFaceScale, ButtonFaceScale );
	 		(this["MoveNE"] as ViewImage).SetScale( ButtonFaceScale, ButtonFaceScale );
	 		(this["MoveSW"] as ViewImage).SetScale( ButtonFaceScale, ButtonFaceScale );
	 		(this["MoveSE"] as ViewImage).SetScale( ButtonFaceScale, ButtonFaceScale );
			
			float Inset = 0.92f;
			
			AddControl("Wait", new ButtonControl("AdventureUIAtlas1,button_wait", ViewControlAnchor.BotRight, new Vector3(-MoveSize * ButtonFaceScale + Pos1 + 22.5f,MoveSize * ButtonFaceScale + Pos2 - 33.5f,-1),"DownCommand-CommandWait"));
	 		this["Wait"].Elements["ButtonFace"].GetComponent<exSprite>().anchor = exPlane.Anchor.MidCenter;
	 		(this["Wait"].Elements["ButtonFace"].GetComponent<exSprite>()).ppfScale = new Vector2(NormalFaceScale,NormalFaceScale);
	 		this["Wait"].AddControllerHotkey("Wait");
	 		
			AddControl("ArrowN1", new ButtonControl("AdventureUIAtlas1,directions_arrow", ViewControlAnchor.BotRight, new Vector3(-MoveSize * ButtonFaceScale, MoveSize * ButtonFaceScale + MoveSize * ButtonFaceScale * 0.15f,-3),"DownCommand-CommandMoveN"));
	 		AddControl("ArrowN1Glow", new ViewImage("AdventureUIAtlas1,arrow_glow", exPlane.Anchor.MidCenter, ViewControlAnchor.BotRight, new Vector3(-MoveSize * ButtonFaceScale, MoveSize * ButtonFaceScale + MoveSize * ButtonFaceScale * 0.15f,-2) ));
	 		this["ArrowN1"].Elements["ButtonFace"].transform.parent = this["Wait"].Elements["ButtonFace"].transform;
	 		this["ArrowN1"].Elements["ButtonFace"].transform.localPosition = new Vector3(0f, MoveSize * ButtonFaceScale * Inset, -1f);
	 		(this["ArrowN1"] as ButtonControl).SetScale( ButtonFaceScale, ButtonFaceScale );
	 	 	this["ArrowN1Glow"].Elements["ButtonFace"].transform.parent = this["Wait"].Elements["ButtonFace"].transform;
	 		this["ArrowN1Glow"].Elements["ButtonFace"].transform.localPosition = new Vector3(0f, MoveSize * ButtonFaceScale * Inset, -1f);
	 		(this["ArrowN1Glow"] as ViewImage).SetScale( ButtonFaceScale, ButtonFaceScale );
	 		
	 		AddControl("ArrowS1", new ButtonControl("AdventureUIAtlas1,directions_arrow", ViewControlAnchor.BotRight, new Vector3(-MoveSize * ButtonFaceScale,MoveSize * ButtonFaceScale,-3),"DownCommand-CommandMoveS"));
	 		AddControl("ArrowS1Glow", new ViewImage("AdventureUIAtlas1,arrow_glow", exPlane.Anchor.MidCenter, ViewControlAnchor.BotRight, new Vector3(-MoveSize * ButtonFaceScale,MoveSize * ButtonFaceScale,-2) ));
	 		this["ArrowS1"].Elements["ButtonFace"].transform.parent = this["Wait"].Elements["ButtonFace"].transform;
	 		this["ArrowS1"].Elements["ButtonFace"].transform.localPosition = new Vector3(0f, -MoveSize * ButtonFaceScale * Inset, -1f);
	 		(this["ArrowS1"] as ButtonControl).SetScale( ButtonFaceScale, ButtonFaceScale );
	 		(this["ArrowS1"] as ButtonControl).Elements["ButtonFace"].GetComponent<exSprite>().anchor = exPlane.Anchor.MidCenter;
	 		(this["ArrowS1"] as ButtonControl).Elements["ButtonFace"].transform.localRotation = Quaternion.Euler( 0,0,180 );
	 		this["ArrowS1Glow"].Elements["ButtonFace"].transform.parent = this["Wait"].Elements["ButtonFace"].transform;
	 		this["ArrowS1Glow"].Elements["ButtonFace"].transform.localPosition = new Vector3(0f, -MoveSize * ButtonFaceScale * Inset, -1f);
	 		(this["ArrowS1Glow"] as ViewImage).SetScale( ButtonFaceScale, ButtonFaceScale );
	 		(this["ArrowS1Glow"] as ViewImage).Elements["ButtonFace"].GetComponent<exSprite>().anchor = exPlane.Anchor.MidCenter;
	 		(this["ArrowS1Glow"] as ViewImage).Elements["ButtonFace"].transform.localRotation = Quaternion.Euler( 0,0,180 );
	 		
	 		AddControl("ArrowW1", new ButtonControl("AdventureUIAtlas1,directions_arrow", ViewControlAnchor.BotRight, new Vector3(-MoveSize * 1.8f * ButtonFaceScale + Pos1 ,MoveSize * ButtonFaceScale + Pos2,-3),"DownCommand-CommandMoveW"));
	 		AddControl("ArrowW1Glow", new ViewImage("AdventureUIAtlas1,arrow_glow", exPlane.Anchor.MidCenter, ViewControlAnchor.BotRight, new Vector3(-MoveSize * 1.8f * ButtonFaceScale + Pos1,MoveSize * ButtonFaceScale + Pos2,-2) ));
	 		this["ArrowW1"].Elements["ButtonFace"].transform.parent = this["Wait"].Elements["ButtonFace"].transform;
	 		this["ArrowW1"].Elements["ButtonFace"].transform.localPosition = new Vector3(-MoveSize * ButtonFaceScale * Inset, 0f, -1f);
	 		(this["ArrowW1"] as ButtonControl).SetScale( ButtonFaceScale, ButtonFaceScale );
	 		(this["ArrowW1"] as ButtonControl).Elements["ButtonFace"].GetComponent<exSprite>().HFlip();
	 		(this["ArrowW1"] as ButtonControl).Elements["ButtonFace"].GetComponent<exSprite>().anchor = exPlane.Anchor.MidCenter;
	 		(this["ArrowW1"] as ButtonControl).Elements["ButtonFace"].transform.localRotation = Quaternion.Euler( 0,0,90 );
	 		this["ArrowW1Glow"].Elements["ButtonFace"].transform.parent = this["Wait"].Elements["ButtonFace"].transform;
	 		this["ArrowW1Glow"].Elements["ButtonFace"].transform.localPosition = new Vector3(-MoveSize * ButtonFaceScale * Inset, 0f, -1f);
	 		(this["ArrowW1Glow"] as ViewImage).SetScale( ButtonFaceScale, ButtonFaceScale );
	 		(this["ArrowW1Glow"] as ViewImage).Elements["ButtonFace"].GetComponent<exSprite>().HFlip();
	 		(this["ArrowW1Glow"] as ViewImage).Elements["ButtonFace"].GetComponent<exSprite>().anchor = exPlane.Anchor.MidCenter;
	 		(this["ArrowW1Glow"] as ViewImage).Elements["ButtonFace"].transform.localRotation = Quaternion.Euler( 0,0,90 );
	 
	 		AddControl("ArrowE1", new ButtonControl("AdventureUIAtlas1,directions_arrow", ViewControlAnchor.BotRight, new Vector3(Pos1 + MoveSize * ButtonFaceScale * 0.15f, MoveSize * ButtonFaceScale + Pos2,-3),"DownCommand-CommandMoveE"));
	 		AddControl("ArrowE1Glow", new ViewImage("AdventureUIAtlas1,arrow_glow", exPlane.Anchor.MidCenter, ViewControlAnchor.BotRight, new Vector3(Pos1 + MoveSize * ButtonFaceScale * 0.15f,MoveSize * ButtonFaceScale + Pos2,-2) ));
	 		this["ArrowE1"].Elements["ButtonFace"].transform.parent = this["Wait"].Elements["ButtonFace"].transform;
	 		this["ArrowE1"].Elements["ButtonFace"].transform.localPosition = new Vector3(MoveSize * ButtonFaceScale * Inset, 0f, -1f);
	 		(this["ArrowE1"] as ButtonControl).SetScale( ButtonFaceScale, ButtonFaceScale );
	 		(this["ArrowE1"] as ButtonControl).Elements["ButtonFace"].GetComponent<exSprite>().HFlip();
	 		(this["ArrowE1"] as ButtonControl).Elements["ButtonFace"].GetComponent<exSprite>().VFlip();
	 		(this["ArrowE1"] as ButtonControl).Elements["ButtonFace"].GetComponent<exSprite>().anchor = exPlane.Anchor.MidCenter;
	 		(this["ArrowE1"] as ButtonControl).Elements["ButtonFace"].transform.localRotation = Quaternion.Euler( 0,0,90 );
	 		this["ArrowE1Glow"].Elements["ButtonFace"].transform.parent = this["Wait"].Elements["ButtonFace"].transform;
	 		this["ArrowE1Glow"].Elements["ButtonFace"].transform.localPosition = new Vector3(MoveSize * ButtonFaceScale * Inset, 0f, -1f);
	 		(this["ArrowE1Glow"] as ViewImage).SetScale( ButtonFaceScale, ButtonFaceScale );
	 		(this["ArrowE1Glow"] as ViewImage).Elements["ButtonFace"].GetComponent<exSprite>().HFlip();
	 		(this["ArrowE1Glow"] as ViewImage).Elements["ButtonFace"].GetComponent<exSprite>().VFlip();
	 		(this["ArrowE1Glow"] as ViewImage).Elements["ButtonFace"].GetComponent<exSprite>().anchor = exPlane.Anchor.MidCenter;
	 		(this["ArrowE1Glow"] as ViewImage).Elements["ButtonFace"].transform.localRotation = Quaternion.Euler( 0,0,90 );
			
			// For Tutorial 1
			this["ArrowN1Glow"].Elements["ButtonFace"].tag = "nouitween";
			this["ArrowS1Glow"].Elements["ButtonFace"].tag = "nouitween";
			this["ArrowE1Glow"].Elements["ButtonFace"].tag = "nouitween";
			this["ArrowW1Glow"].Elements["ButtonFace"].tag = "nouitween";
			
			// Menu & Rest Buttons
			
			AddControl("System", new ButtonControl("AdventureUIAtlas1,button_menu", ViewControlAnchor.TopLeft, new Vector3(0f,0f,-5),"Command-CommandSystem"));

	 		// XP Display in upper left corner
	 		AddControl("Extender1", new ViewImage("AdventureUIAtlas1,top_bar_generic_tile", exPlane.Anchor.MidCenter, ViewControlAnchor.TopLeft, new Vector3(0f, 7f,-3f),false,1.0f));
			(this["Extender1"] as ViewImage).Sprite.customSize = true;
			(this["Extender1"] as ViewImage).Sprite.width = 160f;
	 		this["Extender1"].Width = 160f;
	 		
			AddControl("XPGoldBar", new ViewImage("AdventureUIAtlas1,top_bar_left_corner", ViewControlAnchor.TopLeft, new Vector3(150, 5, -250)));
	 		AddControl("XPBar", new XPControl(160 + this["XPGoldBar"].Width - 120, 302, 120 ));
	 			 		
			AddControl("LevelTicker", new ViewLabel("Lvl. 1", ViewLabelSize.Small, ViewControlAnchor.TopRight, new Vector3(-280,-35,-250)));
			(this["LevelTicker"] as ViewLabel).Font.useOutline = false;
	 		(this["LevelTicker"] as ViewLabel).Font.useOutline = false;
	 		(this["LevelTicker"] as ViewLabel).Font.textAlign = exSpriteFont.TextAlign.Right;

			// Display Damage
			AddControl("DamageSword", new ViewImage("AdventureUIAtlas1,menu_icon_sword", ViewControlAnchor.TopLeft, new Vector3(350,-50,-451)));
			(this["DamageSword"] as ViewImage).SetScale( 0.7f, 0.7f );
			AddControl("DamageTicker", new ViewLabel("1-1", ViewLabelSize.Small, ViewControlAnchor.TopLeft,new Vector3(380,-55,-450)));
	 		(this["DamageTicker"] as ViewLabel).Font.useOutline = false;
	 		(this["DamageTicker"] as ViewLabel).Font.useOutline = false;
			(this["DamageTicker"] as ViewLabel).Font.textAlign = exSpriteFont.TextAlign.Left;
	 		
			AddControl("GoldCount", new ViewAdventureResource("Gold", ViewControlAnchor.TopLeft, new Vector3(250f,-75f,-250f), false));


			// X buttons Extender
			AddControl("Extender4", new ViewImage("AdventureUIAtlas1,top_bar_right-corner", exPlane.Anchor.MidLeft, ViewControlAnchor.TopRight, new Vector3(-279, 0,0),false,1.0f));

		 	// Level Up
			float LevelupScale = 1f;
			AddControl("LevelUp", new ViewAnimationButton("level up/level up", ViewControlAnchor.BotCenter, new Vector3(0f,116f,-1000f), "Level Up", (int)(200f*LevelupScale), (int)(100f*LevelupScale), "Command-LevelUp", LevelupScale));
			this["LevelUp"].bHidden = true;
	 		
	 		string LevelupLetter = null;
	 		LevelupLetter = InputManager.GetControllerSpriteForInput("Level Up");

	 		if(string.IsNullOrEmpty(LevelupLetter))
	 		{
	 			LevelupLetter = "BaseAtlas1,Blank";
	 		}
	 		
	 		AddControl("LevelUpButton", new ViewImage( LevelupLetter, ViewControlAnchor.BotCenter, new Vector3(0f,10f,0f) ));
	 		this["LevelUpButton"].bHidden = true;
	 		
	 		// Health & Stamina
	 		AddControl("Health", new HealthControl(ViewControlAnchor.TopRight, new Vector3(0,0,0)));

			for(int i = 0; i < 5; i++)
			{
	 			AddControl("Stamina" + i, new ViewImage("AdventureUIAtlas1,top_bar_stamina_tile_full", exPlane.Anchor.MidCenter, ViewControlAnchor.TopRight, new Vector3(i * -51,-51,-3)));
	 			AddControl("StaminaPulse" + i, new ViewImage("AdventureUIAtlas1,menu_icon_stamina_bright", exPlane.Anchor.MidCenter, ViewControlAnchor.TopRight, new Vector3(i * -51-3,-55,-5)));
	 			(this["StaminaPulse" + i] as ViewImage).Sprite.color = new Color(0,0,0,0);
			}
	 
	 		this["ArrowN1"].Elements["ButtonFace"].GetComponent<exCollisionHelper>().Scale = 2;
	 		this["ArrowS1"].Elements["ButtonFace"].GetComponent<exCollisionHelper>().Scale = 2;
	 		this["ArrowE1"].Elements["ButtonFace"].GetComponent<exCollisionHelper>().Scale = 2;
	 		this["ArrowW1"].Elements["ButtonFace"].GetComponent<exCollisionHelper>().Scale = 2;
			
			UpdateAbilityControls();
			SetItem(AdventureController.Controller._ItemSlot);
		}
		
		public void GlowDirection(string Direction)
		{
			if( _GlowDirection == Direction )
				return;
			
			if( !string.IsNullOrEmpty(_GlowDirection) )
			{
				Controls["Arrow" + _GlowDirection + "1Glow"].Elements["ButtonFace"].GetComponent<exSprite>().color = new Color(1,1,1,0);
			}
			
			_GlowDirection = Direction;
		}
		
		public override void LeaveView()
		{
			Tutorial1Manager.DestroyTutorialArrow("ConsumableTutorialArrow");
		}
		
		public void UpdateDamageTicker()
		{
			LastLowDamage = AdventureController.Controller.GetDisplayLowerDamage();
							
			LastHighDamage = AdventureController.Controller.GetDisplayUpperDamage();
			string DamagePhrase = LastLowDamage + "-" + LastHighDamage;
			
			if( DamagePhrase.Length > 3 )
			{
				(this["DamageTicker"] as ViewLabel).Font.ppfScale = new Vector2(0.7f,0.7f);
				this["DamageTicker"].Offset = new Vector3(375f,-60f,-450);
			}
			else
			{
				(this["DamageTicker"] as ViewLabel).Font.ppfScale = new Vector2(1,1);
				this["DamageTicker"].Offset = new Vector3(380f,-55f,-450);
			}
			
			(this["DamageTicker"] as ViewLabel).Text = DamagePhrase;
			InternalLayout(false);
		}
		
		public override void OnRecreate()
		{
			UpdateDamageTicker();
		}
						
		public void OnHover()
		{
		}

		public void CancelHover()
		{
		}
				
		public override void Update()
		{
			// Handle Mouse Input (right click inspects first because nothing else checks)
      		if (Input.mousePresent && !bDragLooking && Input.GetMouseButtonDown(1))
			 {
				if( bTapLooking == true )
				{
					bTapLooking = false;
					
					CloseLookingGlass();
				}
				else
				{
					bTapLooking = true;
					
					LookAt(Input.mousePosition);
				}
				
				return;
			 }
			
			
			// Level Counter
			if( LastLevel != AdventureController.Controller.Level )
			{
				LastLevel = AdventureController.Controller.Level;

				(this["LevelTicker"] as ViewLabel).Text = "lvl " + AdventureController.Controller.Level;
				InternalLayout(false);
			}
			
			// Damage Counter
			if( LastLowDamage != AdventureController.Controller.GetDisplayLowerDamage() 
			||  LastHighDamage != AdventureController.Controller.GetDisplayUpperDamage() )
			{
				UpdateDamageTicker();
			}
			
			// Level Ups
			if( AdventureController.Controller.UpgradePoints > 0 )
			{
				this["LevelUp"].bHidden = false;
				this["LevelUpButton"].bHidden = false;
			}
			else
			{
						
				this["LevelUp"].bHidden = true;
				this["LevelUpButton"].bHidden = true;
			}
			
			// Tutorial 1 arrows
        	if (!string.IsNullOrEmpty(_GlowDirection))
			{
				if( ViewManager.Manager.CurrentView == this )
				{
					if( !Controls["Arrow" + _GlowDirection + "1Glow"].bHidden )
					{
						Controls["Arrow" + _GlowDirection + "1Glow"].Elements["ButtonFace"].GetComponent<exSprite>().color = new Color(1,1,1, Mathf.Sin(2 * (Time.timeSinceLevelLoad % 1) * Mathf.PI));
					}
				}
				else
				{
					Controls["Arrow" + _GlowDirection + "1Glow"].Elements["ButtonFace"].GetComponent<exSprite>().color = new Color(1,1,1,0);
				}
			}
			
			if( InputManager.GetInputDown("System") )
				ViewManager.Manager.SetView("System");
			
			if( InputManager.GetInputDown("Use Item") )
				ViewManager.Manager.FireCommand("Item");

			base.Update ();
		}
		
		public void SetItem(string Item)
		{
			if(string.IsNullOrEmpty(Item))
			{
				UnityEngine.Object.Destroy(this["ItemButton"]["Item"].Elements["ButtonFace"]);
				this["ItemButton"]["Item"].Elements["ButtonFace"] = SpriteManager.Instance.CreateCollidableSprite("BaseAtlas1,Blank",exPlane.Anchor.MidCenter,false);
				this["ItemButton"]["Item"].Elements["ButtonFace"].name = (this["ItemButton"]["Item"] as ButtonControl).Command;
				(this["ItemButton"]["Item"]["ItemText"] as ViewLabel).Text = string.Empty;
				this["ItemButton"].bHidden = true;
			}
			else
			{
				this["ItemButton"].bHidden = false;
				
				UnityEngine.Object.Destroy(this["ItemButton"]["Item"].Elements["ButtonFace"]);
				this["ItemButton"]["Item"].Elements["ButtonFace"] = SpriteManager.Instance.CreateCollidableSprite(ActorFactory.Factory.Blueprints[Item].GetTag("Image",string.Empty),exPlane.Anchor.MidCenter,false);
				this["ItemButton"]["Item"].Elements["ButtonFace"].name = (this["ItemButton"]["Item"] as ButtonControl).Command;
				this["ItemButton"]["Item"].Elements["ButtonFace"].transform.localScale = new Vector3(0.5f,0.5f,1f);
				
				var ItemDisplayName = ActorFactory.Factory.Blueprints[Item].GetTag("DisplayName",string.Empty);
				
				if(ItemDisplayName == null)
					ItemDisplayName = string.Empty;
					
				if( AdventureController.Controller.UsesLeft > 1 )
				{
					(this["ItemButton"]["Item"]["ItemText"] as ViewLabel).Text = ItemDisplayName + " (" + AdventureController.Controller.UsesLeft + " sips)";
				} else {
					(this["ItemButton"]["Item"]["ItemText"] as ViewLabel).Text = ItemDisplayName;
				}
				this["ItemButton"]["Item"].InternalLayout();
			}
			
			InternalLayout(false);
		}
		
		Camera _UICamera;
		Camera UICamera
		{
			get
			{
				if( _UICamera == null )
				{
					_UICamera = GameObject.Find("_UICamera").GetComponent<Camera>();
				}
				return _UICamera;
			}
		}

		Camera _MainCamera;
		Camera MainCamera
		{
			get
			{
				if( _MainCamera == null )
				{
					_MainCamera = GameObject.Find("Main Camera").GetComponent<Camera>();
				}
				return _MainCamera;
			}
		}
		
		
		GameObject LookingGlass;
		public Cell LookAtCell = null;
		public Actor LookingAt = null;
		
		public void CloseLookingGlass()
		{
			LookingAt = null;
			LookingAtCell = null;
			
			if( LookingGlass != null )
			{
				GameObject.Destroy(LookingGlass);
				LookingGlass = null;
			}
			CloseDetails();
		}
		
		public void MoveDetails( Vector3 Pos, string Text, string Title )
		{
		 	CurrentLookPos = Pos;

		 	var camera_height = ViewManager.Manager.Camera.GetComponent<Camera>().orthographicSize*2;
			var camera_width = camera_height * Screen.width / Screen.height;
			
			float row_height = camera_height / 2 - 50;
			float MaxTextWidth = camera_width / 2 - 50;
			
			// Tiny full-width box for tiny screens
			if( Rules.IsSmallFormFactor() )
			{
				MaxTextWidth = camera_width / 2;
			}
			if( !HasChild("LookDetails") )
			{
			 	AddControl("LookDetails",new ImagePanelControl("GenericDialog",ViewControlAnchor.BotLeft,Pos,"LookDetailsPane",MaxTextWidth,row_height));
			 	
			 	if( Rules.IsSmallFormFactor() )
			 	{
			 		this["LookDetails"].AddChild("Title", new ViewLabel(string.Empty, ViewLabelSize.Medium, ViewControlAnchor.TopCenter,new Vector3(0,-25,-1)) );
			 		(this["LookDetails"]["Title"] as ViewLabel).SetBrown();
			 		this["LookDetails"].AddChild("Text", new ViewLabel("Test", ViewLabelSize.Medium, ViewControlAnchor.TopLeft,new Vector3(25,-95,-1)) );
			 		this["LookDetails"].Enable();
			 	}
			 	else
			 	{
			 		this["LookDetails"].AddChild("Title", new ViewLabel(string.Empty, ViewLabelSize.Small, ViewControlAnchor.TopCenter,new Vector3(0,-25,-1)) );
			 		(this["LookDetails"]["Title"] as ViewLabel).SetBrown();
			 		
			 		this["LookDetails"].AddChild("Text", new ViewLabel("Test", ViewLabelSize.Small, ViewControlAnchor.TopLeft,new Vector3(25,-95,-1)) );
			 		this["LookDetails"].Enable();
			 	}
			}
			
			(this["LookDetails"]["Title"] as ViewLabel).Text = ViewChat.ClipText(Title, (this["LookDetails"]["Title"] as ViewLabel).Font, MaxTextWidth - 40,true);
			(this["LookDetails"]["Text"] as ViewLabel).Font.lineSpacing = 10;
			(this["LookDetails"]["Text"] as ViewLabel).Text = ViewChat.ClipText(Text, (this["LookDetails"]["Text"] as ViewLabel).Font, MaxTextWidth - 40, true);
			this["LookDetails"].Anchor = ViewControlAnchor.BotLeft;
		 	this["LookDetails"].Offset = new Vector3(Pos.x,Pos.y,-1500);
		 	
		 	exSpriteBorder Border = this["LookDetails"].Elements["Image"].GetComponent<exSpriteBorder>();
		 	
		 	Rect BoundingRect = (this["LookDetails"]["Text"] as ViewLabel).Font.boundingRect;
		 	Border.height = BoundingRect.height + 120;
		 	
		 	this["LookDetails"].Height = this["LookDetails"].Elements["Image"].GetComponent<exSpriteBorder>().height;
		 	
		 	float View_y_offset = 0;
		 	if( this["LookDetails"].Height > row_height )
		 	{
		 		View_y_offset = row_height - this["LookDetails"].Height;
		 	}
		 	
		 	if( Pos.y + View_y_offset < 0 )
		 	{
		 		View_y_offset += -(Pos.y + View_y_offset);
		 	}
		 	
		 	if( Pos.x < camera_width / 2 )
		 	{
		 		if( Pos.y < camera_height / 2 )
		 		{
				 	this["LookDetails"].Offset += new Vector3(0,View_y_offset,0);
				}
				else
				{
				 	this["LookDetails"].Offset += new Vector3(0,- this["LookDetails"].Height - View_y_offset,0);
				}
			}
			else
			{
				if( Pos.y < camera_height / 2 )
				{
				 	this["LookDetails"].Offset += new Vector3(- MaxTextWidth,View_y_offset,0);
		 		}
		 		else
		 		{
				 	this["LookDetails"].Offset += new Vector3(- MaxTextWidth,- this["LookDetails"].Height - View_y_offset ,0);
		 		}
		 	}
		 	InternalLayout(false);
		}
		
		public Vector3 CurrentLookPos = new Vector3();
		public void CloseDetails()
		{
			if( HasChild("LookDetails") )
			{
				this["LookDetails"].Clear();
				Panel.Controls.Remove("LookDetails");
			}
		}
		
		public string Details = string.Empty;
		public Vector2 LastPos = new Vector2(0,0);
		public void LookAt(Vector2 FingerPos, bool bLookEmpty = true)
		{
			LastPos = FingerPos;
			
			// Show details
			string Title = string.Empty;
			
			bool bIsPop = false;
			string committed_string = string.Empty;
		
			Vector3 WorldPos = UICamera.GetComponent<Camera>().ScreenToWorldPoint(FingerPos);
			RaycastHit[] hits = Physics.RaycastAll(new Vector3(WorldPos.x,WorldPos.y,-10000),new Vector3(0,0,1));
			foreach ( RaycastHit hit in hits )
			{
				if( hit.collider.name.Contains("Command-Item") )
				{
					bIsPop = true;
					if( !string.IsNullOrEmpty(AdventureController.Controller.ItemSlot) )
					{
						Details = ActorFactory.Factory.Blueprints[AdventureController.Controller.ItemSlot].GetTag("Text",string.Empty);
						Title = ActorFactory.Factory.Blueprints[AdventureController.Controller.ItemSlot].GetTag("DisplayName",string.Empty);
						LookingAt = null;
					}
					break;
				}
				
				
				committed_string = committed_string + hit.collider.name + ",";
				if( hit.collider.name.Contains("Ability_") )
				{
					bLookedAtAbility = true;
					bIsPop = true;
					
					string[] Split = hit.collider.name.Split('_');
					string Ability = Split[Split.Length - 1];
					string TextStr = AdventureController.Controller.PlayerClass.AbilitiesByCommand[Ability].GetID();

					if( string.IsNullOrEmpty(TextStr) )
					{
						Details = "Deals base damage to an enemy next to you.";
						Title = "Melee Attack";
						LookingAt = null;
					}
					else
					{
						if( AdventureController.Controller.PlayerClass.AbilitiesByCommand.ContainsKey(Ability.Replace("Ability_","")) )
						{
							StringBuilder FullDetails = new StringBuilder();
							string[] Levels = AdventureController.Controller.PlayerClass.AbilitiesByCommand[Ability.Replace("Ability_","")].GetLevelTextLines();
							
							int Idx = 1;
							
							foreach( string Line in Levels )
							{
								FullDetails.Append(Idx.ToString());
								FullDetails.Append(": ");
								FullDetails.Append(Line);
								FullDetails.Append("\n");
								Idx++;
							}
							
							if( Idx > 1 )
								FullDetails.Append("\n");
							
							FullDetails.Append(AdventureController.Controller.PlayerClass.AbilitiesByCommand[Ability.Replace("Ability_","")].GetDescription());
						
							Details = FullDetails.ToString();
							Title = AdventureController.Controller.PlayerClass.AbilitiesByCommand[Ability.Replace("Ability_","")].GetName();
							LookingAt = null;
						}
					}
					break;
				}
			}
			
			if( !bIsPop )
			{
				Vector3 MainWorldPos = MainCamera.GetComponent<Camera>().ScreenToWorldPoint(FingerPos);
				hits = Physics.RaycastAll(new Vector3(MainWorldPos.x,MainWorldPos.y,-10000),new Vector3(0,0,1));
				
				foreach( RaycastHit hit in hits)
				{
					committed_string = committed_string + hit.collider.name + ",";
					
					if( hit.collider.name.Contains("Tile_") )
					{
						string[] coordinate = hit.collider.name.Split('_')[1].Split(',');
						int x = Convert.ToInt32(coordinate[0]);
						int y = Convert.ToInt32(coordinate[1]);
						
						float next_z = 999999f;
						
						
						foreach( Actor actor in AdventureController.Controller.CurrentMap.GetCell(x,y).Actors )
						{
							if( actor.Visible )
							{
								if( actor.GetBlueprint().HasTag("Look") )
								{
									if( actor.WorldPosition.z < next_z )
									{
										if( actor.HasPart("Combat") )
										{
											next_z = -1;
										}
										Details = actor.GetBlueprint().Tags["Look"];
										Title = actor.DisplayName;
										bIsPop = true;
						
										LookingAt = actor;
									}
								}
							}
						}
					}
				}
			}
			
			var camera_height = ViewManager.Manager.Camera.GetComponent<Camera>().orthographicSize*2;
			var camera_width = camera_height * Screen.width / Screen.height;
			
			if( ((Details != string.Empty) && bIsPop) || bLookEmpty )
			{
				if( LookingGlass == null )
				{
					LookingGlass = SpriteManager.Instance.CreateReusableSprite("BaseAtlas1,investigate_icon");
					LookingGlass.GetComponent<exSprite>().anchor = exPlane.Anchor.MidCenter;
					LookingGlass.GetComponent<exSprite>().Commit();
				}
				
				LookPosition = UICamera.ScreenToWorldPoint(new Vector3(FingerPos.x,FingerPos.y,0));
				LookingGlass.transform.position = LookPosition + new Vector3(0,0,9500);
			}
			
			if( Details == string.Empty || !bIsPop )
			{
				CloseDetails();
			}
			else
			{
			 	MoveDetails(LookPosition - UICamera.transform.position + new Vector3(camera_width/2,camera_height/2),Details,Title);
			}
		}

		Vector3 LookPosition = new Vector3();
		public static bool bLookedAtAbility = false;
		
		
		bool _bTapLooking = false;
		bool _bDragLooking = false;
		
		public override bool AnyKeyDown()
		{
			if( InputManager.GetKeyDown(KeyCode.Escape) )
			{
				if( bTapLooking == true )
				{
					bTapLooking = false;
					
					CloseLookingGlass();
					return false;
				}
				
				Manager.FireCommand("Command-CommandSystem");
				return true;
			}
			
			if( InputManager.GetKeyDown(KeyCode.F2) && Input.GetKey(KeyCode.RightAlt) )
			{
				ViewManager.Manager.SetView("Debug");
				return true;
			}
			
			if( InputManager.GetInputDown("Inventory") )
			{
				Manager.FireCommand("Inventory");
				return true;
			}
			
			if( InputManager.GetInputDown("Look") )
			{
				if( bTapLooking == false )
				{
					Cell EastCell = AdventureController.Controller.Player.CurrentCell.GetCellFromDirection("E") ?? AdventureController.Controller.Player.CurrentCell;
					Vector2 FingerPos = MainCamera.GetComponent<Camera>().WorldToScreenPoint(EastCell.Center);
					LookingAtCell = EastCell;
					bTapLooking = true; LookAt(FingerPos);
				
				}
				else
				{
					bTapLooking = false;
					
					CloseLookingGlass();
				}
				return true;
			}
			
			if( InputManager.GetInputDown("Level Up") )
			{
				if( AdventureController.Controller.UpgradePoints > 0 )
				{
					Manager.FireCommand("LevelUp");
				}
				
				return true;
			}
			
			return false;
		}
		
		public bool bTapLooking
		{
			get
			{
				return _bTapLooking;
			}
			set
			{
				_bTapLooking = value;
				if( value )
				{
					(this["Look"] as ButtonControl).Image = "BaseAtlas1,button_investigate_selected";
				}
				else
				{
					(this["Look"] as ButtonControl).Image = "AdventureUIAtlas1,button_investigate";
				}
			}
		}
		
		public bool bDragLooking
		{
			get
			{
				return _bDragLooking;
			}
			set
			{
				_bDragLooking = value;
				if( value )
				{
					(this["Look"] as ButtonControl).Sprite.color = new Color(0,0,0,0);
				}
				else
				{
					(this["Look"] as ButtonControl).Sprite.color = new Color(1,1,1,1);
				}
			}
		}

		public override bool OnDragBegin(Vector2 FingerPos)
		{
			if( !bDragLooking && !bTapLooking )
			{
				Vector3 WorldPos = UICamera.GetComponent<Camera>().ScreenToWorldPoint(FingerPos);
				RaycastHit[] hits = Physics.RaycastAll(new Vector3(WorldPos.x,WorldPos.y,-10000),new Vector3(0,0,1));
				foreach ( RaycastHit hit in hits )
				{
					if( hit.collider != null && hit.collider.name.Contains("Look") )
					{
						bTapLooking = false;
						bDragLooking = true;
					}
				}
				
				if( bDragLooking == true && !bTapLooking )
				{
					LookAt(FingerPos);
					return true;
				}
			}
			
			if( bTapLooking == true )
			{
				LookAt(FingerPos);
			}
		
			return base.OnDragBegin (FingerPos);
		}
		
		public override bool OnDragEnd(Vector2 FingerPos)
		{
			if( bDragLooking == true )
			{
				CloseLookingGlass();
				bDragLooking = false;
				
				return true;
			}
			return false;
		}
		
		public override bool OnDragMove(Vector2 FingerPos, Vector2 Delta)
		{
			if( bDragLooking == true || bTapLooking == true )
			{
				LookAt(FingerPos);
				
				return true;
			}
			return base.OnDragMove (FingerPos, Delta);
		}
		
		public override bool OnFingerDown(int FingerIndex, Vector2 FingerPos)
		{
			if( bTapLooking == true )
			{
				Vector3 WorldPos = UICamera.GetComponent<Camera>().ScreenToWorldPoint(FingerPos);
				RaycastHit[] hits = Physics.RaycastAll(new Vector3(WorldPos.x,WorldPos.y,-10000),new Vector3(0,0,1));
				foreach ( RaycastHit hit in hits )
				{
					if( hit.collider != null && hit.collider.name.Contains("Look") )
					{
						CloseLookingGlass();
						bTapLooking = false;
						
						return true;
					}
				}
				
				LookAt(FingerPos);
				return true;
			}
			
			return base.OnFingerDown (FingerIndex, FingerPos);
		}

		public override bool OnCommand (string Command)
		{
			if( Command.Contains("Inventory") )
			{
				ViewManager.Manager.SetView("Inventory");
				return true;
			}
			if( Command.Contains("Look") )
			{
				bTapLooking = !bTapLooking;
	
				if(bTapLooking == false)
				{
					bDragLooking = false;
					
					if( LookingGlass != null )
					{
						GameObject.Destroy(LookingGlass);
						LookingGlass = null;
					}
				}
				return true;
			}

			if( bTapLooking == true || bDragLooking == true )
			{
				if ( Command.Contains("CommandMove") )
				{
					OnMove(Command.Replace("CommandMove",string.Empty));
				}
				return true;
			}

			if( Command.Contains("Item") )
			{
				if( Rules.GetGamestateInt("ConsumableTutorial", 0) == 1 )
				{
					Tutorial1Manager.DestroyTutorialArrow("ConsumableTutorialArrow");
					Rules.SetGamestateInt("ConsumableTutorial", 2);
				}

				if(AdventureController.Controller.ItemSlot != string.Empty)
				{
					(AdventureController.Controller.Views["UseItem"] as ViewUseItem).Item = AdventureController.Controller.ItemSlot;
					(AdventureController.Controller.Views["UseItem"] as ViewUseItem).InventoryItem = true;
					AdventureController.Controller.Views.ShowViewAsPopup("UseItem");
					
					if( Rules.GetGamestateInt("ConsumableTutorial2", 0) == 0 )
					{
						Rules.SetGamestateInt("ConsumableTutorial2", 1);
					}
					
					return true;
				}
				
				return false;
			}
			
			if( Command.Contains("Tile") )
			{
				string[] split = Command.Split('_');
				string[] coordinate = split[1].Split(',');
				int x = Convert.ToInt32(coordinate[0]);
				int y = Convert.ToInt32(coordinate[1]);

				if (AdventureController.Controller.SelectedAbility != null)
				{
					return AdventureController.Controller.SelectedAbility.OnTileClicked(x, y);
				}
				
				return true;
			}
			
			if( Command.Contains("Ability_") )
			{
				AdventureController.Controller.PlayerClass.AbilitiesByCommand[Command.Replace("Ability_","")].OnClickedInternal();
				return true;
			}
			return false;
		}
	}
}
