namespace QualeVel.Parts
{
	// Gear parts that other code only asks about by name (Player.HasPart): the part itself does nothing.

	// Shielded.cs: a blocked blow may renew the Shield Wall.
	public class ArmormodShieldy : IPart
	{
		public static string GetText()
		{
			return "10% chance that a blocked blow renews your shield wall.";
		}
	}

	// ClassWizardTeleport.cs: the wearer may teleport onto an occupied tile.
	public class ArmormodEtherealMantle : IPart
	{
		public static string GetText()
		{
			return "You can teleport through creatures.";
		}
	}

	// ViewPickGear.cs, ViewUseItem.cs: the first "Keep Old"/"Cash" of a pick becomes "Reroll".
	public class AccessorymodLuckyCoin : IPart
	{
		public static string GetText()
		{
			return "Lets you reroll the loot you find.";
		}
	}

	// Weaponmods.cs: fire from a weapon deals half again as much damage.
	public class AccessorymodHelmOfFlames : IPart
	{
		public static string GetText()
		{
			return "Your weapon's flames deal 50% more damage.";
		}
	}

	// Shrine.cs: a shrine answers twice.
	public class AccessorymodGodKey : IPart
	{
		public static string GetText()
		{
			return "Shrines answer your prayers twice.";
		}
	}
}
