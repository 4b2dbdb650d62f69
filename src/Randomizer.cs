using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Welvidex/Systems/Randomizer")]
public class Randomizer : MonoBehaviour
{
	public string Override;

	/// <summary>
	/// Activates exactly one child, chosen uniformly, and deactivates the rest. With no children
	/// nothing happens. Duplicate names are logged once each and do not affect the pick.
	/// </summary>
	public void Awake()
	{
		int childCount = base.transform.childCount;
		int num = UnityEngine.Random.Range(0, childCount);
		Dictionary<string, bool> dictionary = new Dictionary<string, bool>();
		bool flag = false;
		for (int i = 0; i < childCount; i++)
		{
			GameObject gameObject = base.transform.GetChild(i).gameObject;
			if (i == num)
			{
				gameObject.SetActive(true);
			}
			else
			{
				gameObject.SetActive(false);
			}
			if (!dictionary.ContainsKey(gameObject.name))
			{
				dictionary[gameObject.name] = false;
			}
			else
			{
				flag = true;
				dictionary[gameObject.name] = true;
			}
		}
		if (flag)
		{
			foreach (string current in dictionary.Keys)
			{
				bool flag2 = dictionary[current];
				if (flag2)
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
