/*
 * Binds the game's named input actions through cInput for several platforms, answers pressed and
 * held queries for those actions, and turns binding texts into controller glyph sprite names. Init
 * runs once: it clears the cInput bindings only while a PlayerPrefs flag is unset, then applies
 * the Android binding set and a 0.35 dead zone. Movement and wait actions are split into numbered
 * slots, and GetInputDown and GetInput fold a plain name such as "North" back into an OR over
 * those slots. GetKeyText and GetControllerSpriteForInput read an action's first binding, then its
 * second, and use a sprite table to choose between a glyph and a text label.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

public static class InputManager
{

	/// <summary>
	/// These axis names are shared by every platform's binding set. The glyph shown for each one
	/// comes from that platform's sprite table, not from the constant's name. For example, on
	/// Android DPadLeft ("Joy1 Axis 6-") resolves to dpad_up.
	/// </summary>
	public const string
		DPadUp    = "Joy1 Axis 7+",
		DPadDown  = "Joy1 Axis 7-",
		DPadRight = "Joy1 Axis 6+",
		DPadLeft  = "Joy1 Axis 6-";




	/// <summary>
	/// Looks for a text label that has no controller glyph. Binding 1 is tried first, then binding
	/// 2, and the action name itself is the last fallback. For example, if binding 1 reads
	/// "JoystickButton0" (which has a glyph, so it gives null) and binding 2 reads "Space", the
	/// result is "Space".
	/// </summary>
	public static string GetKeyText(string K)
	{

		string Result = GetInputText(cInput.GetText(K, 1));

		if (string.IsNullOrEmpty(Result))
		{
			Result = GetInputText(cInput.GetText(K, 2));
		}

		if (string.IsNullOrEmpty(Result))
		{
			// Return the key with the 
			// label above stripped.
			return K;
		}

		return Result;
	}

	/// <summary>
	/// Returns null for any binding text the sprite table maps to a glyph, so GetKeyText treats
	/// glyph bindings as having no label. The Android table also maps text containing "Escape" to a
	/// glyph, so such keys are skipped as well.
	/// </summary>
	static string GetInputText(string K)
	{
		if (GetControllerSpriteForBinding(K) != null)
		{
			return null;
		}

		return K;
	}

	/// <summary>
	/// Returns a glyph sprite name for an action, or null. With no controller it always returns
	/// null, even when a binding would match, so callers fall back to text.
	/// </summary>
	public static string GetControllerSpriteForInput(string value)
	{
		// "Wait" is not bound directly. It is split into two slots, and "Wait (2)" is used only
		// when "Wait (1)" gives null or an empty string.
		if (value == "Wait")
		{
			// Account both context wait bindings.

			string R = GetControllerSpriteForInput("Wait (1)");
			if (string.IsNullOrEmpty(R))
			{
				return GetControllerSpriteForInput("Wait (2)");
			}

			return R;
		}

		if (!ControllerConnected)
		{
			return null;
		}

		// Binding 1 takes priority. For example, if Accept's texts are "Space" then
		// "JoystickButton0", the first matches nothing, so the second gives "BaseAtlas1,button_a".
		string s = GetControllerSpriteForBinding(cInput.GetText(value, 1));
		if (s != null)
		{
			return s;
		}

		return GetControllerSpriteForBinding(cInput.GetText(value, 2));

	}

	/// <summary>
	/// Every glyph lookup in this class passes through here, and here it uses the Android table.
	/// </summary>
	public static string GetControllerSpriteForBinding(string value)
	{
		return GetControllerSpriteForBindingAndroid(value);
	}

	/// <summary>
	/// Each check overwrites newSprite, so the last matching pattern wins and the order of checks
	/// matters. If nothing matches, the result is null. Contains is called on value, so value must
	/// not be null.
	/// </summary>
	public static string GetControllerSpriteForBindingAndroid(string value)
	{
		string newSprite = null;

		if (value.Contains("Button0"))
			newSprite = "BaseAtlas1,button_a";
		if (value.Contains("Button1"))
			newSprite = "BaseAtlas1,button_b";
		if (value.Contains("Button2"))
			newSprite = "BaseAtlas1,button_x";
		if (value.Contains("Button3"))
			newSprite = "BaseAtlas1,button_y";
		if (value.Contains("Button4"))
			newSprite = "BaseAtlas1,bumper_left";
		if (value.Contains("Button5"))
			newSprite = "BaseAtlas1,bumper_right";
		// On Android, horizontal/vertical D-pad travel is read from axes 5 and 6 here. So the
		// DPadLeft and DPadRight constants show up and down arrows.
		if (value.Contains("Axis 6-"))
			newSprite = "BaseAtlas1,dpad_up";
		if (value.Contains("Axis 6+"))
			newSprite = "BaseAtlas1,dpad_down";
		if (value.Contains("Axis 5-"))
			newSprite = "BaseAtlas1,dpad_left";
		if (value.Contains("Axis 5+"))
			newSprite = "BaseAtlas1,dpad_right";
		// Checked after "Button1", so "JoystickButton10" first becomes button_b and is then
		// overwritten with button_start.
		if (value.Contains("Button10"))
			newSprite = "BaseAtlas1,button_start";
		if (value.Contains("Button11"))
			newSprite = "BaseAtlas1,button_start";
		if (value.Contains("Escape"))
			newSprite = "BaseAtlas1,button_back";
		if (value.Contains("Button8"))
			newSprite = "BaseAtlas1,stick_left_click";
		if (value.Contains("Button9"))
			newSprite = "BaseAtlas1,stick_right_click";
		// These trigger glyphs are what DPadUp ("Joy1 Axis 7+") and "Joy1 Axis 8+" resolve to.
		// Wait (2), LeftTrigger(H), Use Item and RightTrigger(H) are bound to those axes.
		if (value.Contains("Axis 8+"))
			newSprite = "BaseAtlas1,trigger_right";
		if (value.Contains("Axis 7+"))
			newSprite = "BaseAtlas1,trigger_left";
		// These checks have no sign, so both directions of one stick axis give the same stick
		// glyph.
		if (value.Contains("Axis 1"))
			newSprite = "BaseAtlas1,stick_left";
		if (value.Contains("Axis 2"))
			newSprite = "BaseAtlas1,stick_left";
		if (value.Contains("Axis 3"))
			newSprite = "BaseAtlas1,stick_right";
		if (value.Contains("Axis 4"))
			newSprite = "BaseAtlas1,stick_right";


		return newSprite;
	}

	/// <summary>
	/// In each direction, slot (1) holds keyboard keys, slot (2) holds D-pad and left-stick axes,
	/// and slot (3) is cleared with null. GetInputDown and GetInput OR all of these slots together.
	/// </summary>
	public static void InitAndroid()
	{

		cInput.SetKey("North (1)", "W", "UpArrow");
		cInput.SetKey("North (2)", DPadLeft, "Joy1 Axis 2-");
		cInput.SetKey("North (3)", null);

		cInput.SetKey("South (1)", "S", "DownArrow");
		cInput.SetKey("South (2)", DPadRight, "Joy1 Axis 2+");
		cInput.SetKey("South (3)", null);

		cInput.SetKey("East (1)", "D", "RightArrow");
		// East/West use D-pad axis 5 plus left-stick axis 1. North/South get axis 6 through the
		// constants, plus axis 2.
		cInput.SetKey("East (2)", "Joy1 Axis 5+", "Joy1 Axis 1+");
		cInput.SetKey("East (3)", null);

		cInput.SetKey("West (1)", "A", "LeftArrow");
		cInput.SetKey("West (2)", "Joy1 Axis 5-", "Joy1 Axis 1-");
		cInput.SetKey("West (3)", null);

		cInput.SetKey("Wait (1)", "E", "Space");
		cInput.SetKey("Wait (2)", DPadUp);
		cInput.SetKey("Run", "R", "JoystickButton9");

		cInput.SetKey("Select Melee", "Alpha1", "JoystickButton4");
		cInput.SetKey("Ability 1", "Alpha2", "JoystickButton0");// A
		cInput.SetKey("Ability 2", "Alpha3", "JoystickButton1");// B
		cInput.SetKey("Ability 3", "Alpha4", "JoystickButton2");// X
		cInput.SetKey("Ability 4", "Alpha5", "JoystickButton3");// Y

		cInput.SetKey("Use Item", "Q", "Joy1 Axis 8+");
		cInput.SetKey("Use", "Z");
		cInput.SetKey("Keep", "X");
		cInput.SetKey("Cash", "C");
		cInput.SetKey("Inventory", "I", "Joy1 Axis 4-");
		cInput.SetKey("Look", "L", "JoystickButton8");// Left stick click.

		cInput.SetKey("Level Up", "Plus", "JoystickButton5");
		cInput.SetKey("System", "JoystickButton10");// Start

		// Back and Accept are bound to the same controller buttons as Ability 2 and Ability 1, so
		// one press satisfies both actions of each pair.
		cInput.SetKey("Back", "Escape", "JoystickButton1");// B

		cInput.SetKey("Accept", "Space", "JoystickButton0");// A


		// Panning reads right-stick axes 3 and 4. Pan North is given the same key and axis as
		// Inventory.
		cInput.SetKey("Pan North", "I", "Joy1 Axis 4-");
		cInput.SetKey("Pan South", "K", "Joy1 Axis 4+");
		cInput.SetKey("Pan East", "J", "Joy1 Axis 3-");
		cInput.SetKey("Pan West", "L", "Joy1 Axis 3+");

		// Decorate actions list the controller binding first and the key second, the reverse of
		// the other actions. This changes what GetKeyText and GetControllerSpriteForInput find
		// first.
		cInput.SetKey("Decorate Move", "JoystickButton0", "M");
		cInput.SetKey("Decorate Delete", "JoystickButton3", "Delete");
		cInput.SetKey("Decorate Upgrade", DPadLeft, "Plus");
		cInput.SetKey("Decorate Downgrade", DPadRight, "Minus");
		cInput.SetKey("Decorate Close", "JoystickButton1", "Escape");


		// Other inputs.
		cInput.SetKey("Accept(H)", "JoystickButton0");
		cInput.SetKey("LeftTrigger(H)", DPadUp);
		cInput.SetKey("RightTrigger(H)", "Joy1 Axis 8+");

		// Applied after all SetKey calls. Every Init variant ends with this same dead zone for
		// analog axes.
		cInput.deadzone = 0.35f;

	}



	/// <summary>
	/// Uses the same last-match-wins scan as the Android table. On this layout the D-pad is buttons
	/// 5 to 8, and triggers are axes 5 and 6 in either sign.
	/// </summary>
	public static string GetControllerSpriteForBindingOSX(string value)
	{
		string newSprite = null;

		if (value.Contains("Button16"))
			newSprite = "BaseAtlas1,button_a";
		if (value.Contains("Button17"))
			newSprite = "BaseAtlas1,button_b";
		if (value.Contains("Button18"))
			newSprite = "BaseAtlas1,button_x";
		if (value.Contains("Button19"))
			newSprite = "BaseAtlas1,button_y";
		if (value.Contains("Button13"))
			newSprite = "BaseAtlas1,bumper_left";
		if (value.Contains("Button14"))
			newSprite = "BaseAtlas1,bumper_right";
		if (value.Contains("Button5"))
			newSprite = "BaseAtlas1,dpad_up";
		if (value.Contains("Button6"))
			newSprite = "BaseAtlas1,dpad_down";
		if (value.Contains("Button7"))
			newSprite = "BaseAtlas1,dpad_left";
		if (value.Contains("Button8"))
			newSprite = "BaseAtlas1,dpad_right";
		if (value.Contains("Button9"))
			newSprite = "BaseAtlas1,button_start";
		if (value.Contains("Button10"))
			newSprite = "BaseAtlas1,button_back";
		if (value.Contains("Button11"))
			newSprite = "BaseAtlas1,stick_left_click";
		if (value.Contains("Button12"))
			newSprite = "BaseAtlas1,stick_right_click";
		if (value.Contains("Axis 6+"))
			newSprite = "BaseAtlas1,trigger_right";
		if (value.Contains("Axis 5+"))
			newSprite = "BaseAtlas1,trigger_left";

		if (value.Contains("Axis 6-"))
			newSprite = "BaseAtlas1,trigger_right";
		if (value.Contains("Axis 5-"))
			newSprite = "BaseAtlas1,trigger_left";


		if (value.Contains("Axis 1-") || value.Contains("Axis 1+"))
			newSprite = "BaseAtlas1,stick_left";
		if (value.Contains("Axis 2"))
			newSprite = "BaseAtlas1,stick_left";
		if (value.Contains("Axis 3"))
			newSprite = "BaseAtlas1,stick_right";
		if (value.Contains("Axis 4"))
			newSprite = "BaseAtlas1,stick_right";

		return newSprite;
	}

	/// <summary>
	/// Each direction pairs a letter key with a keypad key in slot (1), an arrow key with a D-pad
	/// button in slot (2), and a stick axis alone in slot (3).
	/// </summary>
	public static void InitOSX()
	{
		cInput.SetKey("North (1)", "W", "Keypad8");
		cInput.SetKey("North (2)", "UpArrow", "JoystickButton5");
		cInput.SetKey("North (3)", "Joy1 Axis 2-", null);

		cInput.SetKey("South (1)", "S", "Keypad2");
		cInput.SetKey("South (2)", "DownArrow", "JoystickButton6");
		cInput.SetKey("South (3)", "Joy1 Axis 2+", null);

		cInput.SetKey("East (1)", "D", "Keypad6");
		cInput.SetKey("East (2)", "RightArrow", "JoystickButton8");
		cInput.SetKey("East (3)", "Joy1 Axis 1+", null);

		cInput.SetKey("West (1)", "A", "Keypad4");
		cInput.SetKey("West (2)", "LeftArrow", "JoystickButton7");
		cInput.SetKey("West (3)", "Joy1 Axis 1-", null);

		cInput.SetKey("Wait (1)", "E", "Space");
		cInput.SetKey("Wait (2)", "Keypad5", "Joy1 Axis 5+");
		cInput.SetKey("Run", "R", "JoystickButton12");

		cInput.SetKey("Select Melee", "Alpha1", "JoystickButton13");
		cInput.SetKey("Ability 1", "Alpha2", "JoystickButton16");
		cInput.SetKey("Ability 2", "Alpha3", "JoystickButton17");
		cInput.SetKey("Ability 3", "Alpha4", "JoystickButton18");
		cInput.SetKey("Ability 4", "Alpha5", "JoystickButton19");

		// DPadRight is "Joy1 Axis 6-", which the OSX table shows as trigger_right.
		cInput.SetKey("Use Item", "Q", DPadRight);
		cInput.SetKey("Use", "Z");
		cInput.SetKey("Keep", "X");
		cInput.SetKey("Cash", "C");
		cInput.SetKey("Inventory", "I", "JoystickButton9");
		cInput.SetKey("Look", "L", "JoystickButton11");

		cInput.SetKey("Level Up", "Plus", "JoystickButton14");
		cInput.SetKey("System", "JoystickButton10");

		cInput.SetKey("Back", "Escape", "JoystickButton17");//Circle

		cInput.SetKey("Accept", "Space", "JoystickButton16");//X

		cInput.SetKey("Pan North", "I", "Joy1 Axis 4-");
		cInput.SetKey("Pan South", "K", "Joy1 Axis 4+");
		cInput.SetKey("Pan East", "J", "Joy1 Axis 3-");
		cInput.SetKey("Pan West", "L", "Joy1 Axis 3+");

		cInput.SetKey("Decorate Move", "JoystickButton16", "M");
		cInput.SetKey("Decorate Delete", "JoystickButton18", "Delete");
		// These texts lack the "Joystick" prefix but still contain "Button5" and "Button6", so the
		// OSX table gives them dpad_up and dpad_down.
		cInput.SetKey("Decorate Upgrade", "Button5", "Plus");
		cInput.SetKey("Decorate Downgrade", "Button6", "Minus");
		cInput.SetKey("Decorate Close", "JoystickButton17", "Escape");

		// Other inputs.
		cInput.SetKey("Accept(H)", "JoystickButton16");
		cInput.SetKey("LeftTrigger(H)", "Joy1 Axis 5+");
		cInput.SetKey("RightTrigger(H)", DPadRight);

		cInput.deadzone = 0.35f;

	}



	/// <summary>
	/// Covers the D-pad both as buttons 11 to 14 and as axes 7 and 8. Triggers are covered on axes
	/// 3/6 and 9/10.
	/// </summary>
	public static string GetControllerSpriteForBindingLinux(string value)
	{
		string newSprite = null;

		if (value.Contains("Button0"))
			newSprite = "BaseAtlas1,button_a";
		if (value.Contains("Button1"))
			newSprite = "BaseAtlas1,button_b";
		if (value.Contains("Button2"))
			newSprite = "BaseAtlas1,button_x";
		if (value.Contains("Button3"))
			newSprite = "BaseAtlas1,button_y";
		if (value.Contains("Button4"))
			newSprite = "BaseAtlas1,bumper_left";
		if (value.Contains("Button5"))
			newSprite = "BaseAtlas1,bumper_right";
		if (value.Contains("Button7"))
			newSprite = "BaseAtlas1,button_start";
		if (value.Contains("Button6"))
			newSprite = "BaseAtlas1,button_back";
		if (value.Contains("Button8"))
			newSprite = "BaseAtlas1,stick_left_click";
		if (value.Contains("Button10"))
			newSprite = "BaseAtlas1,stick_right_click";
		if (value.Contains("Axis 1"))
			newSprite = "BaseAtlas1,stick_left";
		if (value.Contains("Axis 2"))
			newSprite = "BaseAtlas1,stick_left";
		if (value.Contains("Axis 5"))
			newSprite = "BaseAtlas1,stick_right";
		if (value.Contains("Axis 4"))
			newSprite = "BaseAtlas1,stick_right";
		if (value.Contains("Axis 6+"))
			newSprite = "BaseAtlas1,trigger_right";
		if (value.Contains("Axis 3+"))
			newSprite = "BaseAtlas1,trigger_left";

		// Placed after the "Axis 1" check. "Joy1 Axis 10+" first matches "Axis 1" (stick_left) and
		// is then overwritten to trigger_right.
		if (value.Contains("Axis 10+"))
			newSprite = "BaseAtlas1,trigger_right";
		if (value.Contains("Axis 9+"))
			newSprite = "BaseAtlas1,trigger_left";

		if (value.Contains("Button13"))
			newSprite = "BaseAtlas1,dpad_up";
		if (value.Contains("Button14"))
			newSprite = "BaseAtlas1,dpad_down";
		if (value.Contains("Button11"))
			newSprite = "BaseAtlas1,dpad_left";
		if (value.Contains("Button12"))
			newSprite = "BaseAtlas1,dpad_right";

		if (value.Contains("Axis 8-"))
			newSprite = "BaseAtlas1,dpad_up";
		if (value.Contains("Axis 8+"))
			newSprite = "BaseAtlas1,dpad_down";
		if (value.Contains("Axis 7-"))
			newSprite = "BaseAtlas1,dpad_left";
		if (value.Contains("Axis 7+"))
			newSprite = "BaseAtlas1,dpad_right";


		return newSprite;
	}

	/// <summary>
	/// Slot (2) pairs an arrow key with a D-pad axis. For example, East uses DPadUp ("Joy1 Axis
	/// 7+"), which the Linux table shows as dpad_right.
	/// </summary>
	public static void InitLinux()
	{
		cInput.SetKey("North (1)", "W", "Keypad8");
		cInput.SetKey("North (2)", "UpArrow", "Joy1 Axis 8-");
		cInput.SetKey("North (3)", "Joy1 Axis 2-", "Button13");

		cInput.SetKey("South (1)", "S", "Keypad2");
		cInput.SetKey("South (2)", "DownArrow", "Joy1 Axis 8+");
		cInput.SetKey("South (3)", "Joy1 Axis 2+", "Button43");

		cInput.SetKey("East (1)", "D", "Keypad6");
		cInput.SetKey("East (2)", "RightArrow", DPadUp);
		cInput.SetKey("East (3)", "Joy1 Axis 1+", "Button12");

		cInput.SetKey("West (1)", "A", "Keypad4");
		cInput.SetKey("West (2)", "LeftArrow", DPadDown);
		cInput.SetKey("West (3)", "Joy1 Axis 1-", "Button11");

		cInput.SetKey("Wait (1)", "E", "Space");
		cInput.SetKey("Wait (2)", "Keypad5", "Joy1 Axis 3+");
		cInput.SetKey("Run", "R", "JoystickButton10");

		cInput.SetKey("Select Melee", "Alpha1", "JoystickButton4");
		cInput.SetKey("Ability 1", "Alpha2", "JoystickButton0");
		cInput.SetKey("Ability 2", "Alpha3", "JoystickButton1");
		cInput.SetKey("Ability 3", "Alpha4", "JoystickButton2");
		cInput.SetKey("Ability 4", "Alpha5", "JoystickButton3");

		cInput.SetKey("Use Item", "Q", DPadRight);
		cInput.SetKey("Use", "Z");
		cInput.SetKey("Keep", "X");
		cInput.SetKey("Cash", "C");
		cInput.SetKey("Inventory", "I", "JoystickButton6");
		cInput.SetKey("Look", "L", "JoystickButton8");

		cInput.SetKey("Level Up", "Plus", "JoystickButton5");
		cInput.SetKey("System", "JoystickButton7");

		cInput.SetKey("Back", "Escape", "JoystickButton1");//Circle

		cInput.SetKey("Accept", "Space", "JoystickButton0");//X

		cInput.SetKey("Pan North", "I", "Joy1 Axis 5-");
		cInput.SetKey("Pan South", "K", "Joy1 Axis 5+");
		cInput.SetKey("Pan East", "J", "Joy1 Axis 4-");
		cInput.SetKey("Pan West", "L", "Joy1 Axis 4+");

		cInput.SetKey("Decorate Move", "JoystickButton0", "M");
		cInput.SetKey("Decorate Delete", "JoystickButton3", "Delete");//Triangle
		cInput.SetKey("Decorate Upgrade", "Joy1 Axis 8+", "Plus");
		cInput.SetKey("Decorate Downgrade", "Joy1 Axis 8-", "Minus");
		cInput.SetKey("Decorate Close", "JoystickButton1", "Escape");//Circle

		// Other inputs.
		cInput.SetKey("Accept(H)", "JoystickButton0");//X
		// "Joy1 Axis 3+" is the Linux left trigger, the same axis used by Wait (2).
		cInput.SetKey("LeftTrigger(H)", "Joy1 Axis 3+");
		cInput.SetKey("RightTrigger(H)", DPadRight);


		cInput.deadzone = 0.35f;
	}




	/// <summary>
	/// Face buttons map to the mfi_ glyph set, and each direction of the right stick has its own
	/// glyph. Last match still wins, but these patterns do not overlap as prefixes.
	/// </summary>
	public static string GetControllerSpriteForBindingIOS(string value)
	{
		string newSprite = null;

		if (value.Contains("Button14"))
			newSprite = "BaseAtlas1,mfi_a";
		if (value.Contains("Button13"))
			newSprite = "BaseAtlas1,mfi_b";
		if (value.Contains("Button15"))
			newSprite = "BaseAtlas1,mfi_x";
		if (value.Contains("Button12"))
			newSprite = "BaseAtlas1,mfi_y";
		if (value.Contains("Button8"))
			newSprite = "BaseAtlas1,bumper_left";
		if (value.Contains("Button9"))
			newSprite = "BaseAtlas1,bumper_right";
		if (value.Contains("Button10"))
			newSprite = "BaseAtlas1,trigger_right";
		if (value.Contains("Button11"))
			newSprite = "BaseAtlas1,trigger_left";
		if (value.Contains("Button0"))
			newSprite = "BaseAtlas1,button_start";
		if (value.Contains("Axis 1"))
			newSprite = "BaseAtlas1,stick_left";
		if (value.Contains("Axis 2"))
			newSprite = "BaseAtlas1,stick_left";
		if (value.Contains("Axis 3-"))
			newSprite = "BaseAtlas1,stick_right_left";
		if (value.Contains("Axis 3+"))
			newSprite = "BaseAtlas1,stick_right_right";
		if (value.Contains("Axis 4-"))
			newSprite = "BaseAtlas1,stick_right_up";
		if (value.Contains("Axis 4+"))
			newSprite = "BaseAtlas1,stick_right_down";
		if (value.Contains("Button4"))
			newSprite = "BaseAtlas1,dpad_up";
		if (value.Contains("Button6"))
			newSprite = "BaseAtlas1,dpad_down";
		if (value.Contains("Button7"))
			newSprite = "BaseAtlas1,dpad_left";
		if (value.Contains("Button5"))
			newSprite = "BaseAtlas1,dpad_right";
		return newSprite;
	}

	/// <summary>
	/// Controller-only layout. Each direction puts a D-pad button and a stick axis in slot (1) and
	/// clears slots (2) and (3). Level Up is the only action that keeps a keyboard key.
	/// </summary>
	public static void InitIOS()
	{
		cInput.SetKey("North (1)", "JoystickButton4", "Joy1 Axis 2-");
		cInput.SetKey("North (2)", null);
		cInput.SetKey("North (3)", null);

		cInput.SetKey("South (1)", "JoystickButton6", "Joy1 Axis 2+");
		cInput.SetKey("South (2)", null);
		cInput.SetKey("South (3)", null);

		cInput.SetKey("East (1)", "JoystickButton5", "Joy1 Axis 1+");
		cInput.SetKey("East (2)", null);
		cInput.SetKey("East (3)", null);

		cInput.SetKey("West (1)", "JoystickButton7", "Joy1 Axis 1-");
		cInput.SetKey("West (2)", null);
		cInput.SetKey("West (3)", null);

		cInput.SetKey("Wait (1)", "JoystickButton11");
		cInput.SetKey("Wait (2)", null);
		// Run and Inventory take opposite directions of axis 4, which is also the axis used by Pan
		// South and Pan North.
		cInput.SetKey("Run", "Joy1 Axis 4+");

		cInput.SetKey("Select Melee", "JoystickButton8");
		cInput.SetKey("Ability 1", "JoystickButton14");
		cInput.SetKey("Ability 2", "JoystickButton13");
		cInput.SetKey("Ability 3", "JoystickButton15");
		cInput.SetKey("Ability 4", "JoystickButton12");

		cInput.SetKey("Use Item", "JoystickButton10");
		cInput.SetKey("Use", null);
		cInput.SetKey("Keep", null);
		cInput.SetKey("Cash", null);
		cInput.SetKey("Inventory", "Joy1 Axis 4-");
		cInput.SetKey("Look", "Joy1 Axis 3+");

		cInput.SetKey("Level Up", "Plus", "JoystickButton9");
		cInput.SetKey("System", "JoystickButton0");


		cInput.SetKey("Back", "JoystickButton13");//B
		cInput.SetKey("Accept", "JoystickButton14");//A


		cInput.SetKey("Pan North", "Joy1 Axis 4-");
		cInput.SetKey("Pan South", "Joy1 Axis 4+");
		cInput.SetKey("Pan East", "Joy1 Axis 3-");
		cInput.SetKey("Pan West", "Joy1 Axis 3+");
		cInput.SetKey("Decorate Move", "JoystickButton14");
		cInput.SetKey("Decorate Delete", "JoystickButton13");
		cInput.SetKey("Decorate Upgrade", "JoystickButton4");
		cInput.SetKey("Decorate Downgrade", "JoystickButton6");
		// JoystickButton13 is shared by Ability 2, Back, Decorate Delete and Decorate Close.
		cInput.SetKey("Decorate Close", "JoystickButton13");

		// Other inputs.
		cInput.SetKey("Accept(H)", "JoystickButton14");
		cInput.SetKey("LeftTrigger(H)", "JoystickButton10");
		cInput.SetKey("RightTrigger(H)", "JoystickButton11");

		cInput.deadzone = 0.35f;
	}

	/// <summary>
	/// Set at the start of Init, so every later call returns immediately.
	/// </summary>
	public static bool bInitialized;
	public static bool bHotkeys = true;
	/// <summary>
	/// Runs only once. It logs and records whether a controller is present, loads the controller
	/// GUI skin, optionally resets bindings, then applies the Android set.
	/// </summary>
	public static void Init()
	{
		if (bInitialized)
		{
			return;
		}
		bInitialized = true;

		Debug.Log("Controller connected: " + ControllerConnected);

		if (ControllerConnected)
		{
			MetricsManager.LogEvent("Hardware:Controller");
		}
		else
		{
			MetricsManager.LogEvent("Hardware:NoController");
		}

		// Set GUI to display controller glyphs.
		cGUI.cSkin = (GUISkin)Resources.Load("Skins/cGUISkin Action");

		// cInput.ResetInputs runs only while the flag is not 1. The flag is then stored as 1, so
		// later launches skip the reset, while InitAndroid still runs on every first call.
		if (PlayerPrefs.GetInt("AndroidControllerDefaults", 0) == 1)
		{
			// No need to clear if controller inputs are already defaults.
			// Doing so would break user custom settings.
		}
		else
		{
			cInput.ResetInputs();
		}
		PlayerPrefs.SetInt("AndroidControllerDefaults", 1);
		InitAndroid();
	}

	/// <summary>
	/// Evaluated on each read. The DisableController preference forces false; otherwise the result
	/// is true when Unity reports at least one joystick name.
	/// </summary>
	public static bool ControllerConnected
	{
		get
		{
			if (PlayerPrefs.GetInt("DisableController", 0) == 1)
			{
				return false;
			}

			return (Input.GetJoystickNames().Length > 0);
		}
	}

	/// <summary>
	/// Passes straight through to cInput, with no slot expansion.
	/// </summary>
	public static bool anyKeyDown
	{
		get
		{
			return cInput.anyKeyDown;
		}
	}


	/// <summary>
	/// A direction name is checked as an OR over its three slots, and "Wait" over its two.
	/// Evaluation stops at the first slot that is down. Any other ID goes to cInput.GetKeyDown
	/// unchanged.
	/// </summary>
	public static bool GetInputDown(string ID)
	{
		if (ID == "North")
		{
			// Special case: combine all forward.
			return GetInputDown("North (1)") || GetInputDown("North (2)") || GetInputDown("North (3)");
		}

		if (ID == "South")
		{
			// Special case: combine all backward.
			return GetInputDown("South (1)") || GetInputDown("South (2)") || GetInputDown("South (3)");
		}

		if (ID == "East")
		{
			// Special case: combine all eastern.
			return GetInputDown("East (1)") || GetInputDown("East (2)") || GetInputDown("East (3)");
		}

		if (ID == "West")
		{
			// Special case: combine all western.
			return GetInputDown("West (1)") || GetInputDown("West (2)") || GetInputDown("West (3)");
		}

		if (ID == "Wait")
		{
			return GetInputDown("Wait (1)") || GetInputDown("Wait (2)");
		}


		return cInput.GetKeyDown(ID);
	}

	/// <summary>
	/// Checks the held state with the same direction expansion. "Wait" is not expanded here, so it
	/// reaches cInput.GetKey as it is.
	/// </summary>
	public static bool GetInput(string ID)
	{
		if (ID == "North")
		{
			// Special case: combine all forward.
			return GetInput("North (1)") || GetInput("North (2)") || GetInput("North (3)");
		}

		if (ID == "South")
		{
			// Special case: combine all backward.
			return GetInput("South (1)") || GetInput("South (2)") || GetInput("South (3)");
		}

		if (ID == "East")
		{
			// Special case: combine all eastern.
			return GetInput("East (1)") || GetInput("East (2)") || GetInput("East (3)");
		}

		if (ID == "West")
		{
			// Special case: combine all western.
			return GetInput("West (1)") || GetInput("West (2)") || GetInput("West (3)");
		}

		return cInput.GetKey(ID);
	}


	/// <summary>
	/// Reads Unity's raw key state for a fixed KeyCode, bypassing cInput bindings.
	/// </summary>
	public static bool GetModPlusKey(KeyCode C)
	{
		return Input.GetKey(C);
	}

	/// <summary>
	/// Raw Unity key-press check, with no remapping through cInput.
	/// </summary>
	public static bool GetKeyDown(KeyCode C)
	{
		return Input.GetKeyDown(C);
	}

	/// <summary>
	/// Unity mouse button index: 0 is left, 1 is right, 2 is middle.
	/// </summary>
	public static bool GetMouseButtonDown(int b)
	{
		return Input.GetMouseButtonDown(b);
	}

	/// <summary>
	/// True only in the frame the given mouse button is released.
	/// </summary>
	public static bool GetMouseButtonUp(int b)
	{
		return Input.GetMouseButtonUp(b);
	}

}
