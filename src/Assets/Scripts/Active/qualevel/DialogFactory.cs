/*
 * Reads the Data/Dialogs text resource as XML and builds a DialogBlueprint for each dialog, keyed
 * by its ID, with one ChatLine per line element holding speaker, emote, music, text and the quest
 * and jewel lists. The Factory getter loads on first use, and LoadBlueprints returns at once when
 * a factory already exists, so parsing runs at most once per run.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace QualeVel
{
	public class ChatLine
	{
		public string Speaker = string.Empty;
		public string DisplayName = string.Empty;
		public string Emote = string.Empty;
		public string Music = string.Empty;
		public string Text = string.Empty;
		public List<string> GiveQuest = new List<string>();
		public List<string> CompleteQuest = new List<string>();
		public List<int> GiveJewel = new List<int>();
	}

	public class DialogBlueprint
	{
		public bool nobackground = false;
		public List<ChatLine> Chat = new List<ChatLine>();
	}

	public class DialogFactory
	{
		/// <summary>
		/// Stays set even when the resource fails to load, so a failed load leaves an empty Dialogs
		/// table and is not tried again.
		/// </summary>
		private static DialogFactory _Factory = null;
		public static DialogFactory Factory
		{
			get
			{
				if (_Factory == null)
					LoadBlueprints();
				return _Factory;
			}
		}

		/// <summary>
		/// A later dialog with the same ID replaces an earlier one.
		/// </summary>
		public Dictionary<string, DialogBlueprint> Dialogs = new Dictionary<string, DialogBlueprint>();

		// <dialogs><dialog ID="" nobackground="true|false"><line Speaker DisplayName Emote Music GiveQuest="a,b" CompleteQuest="a,b" GiveJewel="n,m">Text</line></dialog></dialogs>
		public static void LoadBlueprints()
		{
			if (_Factory != null)
				return;

			_Factory = new DialogFactory();

			TextAsset Data = Resources.Load("Data/Dialogs") as TextAsset;
			if (Data == null)
			{
				Debug.LogError("Could not load Dialogs.xml...");
				return;
			}

			XmlDocument Doc = new XmlDocument();
			Doc.LoadXml(Data.text);
			foreach (XmlElement Node in Doc.GetElementsByTagName("dialog"))
			{
				DialogBlueprint Dialog = new DialogBlueprint();
				// A missing attribute reads as an empty string, so only "true" in any letter case
				// sets nobackground.
				Dialog.nobackground = Node.GetAttribute("nobackground").ToLower() == "true";
				// GetElementsByTagName also matches nested line elements, in document order.
				foreach (XmlElement LineNode in Node.GetElementsByTagName("line"))
				{
					ChatLine Line = new ChatLine();
					Line.Speaker = LineNode.GetAttribute("Speaker");
					Line.DisplayName = LineNode.GetAttribute("DisplayName");
					Line.Emote = LineNode.GetAttribute("Emote");
					Line.Music = LineNode.GetAttribute("Music");
					// Line breaks keep only their \n, so "a\r\nb" becomes "a\nb".
					Line.Text = LineNode.InnerText.Trim().Replace("\r", string.Empty);
					Line.GiveQuest.AddRange(SplitList(LineNode.GetAttribute("GiveQuest")));
					Line.CompleteQuest.AddRange(SplitList(LineNode.GetAttribute("CompleteQuest")));
					foreach (string Jewel in SplitList(LineNode.GetAttribute("GiveJewel")))
					{
						// Convert.ToInt32 throws FormatException on a non-numeric entry, which
						// ends the whole load there.
						Line.GiveJewel.Add(Convert.ToInt32(Jewel));
					}
					Dialog.Chat.Add(Line);
				}
				// A dialog without lines is logged and left out of the table.
				if (Dialog.Chat.Count == 0)
				{
					Debug.LogError("Dialog " + Node.GetAttribute("ID") + " has no lines");
					continue;
				}
				_Factory.Dialogs[Node.GetAttribute("ID")] = Dialog;
			}
		}

		/// <summary>
		/// Splits on commas, trims each entry and drops blank ones: " a, ,b" gives a and b; an
		/// empty attribute gives an empty list.
		/// </summary>
		private static List<string> SplitList(string _List)
		{
			List<string> Result = new List<string>();
			foreach (string Entry in _List.Split(','))
			{
				if (Entry.Trim() != string.Empty)
					Result.Add(Entry.Trim());
			}
			return Result;
		}
	}
}
