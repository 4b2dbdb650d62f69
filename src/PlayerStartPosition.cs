/*
 * At play start, if the flag is set, moves the first PlayerController found to the stored position
 * after the frame ends. Update clears the flag whenever the application is not playing.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Welvidex/Debug/Player Start Position")]
[ExecuteInEditMode]
public class PlayerStartPosition : MonoBehaviour
{
	public bool IsStartPositionValid;
	public Vector3 StartPosition;

	public void Start ()
	{
		if(IsStartPositionValid)
			StartCoroutine(SetPositionRoutine());
	}

	public void Update(){
		if(!Application.isPlaying)
			IsStartPositionValid = false;
	}

	IEnumerator SetPositionRoutine () {
		yield return new WaitForEndOfFrame();
		PlayerController _player = FindObjectOfType(typeof(PlayerController)) as PlayerController ?? null;
		if(_player != null)
			_player.transform.position = StartPosition;
		// Cleared even when no player was found, so the move is tried only once.
		IsStartPositionValid = false;
	}
}
