// Stand-in for the Unity engine's Camera (stubs/UnityEngine): orthographic screen/world maths on a 1024 x 768 screen; nothing is drawn.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 384;
		public Color backgroundColor { get; set; }

		public static Camera main
		{
			get
			{
				foreach (GameObject Go in EngineHost.Objects)
				{
					Camera c = Go.GetComponent<Camera>();
					if (c != null && Go.tag == "MainCamera" && Go.activeInHierarchy)
					{
						return c;
					}
				}
				return null;
			}
		}

		float UnitsPerPixel
		{
			get { return orthographicSize / (Screen.height / 2f); }
		}

		/// <summary>
		/// Works as an unrotated orthographic camera, whereas Unity also applies rotation and
		/// perspective.
		/// </summary>
		public Vector3 ScreenToWorldPoint(Vector3 _Screen)
		{
			Vector3 p = transform.position;
			return new Vector3(p.x + (_Screen.x - Screen.width / 2f) * UnitsPerPixel, p.y + (_Screen.y - Screen.height / 2f) * UnitsPerPixel, p.z + _Screen.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 _World)
		{
			Vector3 p = transform.position;
			return new Vector3((_World.x - p.x) / UnitsPerPixel + Screen.width / 2f, (_World.y - p.y) / UnitsPerPixel + Screen.height / 2f, _World.z - p.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 _Viewport)
		{
			return ScreenToWorldPoint(new Vector3(_Viewport.x * Screen.width, _Viewport.y * Screen.height, _Viewport.z));
		}
	}
}
