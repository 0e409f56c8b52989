/*
 * Downloads one file with WWW into a local folder, unpacking it first when asked (the DLC files are
 * LZMA-packed, as the bundled ones BundlerLoader reads), and reports the result to its IDownloader.
 * MultiDownloader runs many of them and reports to an IMultiDownloader.
 */
using System.Collections;
using System.IO;
using UnityEngine;

namespace EvbeDor
{
	public interface IDownloader
	{
		void DownloadSuccess(Downloader downloader, WWW www, string path);
		void DownloadFailed(Downloader downloader, WWW www);
	}

	public interface IMultiDownloader
	{
		void DownloadProgress(int completedCount, int failedCount, int totalCount);
		void AllDownloadComplete(int failCount);
		void SingleDownloadSuccess(Downloader downloader, WWW www, string path);
		void SingleDownloadFailed(Downloader downloader, WWW www);
	}

	public class Downloader
	{
		string m_url;
		string m_localPath;
		string m_fileName;
		int m_tag;
		IDownloader m_delegate;
		Task m_task;

		/// <summary>
		/// tag is the version of the file; localPath ends with a slash.
		/// </summary>
		public Downloader(string url, string localPath, string fileName, int tag, IDownloader d)
		{
			m_url = url;
			m_localPath = localPath;
			m_fileName = fileName;
			m_tag = tag;
			m_delegate = d;
		}

		public string GetUrl() { return m_url; }
		public string GetFileName() { return m_fileName; }
		public int GetTag() { return m_tag; }
		public string GetCompletePath() { return m_localPath + m_fileName; }

		public void SetDelegate(IDownloader d)
		{
			m_delegate = d;
		}

		/// <summary>
		/// Starts the download unless it is already running, and returns its task.
		/// </summary>
		public Task StartDownload(bool decompress = false)
		{
			if (m_task == null)
			{
				m_task = Task.Create(Download(decompress));
			}
			return m_task;
		}

		/// <summary>
		/// Stops a running download, so that StartDownload begins again.
		/// </summary>
		public void Invalidate()
		{
			if (m_task != null)
			{
				m_task.Kill();
			}
			m_task = null;
		}

		IEnumerator Download(bool decompress)
		{
			using (WWW www = new WWW(m_url))
			{
				yield return www;
				bool saved = false;
				if (string.IsNullOrEmpty(www.error))
				{
					try
					{
						Directory.CreateDirectory(m_localPath);
						File.WriteAllBytes(GetCompletePath(), decompress ? SevenZip.Compression.LZMA.SevenZipHelper.Decompress(www.bytes) : www.bytes);
						saved = true;
					}
					catch (System.Exception e)
					{
						D.Warn("Saving " + GetCompletePath() + " failed: " + e.Message);
					}
				}
				if (m_delegate != null)
				{
					if (saved)
					{
						m_delegate.DownloadSuccess(this, www, GetCompletePath());
					}
					else
					{
						m_delegate.DownloadFailed(this, www);
					}
				}
			}
		}

		/// <summary>
		/// Two downloaders are equal when they write the same file.
		/// </summary>
		public override bool Equals(object obj)
		{
			Downloader other = obj as Downloader;
			return other != null && other.GetCompletePath() == GetCompletePath();
		}

		public override int GetHashCode()
		{
			return GetCompletePath().GetHashCode();
		}
	}
}
