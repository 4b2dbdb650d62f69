using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds the characters near this one. Each Filter added to it names a region (a DMBounds on the
/// character) and answers the closest other living character inside it that passes its test.
/// </summary>
[AddComponentMenu("Welvidex/Character/Character Proximity")]
public class CharacterProximity : MonoBehaviour
{
	[System.Serializable]
	public class Filter
	{
		public DMBounds Bounds;

		protected Character mCharacter;
		CharacterProximity mProximity;

		internal void Attach(CharacterProximity proximity)
		{
			mProximity = proximity;
			mCharacter = proximity.GetComponent<Character>();
		}

		/// <summary>
		/// True for another active character whose position lies in Bounds.
		/// </summary>
		public virtual bool FilterCharacter(Character character)
		{
			return character != mCharacter
				&& character.gameObject.activeInHierarchy
				&& Bounds != null
				&& Bounds.IsIntersect(character.transform.position);
		}

		/// <summary>
		/// The nearest character that passes FilterCharacter, or null.
		/// </summary>
		public Character GetClosest()
		{
			if (mProximity == null)
			{
				return null;
			}
			Character closest = null;
			float closestDistance = float.MaxValue;
			foreach (Character character in mProximity.GetCharacters())
			{
				if (character == null || !FilterCharacter(character))
				{
					continue;
				}
				float distance = (character.transform.position - mProximity.transform.position).sqrMagnitude;
				if (distance < closestDistance)
				{
					closest = character;
					closestDistance = distance;
				}
			}
			return closest;
		}
	}

	List<Filter> mFilters = new List<Filter>();
	Character[] mCharacters = new Character[0];
	int mCharactersFrame = -1;

	public void AddFilter(Filter filter)
	{
		filter.Attach(this);
		mFilters.Add(filter);
	}

	/// <summary>
	/// The characters in the scene, gathered once a frame.
	/// </summary>
	Character[] GetCharacters()
	{
		if (mCharactersFrame != Time.frameCount)
		{
			mCharacters = FindObjectsOfType<Character>();
			mCharactersFrame = Time.frameCount;
		}
		return mCharacters;
	}
}
