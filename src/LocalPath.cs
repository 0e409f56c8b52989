/*
 * Builds directory paths under Unity's persistent data and temporary cache folders. Each path is
 * computed on first read and cached. Every path ends in "/", so callers can append file names
 * directly, and none of the directories are created here.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

public sealed class LocalPath
{
    /// <summary>
    /// Each field stays null until its getter first runs; after that the cached string is returned
    /// unchanged.
    /// </summary>
    static string _dataPath;
    static string _gameStatePath;
    static string _tempPath;
    static string _analyticsPath;
    static string _logPath;
    static string _bannerPath;
    static string _dlcPath;

    public static string DataPath
    {
        get 
        { 
            if (_dataPath == null)
            {
                _dataPath = Application.persistentDataPath + "/Data/";
            }
            return _dataPath;
        }
    }

    public static string GameStatePath
    {
        get
        {
            if (_gameStatePath == null)
            {
                _gameStatePath = Application.persistentDataPath + "/State/";
            }
            return _gameStatePath;
        }
    }
    
    public static string TempPath
    {
        get
        {
            if (_tempPath == null)
            {
                // The only path under temporaryCachePath rather than persistentDataPath, meant for
                // short-lived data.
                _tempPath = Application.temporaryCachePath + "/Temp/";
            }
            return _tempPath;
        }
    }

    public static string AnalyticsPath
    {
        get
        {
            if (_analyticsPath == null)
            {
                _analyticsPath = Application.persistentDataPath + "/Analytics/";
            }
            return _analyticsPath;
        }
    }
    
    public static string LogPath
    {
        get
        {
            if (_logPath == null)
            {
                _logPath = Application.persistentDataPath + "/Log/";
            }
            return _logPath;
        }
    }

    public static string BannerPath
    {
        get 
        { 
            if(_bannerPath == null)
            {
                _bannerPath = Application.persistentDataPath + "/Banner/";
            }
            return _bannerPath;
        }
    }
    public static string DLCPath
    {
        get
        {
            if (_dlcPath == null)
            {
                // The folder name differs from the property name, so look it up here rather than
                // guessing it.
                _dlcPath = Application.persistentDataPath + "/DLC_Data/";
            }
            return _dlcPath;
        }
    }
}
