using System.Collections;
using UnityEngine;

/// <summary>
/// One call made through a SingletonHttpConnection. The connection sends its requests one at a
/// time, in the order they were made; the headers are set just before a request goes out, so a
/// request queued behind a new session carries that session.
/// </summary>
public class HttpRequest
{
	/// <summary>
	/// GET, POST, PUT or DELETE.
	/// </summary>
	public string method;

	/// <summary>
	/// The service path the caller named, e.g. "leaderboards/player".
	/// </summary>
	public string path;

	/// <summary>
	/// Path, id and query as sent after the host, e.g. "game_states/1" or "rival?guid=x".
	/// </summary>
	public string resource;

	public string url;
	public byte[] body;
	public HttpResponseDelegate callback;
	public HttpResponse response;

	/// <summary>
	/// The transfer while the request is on the wire.
	/// </summary>
	public WWW www;

	public HttpRequest(string method, string path, string resource, byte[] body, HttpResponseDelegate callback)
	{
		this.method = method;
		this.path = path;
		this.resource = resource;
		this.body = body;
		this.callback = callback;
	}
}
