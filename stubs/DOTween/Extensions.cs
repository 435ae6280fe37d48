// Replacement for DOTween (DG.Tweening), written from this project's callers: settings, controls and shortcuts.
using UnityEngine;

namespace DG.Tweening
{
	// These accept a null tween and then do nothing.
	public static class TweenSettingsExtensions
	{
		public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
		{
			if (t != null)
			{
				t._Loops = loops;
				t._LoopType = loopType;
			}
			return t;
		}

		public static T SetRelative<T>(this T t) where T : Tweener
		{
			if (t != null)
			{
				t._Relative = true;
			}
			return t;
		}
	}

	public static class TweenExtensions
	{
		public static void Play(this Tween t)
		{
			if (t != null)
			{
				t._Paused = false;
			}
		}

		public static void Pause(this Tween t)
		{
			if (t != null)
			{
				t._Paused = true;
			}
		}

		public static bool IsPlaying(this Tween t)
		{
			return t != null && !t._Paused && !t._Complete && !t._Killed;
		}

		public static void Kill(this Tween t)
		{
			if (t != null)
			{
				DOTween.Kill(t);
			}
		}
	}

	public static class ShortcutExtensions
	{
		private static Tweener V3(Transform t, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 end, float duration)
		{
			return Tweener.Make(t, getter, setter, end, duration, Vector3.LerpUnclamped, (a, b) => a + b);
		}

		private static Tweener F(Transform t, DOGetter<float> getter, DOSetter<float> setter, float end, float duration)
		{
			return Tweener.Make(t, getter, setter, end, duration, Mathf.LerpUnclamped, (a, b) => a + b);
		}

		// Kills the tweens made on this component.
		public static void DOKill(this Component target)
		{
			DOTween.KillTarget(target);
		}

		public static Tweener DOMove(this Transform t, Vector3 endValue, float duration)
		{
			return V3(t, () => t.position, x => t.position = x, endValue, duration);
		}

		public static Tweener DOMoveX(this Transform t, float endValue, float duration)
		{
			return F(t, () => t.position.x, x => { var p = t.position; p.x = x; t.position = p; }, endValue, duration);
		}

		public static Tweener DOMoveY(this Transform t, float endValue, float duration)
		{
			return F(t, () => t.position.y, y => { var p = t.position; p.y = y; t.position = p; }, endValue, duration);
		}

		/// <summary>
		/// Euler angles are interpolated directly, so a turn can go the long way round, unlike
		/// DOTween's default fast mode, which takes the shorter path.
		/// </summary>
		public static Tweener DORotate(this Transform t, Vector3 endValue, float duration)
		{
			return V3(t, () => t.eulerAngles, x => t.rotation = Quaternion.Euler(x), endValue, duration);
		}

		public static Tweener DOScale(this Transform t, Vector3 endValue, float duration)
		{
			return V3(t, () => t.localScale, x => t.localScale = x, endValue, duration);
		}

		public static Tweener DOScale(this Transform t, float endValue, float duration)
		{
			return t.DOScale(Vector3.one * endValue, duration);
		}

		public static Tweener DOScaleY(this Transform t, float endValue, float duration)
		{
			return F(t, () => t.localScale.y, y => { var s = t.localScale; s.y = y; t.localScale = s; }, endValue, duration);
		}

		public static Tweener DOColor(this SpriteRenderer r, Color endValue, float duration)
		{
			return Tweener.Make(r, () => r.color, x => r.color = x, endValue, duration, Color.LerpUnclamped, (a, b) => a + b);
		}
	}
}
