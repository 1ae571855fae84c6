/*
 * Plays one instance of a keyframed skeletal animation on a GameObject. Each Update adds frame
 * time, runs at most once per UpdateRate, and moves to the next mainline frame once its key time
 * has passed. It then interpolates every bone between timeline keys and places each sprite in
 * Objects relative to its parent bone. AdvanceFrame moves between mainline frames: it handles
 * wrap-around, completion callbacks and events, picks the key each object slot interpolates toward
 * (ObjectNextKey), and swaps sprite images, optionally through ImageRemap. Per-slot size ratios in
 * ImageSizeRatio are divided back out of the sprite scale during Update. Release tears down the
 * update shell, fires any pending OnComplete, resets state and hands the bone back through
 * Animation.ReleaseBone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using QualeVel;

public class SpriterAnimationBone : Bone
{
	/// <summary>
	/// Parsed form of one image remap string. A leading "+" sets RescaleToOne. "atlas,sprite"
	/// splits into the two parts, and a bare name uses the "blockhead_animation" atlas. Example:
	/// "+chars,hat" gives RescaleToOne true, Atlas "chars", Sprite "hat".
	/// </summary>
	public class ImageRemapEntry
	{
		public bool RescaleToOne;
		public string Atlas;
		public string Sprite;
		
		public ImageRemapEntry(string Entry)
		{
			if (Entry.StartsWith("+"))
			{
				RescaleToOne = true;
				Entry = Entry.Substring(1);
			}
			if (Entry.Contains(","))
			{
				// Only the first two comma-separated parts are kept.
				string[] split = Entry.Split(new char[]{','});
				Atlas = split[0];
				Sprite = split[1];
			}
			else
			{
				Atlas = "blockhead_animation";
				Sprite = Entry;
			}
		}
		
		public string FullSpritePath{
			get{
				return Atlas + "," + Sprite;
			}
		}
	}
	
	public SpriterAnimation		Animation;
	public Actor				ParentObject;
	public List<GameObject>		Objects;
	/// <summary>
	/// Per object slot: the timeline key index Update interpolates toward, chosen by AdvanceFrame.
	/// Indexed like Objects.
	/// </summary>
	public int[]				ObjectNextKey;
	
	/// <summary>
	/// -1 means no mainline frame has been entered yet; the first AdvanceFrame moves it to 0.
	/// </summary>
	public int 					CurrentFrame = -1;
	/// <summary>
	/// Static, so the throttle interval is shared by every instance; in seconds.
	/// </summary>
	public static float			UpdateRate = 0.03f;
	
	public List<Vector2>		BonePositions;
	
	public System.Action 		OnComplete;
	
	public GameObject UpdateShell;
	
	public float FrameTime;
	public float accumulatedDeltaCompensation;
	
	public float Delay;
	public bool bStopped;
	
	public float				BaseScale = 1.0f;
	public float				Speed = 1.0f;
	
	/// <summary>
	/// Starts at 1.0, above the default UpdateRate, so the first Update passes the throttle at
	/// once.
	/// </summary>
	public float				Accumulator = 1.0f;
	/// <summary>
	/// Working pose for the current pass, one entry per bone ref. Grown in Update when a frame has
	/// more than 8 refs.
	/// </summary>
	SpriterBone[]				Bones = new SpriterBone[8];
	
	public Dictionary<string, ImageRemapEntry>	ImageRemap;
	
	public Color				_ColorRemap = Color.white;
	
	public bool 				bForceLoop;
	
	/// <summary>
	/// Per object slot: remapped sprite size divided by the original size, set in AdvanceFrame and
	/// divided out of the sprite scale in Update.
	/// </summary>
	public Vector2[] ImageSizeRatio;
	
	public int n;
	public SpriterAnimationBone()
	{
		BoneObject = new GameObject();
		BoneObject.name = "SpriterAnimationBone";
		BoneObject.AddComponent<MeshRenderer>();
		
		for (int x = 0; x < Bones.Length; x++)
		{
			Bones[x] = new SpriterBone();
		}
	}
	
	/// <summary>
	/// Attaches an UpdateShell component pointing at this bone. A second call while one exists only
	/// logs an error; Release destroys the shell and clears the field.
	/// </summary>
	public void UpdateViaShell()
	{
		if (UpdateShell == null)
		{
			UpdateShell = new GameObject();
			UpdateShell.name = "___" + Animation.ID + " updateshell";
			UpdateShell.AddComponent<global::UpdateShell>().Bone = this;
		}
		else
			Debug.LogError("Already had an update shell.");
	}
	
	/// <summary>
	/// Creates a new GameObject carrying an AnimationBoneShell and a BoxCollider sized Width by
	/// Height with depth extent 10. It forces looping, shows the bone, and sets Accumulator to 1 so
	/// the Update call just below passes the rate throttle and draws a pose right away.
	/// </summary>
	public GameObject GetShell(bool bCollide = false, int Width = 0, int Height = 0, Vector3 Center = default(Vector3), string Name = "")
	{
		GameObject ReturnObject = new GameObject();
		
		ReturnObject.AddComponent<AnimationBoneShell>().Bone = this;
		
		ReturnObject.AddComponent<BoxCollider>();
		ReturnObject.GetComponent<BoxCollider>().extents = new Vector3(Width, Height, 10);
		ReturnObject.GetComponent<BoxCollider>().center = Center;
		ReturnObject.GetComponent<BoxCollider>().enabled = true;
		
		ReturnObject.name = Name;
		
		bForceLoop = true;
		Visible = true;
		
		Accumulator = 1.0f;
		
		Update();
		
		return ReturnObject;
	}
	
	/// <summary>
	/// Case-insensitive substring test; AdvanceFrame applies the same "IDLE" test to keep such
	/// animations wrapping instead of completing.
	/// </summary>
	public bool IsIdleAnimation()
	{
		return Animation.ID.ToUpper().Contains("IDLE");
	}
	
	/// <summary>
	/// Intentionally a no-op here; flipping is applied at the end of Update from bFlipped.
	/// </summary>
	public override void FlipObject()
	{
		return;
	}
	
	public override void Destroy()
	{
		Debug.LogWarning("Animation bone destroy called");
		Release();
	}
	
	/// <summary>
	/// OnComplete is invoked and then cleared, so it fires at most once per assignment. Afterwards
	/// the bone object is detached, its scale reset, and its renderer re-enabled, and bStopped and
	/// ImageRemap are reset before the bone goes back to its animation.
	/// </summary>
	public void Release()
	{
		if (UpdateShell != null)
		{
			try
			{
				UnityEngine.GameObject.Destroy(UpdateShell);
				UpdateShell = null;
			}
			catch
			{
			}
		}
		if (OnComplete != null)
		{
			OnComplete();
			OnComplete = null;
		}
		
		BaseScale = 1.0f;
		
		if (BoneObject != null)
		{
			BoneObject.GetComponent<Renderer>().enabled = true;
			BoneObject.transform.parent = null;
			BoneObject.transform.localScale = new Vector3(1, 1, 1);
		}
		
		bStopped = false;
		ImageRemap = null;
		
		Visible = false;
		Animation.ReleaseBone(this);
	}
	
	/// <summary>
	/// Becoming visible runs Update to refresh the pose, which may still return early under Delay
	/// or the throttle. Becoming hidden disables every child renderer.
	/// </summary>
	public override void VisibilityChanged()
	{
		if (Objects == null)
			return;
		
		if (Visible)
			Update();
		
		if (!Visible)
		{
			foreach (GameObject Child in Objects)
			{
				if (Child != null)
				{
					Child.GetComponent<Renderer>().enabled = false;
				}
			}
		}
	}
	
	/// <summary>
	/// Rotates (px, py) about the origin by parentAngle degrees (0.0174532924 is pi/180), then
	/// translates by the parent position. The angle is negated when bFlipped. Example: (1, 0) at 90
	/// degrees with parent (2, 3) gives (2, 4).
	/// </summary>
	Vector2 rotatePoint(float px, float py, float parentAngle, float parentX, float parentY, bool bFlipped)
	{
		if (bFlipped)
		{
			parentAngle = -parentAngle;
		}
	    var sin = Mathf.Sin(parentAngle * 0.0174532924f);
	    var cos = Mathf.Cos(parentAngle * 0.0174532924f);
	
	    // rotate point
	    float xnew = px * cos - py * sin;
	    float ynew = px * sin + py * cos;
	
	    // translate point back:
	    px = xnew + parentX;
	    py = ynew + parentY;
	    return new Vector2(px, py);
	}
	
	public void Update()
	{
		
		if (BoneObject == null || Objects == null)
			return;
		
		if (Delay > 0.0f)
		{
			Delay -= Time.deltaTime;
			return;
		}
		
		if (!Visible)
			return;
		
		// FrameTime grows on every visible call, even when the throttle below returns, so
		// animation time follows real time rather than the update rate.
		FrameTime += Time.deltaTime;
		
		// Get compensation from how much it encumbered last time.  
		float adjustment = (Time.deltaTime - accumulatedDeltaCompensation);
		
		// Update with the compensation.  
		float newAccumulator = (Accumulator) + adjustment;
		
		// Calculate the new accumulated error.  
		accumulatedDeltaCompensation = (newAccumulator - Accumulator) - adjustment;
		
		// Store the new timer.  
		Accumulator = newAccumulator;
		
		// Reaching the threshold resets to 0 and drops any remainder. At a deltaTime of about
		// 0.0167 with UpdateRate 0.03, a pose is computed on every second call.
		if(Accumulator >= UpdateRate)
		{
		    Accumulator = 0.0f;
		} 
		else
		{
			return;
		}
		
		// On the very first pass of a frozen parent, this steps from -1 to frame 2 when there are
		// at least three mainline keys, so the frozen pose is taken from that frame.
		if (CurrentFrame == -1 && ParentObject != null && ParentObject.FreezeAnimation > 0)
		{
			AdvanceFrame();
			AdvanceFrame();
			AdvanceFrame();
		}

		if (ParentObject != null && ParentObject.FreezeAnimation > 0)
		{
			return;
		}
		
		// Key times are in milliseconds, hence FrameTime*1000. The last frame ends at
		// Animation.Length. Only one frame is advanced per pass even if several key times have
		// passed. Example: FrameTime 0.25 s gives 250, which exceeds a next key at 200, so one
		// AdvanceFrame runs.
		int KeyTime = 0;
		if (CurrentFrame + 1 < Animation.MainlineKeys.Count)
		{
			 KeyTime = Animation.MainlineKeys[CurrentFrame + 1].Time;
		}
		else
		{
			KeyTime = Animation.Length;
		}
		if (FrameTime*1000 > KeyTime)
		{
			AdvanceFrame();
		}
        
        BoneObject.transform.rotation = Quaternion.identity;
		
        float ZOffset = 0.05f;
        if (bFlipped)
			ZOffset = -ZOffset;

        if (Animation.MainlineKeys.Count <= CurrentFrame)
        {
            Debug.Log("Error frame not found: " + CurrentFrame + " in " + Animation.ID);
            return;
        }
        List<SpriterObjectRef> Refs = Animation.MainlineKeys[CurrentFrame].BoneRefs;
         
        // Replaces the array with fresh bones when a frame has more refs than slots; earlier slot
        // values are not carried over.
        if(Bones.Length < Refs.Count)
        {
        	Bones = new SpriterBone[Refs.Count];
			for (int x = 0; x < Bones.Length; x++)
			{
				Bones[x] = new SpriterBone();
			}
		}
        
        // Parent values are read from Bones, so a child gets this pass's parent pose only when its
        // parent index is lower than its own index.
        for (int i = 0; i < Refs.Count; i++)
		{
			SpriterBone FinalBone = Bones[i];

			SpriterObjectRef BoneRef = Refs[i];
			
			int ChildKey = BoneRef.Key;
			int ChildNextKey = BoneRef.Key + 1;
			bool WrappedArounded = false;
			// Past the last key, the next key is key 0 for looping-with-tween animations;
			// otherwise the last key holds. Either way Time2 becomes Animation.Length. Example:
			// keys at 0 and 500 ms, length 1000, at 750 ms: (750-500)/(1000-500) = 0.5, halfway
			// toward key 0.
			if (ChildNextKey > Animation.Timelines[BoneRef.Timeline].Keys.Count - 1)
			{
				if (Animation.AnimateAsLooping || ((Animation.Looping || bForceLoop) && Animation.LoopTween))
				{
					ChildNextKey = 0;
				}
				else
				{
					ChildNextKey = ChildKey;
				}
				WrappedArounded = true;
			}
			
			SpriterKey ChildKeyStruct = Animation.Timelines[BoneRef.Timeline].Keys[ChildKey];
			SpriterKey ChildNextKeyStruct = Animation.Timelines[BoneRef.Timeline].Keys[ChildNextKey];
			
			
			SpriterBone P1 = ChildKeyStruct.Bones[0];
			SpriterBone P2 = ChildNextKeyStruct.Bones[0];
			
			float Time1 = ChildKeyStruct.Time;
			float Time2 = ChildNextKeyStruct.Time;
			
			if (WrappedArounded)
			{
				Time2 = Animation.Length;
			}
				
			float TimeDiff = Time2 - Time1;
			float PercentComplete = 0;
			
			// A zero or negative span leaves PercentComplete at 0, so the first key's values are
			// used.
			if (TimeDiff > 0)
			{
				PercentComplete = (FrameTime*1000 - Time1 )/TimeDiff;
			}
			
			// Only one turn is removed: 370 becomes 10, while 800 stays above 360.
			if (P1.Angle > 360.0f)
			{
				P1.Angle -= 360.0f;
			}
			if (P2.Angle > 360.0f)
			{
				P2.Angle -= 360.0f;
			}
			
			// Root bones take BaseScale and their own interpolated values. LerpAngle takes the
			// short way round, so 350 to 10 at 0.5 gives 0 rather than 180.
			if (BoneRef.Parent == -1)
			{
				FinalBone.Scale = BaseScale * (P1.Scale);
				FinalBone.Position = P1.Position != P2.Position ? Vector2.Lerp(P1.Position, P2.Position, PercentComplete) : P1.Position;
				FinalBone.Angle = P1.Angle == P2.Angle ? P1.Angle : Mathf.LerpAngle(P1.Angle, P2.Angle, PercentComplete);
				FinalBone.Opacity = P1.Opacity == P2.Opacity ? P1.Opacity : Mathf.Lerp(P1.Opacity, P2.Opacity, PercentComplete);
				
				// Opacity is capped by the owning actor's physics opacity, so the result is the
				// smaller of the two.
				if (ParentObject != null && ParentObject.pPhysics != null && ParentObject.pPhysics.Opacity < FinalBone.Opacity)
					FinalBone.Opacity = ParentObject.pPhysics.Opacity;
			}
			else
			{
				// Child bones are expressed in parent space: the position is scaled by the
				// parent's scale, rotated by the parent angle, then offset by the parent position.
				// Scales multiply per axis and angles add.
				SpriterBone ParentBone = Bones[BoneRef.Parent];

				FinalBone.Position = P1.Position != P2.Position ? Vector2.Lerp(P1.Position, P2.Position, PercentComplete) : P1.Position;
				FinalBone.Position = new Vector2(FinalBone.Position.x * ParentBone.Scale.x, FinalBone.Position.y * ParentBone.Scale.y);
				// True when exactly one parent scale axis is negative, i.e. the parent is
				// mirrored; rotatePoint then turns the other way.
				bool FlipPos = ((ParentBone.Scale.x < 0 == ParentBone.Scale.y < 0) == false);
				FinalBone.Angle = P1.Angle == P2.Angle ? P1.Angle : Mathf.LerpAngle(P1.Angle, P2.Angle, PercentComplete);
				FinalBone.Opacity = P1.Opacity == P2.Opacity ? P1.Opacity : Mathf.Lerp(P1.Opacity, P2.Opacity, PercentComplete);
				
				if (ParentObject != null && ParentObject.pPhysics != null && ParentObject.pPhysics.Opacity < FinalBone.Opacity)
					FinalBone.Opacity = ParentObject.pPhysics.Opacity;
				
				FinalBone.Position = rotatePoint(FinalBone.Position.x, FinalBone.Position.y, ParentBone.Angle, ParentBone.Position.x, ParentBone.Position.y, FlipPos);
				
				FinalBone.Scale = BaseScale * new Vector2(P1.Scale.x * ParentBone.Scale.x, P1.Scale.y * ParentBone.Scale.y);
				
				FinalBone.Angle += ParentBone.Angle;
			}
		}
		
		// Slots whose renderer AdvanceFrame disabled are skipped, as are slots with no ref in this
		// mainline frame.
		for (int i = 0; i < Objects.Count; i++)
		{
			if (!Objects[i].GetComponent<Renderer>().enabled)
				continue;
			
			SpriterObjectRef Object = null;
			
			if (Animation.MainlineKeys[CurrentFrame].ObjectRefs.TryGetValue(i, out Object))
			{
				
				if (!Animation.Timelines.ContainsKey(Object.Timeline))
					break;
				
				int ChildKey = Object.Key;
				int ChildNextKey = Object.Key + 1;
				bool WrappedArounded = false;
				if (ChildNextKey > Animation.Timelines[Object.Timeline].Keys.Count - 1)
				{
					if (Animation.AnimateAsLooping || ((Animation.Looping || bForceLoop) && Animation.LoopTween))
					{
						ChildNextKey = 0;
					}
					else
					{
						ChildNextKey = ChildKey;
					}
					WrappedArounded = true;
				}
	
				exSprite Sprite = Objects[i].GetComponent<exSprite>();
				
				SpriterKey ChildKeyStruct = Animation.Timelines[Object.Timeline].Keys[ChildKey];               
				// The next key comes from ObjectNextKey[i] as chosen in AdvanceFrame; the wrap
				// test above still decides whether Time2 becomes the animation length.
				SpriterKey ChildNextKeyStruct = Animation.Timelines[Object.Timeline].Keys[ObjectNextKey[i]];                                
				
				float Time1 = ChildKeyStruct.Time;
				float Time2 = ChildNextKeyStruct.Time;
				
				if (WrappedArounded)
				{
					Time2 = Animation.Length;
				}
					
				float TimeDiff = Time2 - Time1;
				float PercentComplete = 0;
				
				if (TimeDiff > 0)
				{
					PercentComplete = (FrameTime*1000 - Time1 )/TimeDiff;
				}
				
				// Scale, pivot, opacity, angle and position are each interpolated only when the
				// two keys differ.
				Vector2 Scale = BaseScale * (ChildKeyStruct.Objects[0].Scale != ChildNextKeyStruct.Objects[0].Scale  ? Vector2.Lerp(ChildKeyStruct.Objects[0].Scale, ChildNextKeyStruct.Objects[0].Scale, PercentComplete) : ChildKeyStruct.Objects[0].Scale);
				float PivotX1 = ChildKeyStruct.Objects[0].PivotX;
				float PivotY1 = ChildKeyStruct.Objects[0].PivotY;
				float PivotX2 = ChildNextKeyStruct.Objects[0].PivotX;
				float PivotY2 = ChildNextKeyStruct.Objects[0].PivotY;
				float PivotX = PivotX1 != PivotX2 ? Mathf.Lerp(PivotX1, PivotX2, PercentComplete) : PivotX1;
				float PivotY = PivotY1 != PivotY2 ? Mathf.Lerp(PivotY1, PivotY2, PercentComplete) : PivotY1;
				
				float Opacity = ChildKeyStruct.Objects[0].Opacity == ChildNextKeyStruct.Objects[0].Opacity  ? ChildKeyStruct.Objects[0].Opacity : Mathf.LerpAngle(ChildKeyStruct.Objects[0].Opacity, ChildNextKeyStruct.Objects[0].Opacity, PercentComplete);
				if (ParentObject != null && ParentObject.pPhysics != null && ParentObject.pPhysics.Opacity < Opacity)
					Opacity = ParentObject.pPhysics.Opacity;
				
				
				float Angle = ChildKeyStruct.Objects[0].Angle == ChildNextKeyStruct.Objects[0].Angle ? ChildKeyStruct.Objects[0].Angle : Mathf.LerpAngle(ChildKeyStruct.Objects[0].Angle, ChildNextKeyStruct.Objects[0].Angle, PercentComplete);
				
				Vector3 Position = ChildKeyStruct.Objects[0].Position != ChildNextKeyStruct.Objects[0].Position ? Vector2.Lerp(ChildKeyStruct.Objects[0].Position, ChildNextKeyStruct.Objects[0].Position, PercentComplete) : ChildKeyStruct.Objects[0].Position;
				Objects[i].transform.rotation = Quaternion.identity;
				// Under a bone, the pivot offset is the current key's PivotTimesSize, not an
				// interpolated pivot. Rotation is about the pivot point, scaled by the bone
				// object's x scale on both axes.
				if (Object.Parent != -1)
				{
					SpriterBone ParentBone = Bones[Object.Parent];
					
					bool FlipPos = ((ParentBone.Scale.x < 0) == (ParentBone.Scale.y < 0)) == false;
					
					Vector2 FinalPos = new Vector3(Position.x * ParentBone.Scale.x, Position.y * ParentBone.Scale.y, 0);
					FinalPos = rotatePoint(FinalPos.x, FinalPos.y, ParentBone.Angle, ParentBone.Position.x, ParentBone.Position.y, FlipPos);
					Scale = (new Vector3(Bones[Object.Parent].Scale.x * Scale.x, Bones[Object.Parent].Scale.y * Scale.y, 1)); 
					// Dividing by the size ratio keeps a remapped image at the original's drawn
					// size. Example: a 64-pixel remap of a 32-pixel sprite has ratio 2, so the
					// scale is halved.
					Sprite.scale = new Vector3(Scale.x / ImageSizeRatio[i].x, Scale.y / ImageSizeRatio[i].y, 1);
					SpriterObject ChildObject = Animation.Timelines[Object.Timeline].Keys[Object.Key].Objects[0];
					float PivotOffsetX = ChildObject.PivotTimesSize.x;
					float PivotOffsetY = ChildObject.PivotTimesSize.y;
					Objects[i].transform.localPosition = (new Vector3(FinalPos.x - PivotOffsetX, FinalPos.y - PivotOffsetY, 0));
					if ((Angle + Bones[Object.Parent].Angle) != 0)
					{
						Objects[i].transform.RotateAround(Objects[i].transform.position + new Vector3(PivotOffsetX * BoneObject.transform.localScale.x, PivotOffsetY * BoneObject.transform.localScale.x), new Vector3(0,0,1.0f),  (Angle + ParentBone.Angle));
					}
				}
				else
				{
					Objects[i].transform.localPosition = (new Vector3((-PivotX + Position.x), (-PivotY + Position.y), 0));
					if (Angle != 0)
					{
						Objects[i].transform.RotateAround(Objects[i].transform.position + new Vector3(PivotX * BoneObject.transform.localScale.x, PivotY * BoneObject.transform.localScale.x), new Vector3(0,0,1.0f),  (Angle));
					}
					
					Sprite.scale = new Vector3(Scale.x / ImageSizeRatio[i].x, Scale.y / ImageSizeRatio[i].y, 1);
				}
				
				// Z order comes from the ref's Z. The offset sign is swapped when flipped because
				// the final 180-degree Y rotation mirrors depth.
				Objects[i].transform.position += new Vector3(0,0,-Object.Z * ZOffset); 
				
				Color c = Sprite.color;
				
				// RGB is kept from the sprite's current color; only the alpha is recomputed as
				// opacity times the remap alpha.
				Sprite.color = new Color(c.r, c.g, c.b, Opacity * ColorRemap.a);
			}
		}
		
		// Poses are computed with identity rotation, then the whole bone is mirrored by turning it
		// 180 degrees about Y.
		if (bFlipped)
		{
			BoneObject.transform.rotation = Quaternion.Euler(0, 180, 0);
		}
		
		// Counts completed pose passes.
		n++;
	}
	
	public Color ColorRemap
	{
		set{
			_ColorRemap = value;
		}
		get{
			return _ColorRemap;
		}
	}
	
	public void UpdateColor()
	{
		for (int i = 0; i < Objects.Count; i++)
		{
			Objects[i].GetComponent<exSprite>().color = ColorRemap;
		}
	}
	
	/// <summary>
	/// Steps to the next mainline frame and prepares each object slot for it. A bStopped bone
	/// ignores calls until Release clears the flag.
	/// </summary>
	public void AdvanceFrame()
	{
		if (bStopped)
			return;
		
		int LastFrame = CurrentFrame;
		if (CurrentFrame + 1 < Animation.MainlineKeys.Count)
		{
			CurrentFrame++;
		}
		else
		{
			
			if (ParentObject != null)
			{
				// FreezeIdle parents stop on the last frame instead of wrapping. OnComplete is
				// cleared before it is invoked, so a callback that sets a new OnComplete keeps it.
				if (ParentObject.HasTag("FreezeIdle") || ParentObject.HasProperty("FreezeIdle"))
				{
					bStopped = true;
					
					if (OnComplete != null)
					{
						var complete = OnComplete;
						OnComplete = null;
						complete();
					}
					
					if (ParentObject != null)
						ParentObject.FireEvent("SpriterAnimationComplete");
					return;
				}
			}
			
			CurrentFrame = 0;
			FrameTime = 0;
			
			// Non-looping animations whose ID lacks "IDLE" finish here: they fire completion,
			// request the idle tag animation, and return without refreshing objects.
			if (!Animation.Looping && !bForceLoop && !Animation.ID.ToUpper().Contains("IDLE"))
			{
				if (OnComplete != null)
				{
					var complete = OnComplete;
					OnComplete = null;
					complete();
				}

				if (ParentObject != null)
					ParentObject.FireEvent("SpriterAnimationComplete");
		
				if (ParentObject != null && ParentObject.pPhysics != null && ParentObject.pPhysics.Skeleton != null)
				{
					ParentObject.pPhysics.Skeleton.PlaySpriterTagAnimation("Animation_Idle");
				}
		
				return;
			}
		}
		
		// Frame after this one, used to pick each slot's target key; it wraps to 0 only for
		// looping-with-tween animations and otherwise stays on the current frame.
		int NextFrame = CurrentFrame + 1;
		if (NextFrame >= Animation.MainlineKeys.Count)
		{
			if (Animation.AnimateAsLooping || ((Animation.Looping || bForceLoop) && Animation.LoopTween))
			{
				NextFrame = 0;
			}
			else
			{
				NextFrame = CurrentFrame;
			}
		}
		
		for (int i = 0; i < Objects.Count; i++)
		{
			SpriterObjectRef CurrentObject = null;
			
			if (Animation.MainlineKeys[CurrentFrame].ObjectRefs.TryGetValue(i, out CurrentObject))
			{
				if (!Animation.Timelines.ContainsKey(CurrentObject.Timeline))
					continue;
					
				Objects[i].GetComponent<Renderer>().enabled = true;
				
				if (Animation.Timelines[CurrentObject.Timeline].Keys.ContainsKey(CurrentObject.Key))
				{
					// Ghost refs, and slots missing from the next frame, interpolate toward their
					// own key, i.e. hold still.
					if (CurrentObject.GhostRef)
					{
						ObjectNextKey[i] = CurrentObject.Key;
					}
					else if (!CurrentObject.GhostRef && !Animation.MainlineKeys[NextFrame].ObjectRefs.ContainsKey(i))
					{
						ObjectNextKey[i] = CurrentObject.Key;
					}
					else
					{
						// Starting at NextFrame, this walks forward and wraps at the end, stopping
						// at the first frame whose ref for slot i names a different key; it ends
						// on returning to CurrentFrame. Example: current key 4, next frame key 4,
						// the frame after key 5: target is 5.
						int TempI = NextFrame;
						ObjectNextKey[i] = Animation.MainlineKeys[NextFrame].ObjectRefs[i].Key;
						
						TempI = NextFrame;
						while (TempI != CurrentFrame)
						{
							if (Animation.MainlineKeys[TempI].ObjectRefs.ContainsKey(i) &&
								Animation.MainlineKeys[TempI].ObjectRefs[i].Key != CurrentObject.Key)
							{
								ObjectNextKey[i] = Animation.MainlineKeys[TempI].ObjectRefs[i].Key;
								break;
							}
							TempI++;
							if (TempI >= Animation.MainlineKeys.Count)
							{
								TempI = 0;
							}
						}
					}
					
					
					string SpriterManagerID = Animation.Timelines[CurrentObject.Timeline].Keys[CurrentObject.Key].Objects[0].File.SpriterManagerID;
					
					ImageRemapEntry Remap = null;
					// With a remap entry, RescaleToOne uses ratio 1; otherwise the ratio is remap
					// size over original size, e.g. 64x32 over 32x32 gives (2, 1). Any exception
					// in that lookup or assignment is logged instead of propagating.
					if (ImageRemap != null && ImageRemap.TryGetValue(SpriterManagerID, out Remap))
					{
						if (Remap.RescaleToOne)
						{
							ImageSizeRatio[i].x = 1.0f;
							ImageSizeRatio[i].y = 1.0f;
							SpriteManager.Instance.SetSpriteCheck(Objects[i], Remap.Atlas, Remap.Sprite);
						}
						else
						{
							try{
								Vector2i NormalSprite = SpriteManager.Instance.GetSpriteSize(SpriterManagerID);
								Vector2i RemapSize = (SpriteManager.Instance.GetSpriteSize(Remap.Atlas, Remap.Sprite));
								
								ImageSizeRatio[i].x = RemapSize.x / (float)NormalSprite.x;
								ImageSizeRatio[i].y = RemapSize.y / (float)NormalSprite.y;
								
								SpriteManager.Instance.SetSpriteCheck(Objects[i], Remap.Atlas, Remap.Sprite);
							}
							catch(Exception){
								Debug.Log("Error setting sprite " + Remap);
							}
						}
					}
					else
					{
						ImageSizeRatio[i].x = 1.0f;
						ImageSizeRatio[i].y = 1.0f;
						SpriteManager.Instance.SetSpriteCheck(Objects[i], SpriterManagerID);
					}

					// Reassigns the color only when it differs from ColorRemap.
					if (Objects[i].GetComponent<exSprite>().color != ColorRemap)
					{
						Objects[i].GetComponent<exSprite>().color = ColorRemap;
					}
				}
				else
				{
					Debug.LogWarning("Invalid Keyref " + CurrentObject.Key + " in timeline " + CurrentObject.Timeline);
				}
			}
			else
			{
				// Slots without a ref in this frame are hidden, which also makes Update skip them.
				if (Objects[i].GetComponent<Renderer>().enabled)
				{
					Objects[i].GetComponent<Renderer>().enabled = false;
				}
			}
		}
	}
}
