/*
 * Mushroom patch that triggers once, when the player causes ActorEnteredCell. It holds the
 * player's input for one second, plays a popping sound and creates a rolled number of Creature
 * actors in random unoccupied adjacent cells. Each creature starts with attacks suppressed, is
 * registered as active and scales up from zero. The patch itself stays in place after firing.
 */
using System;
using System.Collections.Generic;

namespace QualeVel.Parts
{
    public class MushroomPatch : IPart
    {
        /// <summary>
        /// Set on the first player trigger and never cleared, so later entries only reach the base
        /// handler.
        /// </summary>
        public bool Fired=false;
        public string Creature = "MushroomGuy";
        public string Number = "1d3";
        public MushroomPatch()
            : base()
        { }

        public override void Register(Actor Object)
        {
            Object.RegisterPartEvent(this, "ActorEnteredCell");
        }
        public override bool FireEvent(ActorEvent E)
        {
            if (E.ID == "ActorEnteredCell")
            {
                // This local named Player is the event's actor, not the shared Player used by
                // other parts.
                Actor Player = E.GetParameter("Actor") as Actor;
                if(!Fired && Player.IsPlayer())
                {
					Player.DelayInput=1.0f;
					
                    Fired=true;
					SoundManager.PlaySound("Popping");
                    List<Cell> Cells = this.ParentObject.CurrentCell.GetAdjacentCells();
                    Cell[] Shuffled = Wintellect.PowerCollections.Algorithms.RandomShuffle<Cell>(Cells);
                    // With Number "1d3", a roll of 2 places mushrooms in the first two unoccupied
                    // cells of the shuffled order.
                    int n=Rules.Roll(this.Number);
                    foreach (Cell C in Shuffled)
                    {
                        if (C.IsUnoccupied())
                        {
                            Actor a = C.AddActor(ActorFactory.CreateActor(this.Creature));
                            a.GetPart<Brain>().bAttackSurpressed = true;
                            AdventureController.Controller.AddActiveActor(a, true);
                            LeanTween.scalefrom(a.pPhysics.Skeleton.Bones[0].BoneObject,new UnityEngine.Vector3(0f,0f,0f),1f);
                            n--;
                            if(n<=0)
                            {
                                // Returns true as soon as the rolled count is placed. If
                                // unoccupied cells run out first, the code falls through to the
                                // base handler instead.
                                return true;
                            }
                        }
                    }
                }
            }

            return base.FireEvent(E);
        }
    }
}
