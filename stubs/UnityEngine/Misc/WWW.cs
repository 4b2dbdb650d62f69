// Stand-in for Unity's WWW (UnityEngine): file:// URLs are read from disk; http(s) URLs on this machine
// (127.0.0.1, localhost) are fetched in the background; any other host fails with "network unreachable",
// no request sent. Coroutines wait on it through isDone. Frames here run faster than a device's, so a request
// to this machine is answered by the frame after it was sent, as a local round trip is on a device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		// No proxy: only this machine is ever asked.
		private static readonly HttpClient sClient = new HttpClient(new HttpClientHandler { UseProxy = false });

		private readonly string mUrl;
		private readonly CancellationTokenSource mCancel = new CancellationTokenSource();
		private volatile bool mDone;
		private string mError;
		private byte[] mBytes = new byte[0];
		private Dictionary<string, string> mHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private AssetBundle mAssetBundle;
		private bool mAssetBundleMade;
		private Task mSending;
		private int mSentFrame;

		// A GET request.
		public WWW(string url)
			: this(url, null, null)
		{
		}

		// A POST of postData (a GET when postData is null).
		public WWW(string url, byte[] postData)
			: this(url, postData, null)
		{
		}

		// A POST of postData with the given request headers (a GET when postData is null).
		public WWW(string url, byte[] postData, Hashtable headers)
		{
			mUrl = url;
			Uri uri;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
			{
				Finish("malformed URL: " + url);
			}
			else if (uri.IsFile)
			{
				ReadFile(uri.LocalPath);
			}
			else if ((uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps) && uri.IsLoopback)
			{
				HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, uri);
				if (postData != null)
				{
					request.Content = new ByteArrayContent(postData);
				}
				if (headers != null)
				{
					foreach (DictionaryEntry header in headers)
					{
						AddHeader(request, header.Key.ToString(), header.Value != null ? header.Value.ToString() : string.Empty);
					}
				}
				mSentFrame = Time.frameCount;
				mSending = Task.Run(() => Send(request));
			}
			else
			{
				Finish("network unreachable");
			}
		}

		// Caching is not kept: the URL is loaded as a new WWW.
		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			return new WWW(url);
		}

		public string url
		{
			get { return mUrl; }
		}

		public bool isDone
		{
			get
			{
				if (!mDone && mSending != null && Time.frameCount > mSentFrame)
				{
					mSending.Wait(TimeSpan.FromSeconds(10));
				}
				return mDone;
			}
		}

		public float progress
		{
			get { return mDone ? 1f : 0f; }
		}

		// Null on success; otherwise why it failed (for an HTTP status that is not a success: "404 Not Found").
		public string error
		{
			get { return mDone ? mError : null; }
		}

		// The response body (also of an HTTP error); empty until done.
		public byte[] bytes
		{
			get { return mDone ? mBytes : new byte[0]; }
		}

		public string text
		{
			get { return new UTF8Encoding(false).GetString(bytes).TrimStart('\uFEFF'); }
		}

		// Response headers, any letter case; "STATUS" holds the status line, e.g. "HTTP/1.1 200 OK".
		public Dictionary<string, string> responseHeaders
		{
			get { return mDone ? mHeaders : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); }
		}

		// For a file:// URL, the asset bundle at that path (AssetBundle.CreateFromFile); otherwise null.
		public AssetBundle assetBundle
		{
			get
			{
				if (!mAssetBundleMade && mDone && mError == null)
				{
					mAssetBundleMade = true;
					Uri uri = new Uri(mUrl);
					mAssetBundle = uri.IsFile ? AssetBundle.CreateFromFile(uri.LocalPath) : null;
				}
				return mAssetBundle;
			}
		}

		// Abandons a request still running.
		public void Dispose()
		{
			mCancel.Cancel();
		}

		private void ReadFile(string path)
		{
			if (Directory.Exists(path))
			{
				// A folder stands for an asset bundle file (see AssetBundle); it has no bytes of its own.
				Finish(null);
			}
			else if (File.Exists(path))
			{
				mBytes = File.ReadAllBytes(path);
				Finish(null);
			}
			else
			{
				Finish("cannot read file: " + path);
			}
		}

		private async Task Send(HttpRequestMessage request)
		{
			string failure = null;
			try
			{
				using (HttpResponseMessage response = await sClient.SendAsync(request, mCancel.Token))
				{
					mBytes = await response.Content.ReadAsByteArrayAsync();
					Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					foreach (KeyValuePair<string, IEnumerable<string>> header in response.Headers)
					{
						headers[header.Key] = string.Join(", ", header.Value);
					}
					foreach (KeyValuePair<string, IEnumerable<string>> header in response.Content.Headers)
					{
						headers[header.Key] = string.Join(", ", header.Value);
					}
					string status = (int)response.StatusCode + " " + response.ReasonPhrase;
					headers["STATUS"] = "HTTP/" + response.Version + " " + status;
					mHeaders = headers;
					if (!response.IsSuccessStatusCode)
					{
						failure = status;
					}
				}
			}
			catch (Exception e)
			{
				failure = e.Message;
			}
			finally
			{
				request.Dispose();
			}
			Finish(failure);
		}

		private void Finish(string failure)
		{
			mError = failure;
			mDone = true;
		}

		private static void AddHeader(HttpRequestMessage request, string name, string value)
		{
			if (!request.Headers.TryAddWithoutValidation(name, value) && request.Content != null)
			{
				request.Content.Headers.Remove(name);
				request.Content.Headers.TryAddWithoutValidation(name, value);
			}
		}
	}
}
