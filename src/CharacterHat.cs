using UnityEngine;

/// <summary>
/// A hat (or helmet) prop, taken from the wearer's character pool and worn on its head bone.
/// </summary>
[AddComponentMenu("Welvidex/Character/Character Hat")]
public class CharacterHat : MonoBehaviour
{
	/// <summary>
	/// The character that wore the hat last; its pool takes the hat back.
	/// </summary>
	public Character LastOwnerCharacter { get; private set; }

	/// <summary>
	/// Puts the hat on the character's head bone (the character itself if it has none).
	/// </summary>
	public void PutOn(Character character)
	{
		LastOwnerCharacter = character;
		character.Hat = this;

		Transform head = CharacterFixup.FindBone(character.transform, "head", false);
		transform.parent = head != null ? head : character.transform;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
	}

	/// <summary>
	/// Takes the hat off its wearer and returns it to the pool.
	/// </summary>
	public void Despawn()
	{
		if (LastOwnerCharacter != null && LastOwnerCharacter.Hat == this)
		{
			LastOwnerCharacter.Hat = null;
		}
		CharacterSpawnPool.Despawn(gameObject);
	}
}
