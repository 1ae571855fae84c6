/*
 * Builds a shop tile for one building. The tile is a 270x290 bordered backplate holding the
 * building's default image over a decorative background, its name, and jewel and gold cost
 * readouts that appear only when the blueprint carries those tags. The backplate, image,
 * background and title objects are all named with the same "TapCommand-BuyBuilding:<building>"
 * string. Each cost readout stores its text component and parsed cost under a shared key ("Jewel"
 * or "Gold"). When the control is enabled, it colours each cost red if the player's resource is
 * below that cost and white otherwise.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
namespace QualeVel {
	class BuyBuildingTile : ViewControl {
		/// <summary>
		/// Built once from the building name and reused as the object name of each tappable part.
		/// </summary>
		string Command;
		/// <summary>
		/// Kept in step with ResourceCosts: both are filled together with the same key, so
		/// OnEnabled can index costs by the text keys.
		/// </summary>
		Dictionary<string, exSpriteFont> ResourceTexts = new Dictionary<string, exSpriteFont>();
		Dictionary<string, int> ResourceCosts = new Dictionary<string, int>();
		public BuyBuildingTile(string Building, ViewControlAnchor _Anchor, Vector3 _Offset) {
			Command = "TapCommand-BuyBuilding:" + Building;
			//Backplate
			GameObject Backplate = AssetManager.BuildingBackplateInstance;
			Backplate.name = Command;
			Backplate.GetComponent<exSpriteBorder>().width = 270;
			Backplate.GetComponent<exSpriteBorder>().height = 290;
			// Commit applies the new border size before the collision helper reads it, so the
			// auto-resized box collider matches the 270x290 plate.
			Backplate.GetComponent<exSpriteBorder>().Commit();
			
			Backplate.AddComponent<exCollisionHelper>();
			Backplate.GetComponent<exCollisionHelper>().autoResizeCollision = true;
			Backplate.GetComponent<exCollisionHelper>().AddBoxCollider();
			Backplate.GetComponent<exCollisionHelper>().UpdateCollider();
			
			// A building name with no blueprint throws here, before any element is added.
			GameObject Image = SpriteManager.Instance.CreateSprite(ActorFactory.Factory.Blueprints[Building].Tags["Image_Default"]);
			Image.name = Command;
			Image.transform.parent = Backplate.transform;
			Image.transform.localPosition = new Vector3(0,10,-2);
			Image.GetComponent<Renderer>().enabled = false;
			Image.GetComponent<exSprite>().anchor = exSprite.Anchor.MidCenter;
			AddElement("ItemImage", Image);
			
			GameObject BG = SpriteManager.Instance.CreateSprite("TownUIAtlas1,deco_bg");
			BG.name = Command;
			BG.transform.parent = Image.transform;
			// Placed 64 below the image's centre and 1 unit behind it, as a child of the image so
			// the two move together.
			BG.transform.localPosition = new Vector3(0,-64, 1);
			AddElement("ItemBackground", BG);
			
			GameObject Title = AssetManager.MediumFontInstance;
			Title.name = Command;
			Title.GetComponent<exSpriteFont>().text = Building;
			Title.transform.parent = Backplate.transform;
			Title.transform.localPosition = new Vector3(0,120,-5);
			Title.GetComponent<Renderer>().enabled = false;
			AddElement("ItemTitle", Title);
			
			// Both cost readouts use this same row height.
			float ypos = -105;
			
			if (ActorFactory.Factory.Blueprints[Building].Tags.ContainsKey("JewelCost")) {
				GameObject JewelCost = SpriteManager.Instance.CreateSprite("TownUIAtlas1,icon_diamond");
				JewelCost.GetComponent<exSprite>().ppfScale = new Vector2(.5f,.5f);
				JewelCost.transform.parent = Backplate.transform;
				JewelCost.transform.localPosition = new Vector3(-100, ypos, -10);
				JewelCost.name = "Readout-Jewels";
				JewelCost.GetComponent<Renderer>().enabled = false;
				
				GameObject JewelCostText = AssetManager.MediumFontInstance;
				JewelCostText.GetComponent<exSpriteFont>().textAlign = exSpriteFont.TextAlign.Left;
				JewelCostText.GetComponent<exSpriteFont>().anchor = exSpriteFont.Anchor.BotLeft;
				JewelCostText.transform.parent = Backplate.transform;
				// The number sits 24 to the right of its icon, left-aligned and anchored at its
				// bottom-left.
				JewelCostText.transform.localPosition = new Vector3(JewelCost.transform.localPosition.x + 24,ypos, -1);
				JewelCostText.GetComponent<exSpriteFont>().text = ActorFactory.Factory.Blueprints[Building].GetTag("JewelCost", string.Empty);
				JewelCostText.GetComponent<Renderer>().enabled = false;
				ResourceTexts.Add("Jewel", JewelCostText.GetComponent<exSpriteFont>());
				// The tag is known to exist, but a non-numeric value makes Convert.ToInt32 throw
				// during construction.
				ResourceCosts.Add("Jewel", Convert.ToInt32(ActorFactory.Factory.Blueprints[Building].GetTag("JewelCost", string.Empty)));
			}
			if (ActorFactory.Factory.Blueprints[Building].Tags.ContainsKey("GoldCost")) {
				GameObject GoldCost = SpriteManager.Instance.CreateSprite("TownUIAtlas1,icon_coin");
				GoldCost.GetComponent<exSprite>().ppfScale = new Vector2(.5f,.5f);
				GoldCost.transform.parent = Backplate.transform;
				GoldCost.transform.localPosition = new Vector3(-100, ypos, -10);
				GoldCost.name = "Readout-Gold";
				GoldCost.GetComponent<Renderer>().enabled = false;
				
				GameObject GoldCostText = AssetManager.MediumFontInstance;
				GoldCostText.GetComponent<exSpriteFont>().textAlign = exSpriteFont.TextAlign.Left;
				GoldCostText.GetComponent<exSpriteFont>().anchor = exSpriteFont.Anchor.BotLeft;
				GoldCostText.transform.parent = Backplate.transform;
				GoldCostText.transform.localPosition = new Vector3(GoldCost.transform.localPosition.x + 24,ypos, -1);
				GoldCostText.GetComponent<exSpriteFont>().text = ActorFactory.Factory.Blueprints[Building].GetTag("GoldCost", string.Empty);
				GoldCostText.GetComponent<Renderer>().enabled = false;
				ResourceTexts.Add("Gold", GoldCostText.GetComponent<exSpriteFont>());
				ResourceCosts.Add("Gold", Convert.ToInt32(ActorFactory.Factory.Blueprints[Building].GetTag("GoldCost", string.Empty)));
			}

			Anchor = _Anchor;
			AddElement("Plate", Backplate);
			// The control's size is read back from the committed border rather than repeated as
			// literals.
			Width = Backplate.GetComponent<exSpriteBorder>().width;
			Height = Backplate.GetComponent<exSpriteBorder>().height;
			Offset = _Offset;	
		}
		public override void OnEnabled () {
			foreach (string R in ResourceTexts.Keys) {
				// For example, a gold cost of 300 turns red at 250 gold, but stays white at
				// exactly 300 because only a strict shortfall counts.
				if (Rules.GetResource (R) < ResourceCosts[R]) {
					ResourceTexts[R].topColor = new Color(.8f, .2f, .2f);
					ResourceTexts[R].botColor = new Color(.8f, .2f, .2f);
				} else {
					ResourceTexts[R].topColor = new Color(1, 1, 1);
					ResourceTexts[R].botColor = new Color(1, 1, 1);
				}
			}
		}
	}
}
