/*
 * Exploding lilypad. When an actor with a Combat part, other than the lilypad itself, triggers
 * ActorEnteredCell, it plays a blast sound and sends flames along each ordinal direction, damaging
 * combat actors on the way, and then destroys itself.
 */
using System;

namespace QualeVel.Parts
{
    public class LilypadFire : IPart
    {
        /// <summary>
        /// Range text rolled separately for every cell hit, so two actors in the blast can take
        /// different damage.
        /// </summary>
        public string Damage = "4-7";
        public LilypadFire()
            : base()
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
                Actor Step = E.GetParameter<Actor>("Actor");
                if (Step == this.ParentObject)
                {
                    return true;
                }
                if (Step.HasPart("Combat"))
                {
                    this.ParentObject.PlaySound("Blast1");
                    foreach (string Direction in Rules.OrdinalDirections)
                    {
                        Cell C = this.ParentObject.CurrentCell.GetCellFromDirection(Direction);
                        int Size = 6;
                        // Each ray travels at most 6 cells and stops early at a missing cell or at
                        // a Wall value other than 0 or 5. For example, a wall in the third cell of
                        // a direction ends that ray after two cells.
                        while (C != null && (C.Wall == 0 || C.Wall == 5) && Size > 0)
                        {
                            // Skips the lilypad's own cell, so the flames and damage never land on
                            // it.
                            if (C != this.ParentObject.CurrentCell)
                            {
                                if (C.CombatObject != null)
                                {
                                    Int32 Damaz = Rules.Roll(Damage);
                                    C.CombatObject.GetPart<Combat>().Health -= Damaz;
                                }
                                C.Flames(0f, false);
                            }
                            C = C.GetCellFromDirection(Direction);
                            Size--;
                        }
                    }
                    this.ParentObject.Destroy();
                    return true;
                }
            }
            return true;
        }
    }
}
