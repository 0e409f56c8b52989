/*
 * Points each NGUI font in m_fonts at a language-specific font through its replacement field,
 * using the current language in Awake or a language passed to ReplaceFonts later. Every language
 * array lines up with m_fonts by index, and m_default_fonts supplies the font for any empty slot.
 */
using UnityEngine;

public class FontReplacer : MonoBehaviour
{
  /*
     This support class is for the Battle scene's NGUI fonts.
     Is is t limitation of NGUI 2.3 that when changing a font, it is replaced to NGUI font without a chance to select another Unity font.
     So we need to replace them back.
     */
  
  [SerializeField]
  UIFont[] m_fonts;

  [SerializeField]
  UIFont[] m_default_fonts;
  
  [SerializeField]
  UIFont[] m_japanese;
  
  [SerializeField]
  UIFont[] m_korean;

  [SerializeField]
  UIFont[] m_chinese_traditional;

  [SerializeField]
  UIFont[] m_chinese_simplified;
  
  [SerializeField]
  UIFont[] m_french;

  [SerializeField]
  UIFont[] m_italian;

  [SerializeField]
  UIFont[] m_german;

  [SerializeField]
  UIFont[] m_spanish;

  [SerializeField]
  UIFont[] m_portuguese;

  [SerializeField]
  UIFont[] m_russian;


  void Awake()
  {
  
    // Awake only replaces fonts when m_default_fonts matches m_fonts in length, because
    // ReplaceFonts indexes both with the same counter. A mismatch just logs a warning.
    if (m_fonts != null && m_default_fonts != null && m_fonts.Length == m_default_fonts.Length)
    {                   
      ReplaceFonts(Text.GetCurrentLanguage());
    }
    else
    {
      D.Warn("Replacement fonts don't tally with fonts!", false);
    }
  }
  
  public void ReplaceFonts(TextLanguage language)
  {
    UIFont[] replacement_fonts = null;
    // A language without a case leaves replacement_fonts null, so the guard below skips the loop
    // and the existing replacements stay as they are.
    switch (language)
    {
    case TextLanguage.ENGLISH:
      replacement_fonts = m_fonts;
      break;
    case TextLanguage.JAPANESE:
      replacement_fonts = m_japanese;
      break;
    case TextLanguage.KOREAN:
      replacement_fonts = m_korean;
      break;
    case TextLanguage.TRADITIONALCHINESE:  
      replacement_fonts = m_chinese_traditional;
      break;
    case TextLanguage.SIMPLIFIEDCHINESE:
      replacement_fonts = m_chinese_simplified;     
      break;
    case TextLanguage.FRENCH:        
      replacement_fonts = m_french;
      break;      
    case TextLanguage.ITALIAN:
      replacement_fonts = m_italian;
      break;      
    case TextLanguage.GERMAN:
      replacement_fonts = m_german;
      break;      
    case TextLanguage.SPANISH:
      replacement_fonts = m_spanish;
      break;
    case TextLanguage.PORTUGUESE:
      replacement_fonts = m_portuguese;
      break;
    case TextLanguage.RUSSIAN:
      replacement_fonts = m_russian;
      break;
    }

    D.Log("Gonna replace fonts: " + language, false);
    
    // An empty language array, or one whose length differs from m_fonts, changes nothing, and
    // there is no warning beyond the log above.
    if (m_fonts != null && m_fonts.Length > 0 &&
        replacement_fonts != null && replacement_fonts.Length > 0 &&
        m_fonts.Length == replacement_fonts.Length)
    {
      for (int i = 0; i < m_fonts.Length; i++)
      {
        // This is a per-slot fallback: an empty entry at index i takes m_default_fonts[i], so a
        // language array can fill only the slots it needs.
        if (replacement_fonts[i] == null)
        {
          m_fonts[i].replacement = m_default_fonts[i];  // null will return default font
        }
        else
        {
          m_fonts[i].replacement = replacement_fonts[i];
        }
      }
    }
  }


}
