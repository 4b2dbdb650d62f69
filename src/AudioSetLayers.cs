/// <summary>
/// Mixer layers of the audio sets, in three contiguous groups: sound effects from 0, voices from
/// 100, music from 200 (AudioSetManager keeps one slot a layer value, 203 slots). Each group has its
/// numbered names and its named layers; the names of one value are aliases.
/// </summary>
public enum AudioSetLayers
{
	SFX01 = 0,
	SFX02 = 1,
	SFX03 = 2,
	SFX04 = 3,
	SFX05 = 4,
	SFX06 = 5,
	SFX07 = 6,
	SFX08 = 7,
	SFX09 = 8,
	SFX10 = 9,

	SfxUI = SFX01,
	SfxPlayer = SFX02,
	SfxWeapons = SFX03,
	SfxCharacters = SFX04,
	SfxImpacts = SFX05,
	SfxExplosions = SFX06,
	SfxObjects = SFX07,
	SfxDoors = SFX08,
	SfxAmbience = SFX09,
	SfxElevator = SFX10,

	UISFX_1 = SFX01,
	UISFX_2 = SFX02,
	UISFX_3 = SFX03,
	SFX_1 = SFX02,
	SFX_2 = SFX03,
	SFX_3 = SFX04,
	SFX_4 = SFX05,
	SFX_5 = SFX06,
	SFX_6 = SFX07,
	SFX_7 = SFX08,
	SFX_8 = SFX09,
	SFX_9 = SFX10,

	Voice01 = 100,
	Voice02 = 101,
	Voice03 = 102,

	VoiceCharacter = Voice01,
	VoiceRadio = Voice02,
	VoiceNarrator = Voice03,

	Music01 = 200,
	Music02 = 201,
	Music03 = 202,

	MusicEffects = Music01,
	MusicStingers = Music02,
	MusicAmbience = Music03,

	Music_1 = Music01,
	Music_2 = Music02,
	Music_3 = Music03
}
