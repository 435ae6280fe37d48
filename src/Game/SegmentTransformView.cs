/*
 * Declares SegmentTransformView, a component with no fields, methods or behaviour.
 */
using UnityEngine;

namespace Game
{
	public class SegmentTransformView : MonoBehaviour
	{
	}
}
