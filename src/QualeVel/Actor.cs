/*
 * Actor is the central game object. It holds an identity, a string property map, a set of named
 * parts and a list of timed effects, and it routes each ActorEvent to the effects and then the
 * parts registered for that event ID. Drawing goes through the ActorPhysics part's Skeleton, which
 * InitSkeleton builds from blueprint tags before UpdateShadow adds a shadow bone. Turn flow is
 * gated by AfterDelegate/AfterWait and WaitUntilDelegate: Update counts down the wait each frame
 * and runs the delegate, while DoneWithTurn and AllowedToAct combine those with pPhysics.bActed.
 * Effects enter through ApplyEffect, tick on the "BeforeBeginTurn" event, and are removed by
 * CleanEffects once their duration reaches zero; for the player, their remaining turns are
 * mirrored into on-screen text. Destroy fires "Destroyed", detaches the actor from its cell, frees
 * its bones and sets bDestroyed, after which FireEvent, After and Update do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using QualeVel.Parts;
using System.Globalization;

namespace QualeVel
{
	/// <summary>
	/// Most members reach the ActorPhysics part through pPhysics, so an actor needs a part named
	/// "ActorPhysics" in PartsByName before any skeleton, position, visibility or turn query is
	/// made.
	/// </summary>
	public class Actor
	{
		/// <summary>
		/// Shared counter: each constructor takes its current value as the new actor's iID and then
		/// increments it, so actors built one after another get consecutive numbers.
		/// </summary>
		public static long NextiID;

		/// <summary>
		/// Per-instance number taken from NextiID; it is separate from the string ID below, which
		/// the constructor sets to "0".
		/// </summary>
		public long iID;
		public GameObject GO;

		public PieMenu Menu;

		/// <summary>
		/// Set early in Destroy; DoneWithTurn treats a dead actor as finished, and the Visible
		/// setter refuses to show it again.
		/// </summary>
		public bool Dead;

		/// <summary>
		/// Built lazily by GetShell and then reused, so other actors can attach this one to their
		/// skeletons as a named bone.
		/// </summary>
		public GameObject Shell;
		
		/// <summary>
		/// Backing field for CurrentCell; it is public, so assigning it directly skips the setter's
		/// RemoveActor call on the old cell.
		/// </summary>
		public Cell _CurrentCell;

		/// <summary>
		/// Filled on the first successful pPhysics read and reused afterwards.
		/// </summary>
		private ActorPhysics _pPhysics;

		/// <summary>
		/// Exposed read-only through bIdle.
		/// </summary>
		public bool _bIdle;

		public string ID;
		public string Blueprint; //Type of actor

		/// <summary>
		/// Named floats; GetFloatState returns 0 for any name that was never set.
		/// </summary>
		public Dictionary<string, float> FloatState;
		public int FreezeAnimation;
		/// <summary>
		/// Seconds counted down by Update; while it is positive, AllowedToAct returns false, but
		/// only for the player.
		/// </summary>
		public float DelayInput;
		/// <summary>
		/// Seconds left before AfterDelegate runs; Update subtracts Time.deltaTime and calls
		/// ExecuteAfterDelegate once it drops to zero or below.
		/// </summary>
		public float AfterWait;
		/// <summary>
		/// While this is non-null, IsWaiting reports true and the actor is neither done with its
		/// turn nor allowed to act.
		/// </summary>
		public Action AfterDelegate; //Used for the After function
		/// <summary>
		/// Polled by IsWaiting and DoneWithTurn and cleared the first time it returns true;
		/// AllowedToAct only checks that it is non-null and never polls it.
		/// </summary>
		public Func<bool> WaitUntilDelegate;

		/// <summary>
		/// Starts true and changes only through the Visible setter, which mirrors it to the
		/// skeleton and effect overlays.
		/// </summary>
		private bool _Visible = true;

		public Dictionary<string, string> _Property;

		public List<Effect> _Effects;
		/// <summary>
		/// Next display slot number for player effect icons, starting at 1; ApplyEffect hands out
		/// the current value and increments it, and nothing here lowers it.
		/// </summary>
		public int EffectCount = 1;

		/// <summary>
		/// Used by DisplayName only when the blueprint has no DisplayName tag.
		/// </summary>
		public string CustomName;

		/// <summary>
		/// Map from event ID to listening effects; FireEvent walks this one before the part
		/// listeners. Both maps are created on first registration, so either may be null.
		/// </summary>
		public Dictionary<string, List<Effect>> RegisteredEffectEvents;
		public Dictionary<string, List<IPart>> RegisteredPartEvents;

		/// <summary>
		/// Keyed by IPart.Name; AddPart keeps at most one part per name and mirrors it into Parts,
		/// whose insertion order sets the order Update uses.
		/// </summary>
		public Dictionary<string, IPart> PartsByName;
		public List<IPart> Parts;
		
		/// <summary>
		/// Set as the last step of Destroy; once true, FireEvent returns true without dispatching,
		/// and After and Update return at once.
		/// </summary>
		public bool bDestroyed;

		/// <summary>
		/// Parts and PartsByName are not created here; they appear with the first AddPart, so
		/// pPhysics and GetPart must not be used before a part is added.
		/// </summary>
		public Actor()
		{
			iID = Actor.NextiID;
			Actor.NextiID = iID + 1;
			Blueprint = "Object";
			FloatState = new Dictionary<string, float>();
			ID = "0";
		}


		/// <summary>
		/// Any one of three tests is enough: a physics Size of 2 or more, or a blueprint name that
		/// contains either substring (case-sensitive). For example, Size 1 with Blueprint
		/// "Boss_Rat" counts as a boss.
		/// </summary>
		public bool IsBoss()
		{
			if (pPhysics.Size >= 2) //Used mostly for large size things
				return true;

			if (Blueprint.Contains("Boss_"))
				return true;

			if (Blueprint.Contains("Sapius"))
				return true;

			return false;
		}

		/// <summary>
		/// The player is never hostile; any other actor is hostile unless its Property map has a
		/// "Friendly" key, whatever value that key holds.
		/// </summary>
		public bool IsHostile() //This only checks a property exists, so is in this file
		{
			if (IsPlayer()) //Just a shortcut
				return false;

			return (!Property.ContainsKey("Friendly"));
		}

		/// <summary>
		/// Returning early when the actor is already in the requested state keeps Property.Add from
		/// throwing on a duplicate "Friendly" key and stops the status effect from replaying. On
		/// the player, IsHostile is always false, so SetHostile(false) returns immediately.
		/// </summary>
		public void SetHostile(bool bHostile)
		{

			if (bHostile == IsHostile())
				return;
			if (bHostile) //Makes hostile Aka Enemy
			{
				Property.Remove("Friendly");
				pPhysics.Skeleton.DestroyNamedBone("Enthralled2");
			}
			else //Makes not hostile
			{
				Property.Add("Friendly", "Yes");
				pPhysics.Skeleton.PlayStatusEffect("spells/friends2", 0.75f);
			}
		}

		/// <summary>
		/// Every call after the first returns the same GameObject; its ActorShell component gets
		/// this actor as A.
		/// </summary>
		public GameObject GetShell()
		{
			if (Shell == null) //Make shell if it doesn't just exist
			{
				Shell = new GameObject("Shell");
				Shell.AddComponent<ActorShell>().A = this;
			}
			return Shell;
		}

		public void DeleteYellowTutorialArrow()
		{
			if (pPhysics.Skeleton.HasNamedBone("YellowTutorialArrow")) //Clear things
			{
				pPhysics.Skeleton.DestroyNamedBone("YellowTutorialArrow");
			}
		}

		/// <summary>
		/// This is idempotent: when an arrow already exists, the early return also leaves its
		/// offset unchanged. A new "DownTutorialArrow" actor is created, and its shell is attached
		/// as the named bone.
		/// </summary>
		public void AddYellowTutorialArrow(Vector3 Offset)
		{
			if (pPhysics.Skeleton.HasNamedBone("YellowTutorialArrow"))
			{
				return;
			}
			pPhysics.Skeleton.AddNamedBone("YellowTutorialArrow", ActorFactory.Factory.CreateObject("DownTutorialArrow").GetShell(), true);
			pPhysics.Skeleton.NamedBones["YellowTutorialArrow"].Offset = Offset;
		}

		/// <summary>
		/// Takes a font object from TemporaryFontPool for Life seconds, places it at WorldPosition
		/// + Offset, sets and commits the text, gives the FontPoolTemporary component this actor
		/// and the offset, then fades its alpha to 0 over the same Life.
		/// </summary>
		public void PlayOneoffOverlayText(string Text, float Life, Vector3 Offset)
		{
			GameObject SpriteFont = TemporaryFontPool.GetSmallFont(Life); //Gets from a pool of fonts
			SpriteFont.transform.position = WorldPosition + Offset; //translates this to be over the actor
			SpriteFont.GetComponent<exSpriteFont>().text = Text; //changes text info
			SpriteFont.GetComponent<exSpriteFont>().Commit();
			SpriteFont.GetComponent<FontPoolTemporary>().A = this; //makes sure face follows the right actor
			SpriteFont.GetComponent<FontPoolTemporary>().Offset = Offset; //Move it by the factor
			LeanTween.alpha(SpriteFont, 0, Life); //Slowly make font transparent

		}

		/// <summary>
		/// Spawns a fresh plain "Object" actor carrying an AnimationOneshot part and makes it
		/// follow this actor at Offset. AnimationOneshot takes bHold before bFlip, the reverse of
		/// this method's parameter order.
		/// </summary>
		public void PlayOneoffOverlayAnimation(string Animation, float Delay, Vector3 Offset, Action AfterAnimation = null, bool bFlip = false, bool bHold = false)
		{
			Actor Object = ActorFactory.Factory.CreateObject("Object");
			Object.Visible = true;
			Object.AddPart(new AnimationOneshot(Animation, Delay, AfterAnimation, bHold, bFlip));
			Object.Follow(this, Offset);
		}

		/// <summary>
		/// Reads only the root bone at index 0; returns null when the skeleton has no bones or the
		/// root is not a SpriterAnimationBone.
		/// </summary>
		public string CurrentAnimation
		{
			get
			{
				if (pPhysics.Skeleton.Bones.Count < 1)
				{
					return null;
				}
				if (!(pPhysics.Skeleton.Bones[0] is SpriterAnimationBone))
				{
					return null;
				}
				return (pPhysics.Skeleton.Bones[0] as SpriterAnimationBone).Animation.ID;
			}
		}

		/// <summary>
		/// Parses the first comma-separated field of the blueprint's "TownSize" tag with the
		/// current culture; for example, "3,2" gives IsoX 3 and IsoY 2. An empty value makes
		/// Convert.ToInt32 throw FormatException, and a value without a comma makes IsoY throw
		/// IndexOutOfRangeException.
		/// </summary>
		public int IsoX
		{
			get
			{
				return Convert.ToInt32(GetBlueprint().GetTag("TownSize", string.Empty).Split(new char[]
				{
					','
				})[0]);
			}
		}

		public int IsoY
		{
			get
			{
				return Convert.ToInt32(GetBlueprint().GetTag("TownSize", string.Empty).Split(new char[]
				{
					','
				})[1]);
			}
		}

		/// <summary>
		/// Write-only; tints the root bone's exSprite, so the root's BoneObject must carry that
		/// component.
		/// </summary>
		public Color Color
		{
			set
			{
				this.pPhysics.Skeleton.Bones[0].BoneObject.GetComponent<exSprite>().color = value;
			}

		}

		/// <summary>
		/// The setter only removes the actor from the old cell and records the new one; it does not
		/// add the actor to the new cell.
		/// </summary>
		public Cell CurrentCell
		{
			get
			{
				return this._CurrentCell;
			}
			set
			{
				if (_CurrentCell != null)
					this.CurrentCell.RemoveActor(this);
				this._CurrentCell = value;
			}
		}

		/// <summary>
		/// The getter reads the root bone's transform, while the setter goes through
		/// Skeleton.SetPosition; neither touches pPhysics.Position, which SetPosition and
		/// CenterCamera use.
		/// </summary>
		public Vector3 WorldPosition
		{
			get
			{
				return this.pPhysics.Skeleton.Bones[0].BoneObject.transform.position;
			}
			set
			{
				pPhysics.Skeleton.SetPosition(value);
			}
		}

		/// <summary>
		/// Keeps x and y of the world position and fixes z at 5; for example, (10, 4, -3) becomes
		/// (10, 4, 5).
		/// </summary>
		public Vector3 ParticlePosition
		{
			get
			{
				Vector3 WP = WorldPosition;
				return new Vector3(WP.x, WorldPosition.y, 5.0f);
			}
		}

		/// <summary>
		/// The dictionary indexer throws if no "ActorPhysics" part was added. If the part is of
		/// another type, `as` yields null, nothing is cached, and the lookup repeats on the next
		/// read.
		/// </summary>
		public ActorPhysics pPhysics
		{
			get
			{
				if (this._pPhysics == null)
				{
					this._pPhysics = this.PartsByName["ActorPhysics"] as ActorPhysics;
				}
				return this._pPhysics;
			}
		}

		public bool bIdle
		{
			get
			{
				return this._bIdle;
			}
		}

		/// <summary>
		/// A per-actor "Image_Default" property overrides the blueprint's tag of the same name.
		/// </summary>
		public string DefaultImage
		{
			get
			{
				if (Property.ContainsKey("Image_Default"))
				{
					return Property["Image_Default"];
				}
				return GetBlueprint().GetTag("Image_Default", string.Empty);
			}
		}

		/// <summary>
		/// The lookup runs on every call and nothing is cached, so changing Blueprint immediately
		/// changes every tag read made through this method.
		/// </summary>
		public ActorBlueprint GetBlueprint()
		{
			return ActorFactory.Factory.Blueprints[this.Blueprint];
		}

		/// <summary>
		/// Invariant culture makes "0.5" parse as one half whatever the machine locale is.
		/// </summary>
		public float GetFloatTag(string TagName) //Used mostly to get sprite scaling
		{
			return Convert.ToSingle(ActorFactory.Factory.Blueprints[this.Blueprint].GetTag(TagName, string.Empty), CultureInfo.InvariantCulture);
		}
		
		public void SetFloatState(string Name, float Value) //Used to set a float state of a name to a value
		{
			if (!this.FloatState.ContainsKey(Name))
				this.FloatState.Add(Name, 0.0f);
			this.FloatState[Name] = Value;
		}

		public float GetFloatState(string Name)
		{
			if (this.FloatState.ContainsKey(Name))
				return (float)this.FloatState[Name];
			else
				return 0.0f;
		}

		/// <summary>
		/// Schedules Delegate on this actor. A time of zero or less runs it at once, logging any
		/// exception; a destroyed actor drops it. If a delegate is already pending, the two are
		/// chained, old first, and the timer restarts at the new Time, not the longer of the two.
		/// For example, After(2, a) followed 0.5 s later by After(1, b) runs a then b about 1 s
		/// later.
		/// </summary>
		public void After(float Time, Action Delegate)
		{
			if (this.bDestroyed)
				return;
			if ((double)Time <= 0.0)
			{
				try
				{
					Delegate();
				}
				catch (Exception ex)
				{
					Debug.LogError("Error executing After delegate: " + ex.ToString());
				}
			}
			else
			{
				if (this.AfterDelegate != null)
				{
					Debug.LogWarning("Tried to set After while current After in process: " + Environment.StackTrace);
					Action act = AfterDelegate;
					AfterWait = Time;
					// If act throws, ExecuteAfterDelegate's catch logs the error and Delegate
					// never runs.
					AfterDelegate = () => {
						act();
						Delegate();
					};
				}
				else
				{
					this.AfterWait = Time;
					this.AfterDelegate = Delegate;
				}
			}
		}

		/// <summary>
		/// The cast runs each time the condition is polled, not now, so the root bone must still be
		/// a SpriterAnimationBone then or an InvalidCastException follows.
		/// </summary>
		public void WaitForAnimationIdle()
		{
			this.WaitUntil((() => { return ((SpriterAnimationBone)this.pPhysics.Skeleton.Bones[0]).IsIdleAnimation(); }));
		}

		/// <summary>
		/// The end time is fixed at call time on the fixed-step clock; WaitUntil replaces any
		/// earlier condition rather than adding to it.
		/// </summary>
		public void WaitFor(float Seconds)
		{
			float EndTime = Time.fixedTime + Seconds;
			WaitUntil(() => { return Time.fixedTime >= EndTime; });
		}

		/// <summary>
		/// Unlike After, this overwrites: a second call discards the first condition.
		/// </summary>
		public void WaitUntil(Func<bool> Condition)
		{
			this.WaitUntilDelegate = Condition;
		}

		/// <summary>
		/// A condition that has just become true is cleared, and this call returns false even if an
		/// After delegate is still pending; the next call then reports the pending After as true.
		/// </summary>
		public bool IsWaiting()
		{
			if (this.WaitUntilDelegate != null)
			{
				if (this.WaitUntilDelegate())
				{
					this.WaitUntilDelegate = null;
					return false;
				}
				return true;
			}
			if (this.AfterDelegate != null)
				return true;
			return false;
		}

		/// <summary>
		/// Order matters: dead actors are done at once; a satisfied wait condition is cleared and
		/// falls through; a pending After keeps the turn open; otherwise the answer is whether the
		/// physics part has acted.
		/// </summary>
		public bool DoneWithTurn()
		{
			if (this.Dead)
				return true;
			if (this.WaitUntilDelegate != null)
			{
				if (this.WaitUntilDelegate())
				{
					this.WaitUntilDelegate = null;
				}
				else
				{
					return false;
				}
			}
			if (this.AfterDelegate != null)
				return false;
			else
				return pPhysics.bActed;
		}

		/// <summary>
		/// This is the mirror of DoneWithTurn's final check, blocked as well by the player's input
		/// delay, by any set wait condition (not polled here) and by a pending After.
		/// </summary>
		public bool AllowedToAct()
		{
			if (this.IsPlayer() && DelayInput > 0.0)
				return false;
			if (this.WaitUntilDelegate != null)
				return false;
			if (this.AfterDelegate != null)
				return false;
			else
				return !this.pPhysics.bActed;
		}

		/// <summary>
		/// Showing is refused for dead or destroyed actors, but hiding is always allowed. A real
		/// change is copied to the skeleton and to every effect overlay's renderer. For a size-2
		/// actor, the cells north, east and north-east of CurrentCell are set visible whenever the
		/// flag changes, in either direction.
		/// </summary>
		public bool Visible
		{
			get { return this._Visible; }
			set
			{
				if (value == true && (this.bDestroyed || this.Dead))
				{
					return;
				}
				if (this._Visible != value)
				{
					this._Visible = value;
					this.pPhysics.Skeleton.Visible = value; //mirrors to the skeleton
					Effect effect;
					for (int index = 0; index < this.Effects.Count; ++index)
					{
						effect = Effects[index];
						if (effect.OverlayObject != null)
						{
								effect.OverlayObject.GetComponent<Renderer>().enabled = value;
						}
					}
					if (pPhysics == null || pPhysics.Size != 2 || CurrentCell == null) //Only large objects with a cell reveal their neighbouring cells
						return;
					Cell N = CurrentCell.GetCellFromDirection("N"); //Makes it visible if bigger then one cell
					Cell C = CurrentCell.GetCellFromDirection("E");
					Cell NC = null;
					if (N != null)
						NC = N.GetCellFromDirection("E");
					if (N != null)
						N.Visible = true;
					if (C != null)
						C.Visible = true;
					if (NC != null)
						NC.Visible = true;
				}
			}
		}

		/// <summary>
		/// All three play helpers pass straight to the skeleton and return the bone it reports.
		/// </summary>
		public SpriterAnimationBone PlaySpriterTagAnimation(string Animation, Action OnComplete = null) //Used to play animations based on tags
		{
			return pPhysics.Skeleton.PlaySpriterTagAnimation(Animation, OnComplete);
		}

		public SpriterAnimationBone PlaySpriterAnimation(string Animation, Action OnComplete) //Plays animations based on the animation name, used to get a function to do something at the end of an animation
		{
			return pPhysics.Skeleton.PlaySpriterAnimation(Animation, OnComplete);
		}

		public SpriterAnimationBone PlaySpriterAnimation(string Animation) //Plays animations based on the animation name
		{
			return pPhysics.Skeleton.PlaySpriterAnimation(Animation, null);
		}

		/// <summary>
		/// Rebuilds the "ExtraBone1" named bone from blueprint tags, and does nothing when the
		/// blueprint lacks that tag. "shadowhalf" uses a fixed forest shadow, "shadow" picks an
		/// image as below, and any other value is used as-is. After the bone is added, the optional
		/// opacity, scale, offset and rotation tags are applied, and the opacity and scale steps
		/// expect an exSprite on the bone object.
		/// </summary>
		public void UpdateShadow()
		{
			if (GetBlueprint().Tags.ContainsKey("ExtraBone1") == false)
				return;

			string Shadow = string.Empty;
			// Destroying the old bone first means a second call replaces the shadow instead of
			// adding another.
			if (pPhysics.Skeleton.HasNamedBone("ExtraBone1"))//Uses child bone system
				pPhysics.Skeleton.DestroyNamedBone("ExtraBone1");
			if (GetBlueprint().Tags["ExtraBone1"] == "shadowhalf")
			{
				Shadow = "BaseAtlas1,player_shadow_forest";
			}
			else if (GetBlueprint().Tags["ExtraBone1"] == "shadow") //Makes a shadow
			{
				// A ShadowImage tag wins. Otherwise level 1 gets the forest shadow, a dungeon name
				// containing "Ice" gets the ice-cave shadow, and everything else gets the cave
				// shadow.
				if (GetBlueprint().HasTag("ShadowImage"))//Custom image
				{
					Shadow = GetBlueprint().Tags["ShadowImage"];
				}
				else if(AdventureController._CurrentLevel == 1)//Differreant images
				{
					Shadow = "BaseAtlas1,player_shadow_forest";
				}
				else if(AdventureController._CurrentDungeon.Contains("Ice"))
				{
					Shadow = "BaseAtlas1,player_shadow_ice_cave";
				}
				else
				{
					Shadow = "BaseAtlas1,player_shadow_cave";
				}
			}
			else //Anything else, like a sprite or object
			{
				Shadow = GetBlueprint().Tags["ExtraBone1"];
			}
			// A leading '*' marks a blueprint name: "*Torch" creates a "Torch" actor and attaches
			// its shell. Anything else goes to CreateSprite as an image name.
			if(Shadow.Length > 0 && Shadow[0] == '*') //If given an object
				pPhysics.Skeleton.AddNamedBone("ExtraBone1", ActorFactory.Factory.CreateObject(Shadow.Substring(1, Shadow.Length - 1)).GetShell(), true);
			else //If given an image
			{
				pPhysics.Skeleton.AddNamedBone("ExtraBone1", SpriteManager.Instance.CreateSprite(Shadow), true);
				pPhysics.Skeleton.NamedBones["ExtraBone1"].BoneObject.GetComponent<exSprite>().anchor = exPlane.Anchor.MidCenter;
				// This default offset only lasts until an ExtraBone1Offset tag replaces it below.
				pPhysics.Skeleton.NamedBones["ExtraBone1"].Offset = new Vector3(0.0f, 8f, 4f);
			}
			float Val;
			if (GetBlueprint().Tags.ContainsKey("ExtraBone1Opacity"))
			{ //Custom opacity options on the shadow
				Val = Convert.ToSingle(GetBlueprint().Tags["ExtraBone1Opacity"], CultureInfo.InvariantCulture);
				pPhysics.Skeleton.NamedBones["ExtraBone1"].BoneObject.GetComponent<exSprite>().color = new Color(1.0f, 1.0f, 1.0f, Val);
			}
			// ExtraBone1Scale wins over SpriteScale; when both tags exist, only ExtraBone1Scale is
			// applied, uniformly on both axes.
			if (GetBlueprint().Tags.ContainsKey("ExtraBone1Scale"))
			{
				Val = Convert.ToSingle(GetBlueprint().Tags["ExtraBone1Scale"], CultureInfo.InvariantCulture);
				pPhysics.Skeleton.NamedBones["ExtraBone1"].BoneObject.GetComponent<exSprite>().ppfScale = new Vector2(Val, Val);
			}
			else if (GetBlueprint().Tags.ContainsKey("SpriteScale"))
			{
				float SpriteScale;
				SpriteScale = Convert.ToSingle(GetBlueprint().Tags["SpriteScale"], CultureInfo.InvariantCulture);
				pPhysics.Skeleton.NamedBones["ExtraBone1"].BoneObject.GetComponent<exSprite>().ppfScale = new Vector2(SpriteScale, SpriteScale);
			}
			// The tag must hold three comma-separated numbers in invariant form; for example,
			// "0,12.5,4" gives offset (0, 12.5, 4). Fewer than three fields throws
			// IndexOutOfRangeException.
			if (GetBlueprint().Tags.ContainsKey("ExtraBone1Offset"))
			{
				float OffsetA;
				float OffsetB;
				float OffsetC;
				OffsetA = Convert.ToSingle(GetBlueprint().Tags["ExtraBone1Offset"].Split(new char[]
				{
					','
				})[0], CultureInfo.InvariantCulture);
				OffsetB = Convert.ToSingle(GetBlueprint().Tags["ExtraBone1Offset"].Split(new char[]
				{
					','
				})[1], CultureInfo.InvariantCulture);
				OffsetC = Convert.ToSingle(GetBlueprint().Tags["ExtraBone1Offset"].Split(new char[]
				{
					','
				})[2], CultureInfo.InvariantCulture);
				pPhysics.Skeleton.NamedBones["ExtraBone1"].Offset = new Vector3(OffsetA, OffsetB, OffsetC);
			}
			// Three Euler angles in degrees, for example "0,0,45"; the result is written to the
			// world rotation, not the local one.
			if (GetBlueprint().Tags.ContainsKey("ExtraBone1Rotation"))
			{
				float RotX;
				float RotY;
				float RotZ;
				RotX = Convert.ToSingle(GetBlueprint().Tags["ExtraBone1Rotation"].Split(new char[]
				{
					','
				})[0], CultureInfo.InvariantCulture);
				RotY = Convert.ToSingle(GetBlueprint().Tags["ExtraBone1Rotation"].Split(new char[]
				{
					','
				})[1], CultureInfo.InvariantCulture);
				RotZ = Convert.ToSingle(GetBlueprint().Tags["ExtraBone1Rotation"].Split(new char[]
				{
					','
				})[2], CultureInfo.InvariantCulture);
				pPhysics.Skeleton.NamedBones["ExtraBone1"].BoneObject.transform.rotation = Quaternion.Euler(RotX, RotY, RotZ);
			}
		}

		/// <summary>
		/// Rebuilds the skeleton from nothing: the bone list is reset so that the root bone added
		/// here is at index 0, where CurrentAnimation, Color and WorldPosition look for it. A null,
		/// empty or "object" image gives a bare Bone; "x,y" gives a sprite bone; text without a
		/// comma logs an error and falls back to a bare Bone. Parts receive the "InitSkeleton"
		/// event only after the bones, remaps and idle animation exist, and the shadow is added
		/// last.
		/// </summary>
		public void InitSkeleton(string DefaultImage)
		{
			pPhysics.Skeleton.ParentActor = this;
			pPhysics.Skeleton.Bones = new List<Bone>();
			if (string.IsNullOrEmpty(DefaultImage))
			{
				pPhysics.Skeleton.AddBone(new Bone());
			} else if (DefaultImage != "object")
			{
				Bone Part;
				if (DefaultImage.Contains(","))
				{
					string[] StartInfo = DefaultImage.Split(new char[] { ',' }); 
					bool Reusable = GetBlueprint().HasTag("ReusableImage");
					// The first two comma fields go to the Bone constructor, with flags taken from
					// the Clickable and ReusableImage blueprint tags; any fields after the second
					// are ignored.
					Part = new Bone(StartInfo[0], StartInfo[1], true, this, GetBlueprint().HasTag("Clickable"), Reusable);
					if (HasTag("Image_Default_Scale"))
					{
						float num = Convert.ToSingle(GetBlueprint().GetTag("Image_Default_Scale", string.Empty), CultureInfo.InvariantCulture);
						Part.BoneObject.GetComponent<exSprite>().ppfScale = new Vector2(num, num);
					}
				}
				else
				{
					Part = new Bone();
					Debug.LogError("Tried to use default image with an atlas: " + DefaultImage);
				}
				// A bare Bone may have no BoneObject, so it is named only when one exists.
				if (Part.BoneObject != null)
					Part.BoneObject.name = DefaultImage;
				pPhysics.Skeleton.AddBone(Part);
			}
			else
			{
				pPhysics.Skeleton.AddBone(new Bone());
			}
			if (GetBlueprint().HasTag("ColorRemap"))
			{
				Debug.Log("Setting color remap to " + GetBlueprint().GetTag("ColorRemap", string.Empty));
				// Parsed as invariant "r,g,b"; for example, "1,0.5,0" becomes Color(1, 0.5, 0)
				// with alpha 1.
				string[] Colors = GetBlueprint().GetTag("ColorRemap", string.Empty).Split(new char[] { ',' });
				pPhysics.Skeleton.ColorRemap = new Color((float)Convert.ToDouble(Colors[0], CultureInfo.InvariantCulture), (float)Convert.ToDouble(Colors[1], CultureInfo.InvariantCulture), (float)Convert.ToDouble(Colors[2], CultureInfo.InvariantCulture));
			}
			// GO is first created here, so SetPosition, PlaySound and effect overlays depend on
			// InitSkeleton having run. GO is named after the blueprint and gets an ActorUpdateHook
			// unless the blueprint is tagged NoUpdates.
			this.GO = new GameObject();
			this.GO.name = this.Blueprint;
			if (!this.GetBlueprint().HasTag("NoUpdates"))
			{
				this.GO.AddComponent<ActorUpdateHook>().Parent = this;
			}
			// The Christmas remap takes priority while Rules.IsMerryChristmas is set; when neither
			// tag applies, the skeleton's ImageRemap is left as it was.
			if (Rules.IsMerryChristmas && GetBlueprint().HasTag("ChristmasImageRemap"))
			{//Sets image remap for events
				pPhysics.Skeleton.ImageRemap = ParseImageRemap(GetBlueprint().GetTag("ChristmasImageRemap", string.Empty));
			}
			else if (GetBlueprint().HasTag("ImageRemap"))
			{//Standard image remap
				pPhysics.Skeleton.ImageRemap = ParseImageRemap(GetBlueprint().GetTag("ImageRemap", string.Empty));
			}
			pPhysics.Skeleton.PlaySpriterTagAnimation("Animation_Idle", null);
			foreach (IPart Part in this.PartsByName.Values)
			{
				Part.FireEvent(new ActorEvent("InitSkeleton"));
			}
			UpdateShadow();
		}

		//is used to set image remaps based on the image itself
		public static Dictionary<string, SpriterAnimationBone.ImageRemapEntry> ParseImageRemap(string Remap)
		{
			// Input has the form "from=to;from=to". Empty input, or input with only empty entries
			// such as ";;", returns null rather than an empty map. An entry without '=' throws
			// IndexOutOfRangeException.
			if (string.IsNullOrEmpty(Remap))
				return null;
			Dictionary<string, SpriterAnimationBone.ImageRemapEntry> Result = null;
			foreach (string itp in Remap.Split(new char[]
			{
			  ';'
			}))
			{
				if (itp != null && !(itp == string.Empty))
				{
					if (Result == null)
					{
						
						Result = new Dictionary<string, SpriterAnimationBone.ImageRemapEntry>();
					}
					string[] strArray = itp.Split(new char[]
					{
					  '='
					});
					string key;
					// A side without a comma gets "blockhead_animation," prefixed. For example,
					// "head=atlas2,head_red;arm=arm2" maps "blockhead_animation,head" to
					// "atlas2,head_red" and "blockhead_animation,arm" to
					// "blockhead_animation,arm2".
					if (strArray[0].Contains(","))
						key = strArray[0];
					else
						key = "blockhead_animation," + strArray[0];
					// When a short key repeats, the later entry overwrites the earlier one instead
					// of throwing on Add.
					if (strArray[1].Contains(","))
						if (Result.ContainsKey("blockhead_animation," + strArray[0]))
							Result[key] = new SpriterAnimationBone.ImageRemapEntry(strArray[1]);
						else
							Result.Add(key, new SpriterAnimationBone.ImageRemapEntry(strArray[1]));
					else if (Result.ContainsKey("blockhead_animation," + strArray[0]))
						Result[key] = new SpriterAnimationBone.ImageRemapEntry("blockhead_animation," + strArray[1]);
					else
						Result.Add(key, new SpriterAnimationBone.ImageRemapEntry("blockhead_animation," + strArray[1]));
				}
			}
			return Result;
		}

		/// <summary>
		/// Only records the target on the physics part; nothing here moves the actor.
		/// </summary>
		public void WalkTo(Vector3 Pos)
		{
			pPhysics.WalkTarget = Pos;
		}

		/// <summary>
		/// Moves GO and the physics position together; it does not call Skeleton.SetPosition, which
		/// the WorldPosition setter uses.
		/// </summary>
		public void SetPosition(Vector3 Pos)
		{
			GO.transform.position = Pos;
			pPhysics.Position = Pos;
		}

		public GameController CurrentController
		{
			get
			{
				return GameController.CurrentController;
			}
		}

		/// <summary>
		/// Adds half a unit on each axis and keeps the camera's z; for example, a position of (3,
		/// 7) puts the camera at (3.5, 7.5).
		/// </summary>
		public void CenterCamera()
		{
			CurrentController.MapCamera.transform.position = new Vector3(pPhysics.Position.x + 0.5f, pPhysics.Position.y + 0.5f, CurrentController.MapCamera.transform.position.z);
		}

		/// <summary>
		/// This is reference equality with the controller's current player.
		/// </summary>
		public bool IsPlayer()
		{
			return this == CurrentController.Player;
		}

		/// <summary>
		/// The field is cleared before the call so that a delegate which itself calls After
		/// schedules a fresh delegate instead of chaining onto the one now running. On an exception
		/// it is cleared again, discarding anything the delegate had scheduled before throwing.
		/// </summary>
		public void ExecuteAfterDelegate() //Used to execute delayed commands
		{
			this.AfterWait = 0.0f;
			try
			{
				Action del = this.AfterDelegate;
				this.AfterDelegate = null;
				if (del != null)
					del();
			}
			catch (Exception ex)
			{
				Debug.LogError("Error executing After delegate: " + ex.ToString());
				this.AfterDelegate = null;
			}
		}

		/// <summary>
		/// The part is added only when missing; an existing Follow part keeps its original target
		/// and offset, and A and O are ignored. GetPart&lt;Follow&gt; finds it only if the part's
		/// Name is "Follow".
		/// </summary>
		public void Follow(Actor A, Vector3 O)
		{
			if (!HasPart("Follow"))
			{
				this.AddPart(new Follow(A, O)); //Creates the part if needed
			}
			GetPart<Follow>().Update(); //Executes it
		}

		/// <summary>
		/// Runs per frame in this order: input delay, After timer, then parts in list order. An
		/// After delegate runs in the same frame its timer crosses zero. Parts.Count is re-read
		/// each pass, so a part added during an update is updated in the same frame.
		/// </summary>
		public void Update()
		{ //Updates all of the objects information, like delayinput
			if (this.bDestroyed)
				return;
			if (DelayInput > 0.0) //Handle delayed input
				this.DelayInput -= Time.deltaTime;
			if (AfterWait > 0.0) //Handle the delay of After
			{
				this.AfterWait -= Time.deltaTime;
				if (AfterWait <= 0.0)
					this.ExecuteAfterDelegate();
			}
			for (int i = 0; i < Parts.Count; i++)
			{
				IPart Part = this.Parts[i];
				Part.Update();
			}
		}

		/// <summary>
		/// Acts on GO's single AudioSource, the one PlaySound reuses; it does nothing when
		/// PlaySound has never added one.
		/// </summary>
		public void StopSound(string Name)
		{
			AudioSource A = this.GO.GetComponent<AudioSource>();
			if (A != null)
			{
				A.Stop();
			}
		}

		public void SetVolume(string Name, float Volume)
		{
			AudioSource A = this.GO.GetComponent<AudioSource>();
			if (A != null)
			{
				A.volume = Volume;
			}
		}

		/// <summary>
		/// This one and PlaySound(string) go through SoundManager rather than GO's AudioSource,
		/// logging any exception instead of letting it escape.
		/// </summary>
		public void PlayOneoffSound(string Name)
		{
			try
			{
				SoundManager.PlaySound(Name);
			}
			catch (Exception e)
			{
				Debug.LogError("PlaySound exception: " + e.ToString());
			}
		}

		public void PlaySound(string Name)
		{
			try { SoundManager.PlaySound(Name); }
			catch (Exception e)
			{
				Debug.LogError("PlaySound exception: " + e.ToString());
			}
		}

		/// <summary>
		/// The sound is skipped while GO's AudioSource is still playing, so a new sound never cuts
		/// off the current one.
		/// </summary>
		public void PlaySoundOnly(string Name, float PitchRandomNess, float VolumeRandomness)
		{
			AudioSource SoundPlayer = GO.GetComponent<AudioSource>();
			if (SoundPlayer == null || SoundPlayer.isPlaying == false)
			{
				PlaySound(Name, false, PitchRandomNess, VolumeRandomness, 0, 0);
			}
		}

		public void PlaySound(string Name, float PitchRandomNess, float VolumeRandomness)
		{
			PlaySound(Name, false, PitchRandomNess, VolumeRandomness, 0, 0);
		}

		/// <summary>
		/// Reuses or adds one AudioSource on GO, so each call replaces whatever clip that source
		/// was playing; nothing happens after Destroy has cleared GO. A nonzero randomness r picks
		/// a value uniformly in [1-r, 1+r] and ignores the matching Mod; for example, r = 0.1 gives
		/// pitch 0.9 to 1.1. A zero randomness gives 1 + Mod.
		/// </summary>
		public void PlaySound(string Name, bool bLoop, float PitchRandomness, float VolumeRandomness, float PitchMod, float VolumeMod)
		{
			if (GO != null)
			{
				AudioSource SoundPlayer = GO.GetComponent<AudioSource>(); //Try to get the sound player
				if (SoundPlayer == null)
				{
					SoundPlayer = GO.AddComponent<AudioSource>(); //or add a sound player
				}
				if (PitchRandomness == 0)
				{
					SoundPlayer.pitch = 1 + PitchMod;
				}
				else
				{
					SoundPlayer.pitch = UnityEngine.Random.Range(1 - PitchRandomness, 1 + PitchRandomness);
				}
				if (VolumeRandomness == 0)
				{
					SoundPlayer.volume = 1 + VolumeMod;
				}
				else
				{
					SoundPlayer.volume = UnityEngine.Random.Range(1 - VolumeRandomness, 1 + VolumeRandomness);
				}
				// Linear rolloff out to 100000 units with no doppler keeps distance and motion
				// from audibly changing the sound at normal map scales.
				SoundPlayer.rolloffMode = AudioRolloffMode.Linear;
				SoundPlayer.dopplerLevel = 0;
				SoundPlayer.loop = bLoop;
				SoundPlayer.maxDistance = 100000;
				SoundPlayer.clip = SoundManager.GetClip(Name);
				SoundPlayer.Play();
			}
		}

		public string GetProperty(string PropertyName, string Default = "")
		{
			if (!this.Property.ContainsKey(PropertyName))
				return Default;
			return this.Property[PropertyName];
		}

		/// <summary>
		/// Created on first read; the setter may replace the map or set it to null, and the next
		/// read then creates an empty one.
		/// </summary>
		public Dictionary<string, string> Property
		{
			get
			{
				if (this._Property == null)
				{
					this._Property = new Dictionary<string, string>();
				}
				return this._Property;
			}
			set
			{
				_Property = value;
			}
		}

		/// <summary>
		/// Parses with the current culture; a stored value that is not a whole number makes Convert
		/// throw FormatException.
		/// </summary>
		public long GetLongProperty(string sProperty, long Default = 0L)
		{
			if (!this.Property.ContainsKey(sProperty))
				return Default;
			return Convert.ToInt64(this.Property[sProperty]);
		}

		public int GetIntProperty(string sProperty)
		{
			if (!this.Property.ContainsKey(sProperty))
				return 0;
			return Convert.ToInt32(this.Property[sProperty]);
		}

		public void SetLongProperty(string sProperty, long Value)
		{
			if (!this.Property.ContainsKey(sProperty))
				this.Property.Add(sProperty, Value.ToString());
			else
				this.Property[sProperty] = Value.ToString();
		}


		/// <summary>
		/// A missing key starts from the given value. For example, ModIntProperty("Kills", 2)
		/// stores "2", and a later ModIntProperty("Kills", 3) stores "5".
		/// </summary>
		public void ModIntProperty(string sProperty, int Value)
		{
			if (!this.Property.ContainsKey(sProperty))
				this.Property.Add(sProperty, Value.ToString());
			else
			{
				int num = Convert.ToInt32(this.Property[sProperty]);
				this.Property[sProperty] = (num + Value).ToString(); //This just adds things togeather
			}
		}

		/// <summary>
		/// Created on first read, so this getter never returns null.
		/// </summary>
		public List<Effect> Effects
		{
			get
			{
				if (this._Effects == null)
				{
					this._Effects = new List<Effect>();
				}
				return this._Effects;
			}
		}

		public List<Actor> GetWholeInventory()
		{
			List<Actor> gameObjectList = new List<Actor>();
			return gameObjectList;
		}

		public void TakeObject(List<Actor> GOList)
		{
			foreach (Actor go in GOList)
			{
				this.TakeObject(go);
			}
		}

		/// <summary>
		/// Creates n new actors from the blueprint and offers each to this actor in turn; n of zero
		/// or less creates nothing.
		/// </summary>
		public void TakeObject(string Blueprint, int n)
		{
			for (int index = 0; index < n; ++index)
			{
				this.TakeObject(ActorFactory.Factory.CreateObject(Blueprint));
			}
		}

		public void TakeObject(string Blueprint)
		{
			this.TakeObject(ActorFactory.Factory.CreateObject(Blueprint));
		}

		/// <summary>
		/// The actual transfer is left to whatever listens for "CommandTakeObject"; GO is returned
		/// whatever the listeners decide.
		/// </summary>
		public Actor TakeObject(Actor GO)
		{
			this.FireEvent(new ActorEvent("CommandTakeObject", "Object", GO));
			return GO;
		}

		/// <summary>
		/// The "ApplyEffect" event still fires, with a null Owner, but its result is ignored, so
		/// listeners can observe without vetoing. The effect is added only if "ForceApplyEffect"
		/// passes and Apply succeeds. Unlike ApplyEffect, this path assigns no display slot,
		/// overlay or SplitStack event, and E.Object stays set even when the effect is rejected.
		/// </summary>
		public void ForceApplyEffect(Effect E)
		{
			ActorEvent Event = new ActorEvent("ApplyEffect");
			Event.AddParameter("Effect", E);
			Event.AddParameter("Owner", null);
			this.FireEvent(Event, false);
			E.Object = this;
			if (!this.FireEvent("ForceApplyEffect") || !E.Apply(this))
				return;
			E.Register(this);
			this.Effects.Add(E);
		}

		/// <summary>
		/// Centres the row of icon bones: the first pass counts effects with a positive duration
		/// and an existing icon bone, and the second pass places every effect whose icon bone
		/// exists, 40 units apart, with its text 12 units to the right.
		/// </summary>
		public void RepositionEffects()
		{
			int Index;
			int ShownCount = 0;
			for (Index = 0; Index < this.Effects.Count; ++Index)
			{
				if (this.Effects[Index].Duration > 0 && this.Effects[Index].Object.pPhysics.Skeleton.HasNamedBone("Effect" + this.Effects[Index].nEffect))
					++ShownCount;
			}
			// For example, three shown icons give StartX = -40, so they land at x = -40, 0 and 40.
			int StartX = -20 * (ShownCount - 1);
			int Slot = 0;
			for (int index2 = 0; index2 < this.Effects.Count; ++index2)
			{
				if (this.Effects[index2].DisplayName == "Shielded") 
				{
					this.Effects[index2].Object.pPhysics.Skeleton.NamedBones["ShieldWall"].Offset = new Vector3(StartX + 40 * Slot, 78f, -100f);
				}
				// Each effect's bones are looked up on the effect's own Object, not on this
				// actor's skeleton.
				if (this.Effects[index2].Object.pPhysics.Skeleton.HasNamedBone("Effect" + this.Effects[index2].nEffect))
				{ //Sets them next to each other
					this.Effects[index2].Object.pPhysics.Skeleton.NamedBones["Effect" + this.Effects[index2].nEffect].Offset = new Vector3(StartX + 40 * Slot, 63f, -100f);
					this.Effects[index2].Object.pPhysics.Skeleton.NamedBones["EffectText" + this.Effects[index2].nEffect].Offset = new Vector3(12 + StartX + 40 * Slot, 62f, -102f); //Sets the font too
					++Slot;
				}
			}
		}

		/// <summary>
		/// Listeners may veto through the "ApplyEffect" event, and E.Apply may refuse; only when
		/// both pass is the effect registered, stored and returned true. For the player it also
		/// gets a display slot, and an Overlay sprite is attached in any case. A "SplitStack" event
		/// with Number 1 and NoRemove then fires before the method returns.
		/// </summary>
		public bool ApplyEffect(Effect E)
		{
			ActorEvent Event = new ActorEvent("ApplyEffect");
			Event.AddParameter("Effect", E);
			if (this.FireEvent(Event, false))
			{
				E.Object = this;
				if (E.Apply(this))
				{
					E.Register(this);
					this.Effects.Add(E);
					if (this.IsPlayer())
					{ //Creates image and text effects
						// nEffect is set only for the player; RemoveEffect treats -1 as having no
						// display to remove.
						int nEffect = this.EffectCount;
						E.nEffect = EffectCount;
						++this.EffectCount;
						// Effects with no Icon that do not force a duration display get a control
						// in the Dungeon view; for example, slot 1 sits at x = 530 and slot 3 at x
						// = 658. All other effects get icon and text bones on the actor's
						// skeleton. RemoveEffect tests the same condition to find which display to
						// destroy.
						if (string.IsNullOrEmpty(E.Icon) && !E.bForceDuration)
						{
							AdventureController.Controller.Views["Dungeon"].AddControl("Effect" 
                                                                                       + nEffect, new ViewImage(E.Image, exPlane.Anchor.TopRight, ViewControlAnchor.TopLeft, 
                                                                                                                           new Vector3(450 + 64 * (nEffect - 1) + 80, -40f, -100f), false, 1f, null, false));
							AdventureController.Controller.Views["Dungeon"]["Effect"
                                                                            + nEffect].AddElement("Text", AssetManager.SmallFontInstance, true);
							AdventureController.Controller.Views["Dungeon"]["Effect"
                                                                            + nEffect].Elements["Text"].transform.parent = AdventureController.Controller.Views["Dungeon"]["Effect"
                                                                                                                                                                               + nEffect].Elements["ButtonFace"].transform;
							AdventureController.Controller.Views["Dungeon"]["Effect" 
                                                                            + nEffect].Elements["Text"].transform.localPosition = new Vector3(-45f, -45f, -101f);
							AdventureController.Controller.Views["Dungeon"]["Effect" 
                                                                            + nEffect].Elements["Text"].GetComponent<exSpriteFont>().text = E.Duration.ToString();
							// The new control is enabled only while the Dungeon view is the
							// current view.
							if (AdventureController.Controller.Views.CurrentView.ViewID == "Dungeon")
								AdventureController.Controller.Views["Dungeon"]["Effect" 
                                                                                + nEffect].Enable();
							AdventureController.Controller.Views["Dungeon"].InternalLayout(false);
						}
						else
						{//Number Text
							// A null Icon is replaced with a blank image so that the text bone
							// still has an icon bone beside it.
							if (E.Icon == null)
								E.Icon = "BaseAtlas1,Blank";
							E.Object.pPhysics.Skeleton.AddNamedBone("Effect" + nEffect, SpriteManager.Instance.CreateSprite(E.Icon), true).Offset = new Vector3(nEffect * 16 - 1, 63f, -100f);
							E.Object.pPhysics.Skeleton.AddNamedBone("EffectText" + nEffect, AssetManager.TinyFontInstance, true).Offset = new Vector3(12 + (nEffect * 16 - 1), 62f, -102f);
							E.Object.pPhysics.Skeleton.NamedBones["EffectText" + nEffect].BoneObject.GetComponent<exSpriteFont>().text = E.Duration.ToString();
							E.Object.pPhysics.Skeleton.NamedBones["EffectText" + nEffect].BoneObject.GetComponent<exSpriteFont>().ppfScale = new Vector2(0.9f, 0.9f);
							this.RepositionEffects();
						}
					}
					// The overlay is parented to GO at z -107 plus OverlayOffset. It starts hidden
					// when the actor is hidden, and the Visible setter toggles its renderer later.
					if (E.Overlay != null && !(E.Overlay == string.Empty))
					{ //Special effect part
						GameObject go = SpriteManager.Instance.CreateSprite(E.Overlay);
						go.transform.parent = this.GO.transform;
						go.transform.localPosition = new Vector3(0.0f, 0.0f, -107f) + E.OverlayOffset;
						if (E.bUseScale && E.Object.HasTag("OverlayScale"))
						{ //changes scale
							float num = Convert.ToSingle(E.Object.GetBlueprint().GetTag("OverlayScale", string.Empty), CultureInfo.InvariantCulture);
							go.GetComponent<exSprite>().ppfScale = new Vector2(num, num);
						}
						E.OverlayObject = go; //Overlay applied
						if (!this.Visible)
							go.GetComponent<Renderer>().enabled = false;
					}
					ActorEvent SplitEvent = new ActorEvent("SplitStack"); 
					SplitEvent.AddParameter("Number", 1);
					SplitEvent.AddParameter("NoRemove", true);
					this.FireEvent(SplitEvent, false);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Only Event.bCancelled stops removal; the value FireEvent returns is ignored. E.Object is
		/// captured before being cleared, because any icon bones live on that actor's skeleton.
		/// </summary>
		public void RemoveEffect(Effect E) 
		{
			ActorEvent Event = new ActorEvent("RemoveEffect");
			Event.AddParameter("Effect", E);
			this.FireEvent(Event, false);
			if (Event.bCancelled)
				return;
			Actor Val = E.Object;
			E.Remove(this);
			E.Unregister(this);
			this.Effects.Remove(E);
			E.Object = null;
			if (E.OverlayObject != null)
			{
				UnityEngine.Object.Destroy(E.OverlayObject);
				E.OverlayObject = null;
			}
			// An nEffect of -1 marks an effect that has no display to remove.
			if (E.nEffect == -1)
				return;
			if (string.IsNullOrEmpty(E.Icon) && !E.bForceDuration)
				AdventureController.Controller.Views["Dungeon"].DestroyControl("Effect" + E.nEffect);
			else
			{
				Val.pPhysics.Skeleton.DestroyNamedBone("Effect" + E.nEffect);
				Val.pPhysics.Skeleton.DestroyNamedBone("EffectText" + E.nEffect);
			}
		}

		/// <summary>
		/// Matches case-insensitively on a substring of the display name, without stripping
		/// formatting, and removes only the first match; for example, "heart" removes the first
		/// effect whose name contains HEART.
		/// </summary>
		public void RemoveEffect(string Ef) //As suggested by name, removes an effect item, ie, Dehydrated or Heart Arrow
		{
			Effect effect = null;
			string str = Ef.ToUpper();
			foreach (Effect E in this.Effects)
			{
				if (E.DisplayName.ToUpper().Contains(str))
				{
					effect = E;
					break;
				}
			}
			if (effect == null)
				return;
			this.RemoveEffect(effect);
		}

		/// <summary>
		/// This is the straight-line distance between cell coordinates; for example, from (0, 0) to
		/// a cell at (3, 4) it is 5.
		/// </summary>
		public float CellDistanceTo(int x, int y) //Determine how far something is from a location
		{
			return Vector2.Distance(new Vector2(x, y), new Vector2(CurrentCell.x, CurrentCell.y));
		}

		/// <summary>
		/// The cast truncates; for example, a diagonal of 2.83 cells becomes 2.
		/// </summary>
		public int CellDistanceTo(Actor A)
		{
			return (int)Vector2.Distance(new Vector2(A.CurrentCell.x, A.CurrentCell.y), new Vector2(CurrentCell.x, CurrentCell.y));
		}

		public float DistanceTo(Actor A) //Gets how far away another actor is
		{
			return Vector2.Distance(A.pPhysics.Position, this.pPhysics.Position);
		}

		/// <summary>
		/// This property, DisplayNameOnly and ShortDisplayName all return the blueprint name
		/// unchanged.
		/// </summary>
		public string DisplayNameOnlyDirect
		{
			get { return this.Blueprint;}
		}

		public string DisplayNameOnly
		{
			get { return this.Blueprint; }
		}

		public string ShortDisplayName
		{
			get { return this.Blueprint; }
		}

		public string its
		{
			get
			{
				if (DisplayNameOnlyStripped.Length == 0)
					return "its";
				else if (char.IsUpper(DisplayNameOnlyStripped[0]))
					return "his";
				else
					return "his";
			}
		}

		public string it
		{
			get
			{
				if (DisplayNameOnlyStripped.Length == 0)
					return "it";
				else if (char.IsUpper(DisplayNameOnlyStripped[0]))
					return "he";
				else
					return "he";
			}
		}

		/// <summary>
		/// The article is dropped when the stripped name starts with an uppercase letter: "Goblin"
		/// gives "" and "goblin" gives "The ". An empty name also gives "The ".
		/// </summary>
		public string The
		{
			get
			{
				if (DisplayNameOnlyStripped.Length == 0)
					return "The ";
				else if (char.IsUpper(DisplayNameOnlyStripped[0]))
					return "";
				else
					return "The ";
			}
		}

		public string the
		{
			get
			{
				if (DisplayNameOnlyStripped.Length == 0)
					return "the ";
				else if (char.IsUpper(DisplayNameOnlyStripped[0]))
					return "";
				else
					return "the ";
			}
		}

		/// <summary>
		/// The blueprint's DisplayName tag takes priority, then CustomName, then the blueprint
		/// name.
		/// </summary>
		public string DisplayName
		{
			get
			{
				if (HasTag("DisplayName"))
				{
					return GetBlueprint().GetTag("DisplayName", string.Empty);
				}
				return CustomName ?? DisplayNameOnly;
			}
			set
			{
				;
			}
		}

		public string DisplayNameOnlyStripped
		{
			get
			{
				return StripFormatting(DisplayNameOnly);
			}
		}

		public string DisplayNameStripped
		{
			get
			{
				return StripFormatting(DisplayName);
			}
		}

		/// <summary>
		/// Drops each '^' together with the character after it, while "^^" yields a literal '^';
		/// for example, "a^rb^^c" becomes "ab^c". A lone '^' at the very end reads past the string
		/// and throws IndexOutOfRangeException.
		/// </summary>
		public static string StripBackgroundFormatting(string s) //Used to remove 'background' formatting
		{
			StringBuilder StringB = new StringBuilder(string.Empty);
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '^')
				{
					StringB.Append(s[i]);
				}
				else if (s[i] == '^')
				{
					i++;
					if (s[i] == '^')
					{
						StringB.Append("^");
					}
				}
			}
			return StringB.ToString();
		}

		/// <summary>
		/// Uppercases only plain text and copies each '^' or '&amp;' code pair unchanged; for
		/// example, "&amp;ygold^k" becomes "&amp;yGOLD^k".
		/// </summary>
		public static string ToUpperExceptFormatting(string s)
		{
			StringBuilder StringB = new StringBuilder(string.Empty);
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '^' && s[i] != '&')
				{
					StringB.Append(s[i].ToString().ToUpper());
				}
				else if (s[i] == '^')
				{ //If it hits the start char, copy the info directly
					i++;
					if (s[i] == '^')
					{
						StringB.Append("^");
					}
					else
					{
						StringB.Append("^" + s[i]);
					}
				}
				else if (s[i] == '&')
				{ //If its the color char, copy the data directly
					i++;
					if (s[i] == '&')
					{
						StringB.Append("&");
					}
					else
					{
						StringB.Append("&" + s[i]);
					}
				}
			}
			return StringB.ToString();
		}

		//Removes text formatting with both '&' and '^' along with the code that follows them
		public static string StripFormatting(string s)
		{
			// "^^" and "&&" each yield one literal character, and every other code pair is
			// dropped; for example, "&Rred&& ^kx" becomes "red& x". A trailing lone marker throws
			// IndexOutOfRangeException.
			StringBuilder StringB = new StringBuilder(string.Empty);
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '^' && s[i] != '&')
				{
					StringB.Append(s[i]);
				}
				else if (s[i] == '^')
				{
					i++;
					if (s[i] == '^')
					{
						StringB.Append("^");
					}
				}
				else if (s[i] == '&')
				{
					i++;
					if (s[i] == '&')
					{
						StringB.Append("&");
					}
				}
			}
			return StringB.ToString();
		}

		/// <summary>
		/// A key stays in the map after its last listener is unregistered, so this can return true
		/// for an event that has no listeners left.
		/// </summary>
		public bool HasRegisteredEvent(string Event)
		{ //Checks both parts and effects
			return this.RegisteredPartEvents != null && this.RegisteredPartEvents.ContainsKey(Event) || this.RegisteredEffectEvents != null && this.RegisteredEffectEvents.ContainsKey(Event);
		}

		/// <summary>
		/// Duplicate registrations are kept, and the effect then receives the event once per
		/// registration; unregistering removes every copy.
		/// </summary>
		public void RegisterEffectEvent(Effect Ef, string Event)
		{
			if (this.RegisteredEffectEvents == null)
				this.RegisteredEffectEvents = new Dictionary<string, List<Effect>>();
			if (!this.RegisteredEffectEvents.ContainsKey(Event))
				this.RegisteredEffectEvents.Add(Event, new List<Effect>());
			this.RegisteredEffectEvents[Event].Add(Ef);
		}

		public void UnregisterEffectEvent(Effect Ef, string Event)
		{
			if (this.RegisteredEffectEvents == null)
				return;
			if (this.RegisteredEffectEvents.ContainsKey(Event))
			{
				while (this.RegisteredEffectEvents[Event].Contains(Ef))
					this.RegisteredEffectEvents[Event].Remove(Ef);
			}
		}

		public void RegisterPartEvent(IPart Ef, string Event)
		{
			if (this.RegisteredPartEvents == null)
				this.RegisteredPartEvents = new Dictionary<string, List<IPart>>();
			if (!this.RegisteredPartEvents.ContainsKey(Event))
				this.RegisteredPartEvents.Add(Event, new List<IPart>());
			this.RegisteredPartEvents[Event].Add(Ef);
		}

		public void UnregisterPartEvent(IPart Ef, string Event)
		{
			if (this.RegisteredPartEvents == null)
				return;
			if (this.RegisteredPartEvents.ContainsKey(Event))
			{
				while (this.RegisteredPartEvents[Event].Contains(Ef))
					this.RegisteredPartEvents[Event].Remove(Ef);
			}
		}

		/// <summary>
		/// The event is built from the ID alone, with no parameters.
		/// </summary>
		public bool FireEvent(string ID)
		{
			return FireEvent(new ActorEvent(ID));
		}

		/// <summary>
		/// Refreshes the duration text of each active player effect that has a slot, through the
		/// same two display paths ApplyEffect chose. The skeleton path reads the controller's
		/// Player, not E.Object.
		/// </summary>
		public void UpdateEffectImages()
		{
			if (this.Effects == null)
				return;
			foreach (Effect E in this.Effects)
			{
				if (E.Duration > 0 && this.IsPlayer() && E.nEffect > 0)
				{
					if (string.IsNullOrEmpty(E.Icon) && !E.bForceDuration)
						AdventureController.Controller.Views["Dungeon"]["Effect" + E.nEffect].Elements["Text"].GetComponent<exSpriteFont>().text =
							E.Duration.ToString();
					else
						AdventureController.Controller.Player.pPhysics.Skeleton.NamedBones["EffectText" + E.nEffect].BoneObject.GetComponent<exSpriteFont>().text = E.Duration.ToString();
				}
			}
		}

		/// <summary>
		/// Runs when "BeforeBeginTurn" reaches FireEvent. Each effect ticks and then loses one turn
		/// if its duration is positive; CleanEffects then removes everything at zero or below. An
		/// effect with duration 1 therefore ticks once and is removed in the same call.
		/// </summary>
		public void TickEffects()
		{
			if (this.Effects == null)
				return;
			foreach (Effect E in this.Effects)
			{
				E.Tick(); //Just calls the effect
				if (E.Duration > 0)
					--E.Duration;
				if (E.Duration > 0 && this.IsPlayer() && E.nEffect > 0) //Updates the player's effect UI object if needed
				{
					if (string.IsNullOrEmpty(E.Icon) && !E.bForceDuration)
						AdventureController.Controller.Views["Dungeon"]["Effect" + E.nEffect].Elements["Text"].GetComponent<exSpriteFont>().text =
							E.Duration.ToString();
					else
						AdventureController.Controller.Player.pPhysics.Skeleton.NamedBones["EffectText" + E.nEffect].BoneObject.GetComponent<exSpriteFont>().text = E.Duration.ToString();
				}
			}
			this.CleanEffects();
		}

		/// <summary>
		/// The move happens only when a neighbouring cell exists in that direction ("N", "E" and so
		/// on) and is empty; the result is false otherwise.
		/// </summary>
		public bool Push(string Direction)
		{
			if (this.CurrentCell == null)
				return false;
			Cell currentCell = this.CurrentCell.GetCellFromDirection(Direction);
			if (currentCell == null)
				return false;
			if (!currentCell.IsEmpty()) 
				return false;
			this.CurrentCell.RemoveActor(this);
			currentCell.AddActor(this); //Pushes it
			return true;
		}

		/// <summary>
		/// A destroyed actor answers true without dispatching anything. Effect listeners run before
		/// part listeners, each in registration order, and the first one that returns false stops
		/// dispatch and makes the whole call return false.
		/// </summary>
		public virtual bool FireEvent(ActorEvent E, bool bCloneTargets = false)
		{
			if (this.bDestroyed)
				return true; //If destroyed
			// Effects tick before the event reaches any listener, so listeners already see the
			// updated durations.
			if (E.ID == "BeforeBeginTurn")
				TickEffects(); //Update effects
			// With "Obliterate", only "OnDestroyObject" (marked Obliterate) fires, and the
			// DestroyObject listeners are skipped. For a non-player actor, when both
			// "BeforeDestroyObject" and "OnDestroyObject" pass, the call returns true without
			// reaching the listeners; otherwise, and always for the player, it falls through to
			// normal dispatch.
			if (E.ID == "DestroyObject")
			{ //Cleans up an object that dies
				if (E.HasParameter("Obliterate"))
				{
					this.FireEvent(new ActorEvent("OnDestroyObject", "Obliterate", true));
					return true;
				}
				else if (!this.IsPlayer()
                         && this.FireEvent(new ActorEvent("BeforeDestroyObject"))
                         && this.FireEvent(new ActorEvent("OnDestroyObject")))
					return true;
			}
			List<Effect> effectList;
			if (this.RegisteredEffectEvents != null
                && this.RegisteredEffectEvents.TryGetValue(E.ID, out effectList))
			{
				for (int index = 0; index < effectList.Count; index++)
				{
					if (!effectList[index].FireEvent(E)) //fire effects
						return false;
				}
			}
			List<IPart> partList;
			if (this.RegisteredPartEvents != null
                && this.RegisteredPartEvents.TryGetValue(E.ID, out partList))
			{
				for (int index = 0; index < partList.Count; index++) //Like effect, but parts fire them
				{
					if(!partList[index].FireEvent(E))
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Removing an effect changes the list, so the scan restarts from a fresh copy after each
		/// successful removal. An effect still present after RemoveEffect (a cancelled removal) is
		/// passed over so that the loop can end. The icons are re-centred last.
		/// </summary>
		public void CleanEffects() //cleans out effects when they hit 0 turns left
		{ 
			bool bRemoved = true;
			while (bRemoved)
			{
				bRemoved = false;
				foreach (Effect E1 in this.Effects.ToArray())
				{
					if (E1.Duration <= 0)
					{
						this.RemoveEffect(E1);
						if (this.Effects.Contains(E1))
							continue;
						bRemoved = true;
						break;
					}
				}
			}
			this.RepositionEffects();
		}

		/// <summary>
		/// Matches the runtime type exactly, so subclasses do not count. Breaking right after the
		/// removal also avoids changing Effects while foreach is still enumerating it.
		/// </summary>
		public bool RemoveEffect(Type EffectType)
		{
			foreach (Effect E in this.Effects)
			{
				if (E.GetType() == EffectType)
				{
					this.RemoveEffect(E);
					break;
				}
			}
			return false;
		}

		/// <summary>
		/// Both actors having the effect, or both lacking it, counts as a match.
		/// </summary>
		public bool PhasedMatches(Actor GO)
		{ //Checks that both this and the input actor are both phased or not
			if (GO.HasEffect(Type.GetType("XRL.World.Parts.Effects.Phased")) == this.HasEffect(Type.GetType("XRL.World.Parts.Effects.Phased")))

				return true;
			return false;
		}

		/// <summary>
		/// Both the Phased and the Flying states must match between the two actors.
		/// </summary>
		public bool SamePhaseAs(Actor GO)
		{
			if (GO.HasEffect(Type.GetType("XRL.World.Parts.Effects.Phased")) == this.HasEffect(Type.GetType("XRL.World.Parts.Effects.Phased"))
                && GO.HasEffect(Type.GetType("XRL.World.Parts.Effects.Flying")) == this.HasEffect(Type.GetType("XRL.World.Parts.Effects.Flying")))
				return true;
			return false;
		}

		public bool HasTag(string TagName)
		{
			return GetBlueprint().HasTag(TagName);
		}
		
		/// <summary>
		/// This is an exact, case-insensitive match on the name with formatting stripped, and only
		/// effects with turns left count. GetEffects and GetEffect below match the same way but
		/// ignore duration.
		/// </summary>
		public bool HasEffect(string EffectType)
		{
			string upper = EffectType.ToUpper();
			foreach (Effect E in this.Effects)
			{
				if (StripFormatting(E.DisplayName).ToUpper() == upper && E.Duration > 0)
					return true;
			}
			return false;
		}

		public bool HasEffect(Type EffectType)
		{
			foreach (Effect E in this.Effects)
			{
				if (E.GetType() == EffectType && E.Duration > 0)
					return true;
			}
			return false;
		}

		public List<Effect> GetEffects(string EffectType)
		{
			List<Effect> list = new List<Effect>();
			string upper = EffectType.ToUpper();
			foreach (Effect E in this.Effects)
			{
				if (StripFormatting(E.DisplayName).ToUpper() == upper)
				{
					list.Add(E);
				}
			}
			return list;
		}

		public Effect GetEffect(string EffectType)
		{
			string upper = EffectType.ToUpper();
			foreach (Effect E in this.Effects)
			{
				if (StripFormatting(E.DisplayName).ToUpper() == upper)
				{
					return E;
				}
			}
			return null;
		}

		public Effect GetEffect(Type EffectType)
		{
			foreach (Effect E in this.Effects)
			{
				if (E.GetType() == EffectType)
					return E;
			}
			return null;
		}
		
		public bool HasProperty(string Name)
		{
			if (Property == null)
			{
				return false;
			}
			return Property.ContainsKey(Name);
		}
		
		/// <summary>
		/// This is null-safe, unlike GetPart, which throws when no part has been added yet.
		/// </summary>
		public bool HasPart(string Name)
		{
			if (PartsByName == null)
			{
				return false;
			}
			return PartsByName.ContainsKey(Name);
		}

		public bool HasSkill(string Name)
		{
			return HasPart(Name);
		}

		/// <summary>
		/// The lookup uses the class's simple name, so it finds a part only when the part's Name
		/// equals its type name; it returns null when nothing matches.
		/// </summary>
		public T GetPart<T>() where T : IPart
		{
			string Name = typeof(T).Name;
			IPart Ret;
			if (PartsByName.TryGetValue(Name, out Ret))
			{
				return Ret as T;
			}
			return default(T);
		}

		public IPart GetPart(string Name)
		{
			IPart Ret;
			if (PartsByName.TryGetValue(Name, out Ret))
			{
				return Ret;
			}
			return null;
		}

		/// <summary>
		/// "-" and empty names are ignored, as is a name already present. Otherwise the type
		/// "QualeVel.Parts.&lt;name&gt;" is resolved by Type.GetType, which without an assembly
		/// name searches the calling assembly and the core library, and is built with its
		/// parameterless constructor.
		/// </summary>
		public void AddPart(string PartType)
		{
			if (PartType == "-")
			{
				return;
			}
			if (string.IsNullOrEmpty(PartType))
			{
				return;
			}
			if (PartsByName.ContainsKey(PartType))
			{ //If there is already an instance of the part, then there isn't any need to recreate it.
				return;
			}
			string TypeInfo = "QualeVel.Parts." + PartType;
			Type Part = Type.GetType(TypeInfo); //The type of a part is the name, IE ActorPhysics
			if (Part == null)
			{
				Debug.LogError("Unknown part " + TypeInfo + "!");
				return;
			}
			IPart P = (IPart)Activator.CreateInstance(Part); //Create a part based on the type
			AddPart(P); //Add instance to the list
		}

		/// <summary>
		/// Both collections are created on first use. A part whose Name is already taken is
		/// silently discarded and never registered. ParentObject is set before Register so that the
		/// part can reach this actor while registering.
		/// </summary>
		public void AddPart(IPart P)
		{
			if (P == null)
			{
				return;
			}
			if (PartsByName == null)
			{
				PartsByName = new Dictionary<string, IPart>();
			}
			if (Parts == null)
			{
				Parts = new List<IPart>();
			}
			if (PartsByName.ContainsKey(P.Name))
			{
				return;
			}
			PartsByName.Add(P.Name, P);//Add the part
			Parts.Add(P);
			P.ParentObject = this;
			P.Register(this);
		}

		/// <summary>
		/// After the part unregisters itself and leaves both collections, every event list is also
		/// swept for any part with the same Name, so leftover registrations cannot fire. Emptied
		/// lists stay in the map.
		/// </summary>
		public void RemovePart(IPart P)
		{
			if (P == null)
			{
				return;
			}
			P.Unregister(P.ParentObject); //unregister it
			PartsByName.Remove(P.Name);
			Parts.Remove(P);
			if (this.RegisteredPartEvents != null)
			{
				foreach (List<IPart> iPartList in this.RegisteredPartEvents.Values)
				{
					List<IPart> iPartList2 = new List<IPart>();
					foreach (IPart iPart in iPartList)
					{
						if (iPart.Name == P.Name)
						{
							iPartList2.Add(iPart);
						}
					}
					foreach (IPart e2 in iPartList2)
					{
						iPartList.Remove(e2);
					}
				}
			}
		}

		public void LoadBlueprint()
		{
			foreach (IPart P in this.PartsByName.Values)
			{
				P.LoadBlueprint();
			}
		}

		/// <summary>
		/// "Destroyed" fires first, while the actor is still live and listeners can reach it. Dead
		/// is set next, so nothing can show the actor again. Then the controller is told, the actor
		/// leaves its cell, root bones are released or destroyed, and named bones are destroyed.
		/// Destroying GO also removes effect overlays parented to it, and bDestroyed is set last.
		/// </summary>
		public void Destroy()
		{
			this.FireEvent("Destroyed");
			this.Dead = true;
			if (AdventureController.Controller != null)
				AdventureController.Controller.ActorDestroyed(this);
			if (this.CurrentCell != null)
				this.CurrentCell.RemoveActor(this);
			foreach (Bone bone in this.pPhysics.Skeleton.Bones)
			{
				SpriterAnimationBone spriterAnimationBone = bone as SpriterAnimationBone;
				if (spriterAnimationBone != null)
					spriterAnimationBone.Release();
				else
					bone.Destroy();
			}
			if (this.pPhysics.Skeleton.NamedBones != null)
			{
				foreach (Bone bone in this.pPhysics.Skeleton.NamedBones.Values)
					bone.Destroy();
			}
			GameObject.Destroy(GO);
			this.GO = null;
			this.bDestroyed = true;
		}
	}
}
