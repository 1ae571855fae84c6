using Parts;
using UnityEngine;
using Parts.Message;
using Parts.Types;

namespace QualeVel
{
	internal class ViewBlank : View
	{

	}
}
