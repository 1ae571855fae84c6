using System;

namespace QualeVel.Parts
{
	// Marks the way down: ActorPhysics sets AdventureController.bLoadNextMap when the player steps onto it.
	public class Stairs : IPart
	{
	}
}
