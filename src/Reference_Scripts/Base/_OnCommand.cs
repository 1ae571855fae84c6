/*
 * Callback taking one command string; PieMenuManager raises its OnCommand with it.
 */
namespace QualeVel
{
	public delegate void _OnCommand(string Command);
}
