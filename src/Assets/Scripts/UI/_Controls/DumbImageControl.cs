/*
 * Wraps one DumbSprite as a control whose Width and Height follow the loaded image; the Image
 * setter swaps the picture in the same component and reads the new size back.
 */
using UnityEngine;

namespace QualeVel
{
    class DumbImageControl : ViewControl
    {
        public string _Image;
        public string Command;

        public DumbImageControl( string Sprite, ViewControlAnchor _Anchor, Vector3 _Offset )
        {            
            // Command is fixed from the sprite given here and does not change when Image is set
            // later.
            Command = "ViewImage:" + Sprite;

            Anchor = _Anchor;
            _Image = Sprite;
            AddElement("ButtonFace", SpriteManager.Instance.CreateDumbSprite(Sprite));            
            Width = Elements["ButtonFace"].GetComponent<DumbSprite>().Width;
            Height = Elements["ButtonFace"].GetComponent<DumbSprite>().Height;
            Offset = _Offset;
        }
        public string Image
        {
            get { return _Image; }
            set
            {
                // Assigning the current name does nothing, so the sprite is not disposed and
                // reloaded.
                if (_Image == value)
                {
                    return;
                }
                // The current image is disposed before the new one loads into the same DumbSprite.
                Elements["ButtonFace"].GetComponent<DumbSprite>().Dispose();
                Elements["ButtonFace"].GetComponent<DumbSprite>().LoadImage(value);
                _Image = value;
                Width = Elements["ButtonFace"].GetComponent<DumbSprite>().Width;
                Height = Elements["ButtonFace"].GetComponent<DumbSprite>().Height;
            }
        }
    }
}
