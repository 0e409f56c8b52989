/*
 * Sends one GET or POST through Unity's WWW from a coroutine, then checks, decodes and hands the
 * result to a callback. StartRequest launches Request, which waits for completion or a stall and
 * pads short requests to a minimum duration. For EvbeDor servers it verifies a response checksum
 * before decompressing and parsing. Failures go to HandleTimeout or HandleError, which may show a
 * popup whose button reruns Request. Finished paths end in EndRequest, which clears m_requesting,
 * invokes the callback and raises the static success or failure event; UntilDone lets a caller
 * yield until then.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Text;
using Ionic.Zlib;
using JsonFx.Json;
using UnityExtensions;

namespace EvbeDor
{
	public class HttpTask {
		/// <summary>
		/// Invoked from EndRequest with the response, the tag and this task.
		/// </summary>
		private GalnovoAction m_callback; 
		private string m_requestUri;
		private string m_cookie;
		private float m_requestTime;
		private RequestType m_requestType;
		private int m_tag;
		private HttpResponse m_responseObj;
		private ServerType m_serverType;
		/// <summary>
		/// Minimum seconds a request takes; a reply after 0.1 s is held another 0.3 s by
		/// WaitForSeconds.
		/// </summary>
		private readonly float m_mimTime = 0.4f;
		private readonly float m_timeOut = 15f;
		private bool m_forceRetry;
		private bool m_showError;
		private bool m_WaitMeta;
		/// <summary>
		/// Set by both constructors and cleared only in EndRequest; a retry leaves it set, so
		/// UntilDone keeps waiting.
		/// </summary>
		private bool m_requesting;
		/// <summary>
		/// Stays null for the GET constructor; both the first send and every retry pass it to
		/// Request.
		/// </summary>
		private byte[] m_postBytes;

		/// <summary>
		/// Shared by all tasks; while null, EvbeDor POSTs carry no checksum and EvbeDor responses
		/// never pass validation.
		/// </summary>
		public static string security_salt = null;
		public static string e_token;
		
		public static event GalnovoAction OnHttpRequestStarted;
		public static event GalnovoAction OnHttpRequestFailed;
		public static event GalnovoAction OnHttpRequestSucceed;
		public static event GalnovoAction OnForceUpdateRequired;
		
		public string RequestUri{
			get { 
				return m_requestUri;			
			}
		}
		public string Cookie{
			get{
				return m_cookie;			
			}		
		}
		/// <summary>
		/// Each read starts a new coroutine over Requesting; it does not start the request, so
		/// StartRequest must be called as well.
		/// </summary>
		public UnityEngine.Coroutine UntilDone{
			get{
				UnityEngine.Coroutine w_cor = Task.Create(Requesting()).UntilDone;
				return w_cor;
			}
		}
		public HttpResponse Response{
			get{
				return m_responseObj;
			}
		}
		public HttpTask(  string url, int tag,  ServerType type, GalnovoAction callback, bool retry, bool showError, bool waitMetaUpdated = false){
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
		public HttpTask(string url, string postData, int tag, ServerType type, GalnovoAction callback, bool retry, bool showError, bool waitMetaUpdated = false){
			m_callback = callback;
			m_requestUri = url;
			m_requesting = true;
			m_requestType = RequestType.POST;
			UTF8Encoding encoding = new UTF8Encoding();
			// Encoded once here, so a retry resends exactly the same bytes.
			m_postBytes = encoding.GetBytes(postData);
			m_tag = tag;
			m_serverType = type;
			m_forceRetry = retry;	
		m_showError = showError;
			m_WaitMeta = waitMetaUpdated;
		}
		public void StartRequest(){
			// Raised only here, so a retry from a popup does not raise it again.
			if(OnHttpRequestStarted != null) OnHttpRequestStarted.InvokeEvent();
			Task.Create(Request(m_requestUri, m_postBytes));
		}
		/// <summary>
		/// url is a local copy, so the checksum appended below never piles up on m_requestUri
		/// across retries.
		/// </summary>
		private IEnumerator Request( string url, byte[] postData = null ){
			Hashtable header = new Hashtable();
			header.Add( "Content-Type", "application/json" );
			if( m_serverType == ServerType.GameServer ){
				header.Add( "GCLIENTID", EvbeDorConstants.GameServerClientId );
			}
            else if( m_serverType == ServerType.EvbeDor && postData != null && HttpTask.security_salt != null )
            {

                // The checksum covers the exact POST bytes and is joined to the existing query
                // with '&'.
                string checksum = EvbeDorUtilities.calculateServerChecksum(postData, security_salt);

                url += "&GB_CHECKSUM=" + checksum;
            }
			WWW www = null;
			if( m_requestType == RequestType.GET ){
				// The header table is only passed for POST, so a GET sends neither Content-Type
				// nor GCLIENTID.
				www = new WWW( url );
			}else{
				www = new WWW( url, postData, header );
			}
			using( www ){
				
				float startTime = Time.time;
				var unChangeTime = 0f;
				var previousProgress = 0f;
				var progress = 0f;
				
				// unChangeTime resets whenever progress moves, so the loop ends on completion or
				// after 15 s without progress.
				while( !www.isDone && unChangeTime < m_timeOut ){
					progress = www.progress;
					if(previousProgress != progress)
					{
						unChangeTime = 0f;
						previousProgress = progress;
					}
					else
					{
						unChangeTime += Time.deltaTime;
					}
					yield return null;
				}
				m_requestTime = Time.time - startTime;
				//Put time lag
				if( m_requestTime < m_mimTime ){
					yield return new WaitForSeconds(m_mimTime - m_requestTime);	
				}
				
				// A stalled request skips all response handling and goes to HandleTimeout.
				if( unChangeTime < m_timeOut){
					if( www.responseHeaders.ContainsKey("SET-COOKIE")){
						m_cookie = www.responseHeaders["SET-COOKIE"];
					}
					bool validResponse = false;
					
					if( string.IsNullOrEmpty(www.error) ){
                         if (m_serverType == ServerType.EvbeDor )
                         {                             
                             if( HttpTask.security_salt != null)
                             {
                                 string computed = EvbeDorUtilities.calculateServerChecksum(www.bytes, security_salt);
                                 
                                 if( www.responseHeaders.ContainsKey( "GB_CHECKSUM" ) )
                                 {
                                     string checksum = www.responseHeaders["GB_CHECKSUM"];
                                     
                                     validResponse = computed.Equals(checksum);
                                 }
                             }
                             
						}
						else{
							validResponse = true;	
						}
					}
						
					if( validResponse ){
						bool waitForCallback = false;
						bool parsed = true;
						//Deserialzing your json
						if( m_serverType == ServerType.EvbeDor ){
							try{
								// Decompression, deserialization and the version parse below all
								// fall into the same catch.
								string uncompressed = ZlibStream.UncompressString( www.bytes );
								GameServerResponse<GameMetaManager> response = JsonReader.Deserialize<GameServerResponse<GameMetaManager>>(uncompressed);
								m_responseObj = response;
								m_responseObj.ResponseData = uncompressed;
								m_responseObj.ServerType = m_serverType;

                                bool requireUpdate = false;

                                if (EvbeDorUtilities.getConfigData() != null && !String.IsNullOrEmpty(EvbeDorUtilities.getConfigData().live_version))
                                {
                                    // Version compares component by component: bundle 1.9 against
                                    // live 1.10 compares 9 with 10, so an update is required;
                                    // CheckMetaFiles is then skipped and the request ends at once
                                    // as a success.
                                    Version currentVersion = new Version(UtilityBinding.getBundleVersion());
                                    Version supportedVersion = new Version(EvbeDorUtilities.getConfigData().live_version);
                                    if (currentVersion < supportedVersion)
                                    {
                                        requireUpdate = true;
                                        if (OnForceUpdateRequired != null)
                                            OnForceUpdateRequired.InvokeEvent();
                                    }
                                }

                                if (!requireUpdate)
                                {
                                    waitForCallback = response.CheckMetaFiles();
                                }

							}catch{
								// The callback still runs, with an UNKNOWN response, and the
								// failure event is raised.
								parsed = false;
								D.Log("Error deserializing " + url + " response: " + www.text);	
								m_responseObj = new HttpResponse(StatusCode.UNKNOWN, "Server not available!\nPlease try again" );
							}
						}
						else{
							string data;
							// GameServer bodies are zlib-compressed and other servers return plain
							// text; both are marked SUCCESS with no status parsing.
							if( m_serverType == ServerType.GameServer ){
								data = ZlibStream.UncompressString( www.bytes );
							}
							else{
								data =  www.text;
							}
						
							m_responseObj = new HttpResponse();
							m_responseObj.ResponseData = data;
							m_responseObj.ServerType = m_serverType;
							m_responseObj.Status = StatusCode.SUCCESS;
						}
			
						m_responseObj.url = url;
						
						if( postData != null ){
							m_responseObj.post_data = System.Text.Encoding.UTF8.GetString(postData);
						}
						
						m_responseObj.print();
						
						// The callback is deferred to OnMetaUpdated only when the caller asked to
						// wait and CheckMetaFiles returned true.
						if( m_WaitMeta && waitForCallback ){
							MetaManager.OnMetaUpdated += OnMetaUpdated;
						}else{
							EndRequest(parsed);
						}
					
					}else{
						D.Log("Request Failed For URL " +url);
						D.Log("Error is " + www.error);
						m_responseObj = new HttpResponse(StatusCode.UNKNOWN, "Server not available!\nPlease try again" );
						// The HTTP_CODE value becomes the status, which lets HandleError recognise
						// Forbidden.
						if(www.responseHeaders.ContainsKey( "HTTP_CODE" )) m_responseObj.Status = (StatusCode)int.Parse(www.responseHeaders["HTTP_CODE"]);
						if (www.responseHeaders.ContainsKey("STATUS")) m_responseObj.Message = www.responseHeaders["STATUS"];
						HandleError();
					}
				}else{
					m_responseObj = new HttpResponse(StatusCode.UNKNOWN, "{\"status\":\"Time out\"}" );
					HandleTimeout();
				}
			}
			yield break;
			
		}
		
		/// <summary>
		/// Unsubscribes after ending, so later meta updates do not end this task again.
		/// </summary>
		private void OnMetaUpdated( )
		{
			EndRequest(true);
			MetaManager.OnMetaUpdated -= OnMetaUpdated;			
		}
		private IEnumerator Requesting(){
			while( m_requesting ){
				yield return null;
			}
			
			yield break;
		}
		private void EndRequest(bool success){
			// Cleared before the callback runs, so UntilDone waiters resume on a later frame.
			m_requesting = false;
			if( m_callback != null ){
                m_callback.InvokeEvent(m_responseObj, m_tag, this );
			}
			
			if (success) {
				if (OnHttpRequestSucceed != null) OnHttpRequestSucceed.InvokeEvent();
			}else if (OnHttpRequestFailed != null) OnHttpRequestFailed.InvokeEvent();
		}
		/// <summary>
		/// With neither flag set the request fails at once; otherwise the popup button either
		/// reruns Request, keeping the task pending, or ends it as a failure.
		/// </summary>
		private void HandleTimeout(){
			if( m_showError || m_forceRetry){
				Service.Get<PopupService>().ShowErrorPopup(
					Text.Get("ERRORMSG_CONNECTIONTITLE_01", TextSubjectVerbAgreement.SINGULAR),
					Text.Get("ERRORMSG_CONNECTIONBODY_01", TextSubjectVerbAgreement.SINGULAR),
                    ErrorType.OtherErrors, 
					m_forceRetry ? Text.Get("BUTTON_RETRY", TextSubjectVerbAgreement.SINGULAR) : Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
					(action) =>	{
						if(m_forceRetry){
							Task.Create(Request(m_requestUri, m_postBytes));
						}else{
							EndRequest(false);
						}
						
					},
					true,
					m_forceRetry == false 
				);
			}else{
				EndRequest(false);	
			}
		}
		
		/// <summary>
		/// Branches are tried in order: lost network with showError, then Forbidden, then the
		/// generic popup, then a silent failure; lost network with only forceRetry falls through to
		/// the later checks.
		/// </summary>
		private void HandleError(){
            //If No Internet connection
			if(EvbeDorUtilities.IsNetworkNotAvailable () && m_showError){
				Service.Get<PopupService>().ShowErrorPopup(
					Text.Get("ERRORMSG_CONNECTIONTITLE_02", TextSubjectVerbAgreement.SINGULAR),
					 Text.Get("ERRORMSG_CONNECTIONBODY_02", TextSubjectVerbAgreement.SINGULAR),
					ErrorType.OtherErrors, 
					m_forceRetry ? Text.Get("BUTTON_RETRY", TextSubjectVerbAgreement.SINGULAR) : Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
					(action) =>
				{
						if(m_forceRetry){
							Task.Create(Request(m_requestUri, m_postBytes));
						} else 
						{
							m_responseObj = new HttpResponse(StatusCode.UNKNOWN, "Server not available!\nPlease try again" );
							EndRequest(false);
						}
				},
						true,
						false
				);
			} else if (m_responseObj.Status == StatusCode.Forbidden) {
					// Only the first Forbidden outside the start scene shows the popup; it marks
					// the session invalid and restarts, so later Forbidden replies, or any on the
					// start scene, just end the request.
					if (Service.Get<SceneService>().CurrentScene != Service.Get<SceneService>().StartScene && !PlayerStatus.SessionInvalid) {
						D.Log("Error and session is not valid. show a popup");
						
						Service.Get<PopupService>().ShowErrorPopup(
							Text.Get("ERRORMSG_LOGINTITLE_01", TextSubjectVerbAgreement.SINGULAR),
							Text.Get("ERRORMSG_LOGINBODY_01", TextSubjectVerbAgreement.SINGULAR),
							ErrorType.OtherErrors, 
							Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
							(action) =>	{
								EndRequest(false);
							PlayerStatus.SessionInvalid = true;
							Service.Get<SceneService>().Restart(string.Empty);
					},
					true,
					false
						);
					} else {
						EndRequest(false);
					}
			} else if(m_forceRetry || m_showError){
				string title = Text.Get("ERRORMSG_CONNECTIONTITLE_01", TextSubjectVerbAgreement.SINGULAR);
                string body = Text.Get("ERRORMSG_CONNECTIONBODY_01", TextSubjectVerbAgreement.SINGULAR);

                Service.Get<PopupService>().ShowErrorPopup(
					title,
					body,
					ErrorType.OtherErrors, 
					m_forceRetry ? Text.Get("BUTTON_RETRY", TextSubjectVerbAgreement.SINGULAR) : Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
					(action) =>	{
						if(m_forceRetry){
							Task.Create(Request(m_requestUri, m_postBytes));
						}else{
							EndRequest(false);
						}
						
					},
					true,
					false == m_forceRetry
				);
			}else{
				EndRequest(false);	
			}
		}
	};
}
