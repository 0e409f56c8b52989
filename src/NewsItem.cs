/*
 * Shows one news entry. SetData keeps the inbox object for later clicks, sets the title, and shows
 * a loading text until the banner service calls RemoveLoadingText. An entry without a banner keeps
 * the loading text.
 */
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class NewsItem : MonoBehaviour 
{
	[SerializeField]
	UILabel m_title;
	[SerializeField]
	UITexture m_bannerTexture;
	[SerializeField]
	UILabel m_loading_label;

	private InboxObject m_data;

	void Awake()
	{
	}

	public void SetData(InboxObject data)
	{
		m_data = data;

		m_title.SetLocalizedText( data.Title );      
		m_loading_label.SetLocalizedText( "LOADSCREEN_TEXT" );

		if (data.HasBanner())
		{
			string banner_key		= data.GetBannerName();
			
			// The last key is built from the entry's type; for example, type 2 gives
			// inbox_default_2.
			Service.Get<BannerAssetService>().SetBannerTexture( m_bannerTexture, banner_key
			                                                   , "inbox"
			                                                   , banner_key, true, "inbox_default_" + data.type, RemoveLoadingText );
		}
	}

	public InboxObject GetData()
	{
		return m_data;
	}

	void RemoveLoadingText (params object[] objects) 
	{
		m_loading_label.text = string.Empty;
	}
}
