using System;
using UnityEngine;

/// <summary>
/// Oriented box defined by Center, Rotation and per-axis Extents.
/// </summary>
public struct DMCube
{

    // This function uses the separate axis theorem to check if two OBBs are intersecting.
    // For more info, see this good tutorial: http://www.metanetsoftware.com/technique/tutorialA.html

    // PRIVATE FIELDS
    private Vector3 mCenter;

    private Quaternion mRotation;

    private Vector3 mExtents;

    // A[] - The three orthogonal axes defining the orientation of the first OBB.
    private static Vector3[] A = new Vector3[3];

    // B[] - The three orthogonal axes defining the orientation of the second OBB.
    private static Vector3[] B = new Vector3[3];

    // R - The dot product of each of A[] and B[]. Basically the angle difference of the OBBs
    // expressed in A's space
    private static Vector3[] R = new Vector3[3];

    public DMCube(Vector3 center, Quaternion rotation, Vector3 extents)
    {
        Center = center;
        Rotation = rotation;
        Extents = extents;
    }

    // PROPERTY
    public Vector3 Center
    {
        get { return mCenter; }
        set { mCenter = value; }
    }

    public Quaternion Rotation
    {
        get { return mRotation; }
        set { mRotation = value; }
    }

    public Vector3 Extents
    {
        get { return mExtents; }
        set
        {
            // Negative extents are stored as absolute values, so a mirrored size gives the same
            // box.
            mExtents = new Vector3(Mathf.Abs(value.x), Mathf.Abs(value.y), Mathf.Abs(value.z));
        }
    }

    public static bool IsIntersect(DMCube cube, DMLine line)
    {
        float tNear = float.MinValue;
        float tFar = float.MaxValue;

        // Slab test. e is the box center's offset from the origin along a box axis, and f is the
        // direction's component on that axis.
        Vector3 p = cube.mCenter - line.Origin;

        for (int i = 0; i < 3; i++)
        {
            Vector3 axis = Vector3.forward;

            switch (i)
            {
                case 0:
                    axis = cube.Rotation * Vector3.right;
                    break;
                case 1:
                    axis = cube.Rotation * Vector3.up;
                    break;
                case 2:
                    axis = cube.Rotation * Vector3.forward;
                    break;
                default:
                    break;
            }


            float e = Vector3.Dot(axis, p);
            float f = Vector3.Dot(line.Direction, axis);

            //If ray is parallel to the objects slab
            if (Mathf.Approximately(f, 0f))
            {
                // ray parallel to min & max Extents? ray's origin is inside slab--- check next slab
                // else ray rejected
                if (Mathf.Abs(e) > cube.mExtents[i])
                {
                    return false;
                }
            }
            else
            {
                // Find intersection distance along the ray between the near and far slab of the object
                float t1 = (e - cube.mExtents[i]) / f;
                float t2 = (e + cube.mExtents[i]) / f;

                // With e = 5, extent 1 and f = 2, the slab spans t from 2 to 3. A negative f
                // reverses the order, hence the swap.
                if (t1 > t2)
                {
                    // Swap t1 & t2
                    float temp = t1;
                    t1 = t2;
                    t2 = temp;
                }

                // tNear takes the maximum value of a recently seen slab's near plane
                // tFar takes the minimum value of a recently seen slab's far plane
                if (t1 > tNear)
                {
                    tNear = t1;
                }
                if (t2 < tFar)
                {
                    tFar = t2;
                }
                // if line passes through this box then this should never happen
                if (tNear > tFar)
                {
                    return false;
                }
            }
        }
        // t is unbounded, so the line runs both ways from Origin and a box behind Origin still
        // counts.
        return true;
    }

    public static bool IsIntersect(DMCube cube, DMLineSegment segment)
    {
        float tNear = float.MinValue;
        float tFar = float.MaxValue;

        Vector3 p = cube.mCenter - segment.Origin;

        for (int i = 0; i < 3; i++)
        {
            Vector3 axis = Vector3.forward;

            switch (i)
            {
                case 0:
                    axis = cube.Rotation * Vector3.right;
                    break;
                case 1:
                    axis = cube.Rotation * Vector3.up;
                    break;
                case 2:
                    axis = cube.Rotation * Vector3.forward;
                    break;
                default:
                    break;
            }

            float e = Vector3.Dot(axis, p);
            float f = Vector3.Dot(segment.Direction, axis);

            //If ray is parallel to the objects slab
            if (Mathf.Approximately(f, 0f))
            {
                // ray parallel to min & max Extents? ray's origin is inside slab--- check next slab
                // else ray rejected
                if (Mathf.Abs(e) > cube.mExtents[i])
                {
                    return false;
                }
            }
            else
            {
                // Find intersection distance along the ray between the near and far slab of the object
                float t1 = (e - cube.mExtents[i]) / f;
                float t2 = (e + cube.mExtents[i]) / f;

                if (t1 > t2)
                {
                    // Swap t1 & t2
                    float temp = t1;
                    t1 = t2;
                    t2 = temp;
                }

                // tNear takes the maximum value of a recently seen slab's near plane
                // tFar takes the minimum value of a recently seen slab's far plane
                if (t1 > tNear)
                {
                    tNear = t1;
                }
                if (t2 < tFar)
                {
                    tFar = t2;
                }
                // if line passes through this box then this should never happen
                if (tFar < 0f || tNear > 1f || tNear > tFar)
                {
                    // Limiting t to 0..1 treats Direction as spanning the whole segment, from
                    // Origin to Origin + Direction.
                    return false;
                }
            }
        }
        return true;
    }

    public static bool IsIntersect(DMCube cube, Vector3 point)
    {
        Vector3 d = point - cube.mCenter;

        //Local space of Cube
        d = Quaternion.Inverse(cube.mRotation) * d;

        // d is now in the box's own frame, so each component is compared with its extent. Points
        // on a face count as inside.
        bool x = Mathf.Abs(d.x) <= cube.mExtents.x;
        bool y = Mathf.Abs(d.y) <= cube.mExtents.y;
        bool z = Mathf.Abs(d.z) <= cube.mExtents.z;

        return x && y && z;
    }

    /// <summary>
    /// Uses the static A, B and R arrays as shared scratch space, so calls must not overlap across
    /// threads.
    /// </summary>
    public static bool IsIntersect(DMCube cubeA, DMCube cubeB)
    {
        // Convenience variables
        Vector3 a = cubeA.Center;
        Vector3 b = cubeB.Center;
        // Normalized so the TRS matrix is a pure rotation and its columns are unit axes, as the
        // projections require.
        cubeA.Rotation = DMQuaternion.Normalize(cubeA.Rotation);
        cubeB.Rotation = DMQuaternion.Normalize(cubeB.Rotation);
        // Create rotation matrix
        Matrix4x4 rot = Matrix4x4.TRS(Vector3.zero, cubeA.Rotation, Vector3.one);
        // Copy each column of rot
        A[0] = rot.GetColumn(0);
        A[1] = rot.GetColumn(1);
        A[2] = rot.GetColumn(2);
        // Create rotation matrix
        Matrix4x4 rot1 = Matrix4x4.TRS(Vector3.zero, cubeB.Rotation, Vector3.one);
        // Copy each column of rot1
        B[0] = rot1.GetColumn(0);
        B[1] = rot1.GetColumn(1);
        B[2] = rot1.GetColumn(2);

        // Extents are half sizes here, as in the point and line tests.
        Vector3 eA = cubeA.Extents;
        Vector3 eB = cubeB.Extents;
        Vector3 T = b - a;

        // Bring translation into A's space
        Vector3 t = new Vector3(Vector3.Dot(T, A[0]), Vector3.Dot(T, A[1]), Vector3.Dot(T, A[2]));
        // Sum of the extents
        float ra, rb, r;

        // Calculate common subexpressions.
        for (int i = 0; i < 3; i++)
        {
            for (int k = 0; k < 3; k++)
            {
                // R[i][k] is the cosine between A's axis i and B's axis k, stored in Vector3
                // components.
                R[i][k] = Vector3.Dot(A[i], B[k]);
            }
        }
        // Test the 3 axes as in case 1
        for (int i = 0; i < 3; ++i)
        {
            // A's face axes. A's projected radius is its half extent, and B's is the sum over B's
            // axes weighted by |R|.
            ra = eA[i];
            rb = eB[0] * Mathf.Abs(R[i][0]) + eB[1] * Mathf.Abs(R[i][1]) + eB[2] * Mathf.Abs(R[i][2]);
            r = Mathf.Abs(t[i]);

            // The centers are farther apart along this axis than the summed projected radii, so
            // this axis separates the boxes.
            if (r > ra + rb)
            {
                return false;
            }
        }
        // Test the 3 axes as in case 2
        for (int k = 0; k < 3; ++k)
        {
            // B's face axes, with the center offset carried into B's frame through R.
            ra = eA[0] * Mathf.Abs(R[0][k]) + eA[1] * Mathf.Abs(R[1][k]) + eA[2] * Mathf.Abs(R[2][k]);
            rb = eB[k];
            r = Mathf.Abs(t[0] * R[0][k] + t[1] * R[1][k] + t[2] * R[2][k]);

            if (r > ra + rb)
            {
                return false;
            }
        }

        // A0 x B0 is the first of nine cross-product axes. These catch edge-to-edge separation
        // that the face axes miss.
        ra = eA[1] * Mathf.Abs(R[2][0]) + eA[2] * Mathf.Abs(R[1][0]);
        rb = eB[1] * Mathf.Abs(R[0][2]) + eB[2] * Mathf.Abs(R[0][1]);
        r = Mathf.Abs(t[2] * R[1][0] - t[1] * R[2][0]);
        if (r > ra + rb)
            return false;

        // L = A0 x B1
        ra = eA[1] * Mathf.Abs(R[2][1]) + eA[2] * Mathf.Abs(R[1][1]);
        rb = eB[0] * Mathf.Abs(R[0][2]) + eB[2] * Mathf.Abs(R[0][0]);
        r = Mathf.Abs(t[2] * R[1][1] - t[1] * R[2][1]);
        if (r > ra + rb)
            return false;

        // L = A0 x B2
        ra = eA[1] * Mathf.Abs(R[2][2]) + eA[2] * Mathf.Abs(R[1][2]);
        rb = eB[0] * Mathf.Abs(R[0][1]) + eB[1] * Mathf.Abs(R[0][0]);
        r = Mathf.Abs(t[2] * R[1][2] - t[1] * R[2][2]);
        if (r > ra + rb)
            return false;

        // L = A1 x B0
        ra = eA[0] * Mathf.Abs(R[2][0]) + eA[2] * Mathf.Abs(R[0][0]);
        rb = eB[1] * Mathf.Abs(R[1][2]) + eB[2] * Mathf.Abs(R[1][1]);
        r = Mathf.Abs(t[0] * R[2][0] - t[2] * R[0][0]);
        if (r > ra + rb)
            return false;

        // L = A1 x B1
        ra = eA[0] * Mathf.Abs(R[2][1]) + eA[2] * Mathf.Abs(R[0][1]);
        rb = eB[0] * Mathf.Abs(R[1][2]) + eB[2] * Mathf.Abs(R[1][0]);
        r = Mathf.Abs(t[0] * R[2][1] - t[2] * R[0][1]);
        if (r > ra + rb)
            return false;

        // L = A1 x B2
        ra = eA[0] * Mathf.Abs(R[2][2]) + eA[2] * Mathf.Abs(R[0][2]);
        rb = eB[0] * Mathf.Abs(R[1][1]) + eB[1] * Mathf.Abs(R[1][0]);
        r = Mathf.Abs(t[0] * R[2][2] - t[2] * R[0][2]);
        if (r > ra + rb)
            return false;

        // L = A2 x B0
        ra = eA[0] * Mathf.Abs(R[1][0]) + eA[1] * Mathf.Abs(R[0][0]);
        rb = eB[1] * Mathf.Abs(R[2][2]) + eB[2] * Mathf.Abs(R[2][1]);
        r = Mathf.Abs(t[1] * R[0][0] - t[0] * R[1][0]);
        if (r > ra + rb)
            return false;

        // L = A2 x B1
        ra = eA[0] * Mathf.Abs(R[1][1]) + eA[1] * Mathf.Abs(R[0][1]);
        rb = eB[0] * Mathf.Abs(R[2][2]) + eB[2] * Mathf.Abs(R[2][0]);
        r = Mathf.Abs(t[1] * R[0][1] - t[0] * R[1][1]);
        if (r > ra + rb)
            return false;

        // L = A2 x B2
        ra = eA[0] * Mathf.Abs(R[1][2]) + eA[1] * Mathf.Abs(R[0][2]);
        rb = eB[0] * Mathf.Abs(R[2][1]) + eB[1] * Mathf.Abs(R[2][0]);
        r = Mathf.Abs(t[1] * R[0][2] - t[0] * R[1][2]);
        if (r > ra + rb)
            return false;

        // No separating axis found, the OBBs must be intersecting.
        return true;
    }
}
