// Stand-in for the LeanTween asset (stubs/Plugins): no caller waits on a tween, so each tween sets its end value at once ("from" tweens and punches leave the object as it is).
using System.Collections;
using UnityEngine;

public enum LeanTweenType
{
	linear,
	easeInOutQuart,
	punch,
}

// What a tween call returns; no caller reads it.
public class LTDescr
{
}

public static class LeanTween
{
	public static void init(int _MaxTweens)
	{
	}

	// Tweens finish as they start, so nothing is pending.
	public static void finish(GameObject _Target)
	{
	}

	public static Hashtable hash(params object[] _Pairs)
	{
		Hashtable Table = new Hashtable();
		for (int i = 0; i + 1 < _Pairs.Length; i += 2)
		{
			Table[_Pairs[i]] = _Pairs[i + 1];
		}
		return Table;
	}

	public static LTDescr move(GameObject _Target, Vector3 _To, float _Time)
	{
		if (_Target != null)
		{
			_Target.transform.position = _To;
		}
		return new LTDescr();
	}

	public static LTDescr moveby(GameObject _Target, Vector3 _Amount, float _Time)
	{
		if (_Target != null)
		{
			_Target.transform.position = _Target.transform.position + _Amount;
		}
		return new LTDescr();
	}

	public static LTDescr rotate(GameObject _Target, Vector3 _Euler, float _Time)
	{
		if (_Target != null)
		{
			_Target.transform.rotation = Quaternion.Euler(_Euler.x, _Euler.y, _Euler.z);
		}
		return new LTDescr();
	}

	public static LTDescr punchrotate(GameObject _Target, float _Amount, float _Time)
	{
		return new LTDescr();
	}

	public static LTDescr scale(GameObject _Target, Vector3 _To, float _Time)
	{
		return scale(_Target, _To, _Time, LeanTweenType.linear);
	}

	// With the punch ease the scale swings out and comes back, so it ends where it began.
	public static LTDescr scale(GameObject _Target, Vector3 _To, float _Time, LeanTweenType _Ease)
	{
		if (_Target != null && _Ease != LeanTweenType.punch)
		{
			_Target.transform.localScale = _To;
		}
		return new LTDescr();
	}

	public static LTDescr scale(GameObject _Target, Vector3 _To, float _Time, Hashtable _Options)
	{
		LeanTweenType Ease = LeanTweenType.linear;
		if (_Options != null && _Options["ease"] is LeanTweenType)
		{
			Ease = (LeanTweenType)_Options["ease"];
		}
		return scale(_Target, _To, _Time, Ease);
	}

	public static LTDescr scalefrom(GameObject _Target, Vector3 _From, float _Time)
	{
		return new LTDescr();
	}

	public static LTDescr punchscale(GameObject _Target, Vector3 _Amount, float _Time)
	{
		return new LTDescr();
	}

	public static LTDescr alpha(GameObject _Target, float _To, float _Time)
	{
		TweenTargets.SetAlpha(_Target, _To, false);
		return new LTDescr();
	}

	public static LTDescr alphafrom(GameObject _Target, float _From, float _Time)
	{
		return new LTDescr();
	}

	public static void SetAlpha(GameObject _Target, float _Alpha)
	{
		TweenTargets.SetAlpha(_Target, _Alpha, false);
	}
}
