/*
 * Backs a hero selection popup with labels for the hero name, its power description and the power
 * left; the back button callback only closes the topmost popup.
 */
using UnityEngine;
using UnityExtensions;

public class HeroSelectHandler : MonoBehaviour
{
	public HeroSelectHandler() {}

	#region Editor parameters
	[SerializeField] private UILabel	m_heroName;
	[SerializeField] private UILabel	m_powerDesc;
	[SerializeField] private UILabel	m_powerRemain;
	#endregion
	
	private void Awake()
	{
		
	}
	
	private void OnEnterGame()
	{
		
	}
	
	private void OnHeroSelect(GameObject objectClicked)
	{
		
	}
	
	// Callback from BACK button
	private void OnCloseClicked()
	{
		Service.Get<PopupService>().CloseTopestPopup(false);
	}	
}
