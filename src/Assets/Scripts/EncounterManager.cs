/*
 * Loads encounter definitions from the Data/Encounters XML resource into a static table keyed by
 * name. It turns an encounter into a list of strings by joining what each of its items generates.
 * Init must run before any lookup, because Encounters stays null until then. Parsing shares one
 * forward-only XmlReader: each loader starts on its element's start tag and reads until its own
 * end tag, so the caller's loop resumes just past that child. Groups may hold objects, tables and
 * further groups, while objects and tables keep only their attributes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using System.IO;

namespace QualeVel
{
    public class EncounterManager
    {
        //	Encounters
        public static Dictionary<string, EncounterInfo> Encounters;

        //	Static
	
        public static string RollOneFrom(string EncounterName)
        { 
            List<string> Objects = Generate (EncounterName);
            return Objects[Rules.Random (0, Objects.Count-1)];
        }

        /// <summary>
        /// Throws KeyNotFoundException for a name that was not loaded. Item results are appended in
        /// item order, so items yielding [a] and [b, c] give [a, b, c].
        /// </summary>
        public static List<string> Generate(string EncounterName)
        {
            EncounterInfo Encounter = Encounters [EncounterName];
            List<string> Objects = new List<string>();
            foreach (EncounterItem Item in Encounter.Items)
            {
                Objects.AddRange(Item.Generate());
            }
            return Objects;
        }
        /// <summary>
        /// Same concatenation as the name-based overload, but for an EncounterInfo passed in
        /// directly with no dictionary lookup.
        /// </summary>
        public static List<string> Generate(EncounterInfo Encounter)
        {
            List<string> Objects = new List<string>();
            foreach (EncounterItem Item in Encounter.Items)
            {
                Objects.AddRange(Item.Generate());
            }
            return Objects;
        }
        public static void Init()
        {
            // This guard makes repeated Init calls do nothing, so the resource is parsed only
            // once.
            if (Encounters != null) return;

            Encounters = new Dictionary<string, EncounterInfo>();
            LoadEncounters();
        }
		
        private static void LoadEncounters()
        {
            // Resources.Load takes the path without its file extension.
            TextAsset xml = Resources.Load ("Data/Encounters") as TextAsset;
            // On a missing asset, Encounters stays empty but not null, so a later Init will not
            // retry the load.
            if(xml == null)
            {
                UnityEngine.Debug.LogError("Could not load Encounters.xml...");
                return;
            }
            XmlReader Reader = XmlReader.Create (new StringReader(xml.text));

            while (Reader.Read ()) {
                if (
                    (Reader.Name == "encounter")
                    )
                {
                    EncounterInfo E = LoadEncounter (Reader);
                    // A later encounter with the same Name replaces the earlier one.
                    if (Encounters.ContainsKey (E.Name))
                        Encounters [E.Name] = E;
                    else
                        Encounters.Add (E.Name, E);
                }
            }

        }

        private static EncounterInfo LoadEncounter(XmlReader Reader)
        {
            EncounterInfo Encounter = new EncounterInfo ();
            Encounter.Name = Reader.GetAttribute ("Name");
		
            // A self-closing element has no end tag, so reading further here would consume the
            // elements that follow it.
            if (Reader.NodeType == XmlNodeType.EndElement || Reader.IsEmptyElement)
                return Encounter;
            // Each child loader returns while positioned on its own end tag, and the next Read
            // moves past it.
            while (Reader.Read ()) {
                if (
                    (Reader.Name == "object")
                    && (Reader.NodeType != XmlNodeType.EndElement)
                    ) {
                    EncounterObject IO = LoadEncounterObject (Reader);
                    // If adding fails, the error is logged, that item is dropped and parsing
                    // continues.
                    try{ Encounter.Items.Add(IO); } catch { UnityEngine.Debug.Log("Bad EncounterObject at " + Reader.ReadState.ToString()); }
                }
                else if (
                    (Reader.Name == "table")
                    && (Reader.NodeType != XmlNodeType.EndElement)
                    ) {
                    EncounterTable IO = LoadEncounterTable (Reader);
                    try{ Encounter.Items.Add(IO); } catch { UnityEngine.Debug.Log("Bad EncounterTable at " + Reader.ReadState.ToString()); }
                }
                else if (
                    (Reader.Name == "group")
                    && (Reader.NodeType != XmlNodeType.EndElement)
                    ) {
                    EncounterGroup IO = LoadEncounterGroup (Reader);
                    try{ Encounter.Items.Add(IO); } catch { UnityEngine.Debug.Log("Bad EncounterTable at " + Reader.ReadState.ToString()); }
                }
                else if (Reader.NodeType == XmlNodeType.EndElement && Reader.Name == "encounter") {
                    return Encounter;
                }
            }
            return Encounter;
        }
        private static EncounterGroup LoadEncounterGroup(XmlReader Reader)
        {
            EncounterGroup Obj = new EncounterGroup ();
            Obj.Name = Reader.GetAttribute ("Name");
            Obj.Style = Reader.GetAttribute ("Style");
            Obj.Chance = Reader.GetAttribute ("Chance");
            Obj.Number = Reader.GetAttribute ("Number");
            // Weight is parsed only when the attribute is present, and a non-numeric value makes
            // Convert.ToInt32 throw. Chance and Number stay raw strings.
            if(!string.IsNullOrEmpty (Reader.GetAttribute ("Weight")))
                Obj.Weight = System.Convert.ToInt32 (Reader.GetAttribute ("Weight"));
		
            if (Reader.NodeType == XmlNodeType.EndElement || Reader.IsEmptyElement)
                return Obj;
            while (Reader.Read ()) {
                if (
                    (Reader.Name == "object")
                    && (Reader.NodeType != XmlNodeType.EndElement)
                    ) {
                    EncounterObject IO = LoadEncounterObject (Reader);
                    try{ Obj.Items.Add(IO); } catch { UnityEngine.Debug.Log("Bad EncounterObject at " + Reader.ReadState.ToString()); }
                }
                else if (
                    (Reader.Name == "table")
                    && (Reader.NodeType != XmlNodeType.EndElement)
                    ) {
                    EncounterTable IO = LoadEncounterTable (Reader);
                    try{ Obj.Items.Add(IO); } catch { UnityEngine.Debug.Log("Bad EncounterTable at " + Reader.ReadState.ToString()); }
                }
                else if (
                    (Reader.Name == "group")
                    && (Reader.NodeType != XmlNodeType.EndElement)
                    ) {
                    // Recursion handles nested groups. The inner call stops on its own closing
                    // group tag, so the end check below only ever sees this group's end.
                    EncounterGroup IO = LoadEncounterGroup (Reader);
                    try{ Obj.Items.Add(IO); } catch(Exception e) { UnityEngine.Debug.Log("Bad EncounterTable at " + Reader.ReadState.ToString() + " due to " + e.ToString()); }
                }
                else if (Reader.NodeType == XmlNodeType.EndElement && Reader.Name == "group") {
                    return Obj;
                }
            }
            return Obj;
        }
        private static EncounterObject LoadEncounterObject(XmlReader Reader)
        {
            EncounterObject Obj = new EncounterObject ();
            Obj.Name = Reader.GetAttribute ("Name");
            Obj.Blueprint = Reader.GetAttribute ("Blueprint");
            Obj.Number = Reader.GetAttribute ("Number");
            Obj.Chance = Reader.GetAttribute ("Chance");
            if(!string.IsNullOrEmpty (Reader.GetAttribute ("Weight")))
                Obj.Weight = System.Convert.ToInt32 (Reader.GetAttribute ("Weight"));
		
            if (Reader.NodeType == XmlNodeType.EndElement || Reader.IsEmptyElement)
                return Obj;
            // Content inside an object is read past without being parsed until the closing object
            // tag.
            while (Reader.Read ()) {
                if (Reader.NodeType == XmlNodeType.EndElement && Reader.Name == "object") {
                    return Obj;
                }
            }
            return Obj;
        }
        private static EncounterTable LoadEncounterTable(XmlReader Reader)
        {
            EncounterTable Obj = new EncounterTable ();
            Obj.Name = Reader.GetAttribute ("Name");
            Obj.Number = Reader.GetAttribute ("Number");
            Obj.Chance = Reader.GetAttribute ("Chance");
            if(!string.IsNullOrEmpty (Reader.GetAttribute ("Weight")))
                Obj.Weight = System.Convert.ToInt32 (Reader.GetAttribute ("Weight"));
		
            if (Reader.NodeType == XmlNodeType.EndElement || Reader.IsEmptyElement)
                return Obj;
            // As with objects, any content is skipped until the closing table tag.
            while (Reader.Read ()) {
                if (Reader.NodeType == XmlNodeType.EndElement && Reader.Name == "table") {
                    return Obj;
                }
            }
            return Obj;
        }
    }
}
