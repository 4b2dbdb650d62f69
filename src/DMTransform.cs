using UnityEngine;

/// <summary>
/// Transform hierarchy helpers.
/// </summary>
public static class DMTransform
{
	/// <summary>
	/// The transform in root's hierarchy (root included) nearest to position.
	/// </summary>
	public static Transform GetClosestChild(Vector3 position, Transform root)
	{
		Transform closest = root;
		float closestDistance = (root.position - position).sqrMagnitude;
		for (int i = 0; i < root.childCount; i++)
		{
			Transform candidate = GetClosestChild(position, root.GetChild(i));
			float distance = (candidate.position - position).sqrMagnitude;
			if (distance < closestDistance)
			{
				closest = candidate;
				closestDistance = distance;
			}
		}
		return closest;
	}
}
