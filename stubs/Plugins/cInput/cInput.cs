// Stand-in for the cInput asset (stubs/Plugins): an action-name to key-name map, polled through the engine's Input.
// As cInput does, the bindings are kept in PlayerPrefs whenever they change, and an action set again (as the game
// sets them all at every start) keeps its saved binding: a key rebound with ChangeKey survives a restart.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class cInput
{
	class Binding
	{
		public string Primary;
		public string Secondary;
	}

	// Actions in the order they were first set; the first binding of each is its default.
	static readonly List<string> Actions = new List<string>();
	static readonly Dictionary<string, Binding> Current = new Dictionary<string, Binding>();
	static readonly Dictionary<string, Binding> Defaults = new Dictionary<string, Binding>();

	// The frame in which ClearDownInputs was last called: key presses of that frame are consumed.
	static int ClearedFrame = -1;

	const string SavedKey = "cInput_bindings";

	// Polls for the key that ChangeKey waits for, as cInput's own object does.
	static cInputScanner Scanner;

	public static float deadzone { get; set; }

	public static void SetKey(string _Action, string _Primary)
	{
		SetKey(_Action, _Primary, null);
	}

	public static void SetKey(string _Action, string _Primary, string _Secondary)
	{
		if (_Action == null)
		{
			return;
		}
		Binding b = Saved(_Action) ?? new Binding { Primary = _Primary, Secondary = _Secondary };
		if (!Current.ContainsKey(_Action))
		{
			Actions.Add(_Action);
			Defaults[_Action] = new Binding { Primary = _Primary, Secondary = _Secondary };
		}
		Current[_Action] = b;
	}

	public static void ResetInputs()
	{
		foreach (KeyValuePair<string, Binding> Pair in Defaults)
		{
			Current[Pair.Key] = new Binding { Primary = Pair.Value.Primary, Secondary = Pair.Value.Secondary };
		}
		Save();
	}

	// Waits for the next key pressed (a mouse button is not a key) and binds it to action _Index in slot _Slot
	// (1 primary, 2 secondary). Until then, and in the frame the key is taken, no action reads as pressed.
	public static void ChangeKey(int _Index, int _Slot)
	{
		if (_Index < 0 || _Index >= Actions.Count || (_Slot != 1 && _Slot != 2))
		{
			return;
		}
		if (Scanner == null)
		{
			GameObject Host = new GameObject("cInput");
			UnityEngine.Object.DontDestroyOnLoad(Host);
			Scanner = Host.AddComponent<cInputScanner>();
		}
		Scanner.Index = _Index;
		Scanner.Slot = _Slot;
	}

	public static bool scanning
	{
		get { return Scanner != null && Scanner.Index >= 0; }
	}

	internal static void Bind(int _Index, int _Slot, string _Key)
	{
		Binding b = Current[Actions[_Index]];
		if (_Slot == 1)
		{
			b.Primary = _Key;
		}
		else
		{
			b.Secondary = _Key;
		}
		ClearedFrame = Time.frameCount;
		Save();
	}

	// One line an action: "name=primary|secondary".
	static void Save()
	{
		List<string> Lines = new List<string>();
		foreach (string Action in Actions)
		{
			Lines.Add(Action + "=" + Current[Action].Primary + "|" + Current[Action].Secondary);
		}
		PlayerPrefs.SetString(SavedKey, string.Join("\n", Lines));
	}

	static Binding Saved(string _Action)
	{
		foreach (string Line in PlayerPrefs.GetString(SavedKey).Split('\n'))
		{
			if (Line.StartsWith(_Action + "=", StringComparison.Ordinal))
			{
				string[] Keys = Line.Substring(_Action.Length + 1).Split('|');
				return new Binding { Primary = Keys[0] == string.Empty ? null : Keys[0], Secondary = Keys[1] == string.Empty ? null : Keys[1] };
			}
		}
		return null;
	}

	public static void ClearDownInputs()
	{
		ClearedFrame = Time.frameCount;
	}

	static bool Cleared
	{
		get { return ClearedFrame == Time.frameCount; }
	}

	public static bool GetKey(string _Action)
	{
		Binding b;
		if (_Action == null || !Current.TryGetValue(_Action, out b))
		{
			return false;
		}
		return Held(b.Primary) || Held(b.Secondary);
	}

	public static bool GetKeyDown(string _Action)
	{
		Binding b;
		if (Cleared || scanning || _Action == null || !Current.TryGetValue(_Action, out b))
		{
			return false;
		}
		return Pressed(b.Primary) || Pressed(b.Secondary);
	}

	public static bool anyKeyDown
	{
		get { return !Cleared && !scanning && Input.anyKeyDown; }
	}

	// Slot 0 is the action's name, 1 its primary key, 2 its secondary key; an empty string where nothing is bound.
	public static string GetText(string _Action, int _Slot)
	{
		Binding b;
		if (_Action == null || !Current.TryGetValue(_Action, out b))
		{
			return string.Empty;
		}
		switch (_Slot)
		{
			case 0:
				return _Action;
			case 1:
				return b.Primary ?? string.Empty;
			case 2:
				return b.Secondary ?? string.Empty;
			default:
				return string.Empty;
		}
	}

	public static string GetText(int _Index, int _Slot)
	{
		if (_Index < 0 || _Index >= Actions.Count)
		{
			return string.Empty;
		}
		return GetText(Actions[_Index], _Slot);
	}

	static bool ToKeyCode(string _Name, out KeyCode _Code)
	{
		_Code = default(KeyCode);
		if (string.IsNullOrEmpty(_Name))
		{
			return false;
		}
		// Names such as "Joy1 Axis 2-" are not key codes; digits alone would parse as numbers.
		if (!char.IsLetter(_Name[0]))
		{
			return false;
		}
		return Enum.TryParse<KeyCode>(_Name, out _Code) && Enum.IsDefined(typeof(KeyCode), _Code);
	}

	static bool Held(string _Name)
	{
		KeyCode Code;
		return ToKeyCode(_Name, out Code) && Input.GetKey(Code);
	}

	static bool Pressed(string _Name)
	{
		KeyCode Code;
		return ToKeyCode(_Name, out Code) && Input.GetKeyDown(Code);
	}
}

// cInput's own object: takes the next key pressed for ChangeKey.
public class cInputScanner : MonoBehaviour
{
	public int Index = -1;
	public int Slot;

	void Update()
	{
		if (Index < 0)
		{
			return;
		}
		foreach (KeyCode Code in Enum.GetValues(typeof(KeyCode)))
		{
			if (Code != KeyCode.None && Input.GetKeyDown(Code))
			{
				cInput.Bind(Index, Slot, Code.ToString());
				Index = -1;
				return;
			}
		}
	}
}
