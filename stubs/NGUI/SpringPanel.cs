// Stand-in for NGUI's SpringPanel: eases a panel's local position to a target, keeping its clipping area in place.
using UnityEngine;

public class SpringPanel : IgnoreTimeScale
{
	public Vector3 target = Vector3.zero;
	public float strength = 10f;

	UIPanel mPanel;

	// Starts (or redirects) the spring of the panel on go toward pos; a greater strength arrives sooner.
	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel spring = go.GetComponent<SpringPanel>();
		if (spring == null)
		{
			spring = go.AddComponent<SpringPanel>();
		}
		spring.target = pos;
		spring.strength = strength;
		spring.enabled = true;
		return spring;
	}

	void Update()
	{
		float delta = UpdateRealTimeDelta();
		if (mPanel == null)
		{
			mPanel = GetComponent<UIPanel>();
		}
		Vector3 before = transform.localPosition;
		// Each second closes all but e^-strength of the remaining distance.
		Vector3 after = Vector3.Lerp(before, target, 1f - Mathf.Exp(-strength * delta));
		if ((target - after).magnitude < 0.01f)
		{
			after = target;
			enabled = false;
		}
		Vector3 offset = after - before;
		if (mPanel != null)
		{
			mPanel.MoveRelative(offset);
			UIDraggablePanel draggable = GetComponent<UIDraggablePanel>();
			if (draggable != null)
			{
				draggable.UpdateScrollbars();
			}
		}
		else
		{
			transform.localPosition = after;
		}
	}
}
