using System.Collections.Generic;
using UnityEngine;

namespace QualeVel
{
	// Shows one PieMenu at a time as a ring of icons named "TapCommand-<command>" around the menu's position.
	// An icon is picked by a tap on it or by its item's input; the menu closes and OnCommand fires the item's command.
	public class PieMenuManager : MonoBehaviour
	{
		public const float IconSize = 64.0f;

		static PieMenuManager _Instance;

		public event _OnCommand OnCommand;
		public bool bActive;

		PieMenu Menu;
		readonly List<PieMenuItem> ShownItems = new List<PieMenuItem>();
		readonly List<GameObject> Icons = new List<GameObject>();

		public static PieMenuManager Instance
		{
			get
			{
				if (_Instance == null)
				{
					_Instance = new GameObject("PieMenuManager").AddComponent<PieMenuManager>();
				}
				return _Instance;
			}
		}

		public bool ShowingMenu()
		{
			return bActive;
		}

		public void CloseAll()
		{
			foreach (GameObject Icon in Icons)
			{
				if (Icon != null)
				{
					Destroy(Icon);
				}
			}
			Icons.Clear();
			ShownItems.Clear();
			Menu = null;
			bActive = false;
		}

		// The icons go round a circle starting at the top, clockwise, each one icon plus spacing from the next.
		public void Show(PieMenu _Menu)
		{
			CloseAll();
			if (_Menu == null || _Menu.menuItems == null || _Menu.menuItems.Length == 0)
			{
				return;
			}
			Menu = _Menu;
			int Count = _Menu.menuItems.Length;
			float Step = IconSize + _Menu.spacing;
			float Radius = Mathf.Max(Step, Count * Step / (2.0f * Mathf.PI));
			Vector3 Centre = _Menu.transform.position;

			for (int i = 0; i < Count; i++)
			{
				PieMenuItem Item = _Menu.menuItems[i];
				float Angle = (90.0f - 360.0f * i / Count) * Mathf.Deg2Rad;

				GameObject Icon = new GameObject("TapCommand-" + Item.command);
				Icon.transform.position = Centre + new Vector3(Mathf.Cos(Angle) * Radius, Mathf.Sin(Angle) * Radius, 0);
				Icon.AddComponent<MeshFilter>();
				Icon.AddComponent<MeshRenderer>().material.mainTexture = Item.icon;
				exSprite Sprite = Icon.AddComponent<exSprite>();
				Sprite.customSize = true;
				Sprite.width = Item.icon != null ? Item.icon.width : IconSize;
				Sprite.height = Item.icon != null ? Item.icon.height : IconSize;
				Icon.AddComponent<exCollisionHelper>().AddBoxCollider();

				Icons.Add(Icon);
				ShownItems.Add(Item);
			}
			bActive = true;
		}

		void Update()
		{
			if (!bActive)
			{
				return;
			}
			if (Menu == null)
			{
				CloseAll();
				return;
			}

			foreach (PieMenuItem Item in ShownItems)
			{
				if (!string.IsNullOrEmpty(Item.Input) && InputManager.GetInputDown(Item.Input))
				{
					Pick(Item);
					return;
				}
			}

			if (Input.GetMouseButtonDown(0))
			{
				GameObject CameraObject = GameObject.Find("Main Camera") ?? GameObject.Find("_UICamera");
				Vector3 Point = CameraObject.GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition);
				foreach (RaycastHit Hit in Physics.RaycastAll(new Vector3(Point.x, Point.y, -10000), new Vector3(0, 0, 1)))
				{
					int Index = Icons.IndexOf(Hit.collider.gameObject);
					if (Index >= 0)
					{
						// The tap that follows this press belongs to the menu.
						FingerGestures.SkipNextTap();
						Pick(ShownItems[Index]);
						return;
					}
				}
			}
		}

		void Pick(PieMenuItem _Item)
		{
			CloseAll();
			if (OnCommand != null)
			{
				OnCommand(_Item.command);
			}
		}
	}
}
