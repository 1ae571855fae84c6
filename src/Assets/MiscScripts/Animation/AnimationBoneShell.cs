using System;
using UnityEngine;

// Carries a SpriterAnimationBone in a view: the bone's object hangs under the shell, so moving the shell moves the animation.
public class AnimationBoneShell : MonoBehaviour
{
	SpriterAnimationBone _Bone;
	public bool DoUpdate = true;

	public SpriterAnimationBone Bone
	{
		get
		{
			return _Bone;
		}
		set
		{
			_Bone = value;
			if (_Bone != null && _Bone.BoneObject != null)
			{
				_Bone.BoneObject.transform.parent = transform;
				_Bone.BoneObject.transform.localPosition = new Vector3(0, 0, 0);
			}
		}
	}

	void Update()
	{
		if (DoUpdate)
		{
			ForceUpate();
		}
	}

	public void ForceUpate()
	{
		if (_Bone != null)
		{
			_Bone.Update();
		}
	}
}
