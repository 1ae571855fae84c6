/*
 * Keeps a static table of named boolean flags, where a missing name reads as the caller's default.
 */
using System;
using System.Collections.Generic;

public static class FlagManager
{
    public static Dictionary<string, bool> Flags = new Dictionary<string, bool>();

    public static void Init()
    {
        // Replaces the table, which clears every flag.
        Flags = new Dictionary<string, bool>();
    }

    public static bool GetFlag(string ID, bool Default = false)
    {
        bool val;
        if (Flags.TryGetValue(ID, out val))
        {
            return val;
        }
        return Default;
    }

    public static void UnsetFlag(string ID)
    {
        // This stores false rather than removing the entry, so GetFlag then returns false even
        // when a default of true is passed.
        SetFlag(ID, false);
    }

    public static void SetFlag(string ID, bool Value = true)
    {
        if (Flags.ContainsKey(ID))
            Flags[ID] = Value;
        else
            Flags.Add(ID, Value);
    }
}
