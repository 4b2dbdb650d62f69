/*
 * Holds an ordered list of path points, a pattern saying how they are walked, and the move types
 * to use in normal and alert states. Start checks the list and logs warnings, while ValidatePath
 * can also be called quietly with logWarnings false. CreateFromPathPointsArray builds a new path
 * object at runtime from loose point objects and reparents those points under it. DrawTheGizmos
 * draws icons chosen by GetGizmoIcon and lines between the points; OnDrawGizmos is empty, so
 * drawing needs a call to DrawTheGizmos with a color.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A collection of waypoints used by AI to follow a path as part of their AlertStates (patrol / surprised)
/// </summary>
public class AIMovementPath : MonoBehaviour
{
    public enum PathPatternType
    {
        BackAndForth,
        Loop,
        StopAtEnd
    }
    public PathPatternType PathPattern;

    public List<AIPathPoint> PathPoints = new List<AIPathPoint>();

    public CSMovement.MoveTypes NormalMoveType = CSMovement.MoveTypes.Patrol;
    public CSMovement.MoveTypes AlertMoveType = CSMovement.MoveTypes.Patrol;

    public bool HasAnyPoints
    {
        get { return (PathPoints != null && PathPoints.Count > 0); }
    }

    public void Start()
    {
        ValidatePath(true);
    }

    /// <summary>
    /// Every check runs and the result is false if any fails. A single point passes only with
    /// StopAtEnd, since the other patterns need a second point to turn back at or loop to. The null
    /// scan does not stop early, so [A, null, null] logs two warnings and returns false.
    /// </summary>
    public bool ValidatePath(bool logWarnings)
    {
        bool valid = true;

        if (PathPoints == null)
        {
            if (logWarnings)
            {
                Debug.LogWarning("AIMovementPath has null PathPoints list", this);
            }

            valid = false;
        }
        else
        {
            if (PathPoints.Count < 1)
            {
                if (logWarnings)
                {
                    Debug.LogWarning("AIMovementPath has empty PathPoints list", this);
                }

                valid = false;
            }
            else if (PathPoints.Count == 1 && PathPattern != PathPatternType.StopAtEnd)
            {
                if (logWarnings)
                {
                    Debug.LogWarning("AIMovementPath has only 1 point, but is set to a path pattern that requires at least 2 points.", this);
                }

                valid = false;
            }
            else
            {
                foreach (AIPathPoint pp in PathPoints)
                {
                    if (pp == null)
                    {
                        if (logWarnings)
                        {
                            Debug.LogWarning("AIMovementPath has a null path point in the list", this);
                        }

                        valid = false;
                    }
                }
            }
        }

        return valid;
    }

    /// <summary>
    /// Null entries in the array are skipped. If none remain the result is null and no object is
    /// created.
    /// </summary>
    public static AIMovementPath CreateFromPathPointsArray(GameObject[] points)
    {
        AIMovementPath result = null;

        List<AIPathPoint> actualPoints = new List<AIPathPoint>(points.Length);
        foreach (GameObject point in points)
        {
            if (point != null)
            {
                actualPoints.Add(point.GetComponent<AIPathPoint>());
            }
        }

        if (actualPoints.Count > 0)
        {
            GameObject go = new GameObject("AI Movement Path");
            AIMovementPath path = go.AddComponent(typeof(AIMovementPath)) as AIMovementPath;
            path.PathPoints = actualPoints;

            // One point gets StopAtEnd so the new path passes ValidatePath; two or more get
            // BackAndForth.
            if (actualPoints.Count == 1)
            {
                path.PathPattern = PathPatternType.StopAtEnd;
            }
            else
            {
                path.PathPattern = PathPatternType.BackAndForth;
            }

            // The new path takes the first point's parent and position before the points are moved
            // under it. Setting transform.parent keeps world positions, so the points stay where
            // they were, and from then on they move with the path object.
            path.transform.parent = path.PathPoints[0].transform.parent;
            path.transform.position = path.PathPoints[0].transform.position;
            foreach (AIPathPoint point in path.PathPoints)
            {
                point.transform.parent = path.transform;
            }

            result = path;
        }

        return result;
    }

    #region Gizmos
    /// <summary>
    /// Builds an icon name from the "Hex_" prefix and an ending. For three points on a Loop: index
    /// 0 gives "Hex_Loop", index 1 gives "Hex_PathPoint", and index 2 hits the empty Loop case and
    /// stays "Hex_PathPoint". Any single point gives "Hex_Stop" whatever the pattern.
    /// </summary>
    static string GetGizmoIcon(int index, int count, PathPatternType pattern)
    {
        const string directory = "Hex_";
        string ending = "PathPoint";

        if (count == 1)
        {
            ending = "Stop";
        }
        else if (index == 0)
        {
            switch (pattern)
            {
                case PathPatternType.BackAndForth: ending = "Start"; break;
                case PathPatternType.Loop: ending = "Loop"; break;
                case PathPatternType.StopAtEnd: ending = "Start"; break;
            }
        }
        else if (index >= count - 1)
        {
            switch (pattern)
            {
                case PathPatternType.BackAndForth: ending = "Return"; break;
                case PathPatternType.Loop: break;
                case PathPatternType.StopAtEnd: ending = "Stop"; break;
            }
        }

        return directory + ending;
    }
    public void OnDrawGizmos()
    {
    }

    public void DrawTheGizmos(Color lineColor)
    {
        Gizmos.color = lineColor;

        // With no points, one generic icon is drawn at the path's own position.
        if (PathPoints.Count == 0)
        {
            Gizmos.DrawIcon(transform.position, "Path.png");
        }
        else
        {
            for (int i = 0; i < PathPoints.Count; i++)
            {
                // Draw an icon at each path point
                if (PathPoints[i] != null)
                {
                    Gizmos.DrawIcon(PathPoints[i].transform.position, GetGizmoIcon(i, PathPoints.Count, PathPattern));
                }

                // Add a line from previous point to this point
                if (i > 0)
                {
                    // Both ends must be present, so a null entry leaves a gap in the drawn chain
                    // on each side of it.
                    if (PathPoints[i - 1] != null && PathPoints[i] != null)
                    {
                        Gizmos.DrawLine(PathPoints[i - 1].transform.position, PathPoints[i].transform.position);
                    }
                }
            }

            // If this path is a loop, also include a line from the last point back to the starting point
            if (PathPattern == PathPatternType.Loop)
            {
                // Closes the loop visually; with exactly two points this line lies over the one
                // already drawn between them.
                if (PathPoints[0] != null && PathPoints[PathPoints.Count - 1] != null)
                {
                    Gizmos.DrawLine(PathPoints[0].transform.position, PathPoints[PathPoints.Count - 1].transform.position);
                }
            }
        }
    }
    #endregion Gizmos
}
