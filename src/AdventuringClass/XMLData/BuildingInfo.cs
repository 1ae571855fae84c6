/*
 * Plain data records describing a building and the abilities it holds, keyed by string.
 */
using System;
using System.Collections.Generic;

public class BuildingInfo
{
	public String ID;
	public String Image;
	public String Class;
	public String DisplayName;

	/// <summary>
	/// Starts empty rather than null.
	/// </summary>
	public Dictionary<String,BuildingAbilityInfo> Abilities = new Dictionary<string, BuildingAbilityInfo>();
}

public class BuildingAbilityInfo
{
	public string Level;
	public string Name;
	public string Icon;
	public string Description;
}
