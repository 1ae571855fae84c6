/*
 * Cell-targeted teleport: BeforeWait checks the chosen cell, then shrinks and spins the player's
 * first bone over half a second. A delayed callback then charges stamina, moves the player and,
 * from level 2, leaves a decoy copy near the cell the player left. The counter bTeleportAgain ties
 * the stamina cost to that callback: while it is above zero GetStaminaCost returns 0, and
 * BeginTurn, OnSelected and OnDeselected all clear it. Level gates extra effects: level 1 marks
 * the player as having acted, level 2 adds the decoy, and level 3 also gives the decoy a
 * TemporaryShielded effect.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QualeVel
{
    class ClassWizardTeleport : BaseCellTargetAbility
    {
        /// <summary>
        /// Teleports made since the last reset; while it is above zero the stamina cost is 0 and
        /// the callback skips the stamina deduction.
        /// </summary>
        int bTeleportAgain;

        public ClassWizardTeleport()
        {
        }

        public override string GetName()
        {
            return "Teleport";
        }
        public override string GetDescription()
        {
            return "Press icon to use, then use arrows to select target space, then press center icon.";
        }
        public override string GetID()
        {
            return "UA_WZ_TE";
        }
        public override string GetSprite()
        {
            return "FarmerAbilityAtlas,icon_skill_teleport_highlight";
        }
        public override int GetStaminaCost()
        {
            if (bTeleportAgain > 0)
            {
                return 0;
            }

            return 1;
        }
        public override int GetDamageModifier()
        {
            return 0;
        }
        public override string[] GetLevelTextLines()
        {
            return new string[] 
                {
                    "Teleport to any space you can see.",
                    "Leave behind a replica that dies in one hit.",
					"Leave behind a replica that dies in three hits."
                };
        }
        /// <summary>
        /// Picks the text by Level: 0 or less, exactly 1, exactly 2, or 3 and above; the texts for
        /// levels 1 and 2 also describe what the next level adds.
        /// </summary>
        public override string GetLevelText()
        {
            if (this.Level <= 0)
            {
                return "Teleports you to a chosen space.";
            }
            else if (this.Level == 1)
            {
                return "Teleports you to a chosen space.\n\nNext level:\nLeaves behind a replica that attracts enemies, dies in one hit.";
            }
            else if (this.Level == 2)
            {
                return "Teleports you to a chosen space. Leaves behind a replica that attracts enemies, dies in one hit.\n\nNext level:\nLeaves behind a replica that attracts enemies, dies in two hits.";
            }
            else if (this.Level >= 3)
            {
                return "Teleports you to a chosen space. Leaves behind a replica that attracts enemies, dies in one hit.";
            }

            return "Teleports you to a chosen space.";
        }

        public override void BeginTurn()
        {
            // Cleared at each turn start, and below on deselection, so the next teleport is
            // charged again.
            this.bTeleportAgain = 0;
            base.BeginTurn();
        }
        public override void OnDeselected()
        {
            this.bTeleportAgain = 0;
            base.OnDeselected();
        }
        public override void OnSelected()
        {
            base.OnSelected();

            // The default target is the neighbouring cell in direction "E"; if this yields null,
            // BeforeWait does nothing and returns false.
            this.Target = this.Player.CurrentCell.GetCellFromDirection("E");

            this.bTeleportAgain = 0;
        }

        public override bool  BeforeWait()
        {
            // Returns false without a message when stamina is short or no target is set; every
            // other path also returns false, and the move itself happens in the delayed callback.
            if (AdventureController.Controller.Stamina >= this.GetStaminaCost() && this.Target != null)
            {
                if (this.Target.IsWalkable() == false)
                {
                    ViewEffects.FloatingBannerText("There's something in the way.");
                    SoundManager.PlaySound("AbilityFail");
                    return false;
                }
                // An occupied target is allowed only with the ArmormodEtherealMantle part and only
                // if the occupant's Size is 1 or less; that occupant is later swapped into the
                // player's old cell.
                if (this.Target.CombatObject != null)
                {
                    if (this.Player.HasPart("ArmormodEtherealMantle") == false)
                    {
                        ViewEffects.FloatingBannerText("There's something in the way.");
                        SoundManager.PlaySound("AbilityFail");
                        return false;
                    }
                    else
                    {
                        if (this.Target.CombatObject.pPhysics.Size > 1)
                        {
                            ViewEffects.FloatingBannerText("There's something in the way.");
                            SoundManager.PlaySound("AbilityFail");
                            return false;
                        }
                    }
                }

                // The spin and shrink take 0.5 s, the same length as the delay below, so the move
                // happens once the bone has scaled to zero.
                iTween.RotateBy(this.Player.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(0, 0, 1), .5f);
                iTween.ScaleTo(this.Player.pPhysics.Skeleton.Bones[0].BoneObject, new Vector3(0, 0, 0), .5f);

                // Target and stamina are read again when the callback fires, because the callback
                // runs half a second after these checks.
                Player.After(.5f, () =>
                {
                    // Captured before the move so the decoy is placed around the cell the player
                    // leaves.
                    Cell CurrentCell = this.Player.CurrentCell;
                    Cell NewCell = this.Target;

                    if (NewCell != null && AdventureController.Controller.Stamina >= this.GetStaminaCost())
                    {
                        if (this.Level >= 1)
                        {
                            this.Player.pPhysics.bActed = true;
                        }
                        if (bTeleportAgain == 0)
                        {
                            // Only the first teleport since the last reset costs stamina.
                            AdventureController.Controller.Stamina -= this.GetStaminaCost();
                        }
                        bTeleportAgain++;
                        // With SwapAtCount at 0, the incremented counter always exceeds it. So
                        // every completed teleport resets the counter to 0 and switches the
                        // selection to the default melee ability.
                        int SwapAtCount = 0;
                        if (bTeleportAgain > SwapAtCount)
                        {
                            bTeleportAgain = 0;
                            AdventureController.Controller.SelectDefaultMelee();
                        }

                        this.Player.CurrentCell.PlayOneoffAnimation("blockhead/wizard_teleport", 0, new Vector3(0, -54, -100));

                        Cell OldCell = this.Player.CurrentCell;
                        Actor ActorAt = null;
                        // Swap: the occupant is removed first so the player can be added, then it
                        // is placed in the cell the player left.
                        if (NewCell.CombatObject != null)
                        {
                            ActorAt = NewCell.CombatObject;
                            NewCell.RemoveActor(NewCell.CombatObject);
                            ActorAt.pPhysics.HurryWalk();
                        }
                        NewCell.AddActor(this.Player);
                        if (ActorAt != null)
                        {
                            OldCell.AddActor(ActorAt);
                        }
                        AdventureController.Controller.Player.PlaySound("teleport");

                        // Searches radii 0 to 2 around the departure cell and stops at the first
                        // walkable cell with no combat object; if none is found, no decoy appears.
                        if (this.Level >= 2)
                        {
                            bool bDecoyPlaced = false;
                            for (int r = 0; r < 3 && !bDecoyPlaced; r++)
                            {
                                foreach (Cell SC in CurrentCell.GetAdjacentCells(r, true))
                                {
                                    if (SC.IsWalkable() && SC.CombatObject == null)
                                    {
                                        Actor Illusionary = ActorFactory.CreateActor("WizardDecoy");
                                        if (this.Level >= 3)
                                        {
                                            Illusionary.ApplyEffect(new QualeVel.Parts.TemporaryShielded(9999, 2));
                                        }
                                        // The decoy gets its own remap dictionary filled with the
                                        // player's entries so it shows the same images, tinted to
                                        // 0.9 alpha.
                                        Illusionary.pPhysics.Skeleton.ImageRemap = new Dictionary<string, SpriterAnimationBone.ImageRemapEntry>();
                                        foreach (string key in Player.pPhysics.Skeleton.ImageRemap.Keys)
                                        {
                                            Illusionary.pPhysics.Skeleton.ImageRemap.Add(key, Player.pPhysics.Skeleton.ImageRemap[key]);
                                        }
                                        Illusionary.pPhysics.Skeleton.ColorRemap = new Color(1, 1, 1, .9f);
                                        SC.AddActor(Illusionary);
                                        // Made non-hostile and visible, then switched to the idle
                                        // animation 0.1 s later.
                                        Illusionary.SetHostile(false);
                                        Illusionary.Visible = true;
                                        Illusionary.After(.1f, () =>
                                        {
                                            Illusionary.PlaySpriterAnimation("blockhead/idle");
                                        });
                                        CurrentCell.PlayOneoffAnimation("blockhead/smoke_puff", 0, new Vector3(0, -24, -100));
                                        bDecoyPlaced = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // These three steps run even when the move above was skipped: the skeleton
                    // root grows back from a flattened scale and AfterWizardTeleport fires.
                    iTween.ScaleFrom(this.Player.pPhysics.Skeleton.SkeletonRoot, new Vector3(0, 0, 1), .5f);
                    this.Player.pPhysics.HurryWalk();
                    this.Player.FireEvent("AfterWizardTeleport");
                });
            }
            return false;
        }
    }
}
