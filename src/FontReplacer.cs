/*
 * Gives each NGUI reference font in m_fonts a replacement that matches Text.GetCurrentLanguage(),
 * and keeps the object alive across scene loads. With m_prefabInit set, it loads and instantiates
 * a per-language prefab from Resources instead. Otherwise ReplaceFonts picks the array for the
 * language and assigns its fonts by index. Languages without their own set use the English one.
 */
using UnityEngine;

/// <summary>
/// Switches the font atlas and bitmap font based on the current language.
/// </summary>

public class FontReplacer : MonoBehaviour
{
	#pragma warning disable 649
	/// <summary>
	/// The reference fonts; every language array and m_default_fonts are matched to this array by
	/// index.
	/// </summary>
	[SerializeField] UIFont[] m_fonts; 
	[SerializeField] UIFont[] m_default_fonts;
	[SerializeField] UIFont[] m_japanese;
	[SerializeField] UIFont[] m_korean;
	[SerializeField] UIFont[] m_chinese_traditional;
	[SerializeField] UIFont[] m_chinese_simplified;
    [SerializeField] private bool m_prefabInit;
	#pragma warning restore 649

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        
        if (m_prefabInit)
            InitFontReplace(Text.GetCurrentLanguage());
	    else
	    {
	        if (m_fonts != null && m_default_fonts != null && m_default_fonts.Length >= m_fonts.Length)
	            ReplaceFonts(Text.GetCurrentLanguage());
	        else
                D.Warn.Invoke("Replacement fonts don't tally with fonts!");
	    }
		
    }
	
	private void ReplaceFonts (TextLanguage language)
	{
		UIFont[] chosen = null;
		switch (language)
		{
		case TextLanguage.ENGLISH: chosen = m_fonts; break;
		case TextLanguage.JAPANESE: chosen = m_japanese; break;
		case TextLanguage.KOREAN: chosen = m_korean; break;
		case TextLanguage.TRADITIONALCHINESE: chosen = m_chinese_traditional; break;
		case TextLanguage.SIMPLIFIEDCHINESE: chosen = m_chinese_simplified; break;
		default: chosen = m_fonts; break;
		}

	    // A set whose length differs from m_fonts changes nothing.
	    if (m_fonts != null 
            && m_fonts.Length > 0 
            && chosen != null 
            && chosen.Length > 0 
            && m_fonts.Length == chosen.Length)
        {
            for (int i = 0; i < m_fonts.Length; ++i)
            {
                // An empty slot falls back to m_default_fonts at the same index, so that array
                // must be at least as long as m_fonts.
                if (!chosen[i])
                {
                    //I need to do this because there is no guarantee that my replacements are going to be in
                    //the same order as the default font array
					m_fonts[i].replacement = m_default_fonts[i];
                }
                else if (m_fonts[i].replacement != chosen[i])
                {
                    m_fonts[i].replacement = chosen[i];
                }
            }
        }
	}

    private void InitFontReplace(TextLanguage language)
		{
		
		string path = "Persistent/FontReplacers/FontReplacement_DEFAULT";

		switch (language)
		{
		case TextLanguage.ENGLISH:
			path = "Persistent/FontReplacers/FontReplacement_DEFAULT";
			break;
		case TextLanguage.JAPANESE:
			path = "Persistent/FontReplacers/FontReplacement_JA";
			break;
		case TextLanguage.KOREAN:
			path = "Persistent/FontReplacers/FontReplacement_KO";
			break;
		case TextLanguage.TRADITIONALCHINESE:
			path = "Persistent/FontReplacers/FontReplacement_ZH-HANT";
			break;
		case TextLanguage.SIMPLIFIEDCHINESE:
			path = "Persistent/FontReplacers/FontReplacement_ZH-HANS";
			break;
		default:
			path = "Persistent/FontReplacers/FontReplacement_DEFAULT";
			break;
		}

		// If no asset sits at this path under a Resources folder, Load returns null and
		// Instantiate then throws.
		Object replacement = Resources.Load(path);
		Instantiate(replacement);
	}
}
