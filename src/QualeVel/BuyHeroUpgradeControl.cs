/*
 * Builds a shop row for a numbered hero upgrade. The row has five level stars, a title, a gold
 * cost taken from a static price table indexed by the current upgrade level, and a description.
 * All of this sits on one border sized to the finished row. The constructor only stores the name,
 * text, icon, ID and placement; Create does the layout using the upgrade level read from Rules,
 * then calls the base class. Border prefabs are cached statically, and every property read returns
 * a new instance.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QualeVel 
{
	internal class BuyHeroUpgradeControl : ViewControl
	{
		private string sID;
		private string sTitle;
		private string sCost;
		private string sImage;
		
		private static GameObject _WhiteBoxPrefab = null;
		private static GameObject _Ability3BorderPrefab = null;
		private static GameObject Ability2BorderPrefab = null;
		private static GameObject Ability1BorderPrefab = null;
		private static GameObject UpgradeBorderPrefab = null;

		private string ID;
		private string Name;
		private string Text;
		private string Icon;

		private string Command = null;
		
		private Dictionary<string, exSpriteFont> ResourceTexts = new Dictionary<string, exSpriteFont>();
		private Dictionary<string, int> ResourceCosts = new Dictionary<string, int>();

		public BuyHeroUpgradeControl(
			string _Name, string _Text, string _Icon, string _ID, 
			ViewControlAnchor _Anchor, Vector3 _Offset)
		{
		    // The command string is built from the ID, and the ID is also kept for the level
		    // lookups in Create.
		    Command = "Command-AbilityClick:" + _ID;
			Anchor =  _Anchor;
			Offset = _Offset;		
			
			Name = _Name;
			Text = _Text;
			Icon = _Icon;
			ID = _ID;			
		}

		public static GameObject WhiteBoxBorder
		{
			get
			{
				if (_WhiteBoxPrefab == null)
				{
					_WhiteBoxPrefab = Resources.Load("Prefabs/WhiteBoxBorderPrefab") as GameObject;		
				}
				return GameObject.Instantiate(_WhiteBoxPrefab);			
			}
		}		
		
		public static GameObject Ability3Border
		{
			get
			{
				if (_Ability3BorderPrefab == null)
				{
					_Ability3BorderPrefab = Resources.Load("Prefabs/AbilityBorder3Prefab") as GameObject;		
				}
				return GameObject.Instantiate(_Ability3BorderPrefab);			
			}
		}

		public static GameObject Ability2Border
		{
			get
			{
				if (Ability2BorderPrefab == null)
				{
					Ability2BorderPrefab = Resources.Load("Prefabs/AbilityBorder2Prefab") as GameObject;		
				}
				return GameObject.Instantiate(Ability2BorderPrefab);			
			}
		}

		public static GameObject Ability1Border
		{
			get
			{
				if (Ability1BorderPrefab == null)
				{
					Ability1BorderPrefab = Resources.Load("Prefabs/AbilityBorder1Prefab") as GameObject;		
				}
				return GameObject.Instantiate(Ability1BorderPrefab);			
			}
		}
		
		/// <summary>
		/// Same lazy pattern as the other borders: the prefab is loaded once, and each read returns
		/// a new Instantiate clone.
		/// </summary>
		public static GameObject UpgradeBorder
		{
			get
			{
				if (UpgradeBorderPrefab == null)
				{
					UpgradeBorderPrefab = Resources.Load("Prefabs/UpgradeBorderPrefab") as GameObject;		
				}
				return GameObject.Instantiate(UpgradeBorderPrefab);			
			}
		}		

		/// <summary>
		/// Price for buying the next level, indexed by the current level: level 0 costs 750 and
		/// level 4 costs 3750. Level 5 maps to 0, and a level outside 0..5 makes the lookup throw.
		/// </summary>
		public static int[] Costs = new int[] { 750, 1500, 2250, 3000, 3750, 0 };	
				
		public override void Create()
		
		{
			float y = -83.0f;
			Height = 83.0f;
			Width = 512.0f;
	
			float x = 48.0f;
			float z = -48.0f;
			float r = 40.0f;
			// theta is π/10 (18°), so the five points lie on a 40-unit circle around (48, -48) at
			// 18°, 90°, 162°, 234° and 306°. For example, point 2 is (48, -8).
			float theta = 0.314159265f;
			
			float x1 = x + r * Mathf.Cos(1.0f * theta);
			float y1 = z + r * Mathf.Sin(1.0f * theta);

			float x2 = x + r * Mathf.Cos(5.0f * theta);
			float y2 = z + r * Mathf.Sin(5.0f * theta);

			float x3 = x + r * Mathf.Cos(9.0f * theta);
			float y3 = z + r * Mathf.Sin(9.0f * theta);
			
			float x4 = x + r * Mathf.Cos(13.0f * theta);
			float y4 = z + r * Mathf.Sin(13.0f * theta);
			
			float x5 = x + r * Mathf.Cos(17.0f * theta);
			float y5 = z + r * Mathf.Sin(17.0f * theta);

			int Level = Rules.GetUpgradeLevel(ID);
			
			AddChild("AbilityTabStarBase", new ViewImage("BaseAtlas1,Blank", 
                ViewControlAnchor.TopLeft, new Vector3(163.0f, -50.0f, -1.0f)));
            
			float AbilityX = 0.0f;
			float AbilityY = 0.0f;
			float lx2 = 38.0f;

			// Star i is full when Level > i; at level 2, stars 1 and 2 are full and 3 to 5 are
			// empty. Stars are placed 38 units apart inside the star base.
			for (int i = 0; i < 5; i ++)
			{
				this["AbilityTabStarBase"].AddChild("AbilityLevelStar" + (i + 1).ToString(), new ViewImage(
					(Level <= i ? "TownUIAtlas1,upgrade_star_empty" : "TownUIAtlas1,upgrade_star_full"), 
					exPlane.Anchor.TopLeft, ViewControlAnchor.MidLeft, new Vector3(AbilityX + lx2 * i, AbilityY, -1.0f), false));
			}
			    
			AddChild("TitleText", new ViewLabel(
				Name, ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(175.0f, -5.0f, -2.0f)));

			(this["TitleText"] as ViewLabel).SetBrown();

			if (Rules.GetUpgradeLevel(ID) <= 0)
			{			
				AddChild("BuyButton", new ButtonControl(
					"TownUIAtlas1,upgrade_buy_button", "TownUIAtlas1,upgrade_buy_button_highlight",
					ViewControlAnchor.TopLeft, new Vector3(651.0f, -0.5f, -5.0f),  
					"TapCommand{nopunch}-BuyUpgradeClicked:" + ID));
				this["BuyButton"].AddChild("Label", new ViewLabel(
					"BUY", ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(57.0f, -28.0f, -11.0f)));
	
				// The shown cost is Costs at the current level, so level 0 shows 750 gold.
				AddChild("CostIcon", new SmallViewResource("Gold", ViewControlAnchor.TopLeft, new Vector3(506.0f, -10.0f, -3.0f), System.Convert.ToInt32(Costs[Rules.GetUpgradeLevel(ID)])));
			}
			else
			{
				AddChild("BuyButton", new ButtonControl(
					"TownUIAtlas1,upgrade_buy_button", "TownUIAtlas1,upgrade_buy_button_highlight",
					ViewControlAnchor.TopLeft, new Vector3(651.0f, -0.5f, -5.0f),  
					"TapCommand{nopunch}-BuyUpgradeClicked:" + ID));
				this["BuyButton"].AddChild("Label", new ViewLabel(
					"BUY", ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(57.0f, -28.0f, -11.0f)));
	
				AddChild("CostIcon", new SmallViewResource("Gold", ViewControlAnchor.TopLeft, new Vector3(506.0f, -10.0f, -3.0f), System.Convert.ToInt32(Costs[Rules.GetUpgradeLevel(ID)])));
			}			
	
			// Small form factors use the medium text size and others the small one; either way the
			// text is clipped to 450 units using the label's font.
			if (Rules.IsSmallFormFactor())
			{
				AddChild("PowerDescription", new ViewLabel(Text, ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(175.0f, -100.0f, -3.0f)));
				(this["PowerDescription"] as ViewLabel).Text = ViewChat.ClipText(Text, (this["PowerDescription"] as ViewLabel).Font, 450.0f, false);
			}
			else
			{
				AddChild("PowerDescription", new ViewLabel(Text, ViewLabelSize.Small, ViewControlAnchor.TopLeft, new Vector3(175.0f, -100.0f, -3.0f)));
				(this["PowerDescription"] as ViewLabel).Text = ViewChat.ClipText(Text, (this["PowerDescription"] as ViewLabel).Font, 450.0f, false);
			}

			// Example with a 30-unit description: Height = 83 + 40 + 30 - 12 + 60 = 201.
			Height += 40.0f + (this["PowerDescription"] as ViewLabel).Font.boundingRect.height - 12.0f + 60.0f;
			y -= 40.0f + (this["PowerDescription"] as ViewLabel).Font.boundingRect.height - 12.0f - 12.0f;
			// The background is added after Height is final and anchored at the row's top, so it
			// spans the whole row.
			AddChild("PowerDescriptionBackground", new BorderControl(UpgradeBorder,
				ViewControlAnchor.TopLeft, new Vector3(150.0f, 0.0f, -1.0f),
				string.Empty, 506.0f, Height));

			this["PowerDescriptionBackground"].Elements["Image"].name = "!!!!BORDER";

			base.Create();
		}	
		
		/// <summary>
		/// Red when the player's resource is below the stored cost, white otherwise; with empty
		/// dictionaries nothing changes.
		/// </summary>
		public override void OnEnabled()
		{
			foreach (var ResourceName in ResourceTexts.Keys)
			{
				if (Rules.GetResource(ResourceName) < ResourceCosts[ResourceName])
				{
					ResourceTexts[ResourceName].topColor = new Color(0.8f, 0.2f, 0.2f);
					ResourceTexts[ResourceName].botColor = new Color(0.8f, 0.2f, 0.2f);
				}
				else
				{
					ResourceTexts[ResourceName].topColor = new Color(1.0f, 1.0f, 1.0f);
					ResourceTexts[ResourceName].botColor = new Color(1.0f, 1.0f, 1.0f);
				}
			}
		}	
	}
}
