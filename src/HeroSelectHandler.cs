/*
 * Hero selection popup whose only action closes the top popup. Its three labels are never written
 * in this file.
 */
using UnityEngine;
using EvbeDor;

public class HeroSelectHandler : MonoBehaviour
{
	[SerializeField]
	UILabel m_heroName;
	
	[SerializeField]
	UILabel m_powerDesc;

	[SerializeField]
	UILabel m_powerRemain;


	// Use this for initialization
	void Awake ()
	{
	}
	
	void OnEnterGame()
	{
	}

	void OnHeroSelect(GameObject objectClicked)
	{
	}

	void OnCloseClicked()
	{
		Service.Get<PopupService>().CloseTopestPopup();
	}
}
