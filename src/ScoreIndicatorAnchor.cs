/*
 * Gives the world point, object position plus offset, where score popups for that object appear.
 */
using UnityEngine;

public class ScoreIndicatorAnchor : MonoBehaviour
{
	public Vector3 offset;

	public Vector3 indicatorPosition
	{
		get
		{
			return transform.position + offset;
		}
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireCube(indicatorPosition, Vector3.one * 0.25f);
	}
}
