// Stand-in for Unity's Physics (UnityEngine): ray, sphere and overlap queries against the live colliders, and the
// fixed step that moves rigidbodies and sends trigger and collision messages.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public static class Physics
	{
		// Every layer but 2 ("Ignore Raycast").
		public const int DefaultRaycastLayers = ~(1 << 2);
		private const int AllLayers = -1;

		// Colliders closer than this count as touching for collision messages, so a body resting on a floor
		// stays in one contact instead of entering it again every step.
		private const float ContactOffset = 0.01f;

		private static readonly Vector3 DefaultGravity = new Vector3(0f, -9.81f, 0f);
		private static Vector3 sGravity = DefaultGravity;

		private static readonly HashSet<ColliderPair> sIgnored = new HashSet<ColliderPair>();
		private static HashSet<ColliderPair> sTriggerPairs = new HashSet<ColliderPair>();
		private static HashSet<ColliderPair> sCollisionPairs = new HashSet<ColliderPair>();

		public static Vector3 gravity
		{
			get { return sGravity; }
			set { sGravity = value; }
		}

		// --- Ray casts: every collider is tested, trigger or not, as Unity 4 does; a collider the ray starts
		// inside is not reported. ---

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (Collider c in LiveColliders())
			{
				RaycastHit hit = new RaycastHit();
				if (InMask(c, layerMask) && RaycastCollider(c, origin, direction, distance, ref hit) && (!found || hit.distance < hitInfo.distance))
				{
					hitInfo = hit;
					found = true;
				}
			}
			return found;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, distance, layerMask);
		}

		// One hit per collider, nearest first.
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider c in LiveColliders())
			{
				RaycastHit hit = new RaycastHit();
				if (InMask(c, layerMask) && RaycastCollider(c, origin, direction, distance, ref hit))
				{
					hits.Add(hit);
				}
			}
			return SortedByDistance(hits);
		}

		public static RaycastHit[] RaycastAll(Ray ray, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return RaycastAll(ray.origin, ray.direction, distance, layerMask);
		}

		// --- Sphere casts: the sphere swept along the ray; colliders it overlaps at the start are left out. ---

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (Collider c in LiveColliders())
			{
				RaycastHit hit;
				if (InMask(c, layerMask) && SphereCastCollider(c, origin, radius, direction, distance, out hit) && (!found || hit.distance < hitInfo.distance))
				{
					hitInfo = hit;
					found = true;
				}
			}
			return found;
		}

		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return SphereCast(ray.origin, radius, ray.direction, out hitInfo, distance, layerMask);
		}

		public static RaycastHit[] SphereCastAll(Ray ray, float radius, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider c in LiveColliders())
			{
				RaycastHit hit;
				if (InMask(c, layerMask) && SphereCastCollider(c, ray.origin, radius, ray.direction, distance, out hit))
				{
					hits.Add(hit);
				}
			}
			return SortedByDistance(hits);
		}

		// --- Overlaps ---

		// True when any collider comes within radius of the segment start-end.
		public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers)
		{
			Bounds capsule = CapsuleCollider.CapsuleBounds(start, end, radius);
			foreach (Collider c in LiveColliders())
			{
				if (!InMask(c, layerMask) || !capsule.Intersects(c.WorldBounds()))
				{
					continue;
				}
				Vector3 onSegment;
				Vector3 onShape;
				if (SegmentDistance(c, start, end, out onSegment, out onShape) <= radius)
				{
					return true;
				}
			}
			return false;
		}

		// As Unity 4 documents it, the colliders whose bounding boxes the sphere touches.
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
		{
			List<Collider> result = new List<Collider>();
			foreach (Collider c in LiveColliders())
			{
				if (InMask(c, layerMask) && c.WorldBounds().SqrDistance(position) <= radius * radius)
				{
					result.Add(c);
				}
			}
			return result.ToArray();
		}

		// The pair neither collides nor triggers (ray casts still see both).
		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
			if (collider1 == null || collider2 == null)
			{
				return;
			}
			ColliderPair pair = new ColliderPair(collider1, collider2);
			if (ignore)
			{
				sIgnored.Add(pair);
			}
			else
			{
				sIgnored.Remove(pair);
			}
		}

		// --- Engine entry points ---

		// One fixed step, run by Engine.Frame after FixedUpdate: free rigidbodies fall and move (and are pushed
		// out of solid colliders they run into), then trigger and collision messages go out.
		//
		// Trigger pairs: Unity fires a trigger only when one side has a Rigidbody or CharacterController. Here
		// any overlapping pair with a trigger fires (not two colliders of one object or one rigidbody), because
		// the scenes are built by code, whose moving objects are often placed by setting their position and
		// carry no Rigidbody. As in Unity 4, a pair whose collider is disabled, deactivated or destroyed ends
		// without OnTriggerExit.
		// Collision pairs: two solid colliders, one of them on a non-kinematic Rigidbody; only OnCollisionEnter
		// is sent (the game implements no other collision message).
		internal static void Step()
		{
			float dt = Time.fixedDeltaTime;
			List<Collider> colliders = LiveColliders();
			foreach (Object found in Object.FindObjectsOfType(typeof(Rigidbody)))
			{
				Rigidbody body = found as Rigidbody;
				if (body != null && body.gameObject.activeInHierarchy && !body.isKinematic && !body.Sleeping)
				{
					body.Integrate(dt);
					if (body.detectCollisions)
					{
						ResolveBody(body, colliders);
					}
				}
			}

			List<Collider> active = new List<Collider>();
			List<Rigidbody> bodies = new List<Rigidbody>();
			List<Bounds> boxes = new List<Bounds>();
			foreach (Collider c in colliders)
			{
				Rigidbody body = c.FindRigidbody();
				if (body == null || body.detectCollisions)
				{
					active.Add(c);
					bodies.Add(body);
					boxes.Add(c.WorldBounds());
				}
			}

			HashSet<ColliderPair> triggers = new HashSet<ColliderPair>();
			HashSet<ColliderPair> collisions = new HashSet<ColliderPair>();
			for (int i = 0; i < active.Count; i++)
			{
				for (int j = i + 1; j < active.Count; j++)
				{
					Collider a = active[i];
					Collider b = active[j];
					if (a.gameObject == b.gameObject || (bodies[i] != null && bodies[i] == bodies[j]))
					{
						continue;
					}
					ColliderPair pair = new ColliderPair(a, b);
					if (sIgnored.Contains(pair))
					{
						continue;
					}
					if (a.isTrigger || b.isTrigger)
					{
						if (boxes[i].Intersects(boxes[j]))
						{
							triggers.Add(pair);
						}
					}
					else if (IsDynamic(bodies[i]) || IsDynamic(bodies[j]))
					{
						Bounds grown = boxes[i];
						grown.Expand(ContactOffset * 2f);
						if (grown.Intersects(boxes[j]))
						{
							collisions.Add(pair);
						}
					}
				}
			}

			HashSet<ColliderPair> oldTriggers = sTriggerPairs;
			HashSet<ColliderPair> oldCollisions = sCollisionPairs;
			sTriggerPairs = triggers;
			sCollisionPairs = collisions;
			foreach (ColliderPair pair in triggers)
			{
				string message = oldTriggers.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter";
				SendBoth(pair.A, pair.B, message);
			}
			foreach (ColliderPair pair in oldTriggers)
			{
				if (!triggers.Contains(pair) && pair.A.IsLive() && pair.B.IsLive())
				{
					SendBoth(pair.A, pair.B, "OnTriggerExit");
				}
			}
			foreach (ColliderPair pair in collisions)
			{
				if (!oldCollisions.Contains(pair))
				{
					SendCollision(pair.A, pair.B);
					SendCollision(pair.B, pair.A);
				}
			}
		}

		// Forgets ignored pairs and contacts and restores gravity; run by Engine.Reset.
		internal static void Reset()
		{
			sGravity = DefaultGravity;
			sIgnored.Clear();
			sTriggerPairs = new HashSet<ColliderPair>();
			sCollisionPairs = new HashSet<ColliderPair>();
		}

		// --- Helpers shared with the colliders ---

		internal static bool RaycastCollider(Collider c, Vector3 origin, Vector3 direction, float maxDistance, ref RaycastHit hitInfo)
		{
			if (direction.sqrMagnitude <= 0f)
			{
				return false;
			}
			Vector3 dir = direction.normalized;
			float distance;
			Vector3 normal;
			if (!c.RayShape(origin, dir, out distance, out normal) || distance > maxDistance)
			{
				return false;
			}
			hitInfo = new RaycastHit(c, origin + dir * distance, normal, distance);
			return true;
		}

		// Pushes the controller's capsule out of the solid colliders it overlaps and tells where they touched:
		// below the lower sphere's centre, above the upper one's, or at the sides.
		internal static CollisionFlags PushOut(CharacterController controller, List<Collider> solids)
		{
			CollisionFlags flags = CollisionFlags.None;
			for (int pass = 0; pass < 4; pass++)
			{
				bool moved = false;
				foreach (Collider other in solids)
				{
					Vector3 a;
					Vector3 b;
					float r;
					controller.GetWorldCapsule(out a, out b, out r);
					Bounds capsule = CapsuleCollider.CapsuleBounds(a, b, r);
					Bounds box = other.WorldBounds();
					if (!capsule.Intersects(box))
					{
						continue;
					}
					Vector3 onSegment;
					Vector3 onShape;
					float distance = SegmentDistance(other, a, b, out onSegment, out onShape);
					if (distance >= r - 1e-5f)
					{
						continue;
					}
					Vector3 normal;
					float push;
					if (distance > 1e-6f)
					{
						normal = (onSegment - onShape) / distance;
						push = r - distance;
					}
					else
					{
						SeparatingAxis(capsule, box, out normal, out push);
						onShape = onSegment - normal * r;
					}
					controller.transform.position += normal * push;
					if (onShape.y < a.y - 1e-4f)
					{
						flags |= CollisionFlags.Below;
					}
					else if (onShape.y > b.y + 1e-4f)
					{
						flags |= CollisionFlags.Above;
					}
					else
					{
						flags |= CollisionFlags.Sides;
					}
					moved = true;
				}
				if (!moved)
				{
					break;
				}
			}
			return flags;
		}

		// The solid colliders that block the controller: not triggers, not in its own hierarchy, not ignored
		// with it, not on a body that detects no collisions.
		internal static List<Collider> SolidsFor(CharacterController controller)
		{
			List<Collider> result = new List<Collider>();
			foreach (Collider c in LiveColliders())
			{
				if (c == controller || c.isTrigger || IsInHierarchy(c.transform, controller.transform) || sIgnored.Contains(new ColliderPair(c, controller)))
				{
					continue;
				}
				Rigidbody body = c.FindRigidbody();
				if (body == null || body.detectCollisions)
				{
					result.Add(c);
				}
			}
			return result;
		}

		// --- Private ---

		private static List<Collider> LiveColliders()
		{
			List<Collider> result = new List<Collider>();
			foreach (Object found in Object.FindObjectsOfType(typeof(Collider)))
			{
				Collider c = found as Collider;
				if (c != null && c.IsLive())
				{
					result.Add(c);
				}
			}
			return result;
		}

		private static bool InMask(Collider c, int layerMask)
		{
			return (layerMask & (1 << c.gameObject.layer)) != 0;
		}

		private static bool IsDynamic(Rigidbody body)
		{
			return body != null && !body.isKinematic;
		}

		private static bool IsInHierarchy(Transform t, Transform root)
		{
			while (t != null)
			{
				if (t == root)
				{
					return true;
				}
				t = t.parent;
			}
			return false;
		}

		private static RaycastHit[] SortedByDistance(List<RaycastHit> hits)
		{
			hits.Sort((x, y) => x.distance.CompareTo(y.distance));
			return hits.ToArray();
		}

		// Sphere tracing: each step advances by the free distance to the shape, which for a convex shape never
		// passes the first contact.
		private static bool SphereCastCollider(Collider c, Vector3 origin, float radius, Vector3 direction, float maxDistance, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			if (direction.sqrMagnitude <= 0f)
			{
				return false;
			}
			Vector3 dir = direction.normalized;
			if ((origin - c.ClosestPointShape(origin)).magnitude <= radius)
			{
				return false;
			}
			Bounds box = c.WorldBounds();
			box.Expand(radius * 2f);
			float tEnter;
			float tExit;
			if (!RaySpan(box, origin, dir, out tEnter, out tExit))
			{
				return false;
			}
			float end = Math.Min(tExit, maxDistance);
			float t = Math.Max(tEnter, 0f);
			for (int i = 0; i < 256 && t <= end; i++)
			{
				Vector3 p = origin + dir * t;
				Vector3 onShape = c.ClosestPointShape(p);
				float gap = (p - onShape).magnitude - radius;
				if (gap < 1e-4f)
				{
					Vector3 normal = (p - onShape).normalized;
					hitInfo = new RaycastHit(c, onShape, normal, t);
					return true;
				}
				t += gap;
			}
			return false;
		}

		// Entry and exit distances of a ray through a box (entry may be negative when the origin is inside).
		private static bool RaySpan(Bounds box, Vector3 o, Vector3 d, out float tEnter, out float tExit)
		{
			Vector3 lo = box.min;
			Vector3 hi = box.max;
			tEnter = float.NegativeInfinity;
			tExit = float.PositiveInfinity;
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
				tEnter = Math.Max(tEnter, Math.Min(t1, t2));
				tExit = Math.Min(tExit, Math.Max(t1, t2));
			}
			return tEnter <= tExit && tExit >= 0f;
		}

		// The least distance between the segment a-b and the shape. The distance to a convex shape is convex
		// along a segment, so a ternary search finds its minimum.
		private static float SegmentDistance(Collider c, Vector3 a, Vector3 b, out Vector3 onSegment, out Vector3 onShape)
		{
			float lo = 0f;
			float hi = 1f;
			if ((b - a).sqrMagnitude > 1e-12f)
			{
				for (int i = 0; i < 40; i++)
				{
					float m1 = lo + (hi - lo) / 3f;
					float m2 = hi - (hi - lo) / 3f;
					if (PointDistance(c, a + (b - a) * m1) <= PointDistance(c, a + (b - a) * m2))
					{
						hi = m2;
					}
					else
					{
						lo = m1;
					}
				}
			}
			onSegment = a + (b - a) * ((lo + hi) * 0.5f);
			onShape = c.ClosestPointShape(onSegment);
			return (onSegment - onShape).magnitude;
		}

		private static float PointDistance(Collider c, Vector3 p)
		{
			return (p - c.ClosestPointShape(p)).magnitude;
		}

		// The shortest way to move box a out of box b along one world axis.
		private static void SeparatingAxis(Bounds a, Bounds b, out Vector3 normal, out float push)
		{
			normal = Vector3.up;
			push = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				float up = b.max[i] - a.min[i];
				float down = a.max[i] - b.min[i];
				if (up < push)
				{
					push = up;
					normal = Vector3.zero;
					normal[i] = 1f;
				}
				if (down < push)
				{
					push = down;
					normal = Vector3.zero;
					normal[i] = -1f;
				}
			}
		}

		// Moves a free body out of the solid colliders its own solid colliders overlap, and stops the part of
		// its velocity that runs into them.
		private static void ResolveBody(Rigidbody body, List<Collider> colliders)
		{
			foreach (Collider own in colliders)
			{
				if (own.isTrigger || own.FindRigidbody() != body)
				{
					continue;
				}
				foreach (Collider other in colliders)
				{
					if (other.isTrigger || other.gameObject == own.gameObject || sIgnored.Contains(new ColliderPair(own, other)))
					{
						continue;
					}
					Rigidbody otherBody = other.FindRigidbody();
					if (otherBody == body || (otherBody != null && !otherBody.detectCollisions))
					{
						continue;
					}
					Bounds mine = own.WorldBounds();
					Bounds theirs = other.WorldBounds();
					if (!mine.Intersects(theirs))
					{
						continue;
					}
					Vector3 normal;
					float push;
					SeparatingAxis(mine, theirs, out normal, out push);
					body.transform.position += normal * push;
					body.StopAgainst(normal);
				}
			}
		}

		private static void SendBoth(Collider a, Collider b, string message)
		{
			SendTo(a, message, b);
			SendTo(b, message, a);
		}

		// To the collider's object, and to its rigidbody's object when that is another one.
		private static void SendTo(Collider receiver, string message, object argument)
		{
			if (receiver == null)
			{
				return;
			}
			GameObject target = receiver.gameObject;
			Rigidbody body = receiver.FindRigidbody();
			target.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
			if (body != null && body.gameObject != target)
			{
				body.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
			}
		}

		// One contact: the point of the other shape nearest to the receiver's centre.
		private static void SendCollision(Collider receiver, Collider other)
		{
			if (receiver == null || other == null)
			{
				return;
			}
			Vector3 center = receiver.WorldBounds().center;
			Vector3 point = other.ClosestPointShape(center);
			Vector3 normal = center - point;
			if (normal.sqrMagnitude < 1e-12f)
			{
				normal = center - other.WorldBounds().center;
			}
			ContactPoint[] contacts = new ContactPoint[] { new ContactPoint(point, normal.normalized, other) };
			SendTo(receiver, "OnCollisionEnter", new Collision(contacts));
		}

		// An unordered pair of colliders, compared by reference.
		private struct ColliderPair : IEquatable<ColliderPair>
		{
			public readonly Collider A;
			public readonly Collider B;

			public ColliderPair(Collider a, Collider b)
			{
				A = a;
				B = b;
			}

			public bool Equals(ColliderPair other)
			{
				return (ReferenceEquals(A, other.A) && ReferenceEquals(B, other.B)) || (ReferenceEquals(A, other.B) && ReferenceEquals(B, other.A));
			}

			public override bool Equals(object obj)
			{
				return obj is ColliderPair && Equals((ColliderPair)obj);
			}

			public override int GetHashCode()
			{
				return RuntimeHelpers.GetHashCode(A) ^ RuntimeHelpers.GetHashCode(B);
			}
		}
	}
}
