// Stand-in for the Unity engine: WWW and UnityWebRequest over real HTTP; UNITY_URL_REDIRECT sends every outside request to the services stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>One HTTP exchange, run on a worker thread; the frame loop polls isDone, which turns true at the start of a frame.</summary>
	internal sealed class HttpExchange
	{
		/// <summary>
		/// Every request here times out after 30 seconds with the error "Request timeout", whereas
		/// Unity's requests have no timeout unless one is set.
		/// </summary>
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

		public volatile bool done;
		public byte[] body = new byte[0];
		public string error;
		public long status;
		public Dictionary<string, string> headers = new Dictionary<string, string>();

		/// <summary>Where a URL is sent: loopback as it is; any other host to UNITY_URL_REDIRECT, keeping the host as the first path segment.</summary>
		internal static Uri Destination(string url)
		{
			var uri = new Uri(url);
			if (uri.IsLoopback)
				return uri;
			// Hosts other than loopback reach the network only through UNITY_URL_REDIRECT, and
			// without it the request fails, whereas Unity contacts the host itself.
			var redirect = Environment.GetEnvironmentVariable("UNITY_URL_REDIRECT");
			if (string.IsNullOrEmpty(redirect))
				return null;
			return new Uri(redirect.TrimEnd('/') + "/" + uri.Host + uri.PathAndQuery);
		}

		public HttpExchange(string method, string url, byte[] content, IDictionary<string, string> requestHeaders, Action finished = null)
		{
			Task.Run(async () =>
			{
				try
				{
					var destination = Destination(url);
					if (destination == null)
						throw new HttpRequestException("Cannot resolve destination host");
					var request = new HttpRequestMessage(new HttpMethod(method), destination);
					if (content != null)
						request.Content = new ByteArrayContent(content);
					foreach (var header in requestHeaders ?? new Dictionary<string, string>())
						if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
						{
							request.Content = request.Content ?? new ByteArrayContent(new byte[0]);
							request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
						}
						else
							request.Headers.TryAddWithoutValidation(header.Key, header.Value);
					using (var response = await client.SendAsync(request))
					{
						body = await response.Content.ReadAsByteArrayAsync();
						status = (long)response.StatusCode;
						foreach (var header in response.Headers.Concat(response.Content.Headers))
							headers[header.Key.ToUpperInvariant()] = string.Join(", ", header.Value);
						if (status >= 400)
							error = string.Format("{0} {1}", status, response.ReasonPhrase);
					}
				}
				catch (Exception e)
				{
					error = e is TaskCanceledException ? "Request timeout" : e.Message;
				}
				// As in Unity, a request is seen done on the frame loop, never in the frame that made it.
				Engine.Post(() =>
				{
					done = true;
					finished?.Invoke();
				});
			});
		}
	}

	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly HttpExchange exchange;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			var sent = new Dictionary<string, string>(headers ?? new Dictionary<string, string>());
			if (postData != null && !sent.Keys.Any(k => k.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)))
				sent["Content-Type"] = "application/x-www-form-urlencoded";
			exchange = new HttpExchange(postData == null ? "GET" : "POST", url, postData, sent);
		}

		public string url { get; private set; }
		public bool isDone { get { return exchange.done; } }
		public override bool keepWaiting { get { return !isDone; } }
		public string error { get { return isDone ? exchange.error : null; } }
		public byte[] bytes { get { return exchange.body; } }
		public string text { get { return Encoding.UTF8.GetString(exchange.body); } }
		public Dictionary<string, string> responseHeaders { get { return exchange.headers; } }

		public Texture2D texture
		{
			get
			{
				var texture = new Texture2D(8, 8);
				if (!texture.LoadImage(bytes))
					texture = new Texture2D(8, 8);
				return texture;
			}
		}

		public Texture2D textureNonReadable { get { return texture; } }
		public void LoadImageIntoTexture(Texture2D texture) { texture.LoadImage(bytes); }
		/// <summary>
		/// These audio, movie and asset bundle getters return empty objects and ignore the
		/// downloaded bytes, unlike Unity, which builds them from the response.
		/// </summary>
		public AudioClip GetAudioClip() { return new AudioClip(); }
		public MovieTexture GetMovieTexture() { return new MovieTexture(); }
		public AssetBundle assetBundle { get { return new AssetBundle(); } }
		public void Dispose() { }
	}

	public sealed class MovieTexture : Texture { }

	public sealed class AssetBundle : Object { }
}

namespace UnityEngine.Networking
{
	public class DownloadHandler
	{
		internal HttpExchange exchange;
		public byte[] data { get { return exchange == null ? null : exchange.body; } }
		public string text { get { return exchange == null ? null : Encoding.UTF8.GetString(exchange.body); } }
	}

	public class UnityWebRequest : IDisposable
	{
		readonly Dictionary<string, string> headers = new Dictionary<string, string>();
		readonly byte[] upload;
		HttpExchange exchange;

		public UnityWebRequest(string url, string method, byte[] upload = null)
		{
			this.url = url;
			this.method = method;
			this.upload = upload;
			downloadHandler = new DownloadHandler();
		}

		public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, "GET"); }
		public static UnityWebRequest Put(string uri, byte[] bodyData) { return new UnityWebRequest(uri, "PUT", bodyData); }
		public static UnityWebRequest Put(string uri, string bodyData) { return Put(uri, Encoding.UTF8.GetBytes(bodyData)); }

		public string url { get; set; }
		public string method { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		public bool isDone { get { return exchange != null && exchange.done; } }
		public string error { get { return isDone ? exchange.error : null; } }
		public long responseCode { get { return isDone ? exchange.status : -1; } }

		public void SetRequestHeader(string name, string value) { headers[name] = value; }

		public AsyncOperation Send()
		{
			var operation = new AsyncOperation();
			exchange = new HttpExchange(method, url, upload, headers, () => operation.isDone = true);
			if (downloadHandler != null)
				downloadHandler.exchange = exchange;
			return operation;
		}

		/// <summary>
		/// Does nothing in this stub, whereas Unity's Dispose frees the request and aborts one
		/// still running.
		/// </summary>
		public void Dispose() { }
	}
}
