// Stand-in for Unity's GeometryUtility (UnityEngine): camera frustum planes and box-against-planes tests.
namespace UnityEngine
{
	public static class GeometryUtility
	{
		// The six planes (left, right, bottom, top, near, far) of the camera's view, normals pointing inwards.
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			Matrix4x4 m = camera.projectionMatrix * camera.worldToCameraMatrix;
			Plane[] planes = new Plane[6];
			planes[0] = MakePlane(m, 0, 1f);
			planes[1] = MakePlane(m, 0, -1f);
			planes[2] = MakePlane(m, 1, 1f);
			planes[3] = MakePlane(m, 1, -1f);
			planes[4] = MakePlane(m, 2, 1f);
			planes[5] = MakePlane(m, 2, -1f);
			return planes;
		}

		// Plane from row 3 plus or minus the given row of the view-projection matrix.
		private static Plane MakePlane(Matrix4x4 m, int row, float sign)
		{
			Vector3 n = new Vector3(m[3, 0] + sign * m[row, 0], m[3, 1] + sign * m[row, 1], m[3, 2] + sign * m[row, 2]);
			float d = m[3, 3] + sign * m[row, 3];
			float length = n.magnitude;
			if (length > 0f)
			{
				n /= length;
				d /= length;
			}
			Plane plane = new Plane();
			plane.normal = n;
			plane.distance = d;
			return plane;
		}

		// True when the box is inside or crosses all planes.
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			Vector3 center = bounds.center;
			Vector3 extents = bounds.extents;
			for (int i = 0; i < planes.Length; i++)
			{
				Vector3 n = planes[i].normal;
				float radius = extents.x * Mathf.Abs(n.x) + extents.y * Mathf.Abs(n.y) + extents.z * Mathf.Abs(n.z);
				if (planes[i].GetDistanceToPoint(center) + radius < 0f)
				{
					return false;
				}
			}
			return true;
		}
	}
}
