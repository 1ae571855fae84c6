/*
 * Shows a Spriter animation as a control: the constructor builds a bone from the named animation
 * with an optional image remap and white tint, wraps its shell as the "ButtonFace" element and
 * turns off the shell's own updating. Update then moves the shell to the control's Position and
 * forces an update every frame. Disable either destroys the element and drops the bone or only
 * hides the bone, depending on DestroyOnDisable.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QualeVel
{
    class ViewAnimation : ViewControl
    {
        SpriterAnimationBone Bone;

        public bool DestroyOnDisable = true;
        public string Command;

        public ViewAnimation( string Animation, System.Collections.Generic.Dictionary<string, SpriterAnimationBone.ImageRemapEntry> ImageRemap, ViewControlAnchor _Anchor, Vector3 _Offset, bool _DestroyOnDisable = true)
        {
            DestroyOnDisable = _DestroyOnDisable;

            Bone = SpriterAnimationManager.GetAnimation(Animation).CreateBone(ImageRemap, new Color(1, 1, 1, 1));
            Command = "ViewAnimation:" + Animation;

            Anchor = _Anchor;

            AddElement("ButtonFace", Bone.GetShell(false, 0, 0, new Vector3(), string.Empty ));
            Elements["ButtonFace"].name = "ViewAnimationElement: "+Animation;
            // Self-update is off because Update drives the shell with ForceUpate after positioning
            // it.
            Elements["ButtonFace"].GetComponent<AnimationBoneShell>().DoUpdate = false;

            Offset = _Offset;

            SetNoTween();
        }

        public override void OnEnabled()
        {
            if (Bone == null)
            {
                Debug.Log("Bone's null");
                return;
            }
            Bone.Visible = true;
        }

        public override void Disable()
        {
            if (DestroyOnDisable)
            {                
                // Once destroyed, Bone is null, so Update and OnEnabled return early from then on.
                GameObject.Destroy(Elements["ButtonFace"]);
                Elements.Clear();
                Bone = null;
            }
            else
            {
                Bone.Visible = false;
            }
        }

        public override void Update()
        {
            if (Bone == null)
            {
                return;
            }

            Elements["ButtonFace"].GetComponent<AnimationBoneShell>().transform.position = Position;
            Elements["ButtonFace"].GetComponent<AnimationBoneShell>().ForceUpate();
        }
    }
}
