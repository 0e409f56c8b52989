/*
 * Shows the hero reward popup, which has two screens on one object. SetHero looks up the hero by
 * id and fills either the unlock screen, with the hero's portrait, name and skill text, or a plain
 * reward message. Closing the first screen opens the second screen's popup for the same id, so the
 * pair runs in order: unlock first, then reward.
 */
using UnityEngine;
using EvbeDor;

public class HeroRewardHandler : MonoBehaviour
{
	[SerializeField]
	GameObject m_screen1;
	[SerializeField]
	GameObject m_screen2;
	
	[SerializeField]
	UILabel m_screen1_title;
	[SerializeField]
	UILabel m_screen1_message;
	[SerializeField]
	UITexture m_screen1_hero_portrait;
	[SerializeField]
	UILabel m_screen1_skilldesc;
	[SerializeField]
	UILabel m_screen1_button;

	[SerializeField]
	UILabel m_screen2_title;
	[SerializeField]
	UILabel m_screen2_description;
	[SerializeField]
	UILabel m_button_ok;

	/// <summary>
	/// Set only by SetHero. InitScreen1 reads it, so SetHero must run before any screen is shown.
	/// </summary>
	private MHero m_hero;
	/// <summary>
	/// Kept so OnCloseClicked can pass the same hero on to the second screen.
	/// </summary>
	private uint m_id;
	private bool m_isScreen1;

	void OnEnable()
	{
		ADUtilServiceManager.onAndroidBackClicked +=OnAndroidBackButton;
	}

	void OnDisable()
	{
		ADUtilServiceManager.onAndroidBackClicked -=OnAndroidBackButton;
	}

	void Awake()
	{
	}

	public void SetHero(uint id, bool screen1)
	{
		QuestService qs = Service.Get<QuestService>();
		m_hero = qs.GetHero(id);
		m_id = id;
		m_isScreen1 = screen1;

		if (screen1)
		{
			InitScreen1();
		}
		else
		{
			InitScreen2();
		}
	}

	void InitScreen1()
	{
		m_screen1.SetActive(true);
		m_screen2.SetActive(false);

		m_screen1_title.text = Text.Get("QUEST_HERO_UNLOCK_TITLE").ToUpper();
		// m_hero.Name and Description are used as text keys, and the translated name fills the
		// placeholder in the unlock message.
		m_screen1_message.text = string.Format( Text.Get("QUEST_HERO_UNLOCK_MSG"), Text.Get(m_hero.Name));
		m_screen1_skilldesc.text = Text.Get(m_hero.Description);
		// The portrait is loaded by path from the hero's ID. For example, ID 7 loads
		// "Textures/HeroThumbNails/7". If no asset matches, the result is null.
		m_screen1_hero_portrait.mainTexture = Resources.Load("Textures/HeroThumbNails/" + m_hero.ID) as Texture;
		m_screen1_button.text = Text.Get("BUTTON_OK");

		if (m_screen1.GetComponent<GeneralPopupOrganizer>())
		{
		    m_screen1.GetComponent<GeneralPopupOrganizer>().Organize();
		}
	}

	void InitScreen2()
	{
		m_screen1.SetActive(false);
		m_screen2.SetActive(true);
		
		m_screen2_title.text = Text.Get("QUEST_HERO_REWARD_TITLE").ToUpper();
		m_screen2_description.text = Text.Get("QUEST_HERO_REWARD_MSG");
		m_button_ok.text = Text.Get("BUTTON_OK");

		if (m_screen2.GetComponent<GeneralPopupOrganizer>())
		{
		    m_screen2.GetComponent<GeneralPopupOrganizer>().Organize();
		}
	}

	void OnAndroidBackButton()
	{
	}

	void OnScreenClicked()
	{
	}

	void OnCloseClicked()
	{
		Service.Get<PopupService>().CloseTopestPopup();

		// Only the first screen leads to the second. Closing the second screen just closes it.
		if (m_isScreen1)
		{
			Service.Get<PopupService>().ShowHeroUnlockScreen2Popup(m_id);
		}
	}
}
