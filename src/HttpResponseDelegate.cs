/// <summary>
/// Called with the outcome of one backend or analytics call.
/// </summary>
public delegate void HttpResponseDelegate(HttpResponse response);
