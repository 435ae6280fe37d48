/*
 * Moves a networked snake by the same stepped scheme: the head targets one step ahead, each
 * segment targets the position of the one before it, and the progress fraction is applied every
 * frame. Here each reward adds a segment and scales every part at once, nitro removes a reward
 * every 0.5 s, and death is sent to other clients by RPC, without loot or leaving the room.
 * Network data carries the head first, then the segment count, then each segment.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	[RequireComponent (typeof (PhotonView))]
	public class SnakeController_ : MonoBehaviour, IPunObservable
	{
		[SerializeField]
		private int _InitSegmentsCount = 5;
		[SerializeField]
		private float _MoveSpeed = 1f;
		[SerializeField]
		private float _MoveSpeedMultipler = 2f;
		[SerializeField]
		private float _RotateSpeed = 180f;
		[SerializeField]
		private float _Step = 1f;

		/// <summary>
		/// Not serialized, so these values come only from this code.
		/// </summary>
		private float _ScaleMultipler = 1.01f;
		private float _MaxScale = 3.1f;

		[SerializeField]
		private SnakeSegment _SnakeSegmentPref;
		[SerializeField]
		private SnakeSegment _Head;
		[SerializeField]
		private SnakeSegment _Tail;

		private PhotonView _PhotonView;

		private bool _IsDead = false;

		private Vector3 _Direction = Vector3.up;
		private Vector3 _TargetDirection = Vector3.up;

		private List<SnakeSegment> _Segments = new List<SnakeSegment> ();

		private float _Progress = 1f;
		private float _CurrScale = 1f;
		private bool _IsNitroStarted = false;
		private Coroutine _NitroCoroutine;

		void Start ()
		{
			if (_SnakeSegmentPref != null) {
				ObjectPool.CreatePool<SnakeSegment>(_SnakeSegmentPref, _InitSegmentsCount);
			}
			_PhotonView = GetComponent<PhotonView>();
			CreateSnake ();
		}

		public void ApplyNitro ()
		{
			if (!_IsNitroStarted) {
				StartNitro ();
			} else {
				StopNitro ();
			}
		}

		public void StartNitro ()
		{
			if (_IsNitroStarted) {
				return;
			}
			// Nitro can start only while the snake is longer than its starting length, and the
			// drain loop stops at that length.
			if (_Segments.Count <= _InitSegmentsCount) {
				return;
			} 
			_IsNitroStarted = true;
			_NitroCoroutine = StartCoroutine (OnStartNitro ());
		}

		public void StopNitro ()
		{
			if (!_IsNitroStarted) {
				return;
			}
			_IsNitroStarted = false;
			StopCoroutine (_NitroCoroutine);
		}

		private IEnumerator OnStartNitro ()
		{
			do {
				yield return new WaitForSeconds (0.5f);
				if (!_IsNitroStarted) {
					break;
				}
				RemoveReward ();
			} while (_Segments.Count > _InitSegmentsCount);
			_IsNitroStarted = false;
		}

		public Vector3 GetHeadPosition ()
		{
			return _Head != null ? _Head.transform.position : Vector3.zero;
		}

		public void CreateSnake ()
		{
			if (_SnakeSegmentPref == null) {
				return;
			}
			NextHeadPos ();
			for (int i = 0; i < _InitSegmentsCount; i++) {
				AddSegment ();
			}
		}

		/// <summary>
		/// Only marks the sender with this controller; score and name are not touched.
		/// </summary>
		void OnPhotonInstantiate (PhotonMessageInfo info)
		{
			info.sender.TagObject = this;
		}

		void AddSegment ()
		{
			var normal = _Segments.Count < 2 ? _Direction : (_Segments [_Segments.Count - 2].transform.position - _Segments [_Segments.Count - 1].transform.position).normalized;
			if (_Segments.Count == 0) {
				_Head.Reset ();
			}
			var step = GetStep ();
			var newSegment = _SnakeSegmentPref.Spawn (transform);
			newSegment.Reset ();
			newSegment.transform.localPosition = -normal * step * (_Segments.Count + 1);
			// The owner is recorded as this component's instance id.
			newSegment.OwnerInstanceId = GetInstanceID();
			_Segments.Add (newSegment);
			if (_Segments.Count > 1) {
				// Places the new segment one step behind the previous one, along the line from the
				// new segment's provisional world position.
				var normalUnderHead = (_Segments [_Segments.Count - 2].transform.position - _Segments [_Segments.Count - 1].transform.position).normalized;
				var posUnderHead = _Segments [_Segments.Count - 2].transform.position - normalUnderHead * step;
				newSegment.transform.position = posUnderHead;
			} else if (_Segments.Count > 0) {
				var normalUnderHead = (_Segments [0].transform.position - _Head.transform.position).normalized;
				// With a single segment it is pushed one more step away from the head: a head at
				// (0,0), a segment at (0,-1) and step 1 give (0,-2).
				var posUnderHead = _Segments [0].transform.position + normalUnderHead * step;
				newSegment.transform.position = posUnderHead;
			} else {
				newSegment.transform.position = _Head.transform.position - _Direction * step;
			}
			UpdateSortingOrder ();
			NestStep ();
			UpdatePosition ();
		}

		void UpdateSortingOrder ()
		{
			// The head sorts above all segments, and segments nearer the head sort higher.
			_Head.SetSortingOreder(_Segments.Count);
			for (int i = 0; i < _Segments.Count; i++) {
				_Segments [i].SetSortingOreder (_Segments.Count - i - 1);
			}
		}

		void RemoveSegment ()
		{
			if (_Segments.Count == 0) {
				return;
			}
			var item = _Segments [_Segments.Count - 1];
			item.Recycle ();
			_Segments.Remove (item);
		} 

		/// <summary>
		/// Removes from the end, one at a time, each recycled through RemoveSegment.
		/// </summary>
		void ClearSegments ()
		{
			while (_Segments.Count > 0) {
				RemoveSegment ();
			}
		}

		public Vector3 GetDirection ()
		{
			return _TargetDirection;
		}

		public void SetDirection (Vector3 dir)
		{
			_TargetDirection = dir;
			_TargetDirection.Normalize ();
		}

		void UpdateDirection ()
		{
			_Direction = Vector3.RotateTowards (_Direction, _TargetDirection, _RotateSpeed * Mathf.Deg2Rad * Time.deltaTime, 0f);
			_Head.SetDirection (_Direction);
		}

		void UpdatePosition ()
		{
			var speed = _IsNitroStarted ? _MoveSpeed * _MoveSpeedMultipler : _MoveSpeed;
			_Progress += speed * Time.deltaTime;
			// At most one step completes per call, and the leftover fraction carries over.
			if (_Progress >= 1f) {
				UpdateProgress (1f);
				NestStep ();
			}
			UpdateProgress (_Progress);
			UpdateDirection ();
			UpdateRotation ();
		}

		float GetStep ()
		{
			return _Step * _CurrScale;
		}

		void NestStep ()
		{
			for (int i = _Segments.Count - 1; i >= 1; i--) {
				_Segments [i].SetTargetPos (_Segments [i - 1].transform.position);
			}
			if (_Segments.Count > 0) {
				_Segments [0].SetTargetPos (_Head.transform.position);
				if (_Tail != null) {
					_Tail.SetTargetPos (_Segments [_Segments.Count - 1].transform.position);
				}
			}
			NextHeadPos ();
			_Progress--;
		}

		void NextHeadPos ()
		{
			var newPos = _Head.transform.position + _Direction * GetStep ();
			_Head.SetTargetPos (newPos);
		}

		void UpdateProgress (float progress)
		{
			_Head.UpdatePos (progress);
			if (_Tail != null) {
				_Tail.UpdatePos (progress);
			}
			_Segments.ForEach (s => s.UpdatePos (progress));
		}

		void UpdateRotation ()
		{
			// Remote copies take the head angle from the vector from segment 1 to segment 0, which
			// is the forward direction.
			if (_PhotonView.isMine) {
				_Head.SetRotation ((Mathf.Atan2 (_Direction.y, _Direction.x) + Mathf.PI / 2f) * Mathf.Rad2Deg);
			} else {
				if (_Segments.Count >= 2) {
					_Head.SetRotation (GetRotation (_Segments [1], _Segments [0]));
				}
			}
			for (int i = 0; i < _Segments.Count; i++) {
				var segment = _Segments [i];
				var prev = i > 0 ? _Segments [i - 1] : _Head;
				segment.SetRotation (GetRotation (prev, segment));
			}
			if (_Segments.Count > 0 && _Tail != null) {
				_Tail.SetRotation (GetRotation (_Tail, _Segments [_Segments.Count - 1]));
			}
		}

		private float GetRotation (SnakeSegment s1, SnakeSegment s2)
		{
			var normal = (s2.transform.position - s1.transform.position).normalized;
			var angle = Mathf.Atan2 (normal.y, normal.x);
			// Adds 90 degrees here; head up gives 90 + 90 = 180 degrees.
			return (angle + Mathf.PI / 2f) * Mathf.Rad2Deg;
		}

		public void Move ()
		{
			if (_IsDead) {
				return;
			}
			UpdatePosition ();
		}

		void Update ()
		{
			if (_IsDead) {
				return;
			}
			if (!_PhotonView.isMine) {
				_Head.SyncPosition ();
				_Segments.ForEach (s => s.SyncPosition ());
				UpdateRotation ();
			}
		}

		/// <summary>
		/// Runs on other clients when the owner dies; the flag keeps a second call from starting
		/// another hide.
		/// </summary>
		[PunRPC]
		private void DoDeath ()
		{
			if (_IsDead) {
				return;
			}
			_IsDead = true;
			StartCoroutine (OnDeath ());
			
			Debug.Log ("PunRPC::DoDeath");
		}

		/// <summary>
		/// The flag is set first, so later serialization and movement stop; Others excludes this
		/// client, which starts its own OnDeath.
		/// </summary>
		public void Death ()
		{
			if (_IsDead) {
				return;
			}
			_IsDead = true;
			
			Debug.Log ("Death");
			_PhotonView.RPC ("DoDeath", PhotonTargets.Others);
			
			StartCoroutine (OnDeath ());
		}

		/// <summary>
		/// Hides everything, then returns all segments to the pool after 0.5 s.
		/// </summary>
		private IEnumerator OnDeath ()
		{
			_Head.Hide ();
			_Segments.ForEach (s => s.Hide ());
			yield return new WaitForSeconds (0.5f);
			ClearSegments ();
		}

		/// <summary>
		/// The segment count received here is not clamped, so the add and remove loops follow the
		/// sender exactly.
		/// </summary>
		public void OnPhotonSerializeView (PhotonStream stream, PhotonMessageInfo info)
		{
			if (_IsDead) {
				return;
			}
			_Head.OnPhotonSerializeView (stream, info);
			if (!stream.isWriting) {
				var segmentsCount = (int)stream.ReceiveNext ();
				while (segmentsCount > _Segments.Count) {
					AddSegment ();
				}
				while (segmentsCount < _Segments.Count) {
					RemoveSegment ();
				}
			} else {
				stream.SendNext (_Segments.Count);
			}
			for (int i = 0; i < _Segments.Count; i++) {
				_Segments [i].OnPhotonSerializeView (stream, info);
			}
		}

		/// <summary>
		/// Each reward adds a segment and scales up at once, then runs one more position update.
		/// </summary>
		public void AddReward ()
		{
			AddSegment ();
			AddScale ();
			UpdatePosition ();
		}

		public void RemoveReward ()
		{
			RemoveSegment ();
			RemoveScale ();
			UpdatePosition ();
		}

		void AddScale ()
		{
			// With 1.01, about 114 increases from 1 reach the 3.1 cap; every part gets the same
			// scale.
			_CurrScale *= _ScaleMultipler;
			if (_CurrScale > _MaxScale) {
				_CurrScale = _MaxScale;
			}
			_Head.UpdateScale (_CurrScale);
			_Segments.ForEach (s => s.UpdateScale (_CurrScale));
		}

		void RemoveScale ()
		{
			// The floor is 1, and the head and every segment are rescaled immediately.
			_CurrScale /= _ScaleMultipler;
			if (_CurrScale < 1f) {
				_CurrScale = 1f;
			}
			_Head.UpdateScale (_CurrScale);
			_Segments.ForEach (s => s.UpdateScale (_CurrScale));
		}
	}
}
