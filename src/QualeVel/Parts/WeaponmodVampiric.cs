/*
 * Heals the player when an ActorDying event arrives, but only while the player's Health is below
 * _MaxHealth. The dying actor comes from the event's "Actor" parameter. GetText is a static
 * description string.
 */
using System;
using QualeVel.Particles;
using UnityEngine;

namespace QualeVel.Parts
{
    public class WeaponmodVampiric : IPart
    {
        public override void Register(Actor Object)
        {
            Object.RegisterPartEvent(this, "ActorDying");
        }
        public static string GetText()
        {
            return "Heal 1 HP whenever an enemy dies.";
        }
        public override bool FireEvent(ActorEvent E)
        {
            if (E.ID == "ActorDying")
            {
                Actor a = E.GetParameter<Actor>("Actor");
                // The heal amount comes from Rules.Random(1, 1).
                int heal = Rules.Random(1, 1);
                if (Player.GetPart<Combat>().Health < Player.GetPart<Combat>()._MaxHealth)
                {
                    // Let's do some fancy partickles!
                    if (a != null)
                    {
                        // The particles need the dying actor's cell, but the heal and sound below
                        // still happen without one.
                        if (a.CurrentCell != null)
                        {
                            for (int i = 0; i < 4; i++)
                            {
                                // Four streaks run from 32 units above the dying cell's center to
                                // 32 units above the player. Each uses a random splat sprite
                                // numbered 1 to 3, a randomized duration and a dark red tint.
                                ParticleManager.AddSpliner("BaseAtlas1,splat" + Rules.Random(1, 3) + "grey", new Vector3(a.CurrentCell.Center.x, a.CurrentCell.Center.y + 32f, 5f), new Vector3(Player.pPhysics.Position.x, Player.pPhysics.Position.y + 32f, 5f), 0.35f + Rules.Random(1, 10) / 50f, null, 1f, null, new Color(0.722f, 0.074f, 0.203f, 1f), false);
                            }
                        }
                    }
                    Player.GetPart<Combat>().Health += heal;
                    Player.PlaySound("slurp");
                }
            }
            return true;
        }
    }
}
