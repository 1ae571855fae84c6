/*
 * An empty View subclass that adds nothing to the base View.
 */
using UnityEngine;

namespace QualeVel
{
	internal class ViewBlank : View
	{

	}
}
