/// <summary>
/// How Attachments keeps an attached object's rotation: LocalSpace follows the parent,
/// WorldSpaceRotation holds the offset in world space, ScreenSpaceRotation holds it relative to the
/// live camera.
/// </summary>
public enum AttachmentTypes
{
	LocalSpace,
	WorldSpaceRotation,
	ScreenSpaceRotation
}
