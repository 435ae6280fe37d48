/*
 * Declares an empty component with no fields or behaviour.
 */
using UnityEngine;

namespace Game
{
    public class SnakeController___ : MonoBehaviour
    {
    }
}
