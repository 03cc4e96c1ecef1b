/*
 * A Unity client for a remote game REST API that covers game status, login and logout, per-user
 * game data, and event logging. Each public call first passes AssertPrecondition, then builds a
 * string dictionary and wraps it in an APICallRequest on a first-in, first-out queue.
 * ProcessRequestQueue sends one request at a time: it adds the game key, serializes the dictionary
 * to JSON with LitJson, encrypts it through DACrypto, and sends it with WWW as a POST form or a
 * GET query. A coroutine waits for the reply, and OnSuccess or OnError then routes it to an
 * internal handler or the caller's callback before the next request goes out. Start must set the
 * static instance, and Initialize must run, before any request is accepted.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using System.Xml;
using System.Xml.Serialization;

public class DASession : MonoBehaviour {
	
	/// <summary>
	/// Each of these names is appended to _API_path to form a request URL. OnError re-queues
	/// requests for API_Logging and API_GameData when they fail.
	/// </summary>
	private const string API_GameStatus = "game_status";//call first, returns status, does not require key, does not require login
	private const string API_LogIn = "login";//uses user data, if logged in should clear userID
	private const string API_GameData = "game_data";//uses userID
	private const string API_HighScores = "game_highscore";
	private const string API_Logging = "game_log";                                                                                            
	private const string API_Survey = "survey";

	[SerializeField] private int _game_id;          										// id of the game for DataArcade (set up in DataArcade)
	[SerializeField] private string _private_key;											// key to allow DataArcade API to use agruements in the API
	[SerializeField] private string _API_path;												// root path of the DataArcade API (script defaults here)
	private string _platformString;
	private string _lastUsername = string.Empty;
	private string _lastPassword = string.Empty;
	
	public int game_id {get {return _game_id;}}												// returns public data since game_id and private_key are needed for hashing on the client side for web games
	/// <summary>
	/// Until Initialize has run, this returns a fixed error text instead of the key.
	/// </summary>
	public string private_key {get {return _isInitialized ? _private_key : "Error, not initialized.";}}
	public string platformString {get {return _isInitialized ? _platformString : "Error, not initialized.";}}
	public bool IsInitialized {get {return _isInitialized;}}								// is the client properly initialized
	/// <summary>
	/// Anonymous logins count as logged in too. _loginData is set by LogInSuccess and cleared by
	/// OnLogout or OnErrorAbort.
	/// </summary>
	public bool IsLoggedIn {get {return _loginData != null;}}								// is a user logged in
	public string LastUsername {get {return _lastUsername;} set{_lastUsername = value;}}
	public string LastPassword {get {return _lastPassword;} set{_lastPassword = value;}}
	
	private bool _isInitialized;
	private bool _loggedInAnonymously;
	private string _universalID;
	/// <summary>
	/// Pending requests in send order. ProcessRequestQueue only takes the head while _activeRequest
	/// is null, so at most one request is in flight.
	/// </summary>
	private List<APICallRequest> _queue;
	private APICallRequest _activeRequest;
	/// <summary>
	/// Comes from the STATUS response header, or is 0 when that header is missing or not an
	/// integer.
	/// </summary>
	private int _lastHTTPStatus;
	public int LastHTTPStatus { get {return _lastHTTPStatus;} }
	private bool _lastRedirectionFlag;
	/// <summary>
	/// Server time minus local unscaled time at login. For example, a server time of 1000 at local
	/// time 40 gives 960, so a log made at local time 55 is stamped 1015.
	/// </summary>
	private double _timeDelta;
	
	//login data
	private DALogin _loginData;
	//game status data
	private DAGameStatus _gameStatusData;

	private static DASession _instance;
	public static DASession Instance {get {return _instance;}}

	/// <summary>
	/// Static and overwritten every frame by Update, so LogData stamps with the time of the latest
	/// frame.
	/// </summary>
	public static double lastUpdateTime;

	#region Properties
	public bool LoggedInAnonymously{get{return _loggedInAnonymously;}}
	public string UniversalID{get{return _universalID;}set{_universalID = value;}}
	#endregion Properties

	#region Data Arcade UI
	[SerializeField]
	private DAUIWidget _dataArcadeWidget;
	public DAUIWidget Widget {get {return _dataArcadeWidget;}}
	/// <summary>
	/// Set by OnError when it holds a request for retry. While it is true, OnError does not move
	/// the queue on. It is cleared by the next successful response or by ResetErrorState.
	/// </summary>
	private bool _inErrorState;
	#endregion Data Arcade UI

	#region Set Up
	/// <summary>
	/// AssertPrecondition rejects every call until this has set _instance. The serialized widget
	/// must be assigned, because it is used here straight away.
	/// </summary>
	void Start() {
		_instance=this;
		
		_dataArcadeWidget.ShowErrorPanel(false,"","","","");
		_dataArcadeWidget.ShowLogoutWidget(false);
	}

	/// <summary>
	/// Only clears the flag and sends nothing. Queued requests move again on the next
	/// SendAPIRequest or OnErrorRetry.
	/// </summary>
	public void ResetErrorState()
	{
		_inErrorState = false;
	}
	#endregion Set Up

	void Update()
	{
		// Save last update time to be logged with any data being logged. 
		// This variable could conceptually be save anywhere, but essential a MonoBehaviour is used from Unity.
		lastUpdateTime = Time.unscaledTime;
	}

	/// <summary>
	/// Only the first call has an effect. Arguments replace the serialized fields only when they
	/// differ from their defaults (-1 or empty). DACrypto must be keyed here before
	/// ProcessRequestQueue encrypts anything.
	/// </summary>
	public void Initialize(int game_id = -1, string private_key = "", string API_path = "")
	{
		if(!_isInitialized)
		{ //ignore any further calls to Initialize.
			
			if(game_id != -1)
				_game_id = game_id;
			
			if(private_key != string.Empty)
				_private_key = private_key;
			if(API_path != string.Empty)
				_API_path = API_path;
			
			_platformString = "Android";
			
			_queue = new List<APICallRequest>();
			DACrypto.Init(this._private_key);
			_isInitialized = true;
		}
	}

	#region Public Functions

	/// <summary>
	/// With isUserCode, the secret is sent under UserCode and is not kept as LastPassword.
	/// setPlatform makes the request carry Platform and no ApiKey.
	/// </summary>
	public void LogIn(string username, string password, bool isUserCode = false, Action<string> onSuccess = null, Action<string> onFailure = null)
	{
		if(!AssertPrecondition(onFailure)) { return; }
		
		Dictionary<string,string> loginData = new Dictionary<string, string>();
		loginData["Username"] = username;
		_lastUsername = username;

		if(_universalID!=null && _universalID!=string.Empty) {
			loginData["UniversalID"] = _universalID;
		}

		if(isUserCode) {
			loginData["UserCode"] = password;
		} else {
			loginData["Password"] = password;
			_lastPassword = password;
		}
		_loggedInAnonymously = false;

		SendAPIRequest(API_LogIn, "post", loginData, LogInSuccess, LogInFailure, onSuccess, onFailure, setPlatform:true);
	}
	/// <summary>
	/// Runs as the internal success handler, so OnSuccess does not call the client itself, and this
	/// forwards an empty string. The same decrypted XML is parsed as both game status and login
	/// data.
	/// </summary>
	public void LogInSuccess(string xml = "")
	{
		_gameStatusData = DAGameStatus.LoadFromText(xml);
		_loginData = DALogin.LoadFromText(xml);

		_universalID = _loginData.universalID;//present whether or not the login is real

		_timeDelta = _loginData.serverTime - Time.unscaledTime;

		if(_activeRequest != null && _activeRequest.onSuccessClient != null) {
			_activeRequest.onSuccessClient(string.Empty);
		}
		_dataArcadeWidget.ShowLogoutWidget(true);
		_dataArcadeWidget.SetUsername(_lastUsername);
	}
	/// <summary>
	/// Called from OnError before _activeRequest is cleared, so the active request is still
	/// available here.
	/// </summary>
	public void LogInFailure(string reason = "")
	{
		print("log in failure: "+reason);
		LastPassword =""; //throw away a bad password

		if(_activeRequest.onFailureClient != null) {
			_activeRequest.onFailureClient(reason);
		}
	}
	
	/// <summary>
	/// The anonymous flag is set before the reply arrives. While it is set, AssertPrecondition
	/// refuses Fetch, Store and LogOut.
	/// </summary>
	public void LogInAnonymous(int anonymousUserID, Action<string> onSuccess = null, Action<string> onFailure = null)
	{
		if(!AssertPrecondition(onFailure)) { return; }
		
		Dictionary<string,string> loginData = new Dictionary<string, string>();
		loginData["AnonymousUserID"] = anonymousUserID.ToString();
		
		if(_universalID!=null && _universalID!=string.Empty) {
			loginData["UniversalID"] = _universalID;
		}
		_loggedInAnonymously = true;

		SendAPIRequest(API_LogIn, "post", loginData, LogInSuccess, LogInFailure, onSuccess, onFailure, setPlatform:true);
	}
	
	/// <summary>
	/// Sent as a POST form with _method set to DELETE. It needs a non-anonymous login.
	/// </summary>
	public void LogOut(Action<string> onSuccess = null, Action<string> onFailure = null)
	{
		if(!AssertPrecondition(onFailure, checkForLoggedIn:true)) { return; }

		SendAPIRequest(API_LogIn, "delete", null, OnLogout, null, onSuccess, onFailure);
	}
	
	/// <summary>
	/// Clearing _loginData makes later requests go without ApiKey or automatic Platform. The game
	/// status and universal ID are kept.
	/// </summary>
	private void OnLogout(string xml = "") 
	{
		print("OnLogout");

		_loginData = null;
		_lastUsername = string.Empty;
		_lastPassword = string.Empty;

		_dataArcadeWidget.ShowErrorPanel(false,"","","","");
		_dataArcadeWidget.ShowLogoutWidget(false);

		if(_activeRequest != null && _activeRequest.onSuccessClient != null) {
			_activeRequest.onSuccessClient(string.Empty);
		}
	}
	
	#region GameData
	/// <summary>
	/// Sent as a GET, so the encrypted dictionary travels URL-escaped in the query string.
	/// </summary>
	public void Fetch(Action<string> onSuccess = null, Action<string> onFailure = null)
	{
		if(!AssertPrecondition(onFailure, checkForLoggedIn:true)) { return; }

		Dictionary<string,string> datastring = new Dictionary<string, string>();
		datastring["data_str"] = "?";

		SendAPIRequest(API_GameData, "get", datastring, OnSuccess_Fetch, null, onSuccess, onFailure);
	}

	/// <summary>
	/// Hands the client the text of the first data_str element in the decrypted reply. An empty
	/// reply goes to the client failure callback with an empty string instead.
	/// </summary>
	private void OnSuccess_Fetch(string xml = "") 
	{
		if(xml != string.Empty) {
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			XmlNode stringNode = doc.GetElementsByTagName("data_str")[0];
			string returnedString = stringNode.InnerText;

			if(_activeRequest.onSuccessClient != null) {
				_activeRequest.onSuccessClient(returnedString);
			}
			return;
		} else {
			if(_activeRequest.onFailureClient != null) {
				_activeRequest.onFailureClient(string.Empty);
			}
			return;
		}
	}
	
	/// <summary>
	/// The caller's dictionary itself is queued, and ProcessRequestQueue later adds GameKey and
	/// possibly Platform to it.
	/// </summary>
	public void Store(Dictionary<string,string> userdata, Action<string> onSuccess = null, Action<string> onFailure = null)
	{
		if(!AssertPrecondition(onFailure, checkForLoggedIn:true)) { return; }

		SendAPIRequest(API_GameData, "post", userdata, null, null, onSuccess, onFailure);
	}
	#endregion GameData

	#region GameStatus
	public void GameStatus(Action<string> onSuccess = null, Action<string> onFailure = null) 
	{
		if(!AssertPrecondition(onFailure)) { return; }

		SendAPIRequest(API_GameStatus, "get", null, OnGameStatusSuccess, null, onSuccess, onFailure);
	}
	/// <summary>
	/// Passes the raw decrypted XML to the client without storing it. _gameStatusData is only
	/// filled by LogInSuccess.
	/// </summary>
	public void OnGameStatusSuccess(string xml = "")
	{
		// Call active request's success client. This is not done automatically since other requests require
		// the current active request still be referenced after individual response processing.
		if(_activeRequest.onSuccessClient != null) {
			_activeRequest.onSuccessClient(xml);
		}
	}
	#endregion GameStatus

	#region Logging
	/// <summary>
	/// Refused unless the user is logged in and the status from login allows logging, including
	/// anonymous logging for anonymous users. The timestamp is the last frame time shifted into
	/// server time.
	/// </summary>
	public void LogData(IDALogData dataToLog, Action<string> onSuccess = null, Action<string> onFailure = null)
	{
		if(!AssertPrecondition(onFailure, checkForLoggingEnabled:true)) { return; }

		Dictionary<string,string> log = dataToLog.ToDictionary();

		double correctUpdateTime = lastUpdateTime + _timeDelta;

		log["Timestamp"] = correctUpdateTime.ToString();	
		
		SendAPIRequest(API_Logging, "post", log, null, null, onSuccess, onFailure);
	}
	#endregion Logging

	#endregion Public Functions

	#region Private Functions
	/// <summary>
	/// Checks run in this order, and any failure returns false without calling onFailure.
	/// checkForLoggedIn also rejects anonymous users.
	/// </summary>
	private bool AssertPrecondition(Action<string> onFailure = null, bool checkForLoggedIn = false, bool checkForLoggingEnabled = false)
	{
		if(_instance == null) {
			return false;
		}

		if(!_isInitialized) {
			return false;
		}

		// If game status exists, check that Data Arcade is enabled.
		if(_gameStatusData != null && !_gameStatusData.dataArcadeEnabled) {
			return false;
		}

		if(checkForLoggedIn) {
			if(!IsLoggedIn || _loggedInAnonymously) {
				return false;
			}
		}

		if(checkForLoggingEnabled) {
			if(!IsLoggedIn || _gameStatusData == null || !_gameStatusData.gameLoggingEnabled || (_loggedInAnonymously && !_gameStatusData.anonymousLoggingEnabled)) {
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// A null dictionary becomes an empty one so that GameKey can still be added. If a request is
	/// already active, the new one just waits in the queue.
	/// </summary>
	private void SendAPIRequest(string API_request, string requestType, Dictionary<string,string> data, 
		Action<string> onSuccess, Action<string> onFailure, Action<string> onSuccessClient, Action<string> onFailureClient, bool setPlatform = false)
	{
		// Allow for null data arguments, in case no processing is needed on the finishing request step.
		if(data == null) {
			data = new Dictionary<string, string>();
		}

		APICallRequest newRequest = new APICallRequest(API_request, requestType, data, onSuccess, onFailure, onSuccessClient, onFailureClient, setPlatform);
		AddRequestToQueue(newRequest);
		ProcessRequestQueue();
	}

	private void AddRequestToQueue(APICallRequest request)
	{
		_queue.Add(request);
	}
	#endregion Private Functions

	#region Process Request Queue
	/// <summary>
	/// Login requests use setPlatform, so they get Platform but never an ApiKey left from an
	/// earlier session. Other requests carry ApiKey only while logged in.
	/// </summary>
	private void ProcessRequestQueue()
	{
		// If there is no request currently active, process another from the queue.
		if(_activeRequest == null && _queue.Count > 0) {
			_activeRequest = _queue[0];
			_queue.RemoveAt(0);

			//make the API call
			string currentAPICall = _API_path + _activeRequest.APICall;

			// Always add private game key to request data.
			_activeRequest.data["GameKey"] = _private_key;

			// If logged in, automatically add platform string to data request.
			if(IsLoggedIn || _activeRequest.setPlatform) {
				_activeRequest.data["Platform"] = _platformString;
			}

			string dataToJson = LitJson.JsonMapper.ToJson(_activeRequest.data);

			string encryptedData = DACrypto.Encrypt(dataToJson);

			//POST
			if(_activeRequest.requestType == "post" || _activeRequest.requestType == "delete")
			{
				WWWForm requestForm = new WWWForm();
				requestForm.AddField("ID", _game_id);
				requestForm.AddField("Data", encryptedData);
				if(IsLoggedIn && !_activeRequest.setPlatform) {
					requestForm.AddField("ApiKey", _loginData.apiKey);
				}

				if(_activeRequest.requestType == "delete") {
					requestForm.AddField("_method", "DELETE");
				}

				WWW postAPICall = new WWW(currentAPICall, requestForm);
				StartCoroutine(WaitForWWWResponse(postAPICall));
			}
			//GET
			else
			{				
				encryptedData = WWW.EscapeURL(encryptedData, Encoding.UTF8);
				
				string getRequest = "?ID="+_game_id;
				getRequest = getRequest + "&Data="+encryptedData;
				if(IsLoggedIn && !_activeRequest.setPlatform) {
					getRequest = getRequest + "&ApiKey="+_loginData.apiKey;
				}
				currentAPICall = currentAPICall + getRequest;
				WWW getAPICall = new WWW(currentAPICall);
				StartCoroutine(WaitForWWWResponse(getAPICall));
			}
		}
	}
	
	//passes through WWW response
	private IEnumerator WaitForWWWResponse(WWW response)
	{
		yield return response;

		if(response.responseHeaders != null && response.responseHeaders.ContainsKey("STATUS"))
		{
			int parse;
			if(int.TryParse(response.responseHeaders["STATUS"], out parse))
				_lastHTTPStatus = parse;
			else
				_lastHTTPStatus = 0;
		}
		else
		{
			_lastHTTPStatus = 0;
		}

		if (!string.IsNullOrEmpty(response.error)) {
			OnError(response);
		} else {
			OnSuccess(response);
		}
	}
	
	#endregion

	#region REST API Response Processing
	/// <summary>
	/// A transport success can still be an API error, so the reply's http_code decides. XML that
	/// cannot be parsed, or a missing or non-numeric http_code, goes to OnError with the exception
	/// message.
	/// </summary>
	private void OnSuccess(WWW response) 
	{
		XmlDocument doc = new XmlDocument();
		int http_code;
		try {
			doc.LoadXml(response.text);
			http_code = Int32.Parse(doc.GetElementsByTagName("http_code")[0].InnerXml);
		} catch(Exception e) {
			OnError(e.Message);
			return;
		}

		string decryptedData = string.Empty;
		XmlNode data = doc.GetElementsByTagName("Data")[0];
		if(data != null)
		{
			string encryptedData = data.InnerXml;
			decryptedData = DACrypto.Decrypt(encryptedData);
		}

		//Check HTTP response 200 or not
		if(http_code < 200 || http_code > 299) {
			//-Handle 403 Logout Error
			if(http_code == 403) {
				// A 403 only shows the panel and drops the active request. No failure callback
				// runs and the queue is not moved on here.
				_dataArcadeWidget.ShowErrorPanel(true,"You have been logged out because of a period of inactivity or because you logged in on another device.","","","Login");

				_activeRequest = null;
			} else {
				//-Handle Other HTTP Errors
				XmlNodeList errorList = doc.GetElementsByTagName("Error");
				if(errorList == null || errorList.Count == 0) {
					errorList = doc.GetElementsByTagName("error");
				}

				if(errorList != null && errorList.Count > 0) {
					// For example, code 404 with an Error element reading "missing" reports "404:
					// missing". A lowercase error element is tried when no Error element exists.
					string error_message = http_code.ToString() + ": " + errorList[0].InnerXml;
					OnError(error_message);
				} else {
					OnError(http_code.ToString());
				}
			}
			return;
		}

		if(_inErrorState) {
			_inErrorState = false;
			_dataArcadeWidget.ShowErrorPanel(false,"","","","");
		}

		// An internal handler takes precedence and must forward to the client itself. Only when
		// there is none does the client get the decrypted data directly.
		if(_activeRequest.onSuccess != null) {
			_activeRequest.onSuccess(decryptedData);
		} else if(_activeRequest.onSuccessClient != null) {
			_activeRequest.onSuccessClient(decryptedData);
		}

		_activeRequest = null;
		ProcessRequestQueue();
	}
	
	/// <summary>
	/// The response body, when present, is appended to the transport error on a new line.
	/// </summary>
	private void OnError(WWW response) 
	{
		string reason = response.error;
		if(response.text != string.Empty) {
			reason += "\n"+response.text;
		}
		OnError(reason);
	}

	private void OnError(string reason) 
	{
		print("[Data Arcade] Error string: "+reason);

		// As in OnSuccess, only one of the two failure callbacks runs, and the internal one takes
		// precedence.
		if(_activeRequest.onFailure != null) {
			_activeRequest.onFailure(reason);
		} 
		else if(_activeRequest.onFailureClient != null) {
			_activeRequest.onFailureClient(reason);
		}

		// Allow for infinite rety of data logging and "game_data" requests...
		if(IsLoggedIn) {
			// Only while logged in, a failed logging or game-data request goes back to the head of
			// the queue. It is then held for the panel's Retry or Quit choice.
			if(_activeRequest.APICall == API_Logging || _activeRequest.APICall == API_GameData) {
				_queue.Insert(0, _activeRequest);

				if (!_inErrorState) {
					_inErrorState = true;
				}

				_dataArcadeWidget.ShowErrorPanel(true,"Something is wrong.\nPlease check your internet connection.",reason,"Retry","Quit Game");
			}
		}
		
		//must be set to null, or everything will break, but must be set AFTER failure function
		_activeRequest = null;
		// A request held for retry waits for the error panel; after any other, the queue goes on.
		if(!_inErrorState) {
			ProcessRequestQueue();
		}
	}

	/// <summary>
	/// Resends the head of the queue without clearing _inErrorState. A further failure re-inserts
	/// the request, and a success clears the flag.
	/// </summary>
	public void OnErrorRetry()
	{
		ProcessRequestQueue();
	}

	/// <summary>
	/// Drops all queued requests and the login. The game status, universal ID and _inErrorState are
	/// left as they are.
	/// </summary>
	public void OnErrorAbort()
	{
		_queue = new List<APICallRequest>();
		_loginData = null;
		_lastUsername = string.Empty;
		_lastPassword = string.Empty;
		
		_activeRequest = null;
	}
	#endregion
}

/// <summary>
/// Holds one queued call. onSuccess and onFailure are internal handlers that run in place of the
/// client callbacks, and data is filled in further by ProcessRequestQueue before it is sent.
/// </summary>
class APICallRequest
{
	public string APICall;
	public string requestType;
	public Dictionary<string,string> data;
	public Action<string> onSuccess;
	public Action<string> onFailure;
	public Action<string> onSuccessClient;
	public Action<string> onFailureClient;
	public bool setPlatform;

	public APICallRequest(string APICall, string requestType, Dictionary<string,string> data, Action<string> onSuccess, Action<string> onFailure, Action<string> onSuccessClient, Action<string> onFailureClient, bool setPlatform)
	{
		this.APICall = APICall;
		this.requestType = requestType;
		this.data = data;
		this.onSuccess = onSuccess;
		this.onFailure = onFailure;
		this.onSuccessClient = onSuccessClient;
		this.onFailureClient = onFailureClient;
		this.setPlatform = setPlatform;
	}
}
