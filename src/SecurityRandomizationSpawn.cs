using UnityEngine;
using System;
using System.Collections.Generic;

public class SecurityRandomizationSpawn : RandomizationSpawnBase
{
	/// <summary>
	/// The order must match InitRootList and GetCountsList.
	/// </summary>
	public enum SecurityRandomizationType
	{
		None = 0,
		Normal,
		Armored,
	}

	public GameObject NormalRoot = null;
	public GameObject ArmoredRoot = null;
	
	public string AnimationOverrideName = string.Empty;

	protected override string GetTypeIndexName(int typeIndex)
	{
		int length = Enum.GetNames(typeof(SecurityRandomizationType)).Length;
		if(typeIndex >= 0 && typeIndex < length)
		{
			return string.Format("({0}: {1})", typeIndex, (SecurityRandomizationType)typeIndex);
		}
		else
		{
			return base.GetTypeIndexName(typeIndex);
		}
	}

	/// <summary>
	/// The check starts at t itself, not its parent.
	/// </summary>
	public static bool IsUnderSecurityRandomizationSpawn(Transform t)
	{
		// traverse up the hierarchy looking for a SecurityRandomizationSpawn
		for(Transform p = t; p != null; p = p.parent)
		{
			if(p.GetComponent<SecurityRandomizationSpawn>() != null)
			{
				return true;
			}
		}
		
		return false;
	}
	
	private static List<int> GetCountsList(int numNone, int numNormal, int numArmored)
	{
		List<int> countsList = new List<int>();
		
		countsList.Add(numNone); // Security type None
		countsList.Add(numNormal); // Security type Normal
		countsList.Add(numArmored); // Security type Armored
		
		return countsList;
	}

	// this is used by the VP Reward to get the fraction of each search object for the current level
	public static void GetDesiredCounts(out List<int> countsList)
	{
		ObjectRandomizationDef objRandomizationDef = LevelFlow.Instance.CurrentRandomizationDef;
		if(objRandomizationDef != null)
		{
			// None always gets count 0.
			countsList = GetCountsList(0, objRandomizationDef.NumCamerasNormal, objRandomizationDef.NumCamerasArmored);
		}
		else
		{
			// The list is empty when no randomization definition is set.
			countsList = new List<int>();
		}
	}

	protected override void InitRootList()
	{
		// The null root gives an empty list, so selecting None disables the spawner and no camera
		// appears.
		mRootList.Add(null); // the None root
		mRootList.Add(NormalRoot);
		mRootList.Add(ArmoredRoot);
	}

	protected override void PreActivateObject(GameObject obj)
	{
		base.PreActivateObject(obj);

		OverrideAnimation(obj);

		// set armored flag matching parent node
		GameObject parent = obj.transform.parent.gameObject;

		// force override on selected objects
		SecurityCamera securityCamera = obj.GetComponent<SecurityCamera>();
		if(securityCamera != null)
		{
			// Objects under any other parent keep their existing armoured flag.
			if(parent == NormalRoot)
			{
				securityCamera.IsArmoredCamera = false;
			}
			else if(parent == ArmoredRoot)
			{
				securityCamera.IsArmoredCamera = true;
			}
		}
	}

	private void OverrideAnimation(GameObject obj)
	{
		// An empty name leaves the camera's own search animations in place.
		if(DMString.IsSpecified(AnimationOverrideName))
		{
			SecurityCamera securityCamera = obj.GetComponent<SecurityCamera>();
			if(securityCamera != null)
			{
				securityCamera.SearchAnimationNames = new string[] { AnimationOverrideName } ;
			}
		}
	}
};
