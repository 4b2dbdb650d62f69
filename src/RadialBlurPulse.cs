/*
 * Plays one short radial blur burst centered on this object's position. It finds the first
 * RadialBlur in the scene, then each frame linearly blends radius, strength and tint from their
 * start to end values over Duration seconds. When the time is up it switches the blur off and
 * destroys its own GameObject.
 */
using UnityEngine;

[AddComponentMenu("Welvidex/Rendering/Effects/RadialBlurPulse")]
public class RadialBlurPulse : MonoBehaviour
{
    public float Duration = 0.30f;

    public float RadiusStart = 0.40f;
    public float RadiusEnd = 0.00f;
    public float StrengthStart = 2.00f;
    public float StrengthEnd = 1.00f;
    public Color TintStart = new Color(1.0f, 0.0f, 0.0f, 1.0f);
    public Color TintEnd = new Color(1.0f, 1.0f, 1.0f, 1.0f);

    private float mAge;
    private RadialBlur mBlur;

    // Use this for initialization
    public void Start()
    {
        mAge = 0;
        if (GetBlur() == true)
        {
            mBlur.BlurCenter = this.gameObject.transform.position;
            mBlur.BlurStrength = 0;
        }
    }

    private bool GetBlur()
    {
        if (mBlur == null)
        {
            // The found blur is cached, so this scene search repeats only while no RadialBlur has
            // been found.
            Object[] pObjects = FindObjectsOfType(typeof(RadialBlur));
            foreach (Object pTestObject in pObjects)
            {
                mBlur = pTestObject as RadialBlur;
                if (mBlur != null)
                {
                    break;
                }
            }

            if (mBlur == null)
            {
                return false;
            }
        }

        return true;
    }

    private void Apply(float relativeTime)
    {
        if (GetBlur() == false)
        {
            return;
        }

        // Each value is End*t + Start*(1-t); e.g. at t = 0.5 with the defaults, radius is 0.2,
        // strength 1.5 and tint (1, 0.5, 0.5, 1).
        mBlur.BlurRadius = (RadiusEnd * (relativeTime)) + (RadiusStart * ((1.0f-relativeTime)));
        mBlur.BlurStrength = (StrengthEnd * (relativeTime)) + (StrengthStart * ((1.0f-relativeTime)));
        mBlur.BlurColor = (TintEnd * (relativeTime)) + (TintStart * ((1.0f-relativeTime)));
    }

    // Update is called once per frame
    public void Update()
    {
        mAge += Time.deltaTime;

        if (mAge >= Duration)
        {
            // Turn off pulse
            Apply(1.0f);

            if (mBlur != null)
            {
                // Strength is forced to zero after the end values are applied, so the blur stops
                // once this object is gone.
                mBlur.BlurStrength = 0.0f;
            }

            Destroy(this.gameObject);
        }
        else
        {
            float relativeAge = mAge / Duration;
            Apply(relativeAge);
        }
    }
}
