// Replacement for the CatmullRomSpline utility (Knot, CatmullRomSpline), written from this project's callers.
using System.Collections.Generic;
using UnityEngine;

public class Knot
{
	public Vector3 position;

	public Knot(Vector3 position)
	{
		this.position = position;
	}
}

// Segment s runs from knots[s + 1] to knots[s + 2]; knots[s] and knots[s + 3] are its control points.
public class CatmullRomSpline
{
	private const int _Steps = 16;

	public List<Knot> knots = new List<Knot>();

	// Arc length of each segment and the distance at which it starts, from the last Parametrize.
	private readonly List<float> _Lengths = new List<float>();
	private readonly List<float> _Starts = new List<float>();
	private float _Length;

	public class Marker
	{
		public int segment;
		public float parameter;
		public float distance;
	}

	private Vector3 Point(int segment, float t)
	{
		return Interpolate.CatmullRom(knots[segment].position, knots[segment + 1].position, knots[segment + 2].position, knots[segment + 3].position, t, 1);
	}

	public void Parametrize()
	{
		_Lengths.Clear();
		_Starts.Clear();
		_Length = 0;
		for (int s = 0; s < knots.Count - 3; s++)
		{
			float length = 0;
			for (int i = 1; i <= _Steps; i++)
			{
				length += Vector3.Distance(Point(s, (i - 1f) / _Steps), Point(s, (float)i / _Steps));
			}
			_Starts.Add(_Length);
			_Lengths.Add(length);
			_Length += length;
		}
	}

	public float Length()
	{
		return _Length;
	}

	public void PlaceMarker(Marker marker, float distance, Marker from = null)
	{
		distance = Mathf.Clamp(distance, 0, _Length);
		int s = from != null ? from.segment : 0;
		while (s < _Lengths.Count - 1 && _Starts[s + 1] <= distance)
		{
			s++;
		}
		// Walk the segment's samples to the one holding the distance, then interpolate within it.
		float left = distance - _Starts[s];
		float t = 1;
		for (int i = 1; i <= _Steps; i++)
		{
			float step = Vector3.Distance(Point(s, (i - 1f) / _Steps), Point(s, (float)i / _Steps));
			if (left <= step)
			{
				t = (i - 1 + (step > 0 ? left / step : 0)) / _Steps;
				break;
			}
			left -= step;
		}
		marker.segment = s;
		marker.parameter = t;
		marker.distance = distance;
	}

	public void PlaceMarkerToEnd(Marker marker)
	{
		marker.segment = _Lengths.Count - 1;
		marker.parameter = 1;
		marker.distance = _Length;
	}

	public Vector3 GetPosition(Marker marker)
	{
		return Point(marker.segment, marker.parameter);
	}

	public void DebugDrawSpline()
	{
		for (int s = 0; s < knots.Count - 3; s++)
		{
			for (int i = 1; i <= _Steps; i++)
			{
				Gizmos.DrawLine(Point(s, (i - 1f) / _Steps), Point(s, (float)i / _Steps));
			}
		}
	}
}
