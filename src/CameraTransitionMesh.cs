using UnityEngine;

// ----------------------------------------------
// A transition to use with CameraTransitionManager to enable a textured plane that can be animated
// to transition scenes. The plane will fill the camera screen and textured with the last Camera screen before transition
// ----------------------------------------------

public class CameraTransitionMesh : CameraTransition
{
    public enum ScalingMode
    {
        Fill,
    }

    public GameObject MeshPrefab;
    public ScalingMode Scaling;

    Material blitMaterial;

    GameObject mesh; // Instantiated version of MeshPrefab

    // CameraTransition code
    // ---------------------------

    public override bool Create()
    {
        // Create shader used to blit to/from texture + control drawing offscreen
        blitMaterial = DMShaderUtil.CreateShaderMaterial("Hidden/ScreenBlit");
        // Fails before the prefab is instantiated, so a failed Create leaves no mesh behind.
        if (blitMaterial == null)
        {
            return false;
        }

        if (MeshPrefab == null)
        {
            return false;
        }

        mesh = Instantiate(MeshPrefab, Vector3.zero, Quaternion.identity) as GameObject;

        Camera postCam = CameraManager.PostEffectCamera;

        // Parent and adjust settings to look at the PostEffectCamera
        mesh.transform.parent = postCam.transform;
        mesh.transform.localPosition = Vector3.zero;
        mesh.transform.localRotation = Quaternion.identity;

        // CameraTransition IS a PostEffect so we want to draw the transition on it's
        // own layer to keep it easy to control.
        setLayerRecursive(mesh, CameraManager.PostEffectLayer);

        // Update all materials for this mesh to use our blitShder
        Renderer[] plane = mesh.GetComponentsInChildren<Renderer>();

        // Every renderer shares the one blit material, so setting _MainTex in PreRender updates
        // all of them at once.
        for (int i = 0; i < plane.Length; i++)
        {
            plane[i].material = blitMaterial;
        }

        return true;
    }

    public override void Destroy()
    {
        Destroy(mesh);
        mesh = null;
    }

    public override void PreRender(Camera postCamera, RenderTexture screenCopy)
    {
        // Update Camera Texture on Blit material with current screen copy
        if (screenCopy != null)
        {
            blitMaterial.SetTexture("_MainTex", screenCopy);
        }
    }

    public override bool UpdateCompletion(float percentComplete)
    {
        PercentComplete = percentComplete;
        // The prefab must carry an Animation with a default clip. The clip is not played; it is
        // posed by hand, so 0.25 shows the pose a quarter of the way through.
        Animation anim = mesh.GetComponent<Animation>();

        AnimationState animState = anim[anim.clip.name];
        animState.enabled = true;
        animState.weight = 1.0f;
        animState.normalizedTime = PercentComplete;
        anim.Sample();
        animState.enabled = false;

        // Returning false signifies the animation is completed.
        return (percentComplete < 1.0f);
    }

    /// <summary>
    /// The animated mesh is drawn by the post camera itself, so nothing is drawn here.
    /// </summary>
    public override void DrawTransition(RenderTexture imageCopy, RenderTexture destination)
    {
    }

    private void setLayerRecursive(GameObject go, int layer)
    {
        go.layer = layer;

        for (int i = 0; i < go.transform.childCount; ++i)
        {
            setLayerRecursive(go.transform.GetChild(i).gameObject, layer);
        }
    }

}
