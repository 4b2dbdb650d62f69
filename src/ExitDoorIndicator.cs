/*
 * Spatial indicator that, while forced on screen, rotates itself to point toward its target's
 * projected screen position, so an off-screen exit still shows a direction.
 */
using UnityEngine;

public class ExitDoorIndicator : SpatialIndicator
{
	protected override void UpdateOrientation(Vector3 position, Quaternion rotation)
	{
		base.UpdateOrientation(position, rotation);
		if (target != null && forcedOnScreen)
		{
			Vector2 screenPoint = camera3d.camera.WorldToScreenPoint(target.position + worldPositionOffset);
			Vector2 direction = screenPoint - (Vector2)screenPosition;
			// For example, a target straight above gives direction (0, 1) and a 90° rotation.
			float angle = Mathf.Atan2(direction.y, direction.x);
			base.transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Rad2Deg * angle);
		}
	}
}
