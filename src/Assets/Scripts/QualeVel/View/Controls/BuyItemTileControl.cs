/*
 * Builds a flippable shop card for one item: a front face with the item art, name, gold price and
 * a buy button, and a back face with the item description. The back is parented to the front and
 * turned 180 degrees, so a single half-turn of the front (Flip, or the end of Create) swaps which
 * face shows. The constructor only stores settings and commands. Create builds every child and
 * element, so Flip, Update and Highlight rely on it having run first. Update hides the coin and
 * price whenever the back faces the camera. One layout branch, a small form factor with Scale
 * above 1, recurs throughout and swaps the bordered front for a plain image with larger fonts and
 * offsets.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace QualeVel
{
	class BuyItemTileControl : ViewControl
	{
		/// <summary>
		/// Border prefabs are loaded from Resources on first use and cached here for all tiles; the
		/// getters below hand out a new instance on every read.
		/// </summary>
		static private GameObject _WhiteItemBorderPrefab = null;
		static private GameObject _ItemBorderPrefab = null;

		public bool Flipped = false;

		/// <summary>
		/// Read by OnEnabled together with ResourceCosts; every key in this map must also be in
		/// ResourceCosts, or the lookup there throws.
		/// </summary>
		private Dictionary<string, exSpriteFont> ResourceTexts = new Dictionary<string, exSpriteFont>();
		private Dictionary<string, int> ResourceCosts = new Dictionary<string, int>();
		
		public ActorBlueprint Blueprint = null;
		public string ItemID = string.Empty;
		
		public bool ShowCost = true;
		
		public string Label = null;
		public string BuyCommand = null;
		public string Command = null;

		float Scale = 1.0f;

		/// <summary>
		/// Width and Height stay 0 until Create sets them. Unless a custom command is passed, the
		/// buy command is "TapCommand-BuyItem:" followed by the item ID. Tapping the tile itself
		/// issues the flip command instead.
		/// </summary>
		public BuyItemTileControl(string Item, ViewControlAnchor _Anchor, Vector3 _Offset, string _Label = "BUY", string _Command = null, bool _ShowCost = true, float _Scale = 1.0f)
		{
			Command = "TapCommand{nopunch}-FlipCard" + Item;
			SelectedCommand = "TapCommand{nopunch}-FlipCard" + Item;

			Blueprint = ActorFactory.Factory.Blueprints[Item];

			Anchor = _Anchor;

			ShowCost = _ShowCost;

			Offset = _Offset;

			ItemID = Item;

			Scale = _Scale;

			Height = 0;
			Width = 0;

			Label = _Label;
			if (_Command == null)
			{
				BuyCommand = "TapCommand-BuyItem:" + ItemID;
			}
			else
			{
				BuyCommand = _Command;
			}
		}

		/// <summary>
		/// Each access returns a fresh instantiated copy, so reading it twice creates two border
		/// objects.
		/// </summary>
		static public GameObject WhiteItemBorderPrefabInstance
		{
			get
			{
				if (_WhiteItemBorderPrefab == null)
				{
					_WhiteItemBorderPrefab = (GameObject)Resources.Load("Images/UI/CardBackBorderPrefab");
				}

				return GameObject.Instantiate(_WhiteItemBorderPrefab);
			}
		}
		
		static public GameObject ItemBorderPrefabInstance
		{
			get
			{
				if (_ItemBorderPrefab == null)
				{
					_ItemBorderPrefab = (GameObject)Resources.Load("Images/UI/ItemCardBorderPrefab");
				}
				
				return GameObject.Instantiate(_ItemBorderPrefab);
			}
		}

		/// <summary>
		/// iTween's RotateBy scales its amounts by a full turn, so 0.5 on Y is a 180 degree turn
		/// over 0.5 seconds. Finish first snaps any running turn to its end so quick repeated taps
		/// always land on a face. The large-card layout rotates ButtonFace because its front is a
		/// ViewImage rather than a border.
		/// </summary>
		public void Flip()
		{
			Flipped = !Flipped;

			if (Rules.IsSmallFormFactor() && Scale > 1.0f)
			{
				iTween.Finish(this["CardFront"].Elements["ButtonFace"]);
				iTween.RotateBy (this["CardFront"].Elements["ButtonFace"], new Vector3 (0.0f, 0.5f, 0.0f), 0.5f);
			}
			else
			{
				iTween.Finish(this["CardFront"].Elements["Image"]);
				iTween.RotateBy (this["CardFront"].Elements["Image"], new Vector3 (0.0f, 0.5f, 0.0f), 0.5f);
			}
		}

		/// <summary>
		/// Matches only "FlipCard" plus this tile's own item ID, so other tiles' flip commands fall
		/// through with false.
		/// </summary>
		public override bool OnCommand(string ID)
		{
			if (ID == "FlipCard" + ItemID)
			{
				Flip ();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Reads the front's Y angle every frame. The comparison treats it as radians: the front
		/// counts as visible below π/2 or above 3π/2. For example 0.3 shows the price, while 3.1,
		/// near half a turn, hides it. Renderers are written only when their state changes.
		/// </summary>
		public override void Update ()
		{
			float Rot;

			if (Rules.IsSmallFormFactor() && Scale > 1.0f)
			{
				Rot = this["CardFront"].Elements["ButtonFace"].transform.rotation.ToEuler().y;
			}
			else
			{
				Rot = this["CardFront"].Elements["Image"].transform.rotation.ToEuler().y;
			}

			bool FrontVisible = Rot < Math.PI * 0.5f || Rot > Math.PI * 1.5f;

			if (ShowCost)
			{
				if (Elements["Coin"].GetComponent<Renderer>().enabled != FrontVisible)
				{
					Elements["Coin"].GetComponent<Renderer>().enabled = FrontVisible;
				}

				if (Elements["Cost"].GetComponent<Renderer>().enabled != FrontVisible)
				{
					Elements["Cost"].GetComponent<Renderer>().enabled = FrontVisible;
				}
			}
		}

		/// <summary>
		/// Swaps border sprites between normal and highlight art. The front is skipped in the
		/// large-card layout because there it is a plain image, not a border.
		/// </summary>
		public override void Highlight(bool bEnable, bool bDoSounds = true)
		{
			if (bEnable)
			{
				if (HasChild("CardFront"))
				{
					if (!Rules.IsSmallFormFactor () || (Rules.IsSmallFormFactor () && Scale <= 1.0f))
					{
						SpriteManager.Instance.SetSpriteBorder(this ["CardFront"].Elements["Image"], "BaseAtlas1", "shop-card_highlight"); 
					}

				}
				if (HasChild("CardBack"))
				{
					SpriteManager.Instance.SetSpriteBorder(this ["CardBack"].Elements["Image"], "BaseAtlas1", "back_bg_highlight");
				}

				if (bDoSounds == true)
				{
					SoundManager.PlaySound ("blip_click");
				}
			}
			else
			{
				if (HasChild("CardFront"))
				{
					if (!Rules.IsSmallFormFactor () || (Rules.IsSmallFormFactor () && Scale <= 1.0f))
					{
						SpriteManager.Instance.SetSpriteBorder(this ["CardFront"].Elements["Image"], "BaseAtlas1", "shop-card");
					}

				}

				if (HasChild("CardBack"))
				{
					SpriteManager.Instance.SetSpriteBorder(this ["CardBack"].Elements["Image"], "BaseAtlas1", "back_bg");
				}
			}
		}
		
		/// <summary>
		/// Card size is the 221×291 base times Scale, so Scale 1.5 gives 331.5×436.5.
		/// </summary>
		public override void Create()
		{
			ActorBlueprint Blueprint = null;

			if (ActorFactory.Factory.Blueprints.ContainsKey(ItemID))
			{
				Blueprint = ActorFactory.Factory.Blueprints[ItemID];
			}

			Width = 221 * Scale;
			Height = 291 * Scale;

			if (Rules.IsSmallFormFactor() && Scale > 1.0f)
			{
				AddChild("CardFront", new ViewImage ("BaseAtlas1,shop-card", exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3 (0.0f, 0.0f, 0.0f), false, Scale, "TapCommand{nopunch}-FlipCard" + ItemID));
			}
			else
			{
				AddChild("CardFront", new BorderControl(ItemBorderPrefabInstance, ViewControlAnchor.MidCenter, new Vector3(0.0f, 0.0f, 0.0f), "TapCommand{nopunch}-FlipCard" + ItemID, Width, Height));
			}
				
			// The tag checks run in order and each match overwrites the last. An item tagged both
			// IsWeapon and IsConsumable ends up Consumable, and IsAccessory beats all. With no
			// blueprint or no tags the type stays Accessory.
			string ItemType = "Accessory";
			if (Blueprint != null)
			{
				if (Blueprint.HasTag("IsWeapon"))
				{
					ItemType = "Weapon";
				}
				if (Blueprint.HasTag("IsArmor"))
				{
					ItemType = "Armor";
				}
				if (Blueprint.HasTag("IsConsumable"))
				{
					ItemType = "Consumable";
				}
				if (Blueprint.HasTag("IsAccessory"))
				{
					ItemType = "Accessory";
				}
			}

			// The back is parented under the front's image and turned 180 degrees on Y. Rotating
			// the front carries the back with it, and the back faces the other way. A local Z of 5
			// keeps it behind the front.
			AddChild("CardBack", new BorderControl(WhiteItemBorderPrefabInstance, ViewControlAnchor.MidCenter, new Vector3(0.0f, 0.0f, 0.0f), "TapCommand{nopunch}-FlipCard" + ItemID, 188, 254));
			
			this["CardBack"].Elements["Image"].name = "TapCommand{nopunch}-FlipCard" + ItemID;

			this["CardBack"].Elements["Image"].GetComponent<exSpriteBorder>().anchor = exPlane.Anchor.MidCenter;

			if (Rules.IsSmallFormFactor() && Scale > 1.0f)
			{
				this["CardBack"].Elements["Image"].transform.parent = this["CardFront"].Elements["ButtonFace"].transform;
			}
			else
			{
				this["CardBack"].Elements["Image"].transform.parent = this["CardFront"].Elements["Image"].transform;
			}

			this["CardBack"].Elements["Image"].transform.localPosition = new Vector3(-2, 3.0f, 5.0f);
			this["CardBack"].Elements["Image"].transform.localRotation = Quaternion.Euler (0, 180, 0);

			// Widens the back slightly in the large-card layout only.
			if (Rules.IsSmallFormFactor() && Scale > 1.0f)
			{
				this["CardBack"].Elements["Image"].transform.localScale = new Vector3(1.05f, 1.0f, 1.0f);
			}
			
			// Coin and Cost are children of the front image, so they turn with it. Update toggles
			// their renderers once the card is edge-on.
			if (ShowCost == true)
			{
				AddElement ("Coin", SpriteManager.Instance.CreateSprite("TownUIAtlas1,icon_coin"));
				
				Elements ["Coin"].transform.parent = this ["CardFront"].Elements ["Image"].transform;
				
				if (Rules.IsSmallFormFactor() && Scale > 1.0f)
				{
					Elements["Coin"].transform.localPosition = new Vector3(35.0f, -93.0f, -9.0f);
				}
				else
				{
					Elements["Coin"].transform.localPosition = new Vector3(35.0f, -89.0f, -4.0f);
				}
				Elements["Coin"].transform.localScale = new Vector3(0.6f, 0.6f, 1.0f);
				
				if ((Rules.IsSmallFormFactor() && Scale > 1.0f))
				{
					AddElement("Cost", AssetManager.MediumFontInstance);
				}
				else
				{
					AddElement("Cost", AssetManager.SmallFontInstance);
				}

				Elements ["Cost"].transform.parent = this ["CardFront"].Elements ["Image"].transform;
				
				if (Rules.IsSmallFormFactor() && Scale > 1.0f)
				{
					Elements["Cost"].transform.localPosition = new Vector3(-50.0f, -73.0f, -4.0f);
				}
				else
				{
					Elements["Cost"].transform.localPosition = new Vector3(-50.0f, -70.0f, -4.0f);
				}
				
				Elements["Cost"].GetComponent<exSpriteFont>().textAlign = exSpriteFont.TextAlign.Left;
				Elements["Cost"].GetComponent<exSpriteFont>().anchor = exPlane.Anchor.MidLeft;
				
				// Clearing the shadow and outline colours and setting both gradient colours to
				// white gives plain white price text.
				Elements ["Cost"].tag = "nouitweenserious";
				
				Elements ["Cost"].GetComponent<exSpriteFont>().shadowColor = new Color (0, 0, 0, 0);
				Elements ["Cost"].GetComponent<exSpriteFont>().outlineColor = new Color (0, 0, 0, 0);
				
				Elements ["Cost"].GetComponent<exSpriteFont>().topColor = new Color (1.0f, 1.0f, 1.0f, 1.0f);
				Elements ["Cost"].GetComponent<exSpriteFont>().botColor = new Color (1.0f, 1.0f, 1.0f, 1.0f);
				
			}
			
			// The price tag is a semicolon list of "Resource:amount" pairs, and only the Gold pair
			// is shown. For "Gold:120", the amount 120 goes through Rules.AdjustGoldCost and the
			// result is written and committed. Entries without a colon are skipped. A non-numeric
			// amount throws from Convert.ToInt32, and nothing here catches it.
			if (ItemID != string.Empty)
			{
				if (ShowCost)
				{
					string PriceString = Blueprint.GetTag ("StorePrice", string.Empty);
					if (!string.IsNullOrEmpty (PriceString))
					{
						string[] PriceComponents = PriceString.Split (';');
						foreach (string PriceComponent in PriceComponents)
						{
							if (!string.IsNullOrEmpty (PriceComponent) && PriceComponent.Contains (':'))
							{
								string[] ResourceCost = PriceComponent.Split (':');
								if (ResourceCost [0] == "Gold")
								{
									int Cost = Convert.ToInt32 (ResourceCost [1]);
									Cost = Rules.AdjustGoldCost (Cost);
									Elements["Cost"].GetComponent<exSpriteFont>().text = Cost.ToString ();
									Elements["Cost"].GetComponent<exSpriteFont>().Commit();
								}
							}
						}
					}
				}
				
				// The large-card layout scales the button and truncates it to int, so Scale 1.5
				// gives 232×82 (from 232.5×82.5) and moves it down to Y -35.
				int ButtonWidth = 155;
				int ButtonHeight = 55;
				float ButtonY = -5f;
				if (Rules.IsSmallFormFactor () && Scale > 1.0f)
				{
					ButtonWidth = (int)(ButtonWidth * Scale);
					ButtonHeight = (int)(ButtonHeight * Scale);
					ButtonY = -35f;
				}

				AddChild("BuyButton", new ViewGenericButton(Label, ButtonWidth, ButtonHeight, ViewControlAnchor.BotCenter, new Vector3(0.0f, ButtonY, -100.0f), this.BuyCommand));
				
				// Adjust the color of the Buy button text
				((this["BuyButton"] as ViewGenericButton).Elements ["Text"]).tag = "nouitweenserious";
				(this["BuyButton"] as ViewGenericButton).Elements ["Text"].GetComponent<exSpriteFont> ().shadowColor = new Color (0, 0, 0, 0);
				(this["BuyButton"] as ViewGenericButton).Elements ["Text"].GetComponent<exSpriteFont> ().outlineColor = new Color (0, 0, 0, 0);
				
				(this["BuyButton"] as ViewGenericButton).Elements ["Text"].GetComponent<exSpriteFont> ().topColor = new Color (1f, 1f, 1f, 1f);
				(this["BuyButton"] as ViewGenericButton).Elements ["Text"].GetComponent<exSpriteFont> ().botColor = new Color (1f, 1f, 1f, 1f);
				
				this.InfoCommand = "TapCommand{nopunch}-FlipCard" + ItemID;
				
				Vector3 offset = new Vector3 (0, 0, 0f);
				// CardOffset is "x,y" in whole numbers. "10,-5" moves the art from (0,25,-10) to
				// (10,20,-10). A malformed value is swallowed by the empty catch and leaves the
				// offset at zero.
				if (ActorFactory.Factory.Blueprints [ItemID].HasTag ("CardOffset"))
				{
					try
					{
						string[] s = ActorFactory.Factory.Blueprints [ItemID].GetTag ("CardOffset", string.Empty).Split (',');
						offset = new Vector3 (Convert.ToInt32 (s [0]), Convert.ToInt32 (s [1]), 0f);
					}
					catch
					{
					}
				}
				
				AddElement ("ItemImage", SpriteManager.Instance.CreateSprite(ActorFactory.Factory.Blueprints[ItemID].GetTag("Image", string.Empty)));
				
				Elements ["ItemImage"].transform.parent = this ["CardFront"].Elements ["Image"].transform;
				
				Elements ["ItemImage"].GetComponent<exSprite>().anchor = exPlane.Anchor.MidCenter;
				
				Elements ["ItemImage"].transform.localPosition = new Vector3 (0.0f, 25f, -10f) + offset;
				Elements ["ItemImage"].name = "TapCommand{nopunch}-FlipCard" + ItemID;
				
				Elements ["ItemImage"].transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
				
				// Consumables and this one named item are drawn at 70% and recentred, which also
				// discards any CardOffset.
				if (ItemType  == "Consumable" || ItemID == "Accessory_AlchemistsVial")
				{
					Elements ["ItemImage"].transform.localScale = new Vector3 (0.7f, 0.7f, 1.0f);
					Elements ["ItemImage"].transform.localPosition = new Vector3 (0.0f, 0.0f, -10f);
				}
				
				if (Rules.IsSmallFormFactor () && Scale > 1.0f)
				{
					AddElement ("ItemName", AssetManager.SmallFontInstance);
				}
				else
				{
					AddElement ("ItemName", AssetManager.SuperTinyFontInstance);
				}
				
				Elements ["ItemName"].transform.parent = this ["CardFront"].Elements ["Image"].transform;
				
				if (Rules.IsSmallFormFactor () && Scale > 1.0f)
				{
					Elements ["ItemName"].transform.localPosition = new Vector3 (0, 110f, -10f);
				}
				else
				{
					Elements ["ItemName"].transform.localPosition = new Vector3 (0, 110f, -10f);
				}
				// The display name is upper-cased and clipped to a width of 201 in the chosen
				// font.
				Elements ["ItemName"].GetComponent<exSpriteFont>().text = ViewChat.ClipText (ActorFactory.Factory.Blueprints [ItemID].GetTag ("DisplayName", string.Empty).ToUpper (), Elements ["ItemName"].GetComponent<exSpriteFont>(), 201);
				Elements ["ItemName"].name = "TapCommand{nopunch}-FlipCard" + ItemID;
				Elements ["ItemName"].tag = "nouitweenserious";
				Elements ["ItemName"].GetComponent<exSpriteFont>().useOutline = false;
				Elements ["ItemName"].GetComponent<exSpriteFont>().useShadow = false;
				Elements ["ItemName"].GetComponent<exSpriteFont>().outlineColor = new Color (0, 0, 0, 0);
				Elements ["ItemName"].GetComponent<exSpriteFont>().shadowColor = new Color (0, 0, 0, 0);
				
				// Both gradient colours are the same brown, giving solid-coloured name text with
				// no outline or shadow.
				Elements ["ItemName"].GetComponent<exSpriteFont>().topColor = new Color (0.5084375f, 0.2428125f, 0.1021875f);
				Elements ["ItemName"].GetComponent<exSpriteFont>().botColor = new Color (0.5084375f, 0.2428125f, 0.1021875f);
				
				if (Rules.IsSmallFormFactor ())
				{
					AddElement ("ItemText", AssetManager.MediumFontInstance);
				}
				else
				{
					AddElement ("ItemText", AssetManager.TinyFontInstance);
				}
				// The description is a child of the back image, so it only shows once the card has
				// turned. It is clipped to a width of 171.
				Elements ["ItemText"].transform.parent = this ["CardBack"].Elements ["Image"].transform;
				Elements ["ItemText"].transform.localPosition = new Vector3 (0, 0, -1f);
				Elements ["ItemText"].transform.localRotation = Quaternion.Euler (0, 0.5f, 0);
				Elements ["ItemText"].GetComponent<exSpriteFont>().text = ViewChat.ClipText (Rules.GetItemDescription (ItemID), Elements ["ItemText"].GetComponent<exSpriteFont>(), 171, true);
				Elements ["ItemText"].name = "TapCommand{nopunch}-FlipCard" + ItemID;

				// Armor shows on a dressing-doll figure instead of the flat icon. The doll's chest
				// slot is remapped to DollImage, or to the item's Image if that tag is missing.
				// The head slot is remapped only when DollHat exists.
				if (ItemType == "Armor")
				{
					Dictionary<string, SpriterAnimationBone.ImageRemapEntry> ImageRemapDictionary = new Dictionary<string, SpriterAnimationBone.ImageRemapEntry>();
					if (ActorFactory.Factory.Blueprints[ItemID].HasTag("DollImage"))
					{
						ImageRemapDictionary.Add("DollAtlas,dressing doll_chest_chest_farmer_6", new SpriterAnimationBone.ImageRemapEntry (ActorFactory.Factory.Blueprints[ItemID].GetTag("DollImage", string.Empty)));
					}
					else
					{
						ImageRemapDictionary.Add("DollAtlas,dressing doll_chest_chest_farmer_6", new SpriterAnimationBone.ImageRemapEntry(ActorFactory.Factory.Blueprints[ItemID].GetTag("Image", string.Empty)));
					}
					
					if (ActorFactory.Factory.Blueprints[ItemID].HasTag("DollHat"))
					{		
						ImageRemapDictionary.Add("DollAtlas,dressing doll_head_hat_empty", new SpriterAnimationBone.ImageRemapEntry (ActorFactory.Factory.Blueprints[ItemID].GetTag("DollHat", string.Empty)));
					}
					
					SpriterAnimationBone Bone = SpriterAnimationManager.GetAnimation("dressing doll/doll_idle").CreateBone(ImageRemapDictionary, new Color(1, 1, 1, 1));
					
					GameObject Shell = Bone.GetShell(false, 0, 0, new Vector3());
					
					// The icon is removed from Elements before it is destroyed, so the element map
					// never holds a destroyed object.
					GameObject ImageToDispose = Elements["ItemImage"];
					
					Elements.Remove("ItemImage");
					
					GameObject.Destroy (ImageToDispose);
					
					AddElement ("ItemDoll", Shell);
					
					Elements ["ItemDoll"].transform.parent = this ["CardFront"].Elements ["Image"].transform;
					// The bone's own transform is scaled rather than the shell's, shrinking the
					// doll to 60% inside the card.
					Bone.BoneObject.transform.localScale = new Vector3 (0.6f, 0.6f, 1.0f);
					
					Elements["ItemDoll"].transform.localPosition = new Vector3 (0.0f, -26f, -10f);
				}
			}

			// Create ends with the same half-turn that Flip performs, but it leaves Flipped
			// unchanged.
			iTween.Finish(this["CardFront"].Elements["Image"]);
			iTween.RotateBy (this["CardFront"].Elements["Image"], new Vector3 (0.0f, 0.5f, 0.0f), 0.5f);
		}
		
		/// <summary>
		/// Colours each tracked resource label red when the player's amount from Rules.GetResource
		/// is below its cost, and white otherwise. Equal amounts count as affordable.
		/// </summary>
		public override void OnEnabled ()
		{
			foreach (string LocalResourceID in ResourceTexts.Keys)
			{
				if (Rules.GetResource (LocalResourceID) < ResourceCosts [LocalResourceID])
				{
					ResourceTexts [LocalResourceID].topColor = new Color (0.8f, 0.2f, 0.2f);
					ResourceTexts [LocalResourceID].botColor = new Color (0.8f, 0.2f, 0.2f);
				}
				else
				{
					ResourceTexts [LocalResourceID].topColor = new Color (1.0f, 1.0f, 1.0f);
					ResourceTexts [LocalResourceID].botColor = new Color (1.0f, 1.0f, 1.0f);
				}
			}
		}
	}
}
