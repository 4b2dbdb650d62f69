/*
 * Runs a rifle's firing, reloading and scope toggling as coroutines started from Update, with
 * ShootFlag, ReloadFlag and SnipFlag keeping them from overlapping. Each frame, a ray from
 * StartPoint records the last hit point and collider, and Shoot places a decal there, parented to
 * that collider. The static ScopeOff flag, also read by Gui, tracks which of the two cameras is
 * active. Shoot and Reload leave the scope during their animations and restore it afterwards.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class Rifle : MonoBehaviour
{
	public int maxShoot;
	public GameObject gilza;
	public int CurrentShoot;
	int bullet;
	bool ShootFlag;
	bool ReloadFlag;
	bool SnipFlag;
	public float SniperModeSensitivity;
	[System.NonSerialized]
	public static bool ScopeOff = true;
	GameObject shoot;
	public GameObject cam;
	public GameObject cam2;
	public GameObject StartPoint;
	public RaycastHit hit;
	public Transform decal;
	Vector3 decalPos;
	Transform Parent;
	
	public Rifle()
	{
		maxShoot = 2;
		SniperModeSensitivity = 0.25f;
		bullet = 1;
		ShootFlag = true;
		ReloadFlag = true;
		SnipFlag = true;
	}
	
	public void Update () {
		
		// bullet counts from 1, so with maxShoot at 2 two shots are allowed, and Fire1 is then
		// ignored until R reloads.
		if (bullet <= maxShoot && Input.GetButton("Fire1") && ShootFlag && ReloadFlag)
		{
			ShootFlag = false;
			StartCoroutine(Shoot());
		}
		
		if (ReloadFlag && ShootFlag && Input.GetKey(KeyCode.R))
		{
			ReloadFlag = false;
			StartCoroutine(Reload());
		}
		
		if (SnipFlag && ShootFlag && ReloadFlag)
			if (Input.GetButton("Fire2") || Input.GetKey(KeyCode.Z))
			{
				SnipFlag = false;
				StartCoroutine(ToggleScope());
			}
		
		if (Input.GetKey(KeyCode.T))
		{
			var GDecal = GameObject.FindGameObjectsWithTag("Decal");
			for (var i = 0; i < GDecal.Length; i++) 
				Destroy (GDecal[i]);
		}
		
		Vector3 forward = StartPoint.transform.TransformDirection(Vector3.forward);
    	// The range is 100 units, and when the ray misses, the previous hit point and collider are
    	// kept.
    	if (Physics.Raycast (StartPoint.transform.position, forward, out hit, 100)){
        
			decalPos = hit.point;
			Parent = hit.collider.transform;
		}			
	}
	public System.Collections.IEnumerator Shoot()
	{
		animation.Play("shoot");
		shoot.SetActive(true);
		yield return new WaitForSeconds(0.03f);
		shoot.SetActive(false);
		
		// No decal until the aim ray has hit something.
		if (Parent != null)
		{
			GameObject clone;
			clone = ((Transform)Instantiate(decal, decalPos, Parent.rotation)).gameObject;
			clone.transform.parent = Parent;
			clone.tag = "Decal";
		}
		
		GameObject.FindWithTag("RifleShot").audio.Play();
		yield return new WaitForSeconds(animation["shoot"].length - 0.1f);
		
		var wasScoped = false;
		// Leaves scope view for the cycling animation and restores it afterwards through wasScoped.
		if (!ScopeOff){
			wasScoped = true;
			SnipFlag = false;
			StartCoroutine(ToggleScope());
		}
		// When bullet equals maxShoot, the last shot skips the onlyrel animation and gilza.
		if (bullet != maxShoot)
		{
			GameObject.FindWithTag("RifleReload").audio.Play();
			animation.Play("onlyrel");
			yield return new WaitForSeconds(0.2f);
			gilza.SetActive(true);
			yield return new WaitForSeconds(animation["onlyrel"].length - 0.2f);
			gilza.SetActive(false);
			animation.Play("idle");
		}
			
		CurrentShoot = bullet;
		bullet++;
		if (wasScoped){
			SnipFlag = false;
			StartCoroutine(ToggleScope());
		}
		ShootFlag = true;
	}
	
	public System.Collections.IEnumerator Reload()
	{
		var wasScoped = false;
		if (!ScopeOff){
			wasScoped = true;
			SnipFlag = false;
			StartCoroutine(ToggleScope());
		}
		animation.Play("reload");
		GameObject.FindWithTag("RifleMagazine").audio.Play();
		yield return new WaitForSeconds(1);
		gilza.SetActive(true);
		GameObject.FindWithTag("RifleReload").audio.Play();
		yield return new WaitForSeconds(animation["reload"].length - 1);
		animation.Play("idle");
		gilza.SetActive(false);
		if (wasScoped){
			SnipFlag = false;
			StartCoroutine(ToggleScope());
		}
		// The ammo count resets only once the reload animation has finished.
		bullet = 1;
		CurrentShoot = 0;
		ReloadFlag = true;
	}
	
	public System.Collections.IEnumerator ToggleScope()
	{
		// The cameras swap before ScopeOff flips: while the scope is off, cam is disabled and cam2
		// enabled.
		cam.SetActive(!ScopeOff);
		cam2.SetActive(ScopeOff);
		ScopeOff = !ScopeOff;
		// SnipFlag stays false for 0.2 seconds, so holding Fire2 or Z does not toggle the scope
		// every frame.
		yield return new WaitForSeconds(0.2f);
		SnipFlag = true;
	}
	
	public void Awake () {
		
		 shoot = GameObject.Find("Shoot");
		 shoot.SetActive(false);
		 gilza.SetActive(false);
	}

}
