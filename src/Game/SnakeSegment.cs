using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

namespace Game
{
	/// <summary>
	/// One piece of a segment snake (SnakeController). It moves from where it stood when given a
	/// target to that target as the step progress runs from 0 to 1, and syncs its position through
	/// Photon.
	/// </summary>
	public class SnakeSegment : MonoBehaviour
	{
		public SnakeController Owner;
		public int OwnerInstanceId;

		[SerializeField]
		private List<Sprite> _SegmentSprites;
		[SerializeField]
		private List<Sprite> _TailSprites;
		[SerializeField]
		private CircleCollider2D _Collider;
		[SerializeField]
		private SpriteRenderer _View;
		[SerializeField]
		private PhotonTransformViewPositionModel _PositionModel = new PhotonTransformViewPositionModel();

		private PhotonTransformViewPositionControl _PositionControl;

		private Vector3 _SourceScale;
		private float _SourceRadius;
		private Vector3 _ItemScale;

		private Vector3 _StartPos;
		private Vector3 _TargetPos;
		private Vector3 _Direction = Vector3.up;

		private void Awake()
		{
			_ItemScale = transform.localScale;
			_SourceScale = _View.transform.localScale;
			if (_Collider != null)
			{
				_SourceRadius = _Collider.radius;
			}

			_StartPos = transform.position;
			_TargetPos = transform.position;
			// Made here rather than in Start, so that a segment added while a stream is read
			// takes its own position from it.
			_PositionControl = new PhotonTransformViewPositionControl(_PositionModel);
		}

		public void Reset()
		{
			transform.localScale = _ItemScale;
			StopAllCoroutines();
		}

		public void UpdateColor(int colorIndex, bool isTail)
		{
			var sprites = isTail ? _TailSprites : _SegmentSprites;
			if (colorIndex >= 0 && colorIndex < sprites.Count)
			{
				_View.sprite = sprites[colorIndex];
			}
		}

		public void UpdateScale(float scale)
		{
			_View.transform.localScale = _SourceScale * scale;
			if (_Collider != null)
			{
				_Collider.radius = _SourceRadius * scale;
			}
		}

		public void SetSortingOreder(int order)
		{
			_View.sortingOrder = order;
		}

		public void SetRotation(float rotation)
		{
			_View.transform.rotation = Quaternion.AngleAxis(rotation, Vector3.forward);
		}

		public void SetDirection(Vector3 direction)
		{
			_Direction = direction;
		}

		public void SetTargetPos(Vector3 target)
		{
			_StartPos = transform.position;
			_TargetPos = target;
		}

		public void UpdatePos(float progress)
		{
			transform.position = Vector3.Lerp(_StartPos, _TargetPos, progress);
		}

		public void SyncPosition()
		{
			if (!_PositionModel.SynchronizeEnabled)
			{
				return;
			}

			transform.position = _PositionControl.UpdatePosition(transform.position);
		}

		public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
		{
			_PositionControl.OnPhotonSerializeView(transform.position, stream, info);
		}

		public void Hide()
		{
			_View.transform.DOScale(0f, 0.3f);
		}
	}
}
