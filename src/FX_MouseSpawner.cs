/*
 * On a left click right of a 210-pixel strip, casts a ray from CameraManager.LiveCamera through
 * the cursor and places an active copy of prefab at the hit point, using the prefab's rotation.
 */
using UnityEngine;

public class FX_MouseSpawner : MonoBehaviour
{
	public GameObject prefab;

	bool coroutine;

	void Update()
	{
		if (Input.GetMouseButtonDown(0))
		{
			// Mouse x counts from the left edge of the screen, so clicks in the leftmost 210
			// pixels are ignored.
			if (Input.mousePosition.x < 210f)
				return;

			Ray ray = CameraManager.LiveCamera.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;

			if (Physics.Raycast(ray, out hit))
			{
				GameObject go = (GameObject)Instantiate(prefab, hit.point, prefab.transform.rotation);
				go.SetActive(true);
			}
		}
	}
}
