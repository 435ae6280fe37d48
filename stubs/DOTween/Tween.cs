// Replacement for DOTween (DG.Tweening), written from this project's callers: tweens and sequences.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
	public abstract class Tween
	{
		internal float _Elapsed, _Start;
		internal int _Loops = 1;
		internal LoopType _LoopType;
		internal bool _Paused, _Complete, _Killed, _Started;

		internal Tween()
		{
			DOTween.Add(this);
		}

		// One loop's length.
		public abstract float Duration();

		internal abstract bool Alive { get; }

		internal abstract void Apply(float t);

		// Shows the state at this time since the start; true once every loop is done.
		internal bool Goto(float time)
		{
			_Started = true;
			float d = Duration();
			_Complete = _Loops >= 0 && time >= d * _Loops;
			int loop = _Complete ? _Loops - 1 : d > 0 ? (int)(time / d) : 0;
			float t = _Complete ? d : time - loop * d;
			Apply(_LoopType == LoopType.Yoyo && loop % 2 == 1 ? d - t : t);
			return _Complete;
		}

		public CustomYieldInstruction WaitForCompletion()
		{
			return new Waiter { Tween = this };
		}

		private class Waiter : CustomYieldInstruction
		{
			public Tween Tween;

			public override bool keepWaiting
			{
				get { return !Tween._Complete && !Tween._Killed; }
			}
		}
	}

	public class Tweener : Tween
	{
		internal bool _Relative;
		internal readonly UnityEngine.Object _Target;
		private readonly float _Duration;
		// Reads the start value and gives the setter by progress (0..1).
		private readonly Func<bool, Action<float>> _Begin;
		private Action<float> _Set;

		private Tweener(UnityEngine.Object target, float duration, Func<bool, Action<float>> begin)
		{
			_Target = target;
			_Duration = duration;
			_Begin = begin;
		}

		internal static Tweener Make<T>(UnityEngine.Object target, DOGetter<T> getter, DOSetter<T> setter, T end, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add)
		{
			return new Tweener(target, duration, relative =>
			{
				T start = getter();
				T to = relative ? add(start, end) : end;
				return p => setter(lerp(start, to, p));
			});
		}

		public override float Duration()
		{
			return _Duration;
		}

		internal override bool Alive
		{
			get { return (object)_Target == null || _Target != null; }
		}

		internal override void Apply(float t)
		{
			if (_Set == null)
			{
				_Set = _Begin(_Relative);
			}
			// Progress is applied linearly here, while DOTween eases tweens with OutQuad by
			// default.
			_Set(_Duration > 0 ? t / _Duration : 1);
		}
	}

	public sealed class Sequence : Tween
	{
		private readonly List<Tween> _Children = new List<Tween>();
		private float _Duration, _LastStart;

		public Sequence Append(Tween tween)
		{
			_LastStart = _Duration;
			return Insert(_Duration, tween);
		}

		public Sequence Join(Tween tween)
		{
			return Insert(_LastStart, tween);
		}

		public Sequence Insert(float atPosition, Tween tween)
		{
			DOTween.Remove(tween);
			tween._Start = atPosition;
			_Children.Add(tween);
			_Duration = Math.Max(_Duration, atPosition + tween.Duration() * Math.Max(1, tween._Loops));
			return this;
		}

		public override float Duration()
		{
			return _Duration;
		}

		internal override bool Alive
		{
			get { return _Children.TrueForAll(c => c.Alive); }
		}

		// Children not yet reached are rewound last-first, then the reached ones played first-first,
		// so the earliest child's start value and the latest reached child's value win.
		internal override void Apply(float t)
		{
			for (int i = _Children.Count - 1; i >= 0; i--)
			{
				if (_Children[i]._Started && t < _Children[i]._Start)
				{
					_Children[i].Goto(0);
				}
			}
			foreach (var child in _Children)
			{
				if (t >= child._Start)
				{
					child.Goto(t - child._Start);
				}
			}
		}
	}
}
