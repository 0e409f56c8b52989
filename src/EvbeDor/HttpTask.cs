/*
 * Sends one GET or POST through Unity's WWW, waits until it finishes or its progress stalls, then
 * checks the reply and turns it into an HttpResponse. For the ServerType.EvbeDor type, a checksum
 * is added to the POST and checked on the reply, the zlib body is read as JSON, and a forced
 * update can be raised. Every path ends in EndRequest, except the popup-driven ones, which end
 * when the player presses the button. EndRequest clears m_requesting, runs the callback and fires
 * the static events. Callers build a task, call StartRequest, and can yield UntilDone until
 * EndRequest has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Ionic.Zlib;
using JetBrains.Annotations;
using JsonFx.Json;
using UnityEngine;
using UnityExtensions;

using Object = UnityEngine.Object;

namespace EvbeDor
{
    public class HttpTask
    {
        /// <summary>
        /// These static events are shared by every HttpTask: Started fires in StartRequest, Succeed
        /// or Failed fire in EndRequest, and ForceUpdateRequired fires when the bundle version is
        /// lower than the configured live_version.
        /// </summary>
        public static event GalnovoAction OnHttpRequestStarted;
        public static event GalnovoAction OnHttpRequestFailed;
        public static event GalnovoAction OnHttpRequestSucceed;
        public static event GalnovoAction OnForceUpdateRequired;

        /// <summary>
        /// Minimum time a request appears to take: a reply that arrives after 0.1 s is held a
        /// further 0.3 s before it is processed.
        /// </summary>
        readonly float m_mimTime = 0.4f;
        /// <summary>
        /// Stall limit in seconds, compared against time spent with unchanged progress rather than
        /// total elapsed time.
        /// </summary>
        readonly float m_timeOut = 15f;
        private GalnovoAction m_callback;

        private string m_requestUri;
        private string m_cookie;
        private float m_requestTime;
        private RequestType m_requestType;
        private int m_tag;
        private HttpResponse m_responseObj;
        private ServerType m_serverType;
        private bool m_forceRetry;
        private bool m_showError;
        private bool m_WaitMeta;
        /// <summary>
        /// Set to true at construction and cleared only in EndRequest; it stays true across
        /// retries, so anything polling UntilDone keeps waiting through retry popups.
        /// </summary>
        private bool m_requesting;
        private byte[] m_postBytes;

        /// <summary>
        /// When this is null, no checksum is added to POSTs and replies from the ServerType.EvbeDor
        /// type can never pass validation, so they always go down the error path.
        /// </summary>
        public static string security_salt;
        public static string e_token;

        /// <summary>
        /// GET constructor; m_postBytes stays null, so no body checksum is added and the response
        /// carries no post_data.
        /// </summary>
        public HttpTask(string url, int tag, ServerType type, GalnovoAction callback, bool retry, bool showError, bool waitMetaUpdated = false)
        {
            m_callback = callback;
            m_requestUri = url;
            m_requesting = true;
            m_requestType = RequestType.GET;
            m_tag = tag;
            m_serverType = type;
            m_forceRetry = retry;
            m_showError = showError;
            m_WaitMeta = waitMetaUpdated;
        }

        /// <summary>
        /// POST constructor; the body is encoded to UTF-8 once, and those same bytes are resent by
        /// every retry.
        /// </summary>
        public HttpTask(string url, string postData, int tag, ServerType type, GalnovoAction callback, bool retry, bool showError, bool waitMetaUpdated = false)
        {
            m_callback = callback;
            m_requestUri = url;
            m_requesting = true;
            m_requestType = RequestType.POST;
            UTF8Encoding encoding = new UTF8Encoding();
            m_postBytes = encoding.GetBytes(postData);
            m_tag = tag;
            m_serverType = type;
            m_forceRetry = retry;
            m_showError = showError;
            m_WaitMeta = waitMetaUpdated;
        }

        public string RequestUri { get { return m_requestUri; } }
        public string Cookie { get { return m_cookie; } }
        /// <summary>
        /// Each read starts a fresh polling task, which completes only after EndRequest has run,
        /// whether or not StartRequest has been called yet.
        /// </summary>
        public Coroutine UntilDone { get { return Task.Create(Requesting()).UntilDone; } }
        public HttpResponse Response { get { return m_responseObj; } }
        /// <summary>
        /// Each call launches its own Request coroutine; the retry paths call Request directly, so
        /// the Started event fires only once per task.
        /// </summary>
        public void StartRequest()
        {
            if (OnHttpRequestStarted != null)
            {
                OnHttpRequestStarted.InvokeEvent();
            }
            Task.Create(Request(m_requestUri, m_postBytes));
        }

        [UsedImplicitly]
        IEnumerator Request(string url, byte[] postData = null)
        {
            // These headers reach the server only for POST, because the GET branch uses the
            // URL-only WWW constructor.
            Hashtable header = new Hashtable();
            header.Add("Content-Type", "application/json");

            // The checksum is computed over the raw body bytes with the shared salt and joined
            // with "&", so url must already contain a query string.
            if (m_serverType == ServerType.GameServer)
                header.Add("GCLIENTID", EvbeDorConstants.GameServerClientId);
            else if (ServerType.EvbeDor == m_serverType && null != postData && null != security_salt)
                url = url + "&GB_CHECKSUM=" + EvbeDorUtilities.calculateServerChecksum(postData, security_salt);

            WWW www = null;
            if (m_requestType == RequestType.GET)
            {
                www = new WWW(url);
            }
            else
            {
                www = new WWW(url, postData, header);
            }

            // The using block disposes the WWW when the coroutine completes, whichever branch it
            // takes.
            using (www)
            {
                float startTime = Time.time;
                
                
                // Each pass adds deltaTime while progress is unchanged and resets to zero when
                // progress moves; the same comparison against m_timeOut below decides whether this
                // run counts as a timeout.
                float unChangeTime = 0.0f;
                float previousProgress = 0.0f;
                float progress = 0.0f;

                while (!www.isDone && unChangeTime < m_timeOut)
                {
                    progress = www.progress;
                    if (previousProgress != progress)
                    {
                        unChangeTime = 0.0f;
                        previousProgress = progress;
                    }
                    else
                    {
                        unChangeTime += Time.deltaTime;
                    }

                    yield return null;
                }

                // Total elapsed time, used only to pad short requests up to m_mimTime.
                m_requestTime = Time.time - startTime;

                // Make sure that minimum wait time is kept.
                if (m_requestTime < m_mimTime)
                {
                    yield return new WaitForSeconds(m_mimTime - m_requestTime);
                }

                if (unChangeTime < m_timeOut)
                {
                    // store cookie
                    if (www.responseHeaders.ContainsKey("SET-COOKIE"))
                    {
                        m_cookie = www.responseHeaders["SET-COOKIE"];
                    }

                    // Stays false unless WWW reports no error and either the server type needs no
                    // checksum, or the salt is set, a GB_CHECKSUM header exists and it equals the
                    // checksum computed over the still-compressed body.
                    bool validResponse = false;
                    if (string.IsNullOrEmpty(www.error))
                    {
                        // validate checksum only if request success
                        if (ServerType.EvbeDor == m_serverType)
                        {
                            if (null != security_salt)
                            {
                                string computed = EvbeDorUtilities.calculateServerChecksum(www.bytes, security_salt);
                                if (www.responseHeaders.ContainsKey("GB_CHECKSUM"))
                                {
                                    string checksum = www.responseHeaders["GB_CHECKSUM"];
                                    validResponse = computed.Equals(checksum);
                                }
                            }
                        }
                        else
                            validResponse = true;
                    }
                    
             
                    if (validResponse)
                    {
                        // Set only by CheckMetaFiles; it delays completion only when the task was
                        // built with waitMetaUpdated.
                        bool waitForCallback = false;
                        bool parsed = true;
                        if (m_serverType == ServerType.EvbeDor)
                        {
                            try
                            {
                                
                                // The body is a zlib stream holding JSON, which is read as a
                                // GameServerResponse of GameMetaManager; the raw text is kept in
                                // ResponseData.
                                string uncompressed = ZlibStream.UncompressString(www.bytes);
                                
                                var response = JsonReader.Deserialize<GameServerResponse<GameMetaManager>>(uncompressed);

                                m_responseObj = response;
                                m_responseObj.ResponseData = uncompressed;
                                m_responseObj.ServerType = m_serverType;

                                // For example, bundle "1.2.0" against live "1.3" compares minor 2
                                // < 3, so the update event fires and the meta and sync checks are
                                // skipped. A version string that Version cannot parse throws and
                                // lands in the catch below.
                                bool requireUpdate = false;
                                if (null != EvbeDorUtilities.getConfigData() && !string.IsNullOrEmpty(EvbeDorUtilities.getConfigData().live_version))
                                {
                                    
                                    Version currentVersion = new Version(UtilityBinding.getBundleVersion());
                                    Version supportedVersion = new Version(EvbeDorUtilities.getConfigData().live_version);
                                    if (currentVersion < supportedVersion)
                                    {
                                        requireUpdate = true;
                                        if (OnForceUpdateRequired != null)
                                        {
                                            OnForceUpdateRequired.InvokeEvent();
                                        }
                                    }
                                }

                                if (!requireUpdate)
                                {
                                    waitForCallback = response.CheckMetaFiles();
                                    response.CheckSyncData();
                                }
                            }
                            catch (SystemException ex)
                            {
                                parsed = false;
                                D.Error(ex);
                                D.Log("Error deserializing " + url + " response: " + www.text);
                                m_responseObj = new HttpResponse(StatusCode.UNKNOWN, "Server not available!\nPlease try again");
                            }
                        }
                        else
                        {
                            string data;
                            // Replies from the GameServer type are zlib-compressed too; any other
                            // type is read as plain text. Either way Status is set to SUCCESS
                            // without looking at the content.
                            if (m_serverType == ServerType.GameServer)
                            {
                                data = ZlibStream.UncompressString(www.bytes);
                            }
                            else
                            {
                                data = www.text;
                            }
                            m_responseObj = new HttpResponse();
                            m_responseObj.ResponseData = data;
                            m_responseObj.ServerType = m_serverType;
                            m_responseObj.Status = StatusCode.SUCCESS;
                        }

                        // For checksummed POSTs, url here already includes the appended
                        // GB_CHECKSUM parameter.
                        m_responseObj.url = url;
                        if (postData != null)
                        {
                            m_responseObj.post_data = Encoding.UTF8.GetString(postData);
                        }

                        m_responseObj.print();

                        // Completion is deferred until MetaManager raises OnMetaUpdated; the
                        // handler ends the request and then unsubscribes itself.
                        if (m_WaitMeta && waitForCallback)
                        {
                            MetaManager.OnMetaUpdated += OnMetaUpdated;
                        }
                        else
                        {
                            EndRequest(parsed);
                        }
                    }
                    else
                    {
                        D.Log("Request Failed For URL " + url);
                        D.Log("Error is " + www.error);
                        // A generic failure is the default; the server's HTTP_CODE and STATUS
                        // headers, when present, override its status and message.
                        m_responseObj = new HttpResponse(StatusCode.UNKNOWN, "Server not available!\nPlease try again");
                        // verify server error code
                        if (www.responseHeaders.ContainsKey("HTTP_CODE"))
                        {
                            // A value equal to StatusCode.Forbidden sends HandleError into the
                            // session-expiry branch.
                            m_responseObj.Status = (StatusCode)int.Parse(www.responseHeaders["HTTP_CODE"]);
                        }
                        
                        // verify server message
                        if (www.responseHeaders.ContainsKey("STATUS"))
                        {
                            m_responseObj.Message = www.responseHeaders["STATUS"];
                        }
                        HandleError();
                    }
                }
                else
                {
                    // Unlike the other failure messages, the timeout message is a JSON string.
                    m_responseObj = new HttpResponse(StatusCode.UNKNOWN, "{\"status\":\"Time out\"}");
                    HandleTimeout();
                }
            }
        }

        /// <summary>
        /// Runs at most once per subscription because it removes itself; the subscription holds
        /// this task in memory until then.
        /// </summary>
        private void OnMetaUpdated()
        {
            EndRequest(true);
            MetaManager.OnMetaUpdated -= OnMetaUpdated;
        }

        private IEnumerator Requesting()
        {
            while (m_requesting) yield return null;
        }

        /// <summary>
        /// The flag is cleared first so that UntilDone waiters are released. The callback receives
        /// the response, the caller's tag and this task, and only then do the global events fire.
        /// </summary>
        private void EndRequest(bool success)
        {
            m_requesting = false;

            if (m_callback != null)
            {
                m_callback.InvokeEvent(m_responseObj, m_tag, this);
            }

            if (success)
            {
                if (OnHttpRequestSucceed != null)
                {
                    OnHttpRequestSucceed.InvokeEvent();
                }
            }
            else
            {
                if (OnHttpRequestFailed != null)
                {
                    OnHttpRequestFailed.InvokeEvent();
                }
            }
        }

        /// <summary>
        /// If neither flag is set, the request fails at once. Otherwise a popup is shown: with
        /// m_forceRetry its button reads Retry and reruns Request with the same url and body, and
        /// otherwise it reads OK and ends the request as failed.
        /// </summary>
        void HandleTimeout()
        {
            if (m_showError || m_forceRetry)
            {
                string errorTitle = Text.Get("ERRORMSG_CONNECTIONTITLE_01");
                string errorMsg = Text.Get("ERRORMSG_CONNECTIONBODY_01");
                Service.Get<PopupService>().ShowErrorPopup(errorTitle, errorMsg,
                    ErrorType.OtherErrors, !m_forceRetry ? Text.Get("BUTTON_OK") : Text.Get("BUTTON_RETRY"), delegate(object[] action)
                   {
                       if (m_forceRetry)
                       {
                           Task.Create(Request(m_requestUri, m_postBytes));
                       }
                       else
                       {
                           EndRequest(false);
                       }
                   }, true, !m_forceRetry);
            }
            else
            {
                EndRequest(false);
            }
        }

        /// <summary>
        /// Branches are tried in order: no network with m_showError set, then Forbidden, then the
        /// generic popup, then a silent failure. With no network and only m_forceRetry set, the
        /// offline popup is skipped and a later branch handles it.
        /// </summary>
        void HandleError()
        {
            if (EvbeDorUtilities.IsNetworkNotAvailable() && m_showError)
            {
                Service.Get<PopupService>().ShowErrorPopup(Text.Get("ERRORMSG_CONNECTIONTITLE_02"), Text.Get("ERRORMSG_CONNECTIONBODY_02"),
                    ErrorType.OtherErrors, !m_forceRetry ? Text.Get("BUTTON_OK") : Text.Get("BUTTON_RETRY"), delegate(object[] action)
                    {
                        if (m_forceRetry)
                        {
                            Task.Create(Request(m_requestUri, m_postBytes));
                        }
                        else
                        {
                            // The response is reset to the generic message, which drops any server
                            // status and text, before the failure is reported.
                            m_responseObj = new HttpResponse(StatusCode.UNKNOWN, "Server not available!\nPlease try again");
                            EndRequest(false);
                        }
                    }, true, false);
            }
            else if (m_responseObj.Status == StatusCode.Forbidden)
            {
                // The login popup appears only away from the start scene and only while the
                // session is not yet flagged invalid; once its button sets the flag, later
                // Forbidden replies end quietly.
                if ((Service.Get<SceneService>().CurrentScene != Service.Get<SceneService>().StartScene) && !PlayerStatus.SessionInvalid)
                {
                    // workaround for session timeout
                    D.Log("Error and session is not valid. show a popup");
                    Service.Get<PopupService>().ShowErrorPopup(Text.Get("ERRORMSG_LOGINTITLE_01"), Text.Get("ERRORMSG_LOGINBODY_01"),
                        ErrorType.OtherErrors, Text.Get("BUTTON_OK"), delegate(object[] action)
                        {
                            // The failure is reported to the callback before the session is
                            // flagged and the scene restarts.
                            EndRequest(false);
                            PlayerStatus.SessionInvalid = true;
                            Service.Get<SceneService>().Restart();
                        }, true, false);
                }
                else
                {
                    EndRequest(false);
                }

            }
            else if (m_forceRetry || m_showError)
            {
                string errorTitle = Text.Get("ERRORMSG_CONNECTIONTITLE_01");
                string errorMsg = Text.Get("ERRORMSG_CONNECTIONBODY_01");
                Service.Get<PopupService>().ShowErrorPopup(errorTitle, errorMsg,
                    ErrorType.OtherErrors, !m_forceRetry ? Text.Get("BUTTON_OK") : Text.Get("BUTTON_RETRY"), delegate(object[] action)
                    {
                        if (m_forceRetry)
                        {
                            Task.Create(Request(m_requestUri, m_postBytes));
                        }
                        else
                        {
                            EndRequest(false);
                        }
                    }, true, !m_forceRetry);
            }
            else
            {
                EndRequest(false);
            }
        }
    }
}
