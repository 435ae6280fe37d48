/*
 * Builds a Catmull-Rom spline that trails a target transform. Init seeds five knots spaced
 * downward from the target. While emitting, each Update pins the two newest knots to the target
 * and appends a new one once the target is far enough from the third- and fourth-newest knots. The
 * spline is reparametrized every frame after the knots change, and the editor gizmo walks a marker
 * back from the spline end to show sampled points.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Game
{

    public class PathSpline : MonoBehaviour
    {
        [SerializeField]
        private Transform _Target;
        [SerializeField]
        private bool _Emit = true;
        [SerializeField]
        public float _EmissionDistance = 0.5f;
        [SerializeField]
        public float _TargetLength = 3.5f;
        [SerializeField]
        public float _ItemsStep = 0.12f;

        private CatmullRomSpline _Spline = new CatmullRomSpline();

        // Use this for initialization
        void Start()
        {
            this.Init();
        }

        IEnumerator OnAddLenght()
        {
            while (true)
            {
                yield return new WaitForSeconds(1f);
                _TargetLength += _ItemsStep;
            }
        }

        void Init()
        {
            List<Knot> knots = _Spline.knots;
            Vector3 targetPos = _Target.position;

            // Seeding five knots lets Update index Count-4 and lets OnDrawGizmos pass its
            // four-knot minimum from the first frame. For example, a target at y=0 with spacing
            // 0.5 gives knots at y 0, -0.5, -1, -1.5 and -2.
            knots.Add(new Knot(targetPos));
            knots.Add(new Knot(targetPos + Vector3.down * _EmissionDistance));
            knots.Add(new Knot(targetPos + Vector3.down * _EmissionDistance * 2f));
            knots.Add(new Knot(targetPos + Vector3.down * _EmissionDistance * 3f));
            knots.Add(new Knot(targetPos + Vector3.down * _EmissionDistance * 4f));
        }

        void CheckLength()
        {
            // Example: target length 3.5 with spacing 0.5 gives (int)(7 + 2) = 9, and any result
            // below 5 is raised to 5.
            int targetCnt = (int)(_TargetLength / _EmissionDistance + 2);
            if (targetCnt < 5)
                targetCnt = 5;
        }
        
        // Update is called once per frame
        void Update()
        {
            if (_Spline == null || _Target == null)
                return;

            if(_Emit)
            {

                List<Knot> knots = _Spline.knots;

                Vector3 targetPos = _Target.position;

                // Both newest knots sit on the target, which duplicates the tail point. A knot is
                // appended only when the target lies more than EmissionDistance from both the
                // third- and fourth-newest knots, so with spacing 0.5 it must move beyond 0.5 from
                // each.
                knots[knots.Count - 1].position = targetPos;
                knots[knots.Count - 2].position = targetPos;
                if (Vector3.Distance(knots[knots.Count - 3].position, targetPos) > _EmissionDistance
                    && Vector3.Distance(knots[knots.Count - 4].position, targetPos) > _EmissionDistance
                    )
                    knots.Add(new Knot(targetPos));
            }

            CheckLength();

            _Spline.Parametrize();
        }

        void OnDrawGizmos()
        {
            if (_Spline == null)
                return;
            if (_Spline.knots.Count < 4)
                return;

            _Spline.DebugDrawSpline();

            CatmullRomSpline.Marker markers = new CatmullRomSpline.Marker();
            _Spline.PlaceMarkerToEnd(markers);

            float length = _Spline.Length();

            // Spheres are drawn every 0.12 units back from the spline end until 3 units, about 25
            // points. Each one is placed at the total length minus the distance walked so far.
            float dist = 0.12f;

            float curDist = 0f;
            while(curDist < 3f)
            {
                _Spline.PlaceMarker(markers, length - curDist, null);
                Vector3 p = _Spline.GetPosition(markers);
                Gizmos.DrawWireSphere(p, 0.1f);
                curDist += dist;
            }
        }
    }
}
