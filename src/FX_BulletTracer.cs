/*
 * Draws a short streak that travels from one point to another with a LineRenderer. TraceBullet
 * stores the two points, enables the renderer and starts a coroutine. Each frame the coroutine
 * moves the streak's head forward by Speed times deltaTime, until its tail has passed the end
 * point. It then despawns the object to the named SpawnPool, or destroys it when no pool name is
 * given. mTracing refuses a second trace while one is running, and OnDisable clears it.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(LineRenderer))]
public class FX_BulletTracer : MonoBehaviour
{
	public float Speed = 200.0f;
	public float Length = 1.5f;
	public string SpawnPoolName = string.Empty;

	private LineRenderer lineRenderer;

	private Vector3 mStartPt;
	private Vector3 mEndPt;
	private bool mTracing = false;

	private void Awake()
	{
		lineRenderer = this.GetComponent<LineRenderer>();
		lineRenderer.enabled = false;
	}

	private void OnDisable()
	{
		mTracing = false;
		lineRenderer = this.GetComponent<LineRenderer>();
		lineRenderer.enabled = false;
	}

	public void TraceBullet(Vector3 start, Vector3 end)
	{
		if (mTracing)
		{
			Debug.LogError("FX_BulletTracer.TraceBullet: Bullet is already being traced!");
			return;
		}

		mStartPt = start;
		mEndPt = end;

		lineRenderer.enabled = true;

		StartCoroutine("tracerUpdate");
		// Set after the coroutine starts; a second call while the trace runs is rejected above.
		mTracing = true;
	}

	private IEnumerator tracerUpdate()
	{
		float dist = Vector3.Distance(mStartPt, mEndPt);
		// A trace shorter than Length shrinks the line to the trace distance for this trace only.
		float length = Mathf.Min(dist, Length);

		// The tail starts one length behind the start point. Vector3.Lerp clamps t to 0..1, so the
		// tail stays on the start point until the head has gone one length.
		float start =  -length;
		float progress = 0f;

		// The loop ends when the tail reaches the end point, so the head travels the distance plus
		// the length; for example, 10 units plus 1.5 at speed 200 takes about 0.058 seconds.
		while (start < dist)
		{
			lineRenderer.SetPosition(0, Vector3.Lerp(mStartPt, mEndPt, start / dist));
			lineRenderer.SetPosition(1, Vector3.Lerp(mStartPt, mEndPt, progress / dist));

			progress += Time.deltaTime * Speed;
			start = progress - length;

			yield return null;
		}

		// An unspecified pool name means the tracer is not pooled and gets destroyed.
		if (DMString.IsSpecified(this.SpawnPoolName))
		{
			SpawnPool thePool = null;
			if ( PoolManager.Pools.TryGetValue( this.SpawnPoolName, out thePool ) )
			{
				thePool.Despawn( this.transform );
			}
			else
			{
				DMDebug.LogError("{0}: Failed to find SpawnPool {1}", this.name, this.SpawnPoolName);
			}
		}
		else
		{
			Destroy(this.gameObject);
		}
	}
}
