/*
 * Builds the player from the encrypted save file gameState under LocalPath.GameStatePath, whose
 * text is decrypted, Base64-decoded, gunzipped and parsed as JSON; a new player is returned only
 * when no usable file exists and no player key is stored.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using EvbeDor;
using UnityExtensions;
using JsonFx.Json;

public class GamePlayerHandler : IGameState {
	#region IGameState implementation


	public Player GetPlayer ()
	{
        
		string savePath = LocalPath.GameStatePath;
		string saveFile = savePath + "gameState";
		// Three outcomes: a readable file gives the saved player, a missing file with a stored
		// player key throws, and otherwise, including an empty file, a new GamePlayer is returned.
		if (EvbeDorUtilities.CheckForExists (savePath, "gameState")) {
			try { 
				byte[] bytes = File.ReadAllBytes (saveFile);
                if (bytes!=null && bytes.Length > 0)
                {
                    var encryptStr = System.Text.Encoding.UTF8.GetString(bytes);
                    var decryptStr = encryptStr.Decrypt();
                    byte[] inputData = EvbeDorUtilities.DecodeBase64String(decryptStr);
                    string json = Ionic.Zlib.GZipStream.UncompressString(inputData);
                    return new GamePlayer(JsonReader.Deserialize<Dictionary<string, object>>(json));
                }
			} catch(Ionic.Zlib.ZlibException ex) {
				throw new SystemException("Invalid Data compression: " + ex.Message);
			} catch (Exception){
                throw new SystemException("Corrupted Data");
			}
		} else if(!string.IsNullOrEmpty(EvbeDorUtilities.getPlayerKey())) {
            throw new SystemException("User Exists but Data is Corrupted or Deleted");
		}
        return new GamePlayer();
	}

	#endregion

	#region ISaveable implementation

	public Dictionary<string, string> GetFilesToLoad(){
		Dictionary<string, string> files = new Dictionary<string, string> ();
		// One entry: the key "player" paired with the type name "GamePlayer".
		files.Add ("player", typeof(GamePlayer).Name);
		return files;
	}

	#endregion




}
