/*
 * Stores one save slot's named string and int values in two dictionaries and writes them as JSON
 * under Application.persistentDataPath. JsonUtility does not serialize dictionaries, so Save first
 * copies them into parallel key and value lists through BeforeSerialize. Load rebuilds the
 * dictionaries from those lists through AfterDeserialize. Each SetString or SetInt call rewrites
 * the whole file for Rules.currentGameSlot.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

[System.Serializable]
public class GameState
{
	[SerializeField] public int slot;
	/// <summary>
	/// Pairs with _strvalues by index. It holds data only between BeforeSerialize and the JSON
	/// write, or between reading the JSON and AfterDeserialize.
	/// </summary>
	[SerializeField]
	List<string> _strkeys = new List<string>();
	[SerializeField]
	List<string> _strvalues = new List<string>();

	/// <summary>
	/// Runtime storage. It reaches the file only through the key and value lists.
	/// </summary>
	public Dictionary<string, string> strings = new Dictionary<string, string>();
	public Dictionary<string, int> ints = new Dictionary<string, int>();


	[SerializeField]
	List<string> _intkeys = new List<string>();
	[SerializeField]
	List<int> _intvalues = new List<int>();

	public GameState()
	{
		
	}

	/// <summary>
	/// Copies each entry into its pair of lists in the same enumeration order, so index i gives one
	/// key with its value.
	/// </summary>
	public void BeforeSerialize()
	{
		_strkeys.Clear();
		_strvalues.Clear();
		foreach (var item in strings)
		{
			_strkeys.Add(item.Key);
			_strvalues.Add(item.Value);
		}

		_intkeys.Clear();
		_intvalues.Clear();
		foreach (var item in ints)
		{
			_intkeys.Add(item.Key);
			_intvalues.Add(item.Value);
		}
	}

	public void AfterDeserialize()
	{
		ints = new Dictionary<string, int>();
		strings = new Dictionary<string, string>();
		// Stops at the shorter list so uneven lists can't index past the end. A repeated key makes
		// Dictionary.Add throw.
		for (int i = 0; i != Mathf.Min(_intkeys.Count, _intvalues.Count); i++)
			ints.Add(_intkeys[i], _intvalues[i]);

		for (int i = 0; i != Mathf.Min(_strkeys.Count, _strvalues.Count); i++)
			strings.Add(_strkeys[i], _strvalues[i]);

		// Once the dictionaries are rebuilt, the lists are emptied and the dictionaries hold the
		// only copy.
		_intkeys.Clear();
		_strkeys.Clear();
		_strvalues.Clear();
		_intvalues.Clear();
	}

	public bool HasKey(string id)
	{
		return strings.ContainsKey(id) || ints.ContainsKey(id);
	}

	public void SetString(string id, string val)
	{
		strings[id] = val;
		// Uses Rules.currentGameSlot rather than the slot field. For example, slot 2 rewrites
		// "saveslot2.json".
		Save("saveslot" + Rules.currentGameSlot + ".json");
	} 

	public void SetInt(string id, int val)
	{
		ints[id] = val;
		Save("saveslot" + Rules.currentGameSlot + ".json");
	}

	public string GetString(string id, string def = "")
	{
		string value = def;
		// On a miss, TryGetValue overwrites value with null, so def is returned explicitly.
		if (strings.TryGetValue(id, out value))
			return value;

		return def;
	}

	public int GetInt(string id, int def = 0)
	{
		int value = def;
		if (ints.TryGetValue(id, out value))
			return value;

		return def;
	}

	public void Save(string filename)
	{
		BeforeSerialize();
		File.WriteAllText(Path.Combine(Application.persistentDataPath, filename), JsonUtility.ToJson(this));
	}

	public static GameState Load(string filename)
	{
		// File.ReadAllText throws if the file does not exist.
		GameState savedInfo = JsonUtility.FromJson(File.ReadAllText(Path.Combine(Application.persistentDataPath, filename)), typeof(GameState)) as GameState;
		savedInfo.AfterDeserialize();

		return savedInfo;
	}
}
