// Stand-in for iTween (global): the ScaleTo tween StickyBullet uses, as a component that scales its object over time.
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// One running tween on a GameObject. ScaleTo adds it to the target; each Update moves the
/// target's localScale from where it was towards "scale" along the ease curve, over "time" seconds
/// (default 1); at the end the scale is exactly "scale" and the tween removes itself. Stop removes
/// the tweens of an object where they stand. Keys of the argument table are case-insensitive.
/// </summary>
public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		easeOutElastic
	}

	Vector3 fromScale;
	Vector3 toScale;
	float duration;
	float elapsed;
	bool elastic;
	bool running;

	/// <summary>A table from alternating keys and values: Hash("scale", v, "time", 0.7f).</summary>
	public static Hashtable Hash(params object[] args)
	{
		if (args.Length % 2 != 0)
		{
			throw new ArgumentException("iTween.Hash needs key and value pairs.");
		}
		Hashtable table = new Hashtable(StringComparer.OrdinalIgnoreCase);
		for (int i = 0; i < args.Length; i += 2)
		{
			table[args[i]] = args[i + 1];
		}
		return table;
	}

	/// <summary>Scales target to args["scale"] (a Vector3) over args["time"], eased by args["easetype"] (linear if none).</summary>
	public static void ScaleTo(GameObject target, Hashtable args)
	{
		Hashtable table = new Hashtable(args, StringComparer.OrdinalIgnoreCase);
		iTween tween = target.AddComponent<iTween>();
		tween.fromScale = target.transform.localScale;
		tween.toScale = (Vector3)table["scale"];
		tween.duration = table.ContainsKey("time") ? Convert.ToSingle(table["time"]) : 1f;
		tween.elastic = table["easetype"] is EaseType && (EaseType)table["easetype"] == EaseType.easeOutElastic;
		tween.running = true;
		if (tween.duration <= 0f)
		{
			tween.Finish();
		}
	}

	/// <summary>Stops and removes every tween on target, leaving its scale where it is.</summary>
	public static void Stop(GameObject target)
	{
		foreach (iTween tween in target.GetComponents<iTween>())
		{
			tween.running = false;
			Destroy(tween);
		}
	}

	void Update()
	{
		if (!running)
		{
			return;
		}
		elapsed += Time.deltaTime;
		if (elapsed >= duration)
		{
			Finish();
			return;
		}
		float t = elapsed / duration;
		float eased = elastic ? EaseOutElastic(t) : t;
		transform.localScale = fromScale + (toScale - fromScale) * eased;
	}

	void Finish()
	{
		running = false;
		transform.localScale = toScale;
		Destroy(this);
	}

	/// <summary>Overshoots and settles: a decaying sine, 0 at t = 0 and 1 at t = 1.</summary>
	static float EaseOutElastic(float t)
	{
		if (t <= 0f)
		{
			return 0f;
		}
		if (t >= 1f)
		{
			return 1f;
		}
		const float period = 0.3f;
		return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - period / 4f) * (2f * Mathf.PI) / period) + 1f;
	}
}
