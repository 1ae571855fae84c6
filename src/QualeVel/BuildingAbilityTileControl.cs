/*
 * Builds one selectable 800 by 100 tile that shows a single building ability option. The tile is a
 * bordered dialog image with a box collider, and it holds a name line and a description line
 * parented to it. Create fetches the text from BuildingManager.GetAbilityInfo for the building,
 * level and version given to the constructor. When that call returns null, the tile shows a
 * placeholder built from those three values.
 */
namespace QualeVel
{
	using System;
	using UnityEngine;

	class BuildingAbilityTileControl : ViewControl
	{
		string Building;
		int Level;
		string Version;

		string QuestID;

		string Command;
		
		public BuildingAbilityTileControl(string _Building, int _Level, string _Version, ViewControlAnchor _Anchor, Vector3 _Offset)
		{
			Building = _Building;
			Level = _Level;
			Version = _Version;
			// The part after the "Command-" prefix is what PickBuildingAbilityView.OnCommand
			// compares against; for example, version "A" gives "Command-SelectOptionA".
			Command = "Command-SelectOption" + _Version;
			
			Anchor = _Anchor;
			Offset = _Offset;
			// The size stays zero until the end of Create, so layout done before Create treats the
			// tile as empty.
			Height = 0;
			Width = 0;
		}
		public override void Create()
		{	
			AddElement("Image", AssetManager.GenericDialogInstance, false);
			// The image object carries the command string as its name.
			Elements["Image"].name = Command;
			Elements["Image"].GetComponent<exSpriteBorder>().anchor = exPlane.Anchor.TopCenter;
			// The collider is set to resize itself, then added and refreshed, so the whole tile
			// area is hit-testable.
			Elements["Image"].GetComponent<exCollisionHelper>().autoResizeCollision = true;
			Elements["Image"].GetComponent<exCollisionHelper>().AddBoxCollider();
			Elements["Image"].GetComponent<exCollisionHelper>().UpdateCollider();
			// A z of 1 keeps the image behind the name and description labels, which sit at z -1
			// and -2 as its children.
			Elements["Image"].transform.localPosition = new Vector3(0, 0, 1);

			Elements["Image"].GetComponent<exSpriteBorder>().width = 800;
			Elements["Image"].GetComponent<exSpriteBorder>().height = 100;


			// This is fetched once per Create and may be null; both labels below branch on it.
			BuildingAbilityInfo Data = BuildingManager.GetAbilityInfo(Building, Level, Version);

			AddElement("Name", AssetManager.MediumFontInstance, false);
			Elements["Name"].transform.parent = Elements["Image"].transform;
			Elements["Name"].GetComponent<exSpriteFont>().textAlign = exSpriteFont.TextAlign.Left;
			Elements["Name"].GetComponent<exSpriteFont>().anchor = exPlane.Anchor.TopLeft;
			// With the image anchored top-center and 800 wide, an x of -380 puts the text 20 units
			// in from the left edge (400 - 380).
			Elements["Name"].transform.localPosition = new Vector3(-380, -20, -1);

			if (Data == null)
			{
				// This fallback reads, for example, "Farmer level 5 option A".
				Elements["Name"].GetComponent<exSpriteFont>().text = Building + " level " + Level + " option " + Version;
			}
			else
			{
				Elements["Name"].GetComponent<exSpriteFont>().text = Data.Name;
			}
			
			AddElement("Text", AssetManager.SmallFontInstance, false);
			Elements["Text"].transform.parent = Elements["Image"].transform;
			Elements["Text"].GetComponent<exSpriteFont>().textAlign = exSpriteFont.TextAlign.Left;
			Elements["Text"].GetComponent<exSpriteFont>().anchor = exPlane.Anchor.TopLeft;
			Elements["Text"].transform.localPosition = new Vector3(-380, -60, -2);
			
			if (Data == null)
			{
				Elements["Text"].GetComponent<exSpriteFont>().text = "no ability defined yet";
			}
			else
			{
				Elements["Text"].GetComponent<exSpriteFont>().text = Data.Description;
			}



			// These match the 800 by 100 border size set above.
			Height = 100;
			Width = 800;
			
		}
		
	}
}
