// Stand-in for the Unity engine's Application, Time, Screen and Resources (stubs/UnityEngine): level loads go through the host; Resources reads text files shipped from src/Assets/Resources, and art is a blank placeholder.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public static int targetFrameRate { get; set; }

		public static string persistentDataPath
		{
			get { return EngineHost.PersistentDataPath; }
		}

		public static void LoadLevel(string _Name)
		{
			EngineHost.PendingLevel = _Name;
		}

		public static void Quit()
		{
			EngineHost.bQuitRequested = true;
		}
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; } = 1f / 60f;
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeSinceLevelLoad { get; internal set; }

		public static float fixedTime
		{
			get { return time; }
		}
	}

	/// <summary>
	/// Fixed at 1024 x 768 and 96 dpi in this stub, whereas Unity reports the real display.
	/// </summary>
	public static class Screen
	{
		public static int width
		{
			get { return 1024; }
		}

		public static int height
		{
			get { return 768; }
		}

		public static float dpi
		{
			get { return 96; }
		}
	}

	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public static class Resources
	{
		static readonly string[] TextExtensions = { ".txt", ".xml", ".json", ".csv", ".bytes" };

		public static Object Load(string _Path)
		{
			foreach (string Extension in TextExtensions)
			{
				string File = Path.Combine(EngineHost.ResourcesPath, _Path + Extension);
				if (System.IO.File.Exists(File))
				{
					TextAsset Asset = new TextAsset();
					Asset.name = Path.GetFileName(_Path);
					Asset.text = System.IO.File.ReadAllText(File);
					return Asset;
				}
			}
			string Prefab = Path.Combine(EngineHost.ResourcesPath, _Path + ".prefab");
			if (System.IO.File.Exists(Prefab))
			{
				return LoadPrefab(Path.GetFileName(_Path), System.IO.File.ReadAllLines(Prefab));
			}
			// A missing asset gives a placeholder here, and only Data/ paths give null; Unity
			// returns null for any asset it can't find.
			return Placeholder(_Path);
		}

		// A prefab file lists the full type names of its components, one a line.
		static GameObject LoadPrefab(string _Name, string[] _Components)
		{
			GameObject Asset = new GameObject(_Name, true);
			foreach (string Line in _Components)
			{
				string TypeName = Line.Trim();
				if (TypeName.Length == 0)
				{
					continue;
				}
				foreach (System.Reflection.Assembly Assembly in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type ComponentType = Assembly.GetType(TypeName);
					if (ComponentType != null)
					{
						Asset.AddComponent(ComponentType);
						break;
					}
				}
			}
			return Asset;
		}

		static Object Placeholder(string _Path)
		{
			string Name = Path.GetFileName(_Path);
			Object Asset;
			if (_Path.StartsWith("Prefabs/") || Name.EndsWith("Prefab"))
			{
				Asset = new GameObject(Name, true);
			}
			else if (_Path.StartsWith("Materials/") || Name.EndsWith("Material"))
			{
				Asset = new Material();
			}
			else if (_Path.StartsWith("Skins/"))
			{
				Asset = new GUISkin();
			}
			else if (_Path.StartsWith("Data/"))
			{
				return null;
			}
			else
			{
				Asset = new Texture2D(64, 64);
			}
			Asset.name = Name;
			return Asset;
		}

		public static Object[] LoadAll(string _Path)
		{
			// Always empty in this stub, whereas Unity returns every asset at the path.
			return new Object[0];
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation();
		}
	}
}
