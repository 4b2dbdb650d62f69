using UnityEngine;

public class CameraOnDeathTrigger : MonoBehaviour {

	public Camera[] CameraPrefabs;
	public float TimeScale = 1f;
	public CameraManager.BlendModes Blend;
	public float Duration;

	private float mOriginalTimeScale;
	private GameObject mCameraObject;

	public void ActivateCamera(GameObject parentObject)
	{
		if (CameraPrefabs.Length == 0)
		{
			return;
		}

		// randomly select a camera from the list
		int i = UnityEngine.Random.Range(0, CameraPrefabs.Length);
		// The integer Random.Range excludes its upper bound, so every index is valid.
		Camera cam = CameraPrefabs[i];

		if (cam != null)
		{
			GameObject cameraObject = (GameObject)GameObject.Instantiate(cam.gameObject);
			if (parentObject != null)
			{
				// The prefab's own position acts as an offset from the parent object.
				cameraObject.transform.position += parentObject.transform.position;
			}
			mCameraObject = cameraObject;
			CameraManager.Push(cameraObject, CameraManager.BlendLayers.Base, CameraManager.BlendModes.Cut, 0, null, null);
		}

		// set timer to stop camera
		Invoke("StopCamera", Duration);
	}

	void Start()
	{
		// listen to the target parent object; when event is evoked, go through all children and
		//  see if they're all dead.
		Health[] healths = GetComponentsInChildren<Health>();
		foreach (Health health in healths)
		{
			// Only Health components present at Start are watched, including any on this object.
			health.DeathEvent += new Health.DeathEventHandler(DeathEventHandler);
		}
	}

	private void DeathEventHandler(object sender, Health.DamageEventArgs args)
	{
		Health health = (Health)sender;

		if (Health.AreAllChildrenDead(gameObject))
		{
			ActivateCamera(health.gameObject);
		}
	}

	public void StopCamera()
	{
		// Pops whatever camera is on top of the Base layer at that moment.
		CameraManager.Pop(CameraManager.BlendLayers.Base, CameraManager.BlendModes.Cut, 0, null, null);

		/// clean up created assets. Do this after we unblend the camera so we don't
		/// get a casual MissingReference
		Object.Destroy(mCameraObject);
	}
}
