/*
 * Keeps a prefab instance alive at this transform: spawns one at Start, then every checkInterval
 * seconds, if the instance is gone or inactive, waits respawnDelay more seconds and spawns a
 * replacement.
 */
using UnityEngine;
using System.Collections;

public class Reanimator : MonoBehaviour {
	public GameObject prefab;
	public bool pool;
	public float checkInterval = 1f;
	public float respawnDelay;

	private GameObject _instance;

	void Start () {
		Spawn();
		StartCoroutine("UpdateRoutine");
	}

	IEnumerator UpdateRoutine() {
		while (true) {
			yield return new WaitForSeconds(checkInterval);
			if (_instance == null || !_instance.activeSelf) {
				yield return new WaitForSeconds(respawnDelay);
				Spawn();
			}
		}
	}

	void Spawn() {
		_instance = DMResources.Instantiate(prefab, pool);
		_instance.transform.position = transform.position;
		_instance.transform.rotation = transform.rotation;
	}
}
