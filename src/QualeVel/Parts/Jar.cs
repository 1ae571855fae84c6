/*
 * Breakable jar. When the player enters its cell, it spawns loot in that cell. With the "Vase"
 * effect it bursts into particles with a shatter sound. It then sends JarDestroyed to the player
 * and destroys itself. The loot is gold rolled from GoldAward plus a drop named "Jar", or "Table:"
 * followed by TableAward when one is set.
 */
using System;
using UnityEngine;

namespace QualeVel.Parts
{
	public class Jar : IPart
	{
		public string Effect="Vase";
		/// <summary>
		/// Rolled with Rules.Roll for the gold amount each time the jar breaks.
		/// </summary>
		public string GoldAward="0";
		public string TableAward=string.Empty;
        /// <summary>
        /// Picks the vase sprite set. With N of 2, the particles use vase_2_particle_1 through
        /// vase_2_particle_3.
        /// </summary>
        public int N = 1;
		
		public Jar()
		{
			
		}
		
		public override void Register(Actor Object)
		{
			Object.RegisterPartEvent(this, "PlayerEnteringCell");
		}
		public override bool FireEvent(ActorEvent E)
		{
			if(E.ID=="PlayerEnteringCell")
			{
				string drop="Jar";
				// A non-empty TableAward also resets ViewUseItem.LuckyCoinState to 0. For example,
				// TableAward "Rare" gives the drop "Table:Rare".
				if(TableAward!=string.Empty)
				{
					ViewUseItem.LuckyCoinState=0;
					drop="Table:"+TableAward;
				}
				AdventureController.Controller.SpawnLoot(this.ParentObject.CurrentCell,Rules.Roll(GoldAward),drop);
				
				
				// Any other Effect value skips both the particles and the sound, but loot, the
				// event and destruction still happen.
				if(Effect=="Vase")
				{
                    // Two projectiles per sprite, six in all. Each takes fresh random draws for
                    // its angle-like, speed-like and spin-like arguments. They start at the
                    // player's cell centre, shifted 300 toward negative z.
                    QualeVel.Particles.ParticleManager.AddProjectile("BaseAtlas1,vase_" + N.ToString() + "_particle_1", Player.CurrentCell.Center + new Vector3(0, 0, -300), Rules.Random(45, 135), Rules.Random(200, 500), new Vector3(0, -800, 0), 1f, Rules.Random(1, 720), 1f);
                    QualeVel.Particles.ParticleManager.AddProjectile("BaseAtlas1,vase_" + N.ToString() + "_particle_1", Player.CurrentCell.Center + new Vector3(0, 0, -300), Rules.Random(45, 135), Rules.Random(200, 500), new Vector3(0, -800, 0), 1f, Rules.Random(1, 720), 1f);

                    QualeVel.Particles.ParticleManager.AddProjectile("BaseAtlas1,vase_" + N.ToString() + "_particle_2", Player.CurrentCell.Center + new Vector3(0, 0, -300), Rules.Random(45, 135), Rules.Random(200, 500), new Vector3(0, -800, 0), 1f, Rules.Random(1, 720), 1f);
                    QualeVel.Particles.ParticleManager.AddProjectile("BaseAtlas1,vase_" + N.ToString() + "_particle_2", Player.CurrentCell.Center + new Vector3(0, 0, -300), Rules.Random(45, 135), Rules.Random(200, 500), new Vector3(0, -800, 0), 1f, Rules.Random(1, 720), 1f);

                    QualeVel.Particles.ParticleManager.AddProjectile("BaseAtlas1,vase_" + N.ToString() + "_particle_3", Player.CurrentCell.Center + new Vector3(0, 0, -300), Rules.Random(45, 135), Rules.Random(200, 500), new Vector3(0, -800, 0), 1f, Rules.Random(1, 720), 1f);
                    QualeVel.Particles.ParticleManager.AddProjectile("BaseAtlas1,vase_" + N.ToString() + "_particle_3", Player.CurrentCell.Center + new Vector3(0, 0, -300), Rules.Random(45, 135), Rules.Random(200, 500), new Vector3(0, -800, 0), 1f, Rules.Random(1, 720), 1f);
					SoundManager.PlaySound("Shatter");
				}
				
				Player.FireEvent("JarDestroyed");
				// Destroyed last, because SpawnLoot above reads this object's CurrentCell.
				this.ParentObject.Destroy();
				
				return true;
			}
			return true;
		}
	}
}
