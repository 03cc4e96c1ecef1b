// Stand-in for the game engine's WWW and WWWForm: real HTTP requests made with HttpClient. A
// coroutine that yields a WWW resumes once the response (or the error) has arrived, never in the
// frame the request was made; a later frame that checks it waits for the answer, so a request made
// in one frame is answered by the next.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine {

	public class WWWForm {
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
		public void AddField(string fieldName, int value) { AddField(fieldName, value.ToString()); }
	}

	public class WWW : CustomYieldInstruction {
		private static readonly HttpClient _client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		private readonly Task _request;
		private readonly int _frame = Time.frameCount;

		public string url { get; private set; }
		public string text { get; private set; } = "";
		public string error { get; private set; }
		public Dictionary<string, string> responseHeaders { get; private set; }
		public bool isDone { get { return _request.IsCompleted; } }
		public override bool keepWaiting { get { return Time.frameCount == _frame || !_request.Wait(_client.Timeout); } }

		public WWW(string url) : this(url, (WWWForm)null) { }
		public WWW(string url, WWWForm form) {
			this.url = url;
			HttpRequestMessage message = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, url);
			if(form != null) message.Content = new FormUrlEncodedContent(form.fields);
			_request = Send(message);
		}

		private async Task Send(HttpRequestMessage message) {
			try {
				using(HttpResponseMessage response = await _client.SendAsync(message).ConfigureAwait(false)) {
					text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
					var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					headers["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
					foreach(var h in response.Headers) headers[h.Key] = string.Join(",", h.Value);
					foreach(var h in response.Content.Headers) headers[h.Key] = string.Join(",", h.Value);
					responseHeaders = headers;
					if(!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			} catch(Exception e) {
				error = e.Message;
			}
		}

		public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }
		public static string EscapeURL(string s, Encoding e) { return Uri.EscapeDataString(s).Replace("%20", "+"); }
	}
}
