namespace QualeVel
{
	// Roll: tumble up to two spaces in a chosen direction.
	class ClassArcherAbilityRoll : BaseActivatedDirectionalAbility
	{
		public override string GetName()
		{
			return "Roll";
		}

		public override string GetID()
		{
			return "UA_A_Rol";
		}

		public override string GetCommand()
		{
			return "ArcherRoll";
		}

		public override string GetSprite()
		{
			return "FarmerAbilityAtlas,icon_skill_roll_highlight";
		}

		public override int GetStaminaCost()
		{
			return 1;
		}

		public override string[] GetLevelTextLines()
		{
			return new string[] {
				"Roll up to two spaces in a direction.",
				"Roll up to three spaces.",
				"Rolling no longer uses your turn.",
			};
		}

		public override bool OnBeforeMove(string Dir)
		{
			if (Player.pPhysics.bActed || AdventureController.Controller.Stamina < GetStaminaCost())
			{
				return false;
			}
			int Steps = 2;
			if (Level >= 2)
			{
				Steps = 3;
			}
			Cell Destination = Player.CurrentCell;
			for (int i = 0; i < Steps; i++)
			{
				Cell Next = Destination.GetCellFromDirection(Dir);
				if (Next == null || !Next.IsWalkable() || Next.CombatObject != null)
				{
					break;
				}
				Destination = Next;
			}
			if (Destination == Player.CurrentCell)
			{
				ViewEffects.FloatingBannerText("There's something in the way.");
				SoundManager.PlaySound("AbilityFail");
				return false;
			}
			AdventureController.Controller.Stamina -= GetStaminaCost();
			if (Level < 3)
			{
				Player.pPhysics.bActed = true;
			}
			Player.pPhysics.Skeleton.PlaySpriterAnimation("blockhead/archer_roll");
			Player.PlaySound("leaves");
			Destination.AddActor(Player);
			Player.pPhysics.HurryWalk();
			Player.FireEvent("AfterArcherRoll");
			AdventureController.Controller.SelectDefaultMelee();
			return false;
		}
	}
}
