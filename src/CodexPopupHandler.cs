/*
 * Opens the unit codex page. It counts a view in analytics on Awake, sets the title, picks the
 * long or short panel by screen height and loads the thumbnails, then has the list fill its rows
 * again with them. The back button and the Android back button both close the codex and then show
 * the info popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using EvbeDor;

public class CodexPopupHandler : MonoBehaviour
{
	[SerializeField] GameObject m_backButton;
	[SerializeField] UILabel m_titleLabel;
	[SerializeField] GameObject m_shortPanel;
	[SerializeField] GameObject m_longPanel;

	void OnEnable()
	{
		ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
	}
	void OnDisable()
	{
		ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
	}

	void Awake()
	{
		AnalyticsManager.trackViewCount("CODEX_PAGE");
	}

	void Start()
	{
		UIEventListener.Get(m_backButton).onClick += OnBackButtonClicked;

		m_titleLabel.text = Text.Get("HUD_CODEX");

		// A root screen taller than the designed height selects the long panel; an equal or
		// shorter one uses the short panel.
		float baymaxSize = EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight;

		if(baymaxSize > 0)
		{
			m_longPanel.SetActive(true);
			m_shortPanel.SetActive(false);
		}
		else
		{
			m_longPanel.SetActive(false);
			m_shortPanel.SetActive(true);
		}

		StartCoroutine("LoadUnitThumbnails");
	}

	IEnumerator LoadUnitThumbnails()
	{
		List<uint> units = new List<uint>();
		foreach (var pair in (GameUtility.GetMetaManager().GetMetaTable("unit_stats") as MetaTable<MUnit>).data)
		{
			units.Add(pair.Value.ID);
		}
		ParallelTasks loads = new ParallelTasks(this);
		foreach (Task load in Service.Get<UnitAssetService>().generateListLoadTask(units, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB))
		{
			loads.addTask(load);
		}
		loads.Start();
		yield return loads.UntilDone;
		GetComponentInChildren<CodexUnitDynamicListHandler>().Refresh();
	}
	
	private void OnAndroidBackButton()
	{
		OnBackButtonClicked(null);
	}

	private void OnBackButtonClicked(GameObject param)
	{
		Service.Get<PopupService>().CloseTopestPopup();

		Service.Get<PopupService>().ShowInfo();
	}
}
