/*
 * Runs on a boss's BeforeDeath event. When Multiboss is set, it waits until no other actor with
 * the same blueprint remains on the map. Then, outside Savage difficulty, it destroys every other
 * actor in the boss's cell and drops a reward chest there. The chest is GoldBossChest while the
 * current dungeon is not yet won and BossChest afterwards. Every path returns true, so the death
 * carries on.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using QualeVel.Parts;
using System.Linq;

namespace QualeVel.Parts {
    public class BossDoor : IPart
    {
        /// <summary>
        /// When true, a boss with this blueprint drops no chest while another combat object with
        /// the same blueprint stands anywhere on the map.
        /// </summary>
        public bool Multiboss = false;
        public override void Register(Actor Object)
        {
            Object.RegisterPartEvent(this, "BeforeDeath");
        }
        public override bool FireEvent(ActorEvent E)
        {
            if (E.ID == "BeforeDeath")
            {
                if (Multiboss)
                {
                    foreach (Cell Cell in ParentObject.CurrentCell.ParentMap.AllCells)
                    {
                        if (Cell != null)
                        {
                            if (Cell.CombatObject != null)
                            {
                                if (Cell.CombatObject != ParentObject)
                                {
                                    if (Cell.CombatObject.Blueprint == ParentObject.Blueprint)
                                    {
                                        //There's another boss, don't give loot or destroy minions yet.
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
                if(Rules.GetDifficulty() != "Savage")
                {
                    // The cell's actors are copied to an array first, so Destroy calls that change
                    // the cell's actor list do not disturb the loop.
                    Actor[] Actors = ParentObject.CurrentCell.Actors.ToArray();
                    foreach (Actor Actor in Actors)
                    {
                        if(Actor != ParentObject)
                        {
                            Actor.Destroy();
                        }
                    }
                }
                if (!Rules.WonDungeon(AdventureController._CurrentDungeon))
                {
                    ParentObject.CurrentCell.AddActor(ActorFactory.CreateActor("GoldBossChest"));
                }
                else
                {
                    ParentObject.CurrentCell.AddActor(ActorFactory.CreateActor("BossChest"));
                }
            }
            return true;
        }
    }
}
