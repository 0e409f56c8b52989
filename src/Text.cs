/*
 * Keeps one key-to-text table per language in a cache and serves lookups from the table for the
 * active language, returning the key itself when no entry exists. Loaders parse a spreadsheet
 * whose header row names languages and whose later rows hold a key followed by translations. The
 * sheet comes from a downloaded asset, a downloaded CSV file or a bundled resource. ChangeLanguage
 * creates the cache on first use, fills it and selects the active table, falling back to English.
 * Language is detected by splitting the device locale string and checking its first part; that
 * result is also mapped to the server's language enum.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;
using UnityExtensions;

/// <summary>
/// Utlity Class for text translation support
/// </summary>
public static class Text
{

    /// <summary>
    /// The cache of per-language tables. It is null until ChangeLanguage or
    /// ReloadLocalizedTextFromDisk creates it; the DLC and disk loaders index it without a null check.
    /// </summary>
    static Dictionary<TextLanguage, Dictionary<string, string>> s_LanguageDict;
    /// <summary>
    /// The active table that Get reads. It holds a reference to one entry of the cache, so
    /// replacing a cache entry leaves this pointing at the old table until ChangeLanguage or
    /// ReloadLocalizedTextFromDisk reselects it.
    /// </summary>
    static Dictionary<string, string> s_TextDict;

    static TextLanguage s_language = TextLanguage.ENGLISH;
    static string s_languageISOFormat = "en";

    /// <summary>
    /// The row count of the most recently parsed sheet, header row included, as reported by Size.
    /// </summary>
    static int m_textLength;

    public static TextLanguage Language
    {
        get{return s_language;}
    }

    public static string LanguageISOFormat
    {
        get { return s_languageISOFormat; }
    }

    public static int Size()
    {
        return m_textLength;
    }

    /// <summary>
    /// Compares case-insensitively by upper-casing the input, so "zh-hant" matches
    /// TRADITIONALCHINESE. Any unmatched code, including one with trailing characters, falls
    /// through to ENGLISH.
    /// </summary>
    public static TextLanguage getTextLanguageFromISOCode(string isoCode)
    {
        if (isoCode.ToUpper().Equals("EN"))
        {
            return TextLanguage.ENGLISH;
        }
        if (isoCode.ToUpper().Equals("JP"))
        {
            return TextLanguage.JAPANESE;
        }
        if (isoCode.ToUpper().Equals("KO"))
        {
            return TextLanguage.KOREAN;
        }
        if (isoCode.ToUpper().Equals("ZH-HANT"))
        {
            return TextLanguage.TRADITIONALCHINESE;
        }
        if (isoCode.ToUpper().Equals("ZH-HANS"))
        {
            return TextLanguage.SIMPLIFIEDCHINESE;
        }
        if (isoCode.ToUpper().Equals("FR"))
        {
            return TextLanguage.FRENCH;
        }
        if (isoCode.ToUpper().Equals("IT"))
        {
            return TextLanguage.ITALIAN;
        }
        if (isoCode.ToUpper().Equals("DE"))
        {
            return TextLanguage.GERMAN;
        }
        if (isoCode.ToUpper().Equals("ES"))
        {
            return TextLanguage.SPANISH;
        }
        if (isoCode.ToUpper().Equals("PR"))
        {
            return TextLanguage.PORTUGUESE;
        }
        if (isoCode.ToUpper().Equals("RU"))
        {
            return TextLanguage.RUSSIAN;
        }
        return TextLanguage.ENGLISH;
    }
    /// <summary>
    /// Returns the length of the list identified by 'key'.
    /// </summary>
    /// <param name="key">Key.</param>
    public static int SizeByKey( string key )
    {
        // Probes numbered keys key01, key02 and so on until Get echoes the probe back, which means
        // it was not found. For "TIP" with TIP01 and TIP02 present, the probe TIP03 misses at
        // count 3 and the method returns 2. A gap ends the count early, and from 100 upward the D2
        // format widens to three digits.
        int ret = 0;
        string tmp = string.Empty;
        int count = 0;
        while ( true )
        {
            string tmpKey = string.Format( "{0}{1:D2}", key, ++count );
            tmp = Get( tmpKey, TextSubjectVerbAgreement.SINGULAR );
            if ( string.Equals( tmp, tmpKey ) )
            {
                ret = count - 1;
                break;
            }
        }
        return ret;
    }

    // Convenience.
    public static string Get(string key, int value)
    {
        // Only values greater than 1 pick the plural form, so 0, 1 and negative numbers all use
        // the singular key.
        return Get( key, value > 1 ? TextSubjectVerbAgreement.PLURAL : TextSubjectVerbAgreement.SINGULAR );
    }

    /// <summary>
    /// Get the specified Translation given by an key
    /// </summary>
    /// <param name="key">Key.</param>
    public static string Get(string key, TextSubjectVerbAgreement type = TextSubjectVerbAgreement.SINGULAR)
    {
        // The suffix is appended before the null check. Concatenating null with "_PLURAL" yields
        // "_PLURAL", so a null key is caught only in the singular case.
        if ( type == TextSubjectVerbAgreement.PLURAL )
        {
            key += "_PLURAL";
        }
        if ( key == null )
        {
            D.Error( "Key cannot be null." );
            return string.Empty;
        }
        if ( ( s_TextDict != null ) && s_TextDict.ContainsKey( key ) )
        {
            return s_TextDict[ key ];
        }
        // Returning the key unchanged on a miss, or when no table is selected, lets screens show
        // the raw key. SizeByKey depends on this echo to detect the end of a list.
        return key;
    }

    /// <summary>
    /// Changes the language.
    /// </summary>
    /// <param name="language">Language.</param>
	public static void ChangeLanguage(TextLanguage language)
	{
        // Enum values outside the listed cases are normalised to ENGLISH by the default branch, so
        // s_language always ends up holding a handled value.
        s_language = language;
        s_languageISOFormat = "EN"; // default

        switch(language)
        {
            case TextLanguage.JAPANESE:
                s_languageISOFormat = "JA";
                break;
            case TextLanguage.KOREAN:
                s_languageISOFormat = "KO";
                break;
            case TextLanguage.TRADITIONALCHINESE:
                s_languageISOFormat = "ZH_HANT";
                break;
            case TextLanguage.SIMPLIFIEDCHINESE:
                s_languageISOFormat = "ZH_HANS";
                break;
            case TextLanguage.FRENCH:
                s_languageISOFormat = "FR";
                break;
            case TextLanguage.ITALIAN:
                s_languageISOFormat = "IT";
                break;
            case TextLanguage.GERMAN:
                s_languageISOFormat = "DE";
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
                //language menu has been updated to work with ISOcode instead
                s_language = TextLanguage.ENGLISH;
                s_languageISOFormat = "EN";
                break;
        }

        // The first call creates the cache and fills it from the disk loader. Later calls reuse
        // whatever tables are already cached.
        if ( s_LanguageDict == null )
        {
            s_LanguageDict = new Dictionary<TextLanguage, Dictionary<string, string>>();
			LoadLocalizedTextFromDisk ();
		}

		// TryGetValue sets s_TextDict to null when the language is absent, which triggers the
		// English fallback. If English is missing too, s_TextDict stays null and Get returns keys
		// unchanged.
		s_LanguageDict.TryGetValue(s_language, out s_TextDict);

		if (s_TextDict == null)
		{
			s_LanguageDict.TryGetValue(TextLanguage.ENGLISH, out s_TextDict);
		}
	}

	/// <summary>
	/// Loads the named sheet from the "Text" resource folder, merges it through the TextAsset
	/// overload, then unloads the asset.
	/// </summary>
	public static void LoadLocalizedTextFromDisk (string IOSFormat)
    {
        TextAsset textFile = EvbeDor.Service.Get<AssetService> ().LoadFromResource ("Text", IOSFormat) as TextAsset;
		LoadLocalizedTextFromDisk (textFile);

		Resources.UnloadAsset(textFile);
	}

	//This load function expected the columns in your .csv file to be all languages you want supported and
	//the rows to be consistent count to be keywords
	//Format:
	//| KeyWords | EN | JP | KO | ZH-HANT | ZH-HANS | FR | IT | DE | ES | PR | RU |
	public static void LoadLocalizedTextFromDisk (TextAsset textDatasheet)
	{
		// Skips header row 0 and reads column 0 as the key and column 1 as the text into the
		// active table. s_TextDict must already be selected. The first value for a key wins, and
		// later duplicates are only logged.
		List<List<string>> rows = textDatasheet.text.Parse();

		m_textLength = rows.Count;
		for(int row = 1; row < rows.Count; row++)
		{
			string keys = rows[row][0].Trim();
			string localized = rows[row][1].Trim();
			
			if(!s_TextDict.ContainsKey(keys))
			{
				s_TextDict.Add(keys, localized);
			}
			else
			{
				Debug.LogWarning("Complain duplicate key: "+ keys);
			}
		}

	}

	//This version diferes from the regular ole file load function as this expected languages from datasheets
	public static void LoadLocalizedTextFromDLC (bool overWrite)
	{
        // When the downloaded asset is absent, this loads the bundled or file sheet instead. In
        // that case overWrite is ignored.
        TextAsset textDatasheet = EvbeDor.Service.Get<GlobalAssetService>().getAsset( "g4", "localized" ) as TextAsset;
		if (textDatasheet == null){
			Text.LoadLocalizedTextFromDisk();
		}
		else
		{
			List<List<string>> rows = textDatasheet.text.Parse();
			m_textLength = rows.Count;
			
			//proceed tp parse all languages from datasheet
			for(int language = 1; language < rows[0].Count; language++)
			{
                TextLanguage currentLanguage = Text.getTextLanguageFromISOCode(rows[0][language]);
				// With overWrite, a freshly parsed table replaces the cached one. Without it,
				// languages already cached are left untouched. s_TextDict is not reselected here.
				if (overWrite && s_LanguageDict.ContainsKey(currentLanguage))
				{
					s_LanguageDict[currentLanguage] = null;
					s_LanguageDict.Remove (currentLanguage);
				}
				if(!s_LanguageDict.ContainsKey(currentLanguage))
				{
					Dictionary<string, string> s_TextDictRef = new Dictionary<string, string>();
					for(int row = 1; row < rows.Count; row++)
					{
						string keys = rows[row][0].Trim();
						// Rows shorter than the current column give an empty string instead of
						// throwing.
						string localized = rows[row].Count > language ? rows[row][language].Trim() : string.Empty;

						// The first value for a repeated key is kept. A warning is logged only
						// when the repeat carries different text.
						if(!s_TextDictRef.ContainsKey(keys))
						{
							s_TextDictRef.Add(keys, localized);
						}
						else if(!localized.Equals(s_TextDictRef[keys]))
						{
							Debug.LogWarning("Complain duplicate key: "+ keys+ "with different values");
						}
					}
					s_LanguageDict.Add(currentLanguage, s_TextDictRef);
				}
			}
		}
	}
	public static void ReloadLocalizedTextFromDisk()
	{
		// Replaces the cache, if any, with an empty one, so every language is parsed again, then
		// reselects the active table with the English fallback.
		s_LanguageDict = new Dictionary<TextLanguage, Dictionary<string, string> > ();
		//currently only the base game language are cached for some reason
		LoadLocalizedTextFromDisk ();
		s_TextDict = null;

		s_LanguageDict.TryGetValue(s_language, out s_TextDict);
		if (s_TextDict == null)
		{
			s_LanguageDict.TryGetValue(TextLanguage.ENGLISH, out s_TextDict);
		}
	}

	//This expected the columns in your .csv file to be all languages you want supported and
	//the rows to be consistent count to be keywords
	public static void LoadLocalizedTextFromDisk()
	{
        // A downloaded localized.csv under LocalPath.DLCPath takes precedence over the bundled
        // resource. The resource is loaded either way and unloaded at the end.
        TextAsset textDatasheet = EvbeDor.Service.Get<AssetService>().LoadFromResource("Text", "localized") as TextAsset;

        List<List<string>> rows = new List<List<string>>();
        string filename = LocalPath.DLCPath + "localized.csv";
        if (File.Exists(filename))
        {
            rows = File.ReadAllText(filename).Parse();
        }
        else
        {
            rows = textDatasheet.text.Parse();
        }

		m_textLength = rows.Count;


		for(int language = 1; language < rows[0].Count; language++)
		{
			string lang = rows[0][language];
			// A header cell carrying a carriage return is cut to its first two characters, so
			// "RU\r" becomes "RU".
			if(rows[0][language].Contains("\r"))
			{
				lang = rows[0][language].Substring(0,2);
			}
			TextLanguage currentLanguage = Text.getTextLanguageFromISOCode(lang);

			if(!s_LanguageDict.ContainsKey(currentLanguage))
			{
				Dictionary<string, string> s_TextDictRef = new Dictionary<string, string>();
				for(int row = 1; row < rows.Count; row++)
				{
				string keys = rows[row][0].Trim();
					string localized = string.Empty;
					// The cell is read from the column whose header named this language.
					if (rows[row].Count > language)
					{
						localized = rows[row][language].Trim();
					}
					else
					{
						D.Log("parse data: empty string");
					}
				
				if(!s_TextDictRef.ContainsKey(keys))
					{
						s_TextDictRef.Add(keys, localized);
					}
				else if(!localized.Equals(s_TextDictRef[keys]))
				{
					D.Warn("Complain duplicate key: "+ keys+ "with different values");
					}
				}
				s_LanguageDict.Add(currentLanguage, s_TextDictRef);
			}
		}
		Resources.UnloadAsset (textDatasheet);
	}

    /// <summary>
    /// Reads the locale string, splits it on '_', upper-cases every part and decides only on the
    /// first part. For "fr_CA", the parts become ["FR","CA"] and the method returns FRENCH. An
    /// empty part, as in "fr__CA", returns ENGLISH. An unlisted first part such as "JA" logs a
    /// warning and also returns ENGLISH.
    /// </summary>
    public static TextLanguage GetCurrentLanguage ()
    {
        TextLanguage ret = TextLanguage.ENGLISH; // default

        string language_string = ADUtilServiceBinding.getCurrentLanguage();
        if( string.IsNullOrEmpty(language_string) )
        {
            Debug.LogError( string.Format("language_string is empty. Text.GetCurrentLanguage returns English as the default.", language_string) );
            return ret;
        }

        // language format: ^[a-z]{2}(_[A-Z]{2}(_[A-Z]{1,4})?)?$
        char delimiter = '_';
        string[] isocode = language_string.Split( delimiter );
        if( (isocode == null) || (isocode.Length == 0) )
        {
            Debug.LogWarning( string.Format("Invalid locale setting: {0}. Text.GetCurrentLanguage returns English as the default.", language_string) );
            return ret;
        }
        for(int i = 0; i < isocode.Length; ++i)
        {
            if( string.IsNullOrEmpty(isocode[i]) )
            {
                Debug.LogError( string.Format("isocode[{0}] cannot be null or empty. Text.GetCurrentLanguage returns English as the default.", i) );
                return ret;
            }
            isocode[ i ] = isocode[ i ].ToUpper();
        }
        if( isocode[ 0 ].Equals("EN") )
        {
            ret = TextLanguage.ENGLISH;
        }
        else if( isocode[ 0 ].Equals("FR") )
        {
            ret = TextLanguage.FRENCH;
        }
        else if( isocode[ 0 ].Equals("IT") )
        {
            ret = TextLanguage.ITALIAN;
        }
        else if( isocode[ 0 ].Equals("DE") )
        {
            ret = TextLanguage.GERMAN;
        }
        else if( isocode[ 0 ].Equals("ES") )
        {
            ret = TextLanguage.SPANISH;
        }
        else if( isocode[ 0 ].ToUpper().Equals("PT") )
        {
            ret = TextLanguage.PORTUGUESE;
        }
        else if (isocode[0].ToUpper().Equals("RU")) {
            ret = TextLanguage.RUSSIAN;
        }
        else
        {
            Debug.LogWarning( string.Format("Unknown language code {0}. Text.GetCurrentLanguage returns English as the default.", language_string) );
        }
        return ret;
    }

    /// <summary>
    /// Converts the detected device language, not the language chosen through ChangeLanguage, to
    /// the server enum. Any value without a case returns EN.
    /// </summary>
    public static EvbeDor.Language GetCurrentLanguageForServer ()
    {
        switch( GetCurrentLanguage() )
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
        }
        return EvbeDor.Language.EN;
    }
}
