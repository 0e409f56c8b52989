/*
 * Coroutine tasks. A Task steps its coroutine on a MonoBehaviour (the TaskManager when none is
 * given) and can be paused, killed and waited on through UntilDone. LinkTask is a node of the
 * chain LinkListTask runs; ParallelTasks starts its tasks together and SeriesTasks one after
 * another, each ending when its last task has ended.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvbeDor
{
	public class Task
	{
		protected MonoBehaviour m_monoClass;
		protected bool m_running;
		protected bool m_paused;
		IEnumerator m_coroutine;

		public Task(MonoBehaviour monoClass)
		{
			m_monoClass = monoClass;
		}

		public Task(MonoBehaviour monoClass, IEnumerator coroutine, bool autoStart = false) : this(monoClass)
		{
			m_coroutine = coroutine;
			if (autoStart)
			{
				Start();
			}
		}

		public static Task Create(IEnumerator coroutine)
		{
			return Create(Service.Get<TaskManager>(), coroutine, true);
		}

		public static Task Create(MonoBehaviour monoClass, IEnumerator coroutine, bool autoStart)
		{
			return new Task(monoClass, coroutine, autoStart);
		}

		public bool Running
		{
			get { return m_running; }
		}

		/// <summary>
		/// Yield on this to wait until the task has ended.
		/// </summary>
		public Coroutine UntilDone
		{
			get { return m_monoClass.StartCoroutine(WaitUntilDone()); }
		}

		public virtual void Start()
		{
			if (m_running) return;
			m_running = true;
			m_monoClass.StartCoroutine(DoTask());
		}

		public void Kill()
		{
			m_running = false;
		}

		public void Pause()
		{
			m_paused = true;
		}

		public void UnPause()
		{
			m_paused = false;
		}

		protected virtual IEnumerator DoTask()
		{
			while (m_running)
			{
				if (m_paused)
				{
					yield return null;
				}
				else if (m_coroutine != null && m_coroutine.MoveNext())
				{
					yield return m_coroutine.Current;
				}
				else
				{
					m_running = false;
				}
			}
		}

		IEnumerator WaitUntilDone()
		{
			while (m_running)
			{
				yield return null;
			}
		}
	}

	public class LinkTask
	{
		Task m_task;

		public LinkTask next { get; set; }

		public LinkTask(MonoBehaviour monoClass, IEnumerator coroutine) : this(new Task(monoClass, coroutine))
		{
		}

		public LinkTask(Task task)
		{
			m_task = task;
		}

		public void setNext(LinkTask linkTask)
		{
			next = linkTask;
		}

		public bool Running
		{
			get { return m_task.Running; }
		}

		public void Start()
		{
			m_task.Start();
		}

		public void Pause()
		{
			m_task.Pause();
		}

		public void UnPause()
		{
			m_task.UnPause();
		}

		public void Kill()
		{
			m_task.Kill();
		}
	}

	public class ParallelTasks : Task
	{
		protected List<Task> m_tasks = new List<Task>();

		public ParallelTasks(MonoBehaviour owner) : base(owner)
		{
		}

		public int taskCnt
		{
			get { return m_tasks.Count; }
		}

		public void addTask(IEnumerator coroutine)
		{
			addTask(new Task(m_monoClass, coroutine));
		}

		public void addTask(Task task)
		{
			m_tasks.Add(task);
		}

		protected override IEnumerator DoTask()
		{
			foreach (Task task in m_tasks)
			{
				task.Start();
			}
			while (m_running && m_tasks.Exists(task => task.Running))
			{
				yield return null;
			}
			// A killed group kills what is still running in it.
			foreach (Task task in m_tasks)
			{
				task.Kill();
			}
			m_running = false;
		}
	}

	public class SeriesTasks : ParallelTasks
	{
		public SeriesTasks(MonoBehaviour owner) : base(owner)
		{
		}

		protected override IEnumerator DoTask()
		{
			foreach (Task task in m_tasks)
			{
				task.Start();
				while (m_running && task.Running)
				{
					yield return null;
				}
				if (!m_running)
				{
					task.Kill();
					yield break;
				}
			}
			m_running = false;
		}
	}
}
