// Replacement for DOTween (DG.Tweening), written from this project's callers: the tween engine.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);

	public enum LoopType
	{
		Restart,
		Yoyo
	}

	public enum LogBehaviour
	{
		Default,
		ErrorsOnly
	}

	// What Init returns; nothing is logged, so the behaviour is not kept.
	public sealed class DOTweenInit
	{
		public DOTweenInit SetLogBehaviour(LogBehaviour logBehaviour)
		{
			return this;
		}
	}

	public static class DOTween
	{
		private static readonly List<Tween> _Tweens = new List<Tween>();
		private static DOTweenComponent _Component;

		static DOTween()
		{
			Host.Resetting += () =>
			{
				_Tweens.Clear();
				_Component = null;
			};
		}

		/// <summary>
		/// Both arguments are ignored here, while DOTween's Init applies the recycling and
		/// safe-mode settings.
		/// </summary>
		public static DOTweenInit Init(bool recycleAllByDefault = false, bool useSafeMode = true)
		{
			return new DOTweenInit();
		}

		public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
		{
			return Tweener.Make(null, getter, setter, endValue, duration, Vector3.LerpUnclamped, (a, b) => a + b);
		}

		public static Sequence Sequence()
		{
			return new Sequence();
		}

		internal static void Add(Tween tween)
		{
			if (_Component == null)
			{
				_Component = new GameObject("[DOTween]").AddComponent<DOTweenComponent>();
			}
			_Tweens.Add(tween);
		}

		internal static void Remove(Tween tween)
		{
			_Tweens.Remove(tween);
		}

		internal static void Kill(Tween tween)
		{
			tween._Killed = true;
			_Tweens.Remove(tween);
		}

		internal static void KillTarget(Object target)
		{
			foreach (var tween in _Tweens.OfType<Tweener>().Where(t => t._Target == target).ToList())
			{
				Kill(tween);
			}
		}

		// Advances every live top-level tween; dead-target and completed ones are dropped.
		internal static void Update()
		{
			foreach (var tween in _Tweens.ToArray())
			{
				if (!tween.Alive)
				{
					Kill(tween);
				}
				else if (!tween._Paused)
				{
					tween._Elapsed += Time.deltaTime;
					if (tween.Goto(tween._Elapsed))
					{
						_Tweens.Remove(tween);
					}
				}
			}
		}
	}

	internal class DOTweenComponent : MonoBehaviour
	{
		private void Update()
		{
			DOTween.Update();
		}
	}
}
