/*
 * Nudges the object along its local axes each frame by Perlin noise scaled per axis by strength,
 * with perlinScale setting how fast the noise is walked.
 */
using UnityEngine;

public class FX_Wiggle : MonoBehaviour {
	public Vector3 strength;
	float dx, dy, dz;
	public float perlinScale = 1f;

	// Use this for initialization
	void Awake () 
	{
		dx = Random.value * 10000;
		dy = Random.value * 10000;
		dz = Random.value * 10000;
	}
	
	// Update is called once per frame
	void Update () 
	{
		dx += Time.deltaTime * perlinScale;
		dy += Time.deltaTime * perlinScale;
		dz += Time.deltaTime * perlinScale;

		// Noise near 0..1 is remapped to about -1..1.
		float x = (Mathf.PerlinNoise(dx, dx) - 0.5f) * 2;
		float y = (Mathf.PerlinNoise(dy, dy) - 0.5f) * 2;
		float z = (Mathf.PerlinNoise(dz, dz) - 0.5f) * 2;
		
		transform.Translate(x*strength.x, y*strength.y, z*strength.z, Space.Self);
	}
}
