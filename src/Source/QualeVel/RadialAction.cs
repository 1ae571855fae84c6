namespace QualeVel
{
	// An action a building part offers on "GetDecorateRadialActions"; Icon is the Resources path of its texture.
	public class RadialAction
	{
		public string Command;
		public string Input;
		public string Icon;

		public RadialAction(string _Command, string _Input, string _Icon)
		{
			Command = _Command;
			Input = _Input;
			Icon = _Icon;
		}
	}
}
