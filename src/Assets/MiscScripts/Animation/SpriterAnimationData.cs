/*
 * Plain data for a Spriter animation. Mainline keys say, for each time, which timeline key each
 * bone and object slot uses; timelines hold those keys by index, and keys carry the bone and
 * object transforms. SpriterAnimation reads these classes to build and fill its bones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpriterMainlineKey
{
	public int Time;
	public List<SpriterObjectRef> BoneRefs = new List<SpriterObjectRef>();
	/// <summary>
	/// Keyed by object slot; SpriterAnimation.NewBone creates one child per slot up to the largest
	/// key.
	/// </summary>
	public Dictionary<int, SpriterObjectRef> ObjectRefs = new Dictionary<int, SpriterObjectRef>();
}

public class SpriterTimeline
{
	public Dictionary<int, SpriterKey> Keys = new Dictionary<int, SpriterKey>();
}

public class SpriterKey
{
	public int Time;
	public List<SpriterBone> Bones = new List<SpriterBone>();
	public List<SpriterObject> Objects = new List<SpriterObject>();
}

public class SpriterObjectRef
{
	public int Timeline;
	public int Key;
	/// <summary>
	/// The placeholder animation passes -1 here for its root bone and for its object.
	/// </summary>
	public int Parent = -1;
	public int Z;
	public bool GhostRef;

	public SpriterObjectRef()
	{
	}

	public SpriterObjectRef(int _Timeline, int _Key, int _Parent, int _Z)
	{
		Timeline = _Timeline;
		Key = _Key;
		Parent = _Parent;
		Z = _Z;
	}
}

public class SpriterBone
{
	public Vector2 Position = new Vector2(0, 0);
	public Vector2 Scale = new Vector2(1, 1);
	public float Angle;
	public float Opacity = 1.0f;
}

public class SpriterFile
{
	public string SpriterManagerID;
}

public class SpriterObject
{
	public SpriterFile File = new SpriterFile();
	public Vector2 Position = new Vector2(0, 0);
	public Vector2 Scale = new Vector2(1, 1);
	public Vector2 PivotTimesSize = new Vector2(0, 0);
	public float PivotX;
	public float PivotY;
	public float Angle;
	public float Opacity = 1.0f;
}
