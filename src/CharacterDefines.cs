/// <summary>
/// Names for character values used by code outside the character states.
/// </summary>
public static class CharacterDefines
{
	/// <summary>
	/// Jump kinds by how the camera follows them.
	/// </summary>
	public static class JumpType
	{
		/// <summary>
		/// The jump in place, whose height the camera does not follow.
		/// </summary>
		public const CSJump.JumpTypes VARIABLEHEIGHT = CSJump.JumpTypes.Vertical;
	}
}
