/*
 * Drives an NPC snake on the owning client by choosing the nearest reachable map item as a target
 * and steering toward it, while raycasting ahead to turn away from obstacles. A target is picked
 * at start, after each reward or bug reported by the child SnakeCollisionChecker, and every 5
 * seconds when none is held. Hitting an obstacle drops the target, so the next periodic check
 * picks a new one. Reachability and obstacle checks share CheckIntersect, which ignores the
 * snake's own body items and stores the hit in _Raycast for steering and gizmos.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Game
{
    public class SplineNPCMover : MonoBehaviour
    {
        private Camera _MainCamera;

        private InterpolatedSpline _Controller;
        private PhotonView _PhotonView;
		private float _TimeToChange;
		private GameManager _Manager;
        [SerializeField]
        private SnakeCollisionChecker _CollisionChecher;
        private MapItem _Target;

        [SerializeField]
        private LayerMask _Mask;

        private RaycastHit2D _Raycast;

        // Use this for initialization
        void Start()
        {
            this._PhotonView = GetComponent<PhotonView>();

            this._Controller = GetComponent<InterpolatedSpline>();
            this._CollisionChecher = GetComponentInChildren<SnakeCollisionChecker>();
            _Manager = FindObjectOfType<GameManager>();

            _MainCamera = Camera.main;

            // NextDirection returns early on non-owners, so this listener and the initial call
            // change nothing on remote copies.
            _CollisionChecher.OnAddReward.AddListener(this.NextDirection);

            this.NextDirection();

            StartCoroutine(this.OnNextDirection());
        }

        IEnumerator OnNextDirection()
        {
            while (true)
            {
                // The first check runs right after start and then every 5 seconds. It only fills a
                // missing target and leaves an existing one in place.
                if (_Target == null)
                {
                    NextDirection();
                }
                yield return new WaitForSeconds(5f);
            }
        }

        IEnumerator OnChangeDirection()
        {
            // Integer Random.Range excludes its upper bound, so cnt is 1 or 2 and each wait is 3
            // or 4 seconds. After the turns, a fresh target is picked.
            int cnt = Random.Range(1, 3);

            do
            {
                ChangeDirection();

                yield return new WaitForSeconds(Random.Range(3, 5));

                cnt--;

            } while (cnt > 0);

            NextDirection();
        }

        IEnumerator OnCheckStones()
        {
            while(true)
            {
                yield return new WaitForSeconds(3f);

                this.CheckStones();
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (!this._PhotonView.isMine)
                return;

            // The heading toward the target is recomputed every frame, and CheckStones may
            // overwrite it with a hit normal in the same frame.
            if (_Target != null)
            {
                Vector3 dir = (_Target.transform.position - _Controller.GetPosition()).normalized;
                _Controller.SetDirection(dir);
            }

			CheckStones();
        }

        void CheckStones()
        {
            // Looks 4 units along the current heading. On a hit, the surface normal becomes the
            // new heading, so the snake turns away from the face it was approaching.
            float checkLen = 4f;
            if (CheckIntersect(_Controller.GetDirection(), checkLen))
            {
                _Controller.SetDirection(_Raycast.normal);

                _Target = null; // drop target
            }
        }

        bool CheckIntersect(Vector3 direction, float distacne)
        {
            // The first hit in the returned array that is not one of this snake's own items counts
            // as an obstacle. Colliders with no InterpolateSplineItem also count as obstacles.
            RaycastHit2D[] hits = Physics2D.RaycastAll(_Controller.GetPosition(), direction, distacne, _Mask.value);

            if(hits.Length == 0)
            {
                return false;
            }

            bool haveIntersect = false;

            foreach(RaycastHit2D hit in hits)
            {
                InterpolateSplineItem item = hit.collider.GetComponent<InterpolateSplineItem>();
                if(item == null || item.Owner != this._Controller)
                {
                    haveIntersect = true;
                    this._Raycast = hit;
                    break;
                }
            }

            return haveIntersect;
        }

        void OnDrawGizmos()
        {
            Gizmos.color = Color.green;
            // _Raycast keeps the last hit found, so the gizmo still shows it after the path
            // clears. Before any hit it holds the default value at the origin.
            Gizmos.DrawWireSphere(_Raycast.point, 0.1f);
            Gizmos.DrawLine(_Raycast.point, _Raycast.point + _Raycast.normal * 1f);

            if(_Target != null)
            {
                Gizmos.DrawLine(_Controller.GetPosition(), _Target.transform.position);
            }
        }

        void NextDirection()
        {
            if (!this._PhotonView.isMine)
                return;

            MapItem[] maps = FindObjectsOfType<MapItem>();

            Vector3 self = _Controller.GetPosition();

			// Items nearer than 7 units are skipped, and the closest remaining item with a clear
			// ray wins. For example, with items at 5, 9 and 12 and the one at 9 blocked, the item
			// at 12 is chosen. Each blocked check also overwrites _Raycast, and when no item
			// qualifies the target stays null.
			float minDistance = 7f;

            float minDist = float.MaxValue;
            _Target = null;

            foreach (MapItem map in maps)
            {
                if (map.IsRemoved)
                {
                    continue;
                }

                Vector3 mapPos = map.transform.position;

                float dist = Vector3.Distance(mapPos, self);
                Vector3 d = (mapPos - self).normalized;
				if (dist < minDist && dist > minDistance && !CheckIntersect(d, dist))
                {
                    {
                        minDist = dist;
                        _Target = map;
                    }
                }
            }
        }

        void ChangeDirection()
        {
            Vector3 dir = _Controller.GetDirection();
            // Rotates the heading about the z axis by a random whole angle from -180 to 179
            // degrees, then drops the target.
            dir = Quaternion.AngleAxis(Random.Range(-180, 180), Vector3.forward) * dir;

            _Controller.SetDirection(dir);

            _Target = null;
        }
    }
}
