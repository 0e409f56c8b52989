/*
 * Loads localization sheets parsed into rows, where the header row lists language codes after the
 * key column and each later row holds a key followed by one text per language, and caches one
 * key-to-text dictionary per language. ChangeLanguage sets the active language, builds the cache
 * from disk on its first call and points the active dictionary at that language or, failing that,
 * English. Get looks keys up in the active dictionary and returns the key itself when missing, so
 * calls made before any ChangeLanguage return keys unchanged. The disk loader prefers a
 * localized.csv under the DLC path over the bundled resource, and the DLC loader can rebuild
 * languages already cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

public static class Text
{
	/// <summary>
	/// Cache of every loaded language; the loaders skip a language already present here.
	/// </summary>
	private static Dictionary<TextLanguage, Dictionary<string, string>> s_LanguageDict;

	/// <summary>
	/// Active language dictionary; null until ChangeLanguage or ReloadLocalizedTextFromDisk has
	/// run.
	/// </summary>
	private static Dictionary<string, string> s_TextDict;

	private static TextLanguage s_language = TextLanguage.ENGLISH;

	private static string s_languageISOFormat = "en";

	/// <summary>
	/// Row count, header included, of whichever sheet was parsed last.
	/// </summary>
	private static int m_textLength;

	public static TextLanguage Language
	{
		get
		{
			return s_language;
		}
	}

	public static string LanguageISOFormat
	{
		get
		{
			return s_languageISOFormat;
		}
	}

	public static int Size()
	{
		return m_textLength;
	}

	/// <summary>
	/// Comparison ignores case; any other code, for example "FR", yields ENGLISH, so such a column
	/// counts as English and is skipped by the loaders once English is cached.
	/// </summary>
	public static TextLanguage getTextLanguageFromISOCode(string isoCode)
	{
		if (isoCode.ToUpper().Equals("EN"))
		{
			return TextLanguage.ENGLISH;
		}
		if (isoCode.ToUpper().Equals("PR"))
		{
			return TextLanguage.PORTUGUESE;
		}
		if (isoCode.ToUpper().Equals("RU"))
		{
			return TextLanguage.RUSSIAN;
		}
		if (isoCode.ToUpper().Equals("ES"))
		{
			return TextLanguage.SPANISH;
		}
		return TextLanguage.ENGLISH;
	}

	/// <summary>
	/// Probes key01, key02 and so on until Get returns the probe unchanged, meaning it is absent:
	/// with TIP01 and TIP02 present but not TIP03 the result is 2, and a gap such as TIP01 then
	/// TIP03 stops the count at 1.
	/// </summary>
	public static int SizeByKey(string key)
	{
		int result = 0;
		string probed = string.Empty;
		int count = 0;
		while (true)
		{
			string probeKey = string.Format("{0}{1:D2}", key, count + 1);
			probed = Get(probeKey);
			if (string.Equals(probed, probeKey))
			{
				break;
			}
			count++;
		}
		result = count;
		return result;
	}

	public static string Get(string key, int value)
	{
		// Only counts above 1 are plural, so 0, 1 and negatives use the singular key.
		return Get(key, (value > 1) ? TextSubjectVerbAgreement.PLURAL : TextSubjectVerbAgreement.SINGULAR);
	}

	/// <summary>
	/// A missing plural key returns the suffixed key, for example "COIN_PLURAL", not the singular
	/// text.
	/// </summary>
	public static string Get(string key, TextSubjectVerbAgreement type = TextSubjectVerbAgreement.SINGULAR)
	{
		if (type == TextSubjectVerbAgreement.PLURAL)
		{
			key += "_PLURAL";
		}
		if (s_TextDict != null && s_TextDict.ContainsKey(key))
		{
			return s_TextDict[key];
		}
		return key;
	}

	public static void ChangeLanguage(TextLanguage language)
	{
		s_language = language;
		s_languageISOFormat = "EN";
		switch (language)
		{
		// These languages keep their enum value but report "EN"; since getTextLanguageFromISOCode
		// never produces them, no dictionary is cached under them and the English fallback below
		// is used.
		case TextLanguage.JAPANESE:
		case TextLanguage.KOREAN:
		case TextLanguage.TRADITIONALCHINESE:
		case TextLanguage.SIMPLIFIEDCHINESE:
		case TextLanguage.FRENCH:
		case TextLanguage.ITALIAN:
		case TextLanguage.GERMAN:
			break;
		case TextLanguage.SPANISH:
			s_languageISOFormat = "ES";
			break;
		case TextLanguage.PORTUGUESE:
			s_languageISOFormat = "PT";
			break;
		case TextLanguage.RUSSIAN:
			s_languageISOFormat = "RU";
			break;
		case TextLanguage.ENGLISH:
		default:
			s_language = TextLanguage.ENGLISH;
			s_languageISOFormat = "EN";
			break;
		}
		if (s_LanguageDict == null)
		{
			s_LanguageDict = new Dictionary<TextLanguage, Dictionary<string, string>>();
			LoadLocalizedTextFromDisk();
		}
		// TryGetValue sets s_TextDict to null on a miss, which is what triggers the English
		// fallback.
		s_LanguageDict.TryGetValue(s_language, out s_TextDict);
		if (s_TextDict == null)
		{
			s_LanguageDict.TryGetValue(TextLanguage.ENGLISH, out s_TextDict);
		}
	}

	/// <summary>
	/// Both overloads add rows into s_TextDict, the active language's cached dictionary, so
	/// ChangeLanguage must have run first; the first value for a key is kept and later duplicates
	/// only log a warning.
	/// </summary>
	public static void LoadLocalizedTextFromDisk(string IOSFormat)
	{
		TextAsset textAsset = Service.Get<AssetService>().LoadFromResource("Text", IOSFormat) as TextAsset;
		LoadLocalizedTextFromDisk(textAsset);
		Resources.UnloadAsset(textAsset);
	}

	public static void LoadLocalizedTextFromDisk(TextAsset textDatasheet)
	{
		List<List<string>> rows = textDatasheet.text.Parse();
		m_textLength = rows.Count;
		for (int i = 1; i < rows.Count; i++)
		{
			string keys = rows[i][0].Trim();
			string localized = rows[i][1].Trim();
			if (!s_TextDict.ContainsKey(keys))
			{
				s_TextDict.Add(keys, localized);
			}
			else
			{
				Debug.LogWarning("Complain duplicate key: " + keys);
			}
		}
	}

	/// <summary>
	/// Rebuilt languages are stored as new dictionaries, so s_TextDict keeps pointing at the old
	/// one until ChangeLanguage runs again; without a DLC asset the disk loader runs instead.
	/// </summary>
	public static void LoadLocalizedTextFromDLC(bool overWrite)
	{
		TextAsset textDatasheet = Service.Get<GlobalAssetService>().getAsset("g4", "localized") as TextAsset;
		if (textDatasheet == null)
		{
			LoadLocalizedTextFromDisk();
			return;
		}
		List<List<string>> rows = textDatasheet.text.Parse();
		m_textLength = rows.Count;
		for (int i = 1; i < rows[0].Count; i++)
		{
			TextLanguage currentLanguage = getTextLanguageFromISOCode(rows[0][i]);
			if (overWrite && s_LanguageDict.ContainsKey(currentLanguage))
			{
				s_LanguageDict[currentLanguage] = null;
				s_LanguageDict.Remove(currentLanguage);
			}
			if (s_LanguageDict.ContainsKey(currentLanguage))
			{
				continue;
			}
			Dictionary<string, string> s_TextDictRef = new Dictionary<string, string>();
			for (int j = 1; j < rows.Count; j++)
			{
				string keys = rows[j][0].Trim();
				// Each language reads its own column; a row too short for it gives an empty string.
				string localized = rows[j].Count > i ? rows[j][i].Trim() : string.Empty;
				if (!s_TextDictRef.ContainsKey(keys))
				{
					s_TextDictRef.Add(keys, localized);
				}
				else if (!localized.Equals(s_TextDictRef[keys]))
				{
					Debug.LogWarning("Complain duplicate key: " + keys + "with different values");
				}
			}
			s_LanguageDict.Add(currentLanguage, s_TextDictRef);
		}
	}

	public static void ReloadLocalizedTextFromDisk()
	{
		// The cache, if any, is replaced with an empty one, so every language is parsed again.
		s_LanguageDict = new Dictionary<TextLanguage, Dictionary<string, string>>();
		LoadLocalizedTextFromDisk();
		s_TextDict = null;
		s_LanguageDict.TryGetValue(s_language, out s_TextDict);
		if (s_TextDict == null)
		{
			s_LanguageDict.TryGetValue(TextLanguage.ENGLISH, out s_TextDict);
		}
	}

	/// <summary>
	/// The bundled resource is loaded and unloaded even when the DLC file is used instead.
	/// </summary>
	public static void LoadLocalizedTextFromDisk()
	{
		TextAsset textDatasheet = Service.Get<AssetService>().LoadFromResource("Text", "localized") as TextAsset;
		List<List<string>> rows = new List<List<string>>();
		string path = LocalPath.DLCPath + "localized.csv";
		if (File.Exists(path))
		{
			rows = File.ReadAllText(path).Parse();
		}
		else
		{
			rows = textDatasheet.text.Parse();
		}
		m_textLength = rows.Count;
		for (int i = 1; i < rows[0].Count; i++)
		{
			string lang = rows[0][i];
			// Trims a header cell carrying a carriage return, so "RU\r" becomes "RU"; only the
			// first two characters are kept.
			if (rows[0][i].Contains("\r"))
			{
				lang = rows[0][i].Substring(0, 2);
			}
			TextLanguage currentLanguage = getTextLanguageFromISOCode(lang);
			if (!s_LanguageDict.ContainsKey(currentLanguage))
			{
				Dictionary<string, string> texts = new Dictionary<string, string>();
				for (int j = 1; j < rows.Count; j++)
				{
					string key = rows[j][0].Trim();
					string value = string.Empty;
					// The cell is read from the column whose header named this language; short
					// rows give an empty string.
					if (rows[j].Count > i)
					{
						value = rows[j][i].Trim();
					}
					else
					{
						D.Log("parse data: empty string", false);
					}
					if (!texts.ContainsKey(key))
					{
						texts.Add(key, value);
					}
					else if (!value.Equals(texts[key]))
					{
						D.Warn("Complain duplicate key: " + key + "with different values", false);
					}
				}
				s_LanguageDict.Add(currentLanguage, texts);
			}
		}
		Resources.UnloadAsset(textDatasheet);
	}

	public static TextLanguage GetCurrentLanguage()
	{
		TextLanguage result = TextLanguage.ENGLISH;
		string currentLanguage = ADUtilServiceBinding.getCurrentLanguage();
		// A device language such as "pt-BR" is reduced to "PT" and maps to PORTUGUESE; anything
		// other than EN, ES, PT or RU gives ENGLISH.
		string[] parts = currentLanguage.Split('-');
		if (parts != null && parts.Length > 0)
		{
			if (parts[0].ToUpper().Equals("EN"))
			{
				result = TextLanguage.ENGLISH;
			}
			else if (parts[0].ToUpper().Equals("ES"))
			{
				result = TextLanguage.SPANISH;
			}
			else if (parts[0].ToUpper().Equals("PT"))
			{
				result = TextLanguage.PORTUGUESE;
			}
			else if (parts[0].ToUpper().Equals("RU"))
			{
				result = TextLanguage.RUSSIAN;
			}
		}
		return result;
	}

	public static EvbeDor.Language GetCurrentLanguageForServer()
	{
		// GetCurrentLanguage only returns ENGLISH, SPANISH, PORTUGUESE or RUSSIAN, so only the EN,
		// ES, PR and RU results can come back from this switch.
		switch (GetCurrentLanguage())
		{
		case TextLanguage.ENGLISH:
			return EvbeDor.Language.EN;
		case TextLanguage.FRENCH:
			return EvbeDor.Language.FR;
		case TextLanguage.ITALIAN:
			return EvbeDor.Language.IT;
		case TextLanguage.GERMAN:
			return EvbeDor.Language.DE;
		case TextLanguage.SPANISH:
			return EvbeDor.Language.ES;
		case TextLanguage.KOREAN:
			return EvbeDor.Language.KO;
		case TextLanguage.JAPANESE:
			return EvbeDor.Language.JA;
		case TextLanguage.SIMPLIFIEDCHINESE:
			return EvbeDor.Language.ZH_HANS;
		case TextLanguage.TRADITIONALCHINESE:
			return EvbeDor.Language.ZH_HANT;
		case TextLanguage.PORTUGUESE:
			return EvbeDor.Language.PR;
		case TextLanguage.RUSSIAN:
			return EvbeDor.Language.RU;
		default:
			return EvbeDor.Language.EN;
		}
	}
}
