/*
 * Each frame rebuilds _fitPoints from the _Path markers' x and y as pairs of control point then
 * path point, from the second marker through the last, and draws them with the markers as gizmos.
 * With fewer than three markers the previous points are left as they were.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
  public class FitSpline : MonoBehaviour
  {
    [SerializeField]
    private List<Transform> _Path;
    
    private List<Vector3> _fitPoints = new List<Vector3>();
    private List<Vector3> _srcPoints = new List<Vector3>();

    [SerializeField]
    private float _fitCoeff = 0.38f;
    
    void Start()
    {
      
    }

    void Update()
    {
      CalculateSpline();
    }

    private void CalculateSpline()
    {
      if (_Path.Count < 3)
      {
        return;
      }

      _fitPoints.Clear();
      _srcPoints.Clear();
      
      _Path.ForEach(p =>
      {
        _srcPoints.Add(p.transform.position);
      });

      // The first control point is a lerp from p1 + (p1 - p2)/2 toward the p0-p1 midpoint;
      // p0=(-2,0), p1=(0,0), p2=(2,0) gives (-1,0).
      Vector2 cntrlPoint = Vector2.Lerp((new Vector2((3 * _srcPoints[1].x - _srcPoints[2].x) / 2, (3 * _srcPoints[1].y - _srcPoints[2].y) / 2)),
        new Vector2((_srcPoints[0].x + _srcPoints[1].x) / 2, (_srcPoints[0].y + _srcPoints[1].y) / 2), _fitCoeff);

      int i = 1;
      for (; i < _srcPoints.Count - 1; i++)
      {
        _fitPoints.Add(cntrlPoint);
        _fitPoints.Add(_srcPoints[i]);
        float cntrlOffset = _fitCoeff * Vector2.Distance(_srcPoints[i], _srcPoints[i + 1]);
        float angle = Mathf.Atan2(_srcPoints[i].y - cntrlPoint.y, _srcPoints[i].x - cntrlPoint.x);
        // The next control point continues the line from the previous control point through this
        // point, _fitCoeff times the distance to the next point beyond it; with the example, 0.38
        // × 2 = 0.76 gives (0.76,0).
        cntrlPoint = new Vector2(_srcPoints[i].x + cntrlOffset * Mathf.Cos(angle), _srcPoints[i].y + cntrlOffset * Mathf.Sin(angle));
      }
      _fitPoints.Add(cntrlPoint);
      _fitPoints.Add(_srcPoints[i]);
    }

    void OnDrawGizmos()
    {
      for (int i = 0; i < _fitPoints.Count; i++)
      {
        Gizmos.DrawWireSphere(_fitPoints[i], 0.1f);
      }

// для наглядности покажем маркеры _Path
      Gizmos.color = Color.green;
      for (int i = 0; i < _Path.Count; i++)
      {
        Gizmos.DrawWireSphere(_Path[i].transform.position, 0.13f);
      }
    }
  }
}
