using System.Collections.Generic;
using UnityEngine;

namespace Game
{
  public class CatmullRom : MonoBehaviour
  {
    public List<Transform> controlPointsList = new List<Transform>();
    public bool isLooping = true;


    /// <summary>
    /// Display a spline between 2 points derived with the Catmull-Rom spline algorithm
    /// </summary>
    void OnDrawGizmos() {
      Gizmos.color = Color.green;
      for (int i = 0; i < controlPointsList.Count; i++)
      {
        Gizmos.DrawWireSphere(controlPointsList[i].position, 0.3f);
      }

      for (int i = 0; i < controlPointsList.Count; i++)
      {
        // Without looping, the first and last points only serve as neighbours and get no segment
        // of their own.
        if ((i == 0 || i == controlPointsList.Count - 1) && !isLooping)
        {
          continue;
        }

        DisplayCatmullRomSpline(i);
      }
    }


    /// <summary>
    /// Return the point corresponding to the interpolator (t)
    /// </summary>
    Vector3 ReturnCatmullRom(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3) {
      // Uniform Catmull-Rom coefficients: t = 0 yields p1 and t = 1 yields p2, so each segment
      // runs from point pos to the next one.
      Vector3 a = 0.5f * (2f * p1);
      Vector3 b = 0.5f * (p2 - p0);
      Vector3 c = 0.5f * (2f * p0 - 5f * p1 + 4f * p2 - p3);
      Vector3 d = 0.5f * (-p0 + 3f * p1 - 3f * p2 + p3);
      Vector3 point = a + b*t + c * t * t + d * t * t * t;
      return point;
    }

    //Display without having to press play...
    void DisplayCatmullRomSpline(int pos) {
      Vector3 p0 = controlPointsList[ClampListPos(pos - 1)].position;
      Vector3 p1 = controlPointsList[pos].position;
      Vector3 p2 = controlPointsList[ClampListPos(pos + 1)].position;
      Vector3 p3 = controlPointsList[ClampListPos(pos + 2)].position;

      //The start position of the line
      Vector3 lastPos = Vector3.zero;

      //The spline's resolution
      //Make sure it's is adding up to 1, so 0.3 will give a gap, but 0.2 will work
      float resolution = 0.1f;

      //Draw spline
      for (float t = 0; t < 1; t+=resolution)
      {
        Vector3 newPos = ReturnCatmullRom(t, p0, p1, p2, p3);
        if (t == 0)
        {
          lastPos = newPos;
          continue;
        }
        Gizmos.DrawLine(lastPos, newPos);
        lastPos = newPos;
      }

      // The loop stops before t reaches 1, so this final line joins the curve to p2.
      Gizmos.DrawLine(lastPos, p2);
    }

    /// <summary>
    /// Wraps -1 to the last index, Count to 0 and Count + 1 to 1.
    /// </summary>
    int ClampListPos(int pos) {
      if (pos < 0) {
        pos = controlPointsList.Count - 1;
      }

      if (pos > controlPointsList.Count) {
        pos = 1;
      } else if (pos > controlPointsList.Count - 1) {
        pos = 0;
      }
      return pos;
    }
  }
}
