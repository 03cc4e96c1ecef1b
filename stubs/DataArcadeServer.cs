// Stand-in for the Data Arcade research server: a plain HTTP server on 127.0.0.1 that answers
// game_status, login (post: log in, delete: log out), game_log and game_data in the format that
// DASession reads: <xml><http_code>..</http_code><Data>..</Data></xml>, where Data is encrypted as
// DASession encrypts its requests (AES-CBC, PKCS7, key = UTF-8 of the game key, a block of 'x'
// before the text, Base64). It keeps the accounts, the sessions, each user's stored game data and
// every event received (its decrypted fields). Setting Fail makes it answer every request with that
// http_code until cleared.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;

namespace DataArcade {

	public class DataArcadeServer {

		/// <summary>The game id and key that the server and the main scene share unless a setting says otherwise.</summary>
		public const int DefaultGameId = 1;
		public const string DefaultKey = "zmb-standin-key!";
		public const int DefaultPort = 8642;

		private readonly int _gameId;
		private readonly byte[] _key;
		private readonly Dictionary<string, string> _accounts;
		private readonly Dictionary<string, string> _sessions = new Dictionary<string, string>();
		private readonly Dictionary<string, Dictionary<string, string>> _gameData = new Dictionary<string, Dictionary<string, string>>();
		private readonly List<Dictionary<string, string>> _events = new List<Dictionary<string, string>>();
		private readonly HttpListener _listener = new HttpListener();

		/// <summary>When above 0, every request is answered with this http_code and an error.</summary>
		public int Fail;
		/// <summary>The address to point the game's API path at, ending in '/'.</summary>
		public string Url { get; private set; }
		/// <summary>Called with each event's fields as it arrives.</summary>
		public event Action<Dictionary<string, string>> EventReceived;

		public DataArcadeServer(int gameId, string key, Dictionary<string, string> accounts) {
			_gameId = gameId;
			_key = Encoding.UTF8.GetBytes(key);
			_accounts = accounts;
		}

		/// <summary>Every event received so far, its decrypted fields, in order.</summary>
		public List<Dictionary<string, string>> Events { get { lock(_events) return _events.ToList(); } }

		/// <summary>The users logged in now.</summary>
		public List<string> LoggedIn { get { lock(_sessions) return _sessions.Values.ToList(); } }

		/// <summary>Listens on 127.0.0.1 at the port (0: a free one).</summary>
		public void Start(int port = 0) {
			if(port == 0) {
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			Url = "http://127.0.0.1:" + port + "/";
			_listener.Prefixes.Add(Url);
			_listener.Start();
			Task.Run(Serve);
		}

		public void Stop() { _listener.Close(); }

		private async Task Serve() {
			while(_listener.IsListening) {
				HttpListenerContext context;
				try { context = await _listener.GetContextAsync(); } catch(Exception) { return; }
				string body;
				try { body = Answer(context.Request); } catch(Exception e) { body = Reply(400, e.Message); }
				byte[] bytes = Encoding.UTF8.GetBytes(body);
				context.Response.ContentType = "text/xml";
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}

		private string Answer(HttpListenerRequest request) {
			var form = HttpUtility.ParseQueryString(request.HttpMethod == "POST" ? new StreamReader(request.InputStream).ReadToEnd() : request.Url.Query.TrimStart('?'));
			if(Fail > 0) return Reply(Fail, "The server could not answer.");
			if(form["ID"] != _gameId.ToString()) return Reply(404, "Unknown game.");
			var data = JsonSerializer.Deserialize<Dictionary<string, string>>(Decrypt(form["Data"]));
			string api = request.Url.AbsolutePath.Substring(request.Url.AbsolutePath.LastIndexOf('/') + 1);
			string user = null;
			if(form["ApiKey"] != null) lock(_sessions) _sessions.TryGetValue(form["ApiKey"], out user);
			switch(api) {
				case "game_status":
					return Reply(200, null, Status());
				case "login":
					if(form["_method"] == "DELETE") {
						lock(_sessions) _sessions.Remove(form["ApiKey"] ?? "");
						return Reply(200);
					}
					string password;
					if(!data.TryGetValue("Username", out user) || !_accounts.TryGetValue(user, out password) || !data.TryGetValue("Password", out string given) || given != password) {
						return Reply(401, "Wrong username or password.");
					}
					string apiKey = Guid.NewGuid().ToString("N");
					lock(_sessions) _sessions[apiKey] = user;
					return Reply(200, null, Status() + "<InClass>false</InClass><IsGameUnlocked>true</IsGameUnlocked><Continued>false</Continued><ApiKey>" + apiKey + "</ApiKey><UniversalID>" + SecurityElement.Escape(user) + "</UniversalID><ServerTime>" + DateTimeOffset.UtcNow.ToUnixTimeSeconds() + "</ServerTime>");
			}
			if(user == null) return Reply(403, "Not logged in.");
			if(api == "game_log") {
				lock(_events) _events.Add(data);
				EventReceived?.Invoke(data);
				return Reply(200);
			}
			if(api == "game_data") {
				lock(_gameData) {
					if(!_gameData.TryGetValue(user, out var stored)) _gameData[user] = stored = new Dictionary<string, string>();
					if(request.HttpMethod == "GET") return Reply(200, null, "<data_str>" + SecurityElement.Escape(JsonSerializer.Serialize(stored)) + "</data_str>");
					foreach(var pair in data.Where(p => p.Key != "GameKey" && p.Key != "Platform")) stored[pair.Key] = pair.Value;
				}
				return Reply(200);
			}
			return Reply(404, "Unknown request " + api + ".");
		}

		private static string Status() {
			return "<IsDataArcadeEnabled>true</IsDataArcadeEnabled><IsGameLoggingEnabled>true</IsGameLoggingEnabled><IsAnonymousLoggingEnabled>false</IsAnonymousLoggingEnabled><ShowOfflineWarning>false</ShowOfflineWarning>";
		}

		private string Reply(int code, string error = null, string data = null) {
			return "<xml><http_code>" + code + "</http_code>"
				+ (error != null ? "<Error>" + SecurityElement.Escape(error) + "</Error>" : "")
				+ (data != null ? "<Data>" + Encrypt("<xml>" + data + "</xml>") + "</Data>" : "") + "</xml>";
		}

		private Aes Cipher() {
			Aes aes = Aes.Create();
			aes.Key = _key;
			aes.Mode = CipherMode.CBC;
			aes.Padding = PaddingMode.PKCS7;
			return aes;
		}

		/// <summary>Any IV will do: the first block, the 'x' prefix, is dropped.</summary>
		private string Decrypt(string input) {
			using(Aes aes = Cipher()) {
				byte[] plain = aes.DecryptCbc(Convert.FromBase64String(input), new byte[16]);
				return Encoding.UTF8.GetString(plain, 16, plain.Length - 16);
			}
		}

		private string Encrypt(string text) {
			using(Aes aes = Cipher()) {
				return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(new string('x', 16) + text), RandomNumberGenerator.GetBytes(16)));
			}
		}
	}
}
