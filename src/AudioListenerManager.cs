/*
 * Keeps a stack of AudioListeners where only the top one is enabled, and moves that one every
 * frame. Awake makes the first instance the singleton and disables every listener in the scene.
 * Start then pushes DefaultListener and subscribes to the level-start event, which stores the
 * tagged player's transform. Each LateUpdate aims the top listener along the live camera's forward
 * direction. It places the listener on the line from the player to the camera, at
 * ListenerPositionCameraRatio of the way along.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu ("Welvidex/Audio/Audio Listener Manager")]
public class AudioListenerManager : MonoBehaviour 
{
    public GameObject DefaultListener;
    public static AudioListenerManager Instance { get; private set; }
    /// <summary>
    /// Fraction of the player-to-camera vector used to place the listener: 0 puts it on the player,
    /// and 1 puts it on the camera.
    /// </summary>
    public float ListenerPositionCameraRatio = 0.5f;
	
	/// <summary>
	/// The last element is the top of the stack and is the only enabled listener.
	/// </summary>
	List<AudioListener> mListenerStack = new List<AudioListener>(10);
    Transform mPlayerTransform;

    public void Push(GameObject listenerObj)
    {
		AudioListener listener = listenerObj.GetComponent<AudioListener>();
		if (listener != null)
		{
			foreach (var l in mListenerStack)
			{
				// Every listener already on the stack is switched off before the new one goes on,
				// so only one is active.
				SetListenerEnabled(l, false);
			}
	        SetListenerEnabled(listener, true);
			// Pushing a listener that is already on the stack adds a second entry for it.
			mListenerStack.Add(listener);
			UpdateListenerTransform();
		}
		else
		{
			Debug.LogError(string.Format("AudioListenerManager: listener object {0} doesn't have an AudioListener component.", listenerObj.name));
		}
	}
    
    public void Remove(GameObject listenerObj)
    {
		AudioListener listener = listenerObj.GetComponent<AudioListener>();
		if (listener != null)
		{
			// The listener is disabled even when it is not on the stack; if it was the top, the
			// new top is re-enabled, and LateUpdate moves it on the next frame.
			SetListenerEnabled(listener, false);
        	// List.Remove drops only the first matching entry.
        	mListenerStack.Remove(listener);
			if (mListenerStack.Count > 0)
				SetListenerEnabled(mListenerStack[mListenerStack.Count-1], true);
		}
    }

    public void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
			// Disable all audio listeners
			foreach (AudioListener l in FindObjectsOfType(typeof(AudioListener)))
			{
				// Starts from a scene with no enabled listeners, so Push controls which one is
				// heard.
				SetListenerEnabled(l, false);
			}
		}
        else
        {
            Debug.LogError("Multiple AudioListenerManagers in level.");
            // Only this component is destroyed; its GameObject stays.
            Destroy(this);
        }
    }
	
	public void Start()
	{
        if (DefaultListener != null)
        {
            Push(DefaultListener);
        }

        if (LevelFlow.Instance != null)
        {
            // The player transform is only found when the level starts; until then,
            // UpdateListenerTransform sets rotation only.
            LevelFlow.Instance.LevelStartEvent += OnLevelStart;
        }
    }

    public void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
        mPlayerTransform = null;
        mListenerStack.Clear();

        if (LevelFlow.Instance != null)
        {
            // Unsubscribes so the level flow does not keep calling a destroyed manager.
            LevelFlow.Instance.LevelStartEvent -= OnLevelStart;
        }
    }

    public void OnLevelStart(object sender, LevelFlowEventArgs e)
    {
        GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
        if (playerObj != null)
        {
            mPlayerTransform = playerObj.transform;
        }
    }

	public void LateUpdate()
	{
		UpdateListenerTransform();
	}

	void SetListenerEnabled(AudioListener listener, bool isEnabled)
	{
        // The audio filters on the listener's object are switched along with it, so a disabled
        // listener's effects do not stay on.
        listener.enabled = isEnabled;

        AudioLowPassFilter lpFilter = listener.GetComponent<AudioLowPassFilter>();
        if (lpFilter != null)
        {
            lpFilter.enabled = isEnabled;
        }
        AudioHighPassFilter hpFilter = listener.GetComponent<AudioHighPassFilter>();
        if (hpFilter != null)
        {
            hpFilter.enabled = isEnabled;
        }
        AudioEchoFilter echoFilter = listener.GetComponent<AudioEchoFilter>();
        if (echoFilter != null)
        {
            echoFilter.enabled = isEnabled;
        }
        AudioDistortionFilter distFilter = listener.GetComponent<AudioDistortionFilter>();
        if (distFilter != null)
        {
            distFilter.enabled = isEnabled;
        }
        AudioReverbFilter reverbFilter = listener.GetComponent<AudioReverbFilter>();
        if (reverbFilter != null)
        {
            reverbFilter.enabled = isEnabled;
        }
        AudioChorusFilter chorusFilter = listener.GetComponent<AudioChorusFilter>();
        if (chorusFilter != null)
        {
            chorusFilter.enabled = isEnabled;
        }
    }

    void UpdateListenerTransform()
    {
        if (mListenerStack.Count > 0)
        {
            Transform listenerTransform = mListenerStack[mListenerStack.Count - 1].transform;

            Camera liveCamera = CameraManager.LiveCamera;
            if (liveCamera != null)
            {
                // Only the camera's forward direction is copied, so the listener's up is world up
                // rather than the camera's roll.
                listenerTransform.rotation = Quaternion.LookRotation(liveCamera.transform.forward);
            }

            if (mPlayerTransform != null)
            {
                // Example: player at (0,0,0), camera at (0,2,-6) and a ratio of 0.5 put the
                // listener at (0,1,-3); with no camera, the offset is half a unit along world
                // forward.
                Vector3 camPlayerVec = liveCamera != null ?
                    liveCamera.transform.position - mPlayerTransform.position :
                    Vector3.forward;

                listenerTransform.position = mPlayerTransform.position + (camPlayerVec * ListenerPositionCameraRatio);
            }
        }
    }
}
