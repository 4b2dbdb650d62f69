/*
 * Produces a time-varying weight that ScreenEffectBloom reads to pull its bloom threshold and
 * intensity toward this component's targets. The object parents itself to the post-effect camera,
 * where the bloom looks for modifiers among that camera's children. Its weight follows
 * ModifierCurve until the last key time, then it detaches and can disable or despawn itself.
 */
using UnityEngine;

public class ScreenBloomModifier : MonoBehaviour
{
	[Range(0.0f, 4.0f)]
	public float BloomIntensityTarget = 2.0f;
	[Range(0.0f, 1.0f)]
	public float BloomThresholdTarget = 0.4f;
	public AnimationCurve ModifierCurve = new AnimationCurve(new Keyframe(0.0f, 0.0f), new Keyframe(0.5f, 1.0f), new Keyframe(1.0f, 0.0f));
	
    public bool DeactivateWhenComplete = false;
    public bool DestroyWhenComplete = false;
    
	private float Elapsed = 0.0f;
    private float Duration = 0.0f;

	private float Weight = 0.0f;
    private bool mNeedsToSetParent = false;
	
	// Use this for initialization
	public void Start ()
	{
        Init();
	}

	public void OnSpawned()
    {
        Init();

        // This is set after Init has attached, so the next Update attaches to the camera again.
        mNeedsToSetParent = true;
	}

    public void OnDespawned()
    {
        Elapsed = 0.0f;
        Duration = 0.0f;

        transform.parent = null;        
    }

    private void Init()
    {
        AttachToCamera();
        
        Elapsed = 0.0f;
        Duration = 0.0f;

        foreach (Keyframe key in ModifierCurve.keys)
        {
            // Duration is the latest key time; with the default curve it is 1 second.
            Duration = Mathf.Max(Duration, key.time);
        }
    }

    private void AttachToCamera()
    {
    	transform.parent = CameraManager.PostEffectCamera.transform;
        mNeedsToSetParent = false;
    }

	// Update is called once per frame
	public void Update ()
	{
        if (mNeedsToSetParent)
        {
            AttachToCamera();
        }

		Elapsed += Time.deltaTime;

        // Time is normalized by Duration, so the default curve reaches weight 1 halfway through
        // and falls back to 0 at the end.
        Weight = ModifierCurve.Evaluate(Elapsed / Duration);

		if (Elapsed > Duration)
		{
			transform.parent = null;

			if (DeactivateWhenComplete)
			{
				this.enabled = false;
			}

            if (DestroyWhenComplete)
            {
                // Pooled instances are returned to the pool; others are destroyed.
                if (GunVFXPool.IsSpawned(this.gameObject))
                {
                    GunVFXPool.Despawn(this.gameObject);
                }
                else
                {
                    Destroy(this.gameObject);
                }
            }
		}
	}

    public float GetWeight()
    {
        return Weight;
    }
}
