// Stand-in for the iTween asset (stubs/Plugins): no caller waits on a tween, so each tween sets its end value at once; PointOnPath is a real Catmull-Rom path.
using UnityEngine;

public static class iTween
{
	public static void MoveBy(GameObject _Target, Vector3 _Amount, float _Time)
	{
		if (_Target == null)
		{
			return;
		}
		_Target.transform.position = _Target.transform.position + _Amount;
	}

	public static void ScaleTo(GameObject _Target, Vector3 _Scale, float _Time)
	{
		if (_Target == null)
		{
			return;
		}
		_Target.transform.localScale = _Scale;
	}

	// A "from" tween ends at the state the object already has.
	public static void ScaleFrom(GameObject _Target, Vector3 _Scale, float _Time)
	{
	}

	public static void ScaleFrom(GameObject _Target, Vector3 _Scale, float _Time, bool _bFlag)
	{
	}

	// A shake ends where it began.
	public static void ShakeScale(GameObject _Target, Vector3 _Amount, float _Time)
	{
	}

	public static void RotateTo(GameObject _Target, Vector3 _Euler, float _Time)
	{
		if (_Target == null)
		{
			return;
		}
		_Target.transform.rotation = Quaternion.Euler(_Euler.x, _Euler.y, _Euler.z);
	}

	// The amount is in whole turns.
	public static void RotateBy(GameObject _Target, Vector3 _Turns, float _Time)
	{
		if (_Target == null)
		{
			return;
		}
		_Target.transform.Rotate(_Turns * 360f, Space.Self);
	}

	// A punch ends where it began.
	public static void PunchRotation(GameObject _Target, Vector3 _Amount, float _Time)
	{
	}

	public static void ColorTo(GameObject _Target, Color _Color, float _Time)
	{
		TweenTargets.SetColor(_Target, _Color, true);
	}

	public static void ColorFrom(GameObject _Target, Color _Color, float _Time)
	{
	}

	public static void FadeTo(GameObject _Target, float _Alpha, float _Time)
	{
		TweenTargets.SetAlpha(_Target, _Alpha, true);
	}

	public static void FadeFrom(GameObject _Target, float _Alpha, float _Time)
	{
	}

	// Tweens finish as they start, so nothing is pending.
	public static void Finish(GameObject _Target)
	{
	}

	// The point at a fraction (0..1) along a Catmull-Rom spline through the given points.
	public static Vector3 PointOnPath(Vector3[] _Path, float _Percent)
	{
		if (_Path == null || _Path.Length == 0)
		{
			return new Vector3(0f, 0f, 0f);
		}
		int n = _Path.Length;
		if (n == 1)
		{
			return _Path[0];
		}

		// Control points: the path with one extrapolated point before the start and after the end.
		Vector3[] p = new Vector3[n + 2];
		for (int i = 0; i < n; i++)
		{
			p[i + 1] = _Path[i];
		}
		p[0] = _Path[0] + (_Path[0] - _Path[1]);
		p[n + 1] = _Path[n - 1] + (_Path[n - 1] - _Path[n - 2]);

		float Percent = _Percent < 0f ? 0f : (_Percent > 1f ? 1f : _Percent);
		int Segments = n - 1;
		float u = Percent * Segments;
		int s = (int)u;
		if (s > Segments - 1)
		{
			s = Segments - 1;
		}
		float t = u - s;

		Vector3 a = p[s];
		Vector3 b = p[s + 1];
		Vector3 c = p[s + 2];
		Vector3 d = p[s + 3];

		float t2 = t * t;
		float t3 = t2 * t;
		return 0.5f * (2f * b
			+ (c - a) * t
			+ (2f * a - 5f * b + 4f * c - d) * t2
			+ (3f * b - a - 3f * c + d) * t3);
	}
}
