/*
 * HUD tab button. A click raises the shared m_onClickCallback with this button's tab type.
 * SetSelectedState sets the label colour and chooses the "<tab>_selected" or "<tab>_unselected"
 * sprite, then applies it at pixel-perfect size.
 */
using UnityEngine;
using UnityExtensions;

public class SingleHUDButton : MonoBehaviour 
{
	[SerializeField] UILabel m_label;
	public HUDHandler.HUDTabs m_buttonType;
	/// <summary>
	/// Static, so every HUD button raises the same callback. The tab type tells the handler which
	/// button was clicked.
	/// </summary>
	public static GalnovoAction m_onClickCallback;

	// Use this for initialization
	void Start() 
	{
	
	}
	
	void OnClick()
	{
		m_onClickCallback.InvokeEvent(m_buttonType);
	}

	public void SetSelectedState(bool value)
	{
		string fileName = string.Empty;
		if(value)
		{
			m_label.color = new Color32(39,63,86,255);
			fileName = "selected";
		}
		else
		{
			m_label.color = Color.white;
			fileName = "unselected";
		}
		
		// Each tab maps to a sprite prefix; HomeTab uses "fight_". A tab not listed keeps its
		// current normalSprite.
		if(m_buttonType == HUDHandler.HUDTabs.HomeTab)
			gameObject.GetComponent<UIImageButton>().normalSprite = "fight_" + fileName;
        else if (m_buttonType == HUDHandler.HUDTabs.TeamTab)
			gameObject.GetComponent<UIImageButton>().normalSprite = "team_" + fileName;
        else if (m_buttonType == HUDHandler.HUDTabs.ShopTab)
			gameObject.GetComponent<UIImageButton>().normalSprite = "shop_" + fileName;
        else if (m_buttonType == HUDHandler.HUDTabs.BuildTab)
			gameObject.GetComponent<UIImageButton>().normalSprite = "build_" + fileName;
		else if (m_buttonType == HUDHandler.HUDTabs.SocialTab)
			gameObject.GetComponent<UIImageButton>().normalSprite = "social_" + fileName;
		else if (m_buttonType == HUDHandler.HUDTabs.InfoTab)
			gameObject.GetComponent<UIImageButton>().normalSprite = "info_" + fileName;

		// Copies the chosen name to the displayed sprite right away and resizes it to the sprite's
		// pixel size.
		gameObject.GetComponent<UIImageButton>().target.spriteName = gameObject.GetComponent<UIImageButton>().normalSprite;
		gameObject.GetComponent<UIImageButton>().target.MakePixelPerfect();
	}
}
