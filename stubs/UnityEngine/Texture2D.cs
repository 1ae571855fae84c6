// Stand-in for the Unity engine's Texture2D (stubs/UnityEngine): only the members the game calls.
namespace UnityEngine
{
	public class Texture2D : Texture
	{
		private Color[] _Pixels;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			_Pixels = new Color[width > 0 && height > 0 ? width * height : 0];
		}

		// Points outside the texture are ignored.
		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && x < width && y >= 0 && y < height)
			{
				_Pixels[y * width + x] = color;
			}
		}

		// Nothing is uploaded anywhere: the pixels are already stored.
		public void Apply()
		{
		}
	}
}
