// Stand-in for the Unity engine's LineRenderer (stubs/UnityEngine): only the members the game calls.
namespace UnityEngine
{
	// Plain data holder: the values are kept, nothing is drawn.
	public class LineRenderer : Renderer
	{
		private Vector3[] _Positions = new Vector3[0];

		internal Color StartColor { get; private set; }

		internal Color EndColor { get; private set; }

		internal float StartWidth { get; private set; }

		internal float EndWidth { get; private set; }

		public void SetColors(Color start, Color end)
		{
			StartColor = start;
			EndColor = end;
		}

		public void SetWidth(float start, float end)
		{
			StartWidth = start;
			EndWidth = end;
		}

		// Keeps the positions already set that still fit.
		public void SetVertexCount(int count)
		{
			Vector3[] Resized = new Vector3[count > 0 ? count : 0];
			for (int i = 0; i < Resized.Length && i < _Positions.Length; i++)
			{
				Resized[i] = _Positions[i];
			}
			_Positions = Resized;
		}

		// An index outside the vertex count is ignored.
		public void SetPosition(int index, Vector3 position)
		{
			if (index >= 0 && index < _Positions.Length)
			{
				_Positions[index] = position;
			}
		}
	}
}
