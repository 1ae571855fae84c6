using UnityEngine;

namespace QualeVel.Parts
{
	// Enthrall (ClassVampireAbilityEnthrall): the creature fights for the player until it wears off (Actor.SetHostile
	// removes the "Enthralled2" mark when it turns back).
	public class Enthralled : Effect
	{
		public Enthralled(int _Duration)
		{
			Duration = _Duration;
			Image = "AdventureUIAtlas1,icon_enthralled";
		}

		public override bool Apply(Actor Object)
		{
			Object.SetHostile(false);
			Object.pPhysics.Skeleton.AddNamedBone("Enthralled2", SpriteManager.Instance.CreateSprite(Image), true).Offset = new Vector3(0, 78, -100);
			return true;
		}

		public override void Remove(Actor Object)
		{
			if (!Object.Dead)
			{
				Object.SetHostile(true);
			}
		}
	}

	// While the player has it, hostile creatures hold still and don't attack (Brain).
	public class Enthralling : Effect
	{
		public Enthralling(int _Duration)
		{
			Duration = _Duration;
			Image = "AdventureUIAtlas1,icon_enthralling";
		}
	}
}
