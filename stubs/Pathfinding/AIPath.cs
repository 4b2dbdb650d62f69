// Stand-in for the A* Pathfinding Project's AIPath component (global): follows a path to a target Transform.
using Pathfinding;
using UnityEngine;

/// <summary>
/// Asks its Seeker for a path to target (every repathRate seconds while canSearch, or on
/// SearchPath) and, while canMove, moves its transform along it at speed over the ground plane,
/// turning towards the way it goes while canRotate. Within endReachedDistance of the path's end it
/// stops and OnTargetReached runs once.
/// </summary>
public class AIPath : MonoBehaviour
{
	public Transform target;
	public float speed = 3f;
	public float turningSpeed = 5f;
	public float endReachedDistance = 0.2f;
	public float repathRate = 0.5f;
	public bool canSearch = true;
	public bool canMove = true;
	public bool canRotate = true;

	Path path;
	bool targetReached;
	float lastRepath = float.NegativeInfinity;

	/// <summary>Asks for a new path from here to target now.</summary>
	public void SearchPath()
	{
		if (target == null)
		{
			return;
		}
		lastRepath = Time.time;
		Seeker seeker = GetComponent<Seeker>();
		if (seeker == null)
		{
			seeker = gameObject.AddComponent<Seeker>();
		}
		seeker.StartPath(transform.position, target.position, OnPathComplete);
	}

	/// <summary>The point being steered to: the end of the path, or the own position without one.</summary>
	public Vector3 DesiredTarget()
	{
		if (path == null || path.vectorPath.Count == 0)
		{
			return transform.position;
		}
		return path.vectorPath[path.vectorPath.Count - 1];
	}

	/// <summary>The velocity towards DesiredTarget over the ground plane; zero once there.</summary>
	public Vector3 DesiredVelocity()
	{
		Vector3 direction = DesiredTarget() - transform.position;
		direction.y = 0f;
		float distance = direction.magnitude;
		if (distance <= endReachedDistance)
		{
			return Vector3.zero;
		}
		return direction * (speed / distance);
	}

	/// <summary>Runs once when the end of the path is reached.</summary>
	public virtual void OnTargetReached()
	{
	}

	void OnPathComplete(Path p)
	{
		path = p;
		targetReached = false;
	}

	void Update()
	{
		if (canSearch && target != null && Time.time - lastRepath >= repathRate)
		{
			SearchPath();
		}
		if (path == null || path.vectorPath.Count == 0 || targetReached)
		{
			return;
		}
		Vector3 velocity = DesiredVelocity();
		if (velocity == Vector3.zero)
		{
			targetReached = true;
			OnTargetReached();
			return;
		}
		if (canMove)
		{
			Vector3 toEnd = DesiredTarget() - transform.position;
			toEnd.y = 0f;
			float step = Mathf.Min(speed * Time.deltaTime, toEnd.magnitude);
			transform.position += velocity.normalized * step;
		}
		if (canRotate)
		{
			Quaternion facing = Quaternion.LookRotation(velocity);
			transform.rotation = Quaternion.Slerp(transform.rotation, facing, Mathf.Min(1f, turningSpeed * Time.deltaTime));
		}
	}
}
