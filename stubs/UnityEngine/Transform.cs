// Stand-in for Unity's UnityEngine: Transform, its hierarchy and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Keeps a local position, rotation and scale per transform, plus a parent link and a child
	/// list, and derives world values by walking up the parent chain. SetParent records the
	/// subtree's IsLive flags and the world pose first. AttachTo then relinks both the old and new
	/// parents' child lists. The world pose is written back when asked, and the recorded flags are
	/// passed to GameObject.Transitions.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		private Vector3 _LocalPosition;
		private Quaternion _LocalRotation = Quaternion.identity;
		private Vector3 _LocalScale = Vector3.one;
		private Transform _Parent;
		private readonly List<Transform> _Children = new List<Transform>();

		public Vector3 localPosition
		{
			get { return _LocalPosition; }
			set { _LocalPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return _LocalRotation; }
			set { _LocalRotation = value; }
		}

		public Vector3 localScale
		{
			get { return _LocalScale; }
			set { _LocalScale = value; }
		}

		public Vector3 position
		{
			get { return _Parent == null ? _LocalPosition : _Parent.TransformPoint(_LocalPosition); }
			set { _LocalPosition = _Parent == null ? value : _Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return _Parent == null ? _LocalRotation : _Parent.rotation * _LocalRotation; }
			set { _LocalRotation = _Parent == null ? value : Quaternion.Inverse(_Parent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get { return _Parent == null ? _LocalScale : Vector3.Scale(_Parent.lossyScale, _LocalScale); }
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			var local = _LocalPosition + _LocalRotation * Vector3.Scale(_LocalScale, point);
			return _Parent == null ? local : _Parent.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			var local = _Parent == null ? point : _Parent.InverseTransformPoint(point);
			var d = Quaternion.Inverse(_LocalRotation) * (local - _LocalPosition);
			return new Vector3(Divide(d.x, _LocalScale.x), Divide(d.y, _LocalScale.y), Divide(d.z, _LocalScale.z));
		}

		private static float Divide(float a, float b)
		{
			return b == 0 ? 0 : a / b;
		}

		public Transform parent
		{
			get { return _Parent; }
			set { SetParent(value); }
		}

		public int childCount
		{
			get { return _Children.Count; }
		}

		public Transform GetChild(int index)
		{
			return _Children[index];
		}

		public IEnumerator GetEnumerator()
		{
			return _Children.ToList().GetEnumerator();
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		// The world position, rotation and scale stay unless worldPositionStays is false.
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == _Parent)
			{
				return;
			}
			var before = gameObject.Subtree().ToDictionary(g => g, g => g.IsLive);
			var pos = position;
			var rot = rotation;
			var scale = lossyScale;
			AttachTo(parent);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				var parentScale = parent == null ? Vector3.one : parent.lossyScale;
				_LocalScale = new Vector3(Divide(scale.x, parentScale.x), Divide(scale.y, parentScale.y), Divide(scale.z, parentScale.z));
			}
			GameObject.Transitions(before);
		}

		internal void AttachTo(Transform parent)
		{
			if (_Parent != null)
			{
				_Parent._Children.Remove(this);
			}
			_Parent = parent;
			if (parent != null)
			{
				parent._Children.Add(this);
			}
		}
	}
}
