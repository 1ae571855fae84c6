/*
 * Builds one results-screen tile from a reward string. "Gold" and "Jewel" list each nonzero source
 * as a row followed by a total row, "Item:name" shows a blueprint, and "Award:" strings show a
 * building, jewels, a shop item, a skill or a villager. "Award:G:n" only adds gold to the
 * controller and draws nothing. The shared backplate prefab is sized and given a collider first,
 * each branch then grows its height, and the control's final width and height are read back from
 * it.
 */
namespace QualeVel
{
	using UnityEngine;
	using System.Collections.Generic;

	class ResultRewardTile : ViewControl
	{
		string Resource;
		List<AdventureController.CollectionEntry> Journal = new List<AdventureController.CollectionEntry>();

		public override void Create()
		{
			// SpritePrefab refers to the same object as the AssetManager field, so the size,
			// collider and later height changes all land on that object. Each tile starts again
			// from 800 by 100.
			GameObject SpritePrefab = AssetManager.ResultsBackplatePrefab;
			SpritePrefab.GetComponent<exSpriteBorder>().width = 800;
			SpritePrefab.GetComponent<exSpriteBorder>().height = 100;
			SpritePrefab.GetComponent<exSpriteBorder>().Commit();
			SpritePrefab.AddComponent<exCollisionHelper>();
			SpritePrefab.GetComponent<exCollisionHelper>().autoResizeCollision = true;
			// A mesh collider is added, and the border mesh is then written into its shared mesh
			// so the collision area matches the plate.
			SpritePrefab.GetComponent<exCollisionHelper>().AddMeshCollider();
			(SpritePrefab.GetComponent<exSpriteBorder>()).ForceUpdateMesh(SpritePrefab.GetComponent<MeshCollider>().sharedMesh);
			
			AddElement("Plate", SpritePrefab, false);

			bool FlushRewardGold = false;
			string Backplate = string.Empty;
			ViewLabelSize Size = ViewLabelSize.Small;
            if (Rules.IsSmallFormFactor())
            {
                Size = ViewLabelSize.Medium;
            }

          	// On small form factor screens, titles are raised 8 units. For example, the gold
          	// title's y goes from -20 to -12.
          	int ExtraOffset = 0;
            if(Rules.IsSmallFormFactor())
            {
                ExtraOffset += 8;
            }

            if (Resource == "Gold")
			{	
				Backplate = "AdventureUIAtlas1,coin";
				AddChild("Label", new ViewLabel("Looted gold", Size, ViewControlAnchor.TopLeft, new Vector3(55, -20 + ExtraOffset, -1), 0));
				// The coin is placed 70 units past the label's measured width, so it follows the
				// text whatever its length.
				AddChild("Image", new ViewImage("AdventureUIAtlas1,coin", ViewControlAnchor.TopLeft, new Vector3((this["Label"]).Width + 70, -18, -1), 1, false));
				// Only sources with a positive amount become journal entries. The block after the
				// branches turns each entry into a row and sums them.
				if(AdventureController.Controller.RewardGoldCollected > 0) Journal.Add(new AdventureController.CollectionEntry("Class reward", AdventureController.Controller.RewardGoldCollected));
				if(AdventureController.Controller.MonsterGoldCollected > 0) Journal.Add(new AdventureController.CollectionEntry("Looted from monsters", AdventureController.Controller.MonsterGoldCollected));
				if(AdventureController.Controller.JarGoldCollected > 0) Journal.Add(new AdventureController.CollectionEntry("Looted from jars", AdventureController.Controller.JarGoldCollected));
				if(AdventureController.Controller.LeafGoldCollected > 0) Journal.Add(new AdventureController.CollectionEntry("Looted from leaves", AdventureController.Controller.LeafGoldCollected));
				FlushRewardGold = true;
			}
			else if(Resource == "Jewel")
			{
				Backplate = "AdventureUIAtlas1,gem";
				AddChild("Label", new ViewLabel("Pine cones", Size, ViewControlAnchor.TopLeft, new Vector3(50, -23 + ExtraOffset, -1), 0));
				AddChild("Image", new ViewImage("AdventureUIAtlas1,gem", ViewControlAnchor.TopLeft, new Vector3(150, -21, -1), 1, false));
				if(AdventureController.Controller.JewelsCollected > 0) Journal.Add(new AdventureController.CollectionEntry("Looted from monsters", AdventureController.Controller.JewelsCollected));
				FlushRewardGold = true;
			}
			else if(Resource.StartsWith("Item:"))
			{
				// Index 1 is the text between the first and second colon, so "Item:Sword" looks up
				// the blueprint "Sword".
				string ResourceItem = Resource.Split (':')[1];
				ActorBlueprint ab = ActorFactory.Factory.Blueprints[ResourceItem];
				Backplate = "BaseAtlas1,Blank";
				// Line breaks in the display name become spaces so the title stays on one line.
				AddChild("Label", new ViewLabel("New item found: " + ab.GetTag("DisplayName", string.Empty).Replace("\n", " ").Replace("\r", " ") + "!", Size, ViewControlAnchor.TopLeft, new Vector3(50, -23 + ExtraOffset, -1), 0));
				AddChild("Image", new ViewImage(ab.GetTag("Image", string.Empty), ViewControlAnchor.TopLeft, new Vector3(70, -120, -1), 1, false));
				AddChild("Description", new ViewLabel(ab.GetTag("Text", string.Empty), ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(150, -70, -1), 0));
				// Item tiles grow by 50 to fit the description.
				SpritePrefab.GetComponent<exSpriteBorder>().height += 50;
			}
			else if(Resource.StartsWith("Award:"))
			{
				string AwardType = Resource.Split (':')[1];
				if(AwardType == "B")
				{
					// Any exception here leaves the children already added in place and skips the
					// 300 unit height increase.
					try
					{	
						string BuildingName = Resource.Split (':')[2];
						ActorBlueprint ab = ActorFactory.Factory.Blueprints[BuildingName];
						Backplate = "BaseAtlas1,Blank";
						AddChild("Image", new ViewImage(ab.GetTag("Image_Default", string.Empty), ViewControlAnchor.TopLeft, new Vector3(70, -120, -1), 1, false));
						AddChild("Label", new ViewLabel("New building available: " + BuildingName + "!", Size, ViewControlAnchor.TopLeft, new Vector3(50, -23 + ExtraOffset, -1), 0));
						AddChild("Description", new ViewLabel(ViewChat.ClipText(ab.GetTag("BuildingDescription", string.Empty), AssetManager.MediumFontInstance.GetComponent<exSpriteFont>(), 400, false), ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(390, -140, -1), 0));
						SpritePrefab.GetComponent<exSpriteBorder>().height += 300;
					}
					catch
					{
					}
				}
				else if(AwardType == "J")
				{
					Backplate = "BaseAtlas1,Blank";
					AddChild("Label", new ViewLabel("Jewels awarded!", Size, ViewControlAnchor.TopLeft, new Vector3(70, -23, -1), 0));
					AddChild("Image", new ViewImage("AdventureUIAtlas1,gem", ViewControlAnchor.TopLeft, new Vector3(50, -23, -1), 1, false));
				}
				else if(AwardType == "G")
				{
					// Gold awards add to RewardGoldCollected without drawing anything. The text
					// after the second colon is parsed as a 16-bit integer, so "Award:G:250" adds
					// 250, while non-numeric text or values outside -32768..32767 throw.
					AdventureController.Controller.RewardGoldCollected += System.Convert.ToInt16(Resource.Split (':')[2]);
				}
				else if(AwardType == "I")
				{
					Backplate = "BaseAtlas1,Blank";
					try
					{
						string ItemName = Resource.Split (':')[2];
						ActorBlueprint ab = ActorFactory.Factory.Blueprints[ItemName];
						AddChild("Label", new ViewLabel("New item available in shop: " + ab.GetTag("DisplayName", string.Empty), Size, ViewControlAnchor.TopLeft, new Vector3(70, -23, -1), 0));
						AddChild("Image", new ViewImage("BaseAtlas1,Blank", ViewControlAnchor.TopLeft, new Vector3(50, -23, -1), 1, false));
					}
					catch(System.Exception e)
					{
						AddChild("Label", new ViewLabel(e.ToString(), Size, ViewControlAnchor.TopLeft, new Vector3(70, -23, -1), 0));
						AddChild("Image", new ViewImage("BaseAtlas1,Blank", ViewControlAnchor.TopLeft, new Vector3(50, -23, -1), 1, false));
					}

				}
				else if(AwardType == "S")
				{
					try
					{
						string AbilityName = Resource.Split (':')[2];
						Backplate = "BaseAtlas1,Blank";
						AbilityInfo ai = ClassManager.AbilityByID[AbilityName];
						AddChild("Label", new ViewLabel(ai.AdventuringClass + " skill unlocked: " + ai.Name + "!", Size, ViewControlAnchor.TopLeft, new Vector3(50, -23, -1), 0));
						AddChild("Image", new ViewImage(ai.Icon, ViewControlAnchor.TopLeft, new Vector3(70, -120, -1), 1, false));
						AddChild("Description", new ViewLabel(ViewChat.ClipText(ai.Description, AssetManager.MediumFontInstance.GetComponent<exSpriteFont>(), 600, false), ViewLabelSize.Medium, ViewControlAnchor.TopLeft, new Vector3(150, -120, -1), 0));
						SpritePrefab.GetComponent<exSpriteBorder>().height += 300;
					}
					catch
					{
						// A bad skill id is logged, and the tile keeps only the children added
						// before the failure.
						Debug.LogError("Invalid skill: " + Resource);
					}
				}
				else if(AwardType == "M")
				{
					string TownsfolkName = Resource.Split (':')[2];
					ActorBlueprint ab = ActorFactory.Factory.Blueprints[TownsfolkName];
					// The display name falls back to the raw id when the blueprint has no
					// DisplayName tag.
					string DisplayName = ab.GetTag("DisplayName", TownsfolkName);
					Backplate = "ABaseAtlas1,Blank";
					AddChild("Label", new ViewLabel("New villager: " + DisplayName + "!", Size, ViewControlAnchor.TopLeft, new Vector3(50, -23 + ExtraOffset, -1), 0));
					AddChild("Image", new ViewAnimation(ab.GetTag("Animation_Idle", string.Empty), Actor.ParseImageRemap(ab.GetTag("ImageRemap", null)), ViewControlAnchor.TopLeft, new Vector3(140, -200, -1), true));

					// The description is clipped using the font of the title label's Text element,
					// at width 550.
					AddChild("Description", new ViewLabel(ViewChat.ClipText("A new villager has joined your town!", (this["Label"]).Elements["Text"].GetComponent<exSpriteFont>(), 550, false), Size, ViewControlAnchor.TopLeft, new Vector3(230, -140, -1), 0));
					SpritePrefab.GetComponent<exSpriteBorder>().height += 200;
				}
			}

			// Only the Gold and Jewel branches set this flag.
			if(FlushRewardGold)
			{
				// Rows are numbered from 1, each 47 units lower than the last. With two entries,
				// the rows sit at y -97 and -144, and ReferenceEntry ends at 3.
				int ReferenceEntry = 1;
				int Total = 0;
				int ExtraOffset2 = 0;
				if(Rules.IsSmallFormFactor())
				{
					ExtraOffset2 += 10;
				}
				
				foreach(AdventureController.CollectionEntry CE in Journal)
				{
					AddChild("Entry" + ReferenceEntry, new ResultRewardEntry(ViewControlAnchor.TopLeft, CE.Message, CE.Amount, Backplate, new Vector3(60 + ExtraOffset2, -50 - (47 * ReferenceEntry), 0)));
						Total += CE.Amount;
						ReferenceEntry++;
					
					SpritePrefab.GetComponent<exSpriteBorder>().height += 50;
				}

				for(int i=0; i<26; i++)
				{
					// Twenty-six grid pieces, 27 units apart from x 52 to 727, draw a divider just
					// below the last row. With two entries it sits at y -62 - 141 = -203.
					AddChild("hgrid" + i, new ViewImage("AdventureUIAtlas1,hgrid", ViewControlAnchor.TopLeft, new Vector3(52 + (27 * i), -62 - (47 * ReferenceEntry), -15), 1, false));
				}

				// The total row goes 8 units under the divider, at y -211 for two entries. Such a
				// tile ends 100 + 50 + 50 + 100 = 300 high. With an empty journal, a zero total
				// still appears and the height is 200.
				AddChild("Total", new ResultRewardEntry(ViewControlAnchor.TopLeft, "TOTAL", Total, Backplate, new Vector3(60 + ExtraOffset2, -70 - (47 * ReferenceEntry), -5)));
				SpritePrefab.GetComponent<exSpriteBorder>().height += 100;
			}

			// The control takes its final size from the plate after every branch has grown it.
			Width = SpritePrefab.GetComponent<exSpriteBorder>().width;
			Height = SpritePrefab.GetComponent<exSpriteBorder>().height;
		}

		/// <summary>
		/// Stores the values only; all children are built in Create.
		/// </summary>
		public ResultRewardTile(ViewControlAnchor _Anchor, string _Resource, Vector3 _Offset)
		{
			Resource = _Resource;
			this.Offset = _Offset;
			this.Anchor = _Anchor;
		}
	}
}
