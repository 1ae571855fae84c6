/*
 * Builds an 800 by 100 job tile with a title and description taken from a property dictionary; the
 * tile's background object is named with its command string. The constructor reads the ID, Text
 * and Description keys. Create adds the background and two font elements. OnEnabled tints each
 * resource cost text red when the player holds less than that cost.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QualeVel
{
	class JobTileControl : ViewControl
	{
        Dictionary<String, String> JobProperties;
        /// <summary>
        /// Maps a resource name to its cost text; OnEnabled expects an entry in ResourceCosts for
        /// every key here.
        /// </summary>
        Dictionary<String, exSpriteFont> ResourceTexts = new Dictionary<string, exSpriteFont>();
        Dictionary<String, int> ResourceCosts = new Dictionary<string, int>();
        String QuestID, Command;

		/// <summary>
		/// Size stays zero until Create sets it to the background's 800 by 100.
		/// </summary>
		public JobTileControl(Dictionary<String, String> _JobProperties, ViewControlAnchor _Anchor, Vector3 _Offset)
		{
            JobProperties = _JobProperties;
            Command = "Command-JobTile:" + JobProperties["ID"];
			Anchor = _Anchor;
			Offset = _Offset;
            // Reads the same Text value that Create shows as the title.
            QuestID = JobProperties["Text"];
			Height = 0;
			Width = 0;

		}

		public override void Update()
		{
		}

		public override void Create()
		{
			// The background's object name is set to the tile's command string.
			AddElement("Image", AssetManager.GenericDialogInstance, false);
			Elements["Image"].name = Command;

			Elements["Image"].GetComponent<exSpriteBorder>().anchor = exPlane.Anchor.TopCenter;
			// Adds a box collider and sizes it automatically to the sprite border.
			Elements["Image"].GetComponent<exCollisionHelper>().autoResizeCollision = true;
			Elements["Image"].GetComponent<exCollisionHelper>().AddBoxCollider();
			Elements["Image"].GetComponent<exCollisionHelper>().UpdateCollider();
			Elements["Image"].transform.localPosition = new Vector3(0, 0, 1);
			Elements["Image"].GetComponent<exSpriteBorder>().width = 800;
			Elements["Image"].GetComponent<exSpriteBorder>().height = 100;

            AddElement("Name", AssetManager.MediumFontInstance, false);
            // Both texts are parented to the background and left-aligned at x -380, which is 20
            // units inside its left edge, because the background is 800 wide and anchored at its
            // top center.
            Elements["Name"].transform.parent = Elements["Image"].transform;
            Elements["Name"].GetComponent<exSpriteFont>().textAlign = exSpriteFont.TextAlign.Left;
            Elements["Name"].GetComponent<exSpriteFont>().anchor = exPlane.Anchor.TopLeft;
            Elements["Name"].transform.localPosition = new Vector3(-380, -20, -1);
            Elements["Name"].GetComponent<exSpriteFont>().text = JobProperties["Text"];

            AddElement("Text", AssetManager.SmallFontInstance, false);
            Elements["Text"].transform.parent = Elements["Image"].transform;
            Elements["Text"].GetComponent<exSpriteFont>().textAlign = exSpriteFont.TextAlign.Left;
            Elements["Text"].GetComponent<exSpriteFont>().anchor = exPlane.Anchor.TopLeft;
            Elements["Text"].GetComponent<exSpriteFont>().text = JobProperties["Description"];
            Elements["Text"].transform.localPosition = new Vector3(-380, -60, -2);
			Height = 100;
			Width = 800;
		}

		public override void OnEnabled()
		{
			foreach (String Resource in ResourceTexts.Keys)
			{
				// Text turns red (0.8, 0.2, 0.2) below the cost and white otherwise; an amount
				// equal to the cost counts as affordable.
				if (Rules.GetResource(Resource) < ResourceCosts[Resource])
				{
					ResourceTexts[Resource].topColor = new Color(.8f, .2f, .2f);
					ResourceTexts[Resource].botColor = new Color(.8f, .2f, .2f);
				}
				else
				{
					ResourceTexts[Resource].topColor = new Color(1f, 1f, 1f);
					ResourceTexts[Resource].botColor = new Color(1f, 1f, 1f);
				}
			}
		}
	}
}
