using UnityEngine;

namespace QualeVel
{
    class ViewGenericButton : ViewControl
    {
        string Command;
        public string Hotkey = string.Empty;
        public bool bShowHotkey; 
                   
        public ViewGenericButton( string Text, GameObject BorderInstance, int _Width, int _Height, ViewControlAnchor _Anchor, Vector3 _Offset, string _Command, string _Key = "", bool _bShowHotkey = true ) {
            Command = _Command;
            SelectedCommand = _Command;
            bShowHotkey = _bShowHotkey;
            Hotkey = _Key;

            Anchor = _Anchor;
            AddElement("ButtonFace", BorderInstance);
            Elements["ButtonFace"].name = _Command;
            Width = _Width;
            Height = _Height;
            Offset = _Offset;

            Elements["ButtonFace"].GetComponent<exSpriteBorder>().renderCamera = ViewManager.Manager.Camera.GetComponent<Camera>();
            Elements["ButtonFace"].GetComponent<exSpriteBorder>().width = _Width;
            Elements["ButtonFace"].GetComponent<exSpriteBorder>().height = _Height;
            Elements["ButtonFace"].GetComponent<exCollisionHelper>().autoResizeCollision = true;
            Elements["ButtonFace"].GetComponent<exCollisionHelper>().AddBoxCollider();
            Elements["ButtonFace"].GetComponent<exCollisionHelper>().UpdateCollider();

            AddElement("Text", AssetManager.SmallFontInstance);
            Elements["Text"].transform.parent = Elements["ButtonFace"].transform;
            Elements["Text"].transform.localPosition = new Vector3(0, 0, -1);
            Elements["Text"].transform.localScale = new Vector3( 1.15f,1.15f,-1);
            Elements["Text"].GetComponent<exSpriteFont>().text = Text;
        }

        public ViewGenericButton( string Text, int _Width, int _Height, ViewControlAnchor _Anchor, Vector3 _Offset, string _Command, string _Hotkey = "", bool _bShowHotkey = true ) {
            Command = _Command;
            SelectedCommand = _Command;
            bShowHotkey = _bShowHotkey;
            Hotkey = _Hotkey;

            Anchor = _Anchor;
            AddElement("ButtonFace", AssetManager.GenericButtonInstance);
            Elements["ButtonFace"].name = _Command;
            Width = _Width;
            Height = _Height;
            Offset = _Offset;

            Elements["ButtonFace"].GetComponent<exSpriteBorder>().renderCamera = ViewManager.Manager.Camera.GetComponent<Camera>();
            Elements["ButtonFace"].GetComponent<exSpriteBorder>().width = _Width;
            Elements["ButtonFace"].GetComponent<exSpriteBorder>().height = _Height;
            Elements["ButtonFace"].GetComponent<exCollisionHelper>().autoResizeCollision = true;
            Elements["ButtonFace"].GetComponent<exCollisionHelper>().AddBoxCollider();
            Elements["ButtonFace"].GetComponent<exCollisionHelper>().UpdateCollider();

            HighlightOffset = new Vector3( -20 , 0 , -1 );

            AddElement("Text", AssetManager.SmallFontInstance);
            Elements["Text"].transform.parent = Elements["ButtonFace"].transform;

            Elements["Text"].transform.localPosition = new Vector3(0, 2, -1);

            if( Rules.IsSmallFormFactor() ) {
                Elements["Text"].transform.localScale = new Vector3( 1.5f, 1.5f,-1);
            }
            else {
                Elements["Text"].transform.localScale = new Vector3( 1.15f, 1.15f,-1);
            }



            Elements["Text"].GetComponent<exSpriteFont>().text = Text;
        }

        public string Text
        {
            set
            {
                Elements["Text"].GetComponent<exSpriteFont>().text = value;
            }
        }

        public exSpriteFont Font {
            get {
                return Elements["Text"].GetComponent<exSpriteFont>();
            }
        }

        public static string KeycodeToString( KeyCode K ) {
            if( K == KeyCode.Alpha0 )
                return "0";
            if( K == KeyCode.Alpha1 )
                return "1";
            if( K == KeyCode.Alpha2 )
                return "2";
            if( K == KeyCode.Alpha3 )
                return "3";
            if( K == KeyCode.Alpha4 )
                return "4";
            if( K == KeyCode.Alpha5 )
                return "5";
            if( K == KeyCode.Alpha6 )
                return "6";
            if( K == KeyCode.Alpha7 )
                return "7";
            if( K == KeyCode.Alpha8 )
                return "8";
            if( K == KeyCode.Alpha9 )
                return "9";
            if( K == KeyCode.Plus || K == KeyCode.KeypadPlus )
                return "+";
            if( K == KeyCode.Space )
                return "space";
            if( K == KeyCode.W )
                return "W";
            if( K == KeyCode.A )
                return "A";
            if( K == KeyCode.D )
                return "D";
            if( K == KeyCode.S)
                return "S";
            if( K == KeyCode.Q )
                return "Q";
            if( K == KeyCode.Z )
                return "Z";
            if( K == KeyCode.X)
                return "X";
            if( K == KeyCode.C )
                return "C";
            if( K == KeyCode.V)
                return "V";
    
            return "?";
        }

        public override void Layout() {
#if UNITY_IPHONE || UNITY_ANDROID
            bool bShow = false;
            bShow = false;
#else
            bool bShow = true;
            bShow = false;
#endif 
            if( Hotkey != string.Empty && bShowHotkey && ( ViewDungeon.CompassSize == 3 || bShow) ) {
                if( !HasChild( "KeyTab" ) ) {

                    string controllericon = InputManager.GetControllerSpriteForInput( Hotkey );
                    if( controllericon != null ) {
                        AddChild( "KeyTab", new ViewImage(controllericon, ViewControlAnchor.TopCenter, new Vector3( 0, 40, -1 ), 0.65f ) );
                    }
                    else {
                        AddChild( "KeyTab", new ImagePanelControl( "HotkeyBorderPrefab", ViewControlAnchor.TopCenter, new Vector3( 0, 19, -1 ), "___hotkeyplate", 34, 34 ) );
                        ( this["KeyTab"] ).AddChild( "Text", new ViewLabel( InputManager.GetKeyText( Hotkey ), ViewLabelSize.Tiny, ViewControlAnchor.MidCenter, new Vector3( 0, 0, -1 ) ) );
                        float TextWidth = (( this["KeyTab"]["Text"] ) as ViewLabel ).Width;
                        if( TextWidth > this["KeyTab"].Width ) {
                            (( this["KeyTab"] ) as ImagePanelControl).SetWidth( TextWidth + 16 );
                        }
                    }
                }
            }
            else {
                if( HasChild( "KeyTab" ) ) {
                    DestroyControl( "KeyTab" );
                }
            }
            base.Layout();
        }

        public override void Highlight( bool bEnable, bool bDoSounds = true  ) {
            if( !Elements.ContainsKey( "ButtonFace" ) ) {
                return;
            }
            if( bEnable ) {
                SpriteManager.Instance.SetSpriteBorder( Elements["ButtonFace"], "BaseAtlas1", "genericbutton_highlight" );
            }
            else {
                SpriteManager.Instance.SetSpriteBorder( Elements["ButtonFace"], "BaseAtlas1", "genericbutton" );
            }
            if( bEnable ) {
                if( bDoSounds ) {
                    SoundManager.PlaySound( "blip_click" );
                }
            }
        }

        public exSpriteBorder Face {
            get {
                return Elements["ButtonFace"].GetComponent<exSpriteBorder>();
            }
        }

        public override void AnyKeyDown() {
            return;
        }

        public override void Update() {
            if( Hotkey != string.Empty ) {
                string[] keys = Hotkey.Split(',' );
                foreach ( string key in keys )
                {
                    if (!string.IsNullOrEmpty(key) && InputManager.GetInputDown(key) )
                    {
                        ViewManager.Manager.FireCommand(Command.Replace("Command-", string.Empty).Replace("TapCommand{nopunch}-", string.Empty));
                        return;
                    }                
                }
            }
            base.Update();
            }
    }
}
