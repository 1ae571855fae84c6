/*
 * Loads class and ability definitions from the Data/Classes XML resource into static lookup
 * tables, then tracks each player's class unlocks, levels, owned abilities and level-up choices as
 * Rules gamestate keys. Init must run before any lookup, because Class, AbilityByID and
 * AbilityByClass start out null. LoadClassesNode and LoadClass share one XmlReader that only moves
 * forward. Each ability goes into its class's Abilities and into the global indexes. Levels 1 to 4
 * grant a fixed ability, while higher levels open the PickClassAbility view, and the chosen
 * ability is stored under Class_Sel_Level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using System.Xml;
using QualeVel;

public class ClassInfo
{
	public String ID;
	public String Image;
	public String Building;
	public String DisplayName;
	
	/// <summary>
	/// An ability with a Level attribute is stored twice here: once under the level string, such as
	/// "3", and once under its ID. GetAbilityInfo and LevelUpClass look abilities up by the level
	/// key.
	/// </summary>
	public Dictionary<String,AbilityInfo> Abilities = new Dictionary<string, AbilityInfo>();
	public List<string> AbilityIDs = new List<string>();
}
	
public class AbilityInfo
{
	public string Parent;
	public string ID;
	public string Cost;
	public string Name;
	public string Stamina;
	public string Dungeon;
	public string AdventuringClass;
	public string Class;
	public string Icon;
	public string Description;
}

public static class ClassManager
{
	public static string GetRandomClass ()
	{
		while(true)
		{
			// Any index not listed below keeps the Farmer default. The loop keeps drawing until
			// IsClassUnlocked accepts the class.
			int idx = Rules.Random(1,6);
			
			string Class = "Farmer";
			if (idx == 1)
				Class = "Farmer";
			if (idx == 2)
				Class = "Thief";
			if (idx == 3)
				Class = "Archer";
			if (idx == 4)
				Class = "Warrior";
			if (idx == 5)
				Class = "Vampire";
			if (idx == 6)
				Class = "Wizard";
			
			if (IsClassUnlocked(Class))
				return Class;
		}
	}
	
	public static void UnlockClass (string Class)
	{
		Rules.SetGamestateInt("U_Class_" + Class,1);
		Rules.FlushPrefs();
	}
	
	public static bool IsClassUnlocked(string Class)
	{
		// Farmer, Thief, Warrior and Archer unlock at tutorial stage 31, Vampire at 46 and Wizard
		// at 63. Below those stages, a class counts as unlocked only through the U_Class_ flag
		// written by UnlockClass.
		if (Class == "Farmer" && TownController.Instance.TutorialStage >=31)
			return true;
		if (Class == "Thief" && TownController.Instance.TutorialStage >=31)
			return true;
		if (Class == "Warrior" && TownController.Instance.TutorialStage >=31)
			return true;
		if (Class == "Archer" && TownController.Instance.TutorialStage >=31)
			return true;
		if (Class == "Vampire" && TownController.Instance.TutorialStage >=46)
			return true;
		if (Class == "Wizard" && TownController.Instance.TutorialStage >=63)
			return true;
		return Rules.HasGamestate("U_Class_"+Class);
	}
	
	public static bool IsAbilityUnlocked(string ID)
	{
		// An ability with no Dungeon attribute is always available. Otherwise the dungeon must
		// have been won with the ability's owning class, which LoadClass copies from the class ID.
		if (string.IsNullOrEmpty(AbilityByID[ID].Dungeon))
			return true;
		
		return Rules.WonDungeonWithClass(AbilityByID[ID].Dungeon,AbilityByID[ID].AdventuringClass);
	}
	
	public static void SetClassLevel (string Class, int Level)
	{
		Rules.SetGamestateInt(Class+"_Level",Level);
	}
	
	public static void SetSelectedAbility (string Class, int Level, string Selection)
	{
		Rules.SetGamestateString(Class+"_Sel_"+Level,Selection);
	}
	
	public static AbilityInfo GetAbilityInfo (string _Class, int _Level, string _Version="")
	{
		// Levels up to 4 have one fixed ability keyed by the bare level number. Higher levels are
		// keyed by level plus version, so level 5 with version "B" looks up "5B" and gives null
		// when that key is absent.
		if (_Level <= 4)
		{
			return Class[_Class].Abilities[_Level.ToString()];
		}
		else
		{
			if (Class[_Class].Abilities.ContainsKey(_Level+_Version))
				return Class[_Class].Abilities[_Level+_Version];
		}
		return null;
	}
	
	public static string GetBuildingForClass(string ID)
	{
		return Class[ID].Building;
	}
	
	public static void UnsetAbility(string ID)
	{
		Rules.SetGamestateInt(ID,0);
	}
	
	public static Dictionary<string,AbilityInfo> AbilityByClass = null;
	public static Dictionary<string,AbilityInfo> AbilityByID = null;
	public static void SetTemporaryAbility(string ID)
	{
		if (ID == null)
			return;
			
		// Temporary abilities live only in memory. They count for HasAbility but are never written
		// to gamestate, and Init clears them.
		if (!TempAbilities.ContainsKey(ID))
			TempAbilities.Add(ID,true);
	}
	
	public static void SetAbility(string ID)
	{
		// Only the first acquisition has any effect. If the ability's Cost mentions Lumber, its
		// class goes up one level (for example 2 to 3) without the dialog or pick view that
		// LevelUpClass shows.
		if (Rules.GetGamestateInt(ID,0) == 0)
		{
			// newly acquired ability
			Rules.SetGamestateInt(ID,1);
			
			if (AbilityByID[ID].Cost.Contains("Lumber"))
				IncrementClassLevel(AbilityByID[ID].AdventuringClass);
		}
	}
	
	static Dictionary<string,bool> TempAbilities = new Dictionary<string, bool>();
	public static bool HasAbility(string ID)
	{
		if (TempAbilities.ContainsKey(ID) || Rules.GetGamestateInt(ID,0) != 0)
			return true;
		else
			return false;
	}
	
	public static void IncrementClassLevel (string Class)
	{
		SetClassLevel(Class,GetClassLevel(Class) + 1);
	}
	
	public static int GetClassLevel (string Class)
	{
		// A class with no stored level counts as level 1.
		return Rules.GetGamestateInt(Class+"_Level",1);
	}
	
	public static int GetPurchasedAbilityUpgrades(string Ability)
	{
		int retVal = 0;
		// Counts the owned abilities whose Parent matches the given ID, temporary ones included.
		foreach (string s in AbilityByID.Keys)
		{
			if (AbilityByID[s].Parent == Ability && HasAbility(s))
				retVal++;
		}
		return retVal;
	}
	
	public static string GetSelectedAbility (string Class, int Level)
	{
		if (Rules.HasGamestate(Class+"_Sel_"+Level))
		{
			return Rules.GetGamestateString(Class+"_Sel_"+Level);
		}
		else
			return string.Empty;
	}
	
	public static Dictionary<String,ClassInfo> Class = null;
	public static void CheckUnselectedClassAbilities ()
	{
		foreach (string ClassID in Class.Keys)
		{
			int ClassLevel = GetClassLevel(ClassID);
			if (ClassLevel > 4)
			{
				// Starts at level 5 because levels 1 to 4 need no choice. It opens the pick view
				// for the first class and level missing a selection, then returns, so each call
				// shows at most one prompt.
				for (int i=5;i<=ClassLevel;i++)
				{
					if (GetSelectedAbility(ClassID,i) == string.Empty)
					{
						PickClassAbilityView.SelectedClass = ClassID;
						PickClassAbilityView.Level = i;
						ViewManager.Manager.SetView("PickClassAbility");
						return;
					}
				}
			}
		}
	}
	
	public static void LevelUpClass (string Class)
	{
		int oldLevel = GetClassLevel(Class);
		SetClassLevel(Class,oldLevel+1);
		// From here on, oldLevel holds the new level.
		oldLevel++;
		StringBuilder sb = new StringBuilder("Your "+Class+"s reach level "+oldLevel+"!\n\n");
		
		if (oldLevel <= 4)
		{
			sb.Append("You've unlocked "+ClassManager.Class[Class].Abilities[oldLevel.ToString()].Name+"\n\n");
			// Marks the level's fixed ability as owned by writing gamestate directly, so
			// SetAbility's Lumber check does not run.
			Rules.SetGamestateInt(ClassManager.Class[Class].Abilities[oldLevel.ToString()].ID,1);
			sb.Append(ClassManager.Class[Class].Abilities[oldLevel.ToString()].Description);
			
			ViewManager.Manager.ShowDialog(sb.ToString(),"Class Unlock");
		}
		else
		{
			PickClassAbilityView.SelectedClass = Class;
			PickClassAbilityView.Level = oldLevel;
			ViewManager.Manager.SetView("PickClassAbility");
		}
	}
	
	public static void Init ()
	{
		Class = new Dictionary<String, ClassInfo>();
		AbilityByClass = new Dictionary<string, AbilityInfo>();
		AbilityByID = new Dictionary<string, AbilityInfo>();
		TempAbilities = new Dictionary<string, bool>();
		
		TextAsset itemstext = Resources.Load("Data/Classes") as TextAsset;
		if (itemstext == null)
		{
			Debug.LogError("Could not load Classes.xml...");	
		}
		XmlReader Reader = XmlReader.Create(new StringReader(itemstext.text));
		while (Reader.Read())
		{
			if (Reader.Name == "classes")
			{
				LoadClassesNode(Reader);
			}
		}
		
		// Grants one starting ability per class. These calls need AbilityByID to be filled, so
		// they must come after parsing.
		SetAbility("UA_F_Hok");
		SetAbility("UA_T_Hid");
		SetAbility("UA_A_FA");
		SetAbility("UA_W_CH");
		SetAbility("UA_WZ_MM");
		SetAbility("UA_V_CS");
	}
	
	private static void LoadClassesNode (XmlReader Reader)
	{
		while (Reader.Read())
		{
			if (Reader.Name == "class")
			{
				ClassInfo b = LoadClass(Reader);
				Class.Add(b.ID,b);
			}
		}
	}
	
	public static ClassInfo LoadClass (XmlReader Reader)
	{
		ClassInfo theClass = new ClassInfo();
		theClass.ID = Reader.GetAttribute("ID");
		theClass.Image = Reader.GetAttribute("Image");			
		theClass.Building = Reader.GetAttribute("Building");
		theClass.DisplayName = Reader.GetAttribute("DisplayName");
		
		
		// LoadClass is entered on the class start tag. An empty class element has no abilities, so
		// the class is returned with its attributes only.
		if (Reader.NodeType == XmlNodeType.EndElement || Reader.IsEmptyElement)
			return theClass;
		while (Reader.Read())
		{
			if (Reader.Name == "ability" && Reader.NodeType != XmlNodeType.EndElement)
			{
				AbilityInfo Ability = new AbilityInfo();
				Ability.Parent = Reader.GetAttribute("Parent");
				Ability.Cost = Reader.GetAttribute("Cost");
				Ability.ID = Reader.GetAttribute("ID");
				Ability.Name = Reader.GetAttribute("Name");
				Ability.Class = Reader.GetAttribute("Class");
				Ability.Icon = Reader.GetAttribute("Icon");
				Ability.Dungeon = Reader.GetAttribute("Dungeon");
				Ability.Stamina = Reader.GetAttribute("Stamina");
				Ability.AdventuringClass = theClass.ID;
				// The level key is added before the ID key. A duplicate level makes Add throw
				// before the description is read.
				if (Reader.GetAttribute("Level") != null)
					theClass.Abilities.Add(Reader.GetAttribute("Level"),Ability);
				// Moves to the child text node so that Value gives the description.
				Reader.Read();
				Ability.Description = Reader.Value;
				// On a duplicate key, the ability ID is logged and the exception is rethrown, so
				// the clashing XML entry can be found.
				try
				{
					theClass.Abilities.Add(Ability.ID,Ability);
					theClass.AbilityIDs.Add(Ability.ID);
				}
				catch (System.Exception e)
				{
					Debug.Log (Ability.ID);
					throw (e);
				}
				// AbilityByClass is keyed by the Class attribute, so two abilities with the same
				// Class value make Add throw.
				if (!string.IsNullOrEmpty(Ability.Class))
					AbilityByClass.Add(Ability.Class,Ability);
				
				if (Ability.ID != null)
					AbilityByID.Add(Ability.ID, Ability);
			}

			// Returning at the class end tag leaves the reader there, so LoadClassesNode can go on
			// to the next class element.
			if (Reader.NodeType == XmlNodeType.EndElement && Reader.Name == "class")
			{
				return theClass;
			}
		
		}
		return theClass;
	}
}
