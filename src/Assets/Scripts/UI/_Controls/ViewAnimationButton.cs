/*
 * A clickable Spriter-animated button: the bone is scaled by _Scale, its shell is given the width,
 * height and command, and an optional text label is parented to the bone's first object. OnShow,
 * OnHide and OnEnabled toggle the bone's visibility. Update moves the shell to the control's
 * Position and force-updates it each frame while a bone exists.
 */
using UnityEngine;

namespace QualeVel
{
    class ViewAnimationButton : ViewControl
    {
        SpriterAnimationBone Bone;

        public bool DestroyOnDisable = true;

        public string Command;

        public float Scale = 1;

        public ViewAnimationButton(string Animation, ViewControlAnchor _Anchor, Vector3 _Offset, string Text, int Width, int Height, string _Command, float _Scale = 1 )
        {
            // The constructor sets this to false, overriding the field default, so Disable only
            // hides the bone unless the field is set to true afterward.
            DestroyOnDisable = false;

            Bone = SpriterAnimationManager.GetAnimation(Animation).CreateBone( null, new Color(1, 1, 1, 1));
            Bone.BaseScale = _Scale;

            Command = _Command;

            Scale = _Scale;

            Anchor = _Anchor;
            
            AddElement("ButtonFace", Bone.GetShell(true, Width, Height, new Vector3(0, 0, 0), Command), true);
            // The element's GameObject is named after the command string.
            Elements["ButtonFace"].name = Command;
            Elements["ButtonFace"].GetComponent<AnimationBoneShell>().DoUpdate = false;
            
            // A null Text skips the label entirely.
            if (Text != null)
            {
                AddElement("ButtonText", AssetManager.MediumFontInstance);
                Elements["ButtonText"].GetComponent<exSpriteFont>().text = Text;                
                // Parenting to the bone's first object makes the label move with it; its local
                // position is (2 * 100 + 10, 85, -10) = (210, 85, -10).
                Elements["ButtonText"].transform.parent = Bone.Objects[0].transform;
                Elements["ButtonText"].transform.localPosition = new Vector3(2f * 100f + 10f, 85, -10);
            }

            Offset = _Offset;

            SetNoTween();
        }                

        public override void OnShow()
        {
            Bone.Visible = true;
        }

        public override void OnHide()
        {
            Bone.Visible = false;
        }

        public override void OnEnabled()
        {
            if( Bone == null ) {
                Debug.Log( "Bone's null" );
                return;
            }
            Bone.Visible = true;
        }

        public override void Disable()
        {
            if (DestroyOnDisable)
            {
                GameObject.Destroy(Elements["ButtonFace"]);
                Elements.Clear();
                Bone = null;
            }
            else
            {
                Bone.Visible = false;
            }
            // Unlike ViewAnimation, this Disable also runs the base handling after either branch.
            base.Disable();
        }

        public override void Update()
        {
            if( Bone == null ) {
                return;
            }

            Elements["ButtonFace"].GetComponent<AnimationBoneShell>().transform.position = Position;
            Elements["ButtonFace"].GetComponent<AnimationBoneShell>().ForceUpate();
        }
    }
}
