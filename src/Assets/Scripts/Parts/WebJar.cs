/*
 * Makes a webbed jar that takes three hits before breaking. On EnteredCell it adds three web
 * sprites to its skeleton. Each PlayerEnteringCell while HitsLeft is above zero strips one web
 * with a fading copy, shakes the jar, spawns tiny spiders beside it and returns false. The entry
 * after the last web drops loot, may shatter the jar, fires JarDestroyed on the player and
 * destroys the jar.
 */
using System;
using UnityEngine;
using QualeVel;
using Wintellect.PowerCollections;

namespace QualeVel.Parts
{
	public class WebJar : IPart
	{
		/// <summary>
		/// Only the value "Vase" adds the shatter particles and sound on breaking; any other value
		/// skips them.
		/// </summary>
		public string Effect = "Vase";
		/// <summary>
		/// Counts remaining web layers; each of the values 3, 2 and 1 picks one web bone to remove.
		/// </summary>
		public int HitsLeft = 3;

		public WebJar ()
		{

		}

		public override void Register(Actor Object)
		{
			Object.RegisterPartEvent (this, "EnteredCell");
			Object.RegisterPartEvent (this, "PlayerEnteringCell");
		}

		public override bool FireEvent (ActorEvent E)
		{
			if (E.ID == "EnteredCell") {
				ParentObject.pPhysics.Skeleton.AddNamedBone("Web1", new Bone( "AdventureUIAtlas1", "web_wrapped", true, ParentObject, false, false));
				ParentObject.pPhysics.Skeleton.AddNamedBone("Web2", new Bone( "AdventureUIAtlas1", "web_wrapped", true, ParentObject, false, false));
				ParentObject.pPhysics.Skeleton.AddNamedBone("Web3", new Bone( "AdventureUIAtlas1", "web_wrapped", true, ParentObject, false, false));
				
				// Each web gets its own z offset and, below, its own tilt of 0, 15 or -15 degrees,
				// so the three layers do not coincide.
				ParentObject.pPhysics.Skeleton.NamedBones["Web1"].Offset = new Vector3(0,0,-1);
				ParentObject.pPhysics.Skeleton.NamedBones["Web2"].Offset = new Vector3(0,0,-2);
				ParentObject.pPhysics.Skeleton.NamedBones["Web3"].Offset = new Vector3(0,0,-3);
				
				ParentObject.pPhysics.Skeleton.NamedBones["Web1"].BoneObject.transform.rotation = Quaternion.Euler(0,0,0);
				ParentObject.pPhysics.Skeleton.NamedBones["Web2"].BoneObject.transform.rotation = Quaternion.Euler(0,0,15);
				ParentObject.pPhysics.Skeleton.NamedBones["Web3"].BoneObject.transform.rotation = Quaternion.Euler(0,0,-15);

				// Webs start visible only if the jar's cell is visible at that moment.
				ParentObject.pPhysics.Skeleton.NamedBones["Web1"].Visible =  ParentObject.CurrentCell.Visible;
				ParentObject.pPhysics.Skeleton.NamedBones["Web2"].Visible =  ParentObject.CurrentCell.Visible;
				ParentObject.pPhysics.Skeleton.NamedBones["Web3"].Visible =  ParentObject.CurrentCell.Visible;
			}
			
			if (E.ID == "PlayerEnteringCell") {
				if (HitsLeft > 0){
					
					GameObject g = null;
					// Webs come off in the order Web3, Web1, Web2; the bone is copied before it is
					// destroyed so the removed web can still fade out.
					if (HitsLeft == 3) {
						g = UnityEngine.Object.Instantiate(ParentObject.pPhysics.Skeleton.NamedBones["Web3"].BoneObject);
						ParentObject.pPhysics.Skeleton.DestroyNamedBone("Web3");		
					}

				if (HitsLeft == 2) {
						g = UnityEngine.Object.Instantiate(ParentObject.pPhysics.Skeleton.NamedBones["Web1"].BoneObject);
						ParentObject.pPhysics.Skeleton.DestroyNamedBone("Web1");		
					}

				if (HitsLeft == 1) {
						g = UnityEngine.Object.Instantiate(ParentObject.pPhysics.Skeleton.NamedBones["Web2"].BoneObject);
						ParentObject.pPhysics.Skeleton.DestroyNamedBone("Web2");		
					}
					
					// The copy grows to 1.2 scale and fades to zero alpha over 0.5 seconds, and
					// gets a Temporary component with Duration 0.49.
					LeanTween.scale(g, new Vector3(1.2f,1.2f,1), 0.5f);
					LeanTween.alpha(g, 0, 0.5f);
					
					g.AddComponent<Temporary>().Duration = 0.49f;

					iTween.PunchRotation(ParentObject.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(0,0,140), .5f);
					
					// N comes from Rules.Random(2, 3); each pass of the loop tries to place one
					// spider.
					int N = Rules.Random(2, 3);
					
					for(int i = 0; i < N; i++){
						
						// Each spider shuffles the adjacent cells anew and takes the first
						// unoccupied one; if all are occupied, that spider is not created.
						Cell[] cells = Algorithms.RandomShuffle(ParentObject.CurrentCell.GetAllAdjacentCells());
						foreach(Cell c in cells){
							if (c.IsUnoccupied()){
								Actor a = ActorFactory.CreateActor("TinySpider");
								a.PlaySound("Leaves");
								c.AddActor(a);
								AdventureController.Controller.AddActiveActor(a, true);
								break;
							}
						}
					}
					
					
					HitsLeft--;
					
					// Returns false while webs remain, unlike every other path in this method,
					// which returns true.
					return false;
				} else {
					// With HitsLeft at 0 the next entry breaks the jar, first spawning loot in its
					// cell with the arguments 5 and "Jar".
					AdventureController.Controller.SpawnLoot(ParentObject.CurrentCell, 5, "Jar");
					
					if (Effect == "Vase"){
						
						// Six shards, two of each of three sprites, start from the player's cell
						// centre offset by -300 on z, each with its own random arguments, and the
						// Shatter sound plays after them.
						QualeVel.Particles.ParticleManager.AddProjectile("DungeonAtlas1,vase_1_particle_1", Player.CurrentCell.Center + new Vector3(0,0,-300), Rules.Random(45,135),Rules.Random(200,500),new Vector3(0,-800,0),1.0f, Rules.Random(1,720),1.0f);
						QualeVel.Particles.ParticleManager.AddProjectile("DungeonAtlas1,vase_1_particle_1", Player.CurrentCell.Center + new Vector3(0,0,-300), Rules.Random(45,135),Rules.Random(200,500),new Vector3(0,-800,0),1.0f, Rules.Random(1,720),1.0f);
						QualeVel.Particles.ParticleManager.AddProjectile("DungeonAtlas1,vase_1_particle_2", Player.CurrentCell.Center + new Vector3(0,0,-300), Rules.Random(45,135),Rules.Random(200,500),new Vector3(0,-800,0),1.0f, Rules.Random(1,720),1.0f);
						QualeVel.Particles.ParticleManager.AddProjectile("DungeonAtlas1,vase_1_particle_2", Player.CurrentCell.Center + new Vector3(0,0,-300), Rules.Random(45,135),Rules.Random(200,500),new Vector3(0,-800,0),1.0f, Rules.Random(1,720),1.0f);
						QualeVel.Particles.ParticleManager.AddProjectile("DungeonAtlas1,vase_1_particle_3", Player.CurrentCell.Center + new Vector3(0,0,-300), Rules.Random(45,135),Rules.Random(200,500),new Vector3(0,-800,0),1.0f, Rules.Random(1,720),1.0f);
						QualeVel.Particles.ParticleManager.AddProjectile("DungeonAtlas1,vase_1_particle_3", Player.CurrentCell.Center + new Vector3(0,0,-300), Rules.Random(45,135),Rules.Random(200,500),new Vector3(0,-800,0),1.0f, Rules.Random(1,720),1.0f);
						QualeVel.SoundManager.PlaySound("Shatter");
						
					}
					
					// JarDestroyed goes to the player before the jar itself is destroyed.
					Player.FireEvent("JarDestroyed");
					ParentObject.Destroy();
					return true;
				}
			}
			return true;
		}
	}
}
