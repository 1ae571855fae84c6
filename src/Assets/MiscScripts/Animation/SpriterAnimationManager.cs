using System;
using System.Collections.Generic;
using UnityEngine;

public class SpriterAnimationManager
{
	public const int PlaceholderLength = 1000;
	public const string PlaceholderSprite = "BaseAtlas1,Blank";

	public static SpriterAnimationManager Instance;

	public Dictionary<string, SpriterAnimation> Animations = new Dictionary<string, SpriterAnimation>();

	public static void Init()
	{
		Instance = new SpriterAnimationManager();
	}

	public static void Shutdown()
	{
		Instance = null;
	}

	// There are no Spriter files: every animation is a blank placeholder built on first use, so a reload drops them.
	public void LoadAllAnimations()
	{
		Animations.Clear();
	}

	public static SpriterAnimation GetAnimation(string _ID)
	{
		if (Instance == null)
		{
			Init();
		}
		SpriterAnimation Animation;
		if (!Instance.Animations.TryGetValue(_ID, out Animation))
		{
			Animation = CreatePlaceholder(_ID);
			Instance.Animations.Add(_ID, Animation);
		}
		return Animation;
	}

	// One mainline key at 0 holding the root bone (timeline 0) and one sprite object (timeline 1), held still for PlaceholderLength ms.
	static SpriterAnimation CreatePlaceholder(string _ID)
	{
		SpriterAnimation Animation = new SpriterAnimation();
		Animation.ID = _ID;
		Animation.Length = PlaceholderLength;

		SpriterMainlineKey Key = new SpriterMainlineKey();
		Key.Time = 0;
		Key.BoneRefs.Add(new SpriterObjectRef(0, 0, -1, 0));
		Key.ObjectRefs.Add(0, new SpriterObjectRef(1, 0, -1, 0));
		Animation.MainlineKeys.Add(Key);

		SpriterTimeline BoneTimeline = new SpriterTimeline();
		SpriterKey BoneKey = new SpriterKey();
		BoneKey.Bones.Add(new SpriterBone());
		BoneTimeline.Keys.Add(0, BoneKey);
		Animation.Timelines.Add(0, BoneTimeline);

		SpriterTimeline ObjectTimeline = new SpriterTimeline();
		SpriterKey ObjectKey = new SpriterKey();
		SpriterObject Object = new SpriterObject();
		Object.File.SpriterManagerID = PlaceholderSprite;
		ObjectKey.Objects.Add(Object);
		ObjectTimeline.Keys.Add(0, ObjectKey);
		Animation.Timelines.Add(1, ObjectTimeline);

		return Animation;
	}
}
