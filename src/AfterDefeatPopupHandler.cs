/*
 * Offers three ways forward after a lost battle. The level-up and evolve banners set a jump flag
 * on TutorialService, close every popup and open the team scene with unit selection. The gacha
 * banner logs a navigation from the quest tab to the build tab and opens the gacha popup. Close
 * and the Android back key only close the topmost popup.
 */
using System;
using EvbeDor;
using UnityEngine;

public class AfterDefeatPopupHandler : MonoBehaviour
{
	[SerializeField]
	private GameObject m_levelupBanner;

	[SerializeField]
	private GameObject m_evolveBanner;

	[SerializeField]
	private GameObject m_gachaBanner;

	[SerializeField]
	private GameObject m_closeButton;
	/// <summary>
	/// Handlers are added here and removed in OnDisable, so disabling and re-enabling the popup
	/// never leaves duplicate subscriptions that would fire twice per click.
	/// </summary>
	private void OnEnable()
	{
		UIEventListener.Get(this.m_closeButton).onClick += new UIEventListener.VoidDelegate(this.OnCloseButtonClicked);
		UIEventListener.Get(this.m_levelupBanner).onClick += new UIEventListener.VoidDelegate(this.OnLevelupBannerClicked);
		UIEventListener.Get(this.m_evolveBanner).onClick += new UIEventListener.VoidDelegate(this.OnEvolveBannerClicked);
		UIEventListener.Get(this.m_gachaBanner).onClick += new UIEventListener.VoidDelegate(this.OnGachaBannerClicked);
		ADUtilServiceManager.onAndroidBackClicked += new Action(OnAndroidBackButton);
	}

	private void OnDisable()
	{
		UIEventListener.Get(this.m_closeButton).onClick -= new UIEventListener.VoidDelegate(this.OnCloseButtonClicked);
		UIEventListener.Get(this.m_levelupBanner).onClick -= new UIEventListener.VoidDelegate(this.OnLevelupBannerClicked);
		UIEventListener.Get(this.m_evolveBanner).onClick -= new UIEventListener.VoidDelegate(this.OnEvolveBannerClicked);
		UIEventListener.Get(this.m_gachaBanner).onClick -= new UIEventListener.VoidDelegate(this.OnGachaBannerClicked);
		ADUtilServiceManager.onAndroidBackClicked -= new Action(OnAndroidBackButton);
	}

	private void OnAndroidBackButton()
	{
		OnCloseButtonClicked(null);
	}

	private void OnCloseButtonClicked(GameObject param)
	{
		Service.Get<PopupService>().CloseTopestPopup(false);
	}

	private void OnLevelupBannerClicked(GameObject param)
	{
		// The jump flag is set before any navigation, so it is already in place when the team
		// scene and unit selection open. The evolve handler follows the same order with its own
		// flag.
		Service.Get<TutorialService>().m_jumpToLevelup = true;
		Service.Get<PopupService>().CloseAllPopups();
		Service.Get<HUDService>().EnableSquadFrame(true);
		Service.Get<HUDService>().ShowTeamScene(true);
		Service.Get<PopupService>().ShowUnitSelect();
		Service.Get<HUDService>().EnableSquadFrameClick(true);
		Service.Get<HUDService>().TriggerTeam();
	}

	private void OnEvolveBannerClicked(GameObject param)
	{
		Service.Get<TutorialService>().m_jumpToEvolve = true;
		Service.Get<PopupService>().CloseAllPopups();
		Service.Get<HUDService>().EnableSquadFrame(true);
		Service.Get<HUDService>().ShowTeamScene(true);
		Service.Get<PopupService>().ShowUnitSelect();
		Service.Get<HUDService>().EnableSquadFrameClick(true);
		Service.Get<HUDService>().TriggerTeam();
	}

	private void OnGachaBannerClicked(GameObject param)
	{
		AnalyticsManager.trackNavigate("BOTTOM_HUD_BUILD", HUDHandler.HUDTabs.QuestTab.ToString(), HUDHandler.HUDTabs.BuildTab.ToString());
		Service.Get<PopupService>().CloseAllPopups();
		Service.Get<PopupService>().ShowGachaPopup();
		Service.Get<HUDService>().TriggerGacha();
	}
}
