// Stand-in for NGUI's UIRoot: scales the UI so that manualHeight (or, at 0, the screen's height) spans two world units.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public int manualHeight;

	void Start()
	{
		UpdateScale();
	}

	void Update()
	{
		UpdateScale();
	}

	void UpdateScale()
	{
		float height = manualHeight > 0 ? manualHeight : Screen.height;
		if (height > 0f)
		{
			float s = 2f / height;
			transform.localScale = new Vector3(s, s, s);
		}
	}
}
