namespace QualeVel
{
	// Juke: slip aside to an empty space without using your turn.
	class ClassThiefAbilityJuke : BaseActivatedDirectionalAbility
	{
		public override string GetName()
		{
			return "Juke";
		}

		public override string GetID()
		{
			return "UA_T_Juk";
		}

		public override string GetCommand()
		{
			return "Juke";
		}

		public override string GetSprite()
		{
			return "FarmerAbilityAtlas,icon_skill_juke_highlight";
		}

		public override int GetStaminaCost()
		{
			if (Level >= 3)
			{
				return 0;
			}
			return 1;
		}

		public override string[] GetLevelTextLines()
		{
			return new string[] {
				"Step one space in a direction without using your turn.",
				"Step up to two spaces.",
				"Juking costs no stamina.",
			};
		}

		public override bool OnBeforeMove(string Dir)
		{
			if (Player.pPhysics.bActed || AdventureController.Controller.Stamina < GetStaminaCost())
			{
				return false;
			}
			int Steps = 1;
			if (Level >= 2)
			{
				Steps = 2;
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
			Destination.AddActor(Player);
			Player.pPhysics.HurryWalk();
			Player.PlaySound("leaves");
			AdventureController.Controller.SelectDefaultMelee();
			return false;
		}
	}
}
