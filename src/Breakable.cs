using UnityEngine;

/// <summary>
/// A prop that breaks when its Health dies: the broken version (if any) is spawned in its place
/// and the Breakable goes, which is how owners such as SecurityCamera notice the break.
/// </summary>
[AddComponentMenu("Welvidex/Object/Breakable")]
[RequireComponent(typeof(Health))]
public class Breakable : MonoBehaviour
{
	/// <summary> Spawned where the prop was when it breaks (optional). </summary>
	public GameObject BrokenPrefab;

	void Awake()
	{
		GetComponent<Health>().DeathEvent += OnDeath;
	}

	void OnDeath(object sender, Health.DamageEventArgs e)
	{
		GetComponent<Health>().DeathEvent -= OnDeath;
		if (BrokenPrefab != null)
		{
			Instantiate(BrokenPrefab, transform.position, transform.rotation);
		}
		Destroy(this);
	}
}
