// Stand-in for part of Unity's engine: WWW, a web request a coroutine can wait on (engine not rebuilt). The request is real (HttpClient).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW : CustomYieldInstruction
	{
		static readonly HttpClient client = new HttpClient();

		readonly ManualResetEventSlim finished = new ManualResetEventSlim();
		byte[] data = new byte[0];
		string errorText;

		// A GET request to url, started at once.
		public WWW(string url)
		{
			Start(url, null, null);
		}

		// A POST of postData (a GET when postData is null) with the given request headers.
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			Start(url, postData, headers);
		}

		void Start(string url, byte[] postData, Dictionary<string, string> headers)
		{
			HttpRequestMessage request;
			try {
				request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null) {
					request.Content = new ByteArrayContent(postData);
				}
				if (headers != null) {
					foreach (KeyValuePair<string, string> h in headers) {
						// HttpClient sets the length itself.
						if (string.Equals(h.Key, "Content-Length", StringComparison.OrdinalIgnoreCase)) continue;
						if (request.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)) {
							request.Content.Headers.Remove(h.Key);
							request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
						else {
							request.Headers.Remove(h.Key);
							request.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
					}
				}
			}
			catch (Exception e) {
				errorText = e.Message;
				finished.Set();
				return;
			}
			Task.Run(() => Send(request));
		}

		async Task Send(HttpRequestMessage request)
		{
			try {
				using (HttpResponseMessage response = await client.SendAsync(request).ConfigureAwait(false)) {
					data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!response.IsSuccessStatusCode) {
						errorText = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
			}
			catch (Exception e) {
				errorText = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
			finally {
				request.Dispose();
				finished.Set();
			}
		}

		// While the request is on the wire a frame lasts at least its real time, as frames do in Unity, so
		// that game-time timeouts (MyHttpRequest's 7 s) are real seconds.
		public override bool keepWaiting => !finished.Wait(TimeSpan.FromSeconds(Time.unscaledDeltaTime));

		bool done => finished.IsSet;

		public bool isDone => done;

		// Null on success, else e.g. "404 Not Found" or why the request failed.
		public string error => done ? errorText : null;

		public byte[] bytes => done ? data : new byte[0];

		public string text => done ? Encoding.UTF8.GetString(data) : "";

		public static string EscapeURL(string s)
		{
			return s == null ? null : Uri.EscapeDataString(s);
		}
	}
}
