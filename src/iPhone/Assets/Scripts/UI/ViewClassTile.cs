/*
 * Builds a class-selection card showing the class name and either the class portrait or a locked
 * image, with a small star at its bottom-left. Only an unlocked class gets the
 * "Command-PickClass:<class>" name on its card and portrait; a locked class leaves the card's name
 * empty. Each time the control is enabled, the star is set to gold or empty depending on whether
 * the class has won the tile's dungeon.
 */
using UnityEngine;
using QualeVel;

namespace QualeVel {
	class ViewClassTile : ViewControl {
		string Class;
		string Dungeon;
		string Command;
		public ViewClassTile(string _Class, string _Dungeon, ViewControlAnchor _Anchor, Vector3 _Offset) {
			Class = _Class;
			Dungeon = _Dungeon;
			Anchor = _Anchor;
			Offset = _Offset;	
		}
		public override void Create () {
			GameObject Card = SpriteManager.Instance.CreateCollidableSprite("TownUIAtlas1,class_card");
			// Reset so that a locked class, which skips the unlocked branch, leaves the card named
			// with an empty string.
			Command = string.Empty;
			GameObject Name = AssetManager.MediumFontInstance;
			Name.GetComponent<exSpriteFont>().text = Class;
			Name.transform.parent = Card.transform;
			Name.transform.localPosition = new Vector3(0,120,-1);
			Name.GetComponent<Renderer>().enabled = false;
			GameObject ClassImage;

			if (ClassManager.IsClassUnlocked(Class)) {
				ClassImage = SpriteManager.Instance.CreateCollidableSprite(ClassManager.Class[Class].Image);
				ClassImage.GetComponent<exSprite>().scale = new Vector2(1,1);
				ClassImage.transform.parent = Card.transform;
				ClassImage.transform.localPosition = new Vector3(0,16,-2);
				ClassImage.GetComponent<Renderer>().enabled = false;
				Command = string.Concat("Command-PickClass:" , Class);
				ClassImage.name = Command;
			} else {
				ClassImage = SpriteManager.Instance.CreateCollidableSprite("TownUIAtlas1,Locked");
				ClassImage.transform.parent = Card.transform;
				ClassImage.transform.localPosition = new Vector3(0,0,-2);
				ClassImage.GetComponent<Renderer>().enabled = false;
			}
			
			AddChild("Star", new ViewImage("MapAtlas1,star_emptysmall", exSprite.Anchor.MidCenter, ViewControlAnchor.BotLeft, new Vector3(0,28,-1)));
			(this["Star"] as ViewImage).Elements["ButtonFace"].name = "Command-Easy";
			
			// Named only after the unlock check has settled Command.
			Card.name = Command;
			AddElement("Plate", Card);
			// The control's size comes from the card sprite itself.
			Width = Elements["Plate"].GetComponent<exSprite>().width;
			Height = Elements["Plate"].GetComponent<exSprite>().height;
		}
		
		public override void Update () {
			base.Update ();
		}
		public override void OnEnabled () {
			// Only the part of Dungeon before the first '_' is checked; for example, "Cave_2"
			// checks "Cave", and a name with no '_' is used whole.
			if (Rules.WonDungeonWithClass(Dungeon.Split('_')[0], Class)) {
				(this["Star"] as ViewImage).Image = "MapAtlas1,star_goldsmall";
			} else {
				(this["Star"] as ViewImage).Image = "MapAtlas1,star_emptysmall";
			}
		}
	}
}
