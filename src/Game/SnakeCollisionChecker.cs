/*
 * Handles trigger contacts of a snake collider against the InterpolatedSpline found on a parent.
 * Rewards and bugs feed that controller and are then removed, while any other tagged contact calls
 * Death. Contacts with the snake's own spline items are ignored by comparing each item's Owner
 * with the controller. Listeners on OnAddReward are notified after each reward or bug is taken.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Game
{
    public class SnakeCollisionChecker : MonoBehaviour
    {
        public UnityEvent OnAddReward;
        private InterpolatedSpline _Controller;

        // Use this for initialization
        void Start()
        {
            // Creates the event when none was assigned, so the Invoke calls below always have an
            // event to call.
            if(OnAddReward == null)
            {
                OnAddReward = new UnityEvent();   
            }

            this._Controller = GetComponentInParent<InterpolatedSpline>();
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            if (_Controller == null)
                return;

            InterpolateSplineItem item = other.GetComponent<InterpolateSplineItem>();
            // Only this snake's own body pieces are skipped. Items owned by another controller
            // fall through to the tag switch and, lacking a Reward or Bug tag, reach Death.
            if (item != null && item.Owner == this._Controller)
                return;

            switch (other.tag)
            {
                case "Reward":
                    MapItem mapItem = other.gameObject.GetComponent<MapItem>();
                    if (mapItem != null)
                    {
                        // Big map items give 5 and others give 1. A Reward-tagged object without a
                        // MapItem is destroyed over the network instead and adds no reward.
                        _Controller.AddReward(mapItem.IsBig ? 5 : 1);
                        mapItem.RemoveFromMap();
                    }
                    else
                    {
                        PhotonNetwork.Destroy(other.gameObject);
                    }

                    OnAddReward.Invoke();

                    break;
                case "Bug":
                    _Controller.AddBugReward();

                    MobController bug = other.gameObject.GetComponent<MobController>();
                    if(bug != null)
                    {
                        bug.RemoveFromMap();
                    }
                    else
                    {
                        PhotonNetwork.Destroy(other.gameObject);
                    }

                    OnAddReward.Invoke();
                    break;
                // Any other tag, including untagged colliders, is fatal.
                default:
                    _Controller.Death();
                    break;
            }
        }
    }
    
}
