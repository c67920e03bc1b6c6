/*
 * Turns a triangle mesh into spline control points. Each triangle's corners are read starting at
 * startVert, stepping forward when clockwise is true and backward otherwise, skipping the corner
 * whose index equals skipVert. Each new position is kept once, in first-seen order. The list is
 * optionally reversed and added as control points that each face the next point, and then the
 * spline is refreshed. OrientSplineCPsInDirection applies the same facing rule to the points of an
 * existing spline.
 */
using System.Collections.Generic;
using UnityEngine;

public class CreateSplineFromTriStrip
{
    public static void Create(CurvySpline spl, Mesh mesh,
                              Transform localTransform = null,
                              int startVert = 0, int skipVert = 0,
                              bool clockwise = false, bool flippedDirection = false)
    {
        spl.Clear();

        int triCount = mesh.triangles.Length / 3;

        List<Vector3> pos = new List<Vector3>();

        for (int n = 0; n < triCount; n++)
        {
            int dir = clockwise ? 1 : -1;
            // With startVert 0, the corners are visited as 0,1,2 when clockwise and as 0,2,1
            // otherwise, because Repeat wraps -1 to 2.
            for (int i = 0, j = startVert; i < 3; i++, j = (int)Mathf.Repeat(j + dir, 3))
            {
                if (j != skipVert)
                {
                    var v = mesh.triangles[(n * 3) + j];
                    var posA = mesh.vertices[v];

                    if (localTransform != null)
                    {
                        posA = localTransform.TransformPoint(posA);
                    }

                    // Exact repeats are skipped, so a vertex shared by neighbouring triangles
                    // gives a single point.
                    if (!pos.Contains(posA))
                    {
                        pos.Add(posA);
                    }
                }
            }
        }

        if (flippedDirection)
        {
            pos.Reverse();
        }

        CurvySplineSegment last = null;
        for (int i = 0; i < pos.Count; i++)
        {
            var cp = spl.Add(last, false);
            cp.Position = pos[i];

            Vector3 dir = Vector3.forward;
            // The last point faces away from its predecessor, and a lone point keeps
            // Vector3.forward.
            if (i < pos.Count - 1)
            {
                dir = pos[i + 1] - pos[i];
            }
            else if (pos.Count > 1)
            {
                dir = pos[i] - pos[i - 1];
            }

            cp.transform.rotation = Quaternion.LookRotation(dir, Vector3.up);

            last = cp;
        }

        spl.Granularity = 4;
        spl.Refresh();
    }

    public static void OrientSplineCPsInDirection(CurvySpline spl)
    {
        for (int i = 0; i < spl.ControlPoints.Count; i++)
        {
            var cp = spl.ControlPoints[i];
            Vector3 dir = Vector3.forward;
            if (i < spl.ControlPointCount - 1)
            {
                dir = spl.ControlPoints[i + 1].Position - cp.Position;
            }
            else if (spl.ControlPointCount > 1)
            {
                dir = cp.Position - spl.ControlPoints[i - 1].Position;
            }

            cp.transform.rotation = Quaternion.LookRotation(dir, Vector3.up);
        }
    }
}
