using UnityEngine;

/// <summary>
/// This class will be attached to a spawned player corpse entity during
/// a death sequence. The task here is to position the body in a way that
/// makes "sense".
/// </summary>
[AddComponentMenu("Welvidex/Player/Player Corpse")]
public class PlayerCorpse : MonoBehaviour
{
	public AnimationClip[] CorpseAnims;

	public void Start()
	{
		// To begin, plays a random animation chosen from our array of animations.

		PickAnimation();

		// "Sticks" us to the ground.

		RaycastHit nearestHit;

		// Seeding the distance with float.MaxValue makes any real hit nearer; if it is still
		// MaxValue after the loop, no ground was found.
		nearestHit = new RaycastHit();
		nearestHit.distance = float.MaxValue;

		foreach(RaycastHit hit in Physics.RaycastAll(transform.position, Vector3.down, 2.0f))
		{
			// RaycastAll returns hits in no set order, so the nearest is picked by distance,
			// skipping triggers and the corpse's own collider.
			if(hit.collider != null && !hit.collider.isTrigger && hit.collider.gameObject != gameObject && hit.distance < nearestHit.distance)
			{
				nearestHit = hit;
			}
		}

		// With no solid surface within 2 units below, the corpse stays where it was spawned.
		if(nearestHit.distance != float.MaxValue)
		{
			transform.position = nearestHit.point;
		}
	}

	private void PickAnimation()
	{
		if(CorpseAnims != null && CorpseAnims.Length > 0)
		{
			int randomIndex = Random.Range(0, CorpseAnims.Length);

			Animation animation = GetComponentInChildren<Animation>();

			if(animation != null)
			{
				animation.Play(CorpseAnims[randomIndex].name);
			}
		}
	}
}
