// Stand-in for Unity's Collider (UnityEngine): the base of the shapes that rays, overlaps and triggers test against.
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		private bool mEnabled = true;
		private bool mIsTrigger;

		public bool enabled
		{
			get { return mEnabled; }
			set { mEnabled = value; }
		}

		// Unity's raycasts hit trigger colliders too; only the trigger and collision messages tell them apart.
		public bool isTrigger
		{
			get { return mIsTrigger; }
			set { mIsTrigger = value; }
		}

		// The world-space axis-aligned box around the shape.
		public Bounds bounds
		{
			get { return WorldBounds(); }
		}

		// Casts the ray against this collider only (its layer, trigger flag and the ignore list play no part).
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			if (!IsLive())
			{
				return false;
			}
			return Physics.RaycastCollider(this, ray.origin, ray.direction, distance, ref hitInfo);
		}

		// An enabled collider on an active object that has not been destroyed.
		internal bool IsLive()
		{
			return this != null && mEnabled && gameObject.activeInHierarchy;
		}

		// The Rigidbody on this object or the nearest parent, as Unity attaches compound colliders.
		internal Rigidbody FindRigidbody()
		{
			Transform t = transform;
			while (t != null)
			{
				Rigidbody body = t.GetComponent<Rigidbody>();
				if (body != null)
				{
					return body;
				}
				t = t.parent;
			}
			return null;
		}

		// The box, in the object's local space, that a box-like collider fills. The plain Collider is a unit box.
		internal virtual void GetLocalBox(out Vector3 center, out Vector3 size)
		{
			center = Vector3.zero;
			size = Vector3.one;
		}

		internal virtual Bounds WorldBounds()
		{
			Vector3 center;
			Vector3 size;
			GetLocalBox(out center, out size);
			return LocalBoxBounds(transform, center, size);
		}

		// First entry of the ray (dir normalised) into the shape at distance >= 0; false when it misses or
		// starts inside (Unity does not report a collider the ray starts in).
		internal virtual bool RayShape(Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
		{
			Vector3 center;
			Vector3 size;
			GetLocalBox(out center, out size);
			return RayLocalBox(transform, center, size, origin, dir, out distance, out normal);
		}

		// The point of the shape nearest to p (p itself when it is inside).
		internal virtual Vector3 ClosestPointShape(Vector3 p)
		{
			Vector3 center;
			Vector3 size;
			GetLocalBox(out center, out size);
			return ClosestPointLocalBox(transform, center, size, p);
		}

		// --- Shared geometry ---

		internal static Bounds LocalBoxBounds(Transform t, Vector3 center, Vector3 size)
		{
			Vector3 e = size * 0.5f;
			Bounds result = new Bounds(t.TransformPoint(center - e), Vector3.zero);
			for (int i = 1; i < 8; i++)
			{
				Vector3 corner = new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z);
				result.Encapsulate(t.TransformPoint(center + corner));
			}
			return result;
		}

		// The ray is taken into the box's local space, where the box is axis-aligned; the parameter along the
		// ray is the same in both spaces because the mapping is affine.
		internal static bool RayLocalBox(Transform t, Vector3 center, Vector3 size, Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
		{
			Vector3 o = t.InverseTransformPoint(origin);
			Vector3 d = t.InverseTransformPoint(origin + dir) - o;
			Vector3 lo = center - size * 0.5f;
			Vector3 hi = center + size * 0.5f;
			int axis;
			float sign;
			if (!RaySlabs(o, d, lo, hi, out distance, out axis, out sign))
			{
				normal = Vector3.zero;
				return false;
			}
			Vector3 localNormal = Vector3.zero;
			localNormal[axis] = sign;
			// A face normal keeps its direction under the object's per-axis scale, so only the rotation applies.
			normal = (t.rotation * localNormal).normalized;
			return true;
		}

		// Slab test of a ray against an axis-aligned box: entry distance, the axis entered through and the
		// sign of that face's normal. False on a miss or when the origin is inside.
		internal static bool RaySlabs(Vector3 o, Vector3 d, Vector3 lo, Vector3 hi, out float distance, out int axis, out float sign)
		{
			float tEnter = float.NegativeInfinity;
			float tExit = float.PositiveInfinity;
			axis = -1;
			sign = 0f;
			distance = 0f;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-12f)
				{
					if (o[i] < lo[i] || o[i] > hi[i])
					{
						return false;
					}
					continue;
				}
				float t1 = (lo[i] - o[i]) / d[i];
				float t2 = (hi[i] - o[i]) / d[i];
				float faceSign = -1f;
				if (t1 > t2)
				{
					float swap = t1;
					t1 = t2;
					t2 = swap;
					faceSign = 1f;
				}
				if (t1 > tEnter)
				{
					tEnter = t1;
					axis = i;
					sign = faceSign;
				}
				if (t2 < tExit)
				{
					tExit = t2;
				}
				if (tEnter > tExit)
				{
					return false;
				}
			}
			if (axis < 0 || tEnter < 0f || tExit < 0f)
			{
				return false;
			}
			distance = tEnter;
			return true;
		}

		// Clamping in local space gives the nearest point also in world space, as long as the object's scale
		// is along the box's own axes (no shear).
		internal static Vector3 ClosestPointLocalBox(Transform t, Vector3 center, Vector3 size, Vector3 p)
		{
			Vector3 local = t.InverseTransformPoint(p);
			Vector3 lo = center - size * 0.5f;
			Vector3 hi = center + size * 0.5f;
			if (local.x >= lo.x && local.x <= hi.x && local.y >= lo.y && local.y <= hi.y && local.z >= lo.z && local.z <= hi.z)
			{
				return p;
			}
			Vector3 clamped = new Vector3(Mathf.Clamp(local.x, lo.x, hi.x), Mathf.Clamp(local.y, lo.y, hi.y), Mathf.Clamp(local.z, lo.z, hi.z));
			return t.TransformPoint(clamped);
		}

		internal static bool RayAabb(Bounds box, Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
		{
			int axis;
			float sign;
			normal = Vector3.zero;
			if (!RaySlabs(origin, dir, box.min, box.max, out distance, out axis, out sign))
			{
				return false;
			}
			normal[axis] = sign;
			return true;
		}

		internal static bool RaySphere(Vector3 center, float radius, Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			Vector3 oc = origin - center;
			float c = Vector3.Dot(oc, oc) - radius * radius;
			if (c <= 0f)
			{
				return false;
			}
			float b = Vector3.Dot(oc, dir);
			float h = b * b - c;
			if (b > 0f || h < 0f)
			{
				return false;
			}
			distance = -b - (float)Math.Sqrt(h);
			normal = (origin + dir * distance - center).normalized;
			return true;
		}

		// Ray against the capsule round the segment a-b: the body cylinder first, then the end spheres.
		internal static bool RayCapsule(Vector3 a, Vector3 b, float radius, Vector3 origin, Vector3 dir, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			if ((origin - ClosestOnSegment(a, b, origin)).sqrMagnitude <= radius * radius)
			{
				return false;
			}
			Vector3 ba = b - a;
			float baba = Vector3.Dot(ba, ba);
			if (baba < 1e-12f)
			{
				return RaySphere(a, radius, origin, dir, out distance, out normal);
			}
			Vector3 oa = origin - a;
			float bard = Vector3.Dot(ba, dir);
			float baoa = Vector3.Dot(ba, oa);
			float rdoa = Vector3.Dot(dir, oa);
			float oaoa = Vector3.Dot(oa, oa);
			float qa = baba - bard * bard;
			float qb = baba * rdoa - baoa * bard;
			float qc = baba * oaoa - baoa * baoa - radius * radius * baba;
			bool found = false;
			if (qa > 1e-12f)
			{
				float h = qb * qb - qa * qc;
				if (h < 0f)
				{
					return false;
				}
				float t = (-qb - (float)Math.Sqrt(h)) / qa;
				float y = baoa + t * bard;
				if (t >= 0f && y > 0f && y < baba)
				{
					distance = t;
					found = true;
				}
			}
			if (!found)
			{
				float d1;
				float d2;
				Vector3 n;
				bool hitA = RaySphere(a, radius, origin, dir, out d1, out n);
				bool hitB = RaySphere(b, radius, origin, dir, out d2, out n);
				if (!hitA && !hitB)
				{
					return false;
				}
				distance = hitA && (!hitB || d1 <= d2) ? d1 : d2;
			}
			Vector3 point = origin + dir * distance;
			normal = (point - ClosestOnSegment(a, b, point)).normalized;
			return true;
		}

		internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
		{
			Vector3 ab = b - a;
			float len2 = Vector3.Dot(ab, ab);
			if (len2 < 1e-12f)
			{
				return a;
			}
			float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
			return a + ab * t;
		}

		internal static Vector3 ClosestPointCapsule(Vector3 a, Vector3 b, float radius, Vector3 p)
		{
			Vector3 q = ClosestOnSegment(a, b, p);
			Vector3 offset = p - q;
			float length = offset.magnitude;
			if (length <= radius)
			{
				return p;
			}
			return q + offset * (radius / length);
		}
	}
}
