using UnityEngine;
using System.Collections.Generic;
using System;
using System.Reflection;
using System.Text;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using QualeVel;
using QualeVel.Parts;
using QualeVel.Particles;
using Wintellect.PowerCollections;

public static class Rules
{
	/// <summary>
	/// Shared random source, created on the first read of Rand; assigning an instance here before
	/// that makes every random helper below draw from it.
	/// </summary>
	public static System.Random _Rnd = null;
	public static string[] Resources = new string[] { "Gold", "Jewel" }; 
	public static string[] OrdinalDirections = new string[] { "N", "S", "E", "W" };
	/// <summary>
	/// The first four entries match OrdinalDirections, so indices 0..3 pick a cardinal direction
	/// and 0..7 pick any of the eight.
	/// </summary>
	public static string[] Directions = new string[] { "N", "S", "E", "W", "NW", "NE", "SE", "SW" };
	/// <summary>
	/// Parsed lazily from the "RNodes" string; null means not yet parsed, including after
	/// ClearCaches.
	/// </summary>
	static List<ResourceNodeEntry> ResourceNodes = null;

	/// <summary>
	/// Keyed by building ID, with values that are DateTime ticks of when construction ends; stays
	/// null until BuildingEndTimes first loads it from "BCTimes".
	/// </summary>
	static Dictionary<string, long> _BuildingStartTimes = null;

	public const int HealthTypes = 1; // 0 = Hearts, 1 = Circle, 3 = Square
	public const bool bFourWay = true;

	public static System.Random Rand
	{
		get
		{
			if (_Rnd == null)
			{
				_Rnd = new System.Random();
			}	
			return _Rnd;
		}
	}

	public static bool IsChristmas
	{
		get
		{
			return false;
		}
	}

	public static bool IsMerryChristmas
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// One resource spawn point as persisted in "RNodes"; SpawnTime is local time and is compared
	/// against DateTime.Now by AdvanceSoonestNode.
	/// </summary>
	public class ResourceNodeEntry
	{
		public bool Primary;
		public string ID;
		public DateTime SpawnTime;
		public string Type;

		public override string ToString()
		{
			return "" + Type + " " + ID + " " + Primary + " " + SpawnTime.ToString();
		}
	}

	/// <summary>
	/// True when the player actor has any of three frost weapon-mod parts; reads
	/// AdventureController.Controller.Player, so that must exist when this is called.
	/// </summary>
	public static bool HasFreezingWeaponEquipped()
	{
		if (AdventureController.Controller.Player.HasPart("WeaponmodBitingFrost"))
			return true;
		if (AdventureController.Controller.Player.HasPart("WeaponmodFreezing"))
			return true;
		if (AdventureController.Controller.Player.HasPart("WeaponmodFrostbarb"))
			return true;
		return false;
	}
	/// <summary>
	/// Same check against three fire weapon-mod parts.
	/// </summary>
	public static bool HasFlamingWeaponEquipped()
	{
		if (AdventureController.Controller.Player.HasPart("WeaponmodFireWhip"))
			return true;
		if (AdventureController.Controller.Player.HasPart("WeaponmodFlaming"))
			return true;
		if (AdventureController.Controller.Player.HasPart("WeaponmodDancingFlames"))
			return true;
		return false;
	}
	
	/// <summary>
	/// Each level of the "CHEAP" upgrade removes 10% and the result is rounded up: at level 2 a
	/// cost of 99 becomes 99 × 0.8 = 79.2, returned as 80. At level 0, Cost is returned unchanged.
	/// </summary>
	public static int AdjustGoldCost(int Cost)
	{
		float Adjustment = 1.0f;

		Adjustment -= 0.1f * GetUpgradeLevel("CHEAP"); 

		return (int)Math.Ceiling(Cost * Adjustment);
	}

	/// <summary>
	/// Upgrades are stored as plain ints under "UPG_" plus the ID, and a missing key reads as level
	/// 0.
	/// </summary>
	public static int GetUpgradeLevel(string UpgradeID)
	{
		return GetGamestateInt("UPG_" + UpgradeID, 0);
	}

	public static int SetUpgradeLevel(string UpgradeID, int Level)
	{
		SetGamestateInt("UPG_" + UpgradeID, Level);
		return Level;
	}

	/// <summary>
	/// Tries the ArmorPart, WeaponPart and AccessoryPart tags in that order. Each names a class in
	/// QualeVel.Parts whose public static parameterless GetText is invoked by reflection. A missing
	/// type or method, or any exception, falls through to the next tag, then to the Text tag, then
	/// to the fixed fallback.
	/// </summary>
	public static string GetItemDescription(string ItemID)
	{
		if (!ActorFactory.Factory.Blueprints.ContainsKey(ItemID))
			return "<unknown item>";

		if (ActorFactory.Factory.Blueprints[ItemID].HasTag("ArmorPart"))
		{
			try
			{
				// Type.GetType with a namespace-qualified name but no assembly name only searches
				// the calling assembly and mscorlib.
				System.Type T = System.Type.GetType("QualeVel.Parts." + ActorFactory.Factory.Blueprints[ItemID].GetTag("ArmorPart", string.Empty));
				if (T != null)
				{
					MethodInfo methodinfo = T.GetMethod("GetText");
					if (methodinfo != null)
						return (string)methodinfo.Invoke(null, null);

				}
			}
			catch
			{ }
		
		}

		if (ActorFactory.Factory.Blueprints[ItemID].HasTag("WeaponPart"))
		{
			try
			{
				System.Type T = System.Type.GetType("QualeVel.Parts." + ActorFactory.Factory.Blueprints[ItemID].GetTag("WeaponPart", string.Empty));
				if (T != null)
				{
					MethodInfo methodinfo = T.GetMethod("GetText");
					if (methodinfo != null)
						return (string)methodinfo.Invoke(null, null);

				}
			}
			catch
			{ }

		}

		if (ActorFactory.Factory.Blueprints[ItemID].HasTag("AccessoryPart"))
		{
			try
			{
				System.Type T = System.Type.GetType("QualeVel.Parts." + ActorFactory.Factory.Blueprints[ItemID].GetTag("AccessoryPart", string.Empty));
				if (T != null)
				{
					MethodInfo methodinfo = T.GetMethod("GetText");
					if (methodinfo != null)
						return (string)methodinfo.Invoke(null, null);

				}
			}
			catch
			{ }

		}

		if (ActorFactory.Factory.Blueprints[ItemID].HasTag("Text"))
		{
			return ActorFactory.Factory.Blueprints[ItemID].GetTag("Text", string.Empty);
		}

		return "A hideous specimen.";
	}

	/// <summary>
	/// Random is inclusive at both ends, so 0..7 covers all eight entries.
	/// </summary>
	public static string GetRandomDirection()
	{
		return Directions[Rules.Random(0, 7)];
	}

	/// <summary>
	/// Returns the four cardinal letters in random order.
	/// </summary>
	public static string[] GetRandomCardinalDirections()
	{
		return Algorithms.RandomShuffle(OrdinalDirections);
	}

	/// <summary>
	/// Indices 0..3 of Directions are N, S, E and W only.
	/// </summary>
	public static string GetRandomCardinalDirection()
	{
		return Directions[Rules.Random(0, 3)];
	}

	/// <summary>
	/// Redraws until the pick differs from the excluded direction; if ExcludeDirection is not one
	/// of the four cardinals, the first draw is returned.
	/// </summary>
	public static string GetRandomCardinalDirectionExcept(string ExcludeDirection)
	{
		string Result = ExcludeDirection;

		while (Result == ExcludeDirection)
		{
			Result = Directions[Rules.Random(0, 3)];
		}

		return Result;
	}

	/// <summary>
	/// Appends each difficulty suffix and hands it to WonDungeon, which upper-cases the whole ID,
	/// so "Woods1" probes DW_WOODS1_EASY, DW_WOODS1_HARD and DW_WOODS1_SAVAGE.
	/// </summary>
	public static bool WonDungeonOnAnyLevel(string ID)
	{
		return WonDungeon(ID + "_Easy") || WonDungeon(ID + "_Hard") || WonDungeon(ID + "_Savage");
	}

	/// <summary>
	/// The first probe, "DW_" plus the upper-cased ID, is the key SetWonDungeon writes for the base
	/// dungeon name at any difficulty, for example DW_WOODS1 after a Woods1_Hard win.
	/// </summary>
	public static bool WonDungeon(string ID)
	{
		if (HasGamestate("DW_" + ID.ToUpper()))
			return true;
		if (HasGamestate("DW_" + ID.ToUpper() + "_Easy"))
			return true;
		if (HasGamestate("DW_" + ID.ToUpper() + "_Hard"))
			return true;
		if (HasGamestate("DW_" + ID.ToUpper() + "_Savage"))
			return true;

					return false;
	}

	/// <summary>
	/// Keys are fully upper-cased as DW_&lt;CLASS&gt;_&lt;ID&gt;_SAVAGE, so ("Woods1", "Thief")
	/// checks DW_THIEF_WOODS1_SAVAGE.
	/// </summary>
	public static bool WonDungeonSavageWithClass(string ID, string Class)
	{
		if (HasGamestate("DW_" + Class.ToUpper() + "_" + ID.ToUpper() + "_SAVAGE"))
			return true;
			return false;
	}

	public static bool WonDungeonHardWithClass(string ID, string Class)
	{
		if (HasGamestate("DW_" + Class.ToUpper() + "_" + ID.ToUpper() + "_HARD"))
			return true;
		return false;
	}

	/// <summary>
	/// Succeeds if the class has a win under the plain ID or any suffix; an ID that already carries
	/// a suffix, such as "Woods1_Savage", makes the first probe DW_&lt;CLASS&gt;_WOODS1_SAVAGE,
	/// which SetWonDungeon writes.
	/// </summary>
	public static bool WonDungeonWithClass(string ID, string Class)
	{
		if (HasGamestate("DW_" + Class.ToUpper() + "_" + ID.ToUpper()))
			return true;
		if (HasGamestate("DW_" + Class.ToUpper() + "_" + ID.ToUpper() + "_EASY"))
			return true;
		if (HasGamestate("DW_" + Class.ToUpper() + "_" + ID.ToUpper() + "_HARD"))
			return true;
		if (HasGamestate("DW_" + Class.ToUpper() + "_" + ID.ToUpper() + "_SAVAGE"))
			return true;
		return false;
	}

	/// <summary>
	/// Stops at the first of the ten savage dungeons not yet won by all six classes.
	/// </summary>
	public static bool WonAllSavageDungeonsWithEveryClass()
	{
		if (!WonDungeonWithEveryClass("Woods1_Savage")) 
			return false;
		if (!WonDungeonWithEveryClass("Woods2_Savage"))
			return false;
		if (!WonDungeonWithEveryClass("Woods3_Savage"))
			return false;
		if (!WonDungeonWithEveryClass("Hills1_Savage"))
			return false;
		if (!WonDungeonWithEveryClass("Hills2_Savage"))
			return false;
		if (!WonDungeonWithEveryClass("Hills3_Savage"))
			return false;
		if (!WonDungeonWithEveryClass("Swamp1_Savage"))
			return false;
		if (!WonDungeonWithEveryClass("Swamp2_Savage"))
			return false;
		if (!WonDungeonWithEveryClass("Swamp3_Savage"))
			return false;
		if (!WonDungeonWithEveryClass("Ice1_Savage"))
			return false;

		return true;
	}

	/// <summary>
	/// Requires a win record for each of the six classes; the ID is passed through unchanged, so
	/// the difficulty is whatever suffix it carries.
	/// </summary>
	public static bool WonDungeonWithEveryClass(string ID)
	{
		if (!WonDungeonWithClass(ID, "Farmer"))
			return false;
		if (!WonDungeonWithClass(ID, "Warrior"))
			return false;
		if (!WonDungeonWithClass(ID, "Thief"))
			return false;
		if (!WonDungeonWithClass(ID, "Wizard"))
			return false;
		if (!WonDungeonWithClass(ID, "Vampire"))
			return false;
		if (!WonDungeonWithClass(ID, "Archer"))
			return false;

		return true;
	}
	
	/// <summary>
	/// Records a dungeon win and grants anything newly earned by it. Every achievement is tested
	/// before the win keys are written and again after, and only those whose result changed pay
	/// out, so awards fire once per transition rather than on every win. bDungeonComplete gates the
	/// savage every-class platform achievements.
	/// </summary>
	public static void SetWonDungeon(string ID, string Class, bool bDungeonComplete = false)
	{
		Dictionary<string, bool> CurrentStates = new Dictionary<string, bool>();

		// Snapshot taken before any key is written; a duplicate achievement ID makes
		// Dictionary.Add throw.
		foreach (AchivementInfo ai in AchivementManager.Achivements)
		{	
			CurrentStates.Add(ai.ID, AchivementManager.TestAchivement(ai.ID));
		}

		// For "Woods1_Savage" these write DW_WOODS1_SAVAGE (the _EASY and _HARD replacements leave
		// it unchanged) and DW_WOODS1 from the _SAVAGE replacement. The same pair is then written
		// with the upper-cased class inserted. Replace is case-sensitive, which is why the ID is
		// upper-cased first.
		SetGamestateInt("DW_" + ID.ToUpper(), 1);
		SetGamestateInt("DW_" + ID.ToUpper().Replace("_EASY", string.Empty), 1);
		SetGamestateInt("DW_" + ID.ToUpper().Replace("_HARD", string.Empty), 1);
		SetGamestateInt("DW_" + ID.ToUpper().Replace("_SAVAGE", string.Empty), 1);
		SetGamestateInt("DW_" + Class.ToUpper() + "_" + ID.ToUpper(), 1);
		SetGamestateInt("DW_" + Class.ToUpper() + "_" + ID.ToUpper().Replace("_EASY", string.Empty), 1);
		SetGamestateInt("DW_" + Class.ToUpper() + "_" + ID.ToUpper().Replace("_HARD", string.Empty), 1);
		SetGamestateInt("DW_" + Class.ToUpper() + "_" + ID.ToUpper().Replace("_SAVAGE", string.Empty), 1);

		
		foreach (string key in CurrentStates.Keys)
		{
			if (AchivementManager.TestAchivement(key) != CurrentStates[key])
			{
				// we unlocked an achivement!
				Debug.Log("Achivement won: " + key);
				AchivementInfo ai = AchivementManager.AchivementsByID[key];

				try
				{
					foreach (string award in ai.Awards.Split(';'))
					{
						Debug.Log("Awarding " + award);
						if (!string.IsNullOrEmpty(award) && award.Contains(":"))
						{
							string type = award.Split(':')[0];
							string val = award.Split(':')[1];

							if (type == "M")
								Rules.UnlockVillager(val);

							if (type == "I")
								Rules.UnlockItem(val);

							if (type == "G")
								Rules.AddResource("Gold", Convert.ToInt32(val));
						}
					}
				}
				catch (System.Exception e)
				{
					Debug.LogError(e.ToString());
				}

				ai.AddAwardsToCompleteDisplay();
			}
		}

		// At most one kill in a non-tutorial dungeon earns the pacifist platform achievement;
		// upper-casing makes the tutorial test case-insensitive.
		if (!ID.ToUpper().Contains("TUTORIAL") && Combat.KilledThisDungeon <= 1)
		{
			AchivementManager.SetPlatformAchivement("PACIFIST", 100.0f);
		}

		// Contains matches the name anywhere in ID, so class-prefixed or longer IDs still count;
		// harder wins also set the easier tiers' achievements.
		if (ID.Contains("Woods1_Easy"))
		{	
			AchivementManager.SetPlatformAchivement("DUNGEON1_EASY", 100.0f);
		}
		if (ID.Contains("Woods1_Hard"))
		{
			AchivementManager.SetPlatformAchivement("DUNGEON1_EASY", 100.0f);
			AchivementManager.SetPlatformAchivement("DUNGEON1_HARD", 100.0f);
		}
		if (ID.Contains("Woods1_Savage"))
		{
			AchivementManager.SetPlatformAchivement("DUNGEON1_EASY", 100.0f);
			AchivementManager.SetPlatformAchivement("DUNGEON1_HARD", 100.0f);
		}

		if (ID.Contains("Ice1_Easy"))
		{
			AchivementManager.SetPlatformAchivement("ICE1_EASY", 100.0f);
		}
		if (ID.Contains("Ice1_Hard"))
		{
			AchivementManager.SetPlatformAchivement("ICE1_EASY", 100.0f);
			AchivementManager.SetPlatformAchivement("ICE1_HARD", 100.0f);
		}

		// Each savage tier needs this dungeon's savage win recorded for all six classes; the check
		// runs after the keys above were written, so the current win counts.
		if (bDungeonComplete)
		{
			if (ID.Contains("Woods1_Savage") && WonDungeonWithEveryClass("Woods1_Savage"))
			{
				AchivementManager.SetPlatformAchivement("SAVAGE_1", 100.0f); 
			}
			if (ID.Contains("Woods2_Savage") && WonDungeonWithEveryClass("Woods2_Savage"))
			{
				AchivementManager.SetPlatformAchivement("SAVAGE_2", 100.0f);
			}
			if (ID.Contains("Woods3_Savage") && WonDungeonWithEveryClass("Woods3_Savage"))
			{
				AchivementManager.SetPlatformAchivement("SAVAGE_3", 100.0f);
			}
			if (ID.Contains("Swamp1_Savage") && WonDungeonWithEveryClass("Swamp1_Savage"))
			{
				AchivementManager.SetPlatformAchivement("SAVAGE_4", 100.0f);
			}
			if (ID.Contains("Swamp2_Savage") && WonDungeonWithEveryClass("Swamp2_Savage"))
			{
				AchivementManager.SetPlatformAchivement("SAVAGE_5", 100.0f);
			}
			if (ID.Contains("Swamp3_Savage") && WonDungeonWithEveryClass("Swamp3_Savage"))
			{
				AchivementManager.SetPlatformAchivement("SAVAGE_6", 100.0f);
			}
			if (ID.Contains("Hills1_Savage") && WonDungeonWithEveryClass("Hills1_Savage"))
			{
				AchivementManager.SetPlatformAchivement("SAVAGE_7", 100.0f);
			}
			if (ID.Contains("Hills2_Savage") && WonDungeonWithEveryClass("Hills2_Savage"))
			{
				AchivementManager.SetPlatformAchivement("SAVAGE_8", 100.0f);
			}
			if (ID.Contains("Hills3_Savage") && WonDungeonWithEveryClass("Hills3_Savage"))
			{
				AchivementManager.SetPlatformAchivement("SAVAGE_9", 100.0f);
			}
			// The last tier instead requires every savage dungeon won with every class.
			if (ID.Contains("Ice1_Savage") && WonAllSavageDungeonsWithEveryClass())
			{
				AchivementManager.SetPlatformAchivement("ICE1_EASY", 100.0f);
				AchivementManager.SetPlatformAchivement("ICE1_HARD", 100.0f);
				AchivementManager.SetPlatformAchivement("SAVAGE_10", 100.0f);
			}
		}
	}

	/// <summary>
	/// Counter kept in "_BID": returns the current value and stores the next one, so the first ID
	/// is "0".
	/// </summary>
	public static string GetNextBuildingID()
	{
		int Result = GetGamestateInt("_BID", 0);
		
		SetGamestateInt("_BID", Result + 1);

		return Result.ToString();
	}

	/// <summary>
	/// Works like GetNextBuildingID but wraps: the call that reads 100000 returns "100000" and
	/// stores 100001, and the next call resets to 0, returns "0" and stores 1.
	/// </summary>
	public static string GetNextResourceID()
	{
		int Result = GetGamestateInt("_RID", 0);

		if (Result > 100000)
			Result = 0;
		
		SetGamestateInt("_RID", Result + 1);

		return Result.ToString();
	}

	/// <summary>
	/// Writes each node as "ID-Ticks-Type-Y" (or N for non-primary), joined by commas, as in
	/// "12-&lt;ticks&gt;-Gold-Y". Since '-' and ',' are the separators, a Type must contain neither
	/// to reload into the same fields.
	/// </summary>
	private static void SaveResourceNodes()
	{
		if (ResourceNodes == null)
		{
			Debug.LogWarning("Tried to save null resourcenodes.");
			return;
		}

		StringBuilder sb = new StringBuilder(string.Empty);

		int cc = 0;
		foreach (ResourceNodeEntry rne in ResourceNodes)
		{
			if (cc > 0)
				sb.Append(",");
			sb.Append(rne.ID);
			sb.Append("-");
			sb.Append(rne.SpawnTime.Ticks.ToString());
			sb.Append("-");
			sb.Append(rne.Type);
			sb.Append("-");
			if (rne.Primary)
				sb.Append("Y");
			if (!rne.Primary)
				sb.Append("N");

			cc++;
		}

		SetGamestateString("RNodes", sb.ToString());
	}

	/// <summary>
	/// Always replaces the list, so unsaved in-memory entries are lost. Field 3 equal to "Y" marks
	/// a primary node; DateTime(long) rebuilds the time with Kind Unspecified.
	/// </summary>
	private static void LoadResourceNodes()
	{
		ResourceNodes = new List<ResourceNodeEntry>();

		string SavedNodes = GetGamestateString("RNodes", string.Empty);
		if (SavedNodes == string.Empty)
			return;

		string[] Entries = SavedNodes.Split(',');

		foreach (string entry in Entries)
		{
			if (!string.IsNullOrEmpty(entry))
			{
				string[] s = entry.Split('-');
				ResourceNodeEntry nre = new ResourceNodeEntry();
				nre.Primary = s[3] == "Y";
				nre.ID = s[0];
				nre.Type = s[2];
				nre.SpawnTime = new DateTime(Convert.ToInt64(s[1]));
				ResourceNodes.Add(nre);
			}
		}

	}

	/// <summary>
	/// Returns the live cache; edits made through it are persisted only when an Add, Remove or
	/// Advance method next calls SaveResourceNodes.
	/// </summary>
	public static List<ResourceNodeEntry> GetResourceNodes()
	{
		if (ResourceNodes == null)
		{
			LoadResourceNodes();
		}

		return ResourceNodes;
	}

	/// <summary>
	/// Finds the pending node with the earliest future SpawnTime, moves it to now and saves. Nodes
	/// already due are ignored, and nothing is saved if none are pending. The &amp;&amp;
	/// short-circuits on past entries, so Soonest is only read once it has been set.
	/// </summary>
	public static void AdvanceSoonestNode()
	{
		ResourceNodeEntry Soonest = null;

		foreach (ResourceNodeEntry entry in GetResourceNodes())
		{
			if (Soonest == null && entry.SpawnTime > DateTime.Now)
				Soonest = entry;
			else
			{
				if (entry.SpawnTime > DateTime.Now && Soonest.SpawnTime > entry.SpawnTime)
					Soonest = entry;
			}
		}

		if (Soonest != null)
		{
			Soonest.SpawnTime = DateTime.Now;
			SaveResourceNodes();
		}
	}	

	/// <summary>
	/// Formats only the first non-empty "Name:Amount" entry, so "Gold:50,Jewel:2" gives "50 Gold";
	/// an empty cost gives "nothing".
	/// </summary>
	public static string ReadableCost(string Cost)
	{
		string[] Entries = Cost.Split(',');

		foreach (string entry in Entries)
		{
			if (!string.IsNullOrEmpty(entry))
			{
				string[] s = entry.Split(':');
				return s[1] + " " + s[0];
			}
		}

		return "nothing";
	}

	/// <summary>
	/// Takes a fresh ID from GetNextResourceID and persists the whole list immediately.
	/// </summary>
	public static void AddResourceNode(string Type, bool bPrimary, DateTime SpawnTime)
	{
		if (ResourceNodes == null)
		{
			LoadResourceNodes();
		}

		ResourceNodeEntry nre = new ResourceNodeEntry();
		nre.ID = GetNextResourceID();
		nre.Primary = bPrimary;
		nre.Type = Type;
		nre.SpawnTime = SpawnTime;

		ResourceNodes.Add(nre);

		SaveResourceNodes();
	}

	/// <summary>
	/// Removes the first node with a matching ID; the list is saved even when none matched.
	/// </summary>
	public static void RemoveResourceNode(string ID)
	{
		if (ResourceNodes == null)
		{
			LoadResourceNodes();
		}

		ResourceNodeEntry nre = null;

		foreach (ResourceNodeEntry entry in ResourceNodes)
		{
			if (entry.ID == ID)
			{
				nre = entry;
				break;
			}
		}

		if (nre != null)
			ResourceNodes.Remove(nre);

		SaveResourceNodes();
	}


	
	/// <summary>
	/// Cost is "Name:Amount" pairs joined by commas, checked against cached resource totals, and
	/// the first short resource ends the check. With bItem, gold amounts get the AdjustGoldCost
	/// discount, the same way UseResources applies it. Silent suppresses the dialog.
	/// </summary>
	public static bool CheckResources(string Cost, bool Silent = false, bool bItem = false)
	{
		if (string.IsNullOrEmpty(Cost))
			return true;

		string[] Entries = Cost.Split(',');

		foreach (string entry in Entries)
		{
			string[] s = entry.Split(':');
			string name = s[0];
			int amount = Convert.ToInt32(s[1]);

			if (bItem && (name == "Gold"))
			{
				amount = AdjustGoldCost(amount);
			}
			if (GetResource(name) < amount)
			{
				if (!Silent)
					ViewManager.Manager.ShowDialog("You don't have enough gold.", "Insufficent Resources");
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Deducts every entry without checking balances; call CheckResources first with the same Cost
	/// and bItem, or totals can drop below zero.
	/// </summary>
	public static void UseResources(string Cost, bool bItem = false)
	{
		if (Cost == string.Empty)
			return;

		string[] Entries = Cost.Split(',');

		foreach (string entry in Entries)
		{
			string[] s = entry.Split(':');
			string name = s[0];
			int amount = Convert.ToInt32(s[1]); 

			if (bItem && (name == "Gold"))
			{
				amount = AdjustGoldCost(amount);
			}
			
			Debug.Log("Using " + amount + " " + name);

			AddResource(name, -amount);
		}
	}

	/// <summary>
	/// Parsed from "BCTimes" on first read; the dictionary returned is the live cache that
	/// SaveBuildingStartTimes serializes.
	/// </summary>
	public static Dictionary<string, long> BuildingEndTimes
	{
		get
		{
			if (_BuildingStartTimes == null)
				LoadBuildingStartTimes();
			return _BuildingStartTimes;
		}
	}

	/// <summary>
	/// Entries are "id=ticks" joined by commas; a repeated id makes Dictionary.Add throw.
	/// </summary>
	public static void LoadBuildingStartTimes()
	{
		string d = GetGamestateString("BCTimes", string.Empty);
		_BuildingStartTimes = new Dictionary<string, long>();

		string[] ents = d.Split(',');
		foreach (string ent in ents)
		{
			if (!string.IsNullOrEmpty(ent))
			{
				_BuildingStartTimes.Add(ent.Split('=')[0], Convert.ToInt64(ent.Split('=')[1]));
			}
		}
	}

	public static void SaveBuildingStartTimes()
	{
		StringBuilder sb = new StringBuilder();

		foreach (string id in BuildingEndTimes.Keys)
		{
			if (sb.Length > 0)
				sb.Append(',');
			sb.Append(id);
			sb.Append("=");
			sb.Append(BuildingEndTimes[id].ToString());
		}

		Debug.Log("Saving " + sb.ToString());

		SetGamestateString("BCTimes", sb.ToString());
	}

	public static bool BuildingBeingBuilt(string ID)
	{
		return BuildingEndTimes.ContainsKey(ID);
	}

	/// <summary>
	/// Positive while building and negative once the end time has passed, truncated to whole
	/// seconds. ID must be present, or the indexer throws KeyNotFoundException.
	/// </summary>
	public static long BuildBuiltSecondsRemaining(string ID)
	{
		DateTime endtime = new DateTime(BuildingEndTimes[ID]);

		TimeSpan ts = endtime - DateTime.Now;

		return (long)ts.TotalSeconds;
	}

	/// <summary>
	/// DateTime.MinValue means no construction is recorded for this ID.
	/// </summary>
	public static DateTime GetBuildingConstructionEnd(string ID)
	{
		if (!BuildingEndTimes.ContainsKey(ID))
			return DateTime.MinValue;

		return new DateTime(BuildingEndTimes[ID]);
	}

	/// <summary>
	/// Stores ticks and re-saves the whole map at once.
	/// </summary>
	public static void SetBuildingConstructionEnd(string ID, DateTime End)
	{
		if (BuildingEndTimes.ContainsKey(ID))
			BuildingEndTimes[ID] = End.Ticks;
		else
			BuildingEndTimes.Add(ID, End.Ticks);
		SaveBuildingStartTimes();
	}


	/// <summary>
	/// Completes the placed building with this ID: its first bone's sprite is set to opaque white,
	/// FirstPlacement fires, Count_&lt;blueprint&gt; rises and blueprint-keyed unlocks apply.
	/// Removing the end time afterwards makes BuildingBeingBuilt return false. ID must exist in
	/// BuildingsByID.
	/// </summary>
	public static void FinishBuildingConstruction(string ID, bool bSound = true)
	{
		TownController.DelayQuestComplete = 3.0f;
		TownController.Instance.Map.BuildingsByID[ID].pPhysics.Skeleton.Bones[0].BoneObject.GetComponent<exSprite>().color = new Color(1, 1, 1, 1);
		TownController.Instance.Map.BuildingsByID[ID].FireEvent("FirstPlacement");

		string id = TownController.Instance.Map.BuildingsByID[ID].Blueprint;

		// These per-blueprint counts feed TownSize.
		SetGamestateInt("Count_" + id, GetGamestateInt("Count_" + id, 0) + 1);

		// Unlock chain: a Cottage opens the Farm, the Farm opens five more buildings and the
		// Trader opens Tower and Mansion; Inn, Forge, Woodmill, Mansion and Tower each unlock a
		// class.
		if (id == "Cottage")
			Rules.SetGamestateInt("U_Farm", 1);
		if (id == "Farm")
		{
			Rules.SetGamestateInt("U_Woodmill", 1);
			Rules.SetGamestateInt("U_Forge", 1);
			Rules.SetGamestateInt("U_Inn", 1);
			Rules.SetGamestateInt("U_Trader", 1);
			Rules.SetGamestateInt("U_Field", 1);
		}
		if (id == "Trader")
		{
			Rules.SetGamestateInt("U_Tower", 1);
			Rules.SetGamestateInt("U_Mansion", 1);
		}
		if (id == "Inn")
		{
			ClassManager.UnlockClass("Thief");
		}
		if (id == "Forge")
		{
			ClassManager.UnlockClass("Warrior");
		}
		if (id == "Woodmill")
		{
			ClassManager.UnlockClass("Archer");
		}
		if (id == "Mansion")
		{
			ClassManager.UnlockClass("Vampire");
		}
		if (id == "Tower")
		{

			ClassManager.UnlockClass("Wizard");
		}



		BuildingEndTimes.Remove(ID);
		SaveBuildingStartTimes();



		if (bSound)
		{
			SoundManager.PlaySound("victory1");

			// Forty projectiles are spawned from the building's position offset -300 on z, each
			// given random values from 45..135 and 700..1000.
			for (int i = 0; i < 40; i++)
			{
				ParticleManager.AddProjectile(
					"blockhead_animation,spells_fireball_fireball_top",
					TownController.Instance.Map.BuildingsByID[ID].WorldPosition + new Vector3(0, 0, -300),
					Rules.Random(45, 135),
					Rules.Random(700, 1000),
					new Vector3(0, -1800, 0),
					1.0f,
					0.0f,
					1.0f);
			}


		}
	}

	public static bool IsMobile()
	{
		return true;
	}

	/// <summary>
	/// Writes both the game state and the cache, so GetHandedness sees the new value at once.
	/// </summary>
	public static void SetHandedness(string Value)
	{
		SetGamestateString("Handedness", Value);
		_Handedness = Value;
	}

	static string _Handedness = null;

	/// <summary>
	/// Falls back to "Right" when the key is absent; the value stays cached until ClearCaches.
	/// </summary>
	public static string GetHandedness()
	{
		if (_Handedness == null)
		{
			_Handedness = GetGamestateString("Handedness", "Right");
		}
		return _Handedness;
	}


	public static bool IsSmallFormFactor()
	{
		return !IsLargeFormFactor();
	}

	private static float GetDPI()
	{
		// Unity reports a dpi of 0 when it cannot determine one; 160 is used instead.
		return Screen.dpi != 0 ? Screen.dpi : 160;
	}

	/// <summary>
	/// Cached screen diagonal in inches, where 0 means not yet measured, so it is computed once per
	/// run.
	/// </summary>
	static float size = 0.0f;
	/// <summary>
	/// The PlayerPrefs "FormFactor" value overrides detection: 1 forces small, 2 forces large, and
	/// anything else (a missing key reads 0) measures the screen. Pixels divided by dots per inch
	/// give inches: 2048×1536 at 264 dpi is about 7.76 × 5.82 inches, a 9.7-inch diagonal, so
	/// large. Anything under 7.5 inches counts as small.
	/// </summary>
	public static bool IsLargeFormFactor()
	{
		if (PlayerPrefs.GetInt("FormFactor") == 1)
			return false;
		if (PlayerPrefs.GetInt("FormFactor") == 2)
			return true;

		if (size == 0.0f)
		{
			if (GetDPI() == 0)
			{
				size = Mathf.Infinity;
			}
			else
			{
				float x = Screen.width / (float)GetDPI();
				float y = Screen.height / (float)GetDPI();
				size = (x * x) + (y * y);
				size = Mathf.Sqrt(size);
			}
		}
		if (size >= 7.5f)
			return true;

		return false;
	}

	/// <summary>
	/// HealthType 1 and 3 select circle and square art; any other value selects the heart.
	/// </summary>
	public static string GetHealthImage(int HealthType)
	{
		if (HealthType == 1)
			return "AdventureUIAtlas1,CircleHalf";

		if (HealthType == 3)
			return "AdventureUIAtlas1,HalfSquare";

		return "AdventureUIAtlas1,Heart";
	}

	public static string GetHalfHealthImage(int HealthType)
	{
		if (HealthType == 1)
			return "AdventureUIAtlas1,CircleHalf";

		if (HealthType == 3)
			return "AdventureUIAtlas1,HalfSquare";

		return "AdventureUIAtlas1,HeartHalf";
	}

	/// <summary>
	/// Only the four cardinals have opposites; any other input, diagonals included, returns ".".
	/// </summary>
	public static string GetOppositeDirection(string Direction)
	{
		if (Direction == "N")
			return "S";
		if (Direction == "S")
			return "N";
		if (Direction == "W")
			return "E";
		if (Direction == "E")
			return "W";

		return ".";
	}


	/// <summary>
	/// The single in-memory save behind every Gamestate accessor. It is null until LoadGame,
	/// ResetGame or CheckGameImport assigns it, and every accessor dereferences it.
	/// </summary>
	public static GameState currentState = null;

	// Resource cache.
	static Dictionary<string, int> ResourceCache = new Dictionary<string, int>();

	/// <summary>
	/// Slot whose file name FlushPrefs uses; LoadGame does not change it.
	/// </summary>
	public static int currentGameSlot = 0;

	/// <summary>
	/// Copies a key into currentState only when PlayerPrefs holds it, so absent keys stay absent
	/// rather than becoming defaults.
	/// </summary>
	public static void importString(string key)
	{
		if (PlayerPrefs.HasKey(key))
		{
			currentState.SetString(key, PlayerPrefs.GetString(key));
		}
	}
	public static void importInt(string key)
	{
		if (PlayerPrefs.HasKey(key))
		{
			currentState.SetInt(key, PlayerPrefs.GetInt(key));
		}
	}

	/// <summary>
	/// Moves progress kept in PlayerPrefs into a fresh GameState for slot 0. It runs when slot 0
	/// has no save file or bforce is set. Without bforce, a missing "Difficulty" pref means nothing
	/// to import, and it returns true with currentState untouched. It returns false only when a
	/// slot-0 file exists and no force was asked; the slot file is not written here.
	/// </summary>
	public static bool CheckGameImport(bool bforce = false)
	{
		if (!GameExists(0) || bforce)
		{
			if (!PlayerPrefs.HasKey("Difficulty") && !bforce)
				return true;

			PlayerPrefs.SetInt("Imported", 1);

			currentGameSlot = 0;
			currentState = new GameState();

			string[] towns = new string[] { "Farm", "Forge", "Woodmill", "Inn", "Trader", "Field", "Tower", "Mansion", "Cottage" };
			string[] classes = new string[] { "Warrior", "Farmer", "Wizard", "Thief", "Vampire", "Archer" };
			string[] dungeons = new string[] { "Woods1", "Woods2", "Woods3", "Swamp1", "Swamp2", "Swamp3", "Hills1", "Hills2", "Hills3", "Ice1" };
			string[] difficulties = new string[] { "easy", "hard", "savage" };

			foreach (string t in towns)
			{
				importInt("U_" + t);
				importInt("Level_" + t);
				importInt("U_Building_" + t);
				importInt("Count_" + t);

				// Up to ten "<name>_Sel_<i>" strings are carried over for each building and each
				// class.
				for (int i = 0; i < 10; i++)
					importString(t + "_Sel_" + i);
			}

			foreach (string c in classes)
			{
				importInt("U_" + c);
				importInt("U_Class_" + c);
				importInt("Level_" + c);
				importInt("U_Building_" + c);

				for (int i = 0; i < 10; i++)
					importString(c + "_Sel_" + i);
			}

			foreach (string d in dungeons)
			{
				importInt(d + "_MegaAward");
				importInt(d + "_MegaChest");
				importInt("Shown" + d);

				foreach (string c in classes)
				{
					importInt(d + c + "_Reveal");
					// The keys built here follow the upper-case layout used by SetWonDungeon and
					// the WonDungeon checks, as in DW_WARRIOR_WOODS1_EASY.
					foreach (string di in difficulties)
					{
						importInt("DW_" + d.ToUpper());
						importInt("DW_" + d.ToUpper() + "_" + di.ToUpper());
						importInt("DW_" + c.ToUpper() + "_" + d.ToUpper());
						importInt("DW_" + c.ToUpper() + "_" + d.ToUpper() + "_" + di.ToUpper());
					}
				}
			}

			importInt("Gold");
			importInt("UPG_CHESTS");
			importInt("UPG_CHEAP");
			importInt("UPG_MOREXP");
			importInt("UPG_MOREHP");
			importInt("UPG_SHRINES");
			importInt("UPG_JARS");
			importInt("Handedness");
			importInt("Game1");
			importInt("_BID");
			importInt("_RID");
			importString("RNodes");
			importString("BCTimes");
			importInt("ConsumableTutorial");
			importInt("Goat1");
			importInt("Ick1");
			importInt("HillSlimeBossChat");
			importInt("HakkiBlogheadSeen");
			importInt("Tutorial3Complete");
			importInt("EnableShake");
			importInt("N_Die");
			importInt("N_Fled");
			importInt("N_Adv");
			importInt("Gore");
			importInt("PickedItem");
			importString("Difficulty");
			importString("UnlockedVillagers");
			importString("UnlockedItems");
			importString("ItemInventory");
			importString("Buildings");
			importString("TownGround");
			importInt("TownTutorialStage");
			importString("RunningJobs");
			
			return true;
		}
		return false;
	}

	public static bool GameExists(int slot)
	{
		// Only checks that the file exists, not that it parses.
		return System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, "saveslot" + slot + ".json"));
	}

	// The values read from the game state once and kept; another game state makes them stale.
	static void ClearCaches()
	{
		ResourceCache.Clear();
		ResourceNodes = null;
		_BuildingStartTimes = null;
		_Handedness = null;
		_UnlockedVillagers = null;
		_UnlockedItems = null;
		_ConsumableInventory = null;
	}

	/// <summary>
	/// ClearCaches runs even when loading fails, so no cache keeps values from the previous state;
	/// returns false when GameState.Load yields null.
	/// </summary>
	public static bool LoadGame(int slot)
	{
		currentState = GameState.Load("saveslot" + slot + ".json");
		ClearCaches();
		if (currentState != null)
		{
			// Keep a copy of the save that loaded successfully.
			try
			{
				System.IO.File.Copy(System.IO.Path.Combine(Application.persistentDataPath, "saveslot" + slot + ".json"),
									System.IO.Path.Combine(Application.persistentDataPath, "saveslot" + slot + ".json.lastgood"), true);
			}
			catch(System.Exception e)
			{
				Debug.LogError("savelastgood->" + e);
			}
		}
		return currentState != null;
	}

	/// <summary>
	/// Starts a new game in memory with one weapon and one armor per class, the Cottage unlocked
	/// and Game1 set; nothing is saved until FlushPrefs.
	/// </summary>
	public static void ResetGame()
	{
		currentState = new GameState();
		ClearCaches();
		
		AddItem("Pitchfork");
		AddItem("FarmerArmor1");
		AddItem("Sword1");
		AddItem("WarriorArmor1");
		AddItem("Staff1");
		AddItem("WizardArmor1");
		AddItem("Dagger1");
		AddItem("ThiefArmor1");
		AddItem("Bow1");
		AddItem("ArcherArmor1");
		AddItem("Fangs1");
		AddItem("VampireArmor1");

		SetGamestateInt("U_Cottage", 1);

		SetGamestateInt("Game1", 1);
	
	}

	/// <summary>
	/// Reads through the cache but, unlike the one-argument overload, never adds to it, so Default
	/// is never cached.
	/// </summary>
	public static int GetResource(string ID, int Default)
	{		
		if (ResourceCache.ContainsKey(ID))
		{
			return ResourceCache[ID];
		}

		return GetGamestateInt(ID, Default);
	}

	/// <summary>
	/// Caches the first read of each key. Later writes must go through SetResource or AddResource,
	/// because a direct SetGamestateInt on a cached key is not seen here.
	/// </summary>
	public static int GetResource(string ID)
	{
		if (ResourceCache.ContainsKey(ID))
		{
			return ResourceCache[ID];
		}

		int val = GetGamestateInt(ID, 0);
		ResourceCache.Add(ID, val);

		return val;
	}

	public static void SetResource(string ID, int Amount)
	{
		SetGamestateInt(ID, Amount);
		if (!ResourceCache.ContainsKey(ID))
		{
			ResourceCache.Add(ID, Amount);
		}
		ResourceCache[ID] = Amount;
	}

	/// <summary>
	/// Read-modify-write through the cache; a negative Amount subtracts with no floor.
	/// </summary>
	public static void AddResource(string ID, int Amount)
	{
		SetResource(ID, GetResource(ID) + Amount);
	}

	public static bool HasGamestate(string ID)
	{
		// Tests presence only, so a key stored as 0 still counts as set.
		return currentState.HasKey(ID);
	}

	public static string GetGamestateString(string ID, string Default)
	{
		return currentState.GetString(ID, Default);
	}

	public static string GetGamestateString(string ID)
	{
		return GetGamestateString(ID, string.Empty);
	}

	public static void FlushPrefs()
	{
		// Saves the whole in-memory state to saveslot<currentGameSlot>.json.
		currentState.Save("saveslot" + Rules.currentGameSlot + ".json");
	}

	public static void SetGamestateString(string ID, string Value)
	{
		currentState.SetString(ID, Value);
	}

	public static void SetGamestateInt(string ID, int Value)
	{
		currentState.SetInt(ID, Value);
	}

	public static bool AnySlotExists()
	{
		return GameExists(0) || GameExists(1) || GameExists(2);
	}

	public static int GetGamestateInt(string ID, int Default)
	{
		return currentState.GetInt(ID, Default);
	}

	public static int GetPrefInt(string ID)
	{
		return GetGamestateInt(ID, 0);
	}

	/// <summary>
	/// Accepts bounds in either order, inclusive at both ends: (5, 2) returns 2..5.
	/// </summary>
	public static int MixRandom(int Low, int High)
	{
		if (High < Low)
			return Rules.Rand.Next(High, Low + 1);
		return Rules.Rand.Next(Low, High + 1);
	}

	/// <summary>
	/// Adding 1 makes High inclusive because Next's upper bound is exclusive; equal bounds return
	/// without drawing a number.
	/// </summary>
	public static int Random(int Low, int High)
	{
		if (Low == High)
			return Low;
		return Rules.Rand.Next(Low, High + 1);
	}

	/// <summary>
	/// Same inclusive range as Random, but always draws.
	/// </summary>
	public static int Roll(int Low, int High)
	{
		return Rules.Rand.Next(Low, High + 1);
	}

	public static string GetDifficulty()
	{
		// Falls back to "Hard" when no difficulty is stored.
		return GetGamestateString("Difficulty", "Hard");
	}

	/// <summary>
	/// Both branches compute (Score − 16) / 2 rounded down: 19 gives 1, 16 gives 0 and 13 gives
	/// −1.5, which floors to −2.
	/// </summary>
	public static int GetScoreModifier(int Score)
	{
		if (Score >= 16)
		{
			return (int)Math.Floor((Score - 16) / 2.0f);
		}
		else
		{
			return (int)Math.Floor((Score - 16) / 2.0f);
		}
	}

	/// <summary>
	/// A leading '-' negates the final result. Without 'd' the text is a constant ("4") or an
	/// inclusive range ("2-5"). With 'd' it is count d sides with an optional +z or −z: "2d6+3"
	/// sums two rolls of 1..6 and adds 3, giving 5..15. An empty string returns 0, and malformed
	/// numbers make Convert.ToInt32 throw.
	/// </summary>
	public static int Roll(string Dice)
	{
		int Modifier = 1;

		if (Dice.Length == 0)
			return 0;

		if (Dice[0] == '-')
		{
			Modifier = -1;
			Dice = Dice.Substring(1);
		}



		if (!Dice.Contains("d"))
		{
			if (Dice.Contains('-'))
			{
				string[] sp = Dice.Split('-');

				return (Rules.Random(Convert.ToInt32(sp[0]), Convert.ToInt32(sp[1]))) * Modifier;

			}
			return Convert.ToInt32(Dice) * Modifier;
		}

		string[] s = Dice.Split('d');

		int NumBonus = 0;
		int Bonus = 0;

		if (s[1].Contains("+"))
		{
			string[] Bits = s[1].Split('+');

			NumBonus = Convert.ToInt32(Bits[0]);
			Bonus = Convert.ToInt32(Bits[1]);

		}
		else if (s[1].Contains("-"))
		{
			string[] Bits = s[1].Split('-');

			NumBonus = Convert.ToInt32(Bits[0]);
			Bonus = -Convert.ToInt32(Bits[1]);
		}
		else
		{
			NumBonus = Convert.ToInt32(s[1]);
		}

		int Count = 0;

		// A count of 0 rolls nothing, leaving just the bonus.
		for (int x = 0; x < Convert.ToInt32(s[0]); x++)
		{
			Count += Rules.Random(1, NumBonus);
		}

		return Modifier * (Count + Bonus);
	}

	/// <summary>
	/// Counts damage penetrations in rounds of three "1d10-2" dice (−1..8); a die showing 8 adds 8
	/// and rolls again. A die passes when it plus min(StrengthModifier, MaxStrengthModifier)
	/// exceeds TargetInclusive, and any passing die earns one success. A new round starts only if
	/// all three passed, with StrengthModifier 2 lower. Target 5, strength 2: rolls 4, 7, 1 score
	/// 6, 9, 3, so one success and the loop ends.
	/// </summary>
	public static int RollDamagePenetrations(int TargetInclusive, int StrengthModifier, int MaxStrengthModifier)
	{
		int Successes = 0;
		int NumAbove = 3;

		while (NumAbove == 3)
		{
			NumAbove = 0;

			// Roll three dice (for damage, we automatically penetrate if we roll an "8".
			for (int z = 0; z < 3; z++)
			{
				int Roll = Rules.Roll("1d10-2");
				int Adjust = 0;

				while (Roll == 8)
				{
					Adjust += 8;
					Roll = Rules.Roll("1d10-2");
				}

				Adjust += Roll;

				int Modifier = Adjust + Math.Min(StrengthModifier, MaxStrengthModifier);

				if (Modifier > TargetInclusive)
					NumAbove++;
			}

			if (NumAbove >= 1)
				Successes++;

			StrengthModifier -= 2;
		}

		return Successes;
	}

	public static bool HasItem(string Item)
	{
		// The inventory is one string of names each prefixed with '~', such as "~Sword1~Bow1", and
		// this is a substring search of it.
		return GetGamestateString("ItemInventory", string.Empty).Contains("~" + Item);
	}
	
	public static int GetConsumableCount(string Item)
	{
		// An item with no entry counts as zero.
		if (ConsumableInventory.ContainsKey(Item))
			return ConsumableInventory[Item];
		return 0;
	}


	static List<string> _UnlockedVillagers = null;
	/// <summary>
	/// Parsed once from the comma-separated "UnlockedVillagers" string, skipping empty entries; the
	/// returned list is the live cache.
	/// </summary>
	public static List<string> UnlockedVillagers
	{
		get
		{
			if (_UnlockedVillagers == null)
			{
				_UnlockedVillagers = new List<string>();
				string d = GetGamestateString("UnlockedVillagers", string.Empty);
				string[] ents = d.Split(',');
				foreach (string ent in ents)
				{
					if (!string.IsNullOrEmpty(ent))
						_UnlockedVillagers.Add(ent);
				}
			}
			return _UnlockedVillagers;
		}
	}

	public static void SaveUnlockedVillagers()
	{
		StringBuilder sb = new StringBuilder();
		int cc = 0;
		foreach (string ult in UnlockedVillagers)
		{
			if (cc != 0)
				sb.Append(",");
			sb.Append(ult);
			cc++;
		}

		SetGamestateString("UnlockedVillagers", sb.ToString());
	}

	/// <summary>
	/// Ignores duplicates; only a newly added villager triggers a re-save of the whole list.
	/// </summary>
	public static void UnlockVillager(string Villager)
	{
		Debug.Log("Unlocking Villager: " + Villager);
		if (!UnlockedVillagers.Contains(Villager))
		{
			UnlockedVillagers.Add(Villager);
			SaveUnlockedVillagers();
		}
	}

	static List<string> _UnlockedItems = null;
	/// <summary>
	/// Same lazy comma-list scheme as UnlockedVillagers, stored under "UnlockedItems".
	/// </summary>
	public static List<string> UnlockedItems
	{
		get
		{
			if (_UnlockedItems == null)
			{
				_UnlockedItems = new List<string>();
				string d = GetGamestateString("UnlockedItems", string.Empty);
				string[] ents = d.Split(',');
				foreach (string ent in ents)
				{
					if (!string.IsNullOrEmpty(ent))
						_UnlockedItems.Add(ent);
				}
			}
			return _UnlockedItems;
		}
	}

	public static void SaveUnlockedItems()
	{
		StringBuilder sb = new StringBuilder();
		int cc = 0;
		foreach (string ult in UnlockedItems)
		{
			if (cc != 0)
				sb.Append(",");
			sb.Append(ult);
			cc++;
		}

		SetGamestateString("UnlockedItems", sb.ToString());
	}

	/// <summary>
	/// Ignores duplicates; saves only when the item is new.
	/// </summary>
	public static void UnlockItem(string Item)
	{
		Debug.Log("Unlocking item: " + Item);
		if (!UnlockedItems.Contains(Item))
		{
			UnlockedItems.Add(Item);
			SaveUnlockedItems();
		}
	}

	static Dictionary<string, int> _ConsumableInventory = null;
	/// <summary>
	/// Parsed from "Name:count" pairs joined by commas; a repeated name makes Dictionary.Add throw.
	/// </summary>
	public static Dictionary<string, int> ConsumableInventory
	{
		get
		{
			if (_ConsumableInventory == null)
			{
				_ConsumableInventory = new Dictionary<string, int>();
				string d = GetGamestateString("ConsumableInventory", string.Empty);
				string[] ents = d.Split(',');
				foreach (string ent in ents)
				{
					if (!string.IsNullOrEmpty(ent))
					{
						string[] s = ent.Split(':');
						_ConsumableInventory.Add(s[0], Convert.ToInt32(s[1]));
					}
				}
			}
			return _ConsumableInventory;
		}
	}


	public static void SaveConsumables()
	{
		StringBuilder sb = new StringBuilder();
		foreach (string cs in ConsumableInventory.Keys)
		{
			if (sb.Length > 0)
				sb.Append(",");
			sb.Append(cs + ":" + ConsumableInventory[cs].ToString());
		}
		SetGamestateString("ConsumableInventory", sb.ToString());
	}

	/// <summary>
	/// Creates the entry at 0 when missing; a negative Count lowers it with no floor, and the whole
	/// map is saved on every call.
	/// </summary>
	public static void AddConsumable(string Item, int Count)
	{
		if (!ConsumableInventory.ContainsKey(Item))
		{
			ConsumableInventory.Add(Item, 0);
		}

		ConsumableInventory[Item] += Count;
		SaveConsumables();
	}

	/// <summary>
	/// Appends "~" and the name only if that text is not already present.
	/// </summary>
	public static void AddItem(string Item)
	{
		if (!GetGamestateString("ItemInventory").Contains("~" + Item))
		{
			SetGamestateString("ItemInventory", GetGamestateString("ItemInventory") + "~" + Item);
		}
	}

	/// <summary>
	/// Sums the completion counts that FinishBuildingConstruction keeps for eight building kinds;
	/// Field is not included, and GetPrefInt is the same read with default 0.
	/// </summary>
	public static int TownSize
	{
		get
		{
			int Size = 0;

			Size += GetGamestateInt("Count_Farm", 0);
			Size += GetGamestateInt("Count_Inn", 0);
			Size += GetGamestateInt("Count_Trader", 0);
			Size += GetGamestateInt("Count_Woodmill", 0);
			Size += GetGamestateInt("Count_Tower", 0);
			Size += GetGamestateInt("Count_Forge", 0);
			Size += GetGamestateInt("Count_Mansion", 0);
			Size += GetPrefInt("Count_Cottage");

			return Size;
		}
	}

	/// <summary>
	/// Splits the '~' inventory and keeps blueprints carrying the tag that matches TypeFilter
	/// ("Weapon" needs IsWeapon, and so on). Items with a Class tag pass only if it is "*" or
	/// contains ClassFilter as a substring; items without one pass for any class. Names with no
	/// blueprint are skipped.
	/// </summary>
	public static List<string> GetItemsOfType(string TypeFilter, string ClassFilter)
	{
		List<string> Result = new List<string>();
		string iv = GetGamestateString("ItemInventory");
		string[] items = iv.Split('~');
		foreach (string item in items)
		{
			if (item != null && ActorFactory.Factory.Blueprints.ContainsKey(item))
			{
				ActorBlueprint bp = ActorFactory.Factory.Blueprints[item];
				if (bp.HasTag("Class") && bp.GetTag("Class", string.Empty) != "*" && !bp.GetTag("Class", string.Empty).Contains(ClassFilter))
					continue;

				if (TypeFilter == "Weapon" && bp.HasTag("IsWeapon"))
					Result.Add(bp.Name);

				if (TypeFilter == "Consumable" && bp.HasTag("IsConsumable"))
					Result.Add(bp.Name);

				if (TypeFilter == "Armor" && bp.HasTag("IsArmor"))
					Result.Add(bp.Name);

				if (TypeFilter == "Accessory" && bp.HasTag("IsAccessory"))
					Result.Add(bp.Name);
			}
		}

		return Result;
	}

	/// <summary>Works out an usual 'xdy' or 'xdy + z' dice result (positive only) for an opponent who needs to be >= target.</summary>
	/// <param name="Dice">'xdy', 'xdy + z' or 'xdy - z'.</param>
	/// <param name="TargetInclusive">The lowest target which will be considered an opponent success.</param>
	/// <returns>Number of successes on the through the combat rules for the roll, range from 0 upwards.</returns>
	public static int RollPenetratingSuccesses(string Dice, int TargetInclusive, int AdditionalBonus)
	{
		int Result = 0;
		int Dice_xCount = 0;
		int Dice_yMax = 0;
		int Dice_PlusMinus_z_Bonus = 0;
		string[] Split1;

		// Dice form "xdy", "xdy+z" or "xdy-z", parsed into count, sides and bonus.
		if (Dice.Contains("d"))
		{
			Split1 = Dice.Split('d');
			if (Split1[1].Contains("+"))
			{
				string[] Split2 = Split1[1].Split('+');
				Dice_yMax = Convert.ToInt32(Split2[0]);
				Dice_PlusMinus_z_Bonus = Convert.ToInt32(Split2[1]);
			}
			else if (Split1[1].Contains("-"))
			{
				string[] Split2 = Split1[1].Split('-');
				Dice_yMax = Convert.ToInt32(Split2[0]);
				Dice_PlusMinus_z_Bonus = -Convert.ToInt32(Split2[1]);
			}
			else
			{
				Dice_yMax = Convert.ToInt32(Split1[1]);
			}
		}
		else
		{
			// Without 'd', the text is a constant with an optional ±z. It scores one success if
			// constant plus z is strictly above TargetInclusive, and AdditionalBonus is not used:
			// "5+2" against 6 gives 1.
			Split1 = new string[2];
			Split1[0] = Dice;
			Split1[1] = "1";
			if (Split1[0].Contains("+"))
			{
				string[] Split2 = Split1[0].Split('+');
				Split1[0] = Split2[0];
				Dice_yMax = Convert.ToInt32(Split1[1]);
				Dice_PlusMinus_z_Bonus = Convert.ToInt32(Split2[1]);
			}
			else if (Split1[0].Contains("-"))
			{
				string[] Split2 = Split1[0].Split('-');
				Split1[0] = Split2[0];
				Dice_yMax = Convert.ToInt32(Split1[1]);
				Dice_PlusMinus_z_Bonus = -Convert.ToInt32(Split2[1]);
			}
			else
			{
				Dice_yMax = Convert.ToInt32(Split1[1]);
			}
			if (Convert.ToInt32(Split1[0]) + Dice_PlusMinus_z_Bonus > TargetInclusive)
			{
				return 1;
			}
			return 0;
		}

		// Each of the x dice is scored on its own and counts one success on reaching
		// TargetInclusive with both bonuses.
		for (int i = 0; i < Convert.ToInt32(Split1[0]); i++)
		{
			int Total = 0;
			int NewRoll = 0;
			bool CarryPenUntilMisses = true;
			// A die that rolls its maximum keeps rolling while the total is still short, and each
			// extra roll adds its value minus 1. "1d6" against 9 with no bonus: 6 then 5 gives 6 +
			// 4 = 10, a success; 6 then 1 gives 6 and stops as a miss.
			do
			{
				NewRoll = Rand.Next(1, Dice_yMax + 1);
				Total += NewRoll;
				if (!CarryPenUntilMisses)
					Total -= 1;
				if (CarryPenUntilMisses)
					CarryPenUntilMisses = false;
			} while (NewRoll == Dice_yMax && Total + Dice_PlusMinus_z_Bonus + AdditionalBonus < TargetInclusive);
			if (Total + Dice_PlusMinus_z_Bonus + AdditionalBonus >= TargetInclusive)
			{
				++Result;
			}
		}
		return Result;
	}
}
