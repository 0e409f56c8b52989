/*
 * Shows a hero unlock reward in two screens of one popup prefab. SetHero loads the hero from
 * QuestService and fills screen 1 (title, a message naming the hero, the skill description and a
 * portrait) or screen 2 (fixed reward text). Closing screen 1 closes the popup and opens the
 * screen 2 popup for the same id, so the two screens appear one after the other. Closing screen 2
 * only closes.
 */
using UnityEngine;
using UnityExtensions;

public class HeroRewardHandler : MonoBehaviour
{
	public HeroRewardHandler() {}

	#region Editor parameters
	// screen1
	[SerializeField] private GameObject	m_screen1;
	[SerializeField] private GameObject m_screen2;
	
	[SerializeField] private UILabel 	m_screen1_title;
	[SerializeField] private UILabel 	m_screen1_message;
	[SerializeField] private UITexture 	m_screen1_hero_portrait;
	[SerializeField] private UILabel 	m_screen1_skilldesc;
	[SerializeField] private UILabel 	m_screen1_button;
	// screen2
	[SerializeField] private UILabel 	m_screen2_title;
	[SerializeField] private UILabel 	m_screen2_description;
	[SerializeField] private UILabel 	m_button_ok;
	#endregion
	
	/// <summary>
	/// The id and screen flag are kept so that OnCloseClicked can tell which screen is open and
	/// reopen the popup for the same hero.
	/// </summary>
	private MHero	m_hero;
	private uint	m_id;
	private bool	m_isScreen1;
		
	private void Awake()
	{
	}
	
	/// <summary>
	/// Must be called before any close click, because OnCloseClicked depends on m_isScreen1 and
	/// m_id set here.
	/// </summary>
	public void SetHero(uint id, bool screen1)
	{
		var questService = Service.Get<QuestService>();
		m_hero 			= questService.GetHero(id);
		m_id			= id;
		m_isScreen1		= screen1;
		
		if(screen1) InitScreen1();
		else InitScreen2();
	}	
		
	private void InitScreen1()
	{
		m_screen1.SetActive(true);
		m_screen2.SetActive(false);
		
		m_screen1_title.text 		= Text.Get("QUEST_HERO_UNLOCK_TITLE").ToUpper();
		m_screen1_message.text 		= string.Format(Text.Get("QUEST_HERO_UNLOCK_MSG"),Text.Get(m_hero.Name));
		m_screen1_skilldesc.text	= Text.Get(m_hero.Description);
		// The path is built from the hero ID, so ID 12 loads Textures/HeroThumbNails/12; a missing
		// texture yields null through the as cast.
		m_screen1_hero_portrait.mainTexture = Resources.Load("Textures/HeroThumbNails/" + m_hero.ID) as Texture;
		
		m_screen1_button.text 		= Text.Get("BUTTON_OK");
		
		// Init for enhanced border
		if(m_screen1.GetComponent<GeneralPopupOrganizer>())
			m_screen1.GetComponent<GeneralPopupOrganizer>().Organize();
	}
	
	private void InitScreen2()
	{
		m_screen1.SetActive(false);
		m_screen2.SetActive(true);
		m_screen2_title.text 		= Text.Get("QUEST_HERO_REWARD_TITLE").ToUpper();
		m_screen2_description.text 	= Text.Get("QUEST_HERO_REWARD_MSG");
		m_button_ok.text 			= Text.Get("BUTTON_OK");
		
		// Init for enhanced border
		if(m_screen2.GetComponent<GeneralPopupOrganizer>())
			m_screen2.GetComponent<GeneralPopupOrganizer>().Organize();

	}
	
	private void OnScreenClicked()
	{
		
	}
	
	private void OnCloseClicked()
	{
		Service.Get<PopupService>().CloseTopestPopup(false);
		// Only screen 1 chains on to the screen 2 popup.
		if(m_isScreen1)
		{
			Service.Get<PopupService>().ShowHeroUnlockScreen2Popup(m_id);	
		}
	}
}
