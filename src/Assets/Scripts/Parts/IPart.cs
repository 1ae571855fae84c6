/*
 * Abstract base for the parts an actor is built from. Each part keeps its owner in ParentObject
 * and overrides the virtual hooks it needs: Register, Unregister, FireEvent and Update. The base
 * FireEvent simply returns true. LoadBlueprint looks up the blueprint property group keyed by the
 * part's Name. It writes each entry into the public instance field or writable property of the
 * same name, converting the text through ConvertParameter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine;

namespace QualeVel.Parts
{
	public abstract class IPart
	{
		public Actor ParentObject;

		public virtual string Name
		{
			get
			{
				// The default name is the runtime class name, such as "Building". A blueprint
				// group must use that key unless a subclass overrides Name.
				return GetType().Name;
			}
		}

		public Actor Player
		{
			get
			{
				// Player is null when no game controller is current.
				if (GameController.CurrentController == null)
				{
					return null;
				}
				return GameController.CurrentController.Player;
			}
		}

		public bool IsPlayer()
		{
			return ParentObject != null && ParentObject.IsPlayer();
		}

		public virtual void Register(Actor Object)
		{
		}

		public virtual void Unregister(Actor Object)
		{
		}

		public virtual bool FireEvent(ActorEvent E)
		{
			return true;
		}

		public virtual void Update()
		{
		}

		// Copies this part's parameters from the actor's blueprint into the public fields and properties of the same name.
		public virtual void LoadBlueprint()
		{
			// Returns quietly when the part has no owner or the owner's blueprint is unknown to
			// the factory.
			if (ParentObject == null || !ActorFactory.Factory.Blueprints.ContainsKey(ParentObject.Blueprint))
			{
				return;
			}
			Dictionary<string, string> Parameters;
			if (!ParentObject.GetBlueprint().Properties.TryGetValue(Name, out Parameters))
			{
				return;
			}
			Type PartType = GetType();
			foreach (KeyValuePair<string, string> Parameter in Parameters)
			{
				try
				{
					FieldInfo Field = PartType.GetField(Parameter.Key, BindingFlags.Public | BindingFlags.Instance);
					if (Field != null)
					{
						// A field wins over a property of the same name; the property is tried
						// only when no public field matches.
						Field.SetValue(this, ConvertParameter(Parameter.Value, Field.FieldType));
						continue;
					}
					PropertyInfo Property = PartType.GetProperty(Parameter.Key, BindingFlags.Public | BindingFlags.Instance);
					if (Property != null && Property.CanWrite)
					{
						Property.SetValue(this, ConvertParameter(Parameter.Value, Property.PropertyType), null);
						continue;
					}
					// An unknown key only logs a warning, and the remaining entries are still
					// applied.
					Debug.LogWarning("Part " + Name + " of " + ParentObject.Blueprint + " has no field " + Parameter.Key);
				}
				catch (Exception ex)
				{
					// A value that fails to convert is logged, and the loop goes on with the next
					// entry.
					Debug.LogError("Could not set " + Name + "." + Parameter.Key + " of " + ParentObject.Blueprint + " to '" + Parameter.Value + "': " + ex.Message);
				}
			}
		}

		private static object ConvertParameter(string Value, Type FieldType)
		{
			if (FieldType == typeof(string))
			{
				return Value;
			}
			if (FieldType.IsEnum)
			{
				// Enum names match case-insensitively, so "burrowed" sets Burrowed.
				return Enum.Parse(FieldType, Value, true);
			}
			if (FieldType == typeof(bool))
			{
				// Only "1", "true" or "yes" (in any case) give true. "0", "no", "2" and any other
				// text give false.
				return Value == "1" || Value.Equals("true", StringComparison.OrdinalIgnoreCase) || Value.Equals("yes", StringComparison.OrdinalIgnoreCase);
			}
			// Invariant culture makes "1.5" parse the same under every locale. A value that cannot
			// be converted throws, and LoadBlueprint catches it.
			return Convert.ChangeType(Value, FieldType, CultureInfo.InvariantCulture);
		}
	}
}
