/*
 * Jolts a chosen transform (itself, its parent or its grandparent) by a random rotation after each
 * random delay, and every frame eases its rotation back toward the rotation captured once the
 * target was found. For parent targets a coroutine waits until the object is parented, and Update
 * does nothing until then.
 */
using UnityEngine;
using System.Collections;

public class FX_ShakeBox : MonoBehaviour
{	
	public enum FX_ShakeBox_Transform
	{
		Self,
		Parent,
		GrandParent,
	}
	
	public FX_ShakeBox_Transform objectToShake;
	public Vector3 minDir = new Vector3(-5.0f,-5.0f,-5.0f);
	public Vector3 maxDir = new Vector3(5.0f,5.0f,5.0f);
	public float minDelay;
	public float maxDelay;
	
	Transform shakeTransform;
	float delay;
	Vector3 direction;
	Quaternion orgRotation;

	void OnEnable()
	{
		direction = new Vector3(Random.Range(minDir.x, maxDir.x), 
			Random.Range(minDir.y, maxDir.y), 
			Random.Range(minDir.z, maxDir.z));
		
		delay = Random.Range(minDelay, maxDelay);
		
		// The rotation to return to is taken when shaking starts, so it is re-read on every
		// enable.
		if (objectToShake == FX_ShakeBox_Transform.Self)
		{
			shakeTransform = transform;
			orgRotation = shakeTransform.rotation;
		}
		else
		{
			StartCoroutine("waitForParent");	
		}
	}
	
	IEnumerator waitForParent()
	{
		while (transform.parent == null)
		{
			yield return null;
			yield return null;
		}
		
		switch (objectToShake)
		{
			case FX_ShakeBox_Transform.Parent:
			default:
				shakeTransform = transform.parent;
				break;
			case FX_ShakeBox_Transform.GrandParent:
				shakeTransform = transform.parent.parent;
				break;
		}	
		
		orgRotation = shakeTransform.rotation;
	}
	
	void Update()
	{
		if (shakeTransform == null)
		{
			return;
		}
		
		delay -= Time.deltaTime;
		if (delay <= 0)
		{
			shakeTransform.Rotate(direction, Space.Self);
			direction = new Vector3(Random.Range(minDir.x, maxDir.x), 
				Random.Range(minDir.y, maxDir.y), 
				Random.Range(minDir.z, maxDir.z));
			delay = Random.Range(minDelay, maxDelay);
		}
		
		if (shakeTransform.rotation != orgRotation)
		{
			// Blending at rate deltaTime*5 closes roughly 5 percent of the offset per frame at 100
			// fps.
			shakeTransform.rotation = Quaternion.Lerp(shakeTransform.rotation, orgRotation, Time.deltaTime*5);
		}
	}
}
