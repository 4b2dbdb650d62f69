/*
 * Stores a camera's clip planes, field of view and clear settings in a serializable Data block,
 * and can copy them to or from a Unity Camera. Static helpers convert points between world,
 * viewport and screen space with their own perspective projection, so a camera object can be
 * projected for without an enabled Camera. Overloads that look settings up read fov, near and far
 * from a CameraProperties component or a Camera, and take aspect from the live or main camera.
 * Projections built here pass fov through CameraManager's AdjustFov whenever a manager instance
 * exists.
 */
using System;
using UnityEngine;

[AddComponentMenu("Welvidex/Camera/Camera Properties")]
public class CameraProperties : MonoBehaviour
{
    [Serializable]
    public class Data
    {
        /// <summary>
        /// These defaults of 1, 50 and 35 match the fallback values GetCameraSettings uses when an
        /// object has neither a CameraProperties nor a Camera.
        /// </summary>
        public float NearClipPlane = 1.0f;
        public float FarClipPlane = 50.0f;
        public float FieldOfView = 35.0f;
        public CameraClearFlags ClearFlags = CameraClearFlags.Skybox;
        public Color ClearColor = Color.black;

        public Data(float near, float far, float fieldOfView)
        {
            NearClipPlane = near;
            FarClipPlane = far;
            FieldOfView = fieldOfView;
        }

        public Data(float near, float far, float fieldOfView, 
                                CameraClearFlags clearFlags, Color clearColor)
        {
            NearClipPlane = near;
            FarClipPlane = far;
            FieldOfView = fieldOfView;
            ClearFlags = clearFlags;
            ClearColor = clearColor;
        }

        /// <summary>
        /// A null camera leaves every field at its declared default instead of throwing.
        /// </summary>
        public Data(Camera camera)
        {
            if (camera != null)
            {
                NearClipPlane = camera.nearClipPlane;
                FarClipPlane = camera.farClipPlane;
                FieldOfView = camera.fieldOfView;
                ClearFlags = camera.clearFlags;
                ClearColor = camera.backgroundColor;
            }
        }

        public Data()
        {
        }

        /// <summary>
        /// Writes all five settings onto the camera. Unlike the Data(Camera) constructor there is
        /// no null check, so camera must be non-null.
        /// </summary>
        public void ApplyToCamera(Camera camera)
        {
            camera.nearClipPlane = NearClipPlane;
            camera.farClipPlane = FarClipPlane;
            camera.fieldOfView = FieldOfView;
            camera.clearFlags = ClearFlags;
            // With Skybox clearing, the stored ClearColor is ignored and the background is reset
            // to black.
            if (ClearFlags != CameraClearFlags.Skybox)
            {
                camera.backgroundColor = ClearColor;
            }
            else
            {
                camera.backgroundColor = Color.black;
            }
        }
    }

    public Data PropertyData;    

    /// <summary>
    /// Uses the same settings lookup as the GameObject overloads of WorldToViewportPoint and
    /// ViewportToWorldPoint, so a matrix built here matches theirs.
    /// </summary>
    public static Matrix4x4 GetProjection(GameObject cameraObj)
    {
        float fov, aspect, near, far;
        CameraProperties.GetCameraSettings(cameraObj, out fov, out aspect, out near, out far);
        
        return Matrix4x4.Perspective( AdjustFov(fov, aspect), aspect, near, far);
    }

    public static Matrix4x4 GetProjection(float fov, float aspect, float near, float far)
    {
        return Matrix4x4.Perspective( AdjustFov(fov, aspect), aspect, near, far );
    }

    /// <summary>
    /// Scales 0..1 viewport coordinates to pixels using the full screen size, and z passes through
    /// unchanged. Example: (0.5, 0.5, 10) on a 1920x1080 screen gives (960, 540, 10).
    /// </summary>
    public static Vector3 ViewportToScreenPoint(Vector3 viewportPoint)
    {
        Vector3 screenPoint = new Vector3( viewportPoint.x * Screen.width, viewportPoint.y * Screen.height, viewportPoint.z );

        return screenPoint;
    }

    /// <summary>
    /// The returned point is the one CameraManager.LiveCamera's own ScreenToViewportPoint produces
    /// for screenPoint.
    /// </summary>
    public static Vector3 ScreenToViewportPoint(Vector3 screenPoint)
    {
        Vector3 viewportPoint = new Vector3( screenPoint.x / Screen.width, screenPoint.y / Screen.height, screenPoint.z );
        viewportPoint = CameraManager.LiveCamera.ScreenToViewportPoint(screenPoint);
        
        return viewportPoint;
    }

    public static Vector3 WorldToScreenPoint(GameObject cameraObj, Vector3 worldPoint, Matrix4x4 camProjection)
    {
        return ViewportToScreenPoint(WorldToViewportPoint(cameraObj, worldPoint, camProjection));
    }

    public static Vector3 WorldToScreenPoint(GameObject cameraObj, Vector3 worldPoint, float fov, float aspect, float near, float far)
    {
        return ViewportToScreenPoint(WorldToViewportPoint(cameraObj, worldPoint, fov, aspect, near, far));
    }

    public static Vector3 WorldToScreenPoint(GameObject cameraObj, Vector3 worldPoint)
    {
        return ViewportToScreenPoint(WorldToViewportPoint(cameraObj, worldPoint));
    }

    public static Vector3 ScreenToWorldPoint(GameObject cameraObj, Vector3 screenPoint)
    {
        return ViewportToWorldPoint( cameraObj, ScreenToViewportPoint(screenPoint) );
    }

    /// <summary>
    /// This is the inverse of WorldToViewportPoint: viewportPoint.z is a distance along the
    /// camera's forward axis, not a clip-space depth. invProj must be the inverse of a projection
    /// built with the same near.
    /// </summary>
    public static Vector3 ViewportToWorldPoint(GameObject cameraObj, Vector3 viewportPoint, Matrix4x4 invProj, float near)
    {
        // Converts viewport x,y from 0..1 into the -1..1 range the projection matrix works in.
        Vector3 cp = new Vector3(viewportPoint.x * 2.0f - 1.0f, viewportPoint.y * 2.0f - 1.0f, -near);
        // Example: viewport (0.5, 0.5, 10) gives cp x,y of 0. That is an on-axis direction which
        // normalizes to a z of plus or minus 1, and dividing 10 by that z places the point 10
        // units ahead of the camera whatever its sign.
        Vector3 cameraPoint = invProj.MultiplyPoint(cp);
        // negate the z axis
        cameraPoint.z *= -1;

        // normalize the vector, so when we multiply it by the depth we don't go too far            
        cameraPoint.Normalize();

        // scale by the depth (manually normalized against near plane)
        cameraPoint *= (viewportPoint.z / cameraPoint.z);

        // move the point to world coords
        Vector3 worldPoint = cameraObj.transform.rotation * cameraPoint + cameraObj.transform.position;

        return worldPoint;
    }

    public static Vector3 ViewportToWorldPoint(GameObject cameraObj, Vector3 viewportPoint, float fov, float aspect, float near, float far)
    {
        // The inverse is built on every call; the matrix overload lets a caller reuse one inverse
        // for many points.
        Matrix4x4 invProj = Matrix4x4.Perspective( AdjustFov(fov, aspect), aspect, near, far).inverse;

        return ViewportToWorldPoint( cameraObj, viewportPoint, invProj, near );
    }

    public static Vector3 ViewportToWorldPoint(GameObject cameraObj, Vector3 point)
    {
        float fov, aspect, near, far;
        CameraProperties.GetCameraSettings(cameraObj, out fov, out aspect, out near, out far);

        return ViewportToWorldPoint(cameraObj, point, fov, aspect, near, far);
    }

    /// <summary>
    /// Uses the component's own Data and its gameObject's transform, but the global aspect from
    /// GetAspect.
    /// </summary>
    public static Vector3 ViewportToWorldPoint(CameraProperties props, Vector3 point)
    {
        float aspect = GetAspect();

        float near = props.PropertyData.NearClipPlane;
        float far = props.PropertyData.FarClipPlane;
        float fov = props.PropertyData.FieldOfView;

        return ViewportToWorldPoint(props.gameObject, point, fov, aspect, near, far);
    }

    public static Vector3 WorldToViewportPoint(GameObject cameraObj, Vector3 worldPoint, float fov, float aspect, float near, float far)
    {        
        Matrix4x4 proj = GetProjection(fov, aspect, near, far);

        return WorldToViewportPoint(cameraObj, worldPoint, proj);
    }

    /// <summary>
    /// Only the object's position and rotation are used, so transform scale has no effect on the
    /// result.
    /// </summary>
    public static Vector3 WorldToViewportPoint(GameObject cameraObj, Vector3 worldPoint, Matrix4x4 camProjection)
    {
        Vector3 cameraPoint = Quaternion.Inverse(cameraObj.transform.rotation) * (worldPoint - cameraObj.transform.position);
        // negate z as Unity expects.          
        cameraPoint.z *= -1;
      
        Vector3 viewportPoint = camProjection.MultiplyPoint(cameraPoint);
        // Projected x,y are mapped from -1..1 back to 0..1, and z becomes the distance ahead of
        // the camera. Example: a point 10 units straight ahead becomes local (0,0,10), is negated
        // to z -10, projects to x,y 0 and returns (0.5, 0.5, 10).
        viewportPoint.x = 0.5f * (viewportPoint.x + 1.0f);
        viewportPoint.y = 0.5f * (viewportPoint.y + 1.0f);
        viewportPoint.z = -cameraPoint.z;

        return viewportPoint;
    }

    public static Vector3 WorldToViewportPoint(GameObject cameraObj, Vector3 point)
    {
        float fov, aspect, near, far;
        CameraProperties.GetCameraSettings(cameraObj, out fov, out aspect, out near, out far);

        return WorldToViewportPoint(cameraObj, point, fov, aspect, near, far);
    }

    public static Vector3 WorldToViewportPoint(CameraProperties props, Vector3 point)
    {
        float aspect = GetAspect();

        float near = props.PropertyData.NearClipPlane;
        float far = props.PropertyData.FarClipPlane;
        float fov = props.PropertyData.FieldOfView;

        return WorldToViewportPoint(props.gameObject, point, fov, aspect, near, far);
    }

    /// <summary>
    /// Precedence is a CameraProperties component on the object first, then its Camera, otherwise
    /// 1, 50 and 35. Aspect never comes from cameraObj, only from GetAspect.
    /// </summary>
    public static void GetCameraSettings(GameObject cameraObj, out float fov, out float aspect, out float near, out float far)
    {
        aspect = GetAspect();
        near = 1;
        far = 50;
        fov = 35;

        CameraProperties camProps = cameraObj.GetComponent<CameraProperties>();

        if (camProps != null)
        {
            near = camProps.PropertyData.NearClipPlane;
            far = camProps.PropertyData.FarClipPlane;
            fov = camProps.PropertyData.FieldOfView;
        }
        else if (cameraObj.camera != null)
        {
            near = cameraObj.camera.nearClipPlane;
            far = cameraObj.camera.farClipPlane;
            fov = cameraObj.camera.fieldOfView;
        }
    }

    /// <summary>
    /// Same defaults and aspect source as the GameObject overload; a null argument returns the
    /// defaults.
    /// </summary>
    public static void GetCameraSettings(CameraProperties camProps, out float fov, out float aspect, out float near, out float far)
    {
        aspect = GetAspect();
        near = 1;
        far = 50;
        fov = 35;

        if (camProps != null)
        {
            near = camProps.PropertyData.NearClipPlane;
            far = camProps.PropertyData.FarClipPlane;
            fov = camProps.PropertyData.FieldOfView;
        }
    }

    /// <summary>
    /// Same defaults and aspect source as the GameObject overload; a null camera returns the
    /// defaults.
    /// </summary>
    public static void GetCameraSettings(Camera cam, out float fov, out float aspect, out float near, out float far)
    {
        aspect = GetAspect();
        near = 1;
        far = 50;
        fov = 35;

        if (cam != null)
        {
            near = cam.nearClipPlane;
            far = cam.farClipPlane;
            fov = cam.fieldOfView;
        }
    }

    /// <summary>
    /// Prefers the manager's live camera, so every lookup shares its aspect, and otherwise falls
    /// back to Camera.main.
    /// </summary>
    public static float GetAspect()
    {
        if (CameraManager.LiveCamera != null)
        {
            return CameraManager.LiveCamera.aspect;
        }
        else
        {
            return Camera.main.aspect;
        }
    }

    /// <summary>
    /// Without a CameraManager instance, fov is returned unchanged.
    /// </summary>
    private static float AdjustFov(float fov, float aspect)
    {
        return CameraManager.Instance ? CameraManager.Instance.AdjustFov(fov, aspect) : fov;
    }

    // make movement in scene window visualize what the camera will do
    void OnDrawGizmosSelected()
    {
        // Preserve current setting
        Matrix4x4 savedMtx = Gizmos.matrix;

        // Update to custom value
        Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);

        // Update the state
        Gizmos.color = new Color(0.5f, 0.5f, 1, 0.8f);
        // The frustum is drawn with a fixed 1920/1080 aspect rather than the value from GetAspect.
        Gizmos.DrawFrustum(Vector3.zero, PropertyData.FieldOfView, PropertyData.NearClipPlane, PropertyData.FarClipPlane, 1920.0f / 1080); // hardcoded aspect for aspect mgmt

        Gizmos.matrix = savedMtx; // restore
    }
}
