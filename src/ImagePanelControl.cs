/*
 * Loads a named prefab from Resources and shows it as a bordered panel with a centred text label.
 * By default the panel is the size of the screen. Setup matches BorderControl: the camera is
 * assigned, a medium-font label is nested under the panel, and a self-resizing mesh collider is
 * added. The requested border size is then applied and read back into Width and Height. SetWidth
 * lets callers widen the panel later, for example to fit a label.
 */
using UnityEngine;

namespace QualeVel
{
	class ImagePanelControl : ViewControl
	{
		public GameObject Plate;
		public ImagePanelControl(string ImagePrefab, ViewControlAnchor _Anchor, Vector3 _Offset, string _Command)
			: this(ImagePrefab, _Anchor, _Offset, _Command, Screen.width, Screen.height)
		{
		}
		public ImagePanelControl(string ImagePrefab, ViewControlAnchor _Anchor, Vector3 _Offset, string _Command, float _Width, float _Height)
		{
			// The path is "Prefabs/" plus the name, so "GenericDialog" loads
			// "Prefabs/GenericDialog".
			GameObject Plate = (GameObject)Resources.Load("Prefabs/"+ImagePrefab);
			
			Anchor = _Anchor;
			AddElement("Image", GameObject.Instantiate(Plate));
			
			// The field holds the instantiated copy. The loaded prefab asset is kept only in a
			// local variable.
			this.Plate = Elements["Image"];
			// The instance is named after the command string, which identifies this object among
			// collidable objects.
			this.Elements["Image"].name = _Command;
			
			Offset = _Offset;
			
			Width = _Width;
			Height = _Height;
			
			Elements["Image"].GetComponent<exPlane>().renderCamera = ViewManager.Manager.Camera.GetComponent<Camera>();
			Elements["Image"].transform.localPosition = new Vector3(0,0,1);
			
			AddElement("Text", AssetManager.MediumFontInstance);
			Elements["Text"].GetComponent<exSpriteFont>().anchor = exPlane.Anchor.MidCenter;
			Elements["Text"].GetComponent<exSpriteFont>().text = string.Empty;
			Elements["Text"].transform.parent = Elements["Image"].transform;
			Elements["Text"].transform.localPosition = new Vector3(0,0,-20);

			Elements["Image"].GetComponent<exCollisionHelper>().autoResizeCollision = true;
			Elements["Image"].GetComponent<exCollisionHelper>().autoLength = true;
			Elements["Image"].GetComponent<exCollisionHelper>().AddMeshCollider();
			
			Elements["Image"].GetComponent<exSpriteBorder>().ForceUpdateMesh(Elements["Image"].GetComponent<MeshCollider>().sharedMesh );
			Elements["Image"].GetComponent<exCollisionHelper>().UpdateCollider();
			
			Elements["Image"].GetComponent<exSpriteBorder>().width = _Width;
			Elements["Image"].GetComponent<exSpriteBorder>().height = _Height;
			
			// Width and Height come back from the border component, so they match the size the
			// sprite actually took.
			Width = Elements["Image"].GetComponent<exSpriteBorder>().width;
			Height = Elements["Image"].GetComponent<exSpriteBorder>().height;
		}
		/// <summary>
		/// Updates the collider, then sets the border width and the control's Width to w.
		/// </summary>
		public void SetWidth(float w)
		{
			Elements["Image"].GetComponent<exCollisionHelper>().UpdateCollider();
			Elements["Image"].GetComponent<exSpriteBorder>().width = w;
			Width = w;
		}
	}
}
