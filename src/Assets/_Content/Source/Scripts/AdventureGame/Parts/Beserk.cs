namespace QualeVel.Parts
{
	// Berserker potion: while it lasts, the damage the wearer deals is doubled.
	public class Beserk : Effect
	{
		public Beserk(int _Duration)
		{
			Duration = _Duration;
			Image = "AdventureUIAtlas1,icon_beserk";
		}

		public override void Register(Actor Object)
		{
			Object.RegisterEffectEvent(this, "BeforeDealDamage");
		}

		public override void Unregister(Actor Object)
		{
			Object.UnregisterEffectEvent(this, "BeforeDealDamage");
		}

		public override bool FireEvent(ActorEvent E)
		{
			if (E.ID == "BeforeDealDamage")
			{
				E.AddParameter("Damage", E.GetParameter<int>("Damage") * 2);
			}
			return true;
		}
	}
}
