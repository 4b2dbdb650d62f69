using UnityEngine;

/// <summary>
/// A character's sound: the sources its sounds and voice lines play from, the voice it speaks
/// with, the last voice line it started, and the components the voice-over rules look at.
/// </summary>
[AddComponentMenu("Welvidex/Character/Character Audio")]
public class CharacterAudio : MonoBehaviour
{
	/// <summary>
	/// Where the character's sounds play from; the character itself when not set.
	/// </summary>
	public GameObject DefaultAudioSource;

	/// <summary>
	/// Where the character's voice lines play from; the character itself when not set.
	/// </summary>
	public GameObject VOAudioSource;

	public VOManager.VOVoices VOVoice;

	public AudioSetInstance LastVOInstance { get; set; }
	public VOManager.VOLine LastVOLine { get; set; }

	public AIController AIControllerComp { get; private set; }
	public Health HealthComp { get; private set; }
	public Senses SensesComp { get; private set; }

	void Awake()
	{
		if (DefaultAudioSource == null)
		{
			DefaultAudioSource = gameObject;
		}
		if (VOAudioSource == null)
		{
			VOAudioSource = gameObject;
		}
		AIControllerComp = GetComponent<AIController>();
		HealthComp = GetComponent<Health>();
		SensesComp = GetComponent<Senses>();
	}

	public void PlayAudioSet(AudioSet audioSet)
	{
		if (audioSet != null)
		{
			audioSet.Play(DefaultAudioSource);
		}
	}
}
