/*
 * Builds one shop tile for a class ability and, below it, a row for each unlocked ability whose
 * parent is that ability. The constructor only resolves the ability and stores placement; Create
 * lays out the images, labels, buy buttons and border backgrounds, then hands off to the base
 * class. Create stacks rows downward, using a running y offset and a growing Height. The static
 * border properties share lazily loaded prefabs across all tiles. OnEnabled recolours cost texts
 * against the player's current resources.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QualeVel 
{
	internal class BuyAbilityTileControl : ViewControl
	{
		private string sID;
		private string sTitle;
		private string sCost;
		private string sImage;

		/// <summary>
		/// Prefab caches shared by every instance of this class; each is loaded from Resources on
		/// the first read of its property and then reused.
		/// </summary>
		private static GameObject _WhiteBoxPrefab = null;
		private static GameObject _Ability3BorderPrefab = null;
		private static GameObject Ability2BorderPrefab = null;
		private static GameObject Ability1BorderPrefab = null;
		
		public AbilityInfo Ability = null;

		private string Command = null;
		
		private Dictionary<string, exSpriteFont> ResourceTexts = new Dictionary<string, exSpriteFont>();
		private Dictionary<string, int> ResourceCosts = new Dictionary<string, int>();

		public BuyAbilityTileControl(
			string Class, string ID,
			ViewControlAnchor _Anchor, Vector3 _Offset)
		{
			// The ability is resolved from the class's ability table by class name and ID; the
			// command string carries the same ID after its prefix.
			Ability = ClassManager.Class[Class].Abilities[ID];
			Command = "Command-AbilityClick:" + ID;
			Anchor =  _Anchor;
			Offset = _Offset;		
		}

		public static GameObject WhiteBoxBorder
		{
			get
			{
				// Only the load is cached: every read returns a fresh Instantiate clone, so each
				// border used in Create is its own scene object.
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
		
				
		public override void Create()
		
		{
			// Collects child abilities whose Parent equals this ability's ID and that are
			// unlocked; their order follows the enumeration order of AbilityByID.Values.
			List<AbilityInfo> ChildPowers = new List<AbilityInfo>();
			
			foreach (var power in ClassManager.AbilityByID.Values)
			{
				if (power.Parent == Ability.ID)
				{
					if (ClassManager.IsAbilityUnlocked(power.ID))
					{
						ChildPowers.Add(power);		
					}
				}
			}
			

			// y is the top of the next child row, and Height is the running total that starts with
			// the 83-unit title row; Width stays fixed at 512.
			float y = -83.0f;
			Height = 83.0f;
			Width = 512.0f;
	
			AddChild("AbilityTab", new ViewImage("TownUIAtlas1,skill_bg", ViewControlAnchor.TopLeft, new Vector3(0.0f, 0.0f, 0.0f)));
			AddChild("AbilityTabButton", new ViewImage("TownUIAtlas1,buy_icon_skill_bg", ViewControlAnchor.TopLeft, new Vector3(15.0f, -15.0f, -1.0f)));

			this["AbilityTabButton"].AddChild("AbilityTabIcon", new ViewImage(Ability.Icon, exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3(0.0f, 0.0f, -1.0f)));

			// The stamina badge appears only for a non-empty value other than "0"; the value
			// itself is appended to form the sprite name.
			if (!string.IsNullOrEmpty(Ability.Stamina) && Ability.Stamina != "0")
			{
				this["AbilityTabButton"].AddChild("AbilityStaminaIcon", new ViewImage("TownUIAtlas1,buy_icon_stamina_" + Ability.Stamina, exPlane.Anchor.MidCenter, ViewControlAnchor.BotCenter, new Vector3(0.0f, 13.0f, -1.0f), false));
			}
			
			AddChild("TitleBar", new BorderControl(WhiteBoxBorder,
				ViewControlAnchor.TopLeft, new Vector3(150.0f, 0.0f, -1.0f),
				string.Empty, 506.0f, 83.0f));

			AddChild("TitleText", new ViewLabel(
				Ability.Name, ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(175.0f, -23.0f, -2.0f)));
			

			// An ability the player lacks gets a buy button whose command ends with the ability
			// ID; an owned one shows a ticked checkbox instead.
			if (!ClassManager.HasAbility(Ability.ID))
			{			
				AddChild("BuyButton", new ButtonControl(
					"TownUIAtlas1,buy_button", "TownUIAtlas1,buy_button_highlight",
					ViewControlAnchor.TopLeft, new Vector3(656.0f, 0.0f, 0.0f),  
					"TapCommand-BuyAbilityClicked:" + Ability.ID));
				this["BuyButton"].AddChild("Label", new ViewLabel(
					"BUY", ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(37.0f, -22.0f, -1.0f)));
	
				if (!string.IsNullOrEmpty(Ability.Cost))
				{
					// Cost is read as "Resource:Amount"; a cost without a colon makes index 1
					// throw, and a non-numeric amount makes Convert.ToInt32 throw.
					string[] CostParameters = Ability.Cost.Split(':');
					AddChild("CostIcon", new SmallViewResource(CostParameters[0], ViewControlAnchor.TopLeft, new Vector3(506.0f, -10.0f, -3.0f), System.Convert.ToInt32(CostParameters[1])));
				}
			}
			else
			{
				AddChild("Checkbox", new ViewImage("BaseAtlas1,checkbox", ViewControlAnchor.TopLeft, new Vector3(600.0f, -26.0f, -2.0f)));
				AddChild("Check", new ViewImage("BaseAtlas1,check", ViewControlAnchor.TopLeft, new Vector3(602.0f, -28.0f, -3.0f)));	
			}			
	
			// The text is clipped to 450 units through the label's own font, so the label must
			// exist first; backgrounds and heights then read that font's boundingRect after
			// clipping.
			AddChild("PowerDescription", new ViewLabel(Ability.Description, ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(175.0f, -90.0f, -3.0f)));

			(this["PowerDescription"] as ViewLabel).Text = ViewChat.ClipText(Ability.Description, (this["PowerDescription"] as ViewLabel).Font, 450.0f, false);

			// Ability3Border is used for whichever section comes last: here when there are no
			// children, and in the loop for the final child. Ability1Border is used for every
			// earlier section.
			if (ChildPowers.Count == 0)
			{
				AddChild("PowerDescriptionBackground", new BorderControl(Ability3Border,
					ViewControlAnchor.TopLeft, new Vector3(150.0f, -71.0f, -1.0f),
					string.Empty, 506.0f, 40.0f + (this["PowerDescription"] as ViewLabel).Font.boundingRect.height));
	
			}
			else
			{
				AddChild("PowerDescriptionBackground", new BorderControl(Ability1Border,
					ViewControlAnchor.TopLeft, new Vector3(150.0f, -71.0f, -1.0f),
					string.Empty, 506.0f, 40.0f + (this["PowerDescription"] as ViewLabel).Font.boundingRect.height));
	
			}
			
			// Example with a 30-unit description: Height = 83 + 40 + 30 - 12 = 141, and y = -83 -
			// (40 + 30 - 24) = -129, which is where the first child row starts.
			Height += 40.0f + (this["PowerDescription"] as ViewLabel).Font.boundingRect.height - 12.0f;
			y -= 40.0f + (this["PowerDescription"] as ViewLabel).Font.boundingRect.height - 12.0f - 12.0f;
	
			// Count is 1-based, so it equals ChildPowers.Count exactly on the last child.
			int Count = 1;
			foreach(var Power in ChildPowers)
			{
				// Child keys are suffixed with the child ID so several rows don't collide; the
				// description key has no colon before the ID.
				AddChild("TitleBar:" + Power.ID, new BorderControl(WhiteBoxBorder,
					ViewControlAnchor.TopLeft, new Vector3(150.0f, y, -1.0f),
					string.Empty, 506.0f, 83.0f));
	            
				AddChild("TitleText:" + Power.ID, new ViewLabel(
					Power.Name, ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(175.0f, y - 23.0f, -2.0f)));
	
				AddChild("PowerDescription" + Power.ID, new ViewLabel(Power.Description, ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(175.0f, y - 90.0f, -3.0f)));
				(this["PowerDescription" + Power.ID] as ViewLabel).Text = ViewChat.ClipText(Power.Description, (this["PowerDescription" + Power.ID] as ViewLabel).Font, 450.0f, false);
				
				if (Count == ChildPowers.Count)
				{
					AddChild("PowerDescriptionBackground:" + Power.ID, new BorderControl(Ability3Border,
						ViewControlAnchor.TopLeft, new Vector3(150.0f, y - 71.0f, -1.0f),
						string.Empty, 506.0f, 40.0f + (this["PowerDescription" + Power.ID] as ViewLabel).Font.boundingRect.height));
	
				}
				else
				{
					AddChild("PowerDescriptionBackground:" + Power.ID, new BorderControl(Ability1Border,
						ViewControlAnchor.TopLeft, new Vector3(150.0f, y - 71.0f, -1.0f),
						string.Empty, 506.0f, 40.0f + (this["PowerDescription" + Power.ID] as ViewLabel).Font.boundingRect.height));
	
				}
				
				if (!ClassManager.HasAbility(Power.ID))
				{					
					AddChild("BuyButton:" + Power.ID, new ButtonControl(
						"TownUIAtlas1,buy_button", "TownUIAtlas1,buy_button_highlight",
						ViewControlAnchor.TopLeft, new Vector3(656.0f, y, -3.0f),  
						"TapCommand-BuyAbilityClicked:" + Power.ID));
					this["BuyButton:" + Power.ID].AddChild("Label", new ViewLabel(
						"BUY", ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(37.0f, -22.0f, -1.0f)));
					
					if (!string.IsNullOrEmpty(Power.Cost))
					{
						string[] CostParameters = Power.Cost.Split(':');
						AddChild("CostIcon" + Power.ID, new SmallViewResource(CostParameters[0], ViewControlAnchor.TopLeft, new Vector3(536.0f, y - 10.0f, -3.0f), System.Convert.ToInt32(CostParameters[1])));
					}
				}
				else
				{
					AddChild("Checkbox:" + Power.ID, new ViewImage("BaseAtlas1,checkbox", ViewControlAnchor.TopLeft, new Vector3(600.0f, y - 26.0f, -2.0f)));
					AddChild("Check:" + Power.ID, new ViewImage("BaseAtlas1,check", ViewControlAnchor.TopLeft, new Vector3(602.0f, y - 28.0f, -3.0f)));	
				}
				
				// Each child adds 83 for its title row plus 40 + text height. With 30-unit text, y
				// moves from -129 to -212 and then to -270, and Height grows by 153.
				Height += 83.0f;
				y -= 83.0f;
				Height += 40.0f + (this["PowerDescription" + Power.ID] as ViewLabel).Font.boundingRect.height;
				y -= 40.0f + (this["PowerDescription" + Power.ID] as ViewLabel).Font.boundingRect.height - 12.0f;
				
				Count ++;
			}

			base.Create();
		}	
		
		public override void OnEnabled()
		{
			// Tints each tracked cost text red when the player's resource is below its cost and
			// white otherwise; every key needs a matching ResourceCosts entry, and empty
			// dictionaries leave nothing to do.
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
