/*
 * Runs a list of Downloader objects as one EvbeDor.Task coroutine, either one at a time or, when
 * SetParallelTask gave a positive count, in batches run through ParallelTasks on the given
 * MonoBehaviour. Each Downloader gets this object as its delegate, so DownloadSuccess and
 * DownloadFailed sort it into the completed or failed list and forward the result to the
 * IMultiDownloader. m_idle and m_task together gate a run: StartDownloading starts one only when
 * idle with no task held, and Invalidate, resumeFailedRequest and retryFailedRequest kill the task
 * and reset both. SetParallelTask must come before StartDownloading, since the coroutine picks its
 * mode once on entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvbeDor{
	public sealed class MultiDownloader:IDownloader{
		/// <summary>
		/// Pending downloaders; the constructor stores the caller's list itself, so running the
		/// downloads removes items from that same list.
		/// </summary>
		[SerializeField]
		private List<Downloader> m_taskQueue;
		private IMultiDownloader m_delegate = null;
		private Task m_task = null;
		private List<Downloader> m_failedTask = null;
		private List<Downloader> m_completeTask = null;
		/// <summary>
		/// Denominator for progress reports: the queue size at construction, reset to the failed
		/// count by retryFailedRequest but left unchanged by resumeFailedRequest.
		/// </summary>
		private int m_totalTasks = 0;
		/// <summary>
		/// Zero downloads one item at a time; a positive value is the batch size handed to
		/// ParallelTasks.
		/// </summary>
		private int m_parallel_load = 0;
		private MonoBehaviour m_mono = null;
		/// <summary>
		/// False while a run is in progress; both loops test it on each pass, so setting it true
		/// stops them before the next item.
		/// </summary>
		[SerializeField]
		private bool m_idle = true;

		private MultiDownloader(){}

		#region public_methoid
		public MultiDownloader(List<Downloader> p_tasks ,IMultiDownloader d = null){
			this.m_taskQueue = p_tasks;
			this.m_delegate = d;
			this.m_totalTasks = m_taskQueue.Count;
			this.m_task = null;
			this.m_parallel_load = 0;
		}
		#endregion
		private void Awake(){
			
		}
		#region public_method
		public void SetParallelTask(int parallel_load , MonoBehaviour mono){
			this.m_parallel_load = parallel_load;
			this.m_mono = mono;
		}

		public void SetDelegate(IMultiDownloader d){
			this.m_delegate = d;
		}

		/// <summary>
		/// After a run ends m_idle is true again but m_task still holds the finished task, so a
		/// later call returns that task instead of starting a new one until Invalidate or a retry
		/// clears it.
		/// </summary>
		public EvbeDor.Task StartDownloading(bool decompress = false){
			if(m_idle && m_task == null){
				m_idle = false;
				m_task = EvbeDor.Task.Create (this.ProcessHttpTaskQueue (decompress));
			}
			return m_task;
		}
		#endregion
		public void Invalidate(){
			if(m_task != null){
				m_task.Kill();
			}
			m_task = null;
			m_idle = true;
		}
		/// <summary>
		/// Requeues only the failed downloaders but keeps the completed list and total; with 3
		/// failures out of 10, progress continues from 7 completed out of 10.
		/// </summary>
		public EvbeDor.Task resumeFailedRequest(bool decompress = false){
			if(m_failedTask != null && m_failedTask.Count > 0){
				if(m_task != null){
					m_task.Kill ();
				}
				m_task = null;
				m_idle = true;
				m_taskQueue = m_failedTask;
				m_failedTask = null;
				return StartDownloading (decompress);
			}
			return null;
		}

		/// <summary>
		/// Starts the count afresh: with 3 failures out of 10, the completed list is cleared and
		/// the total becomes 3, so progress runs from 0 up to 3 of 3.
		/// </summary>
		public EvbeDor.Task retryFailedRequest(bool decompress = false){
			if(m_failedTask != null && m_failedTask.Count > 0){
				if(m_completeTask != null){
					m_completeTask.Clear();
				}
				if(m_task != null){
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

		public int GetFailedCount(){
			if(m_failedTask != null){
				return m_failedTask.Count;
			}
			return 0;
		}

		//parallel_load は SetParallelTask で指定する
		private IEnumerator ProcessHttpTaskQueue(bool decompress = false)
		{
			//parallel_load == 0 の場合ひとつづつダウンロードする
			if (m_parallel_load == 0) {
				// The head item stays queued until its download finishes, then it is removed and
				// progress is reported from the lists that the callbacks filled, whether that item
				// succeeded or failed.
				while (m_taskQueue != null && m_taskQueue.Count > 0 && !m_idle) {
					Downloader downloader = m_taskQueue [0];
					downloader.SetDelegate (this);
					downloader.Invalidate();
					yield return downloader.StartDownload (decompress).UntilDone;
					m_taskQueue.RemoveAt (0);
					if(m_delegate != null){
						int completeCount = m_completeTask != null?m_completeTask.Count:0;
						int failedCount = m_failedTask != null?m_failedTask.Count:0;
						m_delegate.DownloadProgress (completeCount , failedCount, m_totalTasks);
					}
				}
				this.m_idle = true; //終了したのでステータスを変更
				if (m_delegate != null) {
					int failCount = m_failedTask != null?m_failedTask.Count:0;
					m_delegate.AllDownloadComplete (failCount);
				}
			} else { //parallel_load が 0 よりおおきい場合指定ぶんだけ一度にダウンロードする
				// Each pass takes up to m_parallel_load items off the queue and waits for all of
				// them; with 5 items and a load of 2 the batches hold 2, 2 and 1, because the
				// spare iterations skip once the queue is empty.
				while (m_taskQueue != null && m_taskQueue.Count > 0 && !m_idle) {
					ParallelTasks pTask = new ParallelTasks(m_mono);
					for (int i = 0; i < m_parallel_load; i++) {
						if(m_taskQueue.Count == 0){ //TaskQueueにデータがもうない場合
							continue;
						}
						Downloader downloader = m_taskQueue [0];
						downloader.SetDelegate (this);
						downloader.Invalidate();
						pTask.addTask ( downloader.StartDownload (decompress) );
						m_taskQueue.RemoveAt (0);
					}
					pTask.Start();
					yield return pTask.UntilDone;
				}

				this.m_idle = true; //終了したのでステータスを変更
				//終わったら終了コールバック返す
				if (m_delegate != null) {
					int failCount = m_failedTask != null?m_failedTask.Count:0;
					m_delegate.AllDownloadComplete (failCount);
				}
			}
		}

		private void AddIntoFailedList(Downloader downloader){
			if(m_failedTask == null){
				m_failedTask = new List<Downloader> ();
			}
			m_failedTask.Add (downloader);
		}

		private void AddIntoCompletedList(Downloader downloader){
			if(m_completeTask == null){
				m_completeTask = new List<Downloader>();
			}
			m_completeTask.Add (downloader);
		}

		#region implementIMDelegateMethod
		public void DownloadSuccess (Downloader downloader,WWW www ,string path ) {
			if(m_delegate != null){
				m_delegate.SingleDownloadSuccess (downloader , www , path);
			}
			D.Log("Downloading Success for file = " + downloader.GetFileName () + " At Path = " + downloader.GetCompletePath (),false);
			AddIntoCompletedList (downloader);
			// Only parallel mode reports progress from here; the sequential loop reports after
			// each item itself, so progress is not sent twice.
			if(m_delegate!=null && m_parallel_load > 0 && m_delegate != null){
				int completeCount = m_completeTask != null?m_completeTask.Count:0;
				int failedCount = m_failedTask != null?m_failedTask.Count:0;
				m_delegate.DownloadProgress (completeCount , failedCount , m_totalTasks);
			}
		}
		public void DownloadFailed (Downloader downloader ,  WWW www ){
			if(m_delegate != null){
				m_delegate.SingleDownloadFailed (downloader , www);
			}
			D.Log("Downloading Failed for file = " +downloader.GetFileName () + " From url = " + downloader.GetUrl (),false);
			// Failures are only recorded and forwarded; no progress report is sent from here.
			AddIntoFailedList (downloader);
		}
		#endregion
	}
}
