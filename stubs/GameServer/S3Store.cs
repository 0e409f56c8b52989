/*
 * Stand-in for Amazon S3: a path-style store on a folder (one sub-folder a bucket, one file an
 * object) that answers what the AWS SDK (AWSSDK.S3 3.7) sends for the game's saves and uploads:
 * PUT object (plain or aws-chunked body), GET and HEAD object, copy (PUT with x-amz-copy-source),
 * list objects (GET /bucket, versions 1 and 2) and list buckets (GET /), with the XML answers the
 * SDK reads. Signatures are not checked.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace GameServer
{
	public class S3Store
	{
		static readonly XNamespace ns = "http://s3.amazonaws.com/doc/2006-03-01/";
		readonly string root;

		public S3Store(string root)
		{
			this.root = root;
			Directory.CreateDirectory(root);
		}

		public string Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			HttpListenerResponse response = context.Response;
			string path = request.Url.AbsolutePath.TrimStart('/');
			int slash = path.IndexOf('/');
			string bucket = Uri.UnescapeDataString(slash < 0 ? path : path.Substring(0, slash));
			string key = slash < 0 ? "" : Uri.UnescapeDataString(path.Substring(slash + 1));
			if (bucket.Contains("..") || key.Split('/').Contains(".."))
				return Error(response, 400, "InvalidArgument", "bad name");
			string bucketDir = Path.Combine(root, bucket);
			string file = Path.Combine(bucketDir, key);

			if (bucket.Length == 0)
			{
				XElement buckets = new XElement(ns + "Buckets", Directory.GetDirectories(root).Select(d => new XElement(ns + "Bucket",
					new XElement(ns + "Name", Path.GetFileName(d)), new XElement(ns + "CreationDate", Directory.GetCreationTimeUtc(d).ToString("yyyy-MM-ddTHH:mm:ss.fffZ")))));
				return Xml(response, new XElement(ns + "ListAllMyBucketsResult", new XElement(ns + "Owner", new XElement(ns + "ID", "local"), new XElement(ns + "DisplayName", "local")), buckets), "list buckets");
			}
			if (key.Length == 0)
			{
				if (request.HttpMethod == "PUT")
				{
					Directory.CreateDirectory(bucketDir);
					return "create bucket";
				}
				return List(request, response, bucket, bucketDir);
			}
			switch (request.HttpMethod)
			{
				case "PUT":
					// A PUT to a bucket that was never created still succeeds here, because the
					// folders are made on demand; Amazon S3 answers NoSuchBucket instead.
					Directory.CreateDirectory(Path.GetDirectoryName(file));
					string source = request.Headers["x-amz-copy-source"];
					if (source != null)
					{
						string from = Path.Combine(root, Uri.UnescapeDataString(source.Split('?')[0].TrimStart('/')));
						if (!File.Exists(from) || from.Contains(".."))
							return Error(response, 404, "NoSuchKey", "The specified key does not exist.");
						File.Copy(from, file, true);
						return Xml(response, new XElement(ns + "CopyObjectResult", new XElement(ns + "LastModified", Modified(file).ToString("yyyy-MM-ddTHH:mm:ss.fffZ")), new XElement(ns + "ETag", ETag(file))), "copy");
					}
					byte[] body = Program.ReadBody(request);
					if ((request.Headers["x-amz-content-sha256"] ?? "").StartsWith("STREAMING") || (request.Headers["Content-Encoding"] ?? "").Contains("aws-chunked"))
						body = Unchunk(body);
					File.WriteAllBytes(file, body);
					response.Headers["ETag"] = ETag(file);
					return "put " + body.Length + " bytes";
				case "GET":
				case "HEAD":
					if (!File.Exists(file))
						return request.HttpMethod == "GET" ? Error(response, 404, "NoSuchKey", "The specified key does not exist.") : Status(response, 404);
					response.Headers["ETag"] = ETag(file);
					response.Headers["Last-Modified"] = Modified(file).ToString("R");
					if (request.HttpMethod == "HEAD")
					{
						response.ContentLength64 = new FileInfo(file).Length;
						return "head";
					}
					// The whole object is always sent and any Range header is ignored, whereas S3
					// answers a ranged GET with 206 and only the requested bytes.
					Program.Send(response, File.ReadAllBytes(file), "application/octet-stream");
					return "get";
			}
			// DELETE ends here with 405, while S3 removes the object.
			return Error(response, 405, "MethodNotAllowed", "not supported");
		}

		string List(HttpListenerRequest request, HttpListenerResponse response, string bucket, string bucketDir)
		{
			if (!Directory.Exists(bucketDir))
				return Error(response, 404, "NoSuchBucket", "The specified bucket does not exist");
			string prefix = request.QueryString["prefix"] ?? "";
			string after = request.QueryString["start-after"] ?? request.QueryString["marker"] ?? request.QueryString["continuation-token"] ?? "";
			int max = int.TryParse(request.QueryString["max-keys"], out int m) ? m : 1000;
			// The delimiter parameter is ignored, so no CommonPrefixes are returned and every key
			// under the prefix is listed flat, unlike S3.
			var keys = Directory.GetFiles(bucketDir, "*", SearchOption.AllDirectories)
				.Select(f => Path.GetRelativePath(bucketDir, f).Replace(Path.DirectorySeparatorChar, '/'))
				.Where(k => k.StartsWith(prefix, StringComparison.Ordinal) && string.CompareOrdinal(k, after) > 0)
				.OrderBy(k => k, StringComparer.Ordinal).ToList();
			bool truncated = keys.Count > max;
			keys = keys.Take(max).ToList();
			bool v2 = request.QueryString["list-type"] == "2";
			XElement result = new XElement(ns + "ListBucketResult",
				new XElement(ns + "Name", bucket), new XElement(ns + "Prefix", prefix), new XElement(ns + "MaxKeys", max),
				new XElement(ns + "IsTruncated", truncated ? "true" : "false"),
				keys.Select(k => new XElement(ns + "Contents",
					new XElement(ns + "Key", k),
					new XElement(ns + "LastModified", Modified(Path.Combine(bucketDir, k)).ToString("yyyy-MM-ddTHH:mm:ss.fffZ")),
					new XElement(ns + "ETag", ETag(Path.Combine(bucketDir, k))),
					new XElement(ns + "Size", new FileInfo(Path.Combine(bucketDir, k)).Length),
					new XElement(ns + "StorageClass", "STANDARD"))));
			if (v2)
			{
				result.Add(new XElement(ns + "KeyCount", keys.Count));
				if (truncated)
					result.Add(new XElement(ns + "NextContinuationToken", keys.Last()));
			}
			else if (truncated)
				result.Add(new XElement(ns + "NextMarker", keys.Last()));
			return Xml(response, result, "list " + keys.Count);
		}

		/// <summary>
		/// Reads an aws-chunked body ("size;chunk-signature=...\r\ndata\r\n" until size 0, then
		/// optional trailers) back into the object's bytes.
		/// </summary>
		static byte[] Unchunk(byte[] body)
		{
			using (MemoryStream output = new MemoryStream())
			{
				int at = 0;
				while (at < body.Length)
				{
					int end = IndexOfLine(body, at);
					if (end < 0)
						break;
					string header = Encoding.ASCII.GetString(body, at, end - at);
					int size = Convert.ToInt32(header.Split(';')[0].Trim(), 16);
					at = end + 2;
					if (size == 0)
						break;
					output.Write(body, at, size);
					at += size + 2;
				}
				return output.ToArray();
			}
		}

		static int IndexOfLine(byte[] data, int from)
		{
			for (int i = from; i + 1 < data.Length; i++)
			{
				if (data[i] == '\r' && data[i + 1] == '\n')
					return i;
			}
			return -1;
		}

		static string ETag(string file)
		{
			return "\"" + Convert.ToHexString(MD5.HashData(File.ReadAllBytes(file))).ToLowerInvariant() + "\"";
		}

		static DateTime Modified(string file)
		{
			return File.GetLastWriteTimeUtc(file);
		}

		static string Xml(HttpListenerResponse response, XElement element, string note)
		{
			Program.Send(response, Encoding.UTF8.GetBytes(new XDeclaration("1.0", "UTF-8", null) + "\n" + element.ToString(SaveOptions.DisableFormatting)), "application/xml");
			return note;
		}

		static string Status(HttpListenerResponse response, int code)
		{
			response.StatusCode = code;
			return "status " + code;
		}

		static string Error(HttpListenerResponse response, int code, string name, string message)
		{
			response.StatusCode = code;
			return Xml(response, new XElement("Error", new XElement("Code", name), new XElement("Message", message)), name);
		}
	}
}
