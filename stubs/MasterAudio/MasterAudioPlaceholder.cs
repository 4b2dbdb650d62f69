// Stand-in for MasterAudio (DarkTonic.MasterAudio): the game imports the namespace and uses nothing from it.
namespace DarkTonic.MasterAudio
{
	/// <summary>Makes the namespace exist.</summary>
	public static class MasterAudioPlaceholder
	{
	}
}
