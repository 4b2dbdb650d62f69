/*
 * Adds session-based login, per-path service availability tracking and the game's server calls for
 * identity, account linking, friends, saved game state and leaderboards to the shared API manager
 * base. A session is opened by posting a platform ticket to "sessions". The returned callsign and
 * token are then added as request headers for as long as the session stays authenticated. Each
 * public call first runs ValidateAuthenticated, then sends a request whose internal handler
 * updates local state and finally passes the response on to the caller's callback, which is stored
 * as a redirect keyed by the request. Responses reaching OnRequestComplete also update
 * availability, and an unauthorized failure can expire the session and resend the request, limited
 * by a time cooldown.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using DarkMatter;

public class CounterSpyApiManager : ApiManager<CounterSpyApiManager>
{
    private const int DEFAULT_SCORES_PER_PAGE = 11;

    /// <summary>
    /// Realtime of the last session attempt; together with sessionAuthCooldown it decides whether a
    /// new attempt is allowed. Zero means no attempt is recorded yet, and Awake backdates it.
    /// </summary>
    private float sessionAuthAttemptedAt = 0.0f;
    private const float DEFAULT_ATTEMPT_TIME = 0.0f;
    private float sessionAuthCooldown = 30.0f; // seconds to wait between auth attempts

    private string sessionToken;
    private string sessionCallsign;
    private bool sessionAuthenticated;

    private const int API_TICKET_VERSION = 1; // matching version on api server
    
    /// <summary>
    /// Second-stage callbacks keyed by the request instance. Redirect adds them, and HandleRedirect
    /// or RemoveRedirect removes them once the response is consumed.
    /// </summary>
    private Dictionary<HttpRequest, HttpResponseDelegate> _callbackRedirects = new Dictionary<HttpRequest, HttpResponseDelegate>();
    
    /// <summary>
    /// Last known availability for each request path; a path with no entry counts as available.
    /// </summary>
    private Dictionary<string, bool> serviceAvailability = new Dictionary<string, bool>();
    /// <summary>
    /// Paths whose responses never touch availability, matched by exact path; filled from
    /// ignoreServices in Awake.
    /// </summary>
    private HashSet<string> serviceAvailabilityIgnore = new HashSet<string>();
    private string[] ignoreServices = new string[]
    {
        "rival", "cumulative_scores",
    };

    public bool verified { get; protected set; }
    public string username { get; protected set; }
    public string verificationCode { get; protected set; }

    public string downloadedGameStateJson { get; protected set; }
    public string downloadedGameStateHash { get; set; }
    public string uploadedGameStateReceipt { get; set; }

    /// <summary>
    /// Prefers the social platform's local name, then the uppercase-formatted username, then an
    /// empty string, so the result is never null.
    /// </summary>
    public string displayName
    {
        get
        {
            string name = SocialManager.instance.localName;
            
            if (string.IsNullOrEmpty(name))
            {
                name = string.IsNullOrEmpty(username) ? string.Empty : CallsignFormatter.Format(username, CallsignFormat.UpperCase);
            }

            return name;
        }
    }

    public string localAgentName
    {
        get
        {
            string username = this.username;
            
            if (!string.IsNullOrEmpty(username))
            {
                // The AGENT_NAME entry receives the uppercase callsign as its "callsign" argument;
                // with no username the fixed UNKNOWN_AGENT_NAME entry is used instead.
                Hashtable arguments = new Hashtable();
                arguments.Add("callsign", CallsignFormatter.Format(username, CallsignFormat.UpperCase));
                return StringTable.GetEntry("AGENT_NAME", arguments);
            }

            return StringTable.GetEntry("UNKNOWN_AGENT_NAME");
        }
    }

    public bool serviceAvailable { get; protected set; }

    public void ClearDownloadedSavegame()
    {
        downloadedGameStateJson = null;
    }

    /// <summary>
    /// Matches by prefix: "leaderboards" covers "leaderboards", "leaderboards/player" and
    /// "leaderboards/friends", and is false if any of those was last recorded as down. With no
    /// matching entries, or an empty map, the result is true.
    /// </summary>
    public bool IsServiceAvailable(string service)
    {
        bool available = true;
        foreach (string key in serviceAvailability.Keys)
        {
            if (key.StartsWith(service) && !serviceAvailability[key]) { available = false; }
        }
        return available;
    }
    
    protected override void Awake()
    {
        base.Awake();
        
        // Only perform the additional logic when the object is enabled
        // (this allows us to optionally hide the object in the inspector - useful for debugging)
        if (gameObject.activeSelf)
        {
            // Fields still at their empty or "0" defaults are filled from configuration or the
            // build version; values already set are kept.
            if (applicationName == string.Empty) { applicationName = Configuration.Instance.InitialState.ProductName; }
            if (host == string.Empty) { host = Configuration.Instance.InitialState.ApiUrl; }
            if (version == "0") { version = DMPlayerSettings.GetBuildVersion(); }
            if (secretKey == string.Empty) { secretKey = Configuration.Instance.InitialState.ApiKey; }
            if (salt == string.Empty) { salt = Configuration.Instance.InitialState.ApiSalt; }
            // Backdating the attempt time lets the first session activation go through without
            // waiting out the cooldown.
            if (sessionAuthAttemptedAt == 0.0f) { ResetAuthCooldown(); }

            enableNetworking = true;
            serviceAvailable = true;
            foreach (string service in ignoreServices) { serviceAvailabilityIgnore.Add(service); }

            verbose = true;
            Log("Awake");
        }
    }

    private void ResetAuthCooldown()
    {
        // clear the current attempt time
        sessionAuthAttemptedAt = Time.realtimeSinceStartup - (2.0f * sessionAuthCooldown);
    }

    protected override void OnConnectionStatusUpdated()
    {
        base.OnConnectionStatusUpdated();
        
        if (online)
        {
            // Invoke looks the method up by name after two seconds, so renaming CheckAuthenticated
            // breaks this without a compile error.
            Invoke("CheckAuthenticated", 2.0f);
        }
    }

    void CheckAuthenticated()
    {
        if (!sessionAuthenticated) { ActivateSession(); }
    }
    
    protected override void OnRequestComplete(HttpResponse response)
    {
        base.OnRequestComplete(response);
        UpdateServiceAvailability(response);

        // A retry needs all of these: a failed response tied to a request, a session that was
        // authenticated, "unauthorized" in the status, and no session attempt within the cooldown.
        // Because of the cooldown, repeated unauthorized replies start at most one session attempt
        // per window; the others reach the callback unchanged.
        if (!response.success && response.request != null && sessionAuthenticated && AuthenticationFailed(response) && !AuthenticationOnCooldown())
        {
            // Clearing sessionAuthenticated first is what lets ValidateAuthenticated start a fresh
            // session instead of replying "Can't authenticate".
            ExpireSession();
            RetryAfterReauthenticating(response.request);
        }
        else
        {
            // Otherwise hand the response to the request's own callback
            if (response.request != null && response.request.callback != null) {
                response.request.callback(response);
            }
        }
    }

    private bool AuthenticationFailed(HttpResponse response)
    {
        // Substring test, so any status containing "unauthorized" counts.
        return !string.IsNullOrEmpty(response.status) && response.status.Contains("unauthorized");
    }

    private void RetryAfterReauthenticating(HttpRequest request)
    {
        // When a new session is started, ValidateAuthenticated returns true at once, so the
        // request goes to SendRequestInternal right after the session post, not after
        // OnSessionResponse. When it returns false, the request's callback has already received an
        // error response.
        if (ValidateAuthenticated(request.callback)) { SendRequestInternal(request); }
    }

    private bool AuthenticationOnCooldown()
    {
        // Example: an attempt at 100s with a 30s cooldown is on cooldown through 130s inclusive
        // and off after that.
        return Time.realtimeSinceStartup <= sessionAuthAttemptedAt + sessionAuthCooldown;
    }

    private void UpdateServiceAvailability(HttpResponse response)
    {
        if (response.request == null || serviceAvailabilityIgnore.Contains(response.request.path)) { return; }

        // Set current availability
        bool available = true;
        // Only a failure whose status is exactly "service_unavailable" marks the path down. A
        // success or any other error marks it up again.
        if (!response.success && response.status != null && response.status.Equals("service_unavailable")) { available = false; }

        bool currentValue;
        // A path seen for the first time is treated as previously available, so a first available
        // response logs nothing.
        if (!serviceAvailability.TryGetValue(response.request.path, out currentValue)) { currentValue = true; }
        if (currentValue != available) { Log(string.Format("Availability changed: {0} -> {1}", response.request.path, available)); }

        // Update combined availability
        currentValue = serviceAvailable;
        serviceAvailability[response.request.path] = available;
        serviceAvailable = true;
        // The combined flag is an AND over all paths: one down path keeps serviceAvailable false
        // until a later response for that path is not "service_unavailable".
        foreach (bool current in serviceAvailability.Values) { if (!current) { serviceAvailable = false; } }
        if (currentValue != serviceAvailable) { Log(string.Format("Combined Availabilty: {0}", serviceAvailable)); }
    }

    // Overloads of the base API manager methods that register a redirect callback
    protected HttpRequest Redirect(HttpRequest request, HttpResponseDelegate redirect)
    {
        // A request that has already finished gets its redirect invoked at once rather than
        // stored, since no later completion would consume the entry.
        if (redirect != null)
        {
            if (request.response == null || !request.response.complete)
            {
                // Assigning through the indexer replaces any earlier redirect for the same
                // request.
                _callbackRedirects[request] = redirect;
            }
            else
            {
                redirect(request.response);
            }
        }
        return request;
    }

    /// <summary>
    /// Takes the redirect out without invoking it and returns it, or null when none was registered.
    /// </summary>
    protected HttpResponseDelegate RemoveRedirect(HttpResponse response)
    {
        if (_callbackRedirects.ContainsKey(response.request))
        {
            HttpResponseDelegate callback = _callbackRedirects[response.request];
            _callbackRedirects.Remove(response.request);
            return callback;
        }
        
        return null;
    }

    /// <summary>
    /// Handlers call this last, after their own state updates, so the caller's callback already
    /// sees fields such as downloadedGameStateJson. The entry is invoked before it is removed.
    /// </summary>
    protected void HandleRedirect(HttpResponse response)
    {
        if (_callbackRedirects.ContainsKey(response.request))
        {
            _callbackRedirects[response.request](response);
            _callbackRedirects.Remove(response.request);
        }
    }
    
    protected bool ValidateAuthenticated(HttpResponseDelegate callback) { return ValidateAuthenticated(callback, true); }

    /// <summary>
    /// Returns true when the caller should send its request. validation holds the caller's argument
    /// check and is only consulted when authenticated; false then yields an "Invalid arguments"
    /// error response.
    /// </summary>
    protected bool ValidateAuthenticated(HttpResponseDelegate callback, bool validation)
    {
        if (authenticated)
        {
            if (validation) { return true; }
            else
            {
                if (callback != null) { callback(BuildErrorResponse("Invalid arguments passed into API call!")); }
            }
        }
        else
        {
            // Starting a session counts as success, so the caller sends immediately. If the
            // session is already marked authenticated or an attempt fell within the cooldown, the
            // callback gets "Can't authenticate" instead.
            if (!sessionAuthenticated && !AuthenticationOnCooldown()) { ActivateSession(); return true; }
            else
            {
                if (callback != null) { callback(BuildErrorResponse("Can't authenticate")); }
            }
        }

        return false;
    }

    protected override void SetRequestHeaders(HttpRequest request, string path, Hashtable headers)
    {
        base.SetRequestHeaders(request, path, headers);

        // The device id is sent on every request, the social ids only when non-empty, and the
        // session pair only while sessionAuthenticated is true.
        headers["X-UDID"] = DMSystemInfo.deviceUniqueIdentifier;

        string socialIds = SocialManager.instance.CollectSocialIds();
        if (!string.IsNullOrEmpty(socialIds)) { headers["X-Social-IDs"] = socialIds; }
        
        if (sessionAuthenticated)
        {
            headers["X-Session-Callsign"] = sessionCallsign;  // callsign
            headers["X-Session-Token"] = sessionToken;
        }
    }
    
    /// <summary>
    /// These overloads send through the base methods with callback as the internal handler, then
    /// register redirect as the caller's second-stage callback.
    /// </summary>
    protected HttpRequest Get(string path, HttpResponseDelegate callback, HttpResponseDelegate redirect) {
        return Redirect(Get(path, callback), redirect);
    }
    
    protected HttpRequest Get(string path, string id, HttpResponseDelegate callback, HttpResponseDelegate redirect) {
        return Redirect(Get(path, id, callback), redirect);
    }
    
    protected HttpRequest Get(string path, DMHashtable parameters, HttpResponseDelegate callback, HttpResponseDelegate redirect) {
        return Redirect(Get(path, parameters, callback), redirect);
    }
    
    protected HttpRequest Get(string path, string id, DMHashtable parameters, HttpResponseDelegate callback, HttpResponseDelegate redirect) {
        return Redirect(Get(path, id, parameters, callback), redirect);
    }
    
    protected HttpRequest Post(string path, DMHashtable data, HttpResponseDelegate callback, HttpResponseDelegate redirect) {
        return Redirect(Post(path, data, callback), redirect);
    }
    
    protected HttpRequest Post(string path, string data, HttpResponseDelegate callback, HttpResponseDelegate redirect) {
        return Redirect(Post(path, data, callback), redirect);
    }
    
    protected HttpRequest Post(string path, byte[] bytes, HttpResponseDelegate callback, HttpResponseDelegate redirect) {
        return Redirect(Post(path, bytes, callback), redirect);
    }
    
    protected HttpRequest Put(string path, string id, DMHashtable data, HttpResponseDelegate callback, HttpResponseDelegate redirect) {
        return Redirect(Put(path, id, data, callback), redirect);
    }
    
    protected HttpRequest Delete(string path, string id, HttpResponseDelegate callback, HttpResponseDelegate redirect) {
        return Redirect(Delete(path, id, callback), redirect);
    }
    
    protected HttpRequest Delete(string path, string id, DMHashtable parameters, HttpResponseDelegate callback, HttpResponseDelegate redirect) {
        return Redirect(Delete(path, id, parameters, callback), redirect);
    }
    
    private void GatherUserDetails(HttpResponse response)
    {
        // When the properties are missing, an error is logged and the previous details stay
        // unchanged.
        if (response.data.properties != null)
        {
            userId = response.data.properties.GetString("user_id");
            username = response.data.properties.GetString("username");
            verificationCode = response.data.properties.GetString("verification_code");

            Debug.Log(string.Format("Set details: [{0}] [{1}] ", userId, username));
        }
        else
        {
            Debug.LogError("Failed to gather user details: missing response properties!");
        }
    }

    /// <summary>
    /// Leaves verificationCode as it is. userId becomes null here, while ExpireSession sets it to
    /// an empty string.
    /// </summary>
    private void ClearUserDetails()
    {
        userId = null;
        verified = false;
        username = null;
    }

    public void Identify(HttpResponseDelegate callback)
    {
        if (ValidateAuthenticated(callback)) {
            // OnIdentifyResponse handles the response first; the caller's callback receives it
            // through HandleRedirect.
            Get("identify", OnIdentifyResponse, callback);
        }
    }

    private void OnIdentifyResponse(HttpResponse response)
    {
        if (response.success) { GatherUserDetails(response); }
        else { Debug.LogError("Failed to identify user!  " + response.error); }
        HandleRedirect(response);
    }

    public void ActivateSession()
    {
        // The ticket is null when no usable identity exists, and the session post is still sent
        // with that null ticket.
        DMHashtable ticket = generatePlatformTicket();

        // Sends the known username as the callsign, or an empty string before any identity or
        // session response has set it.
        string recoveryCallsign = (username != null) ? username : string.Empty;
        
        DMHashtable parameters = new DMHashtable();
        parameters.Add("callsign", recoveryCallsign); 
        parameters.Add("ticket",   ticket);
        
        // Stamped before posting, so the cooldown counts from the attempt whatever its outcome.
        sessionAuthAttemptedAt = Time.realtimeSinceStartup;

        // No redirect is registered; only OnSessionResponse sees the result.
        Post("sessions", parameters, OnSessionResponse);
    }

    private DMHashtable generatePlatformTicket()
    {
        List<SocialManager.SocialIdentity> identities = SocialManager.instance.CollectIdentities();
        if (identities == null || identities.Count <= 0) { Debug.LogError("Unable to find social ids -- did we get called without a social service?"); return null; }

        // Takes the first identity whose UserId and Platform are both non-null; DisplayName may
        // still be null.
        if (identities.Count > 1) { Debug.LogWarning("More than one identity -- will use the first one with valid identity info"); }
        SocialManager.SocialIdentity _identity = null;
        for (int i = 0; i < identities.Count; i++)
        {
            if (identities[i].UserId != null && identities[i].Platform != null) { _identity = identities[i]; break; }
        }
        
        if (_identity == null) { Debug.LogError("Unable to find valid social identity"); return null; }

        DMHashtable ticket = new DMHashtable()
        {
            { "platform", _identity.Platform },
            { "user_id", _identity.UserId },
            { "display_name", _identity.DisplayName },
            { "auth_cred", buildPlatformCredential(_identity) },
            { "version", API_TICKET_VERSION },
        };
        return ticket;
    }

    private string buildPlatformCredential(SocialManager.SocialIdentity identity)
    {
        // Signs the platform name and user ID together with the device it is connecting from.
        return CalculateSignature(identity.Platform + identity.UserId + DMSystemInfo.deviceUniqueIdentifier);
    }
    
    public void OnSessionResponse(HttpResponse response)
    {
        if (response.success)
        {
            GatherUserDetails(response);
            
            // SetRequestHeaders starts sending the callsign and token stored here once
            // sessionAuthenticated is set below.
            sessionCallsign = response.data.properties.GetString("callsign");
            sessionToken = response.data.properties.GetString("token");
            sessionAuthenticated = true;
        }
        else
        {
            Debug.LogError("Failed to create session!");
            // A failure keeps the previous callsign and token values but stops them from being
            // sent.
            sessionAuthenticated = false;
        }
    }

    public void ExpireSession()
    {
        // The cooldown is not reset here, so another session attempt still waits for the window
        // that started at the last attempt.
        sessionAuthenticated = false;
        sessionCallsign = null;
        sessionToken = null;
        userId = string.Empty;
    }

    public void Link(string username, string code, HttpResponseDelegate callback)
    {
        if (ValidateAuthenticated(callback)) {
            DMHashtable parameters = new DMHashtable();
            parameters.Add("username", username);
            parameters.Add("code", code);
            
            Post("link", parameters, OnLinkResponse, callback);
        }
    }

    private void ResetUserDetails(HttpResponse response)
    {
        // Resetting the cooldown last lets the next ValidateAuthenticated open a new session
        // immediately, without waiting.
        ExpireSession();
        ClearUserDetails();
        ResetAuthCooldown();
    }

    private void OnLinkResponse(HttpResponse response)
    {
        if (response.success) { ResetUserDetails(response); }
        else { Debug.LogError("Failed to link user!  " + response.error); }
        HandleRedirect(response);
    }

    public void Unlink(HttpResponseDelegate callback)
    {
        if (ValidateAuthenticated(callback)) {
            Get("unlink", OnUnlinkResponse, callback);
        }
    }

    private void OnUnlinkResponse(HttpResponse response)
    {
        // A new session is started straight away, before the caller's callback runs.
        if (response.success) { ResetUserDetails(response); ActivateSession(); }
        else { Debug.LogError("Failed to unlink user!  " + response.error); }
        HandleRedirect(response);
    }

    public void PostFriends(string socialIds, HttpResponseDelegate callback)
    {
        // The argument check passes only when socialIds is non-empty.
        if (ValidateAuthenticated(callback, !string.IsNullOrEmpty(socialIds)))
        {
            DMHashtable parameters = new DMHashtable();
            parameters.SetObject("social_ids", socialIds);
            Post("friends", parameters, HandleRedirect, callback);
        }
    }

    public void PostGameState(string json, HttpResponseDelegate callback)
    {
        if (ValidateAuthenticated(callback, !string.IsNullOrEmpty(json))) { PostGameStateInternal(json, callback); }
    }
    
    private string _postingGameStateJson;
    private HttpResponseDelegate _postingGameStateCallback;

    private void PostGameStateInternal(string json, HttpResponseDelegate callback)
    {
        SharedStateModel sharedState = GameStateManager.sharedStateModel;
        // Precedence: the shared state model's hash, if the model exists (even when that hash is
        // null), otherwise the downloaded hash. A null result is sent as "". Example: model
        // present with a null hash gives "".
        string hash = downloadedGameStateHash;
        if (sharedState != null) { hash = sharedState.GameStateHash; }
        if (string.IsNullOrEmpty(hash)) { hash = string.Empty; }

        DMHashtable parameters = new DMHashtable();
        parameters.SetString("data", json);
        parameters.SetString("hash", hash);
        Post("game_states", parameters, OnGameStatePosted, callback);
    }

    private void OnGameStatePosted(HttpResponse response)
    {
        if (response.success)
        {
            // The server's hash replaces the downloaded hash. PostGameStateInternal uses it only
            // when no shared state model exists.
            downloadedGameStateHash = response.data.properties.GetString("hash");
        }
        else
        {
            Debug.LogError("Failed to post user game state!  " + response.error);
        }
        HandleRedirect(response);
    }

    public void LoadGameState(HttpResponseDelegate callback)
    {
        if (ValidateAuthenticated(callback))
        {
            Get("game_states", OnGameStateLoaded, callback);
        }
    }

    public void LoadGameState(string hash, HttpResponseDelegate callback)
    {
        if (ValidateAuthenticated(callback))
        {
            DMHashtable parameters = new DMHashtable();
            // Same endpoint as the overload above, with the caller's hash added as "current_hash".
            parameters.SetString("current_hash", hash);
            Get("game_states", parameters, OnGameStateLoaded, callback);
        }
    }
    
    private void OnGameStateLoaded(HttpResponse response)
    {
        if (response.success)
        {
            downloadedGameStateJson = response.data.properties.GetString("data");
            downloadedGameStateHash = response.data.properties.GetString("hash");
        }
        else
        {
            Debug.LogError("Failed to download user game state!  " + response.error);
        }
        HandleRedirect(response);
    }

    public void DeleteGameState(HttpResponseDelegate callback)
    {
        if (ValidateAuthenticated(callback))
        {
            // The id is fixed at "1"; the full path is built by the base Delete.
            Delete("game_states", "1", OnGameStateDeleted, callback);
        }
    }

    private void OnGameStateDeleted(HttpResponse response)
    {
        if (response.success)
        {
            downloadedGameStateJson = null;
            downloadedGameStateHash = null;
        }
        else
        {
            response.success = false;
            Debug.LogError("Failed to delete user game state!  " + response.error);
        }
        HandleRedirect(response);
    }

    public void PostAcceptedHash(string acceptedHash, HttpResponseDelegate callback)
    {
        if (ValidateAuthenticated(callback))
        {
            DMHashtable parameters = new DMHashtable();
            parameters.SetString("hash", acceptedHash);
            Post("game_states/accept_hash", parameters, HandleRedirect, callback);
        }
    }

    public void ReportScore(string leaderboardId, long score, int levelsPlayed, HttpResponseDelegate callback)
    {
        if (ValidateAuthenticated(callback))
        {
            // Upload scores to native service too
            SocialManager.instance.ReportScore(leaderboardId, score);

            DMHashtable parameters = new DMHashtable();
            parameters.SetString("guid", leaderboardId);
            parameters.SetLong("score", score);
            parameters.SetInt("levels_played", levelsPlayed);
            Post("leaderboards", parameters, HandleRedirect, callback);
        }
    }

    public void LoadScoresAroundPlayer(string leaderboardId, int perPage, HttpResponseDelegate callback)
    {
        if (ValidateAuthenticated(callback))
        {
            DMHashtable parameters = new DMHashtable();
            parameters.SetString("guid", leaderboardId);
            parameters.SetInt("window", perPage);
            Get("leaderboards/player", parameters, HandleRedirect, callback);
        }
    }

    public void LoadOverallScores(string leaderboardId, int page, int perPage, int pagesNeeded, HttpResponseDelegate callback)
    {
        if (ValidateAuthenticated(callback))
        {
            DMHashtable parameters = new DMHashtable();
            parameters.SetString("guid", leaderboardId);
            parameters.SetInt("window", perPage);
            parameters.SetInt("page", page);
            parameters.SetInt("page_count", pagesNeeded);
            Get("leaderboards", parameters, HandleRedirect, callback);
        }
    }

    public void LoadFriendScores(string leaderboardId, HttpResponseDelegate callback)
    {
        // Friend ids are collected before validation, and "social_ids" is left out when the list
        // is empty.
        string socialIds = SocialManager.instance.CollectFriendSocialIds();
        if (ValidateAuthenticated(callback))
        {
            DMHashtable parameters = new DMHashtable();
            parameters.SetString("guid", leaderboardId);
            if (!string.IsNullOrEmpty(socialIds)) { parameters.SetObject("social_ids", socialIds); }
            Post("leaderboards/friends", parameters, HandleRedirect, callback);
        }
    }

    public void GetRival(string leaderboardId, int score, HttpResponseDelegate callback)
    {
        string socialIds = SocialManager.instance.CollectFriendSocialIds();
        if (ValidateAuthenticated(callback))
        {
            DMHashtable parameters = new DMHashtable();
            parameters.SetString("guid", leaderboardId);
            parameters.SetInt("score", score);
            if (!string.IsNullOrEmpty(socialIds)) { parameters.SetObject("social_ids", socialIds); }
            // The "rival" path is in the ignore list, so its responses never change availability.
            Get("rival", parameters, HandleRedirect, callback);
        }
    }
}
