/*
 * Marks a point for an AI, with a pause range and animations that play only when the AI's alert
 * state passes the filter. The point draws its own editor icon only when it is not listed in a
 * parent AIMovementPath.
 */
using UnityEngine;

public class AIPathPoint : MonoBehaviour
{
	[System.Serializable]
	public class Variation
	{
		public string Animation;
	}
	
	[System.Serializable]
	public class FilterOptions
	{
		public AIController.AlertStates AlertState;
		
		public bool IsValid(AIController ai)
		{
			// This compares the underlying enum values, so the filter passes at the configured
			// state or any higher one.
			return ai.AlertState >=
				AlertState;
		}
	}
	
	
	public float PatrolPauseMin = 0;
	public float PatrolPauseMax = 0;
	
	public FilterOptions AnimationFilter;
	public Variation[] AnimationList;
	
	public bool AnimationWorldSync;

	public bool ShouldPlayAnimation(AIController ai)
	{
		if(AnimationList.Length == 0)
		{
			return false;
		}
		
		if(AnimationFilter != null && !AnimationFilter.IsValid(ai))
		{
			return false;
		}
		
		return true;
	}
	
	public void OnDrawGizmos()
	{
		// The checks short-circuit in order, so each one guards the next against a missing parent
		// or path component.
		if(transform.parent == null
			|| transform.parent.gameObject == null
			|| transform.parent.gameObject.GetComponent<AIMovementPath>() == null
			|| !(transform.parent.gameObject.GetComponent<AIMovementPath>().PathPoints.Contains(this)))
		{
			Gizmos.DrawIcon(transform.position, "PathTarget.png");
		}
	}
}
