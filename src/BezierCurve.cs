/*
 * Builds a polyline at construction from an array of BezierControlPoint objects. Each adjacent
 * pair becomes a cubic Bézier segment sampled 20 times, and the samples are appended to
 * bezierCurve in order. The points' cached m_point and anchorPoint are read, so their Init must
 * already have run.
 */
using System.Collections.Generic;
using UnityEngine;

public class BezierCurve
{
    public const float BEZIER_SAMPLE = 0.05f;

    public List<Vector3> bezierCurve { get; protected set; }
    BezierControlPoint[] m_controlPoints;
    public BezierCurve (BezierControlPoint[] _controlPoints)
    {
        bezierCurve = new List<Vector3>();
        m_controlPoints = _controlPoints;
        SetBezierCurve();
    }

    void SetBezierCurve()
    {
        bezierCurve = new List<Vector3>();
        // With fewer than two control points no segment is built and the list stays empty.
        for(int _pointIndex = 0; _pointIndex < m_controlPoints.Length - 1; _pointIndex++)
        {
            SetBezierSegmentCurve(m_controlPoints[_pointIndex], m_controlPoints[_pointIndex + 1]);
        }
    }

    void SetBezierSegmentCurve(BezierControlPoint _startPoint, BezierControlPoint _endPoint)
    {
        //Setup array for points on curve
        Vector3[] _bezierRoute = new Vector3[20];
        //Loops 20 times
        for (int i = 0; i < 20; i++)
        {
            // t runs 0, 0.05, … 0.95, so t = 1 is never sampled; a segment's end shows up only as
            // the next segment's first sample, and the final control point is left out.
            float t = i * BEZIER_SAMPLE;

            //Cubic bezier curve formula
            Vector3 ret1 = Mathf.Pow(1 - t, 3) * _startPoint.m_point;
            // The start point's mirrored handle is the outgoing tangent and the end point's
            // anchorPoint the incoming one.
            Vector3 ret2 = 3 * t * Mathf.Pow(1 - t, 2) * _startPoint.ReturnInvertedAnchor();
            Vector3 ret3 = 3 * Mathf.Pow(t, 2) * (1 - t) * _endPoint.anchorPoint;
            Vector3 ret4 = Mathf.Pow(t, 3) * _endPoint.m_point;

            //Sum all vectors
            Vector3 ret = ret1 + ret2 + ret3 + ret4;

            //Sets vector in array of vector points
            _bezierRoute[i] = ret;
        }
        //Sets curve array in list
        bezierCurve.AddRange(_bezierRoute);
    }

}
