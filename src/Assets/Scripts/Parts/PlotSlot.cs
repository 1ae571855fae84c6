using System;

namespace QualeVel.Parts
{
	public class PlotSlot : IPart
	{
		public string Building = string.Empty;

		public PlotSlot()
		{
		}

		// The plot is offered once its building has been unlocked (Rules.FinishBuildingConstruction sets the U_ flags)
		public bool bEnabled
		{
			get
			{
				return Rules.GetGamestateInt("U_" + Building, 0) != 0;
			}
		}

		public override void Register(Actor Object)
		{
			Object.RegisterPartEvent(this, "OnClickBuilding");
		}

		public override bool FireEvent(ActorEvent E)
		{
			if (E.ID == "OnClickBuilding")
			{
				PlotDialogView Info = ViewManager.Manager["PlotDialog"] as PlotDialogView;
				Info.Plot = this;
				Info.Building = Building;
				ViewManager.Manager.SetView("PlotDialog");
				return false;
			}
			return true;
		}
	}
}
