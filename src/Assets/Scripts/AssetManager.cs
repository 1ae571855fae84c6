/*
 * Builds the shared UI objects: bitmap-font text objects at fixed scales, instances of border
 * prefabs from Resources, two buttons with atlas sprite borders, and the sprite and animation
 * names the map and curtains use. Each property or method that returns a GameObject makes a new
 * one, which the caller owns and must destroy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QualeVel
{
	// Every *Instance / *Prefab member makes a fresh object. The fonts are one bitmap font at different scales; the
	// borders are instances of the prefabs under Resources/Prefabs.
	public static class AssetManager
	{
		public static GameObject SuperTinyFontInstance { get { return NewFont("SuperTinyFont", 0.5f); } }
		public static GameObject TinyFontInstance { get { return NewFont("TinyFont", 0.6f); } }
		public static GameObject SmallerFontInstance { get { return NewFont("SmallerFont", 0.7f); } }
		public static GameObject SmallFontInstance { get { return NewFont("SmallFont", 0.8f); } }
		public static GameObject SMediumFontInstance { get { return NewFont("SMediumFont", 0.9f); } }
		public static GameObject MediumFontInstance { get { return NewFont("MediumFont", 1.0f); } }
		public static GameObject MenuFontInstance { get { return NewFont("MenuFont", 1.6f); } }

		public static GameObject GenericDialogInstance { get { return NewBorderInstance("Prefabs/GenericDialog"); } }
		public static GameObject BuildingBackplateInstance { get { return NewBorderInstance("Prefabs/BuildingBackplate"); } }
		/// <summary>
		/// Despite the Prefab suffix this returns a new instance, like the other properties.
		/// </summary>
		public static GameObject ResultsBackplatePrefab { get { return NewBorderInstance("Prefabs/ResultsBackplate"); } }

		public static GameObject GenericButtonInstance
		{
			get
			{
				GameObject Button = NewBorderInstance("Prefabs/GenericButton");
				// The border sprite from BaseAtlas1 is applied after instantiation, so every new
				// button gets it.
				SpriteManager.Instance.SetSpriteBorder(Button, "BaseAtlas1", "genericbutton");
				return Button;
			}
		}

		public static GameObject BrownButtonPrefab
		{
			get
			{
				GameObject Button = NewBorderInstance("Prefabs/BrownButton");
				SpriteManager.Instance.SetSpriteBorder(Button, "BaseAtlas1", "BrownButton");
				return Button;
			}
		}

		/// <summary>
		/// Same as the properties above, for any other border prefab path.
		/// </summary>
		public static GameObject NewBorder(string _ResourcePath)
		{
			return NewBorderInstance(_ResourcePath);
		}

		public static string GetMapSprite(string _Name)
		{
			// Sprite references are "atlas,sprite" strings; GetMapSprite("tree") gives
			// "MapAtlas1,tree".
			return "MapAtlas1," + _Name;
		}

		public static Vector2 GetMapScale()
		{
			return new Vector2(1.0f, 1.0f);
		}

		public static string GetCurtainCloseAnimation()
		{
			return "loading screen/curtains_close";
		}

		public static string GetCurtainOpenAnimation()
		{
			return "loading screen/curtains_open";
		}

		// The curtains have no seasonal or form-factor variant.
		public static Dictionary<string, SpriterAnimationBone.ImageRemapEntry> GetCurtainRemap()
		{
			return null;
		}

		static GameObject NewFont(string _Name, float _Scale)
		{
			GameObject Font = new GameObject(_Name);
			Font.AddComponent<MeshFilter>();
			Font.AddComponent<MeshRenderer>();
			// The same scale goes on both axes, so text keeps its proportions.
			Font.AddComponent<exSpriteFont>().ppfScale = new Vector2(_Scale, _Scale);
			return Font;
		}

		// An instance of a border prefab under Resources/Prefabs; its file lists the components its users read.
		static GameObject NewBorderInstance(string _ResourcePath)
		{
			// Resources.Load returns null for an unknown path, and Instantiate then throws.
			return (GameObject)Object.Instantiate(Resources.Load(_ResourcePath));
		}
	}
}
