/*
 * Holds one segment of an interpolated spline as a list of sub-points with a running arc length,
 * and moves its own transform either by Photon position sync or by a plain lerp. CalculateLength
 * walks the sub-points and stamps each one with its cumulative distance plus an incoming offset.
 * The stored distance-from-start is that offset plus this node's length, so it has the form needed
 * as the offset of a following node. The position control is built in Start from the public model,
 * so SyncPosition and OnPhotonSerializeView do nothing before Start has run.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Game
{
    public class InterpolatedSplineNode : MonoBehaviour
    {
		private PhotonTransformViewPositionControl _PositionControl;

        public List<InterpolatedSpline.SubNode> SubPoints = new List<InterpolatedSpline.SubNode>();

		private float _Length;
		private float _DistanceFromStart;
        public Vector3 TargetPos;
        public bool PosInited;
        public PhotonTransformViewPositionModel _PositionModel = new PhotonTransformViewPositionModel();

        private void Start()
        {
            _PositionControl = new PhotonTransformViewPositionControl(this._PositionModel);
        }

        public void Reset()
        {
            PosInited = false;
        }

        public float GetLength()
        {
            return this._Length;
        }

        public float GetDistanceFromStart()
        {
            return this._DistanceFromStart;
        }

        /// <summary>
        /// Example: three sub-points at 0, 2 and 5 along a line with offset 10 get distances 10, 12
        /// and 15, the length becomes 5, and the distance-from-start becomes 15.
        /// </summary>
        public float CalculateLength(float offset)
        {
            this._Length = 0f;
            for (int i = 0; i < SubPoints.Count - 1; ++i)
            {
                float localDist = Vector3.Distance(SubPoints[i].Position, SubPoints[i + 1].Position);
                var subp = SubPoints[i];
                subp.DistanceFromStart = _Length + offset;
                SubPoints[i] = subp;
                this._Length += localDist;
            }
            // The loop stops at Count-2, so the last sub-point is stamped here. With an empty list
            // nothing is stamped, the length stays 0 and the distance-from-start equals the
            // offset.
            if (SubPoints.Count > 0)
            {
                var subp = SubPoints[SubPoints.Count - 1];
                subp.DistanceFromStart = _Length + offset;
                SubPoints[SubPoints.Count - 1] = subp;
            }

            this._DistanceFromStart = this._Length + offset;

            return this._Length;
        }

		public void SyncPosition()
		{
			if (!this._PositionModel.SynchronizeEnabled) {
				return;
			}
	        
	        if (_PositionControl == null)
	        {
	            return;
	        }

			transform.position = _PositionControl.UpdatePosition(transform.position);
		}

		public void OnPhotonSerializeView (PhotonStream stream, PhotonMessageInfo info)
		{
			// Send data to the network
			if (_PositionControl != null) {
				_PositionControl.OnPhotonSerializeView(this.transform.position, stream, info);
			}
		}

        public void InterpolatePos(Vector3 interpolatePos, float interpolateSpeed, float deltaTime)
        {
            // Lerp clamps its factor to 1, so once deltaTime * interpolateSpeed reaches 1 the node
            // snaps onto the target. For example, speed 10 at 0.1 s per frame snaps, while speed 5
            // moves it halfway.
            this.transform.position = Vector3.Lerp(this.transform.position, interpolatePos, deltaTime * interpolateSpeed);
        }
       
    }
}
