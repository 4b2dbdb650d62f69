/*
 * Path point variant that only lets an AI animate when it has animations and its optional filter
 * accepts that AI.
 */
using UnityEngine;

public class AIAnimationPathPoint : AIPathPoint
{
	public AIPathPoint.FilterOptions Filter;
	public AIPathPoint.Variation[] Animations;
	
	public bool WorldSync;
	
	public bool IsValid(AIController ai)
	{
		if(Animations.Length == 0)
		{
			return false;
		}
		
		if(Filter != null && !Filter.IsValid(ai))
		{
			return false;
		}
		
		return true;
	}
}
