using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// A singleton client of one web service at protocol://host/. Requests go out one at a time, in
/// the order they were made; each one's headers are set (SetRequestHeaders) just before it is
/// sent, and OnRequestComplete receives its response. Subclasses pass responses on to the
/// request callbacks. PUT and DELETE go out as POST with an X-HTTP-Method-Override header, as WWW
/// only sends GET and POST.
/// While networking is enabled and the service has not answered, the connection pings it every
/// RECONNECT_INTERVAL seconds; online is true once any reply has come back, false after a request
/// could not reach the host.
/// </summary>
public class SingletonHttpConnection<T> : SingletonMonoBehaviour<T> where T : MonoBehaviour
{
	public string protocol = "http";

	/// <summary>
	/// Host name and port, e.g. "127.0.0.1:8080".
	/// </summary>
	public string host = string.Empty;

	public bool verbose;

	/// <summary>
	/// Seconds between pings while the service has not been reached.
	/// </summary>
	private const float RECONNECT_INTERVAL = 10.0f;

	/// <summary>
	/// The path asked to check that the service answers.
	/// </summary>
	private const string PING_PATH = "ping";

	public event Action connectedHandler;
	public event Action disconnectedHandler;

	private bool mEnableNetworking;
	private bool mOnline;
	private float mNextConnectionCheck;
	private readonly Queue<HttpRequest> mQueue = new Queue<HttpRequest>();
	private HttpRequest mCurrent;

	/// <summary>
	/// Requests made while this is false are answered at once with a disabled response and never
	/// sent. Turning it on starts the connection check; turning it off takes the connection
	/// offline.
	/// </summary>
	public bool enableNetworking
	{
		get { return mEnableNetworking; }
		set
		{
			if (mEnableNetworking == value)
			{
				return;
			}
			mEnableNetworking = value;
			if (value)
			{
				mNextConnectionCheck = 0.0f;
				CheckConnection();
			}
			else
			{
				SetOnline(false);
			}
		}
	}

	public bool online
	{
		get { return mOnline; }
	}

	public void Log(string message)
	{
		if (verbose)
		{
			Debug.Log(typeof(T).Name + ": " + message);
		}
	}

	public HttpRequest Get(string path, HttpResponseDelegate callback)
	{
		return Send("GET", path, null, null, null, callback);
	}

	public HttpRequest Get(string path, string id, HttpResponseDelegate callback)
	{
		return Send("GET", path, id, null, null, callback);
	}

	public HttpRequest Get(string path, DMHashtable parameters, HttpResponseDelegate callback)
	{
		return Send("GET", path, null, parameters, null, callback);
	}

	public HttpRequest Get(string path, string id, DMHashtable parameters, HttpResponseDelegate callback)
	{
		return Send("GET", path, id, parameters, null, callback);
	}

	public HttpRequest Post(string path, DMHashtable data, HttpResponseDelegate callback)
	{
		return Send("POST", path, null, null, Encode(data), callback);
	}

	public HttpRequest Post(string path, string data, HttpResponseDelegate callback)
	{
		return Send("POST", path, null, null, Encoding.UTF8.GetBytes(data ?? string.Empty), callback);
	}

	public HttpRequest Post(string path, byte[] bytes, HttpResponseDelegate callback)
	{
		return Send("POST", path, null, null, bytes ?? new byte[0], callback);
	}

	public HttpRequest Put(string path, string id, DMHashtable data, HttpResponseDelegate callback)
	{
		return Send("PUT", path, id, null, Encode(data), callback);
	}

	public HttpRequest Delete(string path, string id, HttpResponseDelegate callback)
	{
		return Send("DELETE", path, id, null, null, callback);
	}

	public HttpRequest Delete(string path, string id, DMHashtable parameters, HttpResponseDelegate callback)
	{
		return Send("DELETE", path, id, parameters, null, callback);
	}

	/// <summary>
	/// Queues a request (again, for a retry: its old response is dropped) and sends it when the
	/// requests before it are done. With networking disabled it completes at once.
	/// </summary>
	public void SendRequestInternal(HttpRequest request)
	{
		request.response = null;
		if (!mEnableNetworking)
		{
			HttpResponse response = BuildErrorResponse("Networking is disabled");
			response.disabled = true;
			response.request = request;
			request.response = response;
			OnRequestComplete(response);
			return;
		}

		mQueue.Enqueue(request);
		SendNext();
	}

	/// <summary>
	/// A failed, complete response that was never sent, for callers refused before sending.
	/// </summary>
	public HttpResponse BuildErrorResponse(string error)
	{
		HttpResponse response = new HttpResponse();
		response.success = false;
		response.complete = true;
		response.error = error;
		return response;
	}

	protected virtual void SetRequestHeaders(HttpRequest request, string path, Hashtable headers)
	{
		if (request.body != null)
		{
			headers["Content-Type"] = "application/json";
		}
	}

	/// <summary>
	/// Every response passes here, the connection's own pings included. A reply from the host
	/// (whatever its status) means online; a request that could not reach it means offline.
	/// </summary>
	protected virtual void OnRequestComplete(HttpResponse response)
	{
		if (!response.disabled)
		{
			SetOnline(response.status != null || response.success);
		}
		Log(string.Format("{0} {1}: {2} {3}", response.request != null ? response.request.method : "?", response.request != null ? response.request.path : "?", response.success ? "ok" : "failed", response.status ?? response.error));
	}

	/// <summary>
	/// Raises connectedHandler or disconnectedHandler for the new state.
	/// </summary>
	protected virtual void OnConnectionStatusUpdated()
	{
		Log(mOnline ? "Online" : "Offline");
		Action handler = mOnline ? connectedHandler : disconnectedHandler;
		if (handler != null)
		{
			handler();
		}
	}

	private void SetOnline(bool value)
	{
		if (mOnline != value)
		{
			mOnline = value;
			OnConnectionStatusUpdated();
		}
		if (!value)
		{
			mNextConnectionCheck = Time.realtimeSinceStartup + RECONNECT_INTERVAL;
		}
	}

	private void CheckConnection()
	{
		if (mEnableNetworking && !mOnline && mCurrent == null && mQueue.Count == 0 && Time.realtimeSinceStartup >= mNextConnectionCheck)
		{
			mNextConnectionCheck = Time.realtimeSinceStartup + RECONNECT_INTERVAL;
			Send("GET", PING_PATH, null, null, null, null);
		}
	}

	private HttpRequest Send(string method, string path, string id, DMHashtable parameters, byte[] body, HttpResponseDelegate callback)
	{
		StringBuilder resource = new StringBuilder(path);
		if (!string.IsNullOrEmpty(id))
		{
			resource.Append('/').Append(Uri.EscapeDataString(id));
		}
		if (parameters != null && parameters.Count > 0)
		{
			// Sorted so that the same parameters always make the same address.
			List<string> keys = new List<string>();
			foreach (object key in parameters.Keys)
			{
				keys.Add(key.ToString());
			}
			keys.Sort(StringComparer.Ordinal);
			char separator = '?';
			foreach (string key in keys)
			{
				object value = parameters[key];
				string text = value is IDictionary || (value is IEnumerable && !(value is string)) ? DMMiniJSON.jsonEncode(value, false) : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
				resource.Append(separator).Append(Uri.EscapeDataString(key)).Append('=').Append(Uri.EscapeDataString(text ?? string.Empty));
				separator = '&';
			}
		}

		HttpRequest request = new HttpRequest(method, path, resource.ToString(), body, callback);
		SendRequestInternal(request);
		return request;
	}

	private static byte[] Encode(DMHashtable data)
	{
		return Encoding.UTF8.GetBytes(DMMiniJSON.jsonEncode(data ?? new DMHashtable(), false));
	}

	private void SendNext()
	{
		if (mCurrent != null || mQueue.Count == 0)
		{
			return;
		}

		HttpRequest request = mQueue.Dequeue();
		Hashtable headers = new Hashtable();
		SetRequestHeaders(request, request.path, headers);

		byte[] postData = request.body;
		if (request.method != "GET")
		{
			if (postData == null)
			{
				postData = new byte[0];
			}
			if (request.method != "POST")
			{
				headers["X-HTTP-Method-Override"] = request.method;
			}
		}

		request.url = protocol + "://" + host + "/" + request.resource;
		request.www = new WWW(request.url, postData, headers);
		mCurrent = request;
	}

	protected virtual void Update()
	{
		if (mCurrent != null && mCurrent.www.isDone)
		{
			HttpRequest request = mCurrent;
			mCurrent = null;

			HttpResponse response = new HttpResponse();
			response.request = request;
			response.complete = true;
			response.success = request.www.error == null;
			// An answer carries its status line; a request that never reached the host does not.
			bool answered = request.www.responseHeaders.ContainsKey("STATUS");
			if (answered)
			{
				response.ParseBody(request.www.text);
				if (response.status == null)
				{
					response.status = response.success ? "ok" : "error";
				}
			}
			if (!response.success && response.error == null)
			{
				response.error = request.www.error;
			}
			request.www.Dispose();
			request.www = null;
			request.response = response;

			OnRequestComplete(response);
			SendNext();
		}

		CheckConnection();
	}

	protected override void OnDestroy()
	{
		if (mCurrent != null && mCurrent.www != null)
		{
			mCurrent.www.Dispose();
		}
		mCurrent = null;
		mQueue.Clear();
		base.OnDestroy();
	}
}
