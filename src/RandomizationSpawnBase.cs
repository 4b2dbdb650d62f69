/*
 * Sorts the children of each subclass-supplied root into one list per type index, hides them all,
 * and shows one chosen child. Initialize runs only once and is called from Awake, SelectObject and
 * DeactivateAll, so outside callers can select before Awake has run. When ProceduralLevelManager
 * is not initialized, Awake picks a random type and a random child itself; otherwise selection is
 * left to callers of SelectObject. Subclasses add roots in InitRootList, whose order defines the
 * type indices, and can adjust the chosen object in PreActivateObject before ActivateObject shows
 * it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public abstract class RandomizationSpawnBase : MonoBehaviour
{
	public int Priority = 0;
	public GameObject InteractionVolume = null;

	/// <summary>
	/// One entry per type index, filled by InitRootList; a null entry still takes its index and
	/// yields an empty list.
	/// </summary>
	protected List<GameObject>		mRootList = new List<GameObject >();

	private List<List<GameObject>>	mListOfLists = new List<List<GameObject>>();
	private GameObject				mActiveObject = null;
	private bool					mIsInitialized = false;

	// called when the game starts
	void Awake()
	{
		Initialize();

		if(!SingletonMonoBehaviour<ProceduralLevelManager>.initialized)
		{
			ActivateRandom();
		}
	}

	private void Initialize()
	{
		// The guard keeps the lists from being built twice, which would add a second list for
		// every root.
		if(mIsInitialized == false)
		{
			InitRootList();
			InitLists();
			SetActiveAll(false);

			mIsInitialized = true;
		}
	}

	public void DeactivateAll()
	{
		// force intialization
		Initialize();
		SetActiveAll(false);
	}

	public void SelectObject(int typeIndex)
	{
		// force intialization
		Initialize();
		if(typeIndex >= 0 && typeIndex < mListOfLists.Count)
		{
			ActivateRandom(mListOfLists[typeIndex]);
		}
		else
		{
			// The subclass's GetTypeIndexName turns the index into a readable name for this
			// warning.
			Debug.LogWarning(string.Format("Object Randomization Problem: Selected type {0} that is out of range ({1})", GetTypeIndexName(typeIndex), mListOfLists.Count));
		}
	}

	protected abstract void InitRootList();

	protected virtual string GetTypeIndexName(int typeIndex)
	{
		return string.Format("({0}: unknown)", typeIndex);
	}

	private void ActivateRandom()
	{
		// select from which type to activate
		int typeIndex = UnityEngine.Random.Range(0, mListOfLists.Count);
		SelectObject(typeIndex);
	}

	private void ActivateRandom(List<GameObject> objectList)
	{
		// An empty list, such as one built from a null root, hides this whole spawner's GameObject
		// rather than any child.
		if(objectList != null && objectList.Count > 0)
		{
			// select a random object in this list
			int index = UnityEngine.Random.Range(0, objectList.Count);

			// Runs before activation so subclasses can change the object before it becomes active
			// and registers itself.
			PreActivateObject(objectList[index]);
			ActivateObject(objectList[index]);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	private void InitLists()
	{
		// build up the randomization lists
		for(int i = 0; i < mRootList.Count; ++i)
		{
			List<GameObject> objectList;
			InitList(mRootList[i], out objectList);

			mListOfLists.Add(objectList);
		}
	}

	private void InitList(GameObject root, out List<GameObject> list)
	{
		// A null root gives a count of zero, so its list is empty but still occupies its type
		// index.
		int count = (root != null ? root.transform.childCount : 0);
		list = new List<GameObject>(count);

		for(int i = 0; i < count; ++i)
		{
			list.Add(root.transform.GetChild(i).gameObject);
		}
	}

	protected virtual void PreActivateObject(GameObject obj)
	{
	}

	protected virtual void ActivateObject(GameObject obj)
	{
		mActiveObject = obj;

		// turn on the selected object
		mActiveObject.SetActive(true);

		// parent the interation volume to the activated object
		if(InteractionVolume != null)
		{
			// Reparenting makes the interaction volume follow whichever child was chosen.
			InteractionVolume.transform.parent = mActiveObject.transform;
		}

		// force update in case it's under a trigger
		InteractionVolume iactVolume = mActiveObject.GetComponent<InteractionVolume>();
		if(iactVolume != null)
		{
			iactVolume.OnInteractionVolumeChanged();
		}

		// force registering (as we have just activated it)
		Searchable s = mActiveObject.GetComponent<Searchable>();
		if(s != null)
		{
			s.RegisterSpawnedEvent();
		}
	}

	private void SetActiveAll(bool active)
	{
		for(int i = 0; i < mListOfLists.Count; ++i)
		{
			SetActiveAll(mListOfLists[i], active);
		}
	}

	private void SetActiveAll(List<GameObject> objectList, bool active)
	{
		foreach(GameObject obj in objectList)
		{
			if(obj != null)
			{
				obj.SetActive(active);
			}
		}
	}
}
