/*
 * Spawns wisps when an actor with a Combat part, other than its own object, triggers
 * ActorEnteredCell. It places one or two wisps in the nearest free walkable cells, plays a sound
 * and destroys itself.
 */
using System;

namespace QualeVel.Parts
{
    public class LilypadWisp : IPart
    {

        public LilypadWisp()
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
                if(!Step.HasPart("Combat"))
                {
                    return true;
                }
                if (Step == this.ParentObject)
                {
                    return true;
                }
                // One or two wisps, with Savage always forced to one.
                int n = Rules.Random(1,2);
                if (AdventureController.CurrentDifficulty == AdventureController.DungeonDifficulty.Savage)
                {
                    n = 1;
                }
                // Searches rings 1 to 8 from the lilypad outward, shuffling each ring. Nearer
                // rings fill first: with two wisps and one free cell in ring 1, the second wisp
                // lands in ring 2.
                for (int i = 1; i < 9; i++)
                {
                    Cell[] Shuffled = Wintellect.PowerCollections.Algorithms.RandomShuffle<Cell>(this.ParentObject.CurrentCell.GetAdjacentCells(i, false));
                    foreach (Cell C in Shuffled)
                    {
                        if (C.IsUnoccupied() && C.IsWalkable())
                        {
                            Actor W = null;
                            // Hard and Savage use their own blueprints; any other difficulty gets
                            // Wisp_EASY.
                            if (AdventureController.CurrentDifficulty == AdventureController.DungeonDifficulty.Hard)
                            {
                                W = ActorFactory.CreateActor("Wisp_HARD");
                            }
                            else if (AdventureController.CurrentDifficulty == AdventureController.DungeonDifficulty.Savage)
                            {
                                W = ActorFactory.CreateActor("Wisp_SAVAGE");
                            }
                            else
                            {
                                W = ActorFactory.CreateActor("Wisp_EASY");
                            }
                            C.AddActor(W);
                            // Fades each wisp in over one second from a half-grey, fully
                            // transparent colour.
                            iTween.ColorFrom(W.pPhysics.Skeleton.Bones[0].BoneObject, new UnityEngine.Color(0.5f, 0.5f, 0.5f, 0f), 1f);

                            n--;
                            if (n <= 0)
                            {
                                break;
                            }
                        }
                    }
                    if (n <= 0)
                    {
                        break;
                    }
                }
                
                // Runs even when no free cell was found within the eight rings, so the lilypad is
                // still destroyed with no wisps placed.
                Player.PlaySound("wispappear");
                this.ParentObject.Destroy();
                return true;
            }
            return true;
        }
    }
}
