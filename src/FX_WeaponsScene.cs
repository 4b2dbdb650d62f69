/*
 * Shows the children of WEAPONS one at a time, moving between them with the arrow keys or the
 * PREVIOUS and NEXT buttons; Space or FIRE copies the current weapon's effect. Start collects and
 * hides every child, then shows the first. UpdateWeapon hides the previous weapon, shows the one
 * at wpIndex, picks its first direct child whose name contains "FX", and writes the weapon's name
 * to weaponName.
 */
using UnityEngine;

public class FX_WeaponsScene : MonoBehaviour
{
	public GameObject WEAPONS;
	public GUIText weaponName;

	GameObject[] weapons;
	GameObject currentWeapon;
	GameObject currentEffect;

	int wpIndex;

	// Use this for initialization
	void Start () 
	{
		weapons = new GameObject[WEAPONS.transform.childCount];
		int i = 0;
		foreach(Transform t in WEAPONS.transform)
		{
			weapons[i] = t.gameObject;
			i++;
		}

		foreach(GameObject go in weapons)
			go.SetActive(false);

		// Set before UpdateWeapon because that method first deactivates currentWeapon; this needs
		// at least one child.
		currentWeapon = weapons[0];
		UpdateWeapon();
	}

	void OnGUI()
	{
		GUILayout.BeginHorizontal();
		{
			if (GUILayout.Button("PREVIOUS", new GUILayoutOption[] {GUILayout.Height(40), GUILayout.Width(100)}))
				ChangeWeapon(-1);

			if (GUILayout.Button("NEXT", new GUILayoutOption[] {GUILayout.Height(40), GUILayout.Width(100)}))
				ChangeWeapon(+1);

			if (GUILayout.Button("FIRE", new GUILayoutOption[] {GUILayout.Height(40), GUILayout.Width(100)}))
				SpawnEffect();
		}
		GUILayout.EndHorizontal();
	}

	// Update is called once per frame
	void Update()
	{
		// else-if means only one action runs per frame.
		if (Input.GetKeyDown(KeyCode.LeftArrow))
			ChangeWeapon(-1);

		else if (Input.GetKeyDown(KeyCode.RightArrow))
			ChangeWeapon(1);

		else if (Input.GetKeyDown(KeyCode.Space))
			SpawnEffect();
	}

	void ChangeWeapon(int offset)
	{
		wpIndex += offset;

		// Wraps both ways; for example, with 4 weapons, 0 - 1 becomes 3 and 3 + 1 becomes 0.
		while(wpIndex < 0)
			wpIndex += weapons.Length;

		while(wpIndex >= weapons.Length)
			wpIndex -= weapons.Length;

		UpdateWeapon();
	}

	void UpdateWeapon()
	{
		currentWeapon.SetActive(false);

		currentWeapon = weapons[wpIndex];

		currentWeapon.SetActive(true);

		currentEffect = null;
		foreach(Transform a in currentWeapon.transform)
		{
			// A case-sensitive substring match on direct children only; the first match wins.
			if (a.name.Contains("FX"))
			{
				currentEffect = a.gameObject;
				break;
			}
		}

		weaponName.text = currentWeapon.name;
	}

	void SpawnEffect()
	{
		// A weapon without an FX child only logs a warning.
		if (currentEffect == null)
		{
			Debug.LogWarning("Weapon FX not found for '" + currentWeapon.name + "'");
			return;
		}

		// The copy is placed at the effect child's world position and rotation with no parent,
		// then activated in case the template is inactive.
		GameObject go = (GameObject)Instantiate(currentEffect, currentEffect.transform.position, currentEffect.transform.rotation);
		go.SetActive(true);
	}
}
