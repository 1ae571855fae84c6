namespace QualeVel.Effects
{
	// While it lasts, monsters' brains ignore the player (Brain checks HasEffect("Hidden")).
	public class Hidden : Effect
	{
		public Hidden(int _Duration)
		{
			Duration = _Duration;
			Image = "AdventureUIAtlas1,icon_hidden";
		}
	}
}
