/*
 * Defines a node in a tree of UI controls. Each node owns named GameObjects (Elements) and named
 * child controls (Controls). Enable, Disable, hidden state, layout, per-frame updates, key presses
 * and commands all recurse from a node down through Controls. InternalLayout places each child
 * from its parent's Position, Width, Height, Anchor and Offset. After queues delayed actions that
 * _Update counts down.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace QualeVel
{
	public class ViewControl
	{
		//mouse callbacks
		public System.Action OnColliderMouseEnter, OnColliderMouseExit;

		//click events
		public string SelectedCommand;
		public string InfoCommand;
		public string OnActivateCommand;

		//size
		float _ColliderWidth=0, _ColliderHeight=0;

		//collider
		private ColliderManager _Collider;
		/// <summary>
		/// Only set by AddCollider; ResizeCollider needs AddCollider to have run first.
		/// </summary>
		private BoxCollider _ColliderBox;
		private string _ColliderCommand="";

		public View View;
		public ViewControl Parent;

		//all view controls have a width and height
		public float Width=0;
		public float Height=0;

		//id
		public string ID;

		//hidden
		public bool _bHidden=false;
		public bool bEnabled=false;

		//anchors
		public ViewControlAnchor Anchor=ViewControlAnchor.MidCenter;

		private Vector3 _Position=new Vector3(0, 0, 0);
		public Vector3 Offset=new Vector3(0, 0, 0);
		public Vector3 HighlightOffset=new Vector3(0, 0, 0);

		public Dictionary<string, GameObject> Elements=new Dictionary<string, GameObject>();
		public Dictionary<string, ViewControl> Controls=new Dictionary<string, ViewControl>();
		public bool HighlightHFlip=false;

		public string HighlightArrowImage="MainMenuAltas1,select_arrow";

		/// <summary>
		/// Pending delayed actions; Disable empties it, so queued actions on a disabled control
		/// never fire.
		/// </summary>
		private List<ViewAfterEntries> AfterList=new List<ViewAfterEntries>();

		public ViewControl()
		{

		}

		public float ScreenWidth
		{
			// Ortho height times aspect ratio. With orthographicSize 5 at 1920x1080, the height is
			// 10 and the width is about 17.78.
			get { float orthoSize=ViewManager.Manager.Camera.GetComponent<Camera>().orthographicSize * 2; return orthoSize * Screen.width / Screen.height; }
		}
		public float ScreenHeight
		{
			get { return ViewManager.Manager.Camera.GetComponent<Camera>().orthographicSize*2; }
		}

		public void AddControllerHotkey(string Command)
		{
			// Returns without adding anything when no controller is connected or the command has
			// no sprite.
			if (!InputManager.ControllerConnected)
				return;

			string sp_name=InputManager.GetControllerSpriteForInput(Command);
			if (string.IsNullOrEmpty(sp_name))
				return;

			AddChild("_InputHotkey", new ViewImage(sp_name, ViewControlAnchor.MidCenter, new Vector3(30, 30, -1), 0.65f, false));
		}

		public void EnableArrow(Vector3 _Offset)
		{
			this.HighlightArrowImage = "MainMenuAltas1,select_arrow";
			this.HighlightOffset = _Offset;
		}
		public virtual void Highlight(bool bEnable, bool bDoSounds = true)
		{

			// On large form factors, the arrow child is created lazily at the left edge (-Width/2)
			// plus HighlightOffset, at half scale and blank until highlighted.
			if(Rules.IsLargeFormFactor())
			if (HasChild("_highlightarrow") == false)
			{
				//this is a 2d scene, create arrow offset to left border if there isn't one created for us
					AddChild("_highlightarrow", new ViewImage(HighlightArrowImage, exPlane.Anchor.MidCenter, ViewControlAnchor.MidCenter, new Vector3(-Width / 2, 0, -20) + HighlightOffset)).Enable();
				(this["_highlightarrow"] as ViewImage).SetScale(0.5f,0.5f);
				(this["_highlightarrow"] as ViewImage).Image = "BaseAtlas1,Blank";
			}


			if (bEnable)
			{

				if (bDoSounds)
					SoundManager.PlaySound("blip_click");

				// Highlighting swaps in the real arrow image, flipping it once if requested;
				// unhighlighting blanks it again. Both branches re-run layout.
				if(Rules.IsLargeFormFactor())
				{
					(this["_highlightarrow"] as ViewImage).Image = HighlightArrowImage;
					if (HighlightHFlip && !(this ["_highlightarrow"] as ViewImage).Sprite.isHFlipped)
						(this ["_highlightarrow"] as ViewImage).Sprite.HFlip();
				}

				InternalLayout();
			}
			else
			{
				if(Rules.IsLargeFormFactor())
					(this ["_highlightarrow"] as ViewImage).Image = "BaseAtlas1,Blank";

				InternalLayout();
			}
		}

		public void AddCollider(float Width = 0, float Height = 0, string Command = "", System.Action OnEnter = null, System.Action OnExit = null)
		{
			// Only positive sizes overwrite the stored size, so calling again with 0 keeps the
			// previous collider size.
			if (Width > 0)
				this._ColliderWidth = Width;
			if (Height > 0)
				this._ColliderHeight = Height;

			// The collider object is built once, named after Command.
			if (this.Elements.ContainsKey("_Collider") == false)
			{
				AddElement("_Collider", new GameObject(), false);
				this.Elements["_Collider"].name = Command;
				this._ColliderBox = this.Elements["_Collider"].AddComponent<BoxCollider>();

				this._Collider = this.Elements["_Collider"].AddComponent<ColliderManager>();

				// These wrappers read OnColliderMouseEnter/Exit when the event fires, so
				// reassigning those fields later still takes effect.
				_Collider.MouseEnterEvent = () =>
				{
					if (OnColliderMouseEnter!=null)
						OnColliderMouseEnter();
				};
				_Collider.MouseExitEvent = () =>
				{
					if (OnColliderMouseExit!=null)
						OnColliderMouseExit();
				};

				this._ColliderCommand = Command;

				if(OnEnter!=null) OnColliderMouseEnter=OnEnter;
				if(OnExit!=null) OnColliderMouseExit=OnExit;


			}
			// Resize and activate run on every call, including repeat calls.
			ResizeCollider(this._ColliderWidth, this._ColliderHeight);
			this.EnableCollider();
		}

		/// <summary>
		/// Pre-order walk: this control handles the key, then every descendant does.
		/// </summary>
		public void _AnyKeyDown()
		{
			this.AnyKeyDown();

			foreach(ViewControl c in this.Controls.Values)
			{
				c._AnyKeyDown();
			}
		}

		public virtual void AnyKeyDown()
		{

		}
		public void ResizeCollider(float Width, float Height)
		{
			this._ColliderWidth=Width;
			this._ColliderHeight=Height;

			this._ColliderBox.size = new Vector3(this._ColliderWidth, this._ColliderHeight, 1);
		}

		public void EnableCollider(bool bEnable = true)
		{
			if (Elements.ContainsKey("_Collider"))
				Elements ["_Collider"].SetActive(bEnable);
		}

		public Vector3 Position
		{
			get{return _Position;}

			// Positions with a negative-infinity x or y are ignored.
			set
			{
				//HACK
				if (value.x == float.NegativeInfinity)
					return;
				if (value.y == float.NegativeInfinity)
					return;

				// Only top-level elements are moved; elements parented under another transform
				// follow it.
				foreach(GameObject go in this.Elements.Values)
				{
					if(go.transform.parent==null) 
						go.transform.position=value;
				}
				_Position = value;
			}

		}

		public T GetChild<T>(string s) where T:ViewControl
		{
			return this[s] as T;
		}

		/// <summary>
		/// Logs the missing ID, then rethrows the dictionary's KeyNotFoundException.
		/// </summary>
		public ViewControl this[string s]
		{
			get
			{
				try
				{
					return this.Controls[s];
				}
				catch(Exception e)
				{
					Debug.LogError(s+" not found!: "+e.ToString());
					throw;
				}
			}
		}
		/// <summary>
		/// Returns the first child in dictionary order, or null when there are no children.
		/// </summary>
		public ViewControl GetRoot()
		{
			foreach(ViewControl c in this.Controls.Values)
			{
				return c;
			}

			return null;
		}

		/// <summary>
		/// Depth-first: this control first, then each child subtree, stopping at the first that
		/// handles ID.
		/// </summary>
		public bool ControlOnCommand(string ID)
		{
			if (OnCommand(ID))
				return true;

			foreach(ViewControl c in Controls.Values)
			{
				if (c.ControlOnCommand(ID))
					return true;
			}

			return false;
		}
		public virtual bool OnCommand(string ID)
		{
			return false;
		}

		private void Fadeout(GameObject GO)
		{
			if (GO.tag == "nouitweenserious") {

			} else {
				LeanTween.SetAlpha (GO, 0f);
			}

			if (GO.GetComponent(typeof(exSpriteFont)))
				GO.GetComponent<exSpriteFont>().useShadow=false;
			if (GO.GetComponent(typeof(exSpriteFont)))
				GO.GetComponent<exSpriteFont>().useOutline=false;
			if (GO.GetComponent(typeof(exSpriteFont)))
				GO.GetComponent<Renderer>().enabled=false;
			// Layer 2 is Unity's built-in Ignore Raycast layer, so hidden elements stop receiving
			// raycasts; Fadein restores layer 0.
			GO.layer=2;
		}

		private void Fadein(GameObject GO)
		{
			// Elements tagged nouitweenserious keep their alpha and shadow/outline settings
			// untouched.
			if (GO.tag == "nouitweenserious") {

			} else {
				LeanTween.SetAlpha (GO, 1f);
			}

			if (GO.tag != "nouitweenserious") {
				if (GO.GetComponent (typeof(exSpriteFont)))
					GO.GetComponent<exSpriteFont> ().useShadow = true;
				if (GO.GetComponent (typeof(exSpriteFont)))
					GO.GetComponent<exSpriteFont> ().useOutline = true;
			}
			if (GO.GetComponent(typeof(exSpriteFont)))
				GO.GetComponent<Renderer>().enabled=true;
			if (GO.GetComponent(typeof(exSpriteBorder)))
				GO.GetComponent<Renderer>().enabled=true;
			GO.SetActive(true);
			GO.layer=0;
		}

		public bool bHidden
		{
			get{return _bHidden;}
			// Acts only on a change. Show or Hide runs only while enabled, and the new value is
			// pushed to every descendant.
			set
			{
				if (_bHidden != value)
				{
					_bHidden = value;

					if(!bHidden && bEnabled) Show();
					if (bHidden && bEnabled) Hide();

					OnHiddenChanged();

					foreach(ViewControl c in Controls.Values)
					{
						c.bHidden=value;
					}
				}
			}
		}

		public virtual void OnHiddenChanged()
		{
		}
		public virtual void OnShow()
		{

		}
		private void Show()
		{
			foreach(GameObject GO in this.Elements.Values)
			{
				if(GO.GetComponent<Renderer>()!=null)
				{
					GO.GetComponent<Renderer>().enabled=true;
					Fadein(GO);
				}
				if(GO.GetComponent<Collider>()!=null)
					GO.GetComponent<Collider>().enabled=true;

				foreach (Transform t in GO.transform)
				{
					if(t.gameObject.GetComponent<Renderer>()!=null)
					{
						t.gameObject.GetComponent<Renderer>().enabled=true;
						Fadein(t.gameObject);
					}
					if(t.gameObject.GetComponent<Collider>()!=null)
						t.gameObject.GetComponent<Collider>().enabled=true;
				}
			}
			OnShow();
		}
		/// <summary>
		/// Children are enabled before this control shows or hides itself; OnEnabled runs only when
		/// the control ends up visible.
		/// </summary>
		public void Enable()
		{
			bEnabled = true;
			foreach(ViewControl c in Controls.Values)
			{
				c.Enable();
			}

			if (_bHidden)
			{
				Hide();
			}
			else
			{
				Show();
				OnEnabled();
			}
		}
		public virtual void AfterEnabled()
		{

		}
		public virtual void OnEnabled()
		{

		}
		public virtual void OnHide()
		{

		}
		public virtual void OnBeforeHide()
		{

		}
		public void Hide()
		{
			OnBeforeHide();
			foreach(GameObject GO in this.Elements.Values)
			{
				if(GO!=null)
				{
					// Errors are caught per element, so one bad element is logged and the rest are
					// still hidden.
					try {
						if(GO.GetComponent<Renderer>()!=null)
						{
							Fadeout(GO);
						}
						if(GO.GetComponent<Collider>()!=null)
							GO.GetComponent<Collider>().enabled=false;

						foreach (Transform t in GO.transform)
						{
							if(t.gameObject.GetComponent<Renderer>()!=null)
							{
								Fadeout(t.gameObject);
							}
							if(t.gameObject.GetComponent<Collider>()!=null)
								t.gameObject.GetComponent<Collider>().enabled=false;
						}
					}
				catch (Exception e)
					{
						Debug.LogError("Element: "+GO+" "+e.ToString());
					}
				}
			}
			OnHide();
		}

		public virtual void OnDisable()
		{
		}
		/// <summary>
		/// Order: OnDisable hook, drop pending After actions, disable children, then hide this
		/// control's elements.
		/// </summary>
		public virtual void Disable()
		{
			OnDisable();
			this.AfterList.Clear();
			bEnabled = false;
			foreach(ViewControl c in Controls.Values)
			{
				c.Disable();
			}
			Hide();
		}

		public virtual void Update()
		{

		}

		/// <summary>
		/// Time is in seconds, counted down by _Update using Time.deltaTime.
		/// </summary>
		public void After(float Time, System.Action Action)
		{
			ViewAfterEntries new_entry = new ViewAfterEntries();
			new_entry.Time = Time;
			new_entry.Action = Action;
			this.AfterList.Add(new_entry);
		}

		public void _Update()
		{
			this.Update();

			foreach(string s in Controls.Keys)
			{
				Controls[s]._Update();
			}

			// All timers are decremented first, so entries added in the same frame also count
			// down.
			foreach (ViewAfterEntries e in AfterList) {
					e.Time-=Time.deltaTime;
			}
			foreach (ViewAfterEntries e in AfterList) {
				if(e.Time<=0) {
					if(e.Action!=null)
						e.Action();
					// The break is needed because removing from a list while iterating it with
					// foreach invalidates the enumerator. It means at most one expired action
					// fires per frame; others wait for later frames.
					AfterList.Remove(e);
					break;
				}
			}
		}

		public void Recreate()
		{
			Clear();
			Create();
		}

		public virtual void Create()
		{

		}

		public bool bActive
		{
			get
			{
				if(this.View==null)
				{
					Debug.LogError ("View NULL in bActive on "+ID);
				}
				return this.View.bActive;
			}
		}

		/// <summary>
		/// A duplicate ID makes Dictionary.Add throw. The renderer, collider and active state are
		/// set to match bEnabled.
		/// </summary>
		public GameObject AddElement(string ID, GameObject Element, bool bEnabled = false)
		{
			this.Elements.Add(ID, Element);

			if (Element == null)
			{
				Debug.LogError ("NULL Element "+ID);
				return null;
			} else if (!bEnabled) {
				if (Element.GetComponent<Renderer> () != null)
					Element.GetComponent<Renderer> ().enabled = false;
				if (Element.GetComponent<Collider> () != null)
					Element.GetComponent<Collider> ().enabled = false;
			} else {
				if (Element.GetComponent<Renderer> () != null)
					Element.GetComponent<Renderer> ().enabled = true;
				if (Element.GetComponent<Collider> () != null)
					Element.GetComponent<Collider> ().enabled = true;
			}
			Element.SetActive(bEnabled);
			return Element;
		}

		public bool HasChild(string ID)
		{

			return this.Controls.ContainsKey(ID);
		}

		public void RemoveChild(string ID)
		{

			if (this.Controls.ContainsKey(ID))
			{
				ViewControl c = this.Controls[ID];
				c.Clear ();
				this.Controls.Remove(ID);
			}
		}

		/// <summary>
		/// Unlike RemoveChild, this disables the child before clearing it.
		/// </summary>
		public void DestroyControl(string ID)
		{
			if (this.Controls.ContainsKey (ID)==false)
				return;

			ViewControl c = this.Controls [ID];
			this.Controls.Remove (ID);
			c.Disable();
			c.Clear ();
		}

		public void SetNoTweenSerious()
		{
			foreach(var go in Elements.Values)
			{
				if (go.tag != "nouitweenserious")
					go.tag="nouitweenserious";
			}
			foreach(var controls in Controls.Values)
			{
				controls.SetNoTweenSerious ();
			}
		}

		/// <summary>
		/// Tags nouitween but never downgrades an element already tagged nouitweenserious.
		/// </summary>
		public void SetNoTween()
		{
			foreach(var go in Elements.Values)
			{
				if (go.tag != "nouitweenserious")
					go.tag="nouitween";
				}
			foreach(var controls in Controls.Values)
			{
				controls.SetNoTween ();
			}
		}

		/// <summary>
		/// ID, View and Parent are set before Create so Create can use them. A duplicate ID throws
		/// before any of that, is logged and rethrown.
		/// </summary>
		public ViewControl AddChild(string ID, ViewControl Child)
		{
			try
			{
				this.Controls.Add(ID, Child);
				Child.ID = ID;
				Child.View = this.View;
				Child.Parent = this;
				Child.Create();

				return Child;
			}
			catch (Exception e)
			{
				Debug.LogError("Exception adding control id " + ID + ": " + e.Message);
				throw;
			}
		}


		public virtual void DestroyElements()
		{
			foreach(GameObject go in Elements.Values)
			{
				UnityEngine.Object.Destroy(go);
			}
		}

		public void ClearChildrenOnly()
		{
			foreach (ViewControl c in Controls.Values) {
				c.Clear();
			}
			this.Controls.Clear();
		}
		/// <summary>
		/// Clears children depth-first, destroys this control's GameObjects, then empties both
		/// dictionaries; Recreate then rebuilds through Create.
		/// </summary>
		public void Clear()
		{
			foreach(ViewControl c in Controls.Values)
			{
				c.Clear();
			}

			DestroyElements();

			Elements.Clear();
			Controls.Clear();
		}

		public virtual void Layout()
		{

		}

		public void InternalLayout()
		{
			if (this.View == null) {
				return;
			}

			if(this.View==null)
				Debug.LogError("NULL View");
			if(this.View.Camera==null)
				Debug.LogError("NULL Camera");

			// Layout runs before positioning so a subclass can set Width and Height first.
			this.Layout();

			if(this.Parent!=null)
			{
				this.Position=this.Parent.Position;
				// Starts at the parent's centre and shifts by half-size differences. For a 200x100
				// parent at the origin, a 50x20 TopLeft child lands at (-75, 40) before Offset.
				// MidCenter and unlisted anchors stay centred.
				if (this.Anchor == ViewControlAnchor.BotLeft)
					this.Position += new Vector3(-this.Parent.Width/2+this.Width/2, -this.Parent.Height / 2 + this.Height/2, 0);
				else if (this.Anchor == ViewControlAnchor.TopLeft)
					this.Position += new Vector3(-this.Parent.Width/2+this.Width/2, this.Parent.Height / 2 - this.Height / 2, 0);
				else if (this.Anchor == ViewControlAnchor.MidLeft)
					this.Position += new Vector3(-this.Parent.Width/2+this.Width/2, 0, 0);
				else if (this.Anchor == ViewControlAnchor.MidRight)
					this.Position += new Vector3(this.Parent.Width/2-this.Width/2, 0, 0);
				else if (this.Anchor == ViewControlAnchor.BotRight)
					this.Position += new Vector3(this.Parent.Width/2-this.Width/2, this.Height / 2 - this.Parent.Height / 2, 0);
				else if (this.Anchor == ViewControlAnchor.TopRight)
					this.Position += new Vector3(this.Parent.Width/2-this.Width/2, this.Parent.Height / 2 - this.Height / 2, 0);
				else if (this.Anchor == ViewControlAnchor.TopCenter)
					this.Position += new Vector3(0, this.Parent.Height / 2 - this.Height / 2);
				else if (this.Anchor == ViewControlAnchor.BotCenter)
					this.Position += new Vector3(0, -this.Parent.Height / 2 + this.Height / 2);
				this.Position += this.Offset;
			}

			// Children are laid out after this control's Position is final, then AfterLayout runs.
			foreach(ViewControl c in Controls.Values)
			{
				c.InternalLayout();
			}

			AfterLayout ();
		}

		public virtual void AfterLayout()
		{
		}
	}

}
