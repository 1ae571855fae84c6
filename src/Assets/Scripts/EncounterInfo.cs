/*
 * Expands encounter definitions into flat lists of blueprint strings. Items form a tree, and each
 * item first passes its Chance check and rolls its Number. An EncounterObject then repeats its
 * Blueprint that many times. An EncounterTable asks EncounterManager for that many expansions of
 * the table named by Name. An EncounterGroup either picks one child by weight on each roll or
 * expands every child.
 */
using System;
using System.Collections.Generic;

namespace QualeVel
{
	public class EncounterInfo
	{
		public string Name;
		public List<EncounterItem> Items = new List<EncounterItem>();

		public List<string> Generate()
		{
			return EncounterManager.Generate(this);
		}
	}

	public abstract class EncounterItem
	{
		public string Name;
		public string Number;
		public string Chance;
		/// <summary>
		/// Only read when a parent group picks one child; a negative weight counts as zero.
		/// </summary>
		public int Weight = 1;

		public abstract List<string> Generate();

		// Chance is a percentage (dice allowed); empty means always
		protected bool PassesChance()
		{
			if (string.IsNullOrEmpty(Chance))
				return true;
			// The Chance expression is rolled again on every check; for example, Chance "25"
			// passes when the 1 to 100 draw is 25 or less.
			return Rules.Random(1, 100) <= Rules.Roll(Chance);
		}

		// Number is a dice string; empty means one
		protected int RollNumber()
		{
			if (string.IsNullOrEmpty(Number))
				return 1;
			return Rules.Roll(Number);
		}
	}

	public class EncounterObject : EncounterItem
	{
		public string Blueprint;

		public override List<string> Generate()
		{
			List<string> Result = new List<string>();
			if (!PassesChance())
				return Result;
			int Count = RollNumber();
			// If Number rolls zero or less, the loop does not run and the list stays empty.
			for (int i = 0; i < Count; i++)
			{
				Result.Add(Blueprint);
			}
			return Result;
		}
	}

	public class EncounterTable : EncounterItem
	{
		public override List<string> Generate()
		{
			List<string> Result = new List<string>();
			if (!PassesChance())
				return Result;
			int Count = RollNumber();
			for (int i = 0; i < Count; i++)
			{
				// Each iteration calls EncounterManager once by table name, and the results are
				// concatenated.
				Result.AddRange(EncounterManager.Generate(Name));
			}
			return Result;
		}
	}

	public class EncounterGroup : EncounterItem
	{
		public string Style;
		public List<EncounterItem> Items = new List<EncounterItem>();

		// Style "PickOne": each roll of Number takes one child, chosen by Weight; any other style takes every child
		public override List<string> Generate()
		{
			List<string> Result = new List<string>();
			// An empty group returns nothing without rolling Number.
			if (!PassesChance() || Items.Count == 0)
				return Result;
			int Count = RollNumber();
			for (int i = 0; i < Count; i++)
			{
				if (Style == "PickOne")
				{
					Result.AddRange(PickOne().Generate());
				}
				else
				{
					foreach (EncounterItem Item in Items)
					{
						Result.AddRange(Item.Generate());
					}
				}
			}
			return Result;
		}

		/// <summary>
		/// Weighted choice: with weights 3 and 1, Total is 4. A roll of 3 leaves 0 after the first
		/// item, so the first item is picked; a roll of 4 leaves 1, then 0, so the second item is
		/// picked.
		/// </summary>
		private EncounterItem PickOne()
		{
			int Total = 0;
			foreach (EncounterItem Item in Items)
			{
				Total += Math.Max(Item.Weight, 0);
			}
			// When every weight is zero or less, one child is chosen by index and the weights are
			// ignored.
			if (Total <= 0)
				return Items[Rules.Random(0, Items.Count - 1)];

			int Roll = Rules.Random(1, Total);
			foreach (EncounterItem Item in Items)
			{
				Roll -= Math.Max(Item.Weight, 0);
				if (Roll <= 0)
					return Item;
			}
			// This last child is the fallback if the running subtraction never reaches zero.
			return Items[Items.Count - 1];
		}
	}
}
