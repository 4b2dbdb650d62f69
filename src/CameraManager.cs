using System;
using UnityEngine;

/// <summary>
///     Set up to manage blending between cameras
///     Gets this information from the camera from their CameraProperties component
///     (we should make it so that's not required)
///     Also supports effects.
/// </summary>
[AddComponentMenu("Welvidex/Camera/Camera Manager")]
public class CameraManager : MonoBehaviour
{
    /// <summary>
    /// Order matters: AddToQueue treats every value from Slerp upward as a blend.
    /// </summary>
    public enum BlendModes
    {
        None = 0,
        Cut,
        Slerp,      // blend between transitions
        SlerpAtEnd, // like slerp but start when halfway through the transition
    }

    public enum BlendLayers
    {
        Base = 0,   // main camera, handles all on-foot camera control
        Interaction,// used when interacting with things in the world, overrides the main camera
        Script,     // script/cutscene based, typically overrides all
    }

    [Serializable]
    public class CameraBlendDef
    {
        public BlendModes CameraBlendMode = BlendModes.None;
        public float CameraBlendTime = 0;
        public AnimationCurve CameraBlendCurve = null;
    }

    public const int MaxBlendLayers = 3;        // should match BlendLayers enum
    public const int MaxBlendingCameras = 10;   // size of the blend queue
    public const int MaxCameraStack = 5;

    public GameObject CameraPrefab = null;
    public GameObject MobileCameraPrefab = null;
    public GameObject PostEffectCameraPrefab = null;
    public GameObject MobilePostEffectCameraPrefab = null;
    public GameObject DebugTextPrefab = null;

    public static bool EnableDebugLogging = false;
    public float IdealAspectRatio = 16.0f / 9.0f;   // the max aspect ratio we want to design our FOVs for
    public float FovWidthVsHeight = 0.5f;           // greater values increase fov when in a narrower aspect ratio
    public Camera FXAACamera;   // separate camera rendering FXAA on top of everything.
    
    // used by Post-process Quality menu to enable/disable FXAA
    public Shader[] UsedShaderReferences;

    public static int PostEffectLayer = 30;
    
    public static bool IsBlending
    {
        get
        {
            // The queue is empty when start equals end, and holds exactly one entry when start is
            // one past end (end 3 and start 4, or end 9 and start 0). Only two or more entries
            // count as blending.
            return Instance != null &&
                   // no cameras blending
                   Instance.mQueueStart != Instance.mQueueEnd &&
                   // only one camera in the queue
                   !(Instance.mQueueStart == (Instance.mQueueEnd + 1) % CameraManager.MaxBlendingCameras);
        }
    }

    public static GameObject ActiveCameraObject
    {
        get
        {
            if (Instance != null && Instance.mActiveCamera >= 0)
            {
                return Instance.mBlendQueue[Instance.mActiveCamera].BlendCameraObject;
            }

            return null;
        }
    }

    public static GameObject LiveCameraRig
    {
        get
        {
            return (Instance != null ? Instance.mLiveCameraRig : null);
        }
    }

    public static Camera LiveCamera
    {
        get
        {
            return (Instance != null ? Instance.mLiveCamera : null);
        }
    }

    public static Camera PostEffectCamera
    {
        get
        {
            return (Instance != null ? Instance.mPostCamera : null);
        }
    }

    public static CameraManager Instance { get; private set; }
    
    /// <summary>
    /// Keeps FOVs designed for IdealAspectRatio usable on narrower screens. Example: fov 60 at
    /// aspect 4:3 with ideal 16:9 and weight 0.5 gives tan half-heights 0.577 and 0.770, lerped to
    /// 0.674, so the result is about 67.9 degrees.
    /// </summary>
    public float AdjustFov(float fov, float aspect)
    {
        // convert vertical FOVs to horizontal and back as we do our FOV calcs
        /// NOTE: 0.017453292f = Degrees to Radians = PI / 180
        /// NOTE: 114.59156f   = Radians to Degrees = 180 / PI
        float initialHeight = Mathf.Tan(0.017453292f * fov / 2); 
        // The ratio ideal over actual is 1 at the ideal aspect, so the FOV comes back unchanged.
        // It is above 1 for narrower screens, which widens the FOV.
        float adjHeight = initialHeight * IdealAspectRatio / aspect;
        // At 0 the vertical FOV is kept, and at 1 the horizontal FOV of the ideal aspect is kept.
        float newHeight = Mathf.Lerp(initialHeight, adjHeight, FovWidthVsHeight);

        // 114.59156 is 2 * 180 / PI, so it converts to degrees and also doubles the half-angle
        // back to a full angle.
        return 114.59156f * Mathf.Atan(newHeight);
    }

    //-------------------------------------------------------
    // Volume failsafe max ray
    //-------------------------------------------------------

    // check this to see if volume failsafe is enabled
    public bool VolumeFailsafeEnabled
    {
        get
        {
            // Until DisableVolumeFailsafe is called, the end time is 0, so the failsafe counts as
            // enabled once time passes 0.
            return (Time.time > mVolumeFailsafeDisabledUntil);
        }
    }

    // enable/disable volume failsafe for duration
    public void DisableVolumeFailsafe(float duration)
    {
        mVolumeFailsafeDisabledUntil = Time.time + duration;
    }
    /// camera in-game debug menu
    public bool DebugDisplayEnabled
    {
        get
        {
            return (mDebugLabel != null && mDebugLabel.gameObject.activeInHierarchy);
        }
    }

    public void SetDebugLabel(UILabel label)
    {
        mDebugLabel = label;
    }


    // --------------------
    // public static API

    public static void Push(GameObject cameraObj, BlendLayers layer, BlendModes mode, float duration,
        AnimationCurve blendCurve = null, CameraTransition transition = null)
    {
        // Instance must exist: these calls fail before Awake has run or after OnDestroy.
        Instance.PushInternal(cameraObj, layer, mode, duration, blendCurve, transition);
    }

    public static void Pop(BlendLayers layer, BlendModes mode, float duration, AnimationCurve blendCurve = null, CameraTransition transition = null)
    {
        Instance.PopInternal(layer, mode, duration, blendCurve, transition);
    }

    public static void Switch(GameObject cameraObj, BlendLayers layer, BlendModes mode, float duration,
        AnimationCurve blendCurve = null, CameraTransition transition = null)
    {
        Instance.SwitchInternal(cameraObj, layer, mode, duration, blendCurve, transition);
    }

    public static void Set(GameObject cameraObj, BlendLayers layer, BlendModes mode, float duration,
        AnimationCurve blendCurve = null, CameraTransition transition = null)
    {
        Instance.SetInternal(cameraObj, layer, mode, duration, blendCurve, transition);
    }

    public static void Reset(BlendLayers layer, BlendModes mode, float duration, AnimationCurve blendCurve = null, CameraTransition transition = null)
    {
        Instance.ResetInternal(layer, mode, duration, blendCurve, transition);
    }

    // --------------------
    // Monobehavior things

    public void Awake()
    {
        // A second instance logs and stops here, so the first instance stays in Instance.
        // OnDestroy of the second instance then leaves Instance alone.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Debug.LogError("CameraManager: Multiple instances in level.");
            return;
        }

        // add our camera debug UI
        SingletonMonoBehaviour<DMUIDebugManager>.instance.RegisterDebugElement("Camera", "Mission/Debug/CameraDebug");

        // make sure our enum length matches our static vars
        if (Enum.GetValues(typeof(CameraManager.BlendLayers)).Length != MaxBlendLayers)
        {
            // This only logs. A BlendLayers value at or above MaxBlendLayers would index past
            // mStackIndex and mCameraStack.
            Debug.LogError("CameraManager: MaxBlendLayers value doesn't match BlendLayers enum.");
        }

        // zero out
        for (int s = 0; s < MaxBlendLayers; ++s)
        {
            mStackIndex[s] = -1;
        }

        GameObject cameraPrefab = this.CameraPrefab;
        GameObject postCameraPrefab = this.PostEffectCameraPrefab;
        if (DMPlatformFilter.IsCurrentGameplayPlatform(Configuration.GameplayPlatforms.Mobile))
        {
            cameraPrefab = this.MobileCameraPrefab;
            postCameraPrefab = this.MobilePostEffectCameraPrefab;
        }

        if (FXAACamera != null)
        {
            SetCameraEnable(FXAACamera, false);
        }

        // instantiate the live camera and camera rig, and post effect camera
        // note: the rig holds the fading stuff, and the live camera holds the FOV (useful eg. for zooming)
        if (cameraPrefab != null)
        {
            mLiveCameraRig = (GameObject)GameObject.Instantiate(cameraPrefab);
            mLiveCamera = mLiveCameraRig.GetComponentInChildren<Camera>();
        }

        if (postCameraPrefab != null)
        {
            GameObject tempObject = (GameObject)GameObject.Instantiate(postCameraPrefab);
            mPostCamera = tempObject.GetComponent<Camera>();
        }

        // if not instantiated in the prefabs, use single camera
        if (mLiveCamera == null)
        {
            Debug.LogWarning("Creating completely new camera for CameraManager -- set Live Camera Prefab!");
            mLiveCamera = new GameObject("CameraManager Live Camera", new Type[] { typeof(Camera) }).GetComponent<Camera>();
            if (mLiveCameraRig == null)
            {
                mLiveCameraRig = mLiveCamera.gameObject;
            }
        }

        // if not instantiated in the prefabs, use single camera
        if (mPostCamera == null)
        {
            Debug.LogWarning("Creating completely new camera for CameraManager -- set Post Camera Prefab!");
            
            mPostCamera = new GameObject("CameraManager PostFX Camera", new Type[] { typeof(Camera) }).GetComponent<Camera>();
            // Layer 30 is the default value of PostEffectLayer.
            mPostCamera.cullingMask = (1 << 30);
        }

        // disable the live camera; we instantiate it on the first camera push
        mLiveCamera.enabled = false;
    }

    public void Start()
    {
        if (GameObject.FindWithTag("MainCamera") != null)
        {
            // Called from Start, after the other objects' Awake, so the MainCamera has been tagged
            // and set up.
            PushInternal(GameObject.FindWithTag("MainCamera"), BlendLayers.Base, BlendModes.Cut, 0, null, null);
        }

        // LevelFlow.Instance must exist by this point.
        LevelFlow.Instance.LevelSpawnedEvent += new LevelFlowEventHandler(OnLevelSpawned);
    }

    public void OnDisable()
    {
        if (LevelFlow.Instance != null)
        {
            // A new delegate for the same target and method compares equal, so this removes the
            // handler added in Start.
            LevelFlow.Instance.LevelSpawnedEvent -= new LevelFlowEventHandler(OnLevelSpawned);
        }
    }

    /// <summary>
    /// Runs after every Update, so queued camera objects have already moved this frame before their
    /// transforms are blended.
    /// </summary>
    public void LateUpdate()
    {
        if (mQueueStart != mQueueEnd)
        {
            UpdateQueue();
        }

        UpdateDebugText();

        // push vars to shaders
        Shader.SetGlobalMatrix("VIEW_MATRIX", mLiveCamera.worldToCameraMatrix);
    }
    
    private void OnLevelSpawned(object sender, LevelFlowEventArgs e)
    {
        // disable old cameras
        foreach (Camera cam in Camera.allCameras)
        {
            // Camera.allCameras lists only enabled cameras, so cameras whose component was
            // disabled by a push are not touched here.
            if (cam.gameObject.tag != "MainCamera" && 
                cam.gameObject.tag != "HudCamera" && 
                cam.gameObject.tag != "CharacterCamera" &&
                cam.gameObject.tag != "ShadowCamera" &&
                cam != FXAACamera &&
                cam != mLiveCamera &&
                cam != mPostCamera)
            {
                // This deactivates the whole GameObject, not just the Camera component.
                SetCameraEnable(cam, false);
            }
        }
    }

    // refresh our blending camera queue
    private void UpdateQueue()
    {
        // gather total weights for the previous cameras and the current one
        float nonActiveWeight = 0f;
        float activeWeight = 0f;

        // The active entry moves toward EndWeight 1, and every other entry moves toward 0.
        for (int i = mQueueEnd; i != mQueueStart; i = (i + 1) % CameraManager.MaxBlendingCameras)
        {
            if (i == mActiveCamera)
            {
                mBlendQueue[i].UpdateWeight(true);
                activeWeight = mBlendQueue[i].Weight;
            }
            else
            {
                mBlendQueue[i].UpdateWeight(false);
                nonActiveWeight += mBlendQueue[i].Weight;
            }
        }

        // don't divide by zero
        if (nonActiveWeight <= 0.0f)
        {
            activeWeight = 1.0f;
            nonActiveWeight = 1.0f;
        }

        // remove finished cameras
        for (int i = mQueueEnd; i != mQueueStart; i = (i + 1) % CameraManager.MaxBlendingCameras)
        {
            // don't remove the active camera, only non active cameras
            if ((i != mActiveCamera) && mBlendQueue[i].Weight == 0.0f)
            {
                // A zero-weight non-active entry is overwritten with a copy of the oldest entry
                // and mQueueEnd moves past the old slot. BlendData is a struct, so every field is
                // copied.
                GameObject nextObject = mBlendQueue[i].BlendCameraObject;

                // move the last element to i
                mBlendQueue[i] = mBlendQueue[mQueueEnd];
                mQueueEnd = (mQueueEnd + 1) % MaxBlendingCameras;

                // This is checked after the removal, so the object is deactivated only if no other
                // live entry still refers to it.
                if (!IsCameraObjectBlending(nextObject))
                {
                    nextObject.SetActive(false);
                }
            }
        }

        // get the weights such that the totals add to 1
        float rescaleWeight = 1.0f - activeWeight;
        // This scales the fading weights to fill what the active camera leaves. Example: active
        // 0.6 with old entries at 0.5 and 0.3 gives a rescale of 0.4, so they become 0.25 and
        // 0.15, and the total is 1.0.
        for (int i = mQueueEnd; i != mQueueStart; i = (i + 1) % CameraManager.MaxBlendingCameras)
        {
            if (i != mActiveCamera)
            {
                // nonActiveWeight / 1.0 == (nonActiveWeight * rescale (1.0 - activeWeight)) / x
                mBlendQueue[i].Weight = (rescaleWeight * mBlendQueue[i].Weight / nonActiveWeight);
            }
        }

        // only blend camera props if we have cameras blending
        if (mQueueStart != mQueueEnd)
        {
            mLivePosition = Vector3.zero;
            mLiveRotation = Quaternion.identity;
            mLiveFOV = 0.0f;
            mLiveFarClipPlane = 0f;

            for (int i = mQueueEnd; i != mQueueStart; i = (i + 1) % CameraManager.MaxBlendingCameras)
            {
                // The far clip plane is the largest of all queued cameras, including the active
                // one, not a weighted value.
                mLiveFarClipPlane = Mathf.Max(mLiveFarClipPlane, mBlendQueue[i].BlendCameraProps.FarClipPlane);

                // blend all previous cameras together in the inverse order
                if (i != mActiveCamera)
                {
                    mLiveFOV += mBlendQueue[i].BlendCameraProps.FieldOfView * mBlendQueue[i].Weight;
                    mLivePosition += mBlendQueue[i].BlendCameraObject.transform.position * mBlendQueue[i].Weight;
                    // Each camera adds a partial rotation, a lerp from identity by its weight, on
                    // top of what the older entries built. The result is a weighted approximation,
                    // not an exact average.
                    mLiveRotation = DMQuaternion.Normalize(Quaternion.Lerp(Quaternion.identity, mBlendQueue[i].BlendCameraObject.transform.rotation, mBlendQueue[i].Weight)) * mLiveRotation;
                }
            }

            // always activate the camera, lets it's monobehavior Update()s continue executing -- is this better in CameraFollowScript?
            mBlendQueue[mActiveCamera].BlendCameraObject.SetActive(true);

            switch (mBlendQueue[mActiveCamera].BlendMode)
            {
                case BlendModes.None:
                case BlendModes.Cut:
                    // None and Cut ignore every weight: the active camera's values replace the
                    // blended sum.
                    mLiveFOV = mBlendQueue[mActiveCamera].BlendCameraProps.FieldOfView;
                    mLivePosition = mBlendQueue[mActiveCamera].BlendCameraObject.transform.position;
                    mLiveRotation = mBlendQueue[mActiveCamera].BlendCameraObject.transform.rotation;
                    break;

                case BlendModes.Slerp:
                    mLiveFOV += mBlendQueue[mActiveCamera].BlendCameraProps.FieldOfView * activeWeight;
                    mLivePosition += mBlendQueue[mActiveCamera].BlendCameraObject.transform.position * activeWeight;
                    mLiveRotation = DMQuaternion.Normalize(Quaternion.Lerp(Quaternion.identity, mBlendQueue[mActiveCamera].BlendCameraObject.transform.rotation, activeWeight)) * mLiveRotation;
                    break;

                case BlendModes.SlerpAtEnd:
                    mLiveFOV += mBlendQueue[mActiveCamera].BlendCameraProps.FieldOfView * activeWeight;
                    mLivePosition += mBlendQueue[mActiveCamera].BlendCameraObject.transform.position * activeWeight;
                    // Position and FOV blend over the whole time, but rotation only turns toward
                    // the active camera in the second half. Example: activeWeight 0.75 gives a
                    // rotation lerp of 0.5.
                    if (activeWeight > 0.5f)
                    {
                        mLiveRotation = DMQuaternion.Normalize(Quaternion.Lerp(Quaternion.identity, mBlendQueue[mActiveCamera].BlendCameraObject.transform.rotation, (activeWeight - 0.5f) * 2)) * mLiveRotation;
                    }
                    break;
            }

            // refresh the transition
            ScreenEffectManager manager = mPostCamera.GetComponent<ScreenEffectManager>();
            if (manager != null)
            {
                if (mBlendQueue[mActiveCamera].Transition != null)
                {
                    // When UpdateCompletion returns false the transition is finished. The
                    // SetTransition call below then receives null and clears the effect.
                    if (!mBlendQueue[mActiveCamera].Transition.UpdateCompletion(activeWeight))
                    {
                        // destroy completed transition
                        mBlendQueue[mActiveCamera].Transition.Destroy();
                        mBlendQueue[mActiveCamera].Transition = null;
                    }
                }

                // always update material
                manager.SetTransition(mBlendQueue[mActiveCamera].Transition);
            }

            // put the interpolated properties into the live camera -- shake and other stuff will work
            mLiveCamera.fieldOfView = AdjustFov(mLiveFOV, mLiveCamera.aspect);
            // The blended FOV is stored for the ideal aspect and adapted to the current aspect
            // every frame. Position and rotation go on the rig, and the FOV goes on its child
            // camera.
            mLiveCameraRig.transform.position = mLivePosition;
            mLiveCameraRig.transform.rotation = mLiveRotation;
            mLiveCamera.farClipPlane = mLiveFarClipPlane;
        }
    }

    public void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }

        // destroy live camera and rig
        if (mLiveCameraRig != null)
        {
            DestroyImmediate(mLiveCameraRig);
        }
        if (mPostCamera != null)
        {
            DestroyImmediate(mPostCamera.gameObject);
        }

        mLiveCamera = null;
        mLiveCameraRig = null;
        mPostCamera = null;

        // clear out camera stack
        for (int i = 0; i < MaxBlendLayers; ++i)
        {
            for (int j = 0; j < MaxCameraStack; ++j)
            {
                mCameraStack[i, j] = null;
            }
        }
        mCameraStack = null;

        // clear out blend queue
        foreach (BlendData data in mBlendQueue)
        {
            // Reset runs on the foreach copy of each struct, so here it deactivates each queued
            // camera object. The array slots keep their values until the array is dropped below.
            data.Reset();
        }
        mBlendQueue = null;
    }

    private void PushInternal(GameObject cameraObj, BlendLayers layer, BlendModes mode, float duration, AnimationCurve blendCurve, CameraTransition transition)
    {
        if (EnableDebugLogging)
        {
            DMDebug.Log("CameraManager.Push: {0}, {1}", cameraObj.name, layer);
        }

        // A layer holds at most MaxCameraStack cameras, so the push is refused when the index is
        // already 4.
        if (mStackIndex[(int)layer] >= CameraManager.MaxCameraStack - 1)
        {
            Debug.LogError(string.Format("CameraManager::Push: Too many cameras on stack for layer {0}, increase MaxCameraStack", layer));
            return;
        }

        ++mStackIndex[(int)layer];
        mCameraStack[(int)layer, mStackIndex[(int)layer]] = cameraObj;
        // Disabling only the component means the live camera does the rendering, while the object
        // stays active and its scripts keep running.
        if (cameraObj.camera != null)
        {
            cameraObj.camera.enabled = false;
        }

        // AddToQueue blends only if this layer is the active top layer.
        AddToQueue(layer, mode, duration, blendCurve, transition);
    }

    private void PopInternal(BlendLayers layer, BlendModes mode, float duration, AnimationCurve blendCurve, CameraTransition transition)
    {
        // Popping an empty layer does nothing and starts no blend.
        if (mStackIndex[(int)layer] < 0)
        {
            return;
        }

        if (EnableDebugLogging)
        {
            GameObject targetCamObj = mCameraStack[(int)layer, mStackIndex[(int)layer]];
            Debug.Log(string.Format("CameraManager.Pop: {0}, {1}", targetCamObj != null ? targetCamObj.name : "<null>", layer), targetCamObj);
        }

        mCameraStack[(int)layer, mStackIndex[(int)layer]] = null;
        --mStackIndex[(int)layer];

        AddToQueue(layer, mode, duration, blendCurve, transition);
    }

    private void SwitchInternal(GameObject cameraObj, BlendLayers layer, BlendModes mode, float duration, AnimationCurve blendCurve, CameraTransition transition)
    {
        if (EnableDebugLogging)
        {
            Debug.Log(string.Format("CameraManager.Switch: {0}, {1}", cameraObj.name, layer), cameraObj);
        }

        // Switch needs a camera already on the layer, and the stack depth is unchanged.
        if (mStackIndex[(int)layer] < 0)
        {
            Debug.LogError(string.Format("CameraManager::Switch: No cameras on the stack for layer {0}", layer));
            return;
        }

        // pop current object and push new one
        // camera stack index is the same
        mCameraStack[(int)layer, mStackIndex[(int)layer]] = cameraObj;
        if (cameraObj.camera != null)
        {
            cameraObj.camera.enabled = false;
        }
        AddToQueue(layer, mode, duration, blendCurve, transition);
    }

    private void SetInternal(GameObject cameraObj, BlendLayers layer, BlendModes mode, float duration, AnimationCurve blendCurve, CameraTransition transition)
    {
        if (EnableDebugLogging)
        {
            Debug.Log(string.Format("CameraManager.Set: {0}, {1}", cameraObj.name, layer), cameraObj);
        }

        // Set also works on an empty layer: the layer ends with exactly one camera at index 0.
        for (int i = 0; i < mStackIndex[(int)layer]; ++i)
        {
			mCameraStack[(int)layer, i] = null;
		}

		// camera stack index to 0
        mStackIndex[(int)layer] = 0;
        mCameraStack[(int)layer, 0] = cameraObj;
        if (cameraObj.camera != null)
        {
            cameraObj.camera.enabled = false;
        }

        AddToQueue(layer, mode, duration, blendCurve, transition);
    }

    public void ResetInternal(BlendLayers layer, BlendModes mode, float duration, AnimationCurve blendCurve, CameraTransition transition)
    {
        if (EnableDebugLogging)
        {
            DMDebug.Log("CameraManager.Reset: {0}", layer);
        }

        // A blend starts only when the layer held a camera.
        if (mStackIndex[(int)layer] >= 0)
        {
            // clear the stack
            for (int i = 0; i < mStackIndex[(int)layer]; ++i)
            {
                mCameraStack[(int)layer, i] = null;
            }

            mStackIndex[(int)layer] = -1;
            AddToQueue(layer, mode, duration, blendCurve, transition);
        }
    }

    private void AddToQueue(BlendLayers layer, BlendModes mode, float duration, AnimationCurve blendCurve, CameraTransition transition)
    {
        // lets try collecting memory on a cut... hopefully we pick the best time
        if (mode == BlendModes.Cut)
        {
            System.GC.Collect(2);
        }

        // create the transition and check it if we have one
        if (transition != null)
        {
            // A disabled transition is ignored, and the change then follows the blend mode alone.
            if (!transition.enabled)
            {
                transition = null;
            }
            else if (!transition.Create())
            {
                Debug.LogError("Unable to create transition");
                transition = null;
            }

            // also check for a screen effect on current camera
            ScreenEffectManager effectManager = mPostCamera.GetComponent<ScreenEffectManager>();
            if (transition != null && effectManager == null)
            {
                Debug.LogWarning("Camera doesn't have ScreenEffectManager component, cannot use camera transition");
                transition = null;
            }
        }

        // get the target camera
        int topLayer = GetActiveLayerIndex();
        // The blend happens only when the changed layer is the top layer or above it. Popping
        // Script empty while Interaction has a camera blends to the Interaction camera, and
        // pushing to Base under an active Script camera only records the stack.
        if ((int)layer >= topLayer && topLayer >= 0)
        {
            GameObject targetCameraObj = mCameraStack[topLayer, mStackIndex[topLayer]];

            if (EnableDebugLogging)
            {
                DMDebug.Log("Blend to {0}. Duration {1}.", targetCameraObj, duration);
            }

            // make sure the target camera is set correctly before blending to it
            CameraScrolling targetCameraScrollComponent = targetCameraObj.GetComponent<CameraScrolling>();
            // The snap happens only when the target is not already in the queue, so a camera that
            // is still visible in a blend does not jump.
            if (targetCameraScrollComponent != null && !IsCameraObjectBlending(targetCameraObj))
            {
                if (EnableDebugLogging)
                {
                    DMDebug.Log("Snapping scroll to target.");
                }

                // snap the camera so we're already set properly when we blend
                targetCameraScrollComponent.SnapToTarget();
            }

            // get the new camera properties
            CameraProperties.Data targetCameraProps = GetCameraProps(targetCameraObj);

            // always blend on transitions
            if (mode >= BlendModes.Slerp || transition != null)
            {
                // remove blends that have already finished, including the camera we're trying to add (so we don't blend to the same camera)
                float prevWeight = 0.0f;
                // Any entries already holding the target are removed, and their weight carries
                // into the new entry. Switching back to a camera at weight 0.7 therefore resumes
                // from 0.7 instead of 0.
                for (int i = mQueueEnd; i != mQueueStart; i = (i + 1) % CameraManager.MaxBlendingCameras)
                {
                    if (mBlendQueue[i].BlendCameraObject == targetCameraObj)
                    {
                        // save the weight of the previous camera
                        prevWeight += mBlendQueue[i].Weight;

                        // move the last element to i
                        mBlendQueue[i] = mBlendQueue[mQueueEnd];
                        mQueueEnd = (mQueueEnd + 1) % CameraManager.MaxBlendingCameras;
                    }
                }
                if (EnableDebugLogging)
                {
                    DMDebug.Log("Previous weight was {0}.", prevWeight);
                }

                // finish the previous active camera, if one exists (might not exist after a camera cut)
                if (mActiveCamera >= 0)
                {
                    // The old active camera restarts its fade from its current weight down to 0,
                    // timed from now over the new duration.
                    mBlendQueue[mActiveCamera].BlendMode = mode;
                    mBlendQueue[mActiveCamera].Duration = duration;
                    mBlendQueue[mActiveCamera].StartTime = Time.time;
                    mBlendQueue[mActiveCamera].StartWeight = mBlendQueue[mActiveCamera].Weight;
                    mBlendQueue[mActiveCamera].EndWeight = 0.0f;
                }

                // add the target camera to the queue
                mBlendQueue[mQueueStart].BlendCameraObject = targetCameraObj;
                mBlendQueue[mQueueStart].BlendCameraProps = targetCameraProps;
                mBlendQueue[mQueueStart].BlendMode = mode;
                mBlendQueue[mQueueStart].Duration = duration;
                mBlendQueue[mQueueStart].StartTime = Time.time;
                mBlendQueue[mQueueStart].Weight = prevWeight;   // save prev weight for smoother camera transition when rapidly switching transitions
                // UpdateWeight maps from StartWeight to 1. With a start of 0.7 and an eased value
                // of 0.5, the weight is 0.85.
                mBlendQueue[mQueueStart].StartWeight = prevWeight;
                mBlendQueue[mQueueStart].EndWeight = 1.0f;
                mBlendQueue[mQueueStart].Transition = transition;
                mBlendQueue[mQueueStart].BlendCurve = blendCurve;
                mActiveCamera = mQueueStart;
                mQueueStart = (mQueueStart + 1) % CameraManager.MaxBlendingCameras;
            }
            // cut, remove existing cameras
            else
            {
                if (blendCurve != null)
                {
                    DMDebug.LogWarning("Blend curve for transition is set, but blend mode is not slerp!");
                }

                // mark data on everything popped from the queue as invalid
                for (int i = mQueueEnd; i != mQueueStart; i = (i + 1) % CameraManager.MaxBlendingCameras)
                {
                    // Reset deactivates every queued object, including the target if it was
                    // queued. UpdateQueue reactivates the active camera object every frame.
                    mBlendQueue[i].Reset();
                }

                // push target camera onto empty queue
                mBlendQueue[0].BlendCameraObject = targetCameraObj;
                mBlendQueue[0].BlendCameraProps = targetCameraProps;
                mBlendQueue[0].BlendMode = mode;
                mBlendQueue[0].StartTime = Time.time;
                mBlendQueue[0].Weight = 1.0f;
                mBlendQueue[0].StartWeight = 1.0f;
                mBlendQueue[0].EndWeight = 1.0f;
                mBlendQueue[0].BlendCurve = null;
                mBlendQueue[0].Transition = null;
                mActiveCamera = 0;
                mQueueStart = 1;
                mQueueEnd = 0;
            }

            // enable the live camera, disable the target camera
            if (targetCameraObj.camera != null)
            {
                targetCameraObj.camera.enabled = false;
            }

            // The target's properties are applied at once, so the first rendered frame already has
            // its settings before UpdateQueue blends.
            mLiveCamera.enabled = true;

            // put the properties into the live camera before any blending
            targetCameraProps.ApplyToCamera(mLiveCamera);
        }
        // no camera set
        else if (topLayer < 0)
        {
            // -1 so GetActiveLayerIndex() is less than (int)layer
            mActiveCamera = -1;
        }
    }

    // look through the camera stack and find the most recent layer with a camera object
    private int GetActiveLayerIndex()
    {
        // The highest index wins: Script overrides Interaction, and Interaction overrides Base.
        // The result is -1 when every layer is empty.
        for (int layer = (CameraManager.MaxBlendLayers - 1); layer >= 0; --layer)
        {
            if (mStackIndex[layer] >= 0)
            {
                return layer;
            }
        }

        return -1;
    }

    // enable or disable camera
    private static void SetCameraEnable(Camera camera, bool enable)
    {
        camera.gameObject.SetActive(enable);
    }

    // update the debug text, is always behind a flag and is turned off on most kinds of retail builds
    private void UpdateDebugText()
    {
        if (DebugDisplayEnabled)
        {
            if (mDebugString == null)
            {
                mDebugString = new System.Text.StringBuilder();
            }

            // Setting Length to 0 reuses the buffer instead of allocating a new one each frame.
            mDebugString.Length = 0;
            mDebugString.AppendFormat("{0}\n", "Camera Blend Queue");

            for (int i = mQueueEnd; i != mQueueStart; i = (i + 1) % CameraManager.MaxBlendingCameras)
            {
                GameObject cameraObj = mBlendQueue[i].BlendCameraObject;

                // print the current blendmode
                mDebugString.AppendFormat("[{0}] ", mBlendQueue[i].BlendMode);

                // print the current object, with parent if it exists
                if (cameraObj.transform.parent != null)
                {
                    mDebugString.AppendFormat("[{0}.{1}]", mBlendQueue[i].BlendCameraObject.transform.parent.name,  mBlendQueue[i].BlendCameraObject.name);
                }
                else
                {
                    mDebugString.AppendFormat("[{0}]", mBlendQueue[i].BlendCameraObject.name);
                }

                // see if it's in range
                if (i == mActiveCamera)
                {
                    mDebugString.Append("[Active]");
                }

                // check if the CameraScrolling is being clamped
                CameraScrolling csComponent = mBlendQueue[i].BlendCameraObject.GetComponent<CameraScrolling>();
                if (csComponent != null && csComponent.AdjustingToKeepTargetOnScreen)
                {
                    mDebugString.Append("[TargetClamping]");
                }

                // other attribs
                mDebugString.AppendFormat("\n    Weight: {0:0.0#}", mBlendQueue[i].Weight, mBlendQueue[i].StartTime, mBlendQueue[i].Duration);
                mDebugString.Append("\n");
            }

            mDebugLabel.text = mDebugString.ToString();
        }
    }

    // check if a camera is part of the blending queue
    public bool IsCameraObjectBlending(GameObject cameraObj)
    {
        // Only live entries between mQueueEnd and mQueueStart are checked.
        for (int i = mQueueEnd; i != mQueueStart; i = (i + 1) % CameraManager.MaxBlendingCameras)
        {
            if (mBlendQueue[i].BlendCameraObject == cameraObj)
            {
                return true;
            }
        }

        return false;
    }

    // grab camera props from a camera
    private CameraProperties.Data GetCameraProps(GameObject cameraObject)
    {
        CameraProperties props = cameraObject.GetComponent<CameraProperties>();
        CameraProperties.Data propsData = (props != null) ? props.PropertyData : null;
        // Falls back to the values on the object's Camera when there is no CameraProperties or its
        // data is null.
        if (propsData == null)
        {
            propsData = new CameraProperties.Data(cameraObject.camera);
        }
        return propsData;
    }

    // private struct for blend queue data
    private struct BlendData
    {
        public GameObject BlendCameraObject;
        public CameraProperties.Data BlendCameraProps;
        public BlendModes BlendMode;
        public AnimationCurve BlendCurve;
        public CameraTransition Transition;
        public float Duration;
        public float StartTime;
        public float Weight;
        public float StartWeight;
        public float EndWeight;

        public void Reset()
        {
            // reset the properties
            if (BlendCameraObject != null)
            {
                // Clearing an entry also deactivates its camera object.
                BlendCameraObject.SetActive(false);
                BlendCameraObject = null;
                BlendCameraProps = null;
            }
            BlendMode = BlendModes.None;
            BlendCurve = null;
            Transition = null;
            Duration = 0.0f;
            StartTime = 0.0f;
            Weight = 0.0f;
            StartWeight = 0.0f;
            EndWeight = 0.0f;
        }

        public void UpdateWeight(bool active)
        {
            // A zero or negative duration switches at once: 1 for the active entry and 0 for all
            // others.
            if (Duration <= 0.0f)
            {
                Weight = active ? 1.0f : 0.0f;
            }
            else
            {
                // t is the elapsed time over Duration, clamped to 0..1, and the eased value is
                // then mapped from StartWeight to EndWeight. Example: fading from 0.6 to 0 with an
                // eased 0.75 gives 0.15.
                Weight = Mathf.Clamp01((Time.time - StartTime) / Duration);

                // apply blend curve if one exists
                if (BlendCurve != null && BlendCurve.length > 1 && Weight < 1f)
                {
                    // A curve is used only with at least two keys and t below 1. At t = 1 the
                    // curve is skipped and ease-out gives 1, so the weight always ends exactly at
                    // EndWeight.
                    Weight = BlendCurve.Evaluate(Weight);
                }
                // otherwise apply ease out quad
                else
                {
                    // Ease-out quad: t of 0.5 gives 0.75.
                    float wi = 1.0f - Weight;
                    Weight = 1.0f - wi * wi;
                }

                // update weight between start and end
                Weight = StartWeight + Weight * (EndWeight - StartWeight);
            }
        }
    }

    // private things
    Vector3 mLivePosition;                      // interpolated target position
    Quaternion mLiveRotation;                   // interpolated target rotation

    // -- blending camera queue, a circular buffer styled queue
    int mQueueStart = 0;                        // next index to store cameras at
    int mQueueEnd = 0;                          // cameras to be blended end at this point in the array (i.e the last thing blended to blend from)
    /// <summary>
    /// After a blending push this is the slot just before mQueueStart, and after a cut it is 0. It
    /// is -1 when no layer holds a camera.
    /// </summary>
    int mActiveCamera = -1;                     // active camera is always mQueueStart unless we hit a camera cut
    /// <summary>
    /// Live entries run from mQueueEnd (oldest) up to mQueueStart - 1 (newest), wrapping at
    /// MaxBlendingCameras, and equal indices mean the queue is empty. Example: end 8 and start 2
    /// covers slots 8, 9, 0 and 1.
    /// </summary>
    BlendData[] mBlendQueue = new BlendData[CameraManager.MaxBlendingCameras];

    // -- camera stack, for pushing/popping of the camera
    // list of cameras to go to (each layer has its own camera stack)
    // each camera stack blends to the one below it (otherwise there's no reason for the stack, just switch)
    GameObject[,] mCameraStack = new GameObject[CameraManager.MaxBlendLayers, CameraManager.MaxCameraStack];
    /// <summary>
    /// Index of the top camera on each layer, from -1 for an empty layer up to MaxCameraStack - 1.
    /// Awake sets every layer to -1 before any push.
    /// </summary>
    int[] mStackIndex = new int[CameraManager.MaxBlendLayers];                  // "stack pointer"

    // -- blend props
    GameObject mLiveCameraRig = null;       // rigid object we can use for pos etc (intended to be used as a parent for whatever effects we might want to add)
    Camera mLiveCamera = null;              // a separate camera we can use as a target
    Camera mPostCamera = null;              // a separate camera used for post effects
    float mLiveFOV = 0;                     // interpolated FoV
    float mLiveFarClipPlane = 0;            // interpolated far clip plane

    float mVolumeFailsafeDisabledUntil = 0;         // time this ends, don't use this failsafe until its over (eg, when using zip lines)

    System.Text.StringBuilder mDebugString = null;
    UILabel mDebugLabel = null;
}
