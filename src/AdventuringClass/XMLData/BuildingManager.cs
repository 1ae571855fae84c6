/*
 * Loads building definitions from the Data/Buildings XML resource into the static Building
 * dictionary, keyed by ID, and keeps each building's progress (level, unlock flag, chosen ability
 * per level) as gamestate entries through Rules. Init walks the XML: it finds the "buildings"
 * element, LoadBuildingsNode hands each "building" element to LoadBuilding, and that collects the
 * attributes and nested "ability" elements. Init must run before GetAbilityInfo, which indexes the
 * dictionary. SetBuildingLevel stores a level and then refreshes the matching town actor's
 * overlays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Xml;
using QualeVel;
using QualeVel.Parts;

public static class BuildingManager
{
	public static Dictionary<String,BuildingInfo> Building;
	
	/// <summary>
	/// Passes 1 as the default, so a building with no stored level reports level 1.
	/// </summary>
	public static int GetBuildingLevel (string Building)
	{
		return Rules.GetGamestateInt("Level_"+Building,1);
	}
	
	public static void UnlockBuilding (string Class)
	{
		Rules.SetGamestateInt("U_Building_" + Class,1);
		Rules.FlushPrefs();
	}
	
	public static bool IsBuildingUnlocked(string Class)
	{
		return Rules.HasGamestate("U_Building_"+Class);
	}
	
	/// <summary>
	/// Checks tags UpgradeOverlay1 through UpgradeOverlay10 on the blueprint; the highest tag
	/// present plus one is the cap, e.g. tags 1 and 2 give 3, and no tags give 1.
	/// </summary>
	public static int GetBuildingMaxLevel(string Building)
	{
		int retVal = 1;
		for (int x=1;x<=10;x++)
		{
			if (QualeVel.ActorFactory.Factory.Blueprints[Building].HasTag("UpgradeOverlay"+x))
				retVal = x+1;
		}
		return retVal;
	}
	
	/// <summary>
	/// The level is stored before the actor lookup, so it is kept even when the building is not
	/// found; overlays refresh only when the actor has a Building part.
	/// </summary>
	public static void SetBuildingLevel (string Building, int Level)
	{
		Rules.SetGamestateInt("Level_"+Building,Level);
		Actor building = TownController.Instance.FindBuilding(Building);
		if (building == null)
		{
			Debug.LogError("Couldn't find "+Building);
			return;
		}
		QualeVel.Parts.Building b = building.GetPart<QualeVel.Parts.Building>();
		if (b != null)
			b.UpdateOverlays(true);
	}
	
	public static void SetSelectedAbility (string Building, int Level, string Selection)
	{
		Rules.SetGamestateString(Building+"_Sel_"+Level,Selection);
	}
	
	/// <summary>
	/// Levels up to 2 ignore _Version and key by the number alone; higher levels append the
	/// version, e.g. level 3 with "A" reads key "3A" and returns null when absent.
	/// </summary>
	public static BuildingAbilityInfo GetAbilityInfo (string _Building, int _Level, string _Version="")
	{
		if (_Level <= 2)
		{
			return Building[_Building].Abilities[_Level.ToString()];
		}
		else
		{
			if (Building[_Building].Abilities.ContainsKey(_Level+_Version))
				return Building[_Building].Abilities[_Level+_Version];
		}
		return null;
	}
	
	/// <summary>
	/// Levels up to 2 report the fixed "AB" without reading gamestate; higher levels return the
	/// stored choice or an empty string.
	/// </summary>
	public static string GetSelectedAbility (string Building, int Level)
	{
		if (Level <= 2)
		{
			return "AB";
		}
		if (Rules.HasGamestate(Building+"_Sel_"+Level))
		{
			return Rules.GetGamestateString(Building+"_Sel_"+Level);
		}
		else
			return string.Empty;
	}
	
	public static void CheckUnselectedBuildingAbilities ()
	{
		return;
	}
	
	public static void LevelUpBuilding (string Building)
	{
		int oldLevel = GetBuildingLevel(Building);
		SetBuildingLevel(Building,oldLevel+1);
		oldLevel++;
	}
	
	/// <summary>
	/// The dictionary is replaced on each call, so a second Init starts fresh instead of hitting
	/// duplicate IDs.
	/// </summary>
	public static void Init ()
	{
		Building = new Dictionary<String, BuildingInfo>();
		TextAsset buildingitemstext = Resources.Load("Data/Buildings") as TextAsset;
		if (buildingitemstext == null)
		{
			Debug.LogError("Could not load Buildings.xml...");
		}
		XmlReader Reader = XmlReader.Create(new StringReader(buildingitemstext.text));
		while (Reader.Read())
		{
			if (Reader.Name == "buildings")
			{
				LoadBuildingsNode(Reader);
			}
		}
	}
	
	private static void LoadBuildingsNode (XmlReader Reader)
	{
		// Each "building" start goes to LoadBuilding, which leaves the reader on that building's
		// end tag; a repeated ID makes Add throw.
		while (Reader.Read())
		{
			if (Reader.Name == "building")
			{
				BuildingInfo b = LoadBuilding(Reader);
				Building.Add(b.ID,b);
			}
		}
	}
	
	public static BuildingInfo LoadBuilding (XmlReader Reader)
	{
		BuildingInfo theBuilding = new BuildingInfo();
		theBuilding.ID = Reader.GetAttribute("ID");
		theBuilding.Image = Reader.GetAttribute("Image");			
		theBuilding.Class = Reader.GetAttribute("Class");
		theBuilding.DisplayName = Reader.GetAttribute("DisplayName");
		
		// A self-closing building has no children, so returning here keeps the loop below from
		// reading into the next sibling.
		if (Reader.NodeType == XmlNodeType.EndElement || Reader.IsEmptyElement)
			return theBuilding;
		while (Reader.Read())
		{
			if (Reader.Name == "ability" && Reader.NodeType != XmlNodeType.EndElement)
			{
				BuildingAbilityInfo Ability = new BuildingAbilityInfo();
				Ability.Level = Reader.GetAttribute("Level");
				Ability.Name = Reader.GetAttribute("Name");
				Ability.Icon = Reader.GetAttribute("Icon");
				// Steps onto the text node inside the ability element, whose value becomes the
				// description.
				Reader.Read();
				Ability.Description = Reader.Value;
				
				theBuilding.Abilities.Add(Ability.Level,Ability);
			}

			// Stopping on this building's closing tag lets LoadBuildingsNode continue with the
			// next sibling.
			if (Reader.NodeType == XmlNodeType.EndElement && Reader.Name == "building")
			{
				return theBuilding;
			}
		
		}
		return theBuilding;
	}
}
