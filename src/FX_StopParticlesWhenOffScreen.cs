/*
 * Once the collider bounds fall fully outside the live camera's view, stops emission on the
 * particle systems and fades the listed lights; this happens one time and nothing restarts them.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class FX_StopParticlesWhenOffScreen : MonoBehaviour {
	public bool includeChildren = true;
	public FX_LightFlicker[] flickeringLightsToFade;
	
	ParticleSystem[] particleSystems;
	bool stopped;
	
	void Awake()
	{
		if (includeChildren)
		{
			particleSystems = GetComponentsInChildren<ParticleSystem>();
		}
		else
		{
			particleSystems = new ParticleSystem[1];
			particleSystems[0] = GetComponent<ParticleSystem>();
		}
        stopped = false;
    }	

	void Update()
	{
        // No test is made while there is no live camera.
        if (CameraManager.LiveCamera != null)
        {
            Plane[] planes = GeometryUtility.CalculateFrustumPlanes(CameraManager.LiveCamera);
            if (!GeometryUtility.TestPlanesAABB(planes, collider.bounds))
            {
                StopParticleSystems();
            }
		}
	}

	void StopParticleSystems()
	{
		if (stopped)
		    return;    	
    	
    	foreach (ParticleSystem system in particleSystems)
    	{
            // Only emission is turned off, so particles already alive finish their lifetime.
            system.enableEmission = false;
    	}
    	
    	if (flickeringLightsToFade != null)
    	{
    		foreach (FX_LightFlicker light in flickeringLightsToFade)
    		{
    			light.FadeOut();
    		}
    	}

		stopped = true;
	}
}
