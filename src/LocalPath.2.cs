/*
 * Gives lazily built directory path strings for the game's local storage. Each property fills its
 * cached field on first read and returns the same string afterwards. All of them sit under
 * Application.persistentDataPath except TempPath, which uses temporaryCachePath. Every path ends
 * in '/', so callers can append a file name directly.
 */
using UnityEngine;

public sealed class LocalPath {
	
	private static string _gameStatePath;
	private static string _tempPath;
	private static string _analyticsPath;
	private static string _logPath;
    private static string _bannerPath;
    private static string _dlcPath;
	
	private static string _dataPath = null;
	public static string DataPath {
		get {
			// Only the string is built here; nothing creates the directory on disk.
			if(_dataPath == null) {
				_dataPath = Application.persistentDataPath + "/Data/";
			}
			return _dataPath;
		}
	}
	
	public static string GameStatePath {
        get {
			if(_gameStatePath == null) {
				_gameStatePath = Application.persistentDataPath + "/State/";
			}
			return _gameStatePath;
		}
	}
	
    public static string TempPath {
		get {
			if(_tempPath == null) {
				_tempPath = Application.temporaryCachePath + "/Temp/";
			}
			return _tempPath;
		}
	}
	
    public static string AnalyticsPath {
		get {
			if(_analyticsPath == null) {
				_analyticsPath = Application.persistentDataPath + "/Analytics/";
			}
			return _analyticsPath;
		}
	}
	
    public static string LogPath {
		get {
			if(_logPath == null)
			{
				_logPath = Application.persistentDataPath + "/Log/";
			}
			return _logPath;
		}
	}
    
    public static string BannerPath {
		get {
			if(_bannerPath == null)
			{
				_bannerPath = Application.persistentDataPath + "/Banner/";
			}
			return _bannerPath;
		}
	}
    
    public static string DLCPath {
		get {
			if(_dlcPath == null)
			{
				_dlcPath = Application.persistentDataPath + "/DLC_Data/";
			}
			return _dlcPath;
		}
	}
}
