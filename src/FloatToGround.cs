/*
 * Moves the object at a constant Speed toward a ground point found once in Start, then snaps onto
 * it and stops.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Object/Helpers/FloatToGround")]
public class FloatToGround : MonoBehaviour
{
	public float Speed = 1.0f;
	public float PopUpwardsThreshold = 1.0f;

	Vector3 mTarget;
	bool mbHasTarget = false;

	void Start()
	{
		FindGroundTarget();
	}

	void Update()
	{
		MoveTowardTarget();
	}

	void FindGroundTarget()
	{
		Vector3 p = transform.position;
		// The ray starts at z 0, raised by PopUpwardsThreshold so an object slightly below the
		// surface still finds it. The target keeps z 0, so the object also moves to that depth.
		p.z = 0;
		p.y += PopUpwardsThreshold;

		RaycastHit hit;
		if (Physics.Raycast(p, Vector3.down, out hit))
		{
			mTarget = hit.point;
			mbHasTarget = true;
		}
		else
		{
			mTarget = p;
			// With no hit, the object keeps falling toward y -10000.
			mTarget.y = -10000;
			mbHasTarget = true;
		}
	}

	void MoveTowardTarget()
	{
		if (mbHasTarget)
		{
			Vector3 p1 = transform.position;

			Vector3 dp = (mTarget - p1);
			float ds = Speed * Time.deltaTime;
			// Snaps once the remaining distance is under one frame's step. For example, Speed 1 at
			// 0.02 s per frame gives a 0.02 step.
			if (dp.sqrMagnitude < ds * ds)
			{
				transform.position = mTarget;
				mbHasTarget = false;
			}
			else
			{
				dp.Normalize();
				dp = dp * ds;
				transform.position = transform.position + dp;
			}
		}
	}


}
