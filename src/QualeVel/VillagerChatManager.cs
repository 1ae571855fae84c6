using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace QualeVel
{
	public class VillagerSaying
	{
		public string Text = string.Empty;
	}

	public static class VillagerChatManager
	{
		/// <summary>
		/// Null until the first GetSaying. A failed load leaves it empty rather than null, so
		/// loading is not retried.
		/// </summary>
		static Dictionary<string, List<VillagerSaying>> Sayings = null;

		// <sayings><villager Blueprint="TownSlime|*"><saying>Text</saying></villager></sayings>; "*" holds the sayings of any villager without its own
		static void Init()
		{
			Sayings = new Dictionary<string, List<VillagerSaying>>();

			TextAsset Data = Resources.Load("Data/VillagerSayings") as TextAsset;
			if (Data == null)
			{
				Debug.LogError("Could not load VillagerSayings.xml...");
				return;
			}

			XmlDocument Doc = new XmlDocument();
			Doc.LoadXml(Data.text);
			foreach (XmlElement Node in Doc.GetElementsByTagName("villager"))
			{
				List<VillagerSaying> List = new List<VillagerSaying>();
				foreach (XmlElement SayingNode in Node.GetElementsByTagName("saying"))
				{
					VillagerSaying Saying = new VillagerSaying();
					Saying.Text = SayingNode.InnerText.Trim();
					List.Add(Saying);
				}
				// A repeated Blueprint attribute replaces the earlier list.
				Sayings[Node.GetAttribute("Blueprint")] = List;
			}
		}

		public static VillagerSaying GetSaying(string VillagerBlueprint)
		{
			if (Sayings == null)
				Init();

			List<VillagerSaying> List = null;
			// A villager with no list, or an empty one, falls back to the "*" list.
			if (!Sayings.TryGetValue(VillagerBlueprint, out List) || List.Count == 0)
				Sayings.TryGetValue("*", out List);
			// With no usable list at all, the result is a saying with empty text, never null.
			if (List == null || List.Count == 0)
				return new VillagerSaying();

			return List[Rules.Random(0, List.Count - 1)];
		}
	}
}
