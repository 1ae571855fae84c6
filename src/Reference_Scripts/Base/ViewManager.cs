/*
 * ViewManager keeps a set of views, each registered under both an integer key and a string ID, and
 * tracks which one is current. It routes per-frame updates, touch input and named commands to that
 * view. Init must run before any other instance member, because it creates the dictionaries and
 * registers the built-in dialog views through AddView. AddView gives each view a rising depth and
 * leaves its panel disabled until the view is entered. SetView and the Show/QuickChat helpers swap
 * CurrentView, and most of them first record the previous view's ID on the target view. Touch
 * handlers offer input to the current view first, then raycast from "_UICamera" and fire the
 * command named in the nearest hit collider's name.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace QualeVel
{
	public class ViewManager
	{
		/// <summary>
		/// Static, so one root object is shared by every ViewManager. Unity's == reports a
		/// destroyed object as null, so a destroyed root is rebuilt on the next access.
		/// </summary>
		static GameObject _Controls;
		
		public static GameObject Controls
		{
			get {
				if(_Controls == null)
				{
					_Controls = new GameObject("[Controls]");
					_Controls.transform.position = new Vector3(0, 0, 0);
				}
				return _Controls;
			}
		}
		
		public string SceneName;
		/// <summary>
		/// Set by Init, so it refers to the most recently initialized manager.
		/// </summary>
		public static ViewManager Manager;
		View TutorialView;
		/// <summary>
		/// Depth step between views: NextLayerDepth grows by this amount on each AddView.
		/// </summary>
		const float LayerDepth = 1000;
		
		public ViewManager(string _SceneName)
		{
			SceneName = _SceneName;
		}

		
		/// <summary>
		/// Replaces both dictionaries and clears OnCommand, so views registered earlier are
		/// dropped. TutorialView is registered as "_Tutorial" and also kept in its own field so
		/// Update can drive it whenever tutorial text is set.
		/// </summary>
		public void Init(GameObject _Camera)
		{
			Camera = _Camera;

			Views = new Dictionary<int, View>();
			ViewMapping = new Dictionary<string, int>();
			
			OnCommand = null;
			
			Manager = this;
			
			Resources.LoadAll("Prefabs");
			
			QuestManager.TutorialText = null;
			TutorialView = new ViewTutorial();
			
			// For running commands in the middle of a cutscene, without leaving a cutscene
			AddView("Chat", -3, new ViewChat());
			
			
			// Generic dialogs.
			AddView("_DialogYesNo", -4, new ViewGenericYesNo());
			AddView("_Dialog", -1, new ViewGenericDialog());
			
			// Used for decorating a farm building
			AddView("_Decorate", -5, new ViewDecorationDialog());
			
			// For showing a hint
			AddView("_Tutorial", -2, TutorialView);
		}
		
		
		public event _OnCommand OnCommand;
		
		public bool HasView(string ID)
		{
			return ViewMapping.ContainsKey(ID);
		}
		
		/// <summary>
		/// Compares exact runtime types, so a subclass of T is not matched. Returns the first match
		/// in dictionary enumeration order, or null.
		/// </summary>
		public T GetView<T>() where T : View
		{
			foreach(View v in Views.Values)
			{
				if(v.GetType() == typeof(T))
					return v as T;
			}
			return null;
		}
		
		public View CurrentView;
		
		Dictionary<int, View> Views;
		Dictionary<string, int> ViewMapping;
		public GameObject Camera;
		
		public View this[int i]
		{
			get {
				return Views[i];
			}
		}
		public View this[string s]
		{
			get {
				// An unknown ID throws KeyNotFoundException from ViewMapping.
				return Views[ViewMapping[s]];
			}
		}
		
		/// <summary>
		/// Every view is rebuilt and disabled, then only the saved current view is re-enabled. If
		/// CurrentView was null, the final Enable call throws.
		/// </summary>
		public void Recreate()
		{
			View current = CurrentView;
			CurrentView = null;

			foreach(View v in Views.Values)
			{
				v.Recreate();
				v.Panel.Disable();
			}
			
			CurrentView = current;
			CurrentView.Panel.Enable();
		}

		public View PopupView;
		public Action OnLeaveView;
		public Action OnLeaveViewAfterSwitched;

		/// <summary>
		/// Does nothing when chat is already showing. The old view ID is stored on the chat view
		/// before SetView replaces CurrentView.
		/// </summary>
		public void ShowChat(string ChatID, Action AfterChat, Action AfterChatAfterSwitched = null) {
			if(CurrentView.ViewID == "Chat")
				return;
			
			(Views[ViewMapping["Chat"]] as ViewChat).OldView = CurrentView.ViewID;
			(Views[ViewMapping["Chat"]] as ViewChat).ChatID = ChatID;
			SetView("Chat", AfterChat, AfterChatAfterSwitched);
			
			// When chat opens over "Dungeon", that view's enter logic runs again after the switch,
			// even though Chat is now current.
			if((Views[ViewMapping["Chat"]] as ViewChat).OldView == "Dungeon")
			{
				Views[ViewMapping["Dungeon"]].InternalEnterView();
			}
		}
		
		public void ShowChat(string ChatID)
		{
			ShowChat(ChatID, null, null);
		}
		
		public void ShowDialog(string Text, string Title) {
			ShowDialog (Text, Title, null);
		}

		/// <summary>
		/// Counts characters from n up to the next space or newline, not including that character.
		/// For "ab cd" with n=0, idx stops at 2, so the result is 2. The last character is never
		/// examined: for "abc" with n=0 the result is 2. An n past Length-1 gives 0.
		/// </summary>
		public int NextLineBreak(string Text, int n) {
			int idx = n;
			while (idx < Text.Length - 1) {
				if(Text[idx] == '\n')
					break;
				if(Text[idx] == ' ')
					break;
				idx++;
			}
			return idx-n;
		}
		
		/// <summary>
		/// The current view is queued so that SetView(string) can restore it, and PopupView marks
		/// the active popup. The old view gets one final _Update(true) but is not left.
		/// </summary>
		public void ShowViewAsPopup(string ViewID)
		{
			cInput.ClearDownInputs();
			CurrentView._Update(true);
			
			PopupPreviousView.Enqueue(CurrentView);
			CurrentView = Views[ViewMapping[ViewID]];
			PopupView = CurrentView;
			
			CurrentView.InternalEnterView();
		}
		
		/// <summary>
		/// First-in, first-out: each SetView(string) call while a popup is active dequeues the
		/// oldest entry.
		/// </summary>
		public Queue<View> PopupPreviousView = new Queue<View>();
		
		/// <summary>
		/// Unlike ShowViewAsPopup, this records nothing, so no later call restores the previous
		/// view.
		/// </summary>
		public void ShowPopup(string ViewID)
		{
			cInput.ClearDownInputs();
			CurrentView._Update(true);
			
			CurrentView = Views[ViewMapping[ViewID]];
			
			CurrentView.InternalEnterView();
		}

		public void ShowDecorateDialog(string Building, string Text, Action AfterDialog = null) {
			SoundManager.PlaySound("SlotWin");
			cInput.ClearDownInputs();
			(Views[ViewMapping["_Decorate"]] as ViewDecorationDialog).OldView = CurrentView.ViewID;
			(Views[ViewMapping["_Decorate"]] as ViewDecorationDialog).Building = Building;
			(Views[ViewMapping["_Decorate"]] as ViewDecorationDialog)._Text = Text;
			
			CurrentView = Views[ViewMapping["_Decorate"]];
			CurrentView.InternalEnterView();
		}

		/// <summary>
		/// The old view is not left through InternalLeaveView. Its ID and the callback are stored
		/// on the dialog view.
		/// </summary>
		public void ShowDialog(string Text, string Title, Action AfterDialog) {
			cInput.ClearDownInputs();
			CurrentView._Update(true);
			
			(Views[ViewMapping["_Dialog"]] as ViewGenericDialog).OldView = CurrentView.ViewID;
			(Views[ViewMapping["_Dialog"]] as ViewGenericDialog).Text = Text;
			(Views[ViewMapping["_Dialog"]] as ViewGenericDialog).Title = Title;
			(Views[ViewMapping["_Dialog"]] as ViewGenericDialog).AfterView = AfterDialog;
			
			CurrentView = Views[ViewMapping["_Dialog"]];
			
			CurrentView.InternalEnterView();
		}
		
		
		/// <summary>
		/// Stores the caller in QuickView rather than OldView, and updates the old view with
		/// _Update(false) before switching.
		/// </summary>
		public void QuickChat(string ChatID, Action _AfterQuickChat = null, bool _Skippable = false)
		{
			cInput.ClearDownInputs();
			(Views[ViewMapping["Chat"]] as ViewChat).Skippable = _Skippable;
			CurrentView._Update(false);
			
			(Views[ViewMapping["Chat"]] as ViewChat).QuickView = CurrentView.ViewID;
			(Views[ViewMapping["Chat"]] as ViewChat).AfterQuickChat = _AfterQuickChat;
			(Views[ViewMapping["Chat"]] as ViewChat).ChatID = ChatID;

			CurrentView = Views[ViewMapping["Chat"]];
			CurrentView.InternalEnterView();
		}
		/// <summary>
		/// Returns null for an unknown key. The string overload below still throws on an unknown
		/// ID, because it indexes ViewMapping directly.
		/// </summary>
		View View(int n)
		{
			View v = null;
			if(Views.TryGetValue(n, out v))
				return v;
			else return null;
		}
		
		public void UpdateLayout()
		{
			TutorialView.InternalLayout(true);
			foreach(View v in Views.Values)
			{
				v.InternalLayout(true);
			}
		}
		
		View View(string s)
		{
			return View(ViewMapping[s]);
		}
		
		float NextLayerDepth = 1000;
		/// <summary>
		/// Calls Init before the view is added. Depths run 1000, 2000, 3000 and so on in call
		/// order. Both Dictionary.Add calls throw ArgumentException on a duplicate. A duplicate n
		/// fails only after its ID mapping has been added.
		/// </summary>
		public View AddView(string ID, int n, View V)
		{
			V.Init(this, Camera, n, ID);
			ViewMapping.Add(ID, n);
			Views.Add(n, V);
			Views[n].Depth = NextLayerDepth;
			NextLayerDepth += LayerDepth;
			V.Create();
			V.Panel.Disable();
			return Views[n];
		}
		
		/// <summary>
		/// If a popup is active, it is left and the queued previous view is restored first. This
		/// makes the following switch leave that view instead of the popup.
		/// </summary>
		public void SetView(string sView) {
			cInput.ClearDownInputs();
			if(PopupView != null)
			{
				PopupView.InternalLeaveView();
				PopupView = null;
				CurrentView = PopupPreviousView.Dequeue();
			}
			
			SetView(sView, null, null);
		}
		
		Vector2i ScreenSize = new Vector2i(0, 0);
		
		ViewPanel Scrolling;
		
		/// <summary>
		/// Order matters here. The pending OnLeaveView runs before the switch. The previous
		/// OnLeaveViewAfterSwitched is saved and runs only after the new view has been entered.
		/// </summary>
		public void SetView(string sView, Action AfterView, Action AfterViewSwitched = null) {
			if(OnLeaveView != null)
				OnLeaveView();
			
			OnLeaveView = AfterView;
			var oldx = OnLeaveViewAfterSwitched;
			OnLeaveViewAfterSwitched = AfterViewSwitched;

			// These three view switches are not logged.
			if(sView != "Town" && sView != "Blank" && sView != "Adventure") {
				MetricsManager.LogEvent("View:" + sView);
			}

			if(CurrentView != null)
			{
				CurrentView.InternalLeaveView();
			}
			CurrentView = Views[ViewMapping[sView]];
			
			CurrentView.InternalEnterView();
			
			if(SceneName == "Town") {
				TownController.Instance.OnViewChanged(sView);
			}
			
			if(oldx != null)
			{
				Debug.Log("Leaving view with leaveviewafterswitchedset " + sView);
				oldx();
			}
		}
		
		/// <summary>
		/// Tries the view's handler, then its controls' handler, then the OnCommand event. The
		/// first handler that returns true stops the chain.
		/// </summary>
		public void FireCommand(string _Command)
		{
			DebugConsole.Log("ViewManager: FireCommand - " + _Command);
			if(CurrentView.OnCommand(_Command))
				return;
			if(CurrentView.ControlOnCommand(_Command))
				return;
			if(OnCommand != null) OnCommand(_Command);
		}
		
		/// <summary>
		/// If the view does not claim the drag, the first directly contained ViewPanel with
		/// scrolling enabled captures it. Dictionary order decides which panel that is.
		/// </summary>
		public bool OnDragBegin(Vector2 FingerPos)
		{
			bool found = CurrentView.OnDragBegin(FingerPos);
			if(!found)
			{
				foreach(ViewControl c in CurrentView.Panel.Controls.Values)
				{
					ViewPanel v = c as ViewPanel;
					if(v != null)
					{
						if(v.Scrolling != ScrollDir.None)
						{
							Scrolling = v;
							Scrolling.BeginScroll(FingerPos);
							return true;
						}
					}
				}
			}
			return found;
		}
		
		public bool OnDragEnd(Vector2 FingerPos)
		{
			bool found = CurrentView.OnDragEnd(FingerPos);
			
			if(Scrolling != null)
			{
				Scrolling.EndScroll();
			}
			// Cleared whether or not a panel was scrolling, so the next drag starts fresh.
			Scrolling = null;
			
			return found;
		}
		
		public bool OnDragMove(Vector2 FingerPos, Vector2 Delta)
		{
			// While a panel holds the drag, every move goes to it with the raw delta, and the view
			// never sees the move.
			if(Scrolling != null)
			{
				float adjustY;
				float adjustX;
				
				if(ViewSystem.Mode == "MainMenu") {
					adjustY = 768f / Screen.height * GameObject.Find("_UICamera").GetComponent<Camera>().orthographicSize/384f;
					adjustX = 1024f / Screen.width * GameObject.Find("_UICamera").GetComponent<Camera>().orthographicSize/384f;
				} else {
					adjustY = 768f / Screen.height * GameObject.Find("Main Camera").GetComponent<Camera>().orthographicSize/384f;
					adjustX = 1024f / Screen.width * GameObject.Find("Main Camera").GetComponent<Camera>().orthographicSize/384f;
				}
				
				Scrolling.Scroll(Delta.x, Delta.y, false);
				return true;
			}
			
			bool found = CurrentView.OnDragMove(FingerPos, Delta);
			
			return found;
		}
	
		public bool OnFingerUp(int fingerIndex, Vector2 fingerPos, float timeHeldDown)
		{
			bool found = CurrentView.OnFingerUp(fingerIndex, fingerPos, timeHeldDown);
			
			return found;
		}
		
		/// <summary>
		/// Order: the view's handler first, then a collider-command raycast, then the view's
		/// OnFinalFingerDown as a last chance.
		/// </summary>
		public bool OnFingerDown(int FingerIndex, Vector2 FingerPos)
		{
			bool found = CurrentView.OnFingerDown(FingerIndex, FingerPos);
			
			if(found) {
				// Clear input when an element is found
				FingerGestures.SkipNextTap();
				cInput.ClearDownInputs();
				Input.ResetInputAxes();
			}
			
			if(!found)
			{
				Vector3 ScreenPoint = GameObject.Find("_UICamera").GetComponent<Camera>().ScreenToWorldPoint ((Vector3)FingerPos);
				
				// The ray starts at z -10000 and points along +z. The loop keeps the hit whose
				// transform has the smallest z: with hits at z 5 and 2, it keeps 2. On a tie, the
				// earlier hit is kept.
				var hitsx = Physics.RaycastAll (new Vector3(ScreenPoint.x, ScreenPoint.y, -10000), new Vector3(0, 0, 1));
				RaycastHit thehit;
				thehit = new RaycastHit();
				bool thehitfound = false;
				foreach (RaycastHit hit in hitsx) {
					if (thehitfound) {
						if (hit.transform.position.z >= thehit.transform.position.z) {
							continue;
						}
					}
					thehit = hit;
					thehitfound = true;
				}
				if(thehitfound)
				{
					// A right-button press is consumed without firing a command.
					if(Input.GetMouseButtonDown(1)) {
						
						return true;
					} else if(thehit.collider.gameObject.activeInHierarchy) {
						// The command is the text between the first and second hyphen, so
						// "Command-Play" fires "Play" and "Command-A-B" fires "A". A "Command{"
						// name without a hyphen makes the [1] index throw.
						if(thehit.collider.name.StartsWith("DownCommand") || thehit.collider.name.StartsWith("Command-") || thehit.collider.name.StartsWith("Command{")) {
							SoundManager.PlaySound("footfall_click");
							if(!thehit.collider.name.Contains("{nopunch}"))
							{
								LeanTween.finish(thehit.collider.gameObject);
								LeanTween.scale (thehit.collider.gameObject, new Vector3(0.35f, 0.35f, 0), 1, LeanTween.hash("ease", LeanTweenType.punch));
							}
							FireCommand(thehit.collider.name.Split(new char[] {'-'})[1]);
							FingerGestures.SkipNextTap();
							cInput.ClearDownInputs();
							Input.ResetInputAxes();
							return true;
						}
					}

				}
			}
			
			if(!found && CurrentView.OnFinalFingerDown(FingerIndex, FingerPos))
				return true;
			
			return found;
		}
		
		/// <summary>
		/// Returns true for every swipe.
		/// </summary>
		public bool OnSwipe(Vector2 FingerPos, FingerGestures.SwipeDirection direction, float velocity)
		{
			Vector3 ScreenPoint = GameObject.Find("_UICamera").GetComponent<Camera>().ScreenToWorldPoint ((Vector3)FingerPos);
			
			var hitsx = Physics.RaycastAll (new Vector3(ScreenPoint.x, ScreenPoint.y, -10000), new Vector3(0, 0, 1));
			RaycastHit thehit;
			thehit = new RaycastHit();
			bool thehitfound = false;
			foreach (RaycastHit hit in hitsx) {
				if (thehitfound) {
					if (hit.transform.position.z >= thehit.transform.position.z) {
						continue;
					}
				}
				
				thehit = hit;
				thehitfound = true;
			}
			return true;
		}
		
		public bool OnTap(Vector2 FingerPos)
		{
			// A null view or a false OnBeforeTap consumes the tap.
			if(CurrentView == null)
				return true; // this happens
			
			if(!CurrentView.OnBeforeTap(FingerPos))
				return true;
			
			Vector3 ScreenPoint = GameObject.Find("_UICamera").GetComponent<Camera>().ScreenToWorldPoint ((Vector3)FingerPos);
			
			var hitsx = Physics.RaycastAll (new Vector3(ScreenPoint.x, ScreenPoint.y, -10000), new Vector3(0, 0, 1));
			RaycastHit thehit;
			thehit = new RaycastHit();
			bool thehitfound = false;
			foreach (RaycastHit hit in hitsx) {
				if (thehitfound) {
					if (hit.transform.position.z >= thehit.transform.position.z) {
						continue;
					}
				}
				thehit = hit;
				thehitfound = true;
			}
			if(thehitfound)
			{
				if(Input.GetMouseButtonDown(1)) {
					
					return true;
				} else if(Input.GetMouseButtonUp(1)) {
					return true;
				} else if(thehit.collider.gameObject.activeInHierarchy) {
					// Only TapCommand prefixes fire here; DownCommand and Command names are
					// handled in OnFingerDown.
					if(thehit.collider.name.StartsWith("TapCommand-") || thehit.collider.name.StartsWith("TapCommand{")) {
						SoundManager.PlaySound("footfall_click");
						if(!thehit.collider.name.Contains("{nopunch}"))
						{
							LeanTween.finish(thehit.collider.gameObject);
							LeanTween.scale (thehit.collider.gameObject, new Vector3(0.35f, 0.35f, 0), 1, LeanTween.hash("ease", LeanTweenType.punch));
						}
						FireCommand(thehit.collider.name.Split(new char[] {'-'})[1]);
						cInput.ClearDownInputs();
						Input.ResetInputAxes();
						return true;
					}
				}
			}
			// When no collider command fires, the tap goes to the view.
			return CurrentView.OnTap(FingerPos);
		}

		public void LateUpdate()
		{
			if(CurrentView != null)
				CurrentView._LateUpdate();
		}

		public void Update()
		{
			// ScreenSize starts at 0x0, so the first Update always runs a layout pass.
			if(Screen.width != ScreenSize.x || Screen.height != ScreenSize.y)
			{
				UpdateLayout();
				ScreenSize = new Vector2i(Screen.width, Screen.height);
			}
			
			if(QuestManager.TutorialText != null)
			{
				TutorialView.Update();
			}
			
			CurrentView._Update(true);
			
			// Back is sent straight to the view's OnCommand, bypassing the FireCommand chain.
			if(InputManager.GetInputDown("Back"))
				CurrentView.OnCommand("Back");
		}

		public bool AnyKeyDown()
		{
			return CurrentView._AnyKeyDown();
		}
	}
}
