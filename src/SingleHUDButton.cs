/*
 * Drives one main-menu tab button. A click reports the button's tab through a callback shared by
 * all tab buttons, and SetSelectedState swaps the label colour and the button sprite between their
 * selected and unselected looks.
 */
using UnityEngine;
using UnityExtensions;

/// <summary>
/// This class is used as a single HUD button script on HubScene
/// </summary>
public class SingleHUDButton : MonoBehaviour
{
		
		/// <summary>
		/// Chooses both the value passed to the click callback and the sprite name prefix used in
		/// SetSelectedState.
		/// </summary>
		public HUDHandler.HUDTabs m_buttonType;
		
		
		//For localization
		[SerializeField] private UILabel m_label;
		
		/// <summary>
		/// Static, so one handler serves every tab button; it receives the clicked button's tab as
		/// its argument.
		/// </summary>
		public static GalnovoAction m_onClickCallback;
	
		// Use this for initialization
		void Start ()
		{
			
		}

		void OnClick()
		{
			m_onClickCallback.InvokeEvent( m_buttonType );
		}
	
        /// <summary>
        /// Sprite names are a tab prefix plus "selected" or "unselected", so a selected team tab
        /// becomes "team_selected". A tab not listed below keeps its previous normal sprite.
        /// </summary>
        public void SetSelectedState(bool value)
        {
            string buttonTypeString = string.Empty;
            if(value == true)
            {
				m_label.color = new Color32(39, 63, 86, 255);
                buttonTypeString = "selected";
            }
            else
            {
				m_label.color = Color.white;
				buttonTypeString = "unselected";
            }

            if(m_buttonType == HUDHandler.HUDTabs.QuestTab)
            {
                gameObject.GetComponent<UIImageButton>().normalSprite = "fight_" + buttonTypeString;
            }
            else if(m_buttonType == HUDHandler.HUDTabs.TeamTab)
            {
                gameObject.GetComponent<UIImageButton>().normalSprite = "team_" + buttonTypeString;
            }
            else if(m_buttonType ==	HUDHandler.HUDTabs.ShopTab)
            {
                gameObject.GetComponent<UIImageButton>().normalSprite = "shop_" + buttonTypeString;
            }
            else if(m_buttonType == HUDHandler.HUDTabs.BuildTab)
            {
                gameObject.GetComponent<UIImageButton>().normalSprite = "build_" + buttonTypeString;
            }
            else if(m_buttonType == HUDHandler.HUDTabs.SocialTab)
            {
                gameObject.GetComponent<UIImageButton>().normalSprite = "social_" + buttonTypeString;
            }
            else if (m_buttonType == HUDHandler.HUDTabs.InfoTab)
            {
                gameObject.GetComponent<UIImageButton>().normalSprite = "info_" + buttonTypeString;
            }
			
			// Copies the chosen normal sprite onto the displayed target sprite and resizes it to
			// the sprite's pixel size, so the change shows at once.
			gameObject.GetComponent<UIImageButton>().target.spriteName = gameObject.GetComponent<UIImageButton>().normalSprite;
			gameObject.GetComponent<UIImageButton>().target.MakePixelPerfect();
        }
}
