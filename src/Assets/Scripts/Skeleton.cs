/*
 * Groups an actor's bones under one SkeletonRoot GameObject, which is itself parented to a shared
 * [Skeletons] object. It keeps flip, visibility, scale, image remaps and colour remaps consistent
 * across those bones. Bones is an indexed list whose slot 0 holds the main Spriter animation,
 * which PlaySpriterAnimation swaps through SetBone. NamedBones holds keyed extras such as status
 * effects, and an entry is replaced whenever its name is reused. SetBone and the animation methods
 * apply the skeleton's current visibility and flip to the bone they install. The animation methods
 * need a ParentActor with a blueprint, from which they read the SpriteScale and StatusOffset tags.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace QualeVel
{
	public class Skeleton
	{
		/// <summary>
		/// Shared parent of every SkeletonRoot, created on first access by the Skeletons property.
		/// </summary>
		private static GameObject _Skeletons;

		/// <summary>
		/// Created lazily by SkeletonRootNoScale; it holds named bones added with bScale false.
		/// </summary>
		public GameObject _SkeletonRootNoScale;

		public GameObject SkeletonRoot;

		public Actor _ParentActor;

		public List<Bone> Bones;

		public Dictionary<string, Bone> NamedBones;

		public SkeletonAnimationFlipSetting _Flip;

		public bool _hflip;

		/// <summary>
		/// Created by AddRemap; it is handed to every new Spriter bone and assigned directly to
		/// slot 0.
		/// </summary>
		public Dictionary<string, SpriterAnimationBone.ImageRemapEntry> ImageRemap;

		public Color _ColorRemap = Color.white;

		/// <summary>
		/// Zero means not yet computed; PlayStatusEffect fills it once from the StatusOffset tag or
		/// a default, then reuses it.
		/// </summary>
		public Vector3 StatusOffset = new Vector3(0f, 0f, 0f);

		/// <summary>
		/// Added to slot 0's local position after every successful PlaySpriterAnimation.
		/// </summary>
		public Vector3 AnimationOffset = new Vector3(0f, 0f, 0f);

		/// <summary>
		/// When false, AddBone and AddNamedBone leave a bone's parent and position alone; SetBone
		/// reparents regardless of this flag.
		/// </summary>
		public bool bReparent = true;

		public bool _Visible = true;

		static Skeleton()
		{
		}

		public Skeleton()
		{
			// The root exists from construction, so every bone-adding method can parent to it
			// straight away.
			this.SkeletonRoot = new GameObject("SkeletonRoot");
			this.SkeletonRoot.transform.parent = Skeleton.Skeletons.transform;
		}

		private static GameObject Skeletons
		{
			get
			{
				if (Skeleton._Skeletons == null)
				{
					Skeleton._Skeletons = new GameObject("[Skeletons]");
					Skeleton._Skeletons.transform.position = new Vector3(0f, 0f, 0f);
				}
				return Skeleton._Skeletons;
			}
		}

		public GameObject SkeletonRootNoScale
		{
			get
			{
				if (this._SkeletonRootNoScale == null)
				{
					// It is not a child of SkeletonRoot, so transforms applied to SkeletonRoot
					// itself do not reach it; the Position setter keeps the two together after
					// creation.
					this._SkeletonRootNoScale = new GameObject();
					this._SkeletonRootNoScale.transform.position = this.SkeletonRoot.transform.position;
				}
				return this._SkeletonRootNoScale;
			}
		}

		public Vector3 Position
		{
			get
			{
				return this.SkeletonRoot.transform.position;
			}
			set
			{
				this.SkeletonRoot.transform.position = value;
				if (this._SkeletonRootNoScale != null)
				{
					this._SkeletonRootNoScale.transform.position = value;
				}
			}
		}

		public Actor ParentActor
		{
			get
			{
				return this._ParentActor;
			}
			set
			{
				this._ParentActor = value;
				if (value != null)
				{
					// Names the root in the scene hierarchy after the blueprint; assigning null
					// keeps the old name.
					this.SkeletonRoot.name = "Skeleton: " + value.Blueprint;
				}
			}
		}

		public SkeletonAnimationFlipSetting Flip
		{
			get
			{
				return this._Flip;
			}
			set
			{
				this._Flip = value;
				// Only Flipped and Unflipped push state to the bones; any other setting just
				// stores the value. The per-bone loops are still needed because hflip returns
				// early when unchanged, which would skip bones that do not match it.
				if (this._Flip == SkeletonAnimationFlipSetting.Flipped)
				{
					foreach (Bone current in this.Bones ?? new List<Bone>())
					{
						if (current.bFlippable)
						{
							current.bFlipped = true;
						}
					}
					if (this.NamedBones != null)
					{
						foreach (Bone current2 in this.NamedBones.Values)
						{
							if (current2.bFlippable)
							{
								current2.bFlipped = true;
							}
						}
					}
					this.hflip = true;
				}
				if (this._Flip == SkeletonAnimationFlipSetting.Unflipped)
				{
					foreach (Bone current3 in this.Bones ?? new List<Bone>())
					{
						if (current3.bFlippable)
						{
							current3.bFlipped = false;
						}
					}
					if (this.NamedBones != null)
					{
						foreach (Bone current4 in this.NamedBones.Values)
						{
							if (current4.bFlippable)
							{
								current4.bFlipped = false;
							}
						}
					}
					this.hflip = false;
				}
			}
		}

		public bool HasNamedBone(string s)
		{
			return this.NamedBones != null && this.NamedBones.ContainsKey(s);
		}

		/// <summary>
		/// Destroys each bone's GameObject but leaves both collections and SkeletonRoot itself in
		/// place.
		/// </summary>
		public void Destroy()
		{
			if (this.Bones != null)
			{
				foreach (Bone current in this.Bones)
				{
					current.Destroy();
				}
			}
			if (this.NamedBones != null)
			{
				foreach (Bone current2 in this.NamedBones.Values)
				{
					current2.Destroy();
				}
			}
		}

		public bool hflip
		{
			get
			{
				return this._hflip;
			}
			set
			{
				if (this._hflip == value)
				{
					return;
				}
				this._hflip = value;
				// Bones that are not flippable ignore this, because Bone.bFlipped returns early
				// for them.
				foreach (Bone current in this.Bones ?? new List<Bone>())
				{
					current.bFlipped = value;
				}
				if (this.NamedBones != null)
				{
					foreach (Bone current2 in this.NamedBones.Values)
					{
						current2.bFlipped = value;
					}
				}
			}
		}

		public void SetSprite(int nBone, string Atlas, int nID)
		{
			// nBone must be an existing index; afterwards the bone's flag is reset to the
			// skeleton's hflip.
			SpriteManager.Instance.SetSprite(this.Bones[nBone].BoneObject, Atlas, nID);
			this.Bones[nBone].bFlipped = this.hflip;
		}

		public void SetSprite(int nBone, string Atlas, string Name)
		{
			SpriteManager.Instance.SetSprite(this.Bones[nBone].BoneObject, Atlas, Name);
			this.Bones[nBone].bFlipped = this.hflip;
		}

		public void AddRemap(string image, string map)
		{
			if (this.ImageRemap == null)
			{
				this.ImageRemap = new Dictionary<string, SpriterAnimationBone.ImageRemapEntry>();
			}
			// Re-adding an image overwrites its entry instead of throwing. Only slot 0 receives
			// the dictionary here, and Bones must already exist because its Count is read without
			// a null check.
			if (this.ImageRemap.ContainsKey(image))
			{
				this.ImageRemap[image] = new SpriterAnimationBone.ImageRemapEntry(map);
			}
			else
			{
				this.ImageRemap.Add(image, new SpriterAnimationBone.ImageRemapEntry(map));
			}
			if (this.Bones.Count > 0)
			{
				SpriterAnimationBone spriterAnimationBone = this.Bones[0] as SpriterAnimationBone;
				if (spriterAnimationBone != null)
				{
					spriterAnimationBone.ImageRemap = this.ImageRemap;
				}
			}
		}

		public Color ColorRemap
		{
			get
			{
				return this._ColorRemap;
			}
			set
			{
				this._ColorRemap = value;
				// Like AddRemap, this updates only slot 0 and needs Bones to exist.
				if (this.Bones.Count > 0)
				{
					SpriterAnimationBone spriterAnimationBone = this.Bones[0] as SpriterAnimationBone;
					if (spriterAnimationBone != null)
					{
						spriterAnimationBone.ColorRemap = this._ColorRemap;
					}
				}
			}
		}

		/// <summary>
		/// When a bone with this ID already exists it is returned unchanged and not restarted. For
		/// example, a StatusOffset tag "0,20,-100" gives an offset of (0,20,-100); without the tag
		/// the offset is (0,14,-100).
		/// </summary>
		public SpriterAnimationBone PlayStatusEffect(string ID, float Scale = 1f)
		{
			if (!this.HasNamedBone(ID))
			{
				if (this.StatusOffset == new Vector3(0f, 0f, 0f))
				{
					if (this.ParentActor.HasTag("StatusOffset"))
					{
						string[] array = this.ParentActor.GetBlueprint().GetTag("StatusOffset", string.Empty).Split(new char[]
						{
							','
						});
						this.StatusOffset = new Vector3(Convert.ToInt32(array[0]), Convert.ToInt32(array[1]), Convert.ToInt32(array[2]));
					}
					else
					{
						this.StatusOffset = new Vector3(0f, 14f, -100f);
					}
				}
				this.PlaySpriterAnimationOnNamedBone(ID, ID, null).Offset = this.StatusOffset;
				(this.NamedBones[ID] as SpriterAnimationBone).BaseScale = Scale;
			}
			return this.NamedBones[ID] as SpriterAnimationBone;
		}

		public SpriterAnimationBone PlaySpriterAnimationOnNamedBone(string BoneName, string ID, Action OnComplete = null)
		{
			// AddNamedBone destroys any bone already under this name first. The SpriteScale tag is
			// parsed with the invariant culture, so "1.5" scales the bone to (1.5,1.5,1) whatever
			// the device locale is.
			this.AddNamedBone(BoneName, SpriterAnimationManager.GetAnimation(ID).CreateBone(this.ImageRemap, this.ColorRemap));
			if (OnComplete != null)
			{
				(this.NamedBones[BoneName] as SpriterAnimationBone).OnComplete = OnComplete;
			}
			if (this.ParentActor.GetBlueprint().HasTag("SpriteScale"))
			{
				float num = Convert.ToSingle(this.ParentActor.GetBlueprint().GetTag("SpriteScale", string.Empty), CultureInfo.InvariantCulture);
				this.NamedBones[BoneName].BoneObject.transform.localScale = new Vector3(num, num, 1f);
			}
			else
			{
				this.NamedBones[BoneName].BoneObject.transform.localScale = new Vector3(1f, 1f, 1f);
			}
			// Under any other flip setting the new bone keeps the flip state CreateBone gave it.
			if (this.Flip == SkeletonAnimationFlipSetting.Unflipped)
			{
				(this.NamedBones[BoneName] as SpriterAnimationBone).bFlipped = false;
			}
			if (this.Flip == SkeletonAnimationFlipSetting.Flipped)
			{
				(this.NamedBones[BoneName] as SpriterAnimationBone).bFlipped = true;
			}
			(this.NamedBones[BoneName] as SpriterAnimationBone).Visible = this.Visible;
			(this.NamedBones[BoneName] as SpriterAnimationBone).Accumulator = 1f;
			(this.NamedBones[BoneName] as SpriterAnimationBone).Update();
			(this.NamedBones[BoneName] as SpriterAnimationBone).UpdateViaShell();
			return this.NamedBones[BoneName] as SpriterAnimationBone;
		}

		public SpriterAnimationBone PlaySpriterAnimation(string ID, Action OnComplete = null)
		{
			// Dead or destroyed actors get null and their current bone is left as is. Otherwise
			// Bones must already hold slot 0.
			if (this.ParentActor.Dead || this.ParentActor.bDestroyed)
			{
				return null;
			}
			if (this.Bones[0] is SpriterAnimationBone)
			{
				(this.Bones[0] as SpriterAnimationBone).Release();
				// Clearing the slot after Release stops SetBone from releasing the same bone a
				// second time.
				this.Bones[0] = null;
			}
			this.SetBone(0, SpriterAnimationManager.GetAnimation(ID).CreateBone(this.ImageRemap, this.ColorRemap));
			if (OnComplete != null)
			{
				(this.Bones[0] as SpriterAnimationBone).OnComplete = OnComplete;
			}
			if (this.ParentActor.GetBlueprint().HasTag("SpriteScale"))
			{
				float num = Convert.ToSingle(this.ParentActor.GetBlueprint().GetTag("SpriteScale", string.Empty), CultureInfo.InvariantCulture);
				this.Bones[0].BoneObject.transform.localScale = new Vector3(num, num, 1f);
			}
			else
			{
				this.Bones[0].BoneObject.transform.localScale = new Vector3(1f, 1f, 1f);
			}
			// This runs after SetBone has zeroed the local position, so AnimationOffset is
			// measured from the root.
			this.Bones[0].BoneObject.transform.localPosition += this.AnimationOffset;
			if (this.Flip == SkeletonAnimationFlipSetting.Unflipped)
			{
				(this.Bones[0] as SpriterAnimationBone).bFlipped = false;
			}
			if (this.Flip == SkeletonAnimationFlipSetting.Flipped)
			{
				(this.Bones[0] as SpriterAnimationBone).bFlipped = true;
			}
			(this.Bones[0] as SpriterAnimationBone).Visible = this.Visible;
			(this.Bones[0] as SpriterAnimationBone).Accumulator = 1f;
			(this.Bones[0] as SpriterAnimationBone).Update();
			return this.Bones[0] as SpriterAnimationBone;
		}

		public SpriterAnimationBone PlaySpriterTagAnimation(string Tag, Action OnComplete = null)
		{
			if (this.ParentActor != null)
			{
				// The match ignores case, so a tag such as "Animation_Idle" marks the actor idle.
				this.ParentActor._bIdle = Tag.ToUpper().Contains("IDLE");
			}
			if (this.ParentActor == null)
			{
				Debug.LogError("NULL ParentActor!");
				if (OnComplete != null)
				{
					OnComplete.Invoke();
				}
				return null;
			}
			if (this.ParentActor.GetBlueprint() == null)
			{
				Debug.LogError("NULL Blueprint!");
				if (OnComplete != null)
				{
					OnComplete.Invoke();
				}
				return null;
			}
			// An actor property with the same key overrides the blueprint's value for this tag.
			string text = this.ParentActor.GetBlueprint().GetTag(Tag, string.Empty);
			if (this.ParentActor.Property != null && this.ParentActor.Property.ContainsKey(Tag))
			{
				text = this.ParentActor.Property[Tag];
			}
			// When the value is missing or empty, OnComplete still fires at once, so callers that
			// chain on it keep going.
			if (text == null || text == string.Empty)
			{
				if (OnComplete != null)
				{
					OnComplete.Invoke();
				}
				return null;
			}
			return this.PlaySpriterAnimation(text, OnComplete);
		}

		/// <summary>
		/// n must already be an index in Bones. A Spriter bone in the slot is released, while any
		/// other bone is destroyed, before the new bone takes its place.
		/// </summary>
		public void SetBone(int n, Bone B)
		{
			if (this.Bones[n] != null)
			{
				SpriterAnimationBone spriterAnimationBone = this.Bones[n] as SpriterAnimationBone;
				if (spriterAnimationBone != null)
				{
					spriterAnimationBone.Release();
				}
				else
				{
					this.Bones[n].Destroy();
				}
			}
			SpriterAnimationBone spriterAnimationBone2 = B as SpriterAnimationBone;
			if (spriterAnimationBone2 != null)
			{
				spriterAnimationBone2.ParentObject = this.ParentActor;
			}
			this.Bones[n] = B;
			this.Bones[n].Visible = this.Visible;
			this.Bones[n].bFlipped = this.hflip;
			this.Bones[n].BoneObject.transform.parent = this.SkeletonRoot.transform;
			// The bone is always moved under SkeletonRoot at the origin, ignoring bReparent.
			this.Bones[n].BoneObject.transform.localPosition = new Vector3(0f, 0f, 0f);
		}

		public void Clear()
		{
			foreach (Bone current in this.Bones)
			{
				SpriterAnimationBone spriterAnimationBone = current as SpriterAnimationBone;
				if (spriterAnimationBone != null)
				{
					spriterAnimationBone.Release();
				}
				else
				{
					current.Destroy();
				}
			}
			// After this, slot 0 no longer exists, so a bone must be added before
			// PlaySpriterAnimation or SetBone(0) can be used.
			this.Bones.Clear();
		}

		public int AddBone(GameObject GO)
		{
			if (this.Bones == null)
			{
				this.Bones = new List<Bone>();
			}
			// The new Bone takes the skeleton's current Visible value; the return value is the new
			// index.
			this.Bones.Add(new Bone(GO, this.Visible, this.ParentActor));
			if (this.bReparent)
			{
				this.Bones[this.Bones.Count - 1].BoneObject.transform.parent = this.SkeletonRoot.transform;
				this.Bones[this.Bones.Count - 1].BoneObject.transform.localPosition = new Vector3(0f, 0f, 0f);
			}
			return this.Bones.Count - 1;
		}

		public int AddBone(Bone B)
		{
			if (this.Bones == null)
			{
				this.Bones = new List<Bone>();
			}
			// The Bone passed in keeps its own visibility and flip; nothing is applied to it here.
			this.Bones.Add(B);
			if (this.bReparent)
			{
				this.Bones[this.Bones.Count - 1].BoneObject.transform.parent = this.SkeletonRoot.transform;
				this.Bones[this.Bones.Count - 1].BoneObject.transform.localPosition = new Vector3(0f, 0f, 0f);
			}
			return this.Bones.Count - 1;
		}

		public Bone AddNamedBone(string Name, Bone NewBone)
		{
			if (this.NamedBones == null)
			{
				this.NamedBones = new Dictionary<string, Bone>();
			}
			if (this.NamedBones.ContainsKey(Name))
			{
				// The old GameObject is destroyed and its key removed first, since Dictionary.Add
				// throws on a duplicate key.
				this.DestroyNamedBone(Name);
			}
			this.NamedBones.Add(Name, NewBone);
			if (this.bReparent)
			{
				NewBone.BoneObject.transform.parent = this.SkeletonRoot.transform;
				NewBone.BoneObject.transform.localPosition = new Vector3(0f, 0f, 0f);
			}
			return NewBone;
		}

		public Bone AddNamedBone(string Name, GameObject GO, bool bScale = true)
		{
			if (this.NamedBones == null)
			{
				this.NamedBones = new Dictionary<string, Bone>();
			}
			if (this.NamedBones.ContainsKey(Name))
			{
				this.DestroyNamedBone(Name);
			}
			Bone bone = new Bone(GO, this.Visible, this.ParentActor);
			this.NamedBones.Add(Name, bone);
			if (this.bReparent)
			{
				// With bScale false the bone hangs from SkeletonRootNoScale instead of
				// SkeletonRoot.
				if (bScale)
				{
					bone.BoneObject.transform.parent = this.SkeletonRoot.transform;
				}
				else
				{
					bone.BoneObject.transform.parent = this.SkeletonRootNoScale.transform;
				}
				bone.BoneObject.transform.localPosition = new Vector3(0f, 0f, 0f);
			}
			return bone;
		}

		public void DestroyNamedBone(string Name)
		{
			// Unknown names and a null dictionary are both ignored.
			if (this.NamedBones != null && this.NamedBones.ContainsKey(Name))
			{
				UnityEngine.Object.DestroyObject(this.NamedBones[Name].BoneObject);
				this.NamedBones.Remove(Name);
			}
		}

		public void SetPosition(Vector3 Pos)
		{
			this.Position = Pos;
		}

		public bool Visible
		{
			get
			{
				return this._Visible;
			}
			set
			{
				if (this._Visible == value)
				{
					return;
				}
				// While Bones is null the stored flag stays unchanged, so a later call with the
				// same value still takes effect.
				if (this.Bones != null)
				{
					this._Visible = value;
					foreach (Bone current in this.Bones)
					{
						current.Visible = value;
					}
					if (this.NamedBones != null)
					{
						foreach (Bone current2 in this.NamedBones.Values)
						{
							current2.Visible = value;
						}
					}
				}
			}
		}
	}
}
