// Stand-in plumbing for the backend and analytics stand-ins: an HTTP listener on 127.0.0.1 that answers JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Server
{
	/// <summary>
	/// Listens on http://127.0.0.1:Port/ and hands each request to Handle on a worker thread.
	/// Only this machine can reach it.
	/// </summary>
	public abstract class LocalHttpServer : IDisposable
	{
		private HttpListener mListener;
		private Task mLoop;

		public int Port { get; private set; }

		/// <summary>
		/// "127.0.0.1:Port", the form the game's host settings take.
		/// </summary>
		public string Host
		{
			get { return "127.0.0.1:" + Port; }
		}

		/// <summary>
		/// Starts listening on port; 0 takes a free one (see Port).
		/// </summary>
		public void Start(int port)
		{
			for (int attempt = 0; ; attempt++)
			{
				int chosen = port != 0 ? port : FreePort();
				HttpListener listener = new HttpListener();
				listener.Prefixes.Add("http://127.0.0.1:" + chosen + "/");
				try
				{
					listener.Start();
				}
				catch (HttpListenerException)
				{
					listener.Close();
					// A free port can be taken between choosing and binding it: choose again.
					if (port != 0 || attempt >= 5)
					{
						throw;
					}
					continue;
				}
				mListener = listener;
				Port = chosen;
				break;
			}
			mLoop = Task.Run(Listen);
		}

		public void Stop()
		{
			if (mListener != null)
			{
				mListener.Close();
				mListener = null;
				try
				{
					mLoop.Wait(TimeSpan.FromSeconds(5));
				}
				catch (AggregateException)
				{
				}
			}
		}

		public void Dispose()
		{
			Stop();
		}

		private static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		private async Task Listen()
		{
			HttpListener listener = mListener;
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception)
				{
					break;
				}
				_ = Task.Run(() => Serve(context));
			}
		}

		private void Serve(HttpListenerContext context)
		{
			try
			{
				string body;
				using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
				{
					body = reader.ReadToEnd();
				}
				Handle(context, body);
			}
			catch (Exception e)
			{
				Reply(context, 500, "error", e.Message, null);
			}
		}

		/// <summary>
		/// Answers one request; body is the request body as text.
		/// </summary>
		protected abstract void Handle(HttpListenerContext context, string body);

		/// <summary>
		/// Answers { "status": status, "error": error, "data": data } (error and data left out when
		/// null).
		/// </summary>
		protected static void Reply(HttpListenerContext context, int code, string status, string error, Dictionary<string, object> data)
		{
			Dictionary<string, object> reply = new Dictionary<string, object>();
			reply["status"] = status;
			if (error != null)
			{
				reply["error"] = error;
			}
			if (data != null)
			{
				reply["data"] = data;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(reply));
			try
			{
				context.Response.StatusCode = code;
				context.Response.ContentType = "application/json";
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
			catch (Exception)
			{
				// The client has gone.
			}
		}
	}
}
