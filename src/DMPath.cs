using System.Text;

/// <summary>
/// Path helpers for engine paths, which always use '/'.
/// </summary>
public static class DMPath
{
	/// <summary>
	/// Joins the parts with single '/' separators; empty parts are skipped.
	/// </summary>
	public static string Combine(params string[] parts)
	{
		StringBuilder path = new StringBuilder();
		foreach (string part in parts)
		{
			if (string.IsNullOrEmpty(part))
			{
				continue;
			}
			string piece = part.Replace('\\', '/');
			if (path.Length > 0)
			{
				if (path[path.Length - 1] != '/')
				{
					path.Append('/');
				}
				piece = piece.TrimStart('/');
			}
			path.Append(piece);
		}
		return path.ToString();
	}
}
