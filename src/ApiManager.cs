using System.Collections;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// A client of the game's own web API. Every request is signed with the application's secret key
/// and salt: X-Signature is CalculateSignature(method + resource + body), where resource is the
/// path, id and query after the host. The subclass opens the session and adds its headers.
/// Signed in (authenticated) means the service has told us who we are (userId).
/// </summary>
public class ApiManager<T> : SingletonHttpConnection<T> where T : MonoBehaviour
{
	public string applicationName = string.Empty;

	/// <summary>
	/// "0" takes the build's version at start-up.
	/// </summary>
	public string version = "0";

	public string secretKey = string.Empty;
	public string salt = string.Empty;

	public string userId { get; protected set; }

	public bool authenticated
	{
		get { return !string.IsNullOrEmpty(userId); }
	}

	/// <summary>
	/// The client is needed in every scene.
	/// </summary>
	protected override bool persistent
	{
		get { return true; }
	}

	/// <summary>
	/// Lower-case hex of HMAC-SHA256 over data + salt, keyed with the secret key.
	/// </summary>
	public string CalculateSignature(string data)
	{
		using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secretKey ?? string.Empty)))
		{
			byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes((data ?? string.Empty) + (salt ?? string.Empty)));
			StringBuilder hex = new StringBuilder(hash.Length * 2);
			foreach (byte b in hash)
			{
				hex.Append(b.ToString("x2"));
			}
			return hex.ToString();
		}
	}

	protected override void SetRequestHeaders(HttpRequest request, string path, Hashtable headers)
	{
		base.SetRequestHeaders(request, path, headers);

		headers["X-Application"] = applicationName;
		headers["X-Version"] = version;
		string body = request.body != null ? Encoding.UTF8.GetString(request.body) : string.Empty;
		headers["X-Signature"] = CalculateSignature(request.method + request.resource + body);
	}
}
