/*
 * Shows a bullet-hole decal that fades out and then removes itself. On each enable a coroutine
 * sets all vertex colours to black and turns the decal to a random angle about its forward axis.
 * It then waits a random lifetime, and over the last 60% of that time it lerps the colours toward
 * white. At the end it despawns through Pool, or deactivates the object when no pool is set.
 * mVertColors is one buffer, sized in Awake, that is refilled and written back to the mesh on each
 * colour change.
 */
using UnityEngine;
using System.Collections;

public class FX_BulletHole : MonoBehaviour
{
	public SpawnPool Pool { get; set; }
	public float DurationMin = 5.0f;
	public float DurationMax = 6.0f;

	private Color32[] mVertColors;
	private Mesh mMesh;

	private static Color32 C32Black = new Color32(0, 0, 0, 255);
	private static Color32 C32White = new Color32(255, 255, 255, 255);

	private void Awake()
	{
		// The mesh property gives this renderer its own mesh instance, so colour writes stay on
		// this decal.
		mMesh = this.GetComponent<MeshFilter>().mesh;

		mVertColors = new Color32[mMesh.vertexCount];
		mMesh.colors32.CopyTo(mVertColors, 0);
	}

	private void OnEnable()
	{
		StopCoroutine( "CR_BulletHole" );
		StartCoroutine( CR_BulletHole() );
	}

	private void Despawn()
	{
		if ( Pool != null )
		{
			Pool.Despawn( this.transform );
		}
		else
		{
			this.gameObject.SetActive( false );
		}
	}

	private IEnumerator CR_BulletHole()
	{
		UpdateVertexColors( C32Black );
		this.transform.Rotate( Vector3.forward, UnityEngine.Random.Range(0f, 360f), Space.Self );

		// Find the span of the fade out
		float duration = UnityEngine.Random.Range( DurationMin, DurationMax );
		// For example, a 6-second lifetime gives a 3.6-second fade that starts once 3.6 seconds
		// remain.
		float fadeSpan = duration * 0.6f;

		while ( duration > 0 )
		{
			if ( duration < fadeSpan )
			{
				// The lerp factor runs from 1 (black) when the fade starts down toward 0 (white)
				// as the time left reaches zero; with 1.8 of 3.6 seconds left the colour is
				// halfway.
				UpdateVertexColors( Color32.Lerp( C32White, C32Black, duration / fadeSpan ) );
			}

			duration -= Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}

		Despawn();
	}

	private void UpdateVertexColors(Color32 color)
	{
		for( int i = 0, imax = mVertColors.Length; i < imax; ++i )
		{
			mVertColors[i] = color;
		}

		mMesh.colors32 = mVertColors;
	}
}
