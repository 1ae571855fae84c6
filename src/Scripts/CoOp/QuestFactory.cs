using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace QualeVel
{
	public class QuestBlueprint
	{
		public string Name = string.Empty;
		public string Rewards = string.Empty;
		public string Dungeon = string.Empty;
	}

	public class QuestFactory
	{
		private static QuestFactory _Factory = null;
		public static QuestFactory Factory
		{
			get
			{
				if (_Factory == null)
					LoadBlueprints();
				return _Factory;
			}
		}

		public Dictionary<string, QuestBlueprint> Quests = new Dictionary<string, QuestBlueprint>();

		// <quests><quest ID="" Name="" Rewards="Res:n,..." Dungeon=""/></quests>
		public static void LoadBlueprints()
		{
			if (_Factory != null)
				return;

			_Factory = new QuestFactory();

			TextAsset Data = Resources.Load("Data/Quests") as TextAsset;
			if (Data == null)
			{
				Debug.LogError("Could not load Quests.xml...");
				return;
			}

			XmlDocument Doc = new XmlDocument();
			Doc.LoadXml(Data.text);
			foreach (XmlElement Node in Doc.GetElementsByTagName("quest"))
			{
				QuestBlueprint Quest = new QuestBlueprint();
				Quest.Name = Node.GetAttribute("Name");
				Quest.Rewards = Node.GetAttribute("Rewards");
				Quest.Dungeon = Node.GetAttribute("Dungeon");
				_Factory.Quests[Node.GetAttribute("ID")] = Quest;
			}
		}
	}
}
