/*
 * Routes the D logging delegates to the LogService singleton, which writes to a log file with
 * console output off, then loads StartScene.
 */
using UnityEngine;

public class InitScene : MonoBehaviour
{	
	// Use this for initialization
	void Start()
	{
		LogService logService = MonoSingleton<LogService>.instance;
		// If no LogService exists, logging is left unchanged, but the next scene still loads.
		if(null != logService)
		{
			// setup our log locations
			logService.logSavePath = LocalPath.LogPath + "logs.txt";
		    logService.enableLogging = true;
			
			// hook up the delegates
			D.Log = (message, debug) => logService.Log(message);
			D.Warn = (message, debug) => logService.LogWarning(message);
			D.Error = (message, debug) => logService.LogError(message);
			D.Exception = logService.LogException;
			
			// set the values
			logService.strippingLevel = LogType.Warning;
			logService.printToConsole = false;
		}
		Application.LoadLevel("StartScene");
	}
}
