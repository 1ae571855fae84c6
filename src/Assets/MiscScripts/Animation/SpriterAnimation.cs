/*
 * Holds one Spriter animation's key data and pools the SpriterAnimationBone objects that play it.
 * CreateBone reuses the most recently released bone whose objects all still exist. Otherwise it
 * builds a new bone with a sprite child for every object slot any mainline key uses. Either way it
 * resets every per-use field, and ReleaseBone only puts a bone back in the pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpriterAnimation
{
	public string ID;
	public int Length;
	public bool Looping;
	public bool LoopTween;
	public bool AnimateAsLooping;

	public List<SpriterMainlineKey> MainlineKeys = new List<SpriterMainlineKey>();
	public Dictionary<int, SpriterTimeline> Timelines = new Dictionary<int, SpriterTimeline>();

	/// <summary>
	/// The pool works as a stack: the last released bone is reused first.
	/// </summary>
	List<SpriterAnimationBone> FreeBones = new List<SpriterAnimationBone>();

	public SpriterAnimationBone CreateBone(Dictionary<string, SpriterAnimationBone.ImageRemapEntry> _ImageRemap, Color _ColorRemap)
	{
		SpriterAnimationBone Bone = TakeFreeBone();
		if (Bone == null)
		{
			Bone = NewBone();
		}

		// A pooled bone still carries its last owner's remap, callbacks, speed and flip, so all of
		// them are reset here.
		Bone.ParentObject = null;
		Bone.OnComplete = null;
		Bone.ImageRemap = _ImageRemap;
		Bone.ColorRemap = _ColorRemap;
		Bone.BaseScale = 1.0f;
		Bone.Speed = 1.0f;
		Bone.bStopped = false;
		Bone.bForceLoop = false;
		Bone.bFlipped = false;
		Bone.BoneObject.transform.rotation = Quaternion.identity;
		Bone.BoneObject.transform.localScale = new Vector3(1, 1, 1);

		// Showing a released bone again runs an Update; the delay holds it back until the frame state is reset.
		Bone.Delay = 1.0f;
		Bone.Visible = true;
		Bone.Delay = 0.0f;
		Bone.CurrentFrame = -1;
		Bone.FrameTime = 0.0f;
		Bone.Accumulator = 1.0f;
		Bone.accumulatedDeltaCompensation = 0.0f;
		Bone.n = 0;
		Bone.UpdateColor();
		return Bone;
	}

	public void ReleaseBone(SpriterAnimationBone _Bone)
	{
		// Duplicates are refused so one bone cannot be handed out twice, and a bone without its
		// BoneObject is not kept.
		if (_Bone.BoneObject != null && !FreeBones.Contains(_Bone))
		{
			FreeBones.Add(_Bone);
		}
	}

	SpriterAnimationBone TakeFreeBone()
	{
		while (FreeBones.Count > 0)
		{
			SpriterAnimationBone Bone = FreeBones[FreeBones.Count - 1];
			FreeBones.RemoveAt(FreeBones.Count - 1);
			// Bones with a destroyed child object are dropped, and the search goes on.
			if (Bone.BoneObject != null && !Bone.Objects.Exists(o => o == null))
			{
				return Bone;
			}
		}
		return null;
	}

	SpriterAnimationBone NewBone()
	{
		SpriterAnimationBone Bone = new SpriterAnimationBone();
		Bone.Animation = this;
		Bone.BoneObject.name = "SpriterAnimationBone: " + ID;

		int ObjectCount = 0;
		foreach (SpriterMainlineKey Key in MainlineKeys)
		{
			foreach (int Index in Key.ObjectRefs.Keys)
			{
				// The slot count is the largest object index plus one: refs to 0 and 2 give three
				// children, and slot 1 gets the placeholder sprite from FirstSprite.
				ObjectCount = Math.Max(ObjectCount, Index + 1);
			}
		}

		Bone.Objects = new List<GameObject>();
		Bone.ObjectNextKey = new int[ObjectCount];
		Bone.ImageSizeRatio = new Vector2[ObjectCount];
		for (int i = 0; i < ObjectCount; i++)
		{
			GameObject Child = SpriteManager.Instance.CreateSprite(FirstSprite(i), exPlane.Anchor.BotCenter);
			Child.transform.parent = Bone.BoneObject.transform;
			Child.transform.localPosition = new Vector3(0, 0, 0);
			Bone.Objects.Add(Child);
			Bone.ImageSizeRatio[i] = new Vector2(1, 1);
		}
		return Bone;
	}

	string FirstSprite(int _Object)
	{
		foreach (SpriterMainlineKey Key in MainlineKeys)
		{
			SpriterObjectRef Ref;
			if (Key.ObjectRefs.TryGetValue(_Object, out Ref) && Timelines.ContainsKey(Ref.Timeline) && Timelines[Ref.Timeline].Keys.ContainsKey(Ref.Key))
			{
				// The first key that resolves gives the slot its starting sprite.
				return Timelines[Ref.Timeline].Keys[Ref.Key].Objects[0].File.SpriterManagerID;
			}
		}
		return SpriterAnimationManager.PlaceholderSprite;
	}
}
