/*
 * Stand-in for the game server and its S3 store. One console program with two HttpListeners on
 * 127.0.0.1: the game server (GAME_SERVER_PORT, default 8642) and a small path-style S3 replacement
 * on a folder (GAME_S3_PORT, default 8643). This file holds the settings, the listener loops, the
 * one-line request log and the wire format that src/EvbeDor/HttpTask.cs and Response.cs define:
 * the request body is plain UTF-8 JSON with GB_CHECKSUM in the query string, the reply body is a
 * zlib (RFC 1950) stream of JSON with status_data, call_data (RC4 under e_token, then Base64),
 * config_data and files_data, and the reply's GB_CHECKSUM header is sha1hex(sha1hex(body) + salt)
 * over the compressed bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public static class Settings
	{
		public static string Get(string name, string fallback)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? fallback : value;
		}

		public static readonly int GamePort = int.Parse(Get("GAME_SERVER_PORT", "8642"));
		public static readonly int S3Port = int.Parse(Get("GAME_S3_PORT", "8643"));
		public static readonly string DataDir = Get("GAME_SERVER_DATA", Path.Combine(Path.GetTempPath(), "game-server-data"));
		// The values BH6Service.Init gives HttpTask.security_salt and HttpTask.e_token.
		public static readonly string Salt = Get("GAME_SECURITY_SALT", "YOUR_SECURITY_SALT");
		public static readonly string Token = Get("GAME_E_TOKEN", "YOUR_E_TOKEN");
		public static readonly string Region = Get("GAME_S3_REGION", "us-east-1");
		public static readonly string StateBucket = Get("GAME_S3_BUCKET", "game-state");
		public static readonly string CmsBucket = Get("GAME_S3_CMS_BUCKET", "game-cms");
		public static readonly string DlcBaseUrl = Get("GAME_DLC_BASE_URL", "http://127.0.0.1:" + Get("GAME_S3_PORT", "8643") + "/dlc/");
		// TextDownloader reads "<path>/<name>.<version>.<ext>" and saves <name> where Text reads it (localized.csv);
		// version 0 asks for no download.
		public static readonly string LocalizationFile = Get("GAME_LOCALIZATION_FILE", "lang/localized.csv.0.zip");
		public static readonly string LiveVersion = Get("GAME_LIVE_VERSION", "");
		public static readonly int StartGems = int.Parse(Get("GAME_START_GEMS", "0"));
		public static readonly int PriceEnergy = int.Parse(Get("GAME_PRICE_ENERGY", "1"));
		public static readonly int PriceResearch = int.Parse(Get("GAME_PRICE_RESEARCH", "1"));
		public static readonly int PriceRetry = int.Parse(Get("GAME_PRICE_RETRY", "1"));
		public static readonly int TalentPointMax = int.Parse(Get("GAME_TALENT_POINT_MAX", "10"));
		public static readonly int TalentPointSeconds = int.Parse(Get("GAME_TALENT_POINT_SECONDS", "300"));
		public static readonly string MetaDir = FindMetaDir();

		static string FindMetaDir()
		{
			string set = Environment.GetEnvironmentVariable("GAME_META_DIR");
			if (!string.IsNullOrEmpty(set))
				return set;
			foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
			{
				for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					string candidate = Path.Combine(dir.FullName, "data", "meta");
					if (Directory.Exists(candidate))
						return candidate;
				}
			}
			throw new DirectoryNotFoundException("data/meta not found; set GAME_META_DIR");
		}
	}

	public static class Program
	{
		public static void Main(string[] args)
		{
			HttpListener[] listeners = Start(Settings.GamePort, Settings.S3Port, Settings.DataDir);
			Console.WriteLine("game server stand-in on http://127.0.0.1:" + Settings.GamePort + "/, S3 stand-in on http://127.0.0.1:" + Settings.S3Port + ", meta " + Settings.MetaDir + ", state " + Settings.DataDir);
			while (listeners[0].IsListening && listeners[1].IsListening)
				System.Threading.Thread.Sleep(500);
		}

		/// <summary>
		/// Starts both listeners (in this process, e.g. for tests; the settings are read from the environment
		/// once, so the first call's ports and folder hold); closing the returned listeners stops them.
		/// </summary>
		public static HttpListener[] Start(int gamePort, int s3Port, string dataDir)
		{
			Environment.SetEnvironmentVariable("GAME_SERVER_PORT", gamePort.ToString());
			Environment.SetEnvironmentVariable("GAME_S3_PORT", s3Port.ToString());
			Environment.SetEnvironmentVariable("GAME_SERVER_DATA", dataDir);
			Directory.CreateDirectory(Settings.DataDir);
			Game game = new Game(new Meta(Settings.MetaDir), Path.Combine(Settings.DataDir, "players"));
			S3Store s3 = new S3Store(Path.Combine(Settings.DataDir, "s3"));
			// The content the game downloads from dlc_base_url ships in data/dlc and is served from the "dlc" bucket.
			string dlc = Path.Combine(Path.GetDirectoryName(Settings.MetaDir.TrimEnd('/', '\\')), "dlc");
			foreach (string file in Directory.Exists(dlc) ? Directory.GetFiles(dlc, "*", SearchOption.AllDirectories) : new string[0])
			{
				string to = Path.Combine(Settings.DataDir, "s3", "dlc", Path.GetRelativePath(dlc, file));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(file, to, true);
			}
			HttpListener[] listeners = { Listen(Settings.GamePort), Listen(Settings.S3Port) };
			_ = Serve(listeners[0], Settings.GamePort, game.Handle);
			_ = Serve(listeners[1], Settings.S3Port, s3.Handle);
			return listeners;
		}

		static HttpListener Listen(int port)
		{
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			return listener;
		}

		static async Task Serve(HttpListener listener, int port, Func<HttpListenerContext, string> handler)
		{
			while (listener.IsListening)
			{
				HttpListenerContext context = await listener.GetContextAsync();
				_ = Task.Run(() =>
				{
					string note;
					try
					{
						note = handler(context);
					}
					catch (Exception ex)
					{
						note = "failed: " + ex.Message;
						try { context.Response.StatusCode = 500; } catch (InvalidOperationException) { }
					}
					Console.WriteLine(DateTime.UtcNow.ToString("HH:mm:ss") + " :" + port + " " + context.Request.HttpMethod + " " + context.Request.RawUrl + " -> " + context.Response.StatusCode + " " + note);
					try { context.Response.Close(); } catch (Exception) { }
				});
			}
		}

		public static byte[] ReadBody(HttpListenerRequest request)
		{
			using (MemoryStream memory = new MemoryStream())
			{
				request.InputStream.CopyTo(memory);
				return memory.ToArray();
			}
		}

		public static void Send(HttpListenerResponse response, byte[] body, string contentType)
		{
			response.ContentType = contentType;
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
		}
	}

	/// <summary>
	/// The encodings of the protocol: checksum, zlib, RC4 and the reply envelope.
	/// </summary>
	public static class Wire
	{
		public static string Checksum(byte[] data, string salt)
		{
			string first = Convert.ToHexString(SHA1.HashData(data)).ToLowerInvariant();
			return Convert.ToHexString(SHA1.HashData(Encoding.ASCII.GetBytes(first + salt))).ToLowerInvariant();
		}

		public static byte[] Zlib(string text)
		{
			using (MemoryStream memory = new MemoryStream())
			{
				using (ZLibStream zlib = new ZLibStream(memory, CompressionLevel.Optimal))
				{
					byte[] bytes = Encoding.UTF8.GetBytes(text);
					zlib.Write(bytes, 0, bytes.Length);
				}
				return memory.ToArray();
			}
		}

		public static byte[] Rc4(byte[] key, byte[] data)
		{
			byte[] s = new byte[256];
			for (int i = 0; i < 256; i++)
				s[i] = (byte)i;
			for (int i = 0, j = 0; i < 256; i++)
			{
				j = (j + s[i] + key[i % key.Length]) & 255;
				(s[i], s[j]) = (s[j], s[i]);
			}
			byte[] output = new byte[data.Length];
			for (int n = 0, i = 0, j = 0; n < data.Length; n++)
			{
				i = (i + 1) & 255;
				j = (j + s[i]) & 255;
				(s[i], s[j]) = (s[j], s[i]);
				output[n] = (byte)(data[n] ^ s[(s[i] + s[j]) & 255]);
			}
			return output;
		}

		public static string EncodeCallData(JToken data)
		{
			byte[] plain = Encoding.UTF8.GetBytes((data ?? new JObject()).ToString(Formatting.None));
			return Convert.ToBase64String(Rc4(Encoding.UTF8.GetBytes(Settings.Token), plain));
		}

		/// <summary>
		/// Writes a reply as HttpTask reads it: zlib-compressed JSON and the GB_CHECKSUM header.
		/// </summary>
		public static void Reply(HttpListenerResponse response, JObject envelope)
		{
			byte[] body = Zlib(envelope.ToString(Formatting.None));
			response.Headers["GB_CHECKSUM"] = Checksum(body, Settings.Salt);
			Program.Send(response, body, "application/octet-stream");
		}

		public static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}
	}
}
