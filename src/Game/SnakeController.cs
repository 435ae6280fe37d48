/*
 * Drives one networked snake made of a head, pooled body segments and an optional tail. It moves
 * the snake in fixed steps, grows and scales it as rewards arrive, and keeps it in sync over
 * Photon. Each frame _Progress advances; when it reaches 1, NestStep gives every segment the
 * current position of the one ahead as its next target and sets a new head target one step along
 * _Direction, while UpdateProgress passes the fraction between steps to head, tail and segments.
 * On the owning client something must call Move each frame; other clients only call SyncPosition
 * in Update and rebuild segment count and scale from OnPhotonSerializeView. Nitro drains segments
 * over time, and Death hides the body, drops loot and leaves the room.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// Start caches the PhotonView this attribute guarantees, and Update, Death and the reward
	/// methods then read it.
	/// </summary>
	[RequireComponent (typeof (PhotonView))]
	public class SnakeController : MonoBehaviour, IPunObservable
	{
		[SerializeField]
		private bool _IsBot;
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

		[SerializeField]
		private float _ScaleMultipler = 1.05f;
		[SerializeField]
		private float _MaxScale = 3.1f;

		[SerializeField]
		private List<Color> _Colors;

		/// <summary>
		/// Number of rewards that must be counted down in _LeftRewardsToSegment before AddReward
		/// adds a segment.
		/// </summary>
		[SerializeField]
		private int _RewardsToSegment = 3;
		/// <summary>
		/// Number of added segments counted down in _LeftSegmentToScale before AddReward scales the
		/// snake up.
		/// </summary>
		[SerializeField]
		private int _SegmentToScale = 5;

		/// <summary>
		/// Cap used both by AddSegment and by the clamp on segment counts received from the
		/// network.
		/// </summary>
		[SerializeField]
		private int _MaxSegments = 150;

		[SerializeField]
		private TextMesh _NickLabel;
		[SerializeField]
		private MeshRenderer _NickLabelMesh;

		[SerializeField]
		private SnakeSegment _SnakeSegmentPref;
		[SerializeField]
		private SnakeSegment _Head;
		[SerializeField]
		private SnakeSegment _Tail;
		[SerializeField]
		private Sprite _TailSprite;

		private PhotonView _PhotonView;

		private bool _IsDead = false;

		/// <summary>
		/// _Direction is the heading actually moved along; UpdateDirection turns it toward
		/// _TargetDirection by at most _RotateSpeed degrees per second.
		/// </summary>
		private Vector3 _Direction = Vector3.up;
		private Vector3 _TargetDirection = Vector3.up;

		private List<SnakeSegment> _Segments = new List<SnakeSegment> ();

		/// <summary>
		/// Fraction of the current step already covered; NestStep subtracts 1 when a step
		/// completes, so the overshoot carries into the next step.
		/// </summary>
		private float _Progress = 1f;
		/// <summary>
		/// Kept between 1 and _MaxScale by AddScale and RemoveScale, and multiplies the step length
		/// in GetStep.
		/// </summary>
		private float _CurrScale = 1f;
		private bool _IsNitroStarted = false;
		private Coroutine _NitroCoroutine;

		private int _LeftRewardsToSegment;
		private int _LeftSegmentToScale;

		private int _ColorIndex;

		private GameManager _Manager;

		private PhotonPlayer _Player;

		void Start ()
		{
			_Manager = FindObjectOfType<GameManager> ();
            // The int overload excludes the upper bound, so the index is 0 to 6.
            _ColorIndex = Random.Range(0, 7);
			_LeftRewardsToSegment = _RewardsToSegment;
			_LeftSegmentToScale = _SegmentToScale;
			if (_SnakeSegmentPref != null) {
				// The pool is sized to ten times the starting length so that early growth does not
				// need new instances.
				ObjectPool.CreatePool<SnakeSegment>(_SnakeSegmentPref, _InitSegmentsCount * 10);
			}
			_PhotonView = GetComponent<PhotonView>();
			_Head.UpdateColor (_ColorIndex, false);
			CreateSnake ();
		}

		public int GetColorIndex ()
		{
			return _ColorIndex;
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
				yield return new WaitForSeconds (1.5f);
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
			// Gives the head a first target before any segment is placed behind it.
			NextHeadPos ();
			for (int i = 0; i < _InitSegmentsCount; i++) {
				AddSegment ();
			}
		}

		void OnPhotonInstantiate (PhotonMessageInfo info)
		{
			// Bot snakes are not bound to a player, so their score and nick label stay untouched.
			if (_IsBot) {
				return;
			}
			info.sender.TagObject = this;
			info.sender.SetScore (0);
			if (_NickLabel != null) {
				_NickLabel.text = info.sender.name;
			}
            _ColorIndex = Random.Range(0, 7);
			_Player = info.sender;
		}

		void AddSegment ()
		{
			if (_IsDead) {
				return;
			}
			if (_Segments.Count >= _MaxSegments) {
				return;
			}
			// Fallback direction for placing the new segment: _Direction while there are fewer
			// than two segments, otherwise the unit vector from the last segment toward the one
			// before it.
			var normal = _Segments.Count < 2 ? _Direction : (_Segments [_Segments.Count - 2].transform.position - _Segments [_Segments.Count - 1].transform.position).normalized;
			if (_Segments.Count == 0) {
				_Head.Reset ();
				_Head.UpdateColor (_ColorIndex, false);
			}
			var step = GetStep ();
			var newSegment = _SnakeSegmentPref.Spawn (transform);
			newSegment.Reset ();
			// Provisional spot, (Count + 1) steps back along that direction; it is overwritten
			// just below once the segment is in the list.
			newSegment.transform.localPosition = -normal * step * (_Segments.Count + 1);
			newSegment.Owner = this;
			newSegment.UpdateScale (_CurrScale);
			newSegment.UpdateColor (_ColorIndex, true);

			// The old last segment becomes an ordinary body piece at half scale, while the new one
			// takes the end-piece colour flag and full scale; UpdateScale then regrades the whole
			// body.
			if (_Segments.Count > 0) {
				_Segments [_Segments.Count - 1].UpdateColor (_ColorIndex, false);
				_Segments [_Segments.Count - 1].UpdateScale (_CurrScale * 0.5f);
			}

			_Segments.Add (newSegment);
			if (_Segments.Count > 1) {
				// Places the new segment exactly one step behind the segment before it, along the
				// line from its provisional spot to that segment.
				var dif = (_Segments [_Segments.Count - 2].transform.localPosition - _Segments [_Segments.Count - 1].transform.localPosition).normalized;
				var pos = _Segments [_Segments.Count - 2].transform.localPosition - dif * step;
				newSegment.transform.localPosition = pos;
			} else if (_Segments.Count > 0) {
				var dif = (_Segments [0].transform.localPosition - _Head.transform.localPosition).normalized;
				var pos = _Segments [0].transform.localPosition - dif * step;
				newSegment.transform.localPosition = pos;
			} else {
				newSegment.transform.localPosition = _Head.transform.localPosition - _Direction * step;
			}
			// Sorting, a new step and a position update run right away, so the added segment joins
			// the chain of targets immediately.
			UpdateSortingOrder ();
			NestStep ();
			UpdatePosition ();
			UpdateScale ();
		}

		/// <summary>
		/// Returns a unit vector perpendicular to the segment-to-predecessor line that points
		/// toward the side of point a; the predecessor is the previous segment, or the head for the
		/// first segment or one not in the list. For example, with the predecessor at (0,0), the
		/// segment at (0,-1) and a at (1,-0.5), the cross product is 1, normal is (0,-1) and the
		/// result is (1,0); with a at (-1,-0.5) the result is (-1,0).
		/// </summary>
		public Vector3 GetSegmentNormal (SnakeSegment segment, Vector2 a)
		{
			var index = _Segments.IndexOf (segment);
			var controller = index - 1 >= 0 ? _Segments [index - 1] : _Head;
			var controllerPos = (Vector2)controller.transform.position;
			var segmentPos = (Vector2)segment.transform.position;

			var aNormal = controllerPos - a;
			var bNormal = segmentPos - a;
			Vector3 normal;
			if ((aNormal.x * bNormal.y - aNormal.y * bNormal.x) > 0) {
				normal = (segment.transform.position - controller.transform.position).normalized;
			} else {
				normal = (controller.transform.position - segment.transform.position).normalized;
			}
			return new Vector3 (-normal.y, normal.x, 0);
		}

		/// <summary>
		/// The nick label draws above everything, the head next, then segments in descending order,
		/// so parts nearer the head draw over parts behind them.
		/// </summary>
		void UpdateSortingOrder ()
		{
			_NickLabelMesh.sortingOrder = _Segments.Count + 1;
			_Head.SetSortingOreder(_Segments.Count);
			for (int i = 0; i < _Segments.Count; i++) {
				_Segments [i].SetSortingOreder (_Segments.Count - i - 1);
			}
		}

		/// <summary>
		/// Recycles the last segment back to the pool; the new last one takes the end-piece colour
		/// flag and full scale again.
		/// </summary>
		void RemoveSegment ()
		{
			if (_Segments.Count == 0) {
				return;
			}
			var item = _Segments [_Segments.Count - 1];
			item.Recycle ();
			_Segments.Remove (item);
			if (_Segments.Count > 0) {
				_Segments [_Segments.Count - 1].UpdateColor (_ColorIndex, true);
				_Segments [_Segments.Count - 1].UpdateScale (_CurrScale);
			}
		} 

		void ClearSegments ()
		{
			for (int i = 0; i < _Segments.Count; i++) {
				_Segments [i].Recycle ();
			}
			_Segments.Clear ();
		}

		public Vector3 GetDirection ()
		{
			return _TargetDirection;
		}

		/// <summary>
		/// The stored target is always unit length, or zero for a zero input.
		/// </summary>
		public void SetDirection (Vector3 dir)
		{
			_TargetDirection = dir;
			_TargetDirection.Normalize ();
		}

		void UpdateDirection ()
		{
			// Turns by at most _RotateSpeed degrees per second; at 180 and 60 frames per second
			// that is 3 degrees per frame, and a magnitude delta of 0 keeps the vector's length.
			_Direction = Vector3.RotateTowards (_Direction, _TargetDirection, _RotateSpeed * Mathf.Deg2Rad * Time.deltaTime, 0f);
			_Head.SetDirection (_Direction);
		}

		void UpdatePosition ()
		{
			// Speed is in steps per second: with _MoveSpeed 1 and the multiplier 2, nitro covers
			// two steps per second.
			var speed = _IsNitroStarted ? _MoveSpeed * _MoveSpeedMultipler : _MoveSpeed;
			_Progress += speed * Time.deltaTime;
			// When a step completes, all parts first snap to its end, then NestStep sets new
			// targets and removes 1, and the leftover fraction is applied; at most one step
			// finishes per call.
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
			// Every segment targets the current position of the segment ahead of it, the first
			// targets the head, and the tail targets the last segment.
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
			if (_NickLabel != null) {
				Vector3 pos = _Head.transform.position;
				// The label's height above the head grows with scale, for example 1.2 units at
				// scale 2.
				pos.y += 0.6f * _CurrScale;
				_NickLabel.transform.position = pos;
			}
		}

		void UpdateRotation ()
		{
			// The owner rotates the head from its own heading. Remote copies infer it from
			// segments 0 and 1, and both give the same angle: heading up gives 90 + 90 = 180
			// degrees, and seg0 above seg1 gives -90 - 90 = -180 degrees.
			if (_PhotonView != null && _PhotonView.isMine) {
				_Head.SetRotation ((Mathf.Atan2 (_Direction.y, _Direction.x) + Mathf.PI / 2f) * Mathf.Rad2Deg);
			} else {
				if (_Segments.Count >= 2) {
					_Head.SetRotation (GetRotation (_Segments [0], _Segments [1]));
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

		/// <summary>
		/// Angle in degrees of the vector from s1 to s2, less 90 degrees.
		/// </summary>
		private float GetRotation (SnakeSegment s1, SnakeSegment s2)
		{
			var normal = (s2.transform.position - s1.transform.position).normalized;
			var angle = Mathf.Atan2 (normal.y, normal.x);
			return (angle - Mathf.PI / 2f) * Mathf.Rad2Deg;
		}

		/// <summary>
		/// Entry point for the owning client's per-frame movement; once dead it does nothing.
		/// </summary>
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
			// Only remote copies move here, following network data, while the owner moves through
			// Move.
			if (!_PhotonView.isMine) {
				_Head.SyncPosition ();
				_Segments.ForEach (s => s.SyncPosition ());
				UpdateRotation ();
			}
		}

		public void Death ()
		{
			if (_IsDead) {
				return;
			}
			_IsDead = true;
			// Only the owner hides the body, drops loot and leaves; on other clients the flag just
			// stops updates and serialization.
			if (_PhotonView.isMine) {
				StartCoroutine (OnDeath ());
				Sounds.SoundManager.PlaySound ("dead");
			}
		}

		private IEnumerator OnDeath ()
		{
			_Head.Hide ();
			_Segments.ForEach (s => s.Hide ());
			GenerateLoot();
			yield return new WaitForSeconds (0.5f);
			ClearSegments ();
			PhotonNetwork.LeaveRoom ();
		}

		void GenerateLoot ()
		{
			if (_Manager == null) {
				return;
			}
			var segments = new List<Vector2> ();
			// Takes every third segment, so 10 segments give loot points at indices 0, 3, 6 and 9.
			for (int i = 0; i < _Segments.Count; i += 3) {
				segments.Add (_Segments[i].transform.position);
			}
			_Manager.GenerateLoot (segments.ToArray (), _CurrScale);
		}

		/// <summary>
		/// The reader must take values in the same order the writer sends them: scale, segment
		/// count, each segment's data, then the head. The received count is clamped to
		/// 0.._MaxSegments so that the add and remove loops can meet it.
		/// </summary>
		public void OnPhotonSerializeView (PhotonStream stream, PhotonMessageInfo info)
		{
			if (_IsDead) {
				return;
			}
			if (!stream.isWriting) {
				var scale = (float)stream.ReceiveNext ();
				if (scale != _CurrScale) {
					_CurrScale = scale;
					UpdateScale ();
				}
				var segmentsCount = Mathf.Clamp ((int)stream.ReceiveNext (), 0, _MaxSegments);
				while (segmentsCount > _Segments.Count) {
					AddSegment ();
				}
				while (segmentsCount < _Segments.Count) {
					RemoveSegment ();
				}
			} else {
				stream.SendNext (_CurrScale);
				stream.SendNext (_Segments.Count);
			}
			for (int i = 0; i < _Segments.Count; i++) {
				_Segments [i].OnPhotonSerializeView (stream, info);
			}
			_Head.OnPhotonSerializeView (stream, info);
		}

		public void AddBugReward ()
		{
			if (_PhotonView.isMine && !_IsBot) {
				Sounds.SoundManager.PlaySound ("beatle");
			}
			// A bug reward gives 3 points and 3 segments added 0.03 s apart, then one scale-up.
			_PhotonView.owner.AddScore (3);
			StartCoroutine (OnAddSegments (3));
		}

		IEnumerator OnAddSegments (int cnt)
		{
			for (int i = 0; i < cnt; i++) {
				AddSegment ();
				yield return new WaitForSeconds (0.03f);
			}
			AddScale ();
		}

		/// <summary>
		/// With _RewardsToSegment 3, rewards of 1 count the value down 3, 2, 1, 0, and the fourth
		/// reward adds a segment and reloads it. A larger cnt can drive it negative; the next
		/// reward still adds a segment and adds 3, for example -2 becomes 1. Scaling follows the
		/// same pattern, so with _SegmentToScale 5 it comes on every sixth added segment.
		/// </summary>
		public void AddReward (int cnt = 1)
		{
			if (_PhotonView.isMine && !_IsBot) {
				Sounds.SoundManager.PlaySound ("collect");
			}
			if (_LeftRewardsToSegment > 0) {
				_LeftRewardsToSegment -= cnt;
			} else {
				_LeftRewardsToSegment += _RewardsToSegment;
				AddSegment ();
				if (_LeftSegmentToScale > 0) {
					_LeftSegmentToScale--;
				} else {
					_LeftSegmentToScale = _SegmentToScale;
					AddScale ();
				}
			}
		}

		/// <summary>
		/// RemoveScale only changes the number, so UpdateScale reapplies the scale after the
		/// segment is gone.
		/// </summary>
		public void RemoveReward ()
		{
			RemoveScale ();
			RemoveSegment ();
			UpdateScale ();
		}

		void AddScale ()
		{
			// With 1.05, 23 increases from 1 reach about 3.07, and the 24th would pass 3.1 and is
			// clamped.
			_CurrScale *= _ScaleMultipler;
			if (_CurrScale >= _MaxScale) {
				_CurrScale = _MaxScale;
			}
			UpdateScale ();
		}

		void RemoveScale ()
		{
			// The floor is 1; visuals are refreshed by the caller.
			_CurrScale /= _ScaleMultipler;
			if (_CurrScale <= 1f) {
				_CurrScale = 1f;
			}
		}

		/// <summary>
		/// The head gets full scale, and segments shrink linearly toward half scale by index while
		/// the last one stays full, one segment every 0.03 s. For example, 5 segments at scale 2
		/// get 2, 1.8, 1.6, 1.4 and then 2.
		/// </summary>
		IEnumerator OnSetScale ()
		{
			_Head.UpdateScale (_CurrScale);
			for (int i = 0; i < _Segments.Count; i++) {
				if (i < 0 || i >= _Segments.Count) {
					continue;
				}
				var scale = i != _Segments.Count - 1 ? Mathf.Lerp(_CurrScale, _CurrScale * 0.5f, i * (1f / _Segments.Count)) : _CurrScale;
				_Segments [i].UpdateScale (scale);
				yield return new WaitForSeconds (0.03f);
			}
		}

		void UpdateScale ()
		{
			StartCoroutine (OnSetScale ());
		}
	}
}
