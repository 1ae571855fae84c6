using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using QualeVel.Parts;

namespace QualeVel
{
	public class ActorFactory
	{
		private static ActorFactory _Factory;

		public Dictionary<string, ActorBlueprint> Blueprints = new Dictionary<string, ActorBlueprint>();

		public static ActorFactory Factory
		{
			get
			{
				if (_Factory == null)
				{
					LoadBlueprints();
				}
				return _Factory;
			}
		}

		/// <summary>
		/// Runs once. A missing resource still stores an empty factory, so loading is never retried
		/// and every CreateObject logs and returns null.
		/// </summary>
		public static void LoadBlueprints()
		{
			if (_Factory != null)
			{
				return;
			}
			ActorFactory NewFactory = new ActorFactory();
			TextAsset BlueprintText = Resources.Load("Data/Blueprints") as TextAsset;
			if (BlueprintText == null)
			{
				Debug.LogError("Could not load Blueprints.xml...");
			}
			else
			{
				NewFactory.ReadBlueprints(BlueprintText.text);
			}
			_Factory = NewFactory;
		}

		public static Actor CreateActor(string Blueprint)
		{
			return Factory.CreateObject(Blueprint);
		}

		public Actor CreateObject(string Blueprint)
		{
			ActorBlueprint Info;
			if (string.IsNullOrEmpty(Blueprint) || !Blueprints.TryGetValue(Blueprint, out Info))
			{
				Debug.LogWarning("Unknown blueprint: " + Blueprint);
				return null;
			}
			Actor NewActor = new Actor();
			NewActor.Blueprint = Blueprint;
			// ActorPhysics is added before the blueprint's parts, so every actor has it whether
			// listed or not.
			NewActor.AddPart(new ActorPhysics());
			foreach (string PartName in Info.Parts)
			{
				NewActor.AddPart(PartName);
			}
			// All parts are added before LoadBlueprint runs, and ObjectCreated fires only after
			// InitSkeleton.
			NewActor.LoadBlueprint();
			NewActor.InitSkeleton(NewActor.DefaultImage);
			NewActor.FireEvent("ObjectCreated");
			return NewActor;
		}

		// <objects><object Name= Inherits=><tag Name= Value=/><part Name= Param=.../><property Name= Key=.../></object></objects>
		private void ReadBlueprints(string Text)
		{
			XmlDocument Document = new XmlDocument();
			Document.Load(new StringReader(Text));
			Dictionary<string, ActorBlueprint> Own = new Dictionary<string, ActorBlueprint>();
			foreach (XmlNode Node in Document.DocumentElement.ChildNodes)
			{
				XmlElement ObjectNode = Node as XmlElement;
				if (ObjectNode == null || ObjectNode.Name != "object")
				{
					continue;
				}
				ActorBlueprint Blueprint = new ActorBlueprint();
				Blueprint.Name = ObjectNode.GetAttribute("Name");
				Blueprint.Inherits = ObjectNode.HasAttribute("Inherits") ? ObjectNode.GetAttribute("Inherits") : null;
				foreach (XmlNode Child in ObjectNode.ChildNodes)
				{
					XmlElement Element = Child as XmlElement;
					if (Element == null)
					{
						continue;
					}
					string ChildName = Element.GetAttribute("Name");
					if (Element.Name == "tag")
					{
						Blueprint.Tags[ChildName] = Element.GetAttribute("Value");
					}
					else if (Element.Name == "part" || Element.Name == "property")
					{
						// part and property share one Properties group per Name. A part element's
						// other attributes become its parameters, and repeats merge with later
						// values winning.
						if (Element.Name == "part" && !Blueprint.Parts.Contains(ChildName))
						{
							Blueprint.Parts.Add(ChildName);
						}
						if (!Blueprint.Properties.ContainsKey(ChildName))
						{
							Blueprint.Properties.Add(ChildName, new Dictionary<string, string>());
						}
						foreach (XmlAttribute Attribute in Element.Attributes)
						{
							if (Attribute.Name != "Name")
							{
								Blueprint.Properties[ChildName][Attribute.Name] = Attribute.Value;
							}
						}
					}
				}
				if (Own.ContainsKey(Blueprint.Name))
				{
					Debug.LogError("Duplicate blueprint " + Blueprint.Name);
				}
				// A duplicate Name is logged and the later definition replaces the earlier one.
				Own[Blueprint.Name] = Blueprint;
			}
			foreach (string Name in Own.Keys)
			{
				Resolve(Name, Own, new HashSet<string>());
			}
			// Keep the file's order: decoration and shop lists enumerate Blueprints.Values.
			Dictionary<string, ActorBlueprint> Ordered = new Dictionary<string, ActorBlueprint>();
			foreach (string Name in Own.Keys)
			{
				Ordered.Add(Name, Blueprints[Name]);
			}
			Blueprints = Ordered;
		}

		// Fills Blueprints[Name] with the parent chain's tags, parts and parameters, overridden by the blueprint's own.
		private ActorBlueprint Resolve(string Name, Dictionary<string, ActorBlueprint> Own, HashSet<string> Visiting)
		{
			ActorBlueprint Result;
			if (Blueprints.TryGetValue(Name, out Result))
			{
				return Result;
			}
			ActorBlueprint Blueprint = Own[Name];
			if (string.IsNullOrEmpty(Blueprint.Inherits))
			{
				Blueprints.Add(Name, Blueprint);
				return Blueprint;
			}
			// Visiting.Add fails when Name is already on the current chain. With A inheriting B
			// and B inheriting A, the inner visit to A stores A unmerged, then B merges from it.
			if (!Own.ContainsKey(Blueprint.Inherits) || !Visiting.Add(Name))
			{
				Debug.LogError("Blueprint " + Name + " inherits from missing or circular " + Blueprint.Inherits);
				Blueprints[Name] = Blueprint;
				return Blueprint;
			}
			ActorBlueprint Parent = Resolve(Blueprint.Inherits, Own, Visiting);
			Result = new ActorBlueprint();
			Result.Name = Name;
			Result.Inherits = Blueprint.Inherits;
			foreach (KeyValuePair<string, string> Tag in Parent.Tags)
			{
				Result.Tags[Tag.Key] = Tag.Value;
			}
			foreach (KeyValuePair<string, string> Tag in Blueprint.Tags)
			{
				Result.Tags[Tag.Key] = Tag.Value;
			}
			// Inherited parts come first in the parent's order; the child can only append new
			// ones.
			Result.Parts.AddRange(Parent.Parts);
			foreach (string PartName in Blueprint.Parts)
			{
				if (!Result.Parts.Contains(PartName))
				{
					Result.Parts.Add(PartName);
				}
			}
			foreach (KeyValuePair<string, Dictionary<string, string>> Group in Parent.Properties)
			{
				// Each group is copied, so the child's overrides never alter the parent's resolved
				// parameters.
				Result.Properties[Group.Key] = new Dictionary<string, string>(Group.Value);
			}
			foreach (KeyValuePair<string, Dictionary<string, string>> Group in Blueprint.Properties)
			{
				if (!Result.Properties.ContainsKey(Group.Key))
				{
					Result.Properties[Group.Key] = new Dictionary<string, string>();
				}
				foreach (KeyValuePair<string, string> Parameter in Group.Value)
				{
					Result.Properties[Group.Key][Parameter.Key] = Parameter.Value;
				}
			}
			// Indexer rather than Add, since a cycle's inner call may already have stored this
			// name.
			Blueprints[Name] = Result;
			return Result;
		}
	}
}
