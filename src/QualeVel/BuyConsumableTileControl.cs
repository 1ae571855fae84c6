/*
 * Builds a fixed-size shop tile for a consumable directly in the constructor, from the actor
 * blueprint named by the item key. A 270×290 backplate is sized and given a mesh collider matching
 * that size. The plate's name is set to the buy command. The item icon, its decorative background,
 * the title and the price readout are then parented under the plate. The tile's Width and Height
 * come from the plate. OnEnabled recolours tracked cost texts by the player's resources.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QualeVel 
{
	internal class BuyConsumableTileControl : ViewControl
	{
		public ActorBlueprint Blueprint = null;

		private string Command = null;
		
		private Dictionary<string, exSpriteFont> ResourceTexts = new Dictionary<string, exSpriteFont>();
		private Dictionary<string, int> ResourceCosts = new Dictionary<string, int>();

		public BuyConsumableTileControl(
			string Item,
			ViewControlAnchor _Anchor, Vector3 _Offset)
		{
			// The item key selects the blueprint, and the same key ends the buy command.
			Blueprint = ActorFactory.Factory.Blueprints[Item];
			Command = "TapCommand-BuyConsumable:" + Item;
			
			GameObject Plate = AssetManager.BuildingBackplateInstance;
			Plate.GetComponent<exSpriteBorder>().width = 270.0f;
			Plate.GetComponent<exSpriteBorder>().height = 290.0f;
			// Commit applies the new border size before the collision helper is added.
			// ForceUpdateMesh then rebuilds the collider's shared mesh so the tap area matches
			// 270×290.
			Plate.GetComponent<exSpriteBorder>().Commit();
			Plate.AddComponent<exCollisionHelper>();
			Plate.GetComponent<exCollisionHelper>().autoResizeCollision = true;
	        Plate.GetComponent<exCollisionHelper>().AddMeshCollider();
	        Plate.GetComponent<exSpriteBorder>().ForceUpdateMesh(Plate.GetComponent<MeshCollider>().sharedMesh);	        
			
			// Display name, price and sprite name all come from blueprint tags, so the price is
			// shown as stored text with no parsing.
			string DisplayName = Blueprint.GetTag("DisplayName");
			string StorePrice = Blueprint.GetTag("StorePrice");
			string Image = Blueprint.GetTag("Image");								
			
			float y = -105f;

			GameObject SmallItemIcon = SpriteManager.Instance.CreateSprite(Image);	
			Plate.name = Command;
			SmallItemIcon.transform.parent = Plate.transform;
			SmallItemIcon.transform.localPosition = new Vector3(0.0f, 10f, -2.0f);
			// The created sprites start with their renderers disabled.
			SmallItemIcon.GetComponent<Renderer>().enabled = false;
			SmallItemIcon.GetComponent<exSprite>().anchor = exPlane.Anchor.MidCenter;
			
	        GameObject ItemBackground = SpriteManager.Instance.CreateSprite("TownUIAtlas1,deco_bg");
	        // The background is parented to the icon rather than the plate, so it follows the
	        // icon's position, sitting 64 units below it and one unit behind.
	        ItemBackground.transform.parent = SmallItemIcon.transform;
			ItemBackground.transform.localPosition = new Vector3(0.0f, -64.0f, 1.0f);	
	    	AddElement("ItemBackground", ItemBackground);

			GameObject Title = AssetManager.SmallFontInstance;
			Title.GetComponent<exSpriteFont>().text = DisplayName;
			Title.transform.parent = Plate.transform;
			Title.transform.localPosition = new Vector3(0.0f, 120f, -5.0f);
			Title.GetComponent<Renderer>().enabled = false;
			
			AddElement("ItemTitle", Title);

			GameObject GoldReadout = AssetManager.MediumFontInstance;
			// Left alignment with a bottom-left anchor pins the price's lower-left corner at
			// (-100, -105) on the plate.
			GoldReadout.GetComponent<exSpriteFont>().textAlign = exSpriteFont.TextAlign.Left;
			GoldReadout.GetComponent<exSpriteFont>().anchor = exPlane.Anchor.BotLeft;
			GoldReadout.transform.parent = Plate.transform;
			GoldReadout.transform.localPosition = new Vector3(-100f, y, -10.0f);
			GoldReadout.GetComponent<exSpriteFont>().text = StorePrice;
			GoldReadout.GetComponent<Renderer>().enabled = false;
			
			AddElement("GoldReadout", GoldReadout);

			Anchor = _Anchor;
			AddElement("Plate", Plate);
	        // The tile's size is taken from the committed border, 270 by 290.
	        Width = Plate.GetComponent<exSpriteBorder>().width;
	        Height = Plate.GetComponent<exSpriteBorder>().height;
	        Offset = _Offset;
			
		}
	
		/// <summary>
		/// Red when the player's resource is below the stored cost, white otherwise; each key must
		/// also exist in ResourceCosts.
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
