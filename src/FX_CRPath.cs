/*
 * Builds a Catmull-Rom spline through nodes, which are stored in local space and evaluated in
 * world space. GenerateInterpPath adds extra control points at the ends: wrapped nodes for a
 * closed path, or extrapolated or repeated end nodes for an open one. internalLerp then evaluates
 * the segment that t selects. With constantSpeed, t is treated as a fraction of the arc length:
 * GetApproxArcLength sums sampled chords, and ConstantSpeedIterations walks the same samples up to
 * a target distance. Every sample calls Lerp, which rebuilds the path each time. LerpCached builds
 * its path and length only once.
 */
using UnityEngine;
using System.Collections.Generic;

public class FX_CRPath : MonoBehaviour {

    public List<Vector3> nodes;
    public bool closedPath;
    public bool smoothEnds;

    Vector3[] interpPath;

    // For some performance increase: caching!
    Vector3[] cachedInterpPath;
    float cachedApproxLength;

    // Editor variables (maybe move them in the editor)
    public bool pathVisible;
    public bool pointsVisible;
    public bool handlesVisible;
    public bool nodesFoldout;

    Vector3[] previewPath;

    public FX_CRPath()
    {
        nodes = new List<Vector3> {
            Vector3.zero, 
            Vector3.one
        };

        closedPath = true;
        smoothEnds = true;

        pathVisible = true;
        pointsVisible = true;
        handlesVisible = true;
        
    }

    void OnDrawGizmosSelected()
    {
        DrawEditorPreview(pathVisible, pointsVisible);
    }

    public void DrawEditorPreview(bool showPath = true, bool showPoints = false)
    {
        var matrix = this.transform.localToWorldMatrix;

        if (nodes.Count > 0)
        {
            Gizmos.color = Color.white;
            // Draw Path lines
            if (showPath)
            {
                Vector3 start = Vector3.zero;
                Vector3 end = Vector3.zero;
                // Twenty gizmo segments per node, sampled with raw t rather than constant speed;
                // for example, 5 nodes draw 100 lines.
                int iter = nodes.Count * 20;
                for (int i = 0; i <= iter; i++)
                {
                    end = Lerp((float)i / (float)iter, false);
                    if (i > 0)
                        Gizmos.DrawLine(end, start);
                    start = end;
                }
            }
            if (showPoints)
            {
                for (int i = 0; i < nodes.Count; i++)
                {
                    // Node markers are moved to world space and drawn with a 0.015 radius.
                    Gizmos.DrawSphere(matrix.MultiplyPoint(nodes[i]), 0.015f);
                }
            }
        }
    }

    public Vector3 Lerp(float t, bool constantSpeed = true)
    {
        t = Mathf.Clamp01(t);

        // With exactly two nodes, this is a straight lerp between the nodes moved to world
        // space.
        if (nodes.Count == 2)
            return Vector3.Lerp(transform.TransformPoint(nodes[0]), transform.TransformPoint(nodes[1]), t);

        interpPath = GenerateInterpPath();

        // Only calculate arclength, if we need it...
        if(constantSpeed) {
            float arclength = GetApproxArcLength(0.01f);
            // t times the arc length is the distance wanted along the curve; this returns the raw
            // t at which the summed sample length first reaches it.
            t = ConstantSpeedIterations(t * arclength , 0.01f);
        }

        return internalLerp(interpPath, t);
    }

    public Vector3 LerpCached(float t, bool constantSpeed = true)
    {
        t = Mathf.Clamp01(t);

        if (nodes.Count == 2)
            return Vector3.Lerp(transform.TransformPoint(nodes[0]), transform.TransformPoint(nodes[1]), t);
        
        // Filled only on first use and never cleared here, so later node or transform changes do
        // not reach the cached path or length.
        if (cachedInterpPath == null)
        {
            cachedInterpPath = GenerateInterpPath();
            cachedApproxLength = GetApproxArcLength(0.01f);
        }

        if(constantSpeed)
            t = ConstantSpeedIterations(t * cachedApproxLength , 0.01f);

        return internalLerp(cachedInterpPath, t);
    }

    private Vector3 internalLerp(Vector3[] path, float t)
    {
        // The path holds nodes+2 points when open and nodes+3 when closed, giving 3 minus that
        // many segments; for example, 5 open nodes give 7 points and 4 segments.
        int arraycutter = path.Length - 3;
        // Min keeps t = 1 inside the last segment, with u = 1, instead of indexing past the end.
        int currentPt = Mathf.Min(Mathf.FloorToInt(t * (float)arraycutter), arraycutter - 1);
        // For example, 4 segments and t = 0.6 give 2.4: segment 2 with u = 0.4.
        float u = t * (float)arraycutter - (float)currentPt;

        Vector3 p0 = path[currentPt];
        Vector3 p1 = path[currentPt + 1];
        Vector3 p2 = path[currentPt + 2];
        Vector3 p3 = path[currentPt + 3];

        // Uniform Catmull-Rom basis: u = 0 yields p1 and u = 1 yields p2, so the curve passes
        // through every node.
        return 0.5f * ((-p0 + 3f * p1 - 3f * p2 + p3) * (u * u * u)
                    + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (u * u)
                    + (-p0 + p2) * u
                    + 2f * p1);
    }

    private Vector3[] GenerateInterpPath()
    {
        
        Vector3[] newPath;
        Matrix4x4 matrix = this.transform.localToWorldMatrix;

        if (!closedPath)
        {
            newPath = new Vector3[nodes.Count + 2];
            // The smoothed end point is reflected from the next two nodes (nodes[0] + nodes[1] -
            // nodes[2]), which needs at least three nodes; unsmoothed, the end node is repeated.
            newPath[0] = (smoothEnds) ? matrix.MultiplyPoint(nodes[0] + nodes[1] - nodes[2]) : matrix.MultiplyPoint(nodes[0]);

            for (int i = 0; i < nodes.Count; i++)
            {
                newPath[i + 1] = matrix.MultiplyPoint(nodes[i]);
            }

            newPath[newPath.Length - 1] = (smoothEnds) ? matrix.MultiplyPoint(nodes[nodes.Count - 1] + nodes[nodes.Count - 2] - nodes[nodes.Count - 3]) : matrix.MultiplyPoint(nodes[nodes.Count - 1]);
        }
        else
        {
            newPath = new Vector3[nodes.Count + 3];
            // Putting the last node first and the first two nodes last makes the final segment run
            // from the last node back to the first.
            newPath[0] = matrix.MultiplyPoint(nodes[nodes.Count - 1]);

            for (int i = 0; i < nodes.Count; i++)
            {
                newPath[i + 1] = matrix.MultiplyPoint(nodes[i]);
            }

            newPath[newPath.Length - 2] = matrix.MultiplyPoint(nodes[0]);
            newPath[newPath.Length - 1] = matrix.MultiplyPoint(nodes[1]);
        }

        return newPath;
    }

    // No cache check (to make sure we don't get a false positive for a valid buffer, as the arclength currently is only dependant on this...)
    public float GetApproxArcLength(float precision = 0.01f)
    {
        Vector3 start = Lerp(0f, false);
        Vector3 end = Vector3.zero;
        float t = 0f;
        float arclength = 0;

        // A chord sum over samples spaced by precision; a smaller precision takes more samples and
        // gives a closer estimate.
        for (; t < 1.0f; t += precision)
        {
            end = Lerp(t, false);
            var dist = Vector3.Distance(end, start);
            arclength += dist;

            start = end;
        }

        return arclength;
    }

    public float ConstantSpeedIterations(float distance, float precision = 0.01f)
    {
        // A zero distance maps straight to the start.
        if (distance == 0f)
            return 0f;

        Vector3 start = Lerp(0f, false);
        Vector3 end = Vector3.zero;
        float t = 0f;
        float arclength = 0;

        while (t < 1.0f)
        {
            end = Lerp(t, false);
            var dist = Vector3.Distance(end, start);
            arclength += dist;

            start = end;
            t += precision;

            // Returns t after the step, so the result can be up to one precision step past the
            // exact point.
            if (arclength >= distance)
                return t;

        }

        // Distances beyond the sampled length clamp to the end of the path.
        return 1f;

    }
}
