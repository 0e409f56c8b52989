/*
 * Sends GET and POST requests one at a time in the order they are queued, and uploads files
 * outside that queue. GET and POST wrap each request in an HttpTask, enqueue it and, when no loop
 * is running, start ProcessHttpTaskQueue. That coroutine runs the head task to completion before
 * it takes the next one. m_idle is the flag shared by these methods that keeps a single loop
 * running at a time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityExtensions;

namespace EvbeDor
{
	public class HttpService : CSingleton
	{
		Queue<HttpTask> m_taskQueue = new Queue<HttpTask>();
		/// <summary>
		/// True only while no queue loop runs. It is cleared before the loop starts, so a second
		/// request made before the loop ends does not launch a second loop.
		/// </summary>
		bool m_idle = true;
	
		public HttpService()
		{
		}

		void Awake()
		{
		}

		public HttpTask GET (string url, int tag, ServerType sType, GalnovoAction callback = null, bool retry = false, bool showError = false, bool waitMeta = false)
		{
			// When offline nothing is queued and the caller gets null, so callers must handle a
			// null task.
			if (EvbeDorUtilities.IsNetworkNotAvailable()) {return null;}
			HttpTask task = new HttpTask(ProcessUrl(url), tag, sType, callback, retry, showError, waitMeta);
			m_taskQueue.Enqueue(task);
			D.Warn(m_taskQueue.Count + " server calls in the queue", false);

			if (m_idle)
			{
				m_idle = false;
				this.StartTask(ProcessHttpTaskQueue());
			}
			return task;
		}

		public HttpTask POST (string url, string postData, int tag, ServerType sType, GalnovoAction callback = null, bool retry = false, bool showError = false, bool waitMeta = false)
		{
			if (EvbeDorUtilities.IsNetworkNotAvailable()) {return null;}
			HttpTask task = new HttpTask(ProcessUrl(url), postData, tag, sType, callback, retry, showError, waitMeta);
			m_taskQueue.Enqueue(task);
			D.Warn(m_taskQueue.Count + " server calls in the queue", false);

			if (m_idle)
			{
				m_idle = false;
				this.StartTask(ProcessHttpTaskQueue());
			}
			return task;
		}

		public void UploadFile(string url, List<string> filePaths, Dictionary<string, string> postJson)
		{
			WWWForm form = new WWWForm();

			foreach (KeyValuePair<string, string> post in postJson)
			{
				form.AddField(post.Key, post.Value);
			}
			
			foreach (string filePath in filePaths)
			{
				System.IO.FileInfo file = new System.IO.FileInfo(filePath);
				if (file.Exists)
				{
					byte[] fileData = System.IO.File.ReadAllBytes(filePath);
					// Paths that do not exist are skipped. Each existing file is sent under its
					// own name with an application/zip MIME type.
					form.AddBinaryData (file.Name, fileData, file.Name, "application/zip");
				}
			}

			StartCoroutine(UploadFileCoroutine(url, form));
		}
		
		IEnumerator ProcessHttpTaskQueue()
		{
			while(m_taskQueue.Count > 0 && !m_idle)
			{
				// The head task stays in the queue while it runs and is removed only after
				// UntilDone, so the count logged by GET and POST includes the request in flight.
				HttpTask httpTask = m_taskQueue.Peek();
				httpTask.StartRequest();

				yield return httpTask.UntilDone;
				m_taskQueue.Dequeue();
			}
			m_idle = true;
		}

		IEnumerator UploadFileCoroutine(string url, WWWForm form)
		{
			using (var www = new UnityEngine.WWW(url, form))
			{
				yield return www;
				if (string.IsNullOrEmpty(www.error))
				   D.Log("File uploaded", false);
				else
					D.Log("File upload failed", false);
			}

		}

		string ProcessUrl(string url)
		{
			return url;
		}
	}
}
