/*
 * On Awake, one randomly chosen child is activated and every other child is deactivated. It then
 * logs an error for each child name that appears more than once. With no children, nothing is
 * activated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Welvidex/Systems/Randomizer")]
public class Randomizer : MonoBehaviour
{
	public string Override;

	public void Awake()
	{
		int childCount = base.transform.childCount;
		// The integer Range excludes its upper bound, so with 3 children the chosen index is 0, 1
		// or 2, each equally likely.
		int chosenIndex = UnityEngine.Random.Range(0, childCount);
		Dictionary<string, bool> isDuplicateName = new Dictionary<string, bool>();
		bool hasDuplicates = false;
		for (int i = 0; i < childCount; i++)
		{
			GameObject gameObject = base.transform.GetChild(i).gameObject;
			if (i == chosenIndex)
			{
				gameObject.SetActive(true);
			}
			else
			{
				gameObject.SetActive(false);
			}
			// The first child with a name stores false, and any later child with the same name
			// sets it to true, so each duplicated name is logged only once.
			if (!isDuplicateName.ContainsKey(gameObject.name))
			{
				isDuplicateName[gameObject.name] = false;
			}
			else
			{
				hasDuplicates = true;
				isDuplicateName[gameObject.name] = true;
			}
		}
		if (hasDuplicates)
		{
			foreach (string current in isDuplicateName.Keys)
			{
				if (isDuplicateName[current])
				{
					global::DMDebug.LogError("Randomizer {0}: Duplicate child name: {1}.", new object[]
					{
						base.name,
						current
					});
				}
			}
		}
	}
}
