using UnityEngine;

namespace Game
{
    /// <summary>
    /// Component with an empty Start, so attaching it does nothing.
    /// </summary>
    public class EnemyRespawn : MonoBehaviour
    {

        // Use this for initialization
        void Start()
        {

        }
    }
}
