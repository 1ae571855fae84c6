/*
 * Consumable healing item: on ActorEnteredCell, an actor that is not the item's own object and has
 * a Combat part gains 2 Health and plays "slurp", and the item's object is destroyed. Actors
 * without Combat leave it in place.
 */
using System;

namespace QualeVel.Parts
{
    public class GoatCheeseHealing : IPart 
    {
        public GoatCheeseHealing()
        {

        }

        public override void Register(Actor Object)
        {
            Object.RegisterPartEvent(this, "ActorEnteredCell");
        }
        public override bool FireEvent(ActorEvent E)
        {
            if (E.ID == "ActorEnteredCell")
            {
                Actor a =  E.GetParameter("Actor") as Actor;
                // Skips events raised for the item's own object entering a cell.
                if (a != this.ParentObject)
                {
                    if (a.HasPart("Combat"))
                    {
                        a.PlaySound("slurp");
                        a.GetPart<Combat>().Health += 2;
                        this.ParentObject.Destroy();
                    }
                }
            }
            return base.FireEvent(E);
        }

    }
}
