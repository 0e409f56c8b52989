/*
 * Restores the saved player from the gameState file by undoing its storage layers in order: UTF-8
 * text, the Decrypt extension, Base64, GZip, and finally JSON into a GamePlayer. A missing or
 * empty file yields a fresh GamePlayer instead.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using EvbeDor;
using Ionic.Zlib;
using JsonFx.Json;
using UnityExtensions;

public class GamePlayerHandler : IGameState
{
	public GamePlayerHandler()
	{}

	public Player GetPlayer()
	{
		string dirPath = LocalPath.GameStatePath;
		string path = dirPath + "gameState";

		if (EvbeDorUtilities.CheckForExists(dirPath, "gameState"))
		{
			try {
				byte[] encryptedData = File.ReadAllBytes(path);
				
				if(encryptedData != null && encryptedData.Length > 0)
				{	
					string encodedData = Encoding.UTF8.GetString(encryptedData);
					string decryptedData = encodedData.Decrypt();
					byte[] compressedData = EvbeDorUtilities.DecodeBase64String(decryptedData);
					
					// Uncompress and store the original data
					string gameState = GZipStream.UncompressString(compressedData); 
					return new GamePlayer(JsonReader.Deserialize<Dictionary<string, object>>(gameState));
				}
			}
			catch(ZlibException uncompressionReadException)
			{
				// Only decompression failures are rewrapped as SystemException. Failures in
				// decryption, Base64 decoding or JSON parsing propagate unchanged.
				throw new SystemException("Invalid Data compression: " + uncompressionReadException.Message);
			}
		}
		return new GamePlayer();
	}

	public Dictionary<string, string> GetFilesToLoad()
	{
		return new Dictionary<string, string>
		{
			{GameConstant.TABLE_PLAYER, typeof(GamePlayer).Name},
		};
	}
}
