/*
 * A single sprite as a layout control, held as the "ButtonFace" element, with Width and Height set
 * to the sprite's size times a scale. The first constructor centres the sprite and scales through
 * ppfScale; the second takes an explicit anchor, scales the transform, and can make the sprite
 * collidable or give it a custom command. DestroyElements releases reusable sprites to
 * SpriteManager and destroys the rest, matching how they were created.
 */
using UnityEngine;

namespace QualeVel
{
    class ViewImage : ViewControl
    {
        public string _Image;
        public string Command;
        /// <summary>
        /// Records which creation path was used so DestroyElements releases or destroys the sprite
        /// to match.
        /// </summary>
        public bool _breusable;
        public ViewImage( string Sprite, ViewControlAnchor _Anchor, Vector3 _Offset, float Scale = 1.0f, bool bReusable = false )
        {
            // The command is "ViewImage:" plus the sprite name.
            Command = "ViewImage:" + Sprite;
            _breusable = bReusable;
            Anchor = _Anchor;
            _Image = Sprite;
            if( bReusable ) {
                AddElement("ButtonFace", SpriteManager.Instance.CreateReusableSprite(Sprite));
            }            
            else {
                AddElement("ButtonFace", SpriteManager.Instance.CreateSprite(Sprite));
            }
            Elements["ButtonFace"].name = "ViewImageFace: " + Sprite;            
            Elements["ButtonFace"].GetComponent<exSprite>().anchor = exPlane.Anchor.MidCenter;
            // Control size is the sprite size times Scale: a 64x32 sprite at 0.5 gives 32x16.
            Width = Elements["ButtonFace"].GetComponent<exSprite>().width * Scale;
            Height = Elements["ButtonFace"].GetComponent<exSprite>().height * Scale;
            Elements["ButtonFace"].GetComponent<exSprite>().ppfScale = new Vector2(Scale,Scale);
            Offset = _Offset;
        }

        public ViewImage( string Sprite, exPlane.Anchor ImageAnchor, ViewControlAnchor _Anchor, Vector3 _Offset, bool bResuable = false, float Scale = 1.0f, string _Command = null, bool Collideable = false ) {
            Command = _Command;

            // A null _Command falls back to "ViewImage:" plus the sprite name.
            if( _Command == null ) {
                Command = "ViewImage:" + Sprite;
            }

            _breusable = bResuable;
            Anchor = _Anchor;
            _Image = Sprite;
            // The reusable path takes precedence; when bResuable is true, Collideable is ignored.
            if( bResuable ) {
                AddElement( "ButtonFace", SpriteManager.Instance.CreateReusableSprite( Sprite ) );
            }
            else if( Collideable ) {
                AddElement( "ButtonFace", SpriteManager.Instance.CreateCollidableSprite( Sprite, exPlane.Anchor.MidCenter ) );
            }
            else {
                AddElement( "ButtonFace", SpriteManager.Instance.CreateSprite( Sprite ) );
            }
            Elements["ButtonFace"].name = Command;
            Elements["ButtonFace"].GetComponent<exSprite>().anchor = ImageAnchor;

            // Scale goes on the transform here, not on ppfScale, with z left at 1.
            Elements["ButtonFace"].transform.localScale = new Vector3(Scale,Scale,1);
            Width = Elements["ButtonFace"].GetComponent<exSprite>().width * Scale;
            Height = Elements["ButtonFace"].GetComponent<exSprite>().height * Scale;
            Offset = _Offset;
        }

        public override void DestroyElements () {
            // Reusable sprites go back to SpriteManager; any other sprite is destroyed.
            if( _breusable ) {
                SpriteManager.ReleaseSprite( Elements["ButtonFace"] );
            }
            else {
                GameObject.Destroy( Elements["ButtonFace"] );
            }        
        }

        /// <summary>
        /// Sprite and control size are set directly, with no scale factor.
        /// </summary>
        public void SetSize( float x, float y ) {
            Elements["ButtonFace"].GetComponent<exSprite>().width = x;
            Elements["ButtonFace"].GetComponent<exSprite>().height = y;
            this.Width = x;
            this.Height = y;
        }

        public void SetScale( float x, float y ) {
            Elements["ButtonFace"].GetComponent<exSprite>().ppfScale = new Vector2(x,y);
            // Control size becomes the sprite's width and height times each axis factor.
            Width = Elements["ButtonFace"].GetComponent<exSprite>().width * x;
            Height = Elements["ButtonFace"].GetComponent<exSprite>().height * y;
        }

        public exSprite Sprite {
            get {
                return Elements["ButtonFace"].GetComponent<exSprite>();
            }
        }

        public string Image
        {
            get { return _Image; }
            set
            { 
                _Image = value;  
                SpriteManager.Instance.SetSprite( Elements["ButtonFace"], value );
                // Width and Height take the new sprite's unscaled width and height.
                Width = Elements["ButtonFace"].GetComponent<exSprite>().width;
                Height = Elements["ButtonFace"].GetComponent<exSprite>().height;
            }
        }

        /// <summary>
        /// Changes the sprite but keeps the current Width and Height.
        /// </summary>
        public void SetImageNoSize( string Img ) {
            _Image = Img;  
            SpriteManager.Instance.SetSprite( Elements["ButtonFace"], Img );
        }
    }
}
