// Stand-in for the FingerGestures asset (stubs/Plugins): the static gesture events, raised by the host (the Player); nothing raises a swipe, so OnSwipe keeps no listener; SkipNextTap swallows the next tap.
using UnityEngine;

public class FingerGestures
{
	public delegate void FingerDownEventHandler(int fingerIndex, Vector2 fingerPos);
	public delegate void TapEventHandler(Vector2 fingerPos);
	public delegate void DragBeginEventHandler(Vector2 fingerPos, Vector2 startPos);
	public delegate void DragMoveEventHandler(Vector2 fingerPos, Vector2 delta);
	public delegate void DragEndEventHandler(Vector2 fingerPos);
	public delegate void PinchMoveEventHandler(Vector2 fingerPos1, Vector2 fingerPos2, float delta);
	public delegate void SwipeEventHandler(Vector2 startPos, SwipeDirection direction, float velocity);

	public enum SwipeDirection
	{
		Up,
		Down,
	}

	public static event FingerDownEventHandler OnFingerDown;
	public static event TapEventHandler OnTap;
	public static event DragBeginEventHandler OnDragBegin;
	public static event DragMoveEventHandler OnDragMove;
	public static event DragEndEventHandler OnDragEnd;
	public static event PinchMoveEventHandler OnPinchMove;
	public static event SwipeEventHandler OnSwipe
	{
		add { }
		remove { }
	}

	static bool bSkipNextTap;

	public static void SkipNextTap()
	{
		bSkipNextTap = true;
	}

	// Host side: report gestures to whoever listens.

	// Forgets a pending SkipNextTap and every listener (for a host that starts the game afresh in the same process).
	public static void Reset()
	{
		bSkipNextTap = false;
		OnFingerDown = null;
		OnTap = null;
		OnDragBegin = null;
		OnDragMove = null;
		OnDragEnd = null;
		OnPinchMove = null;
	}

	public static void RaiseFingerDown(int _FingerIndex, Vector2 _Pos)
	{
		FingerDownEventHandler Handler = OnFingerDown;
		if (Handler != null)
		{
			Handler(_FingerIndex, _Pos);
		}
	}

	public static void RaiseTap(Vector2 _Pos)
	{
		if (bSkipNextTap)
		{
			bSkipNextTap = false;
			return;
		}
		TapEventHandler Handler = OnTap;
		if (Handler != null)
		{
			Handler(_Pos);
		}
	}

	public static void RaiseDragBegin(Vector2 _Pos, Vector2 _StartPos)
	{
		DragBeginEventHandler Handler = OnDragBegin;
		if (Handler != null)
		{
			Handler(_Pos, _StartPos);
		}
	}

	public static void RaiseDragMove(Vector2 _Pos, Vector2 _Delta)
	{
		DragMoveEventHandler Handler = OnDragMove;
		if (Handler != null)
		{
			Handler(_Pos, _Delta);
		}
	}

	public static void RaiseDragEnd(Vector2 _Pos)
	{
		DragEndEventHandler Handler = OnDragEnd;
		if (Handler != null)
		{
			Handler(_Pos);
		}
	}

	public static void RaisePinchMove(Vector2 _Pos1, Vector2 _Pos2, float _Delta)
	{
		PinchMoveEventHandler Handler = OnPinchMove;
		if (Handler != null)
		{
			Handler(_Pos1, _Pos2, _Delta);
		}
	}
}
