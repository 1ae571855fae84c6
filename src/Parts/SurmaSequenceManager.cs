/*
 * Runs a scripted story event as a part attached to an actor. Each Update checks whether the stage
 * is still Uninitililzed and the player stands on row 14 or higher; if so, it opens a chain of
 * chats whose callbacks swap a frozen figure for Sproggi, send three characters spinning off
 * screen, shake the view and spawn a tree boss chosen by difficulty. The stage is advanced
 * straight after the first chat is requested, so the trigger cannot fire twice. A static helper
 * builds a bordered backdrop and five hidden verse lines around the level text, and Track lights
 * the first step of a path toward an actor.
 */
using UnityEngine;
using System;

namespace QualeVel.Parts
{
	/// <summary>
	/// Handles any special events in the story involving Sprogi.
	/// </summary>
	public class SurmaSequenceManager : IPart
	{
		//Track what is happening currently.
		private SurmaSequenceStage _Stage;
		public SurmaSequenceManager()
		{
		}

		/// <summary>
		/// Gets or sets the stage.
		/// </summary>
		public SurmaSequenceStage Stage
		{
			get
			{
				return _Stage;
			}
			set
			{
				_Stage = value;
			}
		}

		/// <summary>
		/// Register events.
		/// </summary>
		public override void Register(Actor Object)
		{
			// Three event names are subscribed here, but FireEvent returns true for every event
			// without inspecting it, so they trigger no logic in this class.
			Object.RegisterPartEvent (this, "BeforeWait");
			Object.RegisterPartEvent (this, "BeginTurn");
			Object.RegisterPartEvent (this, "EndTurn");
		}

		private bool bFade = false;
		private bool bShownPokeDialog =  false;
		/// <summary>
		/// Filled by CreateAFancyBackground: index 0 is the tiled backdrop, 1 to 6 are the border
		/// strips and corner pieces.
		/// </summary>
		public static GameObject[] Background;
		/// <summary>
		/// Five verse lines, placed 70 units apart and hidden when created.
		/// </summary>
		public static GameObject[] IntroLines;
		private float BackgroundFade = 9f;
		public override void Update ()
		{

			// CurrentCell is checked for null before its y is read. A player on row 13 does not
			// trigger the event; a player on row 14 does.
			if(Stage == SurmaSequenceStage.Uninitililzed && Player.CurrentCell != null && Player.CurrentCell.y >= 14)
			{
				// The rest of the sequence lives in the callback passed to ShowChat, so it runs
				// only when that callback is invoked, not during this Update.
				ViewManager.Manager.ShowChat("OldCapUkku",null,()=>{

					Actor Elder = Player.CurrentCell.ParentMap.FindObject("FrozenSurma");
					// The cell is captured before the removal so that Sproggi can be placed in the
					// same spot.
					Cell TRon = Elder.CurrentCell;

					TRon.RemoveActor(Elder);
					// The bone object keeps animating after the actor leaves the cell: it fades
					// over 2s, spins 1000 degrees about z over 3s and drifts 10000 units up-right
					// over 5s.
					LeanTween.alpha(Elder.pPhysics.Skeleton.Bones[0].BoneObject, 0f, 2f);
					LeanTween.rotate(Elder.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(0,0,1000), 3f);
					LeanTween.moveby(Elder.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(10000, 10000,0), 5f);
					TRon.AddActor("Sproggi");

					ViewEffects.FloatingBannerText("Sproggi's mushroom costume falls off!",new Color(1f,1f,1f,1f),new Color(1f,1f,1f,1f));
					// Player.After receives 2f and the second chat as its callback.
					Player.After(2f,()=>{

						ViewManager.Manager.ShowChat("CouncilMoot2",null,()=>{

							// Elder is reused for each actor below, and each one is found by name
							// on the player's current map.
							Elder = Player.CurrentCell.ParentMap.FindObject("MushroomElder1");

							LeanTween.alpha(Elder.pPhysics.Skeleton.Bones[0].BoneObject, 0f, 2f);
							LeanTween.rotate(Elder.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(0,0,1000), 3f);
							LeanTween.moveby(Elder.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(10000, 10000,0), 5f);
							Elder.CurrentCell.RemoveActor(Elder);

							Elder = Player.CurrentCell.ParentMap.FindObject("Sproggi");

							LeanTween.alpha(Elder.pPhysics.Skeleton.Bones[0].BoneObject, 0f, 2f);
							LeanTween.rotate(Elder.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(0,0,1000), 3f);
							// Sproggi drifts toward the lower left and MushroomElder4 straight
							// down, while MushroomElder1 goes up-right.
							LeanTween.moveby(Elder.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(-10000, -10000,0), 5f);
							Elder.CurrentCell.RemoveActor(Elder);

							Elder = Player.CurrentCell.ParentMap.FindObject("MushroomElder4");
							LeanTween.alpha(Elder.pPhysics.Skeleton.Bones[0].BoneObject, 0f, 2f);
							LeanTween.rotate(Elder.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(0,0,1000), 3f);
							LeanTween.moveby(Elder.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(0, -10000,0), 5f);
							Elder.CurrentCell.RemoveActor(Elder);

							ViewEffects.ShakeView();
							Player.PlaySound("Blast1");
							// The difficulty is matched exactly against "Hard"; any other value
							// spawns the EASY boss.
							if((Rules.GetDifficulty() == "Hard"))
							{
								// The boss appears three rows below the player in the same column.
								// A player at (5,16) gets a boss at (5,13).
								Player.CurrentCell.ParentMap.GetCell(Player.CurrentCell.x, Player.CurrentCell.y - 3).AddActor("TreeBoss_HARD");
							}else{
								Player.CurrentCell.ParentMap.GetCell(Player.CurrentCell.x, Player.CurrentCell.y - 3).AddActor("TreeBoss_EASY");
							}

						});
					});
				});

				// This runs as soon as ShowChat returns, before any of the callbacks above.
				this.NextStage();
			}
	
		}

		/// <summary>
		/// Pass for event system.
		/// </summary>
		public bool Pass ()
		{
			// Marks the parent actor's physics as having acted, then reports success.
			ParentObject.pPhysics.bActed = true;
			return true;
		}


		/// <summary>
		/// Go the next stage of Surma's dialog.
		/// </summary>
		public void NextStage()
		{
			// Assumes the enum values are consecutive integers, so value 0 becomes 1. Update is
			// then called directly; because the stage has moved past Uninitililzed, the trigger
			// check fails and the call does not recurse.
			this.Stage = (SurmaSequenceStage)((int)(Stage) + 1);
			this.Update ();
		}

		public static void CreateAFancyBackground()
		{
			// Index 0 is scaled 40x40 with a matching texture scale so the tile repeats rather
			// than stretches. The strips at y +192 and -192 use a 15x1 scale and texture scale in
			// the same way.
			Background = new GameObject[7];
			Background[0] = SpriteManager.Instance.CreateDumbSprite ("Images/UI/bg_tile");
			// Z offset 2 for the backdrop versus 1 for the borders keeps the two layers apart.
			Background [0].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3 (0, 0, 2);
			Background[0].transform.localScale = new Vector3(40f,40f);
			Background [0].GetComponent<Renderer> ().material.mainTextureScale = new Vector2(40f,40f);
			Background[0].name="_!_tile0";

			Background[1] = SpriteManager.Instance.CreateDumbSprite ("Images/UI/balls_middle");
			Background [1].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3 (0, 192, 1);
			Background[1].transform.localScale = new Vector3(15f,1f);
			Background [1].GetComponent<Renderer> ().material.mainTextureScale = new Vector2(15f,1f);
			Background[1].name="_!_tile1";

			Background[2] = SpriteManager.Instance.CreateDumbSprite ("Images/UI/balls_edge");
			Background [2].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3 (-296, 192, 1);
			// A 180 degree turn about y mirrors this edge piece to the left side at x -296. The
			// right-side piece at x 311 keeps its default orientation.
			Background[2].transform.localRotation = Quaternion.Euler(0,180,0);
			Background[2].name="_!_tile1";

			Background[3] = SpriteManager.Instance.CreateDumbSprite ("Images/UI/balls_edge");
			Background [3].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3 (311, 192, 1);
			Background[3].name="_!_tile1";

			Background[4] = SpriteManager.Instance.CreateDumbSprite ("Images/UI/balls_middle");
			Background [4].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3 (0, -192, 1);
			Background[4].transform.localScale = new Vector3(15f,1f);
			// A 180 degree turn about x flips the bottom strip so it mirrors the top one. The
			// bottom corners get the same flip, plus a y turn on the left corner.
			Background[4].transform.localRotation = Quaternion.Euler(180,0,0);
			Background [4].GetComponent<Renderer> ().material.mainTextureScale = new Vector2(15f,1f);
			Background[4].name="_!_tile2";


			Background[5] = SpriteManager.Instance.CreateDumbSprite ("Images/UI/balls_edge");
			Background [5].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3 (-296, -192, 1);
			Background[5].transform.localRotation = Quaternion.Euler(180,180,0);
			Background[5].name="_!_tile1";

			Background[6] = SpriteManager.Instance.CreateDumbSprite ("Images/UI/balls_edge");
			Background [6].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3 (311, -192, 1);
			Background[6].transform.localRotation = Quaternion.Euler(180,0,0);
			Background[6].name="_!_tile1";

			IntroLines = new GameObject[5];
			IntroLines[0] = AssetManager.MediumFontInstance;
			IntroLines[0].GetComponent<exSpriteFont>().text = "There once was an island called Clog,";
			IntroLines[0].GetComponent<exSpriteFont>().textAlign = exSpriteFont.TextAlign.Left;
			// The left alignment and MidLeft anchor make every line start at x -340, whatever its
			// length.
			IntroLines[0].GetComponent<exSpriteFont>().anchor = exPlane.Anchor.MidLeft;
			IntroLines[0].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3 (-340, 140, 1);
			// The renderer is switched off, so the text stays invisible until something enables it
			// again.
			IntroLines[0].GetComponent<Renderer> ().enabled=false;

			IntroLines[1] = AssetManager.MediumFontInstance;
			IntroLines[1].GetComponent<exSpriteFont>().text = "Where Clogheads chased sheep through the fog,";
			IntroLines[1].GetComponent<exSpriteFont>().textAlign = exSpriteFont.TextAlign.Left;
			IntroLines[1].GetComponent<exSpriteFont>().anchor = exPlane.Anchor.MidLeft;
			IntroLines[1].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3 (-340, 70, 1);
			IntroLines[1].GetComponent<Renderer> ().enabled=false;

			IntroLines[2] = AssetManager.MediumFontInstance;
			IntroLines[2].GetComponent<exSpriteFont>().text = "They laughed on the double,";
			IntroLines[2].GetComponent<exSpriteFont>().textAlign = exSpriteFont.TextAlign.Left;
			IntroLines[2].GetComponent<exSpriteFont>().anchor = exPlane.Anchor.MidLeft;
			IntroLines[2].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3 (-340, 0, 1);
			IntroLines[2].GetComponent<Renderer> ().enabled=false;

			IntroLines[3] = AssetManager.MediumFontInstance;
			IntroLines[3].GetComponent<exSpriteFont>().text = "And never made trouble,";
			IntroLines[3].GetComponent<exSpriteFont>().textAlign = exSpriteFont.TextAlign.Left;
			IntroLines[3].GetComponent<exSpriteFont>().anchor = exPlane.Anchor.MidLeft;
			IntroLines[3].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3 (-340, -70, 1);
			IntroLines[3].GetComponent<Renderer> ().enabled=false;

			IntroLines[4] = AssetManager.MediumFontInstance;
			IntroLines[4].GetComponent<exSpriteFont>().text = "Until they met Sproggi of Sprog.";
			IntroLines[4].GetComponent<exSpriteFont>().textAlign = exSpriteFont.TextAlign.Left;
			IntroLines[4].GetComponent<exSpriteFont>().anchor = exPlane.Anchor.MidLeft;
			IntroLines[4].transform.position = AdventureController.Controller.LevelText.transform.position + new Vector3 (-340, -140, 1);
			IntroLines[4].GetComponent<Renderer> ().enabled=false;
		}

		public void Track(Actor A)
		{
			// A new pathfinder is built on each call, and it searches from the parent actor's cell
			// to the target's cell.
			FindPath FP = new FindPath ();

			if (A.CurrentCell != null) {
				FP.PerformPathfind2 (this.ParentObject.CurrentCell.ParentMap, this.ParentObject.CurrentCell.x, this.ParentObject.CurrentCell.y, A.CurrentCell.x, A.CurrentCell.y, ParentObject, true, false, true);
				// Only the first step of the path is shown. If no path is found, or the target is
				// not in any cell, null is passed to clear the glow.
				if (FP.Directions.Count > 0) {
					(ViewManager.Manager ["Dungeon"] as ViewDungeon).GlowDirection (FP.Directions [0]);
				}
				else
				{
					(ViewManager.Manager ["Dungeon"] as ViewDungeon).GlowDirection (null);
				}
			} else {
				(ViewManager.Manager ["Dungeon"] as ViewDungeon).GlowDirection (null);
			}
		}

		public override bool FireEvent (ActorEvent E)
		{
			return true;
		}
	}
}
