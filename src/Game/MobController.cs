/*
 * A wandering bug. It moves straight at a random speed, turns by up to 30 degrees every
 * _ChangeDirInterval seconds, turns back when it leaves Region, and takes a snake segment's normal
 * as its heading on contact. Only the client whose PhotonView is mine moves it. Removal works like
 * MapItem's: it requests a replacement bug, has the master destroy this one, and hides it locally.
 */
using UnityEngine;

namespace Game
{
	public class MobController : MonoBehaviour {
		[SerializeField]
		private float _MinSpeed = 1;
		[SerializeField]
		private float _MaxSpeed = 1;
		[SerializeField]
		private float _ChangeDirInterval = 5;

		Rect _Region;
		/// <summary>
		/// Starts as a unit vector pointing down. ChangeDir only rotates it, so its length stays
		/// the same until a segment normal replaces it.
		/// </summary>
		Vector3 _Direction = Vector2.down;
		float _Speed = 1;


		float _Time2ChangeDir;

		bool _IsRemoved = false;
		private GameManager _Manager;
		private PhotonView _PhotonView;

		// Use this for initialization
		void Start () {
			_PhotonView = GetComponent<PhotonView>();
			_Manager = GameObject.FindObjectOfType<GameManager>();
			if(_Manager != null)
			{
				_Region = _Manager.Region;
			}

			// Uses the float overload, so the speed lies anywhere between _MinSpeed and _MaxSpeed.
			// With the defaults of 1 and 1, the speed is always 1.
			_Speed = UnityEngine.Random.Range(_MinSpeed, _MaxSpeed);
			_Time2ChangeDir = _ChangeDirInterval;
			ChangeDir();
		}

		private void OnPhotonInstantiate(PhotonMessageInfo info)
		{
			_IsRemoved = false;
			gameObject.SetActive(true);
		}

		/// <summary>
		/// Points each axis back inward instead of simply flipping it. For example, below xMin, a
		/// heading of (−0.6, −0.8) becomes (0.6, −0.8). A heading already pointing back, such as
		/// (0.6, −0.8), is left unchanged, so the bug cannot oscillate at the edge.
		/// </summary>
		void CheckBounds()
		{
			var position = transform.position;

			if(position.x < _Region.xMin)
			{
				_Direction.x = Mathf.Abs(_Direction.x);
			}
			else if (position.x > _Region.xMax)
			{
				_Direction.x = -Mathf.Abs(_Direction.x);
			}

			if (position.y < _Region.yMin)
			{
				_Direction.y = Mathf.Abs(_Direction.y);
			}
			else if (position.y > _Region.yMax)
			{
				_Direction.y = -Mathf.Abs(_Direction.y);
			}

			UpdateDirection();
		}

		void ChangeDir()
		{
			// The integer Range gives whole degrees from −30 to 29.
			_Direction = Quaternion.AngleAxis(UnityEngine.Random.Range(-30, 30), Vector3.forward) * _Direction;

			UpdateDirection();
		}

		void UpdateDirection()
		{
			// Turns the object so that its local x axis points along _Direction.
			float angle = Mathf.Atan2(_Direction.y, _Direction.x) * Mathf.Rad2Deg;
			transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
		}

		// Update is called once per frame
		void Update () {

			if (!_PhotonView.isMine)
			{
				return;
			}

			CheckBounds();

			if(_Time2ChangeDir < 0)
			{
				_Time2ChangeDir = _ChangeDirInterval;
				ChangeDir();
			}
			else
			{
				_Time2ChangeDir -= Time.deltaTime;
			}

			// Distance per frame is _Speed times the length of _Direction times the frame time.
			var newPosition = transform.position + _Direction * _Speed * Time.deltaTime;

			transform.position = newPosition;

		}

		[PunRPC]
		void DoRemove()
		{
			if (PhotonNetwork.isMasterClient)
			{
				PhotonNetwork.Destroy(gameObject);
			}
		}

		public void RemoveFromMap()
		{
			if (_IsRemoved)
			{
				return;
			}

			_IsRemoved = true;

			_Manager.GenerateBug();
			
			if (PhotonNetwork.isMasterClient)
			{
				PhotonNetwork.Destroy(gameObject);
			}
			else
			{
				_PhotonView.RPC("DoRemove", PhotonTargets.MasterClient);
			}

			gameObject.SetActive(false);
		}

		/// <summary>
		/// Runs on every client, not only the owner. A zero normal is ignored, so the heading never
		/// becomes zero.
		/// </summary>
		void OnTriggerEnter2D(Collider2D other)
		{
			var view = other.GetComponent<InterpolateSplineItem>();
			if(view == null || view.Owner == null)
			{
				return;
			}

			var normal = view.Owner.GetSegmentNormal(view, transform.position);
			if(normal.sqrMagnitude > 0)
			{
				_Direction = normal;
				UpdateDirection();
			}

		}
	}
}
