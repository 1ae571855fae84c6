// Stand-in for the Unity engine's Transform (stubs/UnityEngine): the parent/child hierarchy and positions; world position adds the parents' offsets and scales (rotations are kept but do not move children).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal List<Transform> Children = new List<Transform>();
		Transform _Parent;

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);

		public Transform parent
		{
			get { return _Parent; }
			set
			{
				Vector3 World = position;
				Vector3 WorldScale = lossyScale;
				if (!ReferenceEquals(_Parent, null))
				{
					_Parent.Children.Remove(this);
				}
				_Parent = value;
				if (!ReferenceEquals(_Parent, null))
				{
					_Parent.Children.Add(this);
				}
				position = World;
				localScale = Divide(WorldScale, ParentScale);
			}
		}

		internal Transform Root()
		{
			Transform t = this;
			while (t._Parent != null)
			{
				t = t._Parent;
			}
			return t;
		}

		Vector3 ParentScale
		{
			get { return _Parent == null ? new Vector3(1, 1, 1) : _Parent.lossyScale; }
		}

		public Vector3 lossyScale
		{
			get { return Multiply(ParentScale, localScale); }
		}

		public Vector3 position
		{
			get
			{
				if (_Parent == null)
				{
					return localPosition;
				}
				return _Parent.position + Multiply(_Parent.lossyScale, localPosition);
			}
			set
			{
				if (_Parent == null)
				{
					localPosition = value;
				}
				else
				{
					localPosition = Divide(value - _Parent.position, _Parent.lossyScale);
				}
			}
		}

		public Quaternion rotation
		{
			// This returns the local rotation and ignores parents, unlike Unity, where rotation is
			// the world rotation.
			get { return localRotation; }
			set { localRotation = value; }
		}

		public void Rotate(Vector3 _Eulers, Space _Space)
		{
			// _Space is ignored and the Euler angles are just added, unlike Unity, which composes
			// the rotation in the given space.
			localRotation = Quaternion.Euler(localRotation.eulerAngles + _Eulers);
		}

		public void Rotate(Vector3 _Axis, float _Angle)
		{
			Rotate(_Axis * _Angle, Space.Self);
		}

		public void Rotate(Vector3 _Axis, float _Angle, Space _Space)
		{
			Rotate(_Axis * _Angle, _Space);
		}

		public void RotateAroundLocal(Vector3 _Axis, float _Angle)
		{
			Rotate(_Axis * _Angle, Space.Self);
		}

		public void RotateAround(Vector3 _Point, Vector3 _Axis, float _Angle)
		{
			// Only _Axis.z moves the position, about the z axis, unlike Unity, which rotates about
			// any axis.
			float Radians = _Angle * _Axis.z * Mathf.Deg2Rad;
			Vector3 Offset = position - _Point;
			float Cos = Mathf.Cos(Radians);
			float Sin = Mathf.Sin(Radians);
			position = _Point + new Vector3(Offset.x * Cos - Offset.y * Sin, Offset.x * Sin + Offset.y * Cos, Offset.z);
			Rotate(_Axis * _Angle, Space.Self);
		}

		public IEnumerator GetEnumerator()
		{
			return Children.ToArray().GetEnumerator();
		}

		static Vector3 Multiply(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		static Vector3 Divide(Vector3 a, Vector3 b)
		{
			return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
		}
	}
}
