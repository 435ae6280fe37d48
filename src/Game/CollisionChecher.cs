/*
 * Handles trigger contacts for a snake, using the parent SnakeController found in Start. Segments
 * of this snake are ignored; rewards and bugs are scored and removed from the map, and any other
 * trigger kills the snake.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    public class CollisionChecher : MonoBehaviour
    {

        private SnakeController _Controller;
        // Use this for initialization
        void Start()
        {
            _Controller = GetComponentInParent<SnakeController>();
        }

        private static Dictionary<string, int> cc;

        private void Update_()
        {
            Vector3 position = _Controller.GetHeadPosition();
            Collider2D[] hitColliders = Physics2D.OverlapCircleAll(position, 0.5f, 1 << LayerMask.NameToLayer("Bugs"));
            foreach (var hitCollider in hitColliders)
            {
            }
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            SnakeSegment segment = other.GetComponent<SnakeSegment>();
            // Skips only segments owned by this snake, so a segment of another snake falls through
            // to the tag switch.
            if (segment != null && segment.Owner == _Controller)
            {
                return;
            }

            switch (other.tag)
            {
                case "Reward":
                    MapItem item = other.gameObject.GetComponent<MapItem>();
                    if (item != null)
                    {
                        // A big item is worth 5, a small one 1.
                        _Controller.AddReward(item.IsBig ? 5 : 1);
                        item.RemoveFromMap();
                    }
                    else
                    {
                        // A Reward object without a MapItem component is destroyed over the Photon
                        // network instead.
                        PhotonNetwork.Destroy(other.gameObject);
                    }
                    break;
                case "Bug":
                    _Controller.AddBugReward();
                    MobController mob = other.gameObject.GetComponent<MobController>();
                    if (mob != null)
                    {
                        mob.RemoveFromMap();
                    }
                    else
                    {
                        // Likewise, a Bug without a MobController is destroyed over the network.
                        PhotonNetwork.Destroy(other.gameObject);
                    }
                    break;
                default:
                    // Any tag other than Reward or Bug ends in Death.
                    _Controller.Death();
                    break;
            }
        }
        private void OnCollisionEnter2D_(Collision2D collision)
        {
            Debug.LogFormat("OnCollisionEnter2D: {0}", collision.collider.name);
        }
    }
}
