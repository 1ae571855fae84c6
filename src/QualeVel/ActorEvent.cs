using System.Collections.Generic;

namespace QualeVel
{
	public class ActorEvent
	{
		public string ID;
		public bool bCancelled;
		public Dictionary<string, object> Parameters = new Dictionary<string, object>();

		public ActorEvent(string _ID)
		{
			ID = _ID;
		}

		public ActorEvent(string _ID, string _Parameter1, object _Value1)
		{
			ID = _ID;
			AddParameter(_Parameter1, _Value1);
		}

		/// <summary>
		/// Both parameters go through AddParameter, so a repeated name keeps the second value.
		/// </summary>
		public ActorEvent(string _ID, string _Parameter1, object _Value1, string _Parameter2, object _Value2)
		{
			ID = _ID;
			AddParameter(_Parameter1, _Value1);
			AddParameter(_Parameter2, _Value2);
		}

		public static ActorEvent New(string _ID)
		{
			return new ActorEvent(_ID);
		}

		// Adding a parameter again replaces its value, so handlers can change what the sender reads back (e.g. "Damage").
		public void AddParameter(string Name, object Value)
		{
			Parameters[Name] = Value;
		}

		public bool HasParameter(string Name)
		{
			return Parameters.ContainsKey(Name);
		}

		public object GetParameter(string Name)
		{
			object Value;
			if (Parameters.TryGetValue(Name, out Value))
			{
				return Value;
			}
			return null;
		}

		/// <summary>
		/// A missing or null parameter yields default(T); a value of another type throws
		/// InvalidCastException, e.g. a boxed int read as float.
		/// </summary>
		public T GetParameter<T>(string Name)
		{
			object Value;
			if (Parameters.TryGetValue(Name, out Value) && Value != null)
			{
				return (T)Value;
			}
			return default(T);
		}
	}
}
