/*
 * Spins the object about rotationAxis in local space, at a speed picked once in Awake from
 * speedRange, with a random sign when randomDirection is set.
 */
using UnityEngine;

public class FX_AutoRotateObject : MonoBehaviour
{
	public Vector3 rotationAxis;
	public Vector2 speedRange;
	public bool randomDirection;

	public bool rotate = true;
	
	float speed;
	
	void Awake()
	{
		speed = Random.Range(speedRange.x, speedRange.y);
		if (randomDirection)
			speed *= Random.value < 0.5f ? 1 : -1;
	}
 
	void Update()
	{
		if (rotate)
			transform.Rotate(rotationAxis * speed, Space.Self);
	}
}
