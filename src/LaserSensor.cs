using UnityEngine;

[AddComponentMenu("Welvidex/Object/Sensors/Laser Sensor")]
public class LaserSensor : Sensor
{
	public GameObject AnimatedObject;	
	public float AnimationSpeed = 1.0f;
	
	// Animation
	Animation mAnimation;
	
 	// Target	
	public Collider Target { get; set; }	
	
	/// <summary>
	/// Requires an Animation component on AnimatedObject or on this object; Update uses it without
	/// a check.
	/// </summary>
	void Awake()
	{		
		mAnimation = GetAnimation();
		foreach(AnimationState animState in mAnimation)
        {
	        animState.speed = AnimationSpeed;
		}
        if (mAnimation.clip == null)
        {
            Debug.LogWarning("LaserSensor: missing default animation.");
        }
        else
        {
            mAnimation.Play();
        }	
	}
	
	// Pause when target is detected
	void Update()
	{
		// Target detection pauses the animation
		if (Target)
		{
			// Speed is set to 0 rather than stopping, so the sweep resumes from the same pose.
			if (mAnimation.clip != null)
			{
				AnimationState animState = mAnimation[mAnimation.clip.name];
				animState.speed = 0;				
			}
		}
		
		// Resume if there is no target
		else if (mAnimation.clip != null)
		{
			AnimationState animState = mAnimation[mAnimation.clip.name];
			animState.speed = AnimationSpeed;
		}
	}
	
	// Called when a player enters the sensor
	protected override void TriggerEntered(Collider collider)
	{
		// The first collider is kept; others are ignored while it is set.
		if (Target == null)
		{
			Target = collider;
		}
	}
	
	// Called when a player exits the sensor
	protected override void TriggerExited(Collider collider)
	{
		if (Target == collider)
		{
			// Cleared only when the target itself leaves and the sensor's trigger count is zero.
			if (mTriggerCount == 0)
			{
				Target = null;
			}
		}
	}
	
	Animation GetAnimation()
	{
		return AnimatedObject ? AnimatedObject.animation : animation;
	}
}
