/*
 * Steers the locally owned snake from mouse input and keeps the main camera centred over it. While
 * the button is held, the direction from the snake to the cursor's world point, flattened to z=0,
 * is sent to the controller each frame. Two presses within 0.3 seconds call ApplyNitro, and every
 * release calls StopNitro.
 */
using UnityEngine;

namespace Game
{
    public class SplineMover : MonoBehaviour
    {
        public bool MoveEnabled;

        private Camera _MainCamera;

        [SerializeField]
        private InterpolatedSpline _Controller;

        [SerializeField]
        private Transform _Head;

        private PhotonView _PhotonView;

        bool one_click = false;
        bool timer_running = false;
        float time_to_double_click;

        private GameManager _Manager;

        // Use this for initialization
        void Start()
        {
            this._PhotonView = PhotonView.Get(this);

            _Manager = FindObjectOfType<GameManager>();

            _MainCamera = Camera.main;
        }

        void Update()
        {
            // Only the Photon owner drives input and the camera; remote copies return before
            // touching either.
            if (!this._PhotonView.isMine)
                return;

            Vector3 camPos = _MainCamera.transform.position;
            Vector3 myPos = _Controller.GetPosition();

            // Only x and y follow the snake, so the camera keeps its own depth.
            camPos.x = myPos.x;
            camPos.y = myPos.y;
            _MainCamera.transform.position = camPos;

            if (Input.GetMouseButton(0))
            {
                Vector3 point = _MainCamera.ScreenToWorldPoint(Input.mousePosition);
                // The vector is normalized before z is zeroed, so when the cursor point and the
                // snake differ in depth the sent direction is shorter than 1.
                Vector3 dir = (point - myPos).normalized;
                dir.z = 0;
                _Controller.SetDirection(dir);
            }

            DoubleClickDetect();
        }

        private void DoubleClickDetect()
        {
            float DELAY = 0.3f;

            if (Input.GetMouseButtonDown(0)) //click
            {
                // The first press records its time, and a second press while the flag is still set
                // triggers nitro and clears the flag. The flag expires after DELAY, so with frames
                // in between, presses at 1.00 and 1.25 s give nitro but presses at 1.00 and 1.40 s
                // do not.
                if (!one_click) 
                {
                    one_click = true;
                    time_to_double_click = Time.time;
                }
                else
                {
                    one_click = false;
                    _Controller.ApplyNitro();
                }
            }

            if (one_click && Time.time - time_to_double_click > DELAY)
            {
                one_click = false;
            }

            if (Input.GetMouseButtonUp(0))
            {
                _Controller.StopNitro();
            }
        }
    }
}
