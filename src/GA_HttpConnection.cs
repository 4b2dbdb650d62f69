using UnityEngine;
using System.Collections;


/// <summary>Class used to Store Connectivity API data</summary>
public class GA_HttpConnection : SingletonHttpConnection<GA_HttpConnection>
{	
    #region Variables	
	
	protected override bool persistent{get{return true;}}
	protected Hashtable mCachedHeaders;
	
	
	#endregion // Variables
    #region Constructor	
    #endregion // Constructor

    #region Server API

    /// <summary>Posts statistics to the GameAnalytics servers</summary>
	/// <param name="url">Server API URL</param>
	/// <param name="data">JSON to be posted</param>
	/// <param name="headers">Hashtable containing HTTP headers</param>
	/// <returns>HTTP request</returns>
	public HttpRequest PostAnalytics(string url, byte[] data, Hashtable headers)
	{
		// Held until the next header setup consumes them.
		mCachedHeaders = headers;
		url = url.Substring(protocol.Length + 3 + host.Length + 1);		
		return Post(url, data, OnResponse);
	}

    #endregion // Server API

    #region HttpConnection

    /// <summary>Sets the headers for a HttpRequest</summary>
	/// <param name="request">Request which headers will be set</param>
	/// <param name="path">URL path to call</param>
	/// <param name="headers">Headers already assigned</param>
    protected override void SetRequestHeaders(HttpRequest request, string path, Hashtable headers)
	{        
        if(mCachedHeaders != null)
        {
            foreach (var key in mCachedHeaders.Keys)
            {				              
                // Hashtable.Add throws if a header with this key is already assigned.
                headers.Add(key, mCachedHeaders[key]);
            }
            // Cleared so these headers apply to one request only.
            mCachedHeaders = null;
        }		
	}


	#endregion // HttpConnection

    #region Req

    /// <summary>Initializes the GA_HttpConnection instance</summary>
    public void Init()
    {	
        protocol = "http";
        host = Configuration.Instance.InitialState.AnalyticsConfig.ServiceHost;
    }  
	
	/// <summary>Starts this instance and enables networking</summary>
	public void OnStart()
	{			
		Log("Starting...");
		enableNetworking = true;
	}

    #endregion // Req

    #region Res	

	/// <summary>Handles HTTP Response.</summary>
	/// <param name="response">HTTP Response</param>
	void OnResponse(HttpResponse response)
	{
	}

    #endregion // Res	
}
