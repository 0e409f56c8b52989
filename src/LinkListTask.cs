/*
 * Runs a singly linked chain of tasks one at a time on the given MonoBehaviour. addTask appends at
 * the tail, and DoTask starts the head, passes the list's pause state to it each frame and moves
 * to the next node once the current one stops running.
 */
using System.Collections;
using EvbeDor;
using UnityEngine;

public class LinkListTask : Task
{
	LinkTask m_current;
	LinkTask m_tail;
	
	public LinkListTask(MonoBehaviour monoClass) : base(monoClass)
	{
		m_current = null;
		m_tail = null;
	}
	
	public LinkTask current
	{
		get
		{
			return m_current;
		}
	}
	
	public LinkTask tail
	{
		get
		{
			return m_tail;
		}
	}
	
	public bool isEmpty
	{
        // The list is empty only when head and tail are both null, which is the case before any
        // addTask and after the whole chain finishes.
        get { return object.ReferenceEquals(m_current, m_tail) && m_tail == null; }
	}
	
	override public void Start()
	{
		m_running = true;
		m_monoClass.StartCoroutine(DoTask());
	}
	
	/// <summary>
	/// With an empty list it stops immediately; tasks added later need another Start call.
	/// </summary>
	override protected IEnumerator DoTask()
	{
		// doesn't have next  task
		if (ReferenceEquals(null, m_current))
		{
			m_running = false;
			yield break;
		}
		
		// do still next task
		m_current.Start();
		while (m_running)
		{
			// if current task is not finished. wait it
			if (m_current.Running) 
			{
				// Check if the Task is paused
				if (m_paused)
				    m_current.Pause ();
				else
				    m_current.UnPause ();
			} 
			else
			{
				// While paused between tasks, the next task is not started until the pause is
				// lifted.
				if (m_paused)
				{
					yield return null;
					continue;
				}
				
				// execute next tasks
				if (null != m_current.next)
				{
					LinkTask previous = m_current;
					m_current = m_current.next;
					// The finished node is unlinked so that the chain does not keep completed
					// tasks reachable.
					previous.next = null;
					m_current.Start();
				}
				else		// finish all tasks
				{
					m_current = null;
					m_tail = null;
					m_running = false;
				}
			}
			yield return null;
		}
		
		// When kill the task, if doesn't erase the finish task ( when kill function called, waiting until next frame )
		// therefore erase it
		if ((m_current != null) && (m_current.Running))
		{
			m_current.Kill();
			m_current = null;
			m_tail = null;
			yield return null;
		}
	}
	/// <summary>
	/// Appending while the chain runs extends it, because DoTask reads next only after the current
	/// task finishes; a null task is ignored.
	/// </summary>
	public void addTask( Task task )
	{
		if (null == task) return;
		
		LinkTask linkTask = new LinkTask(task);
		if (m_tail != null)
		{
			m_tail.setNext( linkTask );
			m_tail = linkTask;
		}
		else
		{
			m_current = linkTask;
			m_tail = linkTask;
		}
	}

	// add task to linked list
	public void addTask(LinkTask linkTask)
	{
		if (null == linkTask) return;

		if (m_tail != null)
		{
			m_tail.setNext(linkTask);
			m_tail = linkTask;
		}
		else
		{
			m_current = linkTask;
			m_tail = linkTask;
		}
	}
	
	public void addTask( IEnumerator coroutine )
	{
		if (null == coroutine) return;
		
		LinkTask linkTask = new LinkTask(m_monoClass, coroutine);
		if (m_tail != null)
		{
			m_tail.setNext( linkTask );
			m_tail = linkTask;
		}
		else
		{
			m_current = linkTask;
			m_tail = linkTask;
		}
	}
}
