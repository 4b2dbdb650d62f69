using UnityEngine;
using Xunit;

// Sound in the level: ambience volumes and their reverb as the player walks through them, and the
// guards' voice lines.
public class AudioTests
{
	public AudioTests()
	{
		Engine.Reset();
	}

	static AudioSet Sound(string name, bool looping)
	{
		AudioSet sound = ScriptableObject.CreateInstance<AudioSet>();
		sound.name = name;
		sound.Clips = new AudioClip[] { AudioClip.Create(name, 44100, 1, 44100, true, false) };
		sound.Looping = looping;
		return sound;
	}

	// A trigger box the player walks into, with its ambience sound and a reverb zone under it.
	static AudioAmbienceVolume Volume(string name, Vector3 position, float size, int priority)
	{
		GameObject volumeObject = new GameObject(name, typeof(BoxCollider));
		volumeObject.transform.position = position;
		BoxCollider box = volumeObject.GetComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(size, size, size);
		GameObject reverb = new GameObject("Reverb", typeof(AudioReverbZone));
		reverb.transform.parent = volumeObject.transform;
		AudioAmbienceVolume volume = volumeObject.AddComponent<AudioAmbienceVolume>();
		volume.AmbienceSound = Sound(name, true);
		volume.Priority = priority;
		return volume;
	}

	static AudioReverbZone Reverb(AudioAmbienceVolume volume)
	{
		return volume.GetComponentInChildren<AudioReverbZone>();
	}

	[Fact]
	public void AmbienceAndReverbFollowTheListenerThroughNestedVolumes()
	{
		new GameObject("Audio Set Manager").AddComponent<AudioSetManager>();
		new GameObject("Reverb Manager").AddComponent<AudioReverbManager>();
		AudioAmbienceVolume hall = Volume("Hall", Vector3.zero, 20f, 1);
		AudioAmbienceVolume closet = Volume("Closet", new Vector3(5f, 0f, 0f), 2f, 5);
		GameObject player = new GameObject("Player", typeof(BoxCollider));
		player.tag = "Player";
		player.transform.position = new Vector3(50f, 0f, 0f);
		player.AddComponent<PlayerController>().enabled = false;
		Engine.Frame();
		Assert.False(Reverb(hall).enabled);
		Assert.False(hall.AmbienceSound.IsPlaying);

		// In the hall: its ambience plays and its reverb blends in over the fade time to the box's radius.
		player.transform.position = Vector3.zero;
		Engine.Frame();
		Assert.True(hall.IsActive);
		Assert.True(hall.AmbienceSound.IsPlaying);
		Assert.True(Reverb(hall).enabled);
		Engine.Run(0.5f);
		Assert.InRange(Reverb(hall).minDistance, 10f, 15f);
		Engine.Run(0.6f);
		Assert.Equal(new Vector3(10f, 10f, 10f).magnitude, Reverb(hall).minDistance, 3);

		// The closet, of higher priority and not additive, takes over while the player is in both.
		player.transform.position = new Vector3(5f, 0f, 0f);
		Engine.Frame();
		Assert.True(closet.IsActive);
		Assert.True(closet.AmbienceSound.IsPlaying);
		Assert.False(hall.IsActive);
		Assert.False(hall.AmbienceSound.IsPlaying);

		// Out of both: the closet's reverb fades out and is then switched off.
		player.transform.position = new Vector3(50f, 0f, 0f);
		Engine.Frame();
		Assert.False(closet.IsActive);
		Assert.False(closet.AmbienceSound.IsPlaying);
		Assert.True(Reverb(closet).enabled);
		Engine.Run(1.2f);
		Assert.False(Reverb(closet).enabled);
		Assert.False(Reverb(hall).enabled);
	}

	[Fact]
	public void GuardSpeaksItsVoiceLineOnceAtATimeAndFallsSilentWhenKilled()
	{
		new GameObject("Audio Set Manager").AddComponent<AudioSetManager>();
		AudioSet alertLine = Sound("Alert US01", false);
		AudioSet lastWords = Sound("Last Words US01", false);
		VOSettingsDefTable settings = ScriptableObject.CreateInstance<VOSettingsDefTable>();
		settings.Definitions = new VOSettingsDef[] { new VOSettingsDef { Identifier = "VO_SETTINGS", SenseNearMaxDistance = 10f } };
		VOLineDefTable lines = ScriptableObject.CreateInstance<VOLineDefTable>();
		lines.Definitions = new VOLineDef[]
		{
			new VOLineDef { Identifier = "VO_ALERT", AudioSetName = "Alert", AudioSet_US01 = alertLine, VOEvent = VOManager.VOEvents.EnterAlert,
				Tags = "Alive", Priority = 1, MaxDelayTime = 0.5f },
			new VOLineDef { Identifier = "VO_ALERT_DEAD", AudioSetName = "Alert", AudioSet_US01 = lastWords, VOEvent = VOManager.VOEvents.EnterAlert,
				Tags = "Dead", Priority = 1, MaxDelayTime = 0.5f, StopOnDeath = false },
		};
		GameObject defs = new GameObject("Definitions");
		defs.SetActive(false);
		DefinitionManager definitions = defs.AddComponent<DefinitionManager>();
		definitions.DefinitionTables = new DefinitionTable[] { settings, lines };
		defs.SetActive(true);
		definitions.SetInstance();
		new GameObject("VO Manager").AddComponent<VOManager>();
		GameObject guard = new GameObject("Guard");
		Health health = guard.AddComponent<Health>();
		CharacterAudio voice = guard.AddComponent<CharacterAudio>();
		voice.VOVoice = VOManager.VOVoices.US01;
		Engine.Run(0.3f);

		// The line for a living guard is queued, then starts on the guard's voice source.
		VOManager.TryPlayVOLine(VOManager.VOEvents.EnterAlert, voice);
		Engine.Frame();
		Assert.True(alertLine.IsPlaying);
		Assert.Same(alertLine, voice.LastVOInstance.Set);
		Assert.Same(guard, voice.LastVOInstance.Source.GetComponent<AudioSourceTracker>().Target);

		// Asked again while speaking, the guard does not start it a second time.
		VOManager.TryPlayVOLine(VOManager.VOEvents.EnterAlert, voice);
		Engine.Run(0.3f);
		Assert.Equal(1, AudioSetManager.Instance.GetActiveCount(alertLine));

		// Killed, the guard stops speaking; the same event now picks the line whose tags hold.
		health.Die(null);
		Engine.Frame();
		Assert.False(alertLine.IsPlaying);
		Engine.Run(0.3f);
		VOManager.TryPlayVOLine(VOManager.VOEvents.EnterAlert, voice);
		Engine.Frame();
		Assert.True(lastWords.IsPlaying);
		Assert.False(alertLine.IsPlaying);
	}

	[Fact]
	public void RoomEmitterPlaysWhileItsRoomIsOnAndStopsWhenThePlayerLeaves()
	{
		PmaActionTests.BootToFrontend();
		new GameObject("Audio Set Manager").AddComponent<AudioSetManager>();
		GameObject room = new GameObject("Room", typeof(BoxCollider));
		room.GetComponent<BoxCollider>().size = new Vector3(10f, 10f, 10f);
		room.GetComponent<BoxCollider>().isTrigger = true;
		room.AddComponent<ActivationVolume>();
		GameObject fan = new GameObject("Fan");
		fan.isStatic = true;
		fan.transform.position = new Vector3(2f, 0f, 0f);
		AudioEmitter emitter = fan.AddComponent<AudioEmitter>();
		emitter.EmitterSound = Sound("Fan Hum", true);
		GameObject player = new GameObject("Player");
		player.tag = "Player";
		player.AddComponent<PlayerController>().enabled = false;
		new GameObject("Activation").AddComponent<ActivationVolumeManager>();
		Engine.Frame();
		Assert.True(emitter.EmitterSound.IsPlaying);
		Assert.Equal(1, AudioSetManager.Instance.GetActiveCount(emitter.EmitterSound));

		player.transform.position = new Vector3(30f, 0f, 0f);
		Engine.Run(0.3f);
		Assert.False(emitter.EmitterSound.IsPlaying);

		// Back in, the hum starts again, once.
		player.transform.position = Vector3.zero;
		Engine.Frame();
		Engine.Frame();
		Assert.True(emitter.EmitterSound.IsPlaying);
		Assert.Equal(1, AudioSetManager.Instance.GetActiveCount(emitter.EmitterSound));
	}
}
