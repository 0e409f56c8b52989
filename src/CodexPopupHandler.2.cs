/*
 * Drives the codex popup. It records a page view in Awake, wires the back button and title in
 * Start, and picks a tall or short panel from the screen height. A coroutine then queues the
 * "0000" asset and every unit's thumbnail under "ui_code", and waits for the load to finish. The
 * back button and Android back both close the top popup and show the info popup.
 */
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityEngine;

public class CodexPopupHandler : MonoBehaviour
{
    #region Member Variables
    [SerializeField]
    GameObject m_backButton;
    [SerializeField]
    UILabel m_titleLabel;

    [SerializeField]
    GameObject m_shortPanel;
    [SerializeField]
    GameObject m_longPanel;
    #endregion

    #region Main Methods
    void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable means Android back reaches this popup
        // only while it is enabled.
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
        m_titleLabel.text = Text.Get("HUD_CODEX", TextSubjectVerbAgreement.SINGULAR);

        // For example, a root height of 1200 against a designed height of 960 leaves 240, so the
        // long panel is used; an equal or smaller height uses the short panel.
        float extra_distance = EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight;

        //이 팝업창에서 텍스트만 제외하고 배경이 잘릴 우려가 있어서 이런 처리를 해줌
        if (extra_distance > 0)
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
    #endregion

    #region Codex Methods
    IEnumerator LoadUnitThumbnails()
    {
        var unitAssetService = Service.Get<UnitAssetService>();
        unitAssetService.LoadUIAsset("ui_code", "0000");

        var unitMetaTable = GameUtility.GetMetaManager().GetMetaTable(MUnit.META_NAME) as MetaTable<MUnit>;
        foreach (var pair in unitMetaTable.data)
        {
            unitAssetService.LoadUIAsset("ui_code", pair.Value.Thumbnail);
        }

        unitAssetService.StartLoad();

        // This polls once per frame until the asset service reports the load complete.
        while (unitAssetService.IsLoadComplete() == false)
        {
            yield return null;
        }
    }
    #endregion

    #region OnButton Methods
    void OnAndroidBackButton()
    {
        OnBackButtonClicked(null);
    }

    void OnBackButtonClicked(GameObject param)
    {
        Service.Get<PopupService>().CloseTopestPopup(false);
        Service.Get<PopupService>().ShowInfo();
    }
    #endregion
}
