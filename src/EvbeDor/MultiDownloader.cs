/*
 * Runs a list of Downloader objects, one at a time when m_parallel_load is 0, otherwise in batches
 * of that size. It sets itself as each downloader's delegate, so DownloadSuccess and
 * DownloadFailed sort the items into completed and failed lists. Progress and final totals go to
 * the IMultiDownloader delegate. StartDownloading begins the run, Invalidate stops it, and
 * resumeFailedRequest and retryFailedRequest run again over only the failed downloaders.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EvbeDor
{
    public sealed class MultiDownloader : IDownloader
    {
        /// <summary>
        /// The list passed to the constructor is stored, not copied, and is consumed from the front
        /// with RemoveAt, so the caller's list empties as the downloads run.
        /// </summary>
        [SerializeField]
        List<Downloader> m_taskQueue;
        IMultiDownloader m_delegate;
        Task m_task;
        List<Downloader> m_failedTask;
        List<Downloader> m_completeTask;
        /// <summary>
        /// The progress denominator: set at construction and reset only by retryFailedRequest.
        /// </summary>
        int m_totalTasks;
		/// <summary>
		/// 0 means sequential; a positive value is the batch size, and SetParallelTask must also
		/// supply the MonoBehaviour the batches run on.
		/// </summary>
		int m_parallel_load;
		MonoBehaviour m_mono;

        /// <summary>
        /// Cleared while a run is active; the sequential loop checks it every pass, so Invalidate
        /// stops the run after the download in progress.
        /// </summary>
        [SerializeField]
        bool m_idle = true;

        private MultiDownloader(){}

        public MultiDownloader(List<Downloader> p_tasks,IMultiDownloader d = null)
        {
            m_taskQueue = p_tasks;
            m_delegate = d;
            m_totalTasks = m_taskQueue.Count;
            m_task = null;
			m_parallel_load = 0;
        }

        void Awake()
        {
        }
		
		public void SetParallelTask( int parallel_load, MonoBehaviour mono )
		{
			m_parallel_load = parallel_load;
			m_mono = mono;
		}

        public void SetDelegate(IMultiDownloader d)
        {
            m_delegate = d;
        }
        
        /// <summary>
        /// A second call while a run exists returns the same task instead of starting another;
        /// decompress is passed to every downloader.
        /// </summary>
        public Task StartDownloading(bool decompress = false)
        {
            if (m_idle && null == m_task)
            {
                m_idle = false;
                m_task = Task.Create(ProcessHttpTaskQueue(decompress));
            }
            return m_task;
        }

        /// <summary>
        /// Kills the running task and allows a new start; the completed and failed lists are kept.
        /// </summary>
        public void Invalidate()
        {
            if (null != m_task)
            {
                m_task.Kill();
            }
            m_task = null;
            m_idle = true;
        }

        /// <summary>
        /// Keeps the completed list and the total, so with 10 files, 7 done and 3 failed, progress
        /// resumes counting from 7 toward 10.
        /// </summary>
        public Task resumeFailedRequest(bool decompress = false)
        {
            if (null != m_failedTask && m_failedTask.Count > 0)
            {
                if (null != m_task)
                {
                    m_task.Kill();
                }
                m_task = null;
                m_idle = true;
                m_taskQueue = m_failedTask;
                m_failedTask = null;
                return StartDownloading(decompress);
            }
            return null;
        }

        /// <summary>
        /// Clears the completed list and sets the total to the failed count, so the same 3 failures
        /// report progress from 0 of 3.
        /// </summary>
        public Task retryFailedRequest(bool decompress = false)
        {
            if (null != m_failedTask && m_failedTask.Count > 0)
            {
                if (null != m_completeTask)
                {
                    m_completeTask.Clear();
                }
                if (null != m_task)
                {
                    m_task.Kill();
                }
                m_task = null;
                m_idle = true;
                m_taskQueue = m_failedTask;
                m_failedTask = null;
                m_totalTasks = m_taskQueue.Count;
                return StartDownloading(decompress);
            }
            return null;
        }

        public int GetFailedCount()
        {
            if (null != m_failedTask)
            {
                return m_failedTask.Count;
            }
            return 0;
        }

        System.Collections.IEnumerator ProcessHttpTaskQueue(bool decompress = false)
        {
			if( 0 == m_parallel_load )
			{
	            while (null != m_taskQueue && m_taskQueue.Count > 0 && !m_idle)
	            {
	                var downloader = m_taskQueue[0];
	                downloader.SetDelegate(this);
	                downloader.Invalidate();
	                // The downloader's success or failure callback runs before this wait ends, so
	                // the progress reported right after already includes it.
	                yield return downloader.StartDownload(decompress).UntilDone;
	                m_taskQueue.RemoveAt(0);

	                if (null != m_delegate)
	                {
	                    int completeCount = null == m_completeTask ? 0 : m_completeTask.Count;
	                    int failedCount = null == m_failedTask ? 0 : m_failedTask.Count;
	                    m_delegate.DownloadProgress(completeCount, failedCount, m_totalTasks);
	                }
	            }

	            m_idle = true;

	            if (null != m_delegate)
	            {
	                int failCount = null == m_failedTask ? 0 : m_failedTask.Count;
	                m_delegate.AllDownloadComplete(failCount);
	            }
			}
			else
			{
				// Each pass takes up to m_parallel_load items; with 5 queued and a load of 2, the
				// batches are 2, 2 and 1, and the continue skips the unused slots of the last
				// batch.
				while (null != m_taskQueue && m_taskQueue.Count > 0 && !m_idle)
				{
					ParallelTasks pTask = new ParallelTasks( m_mono );

					for( int i = 0; i < m_parallel_load; ++i )
					{
						if( 0 >= m_taskQueue.Count)
							continue;

						var downloader = m_taskQueue[0];
						downloader.SetDelegate(this);
						downloader.Invalidate();


						pTask.addTask(downloader.StartDownload(decompress));						
						m_taskQueue.RemoveAt(0);
					}

					pTask.Start();

					//deferring tasks until current loaded ones are finished
					yield return pTask.UntilDone;
				}

				m_idle = true;

				// In this mode progress is reported from DownloadSuccess, not per batch, so a
				// failure triggers no progress report.
				if(null != m_delegate)
				{
	                int failCount = null == m_failedTask ? 0 : m_failedTask.Count;
	                m_delegate.AllDownloadComplete(failCount);
				}
			}
        }

        void AddIntoFailedList(Downloader downloader)
        {
            if (null == m_failedTask)
            {
                m_failedTask = new List<Downloader>();
            }
            m_failedTask.Add(downloader);
        }

        void AddIntoCompletedList(Downloader downloader)
        {
            if (null == m_completeTask)
            {
                m_completeTask = new List<Downloader>();
            }
            m_completeTask.Add(downloader);
        }
        
        /// <summary>
        /// Called by the Downloader because SetDelegate(this) was set. The delegate's per-file
        /// callback runs before the item is counted as complete.
        /// </summary>
        public void DownloadSuccess(Downloader downloader,WWW www,string path)
        {
            if (null != m_delegate)
            {
                m_delegate.SingleDownloadSuccess(downloader, www, path);
            }
            D.Log("Downloading Success for file = " + downloader.GetFileName() + " At Path = " + downloader.GetCompletePath() );
            AddIntoCompletedList(downloader);

            if(m_delegate != null && (m_parallel_load > 0) ) // this counter is used only for parallel mode
            {
                int completeCount = null == m_completeTask ? 0 : m_completeTask.Count;
                int failedCount = null == m_failedTask ? 0 : m_failedTask.Count;
                m_delegate.DownloadProgress(completeCount, failedCount, m_totalTasks);
            }
        }

        /// <summary>
        /// The failed downloader is kept so that resumeFailedRequest or retryFailedRequest can
        /// queue it again.
        /// </summary>
        public void DownloadFailed(Downloader downloader, WWW www)
        {
            if (null != m_delegate)
            {
                m_delegate.SingleDownloadFailed(downloader, www);
            }
            D.Log("Downloading Failed for file = " + downloader.GetFileName() + " From url = " + downloader.GetUrl() );
            AddIntoFailedList(downloader);
        }
    }
}
