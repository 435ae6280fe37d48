/*
 * Draws one piece of a snake-like chain built along a spline. Its sprite comes either from a skin
 * set or from a color-indexed sprite list, chosen by whether the piece is the head, a middle
 * segment or the tail. The view, the collider and the extra view are scaled together from sizes
 * captured in Awake. An endless black-white flash can be toggled on. A scale or sorting order set
 * before Awake or Start is stored and applied there.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace Game
{
	public class InterpolateSplineItem : MonoBehaviour
	{
		/// <summary>
		/// One skin's sprites: the head, a repeating list for middle segments, and the tail.
		/// </summary>
		[System.Serializable]
		private class SkinItem
		{
			[SerializeField]
			public Sprite FirstSegment;
			[SerializeField]
			public List<Sprite> MiddleSegments;
			[SerializeField]
			public Sprite LastSegment;
		}
		public InterpolatedSpline Owner;

		[SerializeField]
		private List<SkinItem> _SkinItems;
		[SerializeField]
		private List<Sprite> _HeadSprites;
		[SerializeField]
		private List<Sprite> _SegmentSprites;
		[SerializeField]
		private List<Sprite> _TailSprites;
		[SerializeField]
		private CircleCollider2D _Collider;
		[SerializeField]
		private SpriteRenderer _View;
		[SerializeField]
		private GameObject _AddedView;

		/// <summary>
		/// Last requested scale. It is kept so a value set before Awake can be applied there, and
		/// so Reset can reapply it.
		/// </summary>
		private float _Scale = 1f;
		private int _SortingOrder;

		private Vector3 _SourceScale;
		private float _SourceRadius;
		private bool _Inited;

		private Vector3 _ItemScale;

		/// <summary>
		/// Built paused in Awake and repeats endlessly (-1 loops). It is killed in OnDestroy.
		/// </summary>
		private Sequence _EffectTween;

        private void Awake()
        {
			_ItemScale = this.transform.localScale;
			_SourceScale = _View.transform.localScale;
			if (_Collider != null)
			{
				_SourceRadius = _Collider.radius;
			}

			_Inited = true;

			UpdateScale(_Scale);

			_EffectTween = DOTween.Sequence();
			_EffectTween.Append(_View.DOColor(Color.black, 0.3f));
			_EffectTween.Append(_View.DOColor(Color.white, 0.3f));
			_EffectTween.SetLoops(-1);
			_EffectTween.Pause();
        }

		private void OnDestroy()
		{
			_EffectTween.Kill();
		}

        private void Start()
        {
			SetSortingOrder(_SortingOrder);
        }

		public void EnableNitroEffect(bool enable)
        {
            if (enable)
            {
				if (!_EffectTween.IsPlaying())
				{
					_EffectTween.Play();
				}
            }
            else
            {
				if (_EffectTween.IsPlaying())
				{
					_EffectTween.Pause();
				}
				// Pausing can stop the tween mid-fade, so the tint is forced back to white.
				_View.color = Color.white;
            }
        }

		public void UpdateSkin(int skinIndex, eSnakeItemType type, int orderIndex)
		{
			if (skinIndex < 0 || skinIndex >= _SkinItems.Count)
			{
				return;
			}

			// Skin mode shows the extra view, while UpdateColor hides it.
			if (_AddedView != null)
			{
				_AddedView.SetActive(true);
			}

			SkinItem item = _SkinItems[skinIndex];
			switch (type)
			{
				case eSnakeItemType.Tail:
				{
					_View.sprite = item.LastSegment;
					break;
				}
				case eSnakeItemType.Segment:
				{
					// Each middle sprite covers two consecutive pieces. With 3 sprites, orderIndex
					// 0–1 gives 0, 2–3 gives 1, 4–5 gives 2, and 6 wraps back to 0.
					int index = (orderIndex / 2 % item.MiddleSegments.Count);
					_View.sprite = item.MiddleSegments[index];
					break;
				}
				case eSnakeItemType.Head:
				{
					_View.sprite = item.FirstSegment;
					break;
				}
			}
		}

		public void UpdateColor(int colorIndex, eSnakeItemType type)
		{
			if (colorIndex < 0)
			{
				return;
			}

			if (_AddedView != null)
			{
				_AddedView.SetActive(false);
			}

			switch (type)
			{
				case eSnakeItemType.Tail:
				{
					// An out-of-range color index leaves the current sprite unchanged.
					if (colorIndex < _TailSprites.Count)
					{
						_View.sprite = _TailSprites[colorIndex];
					}
					break;
				}
				case eSnakeItemType.Segment:
				{
					if (colorIndex < _SegmentSprites.Count)
					{
						_View.sprite = _SegmentSprites[colorIndex];
					}
					break;
				}
				case eSnakeItemType.Head:
				{
					if (colorIndex < _HeadSprites.Count)
					{
						_View.sprite = _HeadSprites[colorIndex];
					}
					break;
				}
			}
		}

		public void UpdateScale(float scale)
        {
			_Scale = scale;
			// Source sizes aren't captured yet, so Awake applies the stored scale later.
			if (!_Inited)
			{
				return;
			}

			Vector3 scaleOfView = _SourceScale * _Scale;
			_View.transform.localScale = scaleOfView;

			if (_Collider != null)
			{
				_Collider.radius = _SourceRadius * _Scale;
			}

			if (_AddedView != null)
			{
				_AddedView.transform.localScale = scaleOfView;
			}
        }

		public void Reset()
        {
			transform.localScale = _ItemScale;
			// Stops a running view tween, such as the shrink from Hide, before the view's scale is
			// restored.
			_View.transform.DOKill();
			UpdateScale(_Scale);
			StopAllCoroutines();
        }

		public void Hide()
        {
			// Shrinks only the view; the root transform and the collider keep their size.
			_View.transform.DOScale(0f, 0.3f);
        }

		private System.Collections.IEnumerator OnHide()
		{
			yield return transform.DOScale(0f, 0.3f).WaitForCompletion();
		}

		public void SetSortingOrder(int order)
        {
			_SortingOrder = order;
			if (_View != null)
			{
				_View.sortingOrder = _SortingOrder;
			}
        }

		public void SetRotation(float rotation)
        {
			// Rotates around Z by the given degrees and sets the world rotation.
			Quaternion q = Quaternion.AngleAxis(rotation, Vector3.forward);
            _View.transform.rotation = q;

			if (_AddedView != null)
			{
				_AddedView.transform.rotation = q;
			}
        }
	}
}
