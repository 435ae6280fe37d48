/*
 * Handles input for the locally owned snake. Each frame it centres the main camera on the head,
 * points the controller at the held pointer, calls Move when MoveEnabled is set and toggles nitro
 * on a double click.
 */
using UnityEngine;
using Game;

namespace Game
{
	public class SnakeMover : MonoBehaviour
	{
		public bool MoveEnabled = false;

		private Camera _MainCamera;

		[SerializeField]
		private SnakeController _Controller;

		[SerializeField]
		private Transform _Head;

		[SerializeField]
		private PhotonView _PhotonView;

		private GameManager _Manager;

		private bool one_click = false;
		private bool timer_running;
		private float time_to_double_click;

		void Start ()
		{
			_Manager = FindObjectOfType<GameManager> ();
			_MainCamera = Camera.main;
		}

		void UpdateAc()
		{
			var acceleration = Input.acceleration;
		}

		void Update ()
		{
			// Snakes owned by other clients take no local input and do not move the camera.
			if (!_PhotonView.isMine) {
				return;
			}
			var cameraPos = _MainCamera.transform.position;
			var pos = _Head.transform.position;
			cameraPos.x = pos.x;
			cameraPos.y = pos.y;
			_MainCamera.transform.position = cameraPos;
			if (Input.GetMouseButton (0)) {
				var touch = _MainCamera.ScreenToWorldPoint (Input.mousePosition);
				var dir = (touch - pos).normalized;
				// The vector is normalized before z is dropped, so it may be shorter than 1;
				// SetDirection normalizes it again.
				dir.z = 0;
				_Controller.SetDirection (dir);
			}
			if (MoveEnabled) {
				_Controller.Move ();
			} 
			DoubleClickDetect ();
			UpdateAc ();
		}

		/// <summary>
		/// A second press within 0.3 s toggles nitro: a press at 2.0 s and another at 2.2 s toggle
		/// it, but with no second press the first one is forgotten after 2.3 s.
		/// </summary>
		void DoubleClickDetect ()
		{
			var delta = 0.3f;
			if (Input.GetMouseButtonDown (0)) {
				if (!one_click) {
					one_click = true;
					time_to_double_click = Time.time;
				} else {
					one_click = false;
					_Controller.ApplyNitro ();
				}
			}
			if (one_click && Time.time - time_to_double_click > delta) {
				one_click = false;
			}
		}
	}
}
