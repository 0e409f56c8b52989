/*
 * Stand-in for the Unity engine: WWW and WWWForm doing real HTTP (HttpClient), synchronously in the constructor
 * with a timeout so that runs are deterministic; file:// URLs read the file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = true }) { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

		// .lzma ("alone") of no bytes
		static readonly byte[] s_BlankPacked = { 93, 0, 0, 128, 0, 255, 255, 255, 255, 255, 255, 255, 255, 0, 131, 255, 251, 255, 255, 192, 0, 0, 0 };
		byte[] m_Bytes = new byte[0];
		Texture2D m_Texture;
		AssetBundle m_AssetBundle;

		public WWW(string url) : this(url, null, (Dictionary<string, string>)null, 0)
		{
		}

		public WWW(string url, WWWForm form) : this(url, form.data, form.headers, 0)
		{
		}

		public WWW(string url, byte[] postData, Hashtable headers) : this(url, postData, headers?.Cast<DictionaryEntry>().ToDictionary((e) => e.Key.ToString(), (e) => e.Value?.ToString() ?? ""), 0)
		{
		}

		WWW(string url, byte[] postData, Dictionary<string, string> headers, int unused)
		{
			this.url = url;
			responseHeaders = new Dictionary<string, string>();
			try
			{
				if (url.StartsWith("jar:", StringComparison.OrdinalIgnoreCase))
				{
					// a file packed in the app package, whose content isn't here: a blank one, in the packed
					// (.lzma) form the game unpacks
					m_Bytes = s_BlankPacked;
				}
				else if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				{
					string path = Uri.UnescapeDataString(url.Substring(7));
					if (File.Exists(path))
					{
						m_Bytes = File.ReadAllBytes(path);
					}
					else
					{
						error = "Couldn't open file " + path;
					}
				}
				else
				{
					Request(url, postData, headers);
				}
			}
			catch (Exception e)
			{
				error = e is TaskCanceledException || e is OperationCanceledException ? "Timed out" : (e.InnerException ?? e).Message;
			}
			isDone = true;
		}

		void Request(string url, byte[] postData, Dictionary<string, string> headers)
		{
			using HttpRequestMessage req = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, url);
			string contentType = "application/x-www-form-urlencoded";
			if (postData != null)
			{
				req.Content = new ByteArrayContent(postData);
			}
			if (headers != null)
			{
				foreach (KeyValuePair<string, string> h in headers)
				{
					if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
					{
						contentType = h.Value;
					}
					else if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value))
					{
						req.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
					}
				}
			}
			req.Content?.Headers.TryAddWithoutValidation("Content-Type", contentType);
			using System.Threading.CancellationTokenSource cts = new System.Threading.CancellationTokenSource(EngineHost.webTimeout);
			using HttpResponseMessage resp = s_Client.SendAsync(req, cts.Token).GetAwaiter().GetResult();
			m_Bytes = resp.Content.ReadAsByteArrayAsync(cts.Token).GetAwaiter().GetResult();
			foreach (KeyValuePair<string, IEnumerable<string>> h in resp.Headers.Concat(resp.Content.Headers))
			{
				responseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
			}
			string status = (int)resp.StatusCode + " " + resp.ReasonPhrase;
			responseHeaders["STATUS"] = "HTTP/" + resp.Version + " " + status;
			if (!resp.IsSuccessStatusCode)
			{
				error = status;
			}
		}

		public string url { get; private set; }
		public bool isDone { get; private set; }
		/// <summary>
		/// The constructor sets isDone before it returns, so this is always 1, while Unity's
		/// progress rises during a download.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public string error { get; private set; }
		public Dictionary<string, string> responseHeaders { get; private set; }
		public byte[] bytes { get { return m_Bytes; } }
		public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
		public Texture2D texture { get { return m_Texture ??= ImageSize(m_Bytes, url); } }
		/// <summary>
		/// Gives an empty bundle named after the URL whatever was downloaded, while Unity loads the
		/// bundle from the downloaded bytes.
		/// </summary>
		public AssetBundle assetBundle { get { return m_AssetBundle ??= new AssetBundle { name = url }; } }

		public void Dispose() { }

		// a blank texture the size of the downloaded PNG or JPEG; other data gives Unity's 8x8 question-mark texture
		static Texture2D ImageSize(byte[] b, string name)
		{
			int w = 8, h = 8;
			if (b.Length > 24 && b[0] == 0x89 && b[1] == (byte)'P' && b[2] == (byte)'N' && b[3] == (byte)'G')
			{
				w = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
				h = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
			}
			else if (b.Length > 4 && b[0] == 0xFF && b[1] == 0xD8)
			{
				for (int i = 2; i + 9 < b.Length && b[i] == 0xFF; i += 2 + ((b[i + 2] << 8) | b[i + 3]))
				{
					byte marker = b[i + 1];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						h = (b[i + 5] << 8) | b[i + 6];
						w = (b[i + 7] << 8) | b[i + 8];
						break;
					}
				}
			}
			return new Texture2D(w, h) { name = name };
		}

		public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? "").Replace("%20", "+"); }
	}

	public sealed class WWWForm
	{
		readonly List<KeyValuePair<string, object>> m_Fields = new List<KeyValuePair<string, object>>();
		readonly List<string[]> m_FileInfo = new List<string[]>();
		readonly string m_Boundary = "----standin" + Guid.NewGuid().ToString("N").Substring(0, 16);

		public void AddField(string fieldName, string value) { m_Fields.Add(new KeyValuePair<string, object>(fieldName, value ?? "")); }

		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			m_Fields.Add(new KeyValuePair<string, object>(fieldName, contents));
			m_FileInfo.Add(new[] { fieldName, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream" });
		}

		bool multipart { get { return m_FileInfo.Count > 0; } }

		public Dictionary<string, string> headers
		{
			get
			{
				return new Dictionary<string, string> { { "Content-Type", multipart ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded" } };
			}
		}

		public byte[] data
		{
			get
			{
				if (!multipart)
				{
					return Encoding.UTF8.GetBytes(string.Join("&", m_Fields.Select((f) => WWW.EscapeURL(f.Key) + "=" + WWW.EscapeURL((string)f.Value))));
				}
				MemoryStream ms = new MemoryStream();
				int file = 0;
				foreach (KeyValuePair<string, object> f in m_Fields)
				{
					StringBuilder head = new StringBuilder("--" + m_Boundary + "\r\n");
					if (f.Value is byte[] b)
					{
						string[] info = m_FileInfo[file++];
						head.Append("Content-Disposition: form-data; name=\"" + f.Key + "\"; filename=\"" + info[1] + "\"\r\nContent-Type: " + info[2] + "\r\n\r\n");
						ms.Write(Encoding.UTF8.GetBytes(head.ToString()));
						ms.Write(b);
					}
					else
					{
						head.Append("Content-Disposition: form-data; name=\"" + f.Key + "\"\r\n\r\n" + f.Value);
						ms.Write(Encoding.UTF8.GetBytes(head.ToString()));
					}
					ms.Write(Encoding.UTF8.GetBytes("\r\n"));
				}
				ms.Write(Encoding.UTF8.GetBytes("--" + m_Boundary + "--\r\n"));
				return ms.ToArray();
			}
		}
	}
}
