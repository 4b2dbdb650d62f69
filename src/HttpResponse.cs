using System.Collections;

/// <summary>
/// The outcome of one HttpRequest. success is true for a 2xx answer; status and error carry the
/// server's status word and message (or the transport failure); data.properties holds the
/// "data" object of the server's JSON reply, null when the reply had none.
/// </summary>
public class HttpResponse
{
	/// <summary>
	/// The parsed payload of a reply.
	/// </summary>
	public class ResponseData
	{
		public DMHashtable properties;
	}

	public bool success;

	/// <summary>
	/// True once the reply has arrived (or the request was refused without being sent).
	/// </summary>
	public bool complete;

	/// <summary>
	/// True when networking was disabled and the request was never sent.
	/// </summary>
	public bool disabled;

	public string status;
	public string error;
	public HttpRequest request;
	public ResponseData data = new ResponseData();

	/// <summary>
	/// Reads the server's JSON reply, { "status": word, "error": message, "data": { ... } }.
	/// A body that is not such an object leaves status, error and data as they are.
	/// </summary>
	public void ParseBody(string body)
	{
		Hashtable reply = DMMiniJSON.jsonDecode(body) as Hashtable;
		if (reply == null)
		{
			return;
		}

		if (reply["status"] is string)
		{
			status = (string)reply["status"];
		}
		if (reply["error"] is string)
		{
			error = (string)reply["error"];
		}
		if (reply["data"] is Hashtable)
		{
			data.properties = new DMHashtable((Hashtable)reply["data"]);
		}
	}
}
