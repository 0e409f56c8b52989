/*
 * Keeps one persistent instance that copies Unity log messages into a text file at logSavePath,
 * dropping those below the stripping level. Turning enableLogging on opens the file and registers
 * HandleLog as the log callback; turning it off closes the file and unregisters the callback.
 * logSavePath must be set before logging is enabled. The writer is flushed when the app loses
 * focus and closed when the object is destroyed.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Object = UnityEngine.Object;
using UnityEngine;

public class LogService : MonoSingleton<LogService>
{
    /// <summary>
    /// Severity ranks from Log at 0 up to Assert at 4, used to compare a message against
    /// m_strippingLevel.
    /// </summary>
    static Dictionary<LogType, int> ms_logLevels;

    static LogService()
    {
        ms_logLevels = new Dictionary<LogType, int>();
        if (null == ms_logLevels)
        {
            Debug.LogError("null == ms_logLevels");
            return;
        }

        ms_logLevels[LogType.Log] = 0;
        ms_logLevels[LogType.Warning] = 1;
        ms_logLevels[LogType.Error] = 2;
        ms_logLevels[LogType.Exception] = 3;
        ms_logLevels[LogType.Assert] = 4;
    }

    protected override bool isPersistent { get { return true; } }

    /// <summary>
    /// Only the enableLogging setter opens the file; this field only records the current state.
    /// </summary>
    [SerializeField]
    bool m_enableLogging = false;

    StreamWriter m_logWriter;

    [SerializeField]
    LogType m_strippingLevel = LogType.Log;

    public LogType strippingLevel
    {
        get
        {
            return m_strippingLevel;
        }
        set
        {
            m_strippingLevel = value;
        }
    }

    [SerializeField]
    bool m_printToConsole = true;

    public bool printToConsole
    {
        get
        {
            return m_printToConsole;
        }
        set
        {
            m_printToConsole = value;
        }
    }
    
    public bool enableLogging
    {
        get
        {
            return m_enableLogging;
        }
        set
        {
            // Work is done only on a real change of state: off to on opens the file, and on to off
            // closes it.
            if(!enableLogging && value == true)
            {
                if (!Directory.Exists(LocalPath.LogPath))
                {
                    Directory.CreateDirectory(LocalPath.LogPath);
                }

                try
                {
                    // If the file is 3 days old, Days is 3 > 2, so it is deleted and started
                    // fresh; at 2 days 23 hours, Days is 2 and the file is appended to. A file
                    // that does not exist yet reports a very old creation time, so it takes the
                    // create branch.
                    FileInfo file = new FileInfo(logSavePath);
                    DateTime utcNow = DateTime.UtcNow;
                    TimeSpan timeElapsed = utcNow - file.CreationTimeUtc;
                    if(timeElapsed.Days > 2)
                    {
                        File.Delete(logSavePath);
                        m_logWriter = File.CreateText(logSavePath);
                    }
                    else
                    {
                        m_logWriter = file.AppendText();
                    }

                    m_logWriter.WriteLine("\n==== Game Start at {0} ====\n", utcNow);
                    Application.RegisterLogCallback(HandleLog);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    m_logWriter = null;
                }
            }
            else if(m_enableLogging && !value)
            {
                try
                {
                    if (null != m_logWriter)
                    {
                        m_logWriter.Close();
                        m_logWriter = null;
                    }
                }
                catch (IOException e)
                {
                    Debug.LogException(e);
                }

                Application.RegisterLogCallback(null);
            }

            m_enableLogging = value;
        }
    }

    public string logSavePath { get; set; }

    public bool IsLogStripped(LogType type)
    {
        // With the stripping level at Warning (rank 1), a Log message (rank 0) is stripped because
        // 1 > 0, while Error (rank 2) is kept.
        return null != ms_logLevels && ms_logLevels[m_strippingLevel] > ms_logLevels[type];
    }

	public void Log(object message)
	{
		WriteLog(LogType.Log, message);
	}
	
	public void LogWarning(object message)
	{
		WriteLog(LogType.Warning, message);
	}
	
	public void LogError(object message)
	{
		WriteLog(LogType.Error, message);
	}

	public void LogException(Exception exception)
	{
        WriteLog(LogType.Exception, exception);
	}
	
	/// <summary>
	/// Messages are written as "[Type] message"; nothing is written when logging is off, there is
	/// no writer, or the type is stripped.
	/// </summary>
	public void WriteLog(LogType type, object message)
	{
		if (!enableLogging || null == m_logWriter || IsLogStripped(type))
			return;
		
        string line = string.Format("[{0}] {1}", type, message);
        m_logWriter.WriteLine(line);
	}

    /// <summary>
    /// The message text and stack trace go to the file first; after that the message is echoed to
    /// the console only if printToConsole is set, with Error, Exception and Assert all printed as
    /// errors.
    /// </summary>
    private void HandleLog(string condition, string stackTrace, LogType type)
    {
        var message = string.Format("{0}\n{1}", condition, stackTrace);
        WriteLog(type, message);

        if (!printToConsole)
            return;

        switch (type)
        {
            case LogType.Log:
                Debug.Log(message);
                break;
            case LogType.Warning:
                Debug.LogWarning(message);
                break;
            case LogType.Error:
            case LogType.Exception:
            case LogType.Assert:
                Debug.LogError(message);
                break;
        }
    }
    
    /// <summary>
    /// Flushing when focus is lost pushes buffered lines to disk while the app is in the
    /// background.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if (!focus && enableLogging && null != m_logWriter)
        {
            m_logWriter.Flush();
        }
    }

    void OnDestroy()
    {
        if (enableLogging && null != m_logWriter)
        {
            Application.RegisterLogCallback(null);
            m_logWriter.Close();
            m_logWriter = null;
        }
    }
}
