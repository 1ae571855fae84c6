// Stand-in for the Unity engine's PlayerPrefs (stubs/UnityEngine): only the members the game calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	// Values live in PlayerPrefs.txt inside Application.persistentDataPath and are written on every change.
	// When that folder changes (a test picks a fresh one), the prefs are loaded again from the new folder.
	public static class PlayerPrefs
	{
		private const string FileName = "PlayerPrefs.txt";

		private static readonly object Sync = new object();
		private static bool _Loaded;
		private static string _LoadedFrom;
		private static Dictionary<string, int> _Ints = new Dictionary<string, int>();
		private static Dictionary<string, string> _Strings = new Dictionary<string, string>();

		// What the file holds.
		private sealed class Stored
		{
			public Dictionary<string, int> Ints { get; set; }

			public Dictionary<string, string> Strings { get; set; }
		}

		public static bool HasKey(string key)
		{
			lock (Sync)
			{
				EnsureLoaded();
				return _Ints.ContainsKey(key) || _Strings.ContainsKey(key);
			}
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		// A missing key, or one holding a string, gives defaultValue.
		public static int GetInt(string key, int defaultValue)
		{
			lock (Sync)
			{
				EnsureLoaded();
				int Value;
				return _Ints.TryGetValue(key, out Value) ? Value : defaultValue;
			}
		}

		// A missing key, or one holding an int, gives "".
		public static string GetString(string key)
		{
			lock (Sync)
			{
				EnsureLoaded();
				string Value;
				return _Strings.TryGetValue(key, out Value) ? Value : "";
			}
		}

		public static void SetInt(string key, int value)
		{
			lock (Sync)
			{
				EnsureLoaded();
				_Strings.Remove(key);
				_Ints[key] = value;
				Write();
			}
		}

		public static void SetString(string key, string value)
		{
			lock (Sync)
			{
				EnsureLoaded();
				_Ints.Remove(key);
				_Strings[key] = value;
				Write();
			}
		}

		private static string CurrentFolder()
		{
			return Application.persistentDataPath;
		}

		private static void EnsureLoaded()
		{
			string Folder = CurrentFolder();
			if (_Loaded && string.Equals(Folder, _LoadedFrom, StringComparison.Ordinal))
			{
				return;
			}
			_Loaded = true;
			_LoadedFrom = Folder;
			_Ints = new Dictionary<string, int>();
			_Strings = new Dictionary<string, string>();
			if (string.IsNullOrEmpty(Folder))
			{
				return;
			}
			string FilePath = Path.Combine(Folder, FileName);
			if (!File.Exists(FilePath))
			{
				return;
			}
			try
			{
				Stored Data = JsonSerializer.Deserialize<Stored>(File.ReadAllText(FilePath));
				if (Data != null && Data.Ints != null)
				{
					_Ints = Data.Ints;
				}
				if (Data != null && Data.Strings != null)
				{
					_Strings = Data.Strings;
				}
			}
			catch (Exception e)
			{
				// A damaged file is treated as empty prefs, as a fresh install would be.
				Debug.LogWarning("PlayerPrefs: cannot read " + FilePath + ": " + e.Message);
			}
		}

		private static void Write()
		{
			string Folder = _LoadedFrom;
			if (string.IsNullOrEmpty(Folder))
			{
				return;
			}
			Directory.CreateDirectory(Folder);
			Stored Data = new Stored();
			Data.Ints = _Ints;
			Data.Strings = _Strings;
			JsonSerializerOptions Options = new JsonSerializerOptions();
			Options.WriteIndented = true;
			File.WriteAllText(Path.Combine(Folder, FileName), JsonSerializer.Serialize(Data, Options));
		}
	}
}
