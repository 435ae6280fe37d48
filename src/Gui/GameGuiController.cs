/*
 * A MonoBehaviour whose only member is one public InterpolatedSpline field, SnakeMover.
 */
using UnityEngine;
using Game;

namespace Gui
{
	public class GameGuiController : MonoBehaviour
	{
		public InterpolatedSpline SnakeMover;
	}
}
