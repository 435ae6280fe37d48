// Replacement for the Interpolate utility class, written from this project's callers.
using UnityEngine;

public static class Interpolate
{
	// Uniform Catmull-Rom: start at elapsedTime 0, end at duration.
	public static Vector3 CatmullRom(Vector3 previous, Vector3 start, Vector3 end, Vector3 next, float elapsedTime, float duration)
	{
		float t = elapsedTime / duration;
		float t2 = t * t;
		float t3 = t2 * t;
		return 0.5f * (2f * start
			+ (end - previous) * t
			+ (2f * previous - 5f * start + 4f * end - next) * t2
			+ (3f * start - previous - 3f * end + next) * t3);
	}
}
