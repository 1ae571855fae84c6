namespace QualeVel.Particles
{
	/// <summary>
	/// Selects the motion rule ParticleManager._Update applies each frame.
	/// </summary>
	public enum ParticleType
	{
		Projectile,
		FreeSpliner,
		Spliner,
		SplinerUnhinged,
		Graviton,
		Gore
	}
}
