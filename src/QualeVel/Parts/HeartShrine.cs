/*
 * Shrine that reacts to the player's first bump. It plays a deactivation animation, freezes its
 * idle and plays drums. After 0.3 seconds it shows a banner, heals the player by a roll of Health
 * and plays a two-stage buff overlay. On entering a cell it sets that cell's Wall to 5, which
 * LilypadFire's blast treats as open. Place separately scatters actors of a blueprint into empty
 * cells around the player.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Wintellect.PowerCollections;

namespace QualeVel.Parts
{
    public class HeartShrine : IPart
    {
        public int Hearts = 1;
		/// <summary>
		/// Set on the first bump and never cleared, so later bumps only return true.
		/// </summary>
		public bool bTriggered=false;
		/// <summary>
		/// Range text passed to Rules.Roll when the heal is applied.
		/// </summary>
		public string Health="30-60";
		
        public HeartShrine()
        {
        }

        public override void Register(Actor Object)
        {
            Object.RegisterPartEvent(this, "PlayerBumpingCell");
			Object.RegisterPartEvent(this, "EnteredCell");
        }
		
		public override bool FireEvent(ActorEvent E)
		{
			if(E.ID=="EnteredCell")
			{
				this.ParentObject.CurrentCell.Wall=5;
				return true;
			}
			if(E.ID=="PlayerBumpingCell")
			{
				
				if(!bTriggered)
				{
					this.ParentObject.PlaySpriterAnimation("shrine/heart_shrine_deactivate");
					this.ParentObject.SetLongProperty("FreezeIdle",1);
					this.ParentObject.PlaySound("Drums");
					bTriggered=true;

                    Player.After(0.3f, () => 
                    {
                        bool bDisplayAnimation = true;

                        ViewEffects.FloatingBannerText("You are blessed with restored life.", Color.white, new Color(220, 255, 255));
						Player.GetPart<Combat>().Health += Rules.Roll(this.Health);
						

						if (bDisplayAnimation == true)
						{
                            // The end overlay is started from the delegate handed to the start
                            // animation, offset differently and with a 0.4 value in place of 0.
                            Player.PlayOneoffOverlayAnimation("buff animation/buff_animation_start", 0f, new Vector3(0, 0, -50), delegate
							{
								Debug.Log("BuffEnd");
                                Player.PlayOneoffOverlayAnimation("buff animation/buff_animation_end", 0.4f,
                                    new Vector3(0, 40, 20), null, false, false);
							}, false, false);
						}
                    }                    
                    );
				}
				
				return true;
			}
			return true;
		}
        /// <summary>
        /// Walks the shuffled cells and creates one Blueprint actor in each IsReallyEmpty cell
        /// until n placements are made. With n of 3 and only two empty cells, two are placed. An n
        /// of 0 or less still places one actor before the check returns.
        /// </summary>
        public void Place(Int32 n, String Blueprint)
        {
            List<Cell> Cells = Player.CurrentCell.GetAdjacentCells(7);
            Cell[] Shuffled = Algorithms.RandomShuffle(Cells);

            foreach (Cell C in Shuffled)
            {
                if (C.IsReallyEmpty())
                {
                    C.AddActor(ActorFactory.CreateActor(Blueprint));
                    n--;
                    if (n <= 0)
                    {
                        return;
                    }
                }
            }
        }
    }
}
