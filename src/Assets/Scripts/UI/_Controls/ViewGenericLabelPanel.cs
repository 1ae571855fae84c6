/*
 * A labelled panel with no command: a building backplate border with a box collider, first sized
 * to the requested width and height and holding small-font text, whose final size is read back
 * from the border's bounding rect.
 */
using UnityEngine;

namespace QualeVel
{
    class ViewGenericLabelPanel : ViewControl
    {
        /// <summary>
        /// Set to an empty string in the constructor; the panel carries no command.
        /// </summary>
        string Command;        

        public ViewGenericLabelPanel( string Text, int _Width, int _Height, ViewControlAnchor _Anchor, Vector3 _Offset)
        {
            Command = string.Empty;

            Anchor = _Anchor;
            AddElement("ButtonFace", AssetManager.BuildingBackplateInstance);
            // The GameObject name is "LabelPanel: " plus the initial text; later Text changes do
            // not rename it.
            Elements["ButtonFace"].name="LabelPanel: " + Text;
            Width = _Width;
            Height = _Height;
            Offset = _Offset;

            // The border renders through the view manager camera's Camera component, and its
            // collider resizes with it.
            Elements["ButtonFace"].GetComponent<exSpriteBorder>().renderCamera = ViewManager.Manager.Camera.GetComponent<Camera>();
            Elements["ButtonFace"].GetComponent<exSpriteBorder>().width = _Width;
            Elements["ButtonFace"].GetComponent<exSpriteBorder>().height = _Height;
            Elements["ButtonFace"].GetComponent<exCollisionHelper>().autoResizeCollision = true;
            Elements["ButtonFace"].GetComponent<exCollisionHelper>().AddBoxCollider();
            Elements["ButtonFace"].GetComponent<exCollisionHelper>().UpdateCollider();
            
            AddElement("Text", AssetManager.SmallFontInstance);           
            Elements["Text"].transform.parent = Elements["ButtonFace"].transform;
            Elements["Text"].transform.localPosition = new Vector3(0, 0, -1);            
            Elements["Text"].GetComponent<exSpriteFont>().text = Text;

            // The final size comes from the border's bounding rect after setup, replacing the
            // requested _Width and _Height.
            Width = Elements["ButtonFace"].GetComponent<exSpriteBorder>().boundingRect.width;
            Height = Elements["ButtonFace"].GetComponent<exSpriteBorder>().boundingRect.height;
        }

        /// <summary>
        /// Write-only; replaces the label text without resizing the panel.
        /// </summary>
        public string Text
        {
            set
            {
                Elements["Text"].GetComponent<exSpriteFont>().text = value;
            }
        }
    }
}
