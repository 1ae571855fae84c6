/*
 * Loads dungeon definitions from an XML text resource into a table of blueprints keyed by name.
 * Each blueprint holds a win-jewel dice expression and an ordered list of level settings. The
 * static Factory property creates the single DungeonFactory on first read by calling
 * LoadBlueprints, which does its work only once. Later callers read Dungeons from that same
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace QualeVel
{
	public class DiceString
	{
		/// <summary>
		/// The dice expression is passed unchanged to Rules.Roll on each Roll call.
		/// </summary>
		public string Dice;

		public DiceString(string _Dice)
		{
			Dice = _Dice;
		}

		public int Roll()
		{
			return Rules.Roll(Dice);
		}
	}

	public class DungeonLevelBlueprint
	{
		/// <summary>
		/// The value 32 is kept when a level element has no Width or Height attribute.
		/// </summary>
		public int Width = 32;
		public int Height = 32;
		/// <summary>
		/// When a level is read from XML, these are overwritten with the attribute text, which is
		/// an empty string if the attribute is missing.
		/// </summary>
		public string Builders = string.Empty;
		public string Monsters = string.Empty;
		public string Features = string.Empty;
	}

	public class DungeonBlueprint
	{
		public string Name;
		public string Title;
		/// <summary>
		/// The expression "0" is kept when the dungeon element has no WinJewel attribute.
		/// </summary>
		public DiceString WinJewel = new DiceString("0");
		public List<DungeonLevelBlueprint> Levels = new List<DungeonLevelBlueprint>();
	}

	public class DungeonFactory
	{
		private static DungeonFactory _Factory = null;
		public static DungeonFactory Factory
		{
			get
			{
				// Loading happens on the first read; after that, _Factory is never null.
				if (_Factory == null)
					LoadBlueprints();
				return _Factory;
			}
		}

		public Dictionary<string, DungeonBlueprint> Dungeons = new Dictionary<string, DungeonBlueprint>();

		// <dungeons><dungeon Name="Woods1_Easy" Title="" WinJewel="dice"><level Width="" Height="" Builders="" Monsters="encounter" Features="encounter"/></dungeon></dungeons>
		public static void LoadBlueprints()
		{
			if (_Factory != null)
				return;

			// This is assigned before the resource is read, so if loading fails the factory stays
			// empty and is not retried on the next access.
			_Factory = new DungeonFactory();

			TextAsset Data = Resources.Load("Data/Dungeons") as TextAsset;
			if (Data == null)
			{
				Debug.LogError("Could not load Dungeons.xml...");
				return;
			}

			XmlDocument Doc = new XmlDocument();
			// Malformed XML throws here and leaves the factory already created but with no
			// dungeons.
			Doc.LoadXml(Data.text);
			foreach (XmlElement Node in Doc.GetElementsByTagName("dungeon"))
			{
				DungeonBlueprint Dungeon = new DungeonBlueprint();
				Dungeon.Name = Node.GetAttribute("Name");
				Dungeon.Title = Node.GetAttribute("Title");
				if (Node.HasAttribute("WinJewel"))
					Dungeon.WinJewel = new DiceString(Node.GetAttribute("WinJewel"));
				// GetElementsByTagName searches all descendants, so levels are added in document
				// order, including any that are nested deeper.
				foreach (XmlElement LevelNode in Node.GetElementsByTagName("level"))
				{
					DungeonLevelBlueprint Level = new DungeonLevelBlueprint();
					if (LevelNode.HasAttribute("Width"))
						Level.Width = Convert.ToInt32(LevelNode.GetAttribute("Width"));
					if (LevelNode.HasAttribute("Height"))
						Level.Height = Convert.ToInt32(LevelNode.GetAttribute("Height"));
					Level.Builders = LevelNode.GetAttribute("Builders");
					Level.Monsters = LevelNode.GetAttribute("Monsters");
					Level.Features = LevelNode.GetAttribute("Features");
					Dungeon.Levels.Add(Level);
				}
				// If two dungeons share a Name, the later one replaces the earlier.
				_Factory.Dungeons[Dungeon.Name] = Dungeon;
			}
		}
	}
}
