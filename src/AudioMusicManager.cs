/*
 * Component with a PlayInEditor flag; its Start method is empty.
 */
using UnityEngine;

[AddComponentMenu ("Welvidex/Audio/Audio Music Manager")]
public class AudioMusicManager : MonoBehaviour 
{
	public bool PlayInEditor;

	public void Start()
	{
		
	}
}
