/*
 * Holds app-wide flags and version numbers in static properties, which the static constructor sets
 * before first use (IdleInGame true, the rest false or 0). LoadVersionInfo and SaveVersionInfo
 * persist only DataSheetVersion and PromoAssetsVersion, as encrypted text of the form "3_7" in a
 * file under LocalPath.DataPath. The target versions and the flags live only in memory.
 */
using UnityEngine;
using System.IO;
using EvbeDor;

public static class GameStatus {
    static GameStatus()
    {
        IdleInGame = true;
        LoadingScene = false;

        ConnectingFacbook = false;

        InAppPurchasing = false;

        ShowingInterstitial = false;
        RatingApp = false;
        
        ShowingPopup = false;
        
        DataSheetVersion = 0;
        PromoAssetsVersion = 0;
        
        TargetDataSheetVersion = 0;
        TargetPromoAssetsVersion = 0;

		TargetLocalizationVersion = 0;

    }

    public static bool IdleInGame
    {
        set;
        get;
    }

    public static bool LoadingScene
    {
        set;
        get;
    }

    public static bool ConnectingFacbook
    {
        set;
        get;
    }

    public static bool InAppPurchasing
    {
        set;
        get;
    }

    public static bool ShowingInterstitial
    {
        set;
        get;
    }

    public static bool RatingApp
    {
        set;
        get;
    }
    
    public static bool ShowingPopup
    {
        set;
        get;
    }

    public static int DataSheetVersion
	{
		set;
		get;
	}
    
    public static int PromoAssetsVersion
	{
		set;
		get;
	}
    
    public static int TargetDataSheetVersion
	{
		set;
		get;
	}
    
    public static int TargetPromoAssetsVersion
	{
		set;
		get;
	}

	public static int TargetLocalizationVersion
	{
		set;
		get;
	}

    public static void LoadVersionInfo() {
        // Any read, decrypt or parse failure is swallowed and the current values stay. If the
        // first number parses but the second does not, only DataSheetVersion changes. Text without
        // '_' throws at versionInfos[1] and is caught the same way.
        if (EvbeDorUtilities.CheckForExists(LocalPath.DataPath, EvbeDorConstants.VersionInfoFileName)) {
            try{
                string dataStr =UnityExtensions.EncryptionExtensions.Decrypt( File.ReadAllText(LocalPath.DataPath + EvbeDorConstants.VersionInfoFileName) );
                    
                
                // An empty decrypted text deletes the file and leaves both versions unchanged.
                if(dataStr == string.Empty){
                    File.Delete(LocalPath.DataPath + EvbeDorConstants.VersionInfoFileName);
                    return;
                }
                
                var versionInfos = dataStr.Trim().Split('_');
                DataSheetVersion = int.Parse(versionInfos[0]);
                PromoAssetsVersion = int.Parse(versionInfos[1]); 
                     
            }catch{}
        }
    }
    
    public static void SaveVersionInfo() {
        // CreateDirectory does nothing if the folder already exists, and CreateText overwrites any
        // earlier file.
        Directory.CreateDirectory(LocalPath.DataPath);       
        var fs = File.CreateText(LocalPath.DataPath +  EvbeDorConstants.VersionInfoFileName);    
        string writeStr = string.Format("{0}_{1}", DataSheetVersion, PromoAssetsVersion);
        fs.Write(UnityExtensions.EncryptionExtensions.Encrypt(writeStr)); 
        fs.Close();
    }
    
}
