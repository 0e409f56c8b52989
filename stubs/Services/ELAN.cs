/*
 * Stands in for the ELAN local-notification plug-in (ELANNotification, ELANManager). There is no
 * device to notify: send keeps the notification among the scheduled ones and logs it, and
 * CancelAllNotifications drops them all.
 */
using System;
using System.Collections.Generic;

public class ELANNotification
{
	static int s_lastId;

	readonly int m_id;
	public string title;
	public string message;
	public string fullClassName;
	DateTime m_fireDate;

	public ELANNotification() : this(++s_lastId)
	{
	}

	public ELANNotification(int id)
	{
		m_id = id;
	}

	public void setFireDate(DateTime date)
	{
		m_fireDate = date;
	}

	public void send()
	{
		ELANManager.s_scheduled[m_id] = this;
		UnityEngine.Debug.Log("ELAN: notification " + m_id + " scheduled for " + m_fireDate.ToString("yyyy-MM-dd HH:mm:ss") + ": " + title + ": " + message);
	}
}

public static class ELANManager
{
	internal static readonly Dictionary<int, ELANNotification> s_scheduled = new Dictionary<int, ELANNotification>();

	public static void CancelAllNotifications()
	{
		s_scheduled.Clear();
		UnityEngine.Debug.Log("ELAN: all notifications cancelled");
	}
}
