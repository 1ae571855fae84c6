using System.Collections.Generic;

namespace QualeVel
{
	public class ActorBlueprint
	{
		public string Name;
		public string Inherits;
		public Dictionary<string, string> Tags = new Dictionary<string, string>();
		public List<string> Parts = new List<string>();
		public Dictionary<string, Dictionary<string, string>> Properties = new Dictionary<string, Dictionary<string, string>>();

		/// <summary>
		/// Default is returned only when the tag is absent; a tag whose Value is empty returns the
		/// empty string.
		/// </summary>
		public string GetTag(string TagName, string Default = "")
		{
			string Value;
			if (Tags.TryGetValue(TagName, out Value))
			{
				return Value;
			}
			return Default;
		}

		public bool HasTag(string TagName)
		{
			return Tags.ContainsKey(TagName);
		}
	}
}
