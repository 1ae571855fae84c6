// The host's part (stubs/Player): the table of what each engine scene holds, in place of Unity's scene files: its two cameras (_UICamera and Main Camera) and an object carrying the scene's controller components.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Player
{
	public static class Scenes
	{
		public static readonly string[] Order = { "MainMenu", "Adventure", "Town" };

		static readonly Dictionary<string, string[]> Controllers = new Dictionary<string, string[]>
		{
			{ "MainMenu", new[] { "MainMenuController" } },
			{ "Town", new[] { "GameController", "TownController" } },
			{ "Adventure", new[] { "QualeVel.AdventureController" } },
		};

		// The dungeon and town maps are drawn around the world origin and both cameras' points are raycast in one physics
		// world, so the interface of those scenes sits away from them.
		static readonly Dictionary<string, Vector3> UICameraPositions = new Dictionary<string, Vector3>
		{
			{ "Adventure", new Vector3(10000, 0, -100) },
			{ "Town", new Vector3(10000, 0, -100) },
		};

		public static void Build(string _Scene)
		{
			Vector3 UIPosition;
			AddCamera("_UICamera", "Untagged", UICameraPositions.TryGetValue(_Scene, out UIPosition) ? UIPosition : new Vector3(0, 0, -100));
			AddCamera("Main Camera", "MainCamera", new Vector3(0, 0, -100));
			string[] Components;
			if (!Controllers.TryGetValue(_Scene, out Components))
			{
				return;
			}
			GameObject Go = new GameObject(_Scene + "Controller");
			foreach (string Name in Components)
			{
				Go.AddComponent(Type.GetType(Name + ", Assembly-CSharp", true));
			}
		}

		static void AddCamera(string _Name, string _Tag, Vector3 _Position)
		{
			GameObject Go = new GameObject(_Name);
			Go.tag = _Tag;
			Go.transform.position = _Position;
			Go.AddComponent<Camera>().orthographicSize = Screen.height / 2f;
		}
	}
}
