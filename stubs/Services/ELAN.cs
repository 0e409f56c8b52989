/*
 * Stands in for the ELAN local-notification plug-in (ELANNotification, ELANManager). There is no
 * device to notify: send and CancelAllNotifications log what they would do.
 */
using System;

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
		UnityEngine.Debug.Log("ELAN: notification " + m_id + " scheduled for " + m_fireDate.ToString("yyyy-MM-dd HH:mm:ss") + ": " + title + ": " + message);
	}
}

public static class ELANManager
{
	public static void CancelAllNotifications()
	{
		UnityEngine.Debug.Log("ELAN: all notifications cancelled");
	}
}
