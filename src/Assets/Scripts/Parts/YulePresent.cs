using System;
using System.Collections.Generic;

namespace QualeVel.Parts
{
	// The eight Yule decorations are the blueprints tagged "YuleDecoration"; opening a present unlocks one of them
	public class YulePresent : IPart
	{
		public YulePresent()
		{
		}

		public static List<string> BuildPresentList(bool bOpened)
		{
			List<string> Result = new List<string>();
			foreach (ActorBlueprint Blueprint in ActorFactory.Factory.Blueprints.Values)
			{
				if (Blueprint.HasTag("YuleDecoration") && BuildingManager.IsBuildingUnlocked(Blueprint.Name) == bOpened)
				{
					Result.Add(Blueprint.Name);
				}
			}
			return Result;
		}

		public static int PresentsBuilt()
		{
			int Count = 0;
			foreach (string Decoration in BuildPresentList(true))
			{
				if (TownController.Instance.FindBuilding(Decoration) != null)
				{
					Count++;
				}
			}
			return Count;
		}
	}
}
