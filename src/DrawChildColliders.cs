/*
 * Editor gizmo helper. When any one instance is selected, it draws box outlines for the colliders
 * on every instance's transform and all of its descendants. The selected instance uses
 * OutlineColor and the others use UnselectedColor.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Object/Helpers/DrawChildColliders")]
public class DrawChildColliders : MonoBehaviour
{
	public Color OutlineColor = new Color(1.0f, 0.0f, 0.0f, 1.0f);
	public Color UnselectedColor = new Color(1.0f, 0.0f, 0.0f, 0.5f);

	public void OnDrawGizmosSelected()
	{
		DrawChildColliders[] dccs = (DrawChildColliders[])FindObjectsOfType(typeof(DrawChildColliders));
		foreach (DrawChildColliders dcc in dccs)
		{
			Color lc = (dcc == this) ? OutlineColor : UnselectedColor;
			dcc.DrawColliderChildren(dcc.transform, lc);
		}
	}

	void DrawColliderChildren(Transform t, Color col)
	{
		if (t.collider != null)
		{
			DrawColliderBounds(t.collider, col);
		}

		foreach (Transform child in t)
		{
			DrawColliderChildren(child.transform, col);
		}
	}

	void DrawColliderBounds(Collider c, Color col)
	{
		Matrix4x4 local_to_world = c.transform.localToWorldMatrix;

		var points = new Vector3[]
		{
			new Vector3(-0.5f, 0.5f, 0.5f),
			new Vector3(0.5f, 0.5f, 0.5f),
			new Vector3(0.5f, -0.5f, 0.5f),
			new Vector3(-0.5f, -0.5f, 0.5f),
			new Vector3(-0.5f, 0.5f, -0.5f),
			new Vector3(0.5f, 0.5f, -0.5f),
			new Vector3(0.5f, -0.5f, -0.5f),
			new Vector3(-0.5f, -0.5f, -0.5f),
		};

		for (int i = 0; i < points.Length; i++)
		{
			// Draws a unit cube shaped by the collider's transform, not by the collider's own
			// size. MultiplyVector applies rotation and scale but not translation, so the position
			// is added afterwards.
			points[i] = local_to_world.MultiplyVector(points[i]);
			points[i] += c.transform.position;
		}

		Gizmos.color = col;

		// Corners 0 to 3 form the front face and corners 4 to 7 the back face. The three loops
		// draw the front face, the four connecting edges, and the back face.
		for (int i = 0; i < 4; i++)
		{
			Gizmos.DrawLine(points[i], points[(i + 1) % 4]);
		}

		for (int i = 0; i < 4; i++)
		{
			Gizmos.DrawLine(points[i], points[i + 4]);
		}

		for (int i = 0; i < 4; i++)
		{
			Gizmos.DrawLine(points[i + 4], points[(i + 1) % 4 + 4]);
		}
	}
}
