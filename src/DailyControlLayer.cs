/*
 * Runs the chest screen. Start locks the HUD tabs and the prism. When any chest reports a click,
 * it disables every chest's collider, waits two seconds, then opens all chests quietly and hides
 * the rarity bar and label. Update polls each chest's m_open flag and shows the claim button only
 * once all are open. Claim reruns the open pass, unlocks the HUD, closes the top popup and asks
 * DailyService for the news popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DailyControlLayer : MonoBehaviour
{
	//--------------VARIABLES---------------//
	private const string KEY = "DAILY";
	[SerializeField] private DailyLoginRewardList m_drl;
	[SerializeField] private GameObject m_rarityBar;
	[SerializeField] private GameObject m_claimButton;
	[SerializeField] private GameObject m_label;
	private HUDService m_hud;
	//----------------------------------------//

	#region Callbacks
	void OnEnable()
	{
		DailyClick.OnDailyClicked += OpenAllChest;
	}

	void OnDisable()
	{
		DailyClick.OnDailyClicked -= OpenAllChest;
	}
	#endregion

	//--------------UNITY METHODS-------------//
	void Start()
	{
		m_hud = EvbeDor.Service.Get<HUDService>();
		m_hud.Lock(KEY, HUDHandler.HUDTabs.AllTab);
		m_hud.SetPrismLock(true);
	}

	void Update()
	{
		int counter = 0;
		// This runs every frame with a GetComponent per item. An empty list gives a counter of 0
		// that equals a Count of 0, so the claim button would show at once.
		foreach( GameObject go in m_drl.ItemList)
		{
			if(go.GetComponent<DailyClick>().m_open)
			{
				counter++;
			}
		}

		if(counter == m_drl.ItemList.Count && m_claimButton != null)
		{
			m_claimButton.SetActive(true);
		}
	}
	//----------------------------------------//

	//--------------METHODS-------------------//
	/// <summary>
	/// Holds the seconds.
	/// </summary>
	/// <returns>The seconds.</returns>
	/// <param name="seconds">Seconds.</param>
	IEnumerator HoldSeconds(float seconds)
	{
		//Disable the colliders first
		foreach(GameObject go in m_drl.ItemList)
		{
			go.GetComponent<DailyClick>().DisableCollider();
		}

		yield return new WaitForSeconds(seconds);
		foreach(GameObject go in m_drl.ItemList)
		{
			go.GetComponent<DailyClick>().OpenChestAll();
		}

		//Hide components we dont need
		if(m_rarityBar != null)
		{
			m_rarityBar.SetActive(false);
		}
		if(m_label != null)
		{
			m_label.SetActive(false);
		}
	}
	//----------------------------------------//
	
	//--------------GET CALLBACKS-------------//
	/// <summary>
	/// Callback from DailyClick script
	/// </summary>
	/// <param name="data">Data.</param>
	void OpenAllChest(params object[] data)
	{
		StartCoroutine(HoldSeconds(2f));
	}

	/// <summary>
	/// Claim the rewards.
	/// </summary>
	void Claim()
	{
		StartCoroutine(HoldSeconds(1f));
		// Lock and Unlock share KEY, so this releases the lock that Start took.
		m_hud.Unlock(KEY, HUDHandler.HUDTabs.AllTab);
		m_hud.SetPrismLock(false);
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
		EvbeDor.Service.Get<DailyService>().LaunchNewsPopup();
	}
	//----------------------------------------//
}
