/*
 * Drives the main-menu scene. Awake sets up the game's managers in order, builds a ViewManager
 * with the MainMenu and Credits views, and subscribes handlers that forward taps, finger-downs,
 * drags and pinches to the views; Close removes those handlers. Each frame, Update ticks the views
 * and sound and forwards key presses, and LateUpdate runs the view manager's LateUpdate once a
 * current view exists. While bLoading is set, OnGUI draws a full-screen loading screen with
 * animated dots. The static Controller property exposes the instance stored in Awake, which
 * MainMenuView uses to set bLoading and call Close.
 */
using UnityEngine;
using System;
using QualeVel;

public class MainMenuController : MonoBehaviour
{
	public bool bLoading = false;
	AsyncOperation LoadOp = null;
	
	MainMenuState State = MainMenuState.MainMenu;
	public enum MainMenuState
	{
		MainMenu,
		NewGame,
		NewGameDifficulty
	}
	public ViewManager Views; 
	
	public static bool QuickDungeon = false;
	public static bool EnableTutorial = false;
	
	public static readonly string DataRevision = "Datarev5";
	static MainMenuController _Controller;
	void Start ()
	{
		// Syncs to every vertical blank, with 60 frames per second as the target.
		QualitySettings.vSyncCount = 1;
		Application.targetFrameRate = 60;
		QualitySettings.pixelLightCount = 0;
		QualitySettings.antiAliasing = 0;
	}

	void Update ()
	{
		Views.Update();
		SoundManager.Update();
		
		// A key press is not forwarded to the views in a frame that also has a left-button press
		// or a right or middle button release.
		if(InputManager.anyKeyDown && !InputManager.GetMouseButtonDown(0) && !InputManager.GetMouseButtonUp(1) && !InputManager.GetMouseButtonUp(2))
		{
			Views.AnyKeyDown();
		}
	}
	
	void LateUpdate()
	{
		// LateUpdate is skipped until both the manager and a current view exist.
		if(ViewManager.Manager != null && ViewManager.Manager.CurrentView != null)
		{
			ViewManager.Manager.LateUpdate();
		}
	}
	
	public static MainMenuController Controller
	{
		get
		{
			return _Controller;
		}
	}
	
	
	void FingerGestures_OnDragMove (Vector2 fingerPos, Vector2 delta)
	{
		// OnDragMove notification sent only if OnDragBegin returned true for
		// the same finger!
		
		if(!Views.OnDragMove(fingerPos, delta))
		{
		}
	}

	void FingerGestures_OnDragEnd (Vector2 fingerPos)
	{
		// OnDragEnd notification sent only if OnDragBegin returned true for
		// the same finger!
		if(!Views.OnDragEnd(fingerPos))
		{
		}
	}

	void FingerGestures_OnDragBegin (Vector2 fingerPos, Vector2 startPos)
	{
		// Start of the drag gesture
		// Note that the start position is in absolute screen coordinates
		if(!Views.OnDragBegin(fingerPos))
		{
		}
	}
	
	
	void FingerGestures_OnPinchMove (Vector2 fingerPos1, Vector2 fingerPos2, float delta)
	{
		// The pinch distance change is passed straight to the current view as a wheel amount.
		Views.CurrentView.OnWheel(delta);
	}

	void Awake()
    {
		// If the import check throws, the error is logged and startup continues.
		try
		{
			Rules.CheckGameImport(false);
		}
		catch (System.Exception ex)
		{
			Debug.LogError("import->" + ex.ToString());
		}
		// The instance is stored before the managers start, so Controller is already set during
		// the rest of Awake.
		_Controller = this;
        SteamManager.Init();
		MetricsManager.Init();
		InputManager.Init();
		AchivementManager.Init();
		ActorFactory.LoadBlueprints();
		SpriteManager.Release();
		SpriterAnimationManager.Init();
		IAPManager.Init();
        // Reserves room for up to 2048 tweens at once.
        LeanTween.init(2048);
        SoundManager.Init();
		
		
		// Views must be registered before SetView can show "MainMenu"; the UI camera is found by
		// its object name.
		Views = new ViewManager("MainMenu");
		
		GameObject UIHandle = GameObject.Find("_UICamera");
		
		Views.Init(UIHandle);
		Views.AddView("MainMenu", 1,new MainMenuView()); 
		Views.AddView("Credits", 2,new CreditsView()); 
		
		Views.OnCommand += new _OnCommand(Views_OnCommand);
		
		Views.SetView("MainMenu");
		
		FingerGestures.OnTap += new FingerGestures.TapEventHandler(FingerGestures_OnTap);
		
		FingerGestures.OnFingerDown += new FingerGestures.FingerDownEventHandler(FingerGestures_OnFingerDown);
		FingerGestures.OnDragBegin += new FingerGestures.DragBeginEventHandler(FingerGestures_OnDragBegin);
		FingerGestures.OnDragEnd += new FingerGestures.DragEndEventHandler(FingerGestures_OnDragEnd);
		FingerGestures.OnDragMove += new FingerGestures.DragMoveEventHandler(FingerGestures_OnDragMove);
		
		FingerGestures.OnPinchMove += new FingerGestures.PinchMoveEventHandler(FingerGestures_OnPinchMove);
    }
	
	void FingerGestures_OnFingerDown (int fingerIndex, Vector2 fingerPos)
	{
		if(!Views.OnFingerDown(fingerIndex, fingerPos))
		{
		}
	}
	
	public void Close()
	{
		// Removing an event handler uses a new delegate built from the same method and target,
		// which C# treats as equal, so each earlier subscription is removed.
		Views.OnCommand -= new _OnCommand(Views_OnCommand);
		FingerGestures.OnTap -= new FingerGestures.TapEventHandler(FingerGestures_OnTap);
		
		FingerGestures.OnFingerDown -= new FingerGestures.FingerDownEventHandler(FingerGestures_OnFingerDown);
		FingerGestures.OnDragBegin -= new FingerGestures.DragBeginEventHandler(FingerGestures_OnDragBegin);
		FingerGestures.OnDragEnd -= new FingerGestures.DragEndEventHandler(FingerGestures_OnDragEnd);
		FingerGestures.OnDragMove -= new FingerGestures.DragMoveEventHandler(FingerGestures_OnDragMove);
		
		FingerGestures.OnPinchMove -= new FingerGestures.PinchMoveEventHandler(FingerGestures_OnPinchMove);
	}
	
	void FingerGestures_OnTap(Vector2 TapScreenPosition)
	{
		if(!Views.OnTap(TapScreenPosition))
		{
		}
	}
	
	void Views_OnCommand (string ID)
	{
		
	}
	
	
	GUIStyle MainMenuButton;
	
	GUIStyle TextFieldStyle;
	
	GUIStyle LoadingStyle;
	float LoadingT = 0.0f;
	string LoadingStatus = "Loading...";
	string LoadingDots = "";
	
	/// <summary>
	/// The loading style is built once, on the first frame where loading is shown, and then reused.
	/// </summary>
	void OnGUI()
	{
		
		if(bLoading)
		{
			if(LoadingStyle == null)
			{
				LoadingStyle = new GUIStyle();
				LoadingStyle.normal.background = Resources.Load("Animations/loading screen/curtains_drawn") as Texture2D;
				LoadingStyle.alignment = TextAnchor.LowerLeft;
				LoadingStyle.normal.textColor = Color.white;
				LoadingStyle.fontSize = 32;
				LoadingStyle.fontStyle = FontStyle.Bold;
			}
			
			// A dot is added every 0.5 seconds, and the fourth one clears the string, so the text
			// cycles through "", ".", "..", "..." every 2 seconds.
			LoadingT += Time.deltaTime;
			if(LoadingT > 0.5f)
			{
				LoadingT = 0;
				LoadingDots += ".";
				if(LoadingDots.Length > 3){
					LoadingDots =string.Empty;
				}
				
			}
			
			GUI.Label(new Rect(0, 0, Screen.width, Screen.height), "Loading" +LoadingDots, LoadingStyle);
		}
	}
}
