/*
 * Builds resource readouts: a resource icon with a text amount parented to it. The text gets a
 * ViewResourceUpdater that is given the resource name and amount and updated once at build time.
 * ViewResource adds a background plate and scales everything by Scale. SmallViewResource draws a
 * half-size icon with no plate at a fixed size. GetResourceSprite maps resource names to sprite
 * ids for both classes.
 */
using UnityEngine;
using QualeVel;

namespace QualeVel {
	class ViewResource : ViewControl {
		public GameObject Text;
		int Amount;
		/// <summary>
		/// -999 marks "no amount passed"; GenericControl is set only when a real amount is given.
		/// </summary>
		public ViewResource(string _Resource, ViewControlAnchor _Anchor, Vector3 _Offset, int _Amount = -999, float Scale = 1) {
			Anchor = _Anchor;
			string SpriteName = string.Empty;
			SpriteName = GetResourceSprite(_Resource);

			AddElement ("ResourceIcon", SpriteManager.Instance.CreateSprite (SpriteName, exPlane.Anchor.MidCenter));
			Elements["ResourceIcon"].GetComponent<exSprite>().ppfScale = new Vector3(Scale, Scale, 1);
			AddElement ("ResourceBackplate", SpriteManager.Instance.CreateSprite("TownUIAtlas1,resources_background", exPlane.Anchor.MidLeft));
			// The plate and text are children of the icon, so moving the icon moves the whole
			// readout.
			Elements["ResourceBackplate"].transform.parent = Elements["ResourceIcon"].transform;
			Elements["ResourceBackplate"].transform.localPosition = new Vector3(0,-2,2);
			Elements["ResourceBackplate"].transform.localScale = new Vector3(Scale, Scale, 1);
			Text = AssetManager.SmallFontInstance;
			Text.GetComponent<Renderer>().enabled = false;
			Text.transform.parent = Elements["ResourceIcon"].transform;
			// Offsets and size scale together; for example, Scale 2 puts the text at x 100 and
			// makes the control 200 by 128.
			Text.transform.localPosition = new Vector3(50*Scale,0,0);
			Text.transform.localScale = new Vector3(Scale, Scale, 1);
			Text.GetComponent<exSpriteFont>().text = "0";
			Text.GetComponent<exSpriteFont>().anchor = exPlane.Anchor.MidLeft;
			Text.AddComponent<ViewResourceUpdater>().ResourceString = _Resource;
			Text.GetComponent<ViewResourceUpdater>().ResourceAmount = _Amount;
			Text.GetComponent<ViewResourceUpdater>().GenericControl = _Amount != -999;
			Text.GetComponent<ViewResourceUpdater>().DoUpdate();
			Width = 100*Scale;
			Height = 64 * Scale;
			Offset = _Offset;
		}
		/// <summary>
		/// Each check is an exact, case-sensitive match. Any unmatched name, such as "gold", keeps
		/// the coin sprite.
		/// </summary>
		public static string GetResourceSprite(string _Resource) {
			string SpriteName = "TownUIAtlas1,icon_coin";
			if (_Resource == "Gold") {
				SpriteName = "TownUIAtlas1,icon_coin";
			}
			if (_Resource == "Jewel") {
				SpriteName = "TownUIAtlas1,icon_diamond";
			}
			if (_Resource == "Lumber") {
				SpriteName = "TownUIAtlas1,icon_wood";
			}
			if (_Resource == "Planks") {
				SpriteName = "TownUIAtlas1,icon_planks";
			}
			if (_Resource == "Ore") {
				SpriteName = "TownUIAtlas1,icon_ore";
			}
			if (_Resource == "Ingot") {
				SpriteName = "TownUIAtlas1,icon_iron_bar";
			}
			if (_Resource == "Workers") {
				SpriteName = "TownUIAtlas1,town";
			}
			if (_Resource == "Sundial") {
				SpriteName = "BaseAtlas1,Sundial";
			}
			if (_Resource == "Pick") {
				SpriteName = "BaseAtlas1,Pick";
			}
			if (_Resource == "Nock") {
				SpriteName = "BaseAtlas1,Nock";
			}
			if (_Resource == "Skull") {
				SpriteName = "BaseAtlas1,Skull";
			}
			if (_Resource == "Tome") {
				SpriteName = "BaseAtlas1,Tome";
			}
			if (_Resource == "Whetstone") {
				SpriteName = "BaseAtlas1,Whetstone";
			}
			if (_Resource == "Heart") {
				SpriteName = "AdventureUIAtlas1,Heart";
			}
			return SpriteName;
		}
		
	}
	class SmallViewResource : ViewControl {
		public GameObject Text;
		int Amount;
		public SmallViewResource(string _Resource, ViewControlAnchor _Anchor, Vector3 _Offset, int _Amount = -999) {
			Anchor = _Anchor;
			string SpriteName = string.Empty;
			SpriteName = ViewResource.GetResourceSprite(_Resource);

			AddElement ("ResourceIcon", SpriteManager.Instance.CreateSprite (SpriteName, exPlane.Anchor.MidCenter));
			Elements["ResourceIcon"].GetComponent<exSprite>().ppfScale = new Vector2(.5f, .5f);
			Text = AssetManager.SmallFontInstance;
			Text.GetComponent<Renderer>().enabled = false;
			Text.transform.parent = Elements["ResourceIcon"].transform;
			// Fixed 20-unit gap to match the half-size icon, with no scale parameter.
			Text.transform.localPosition = new Vector3(20,0,0);
			Text.GetComponent<exSpriteFont>().text = "0";
			Text.GetComponent<exSpriteFont>().anchor = exPlane.Anchor.MidLeft;
			Text.AddComponent<ViewResourceUpdater>().ResourceString = _Resource;
			Text.GetComponent<ViewResourceUpdater>().ResourceAmount = _Amount;
			// Always true here, unlike ViewResource, where it depends on whether an amount was
			// passed.
			Text.GetComponent<ViewResourceUpdater>().GenericControl = true;
			Text.GetComponent<ViewResourceUpdater>().DoUpdate();
			Width = 100;
			Height = 64;
			Offset = _Offset;
		}
		
	}
}
