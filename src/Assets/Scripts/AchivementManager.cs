/*
 * Loads achievement definitions once from an XML resource into a list and an ID lookup. It checks
 * an achievement's Test string against saved win records and pays out an achievement's awards.
 * Init must run before TestAchivement can find anything. Payouts read the dungeon key from the
 * same Test string.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace QualeVel
{
	/// <summary>
	/// One achievement definition read from XML. Test has the form "Kind:DungeonKey[,Class]", and
	/// Awards is a list of award codes separated by ';'.
	/// </summary>
	public class AchivementInfo
	{
		public string ID;
		public string DisplayName;
		public string Test;
		public string Awards = string.Empty;

		// "J" pays the won dungeon's WinJewel roll (the amount AchivementControl shows), counted in the result's jewel tile.
		public void AddAwardsToCompleteDisplay()
		{
			// An empty Awards string splits into one empty entry, which pays nothing and is
			// skipped.
			foreach (string Award in Awards.Split(';'))
			{
				// For "J", the dungeon key is the text after the first ':' up to the first ','.
				// For example, "WonWithClass:crypt,Thief" gives "crypt". Any other code yields 0
				// jewels.
				int Jewels = Award == "J" ? DungeonFactory.Factory.Dungeons[Test.Split(':')[1].Split(',')[0]].WinJewel.Roll() : 0;
				// Jewels go into resources even when there is no AdventureController. Only the
				// on-screen bookkeeping below needs it.
				if (Jewels > 0)
					Rules.AddResource("Jewel", Jewels);
				if (AdventureController.Controller == null || string.IsNullOrEmpty(Award))
					continue;
				// Every non-empty award code is recorded. A "J" code also adds to the jewel total
				// and gets its own jewel entry.
				AdventureController.Controller.AwardsCollected.Add(Award);
				if (Jewels > 0)
				{
					AdventureController.Controller.JewelsCollected += Jewels;
					AdventureController.Controller.JewelEntries.Add(new AdventureController.CollectionEntry("Jewel", Jewels));
				}
			}
		}
	}

	public static class AchivementManager
	{
		/// <summary>
		/// Both collections are filled together by Init and hold the same objects.
		/// </summary>
		public static List<AchivementInfo> Achivements = new List<AchivementInfo>();
		public static Dictionary<string, AchivementInfo> AchivementsByID = new Dictionary<string, AchivementInfo>();

		// <achivements><achivement ID="" DisplayName="" Test="Kind:DungeonKey[,Class]" Awards="J;G:n;M:villager;I:item;S:ability;B:building"/></achivements>
		public static void Init()
		{
			// Once anything has loaded, later calls return at once. If the resource had no
			// entries, the next call tries again.
			if (AchivementsByID.Count > 0)
				return;

			TextAsset Data = Resources.Load("Data/Achivements") as TextAsset;
			if (Data == null)
			{
				Debug.LogError("Could not load Achivements.xml...");
				return;
			}

			XmlDocument Doc = new XmlDocument();
			Doc.LoadXml(Data.text);
			foreach (XmlElement Node in Doc.GetElementsByTagName("achivement"))
			{
				AchivementInfo Info = new AchivementInfo();
				Info.ID = Node.GetAttribute("ID");
				Info.DisplayName = Node.GetAttribute("DisplayName");
				Info.Test = Node.GetAttribute("Test");
				Info.Awards = Node.GetAttribute("Awards");
				Achivements.Add(Info);
				// Dictionary.Add throws on a repeated ID. Earlier entries, plus the duplicate
				// itself, are then already in the list.
				AchivementsByID.Add(Info.ID, Info);
			}
		}

		// Kinds: Won:<dungeon> (won that dungeon key), WonWithClass:<dungeon>,<class>, WonWithEveryClass:<dungeon>
		public static bool TestAchivement(string ID)
		{
			// Without a loaded game state, or for an ID that Init did not load, the answer is
			// false.
			if (Rules.currentState == null || !AchivementsByID.ContainsKey(ID))
				return false;

			string[] Test = AchivementsByID[ID].Test.Split(':');
			// A Test with no ':' gets a single empty argument, so Args[0] is always readable.
			string[] Args = Test.Length > 1 ? Test[1].Split(',') : new string[] { string.Empty };

			switch (Test[0])
			{
				case "Won":
					return Rules.WonDungeon(Args[0]);
				case "WonWithClass":
					// This needs both a dungeon key and a class, and gives false if the class is
					// missing.
					return Args.Length > 1 && Rules.WonDungeonWithClass(Args[0], Args[1]);
				case "WonWithEveryClass":
					return Rules.WonDungeonWithEveryClass(Args[0]);
			}
			// An unrecognised kind is logged and counts as not achieved.
			Debug.LogError("Unknown achivement test: " + AchivementsByID[ID].Test);
			return false;
		}

		/// <summary>
		/// This only writes a log line and reports nothing to any platform service.
		/// </summary>
		public static void SetPlatformAchivement(string ID, float Percent)
		{
			Debug.Log("Platform achivement " + ID + ": " + Percent + "% (no platform service here)");
		}
	}
}
