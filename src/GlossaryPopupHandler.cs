/*
 * Runs the glossary popup. It starts on the Terms category and sends that category's entries to
 * the detail panel. A back press, from the on-screen button or from the Android back event, closes
 * every popup and reopens the info screen. The Android handler is added in OnEnable and removed in
 * OnDisable, so only an enabled glossary reacts to back presses.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;

public class GlossaryPopupHandler : MonoBehaviour {

    [SerializeField]
    GameObject m_backButton;
    [SerializeField]
    GameObject m_scrollPanel;
    [SerializeField]
    GameObject m_detailPanel;
    [SerializeField]
    UILabel m_titleLabel;
    /// <summary>
    /// Category buttons to build, in the order they are added.
    /// </summary>
    List<GlossaryCategory> m_glossaryCategoryList = new List<GlossaryCategory>();
    /// <summary>
    /// Entries of the current category. This list is reused and handed to GlossaryDetail.
    /// </summary>
    List<Glossary> m_glossaryList = new List<Glossary>();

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
		// Awake runs once per instance, so each glossary popup that is created counts as one view.
		AnalyticsManager.trackViewCount ("GLOSSARY_PAGE");
    }

	// Use this for initialization
	void Start () {
        // The handler is added in Start, which runs once, so the back button gets a single click
        // handler.
        UIEventListener.Get(m_backButton).onClick += OnBackButtonClicked;
        m_titleLabel.text = Text.Get("HUD_GLOSSARY");
        LoadGlossaryDetails(GlossaryCategory.Terms);
	}

    void LoadGlossaryCategoryList()
    {
        if (m_glossaryCategoryList.Count > 0){
            m_glossaryCategoryList.Clear();
        }
        m_glossaryCategoryList.Add(GlossaryCategory.Terms);
        m_glossaryCategoryList.Add(GlossaryCategory.Battle);
        m_glossaryCategoryList.Add(GlossaryCategory.Bots);
        m_glossaryCategoryList.Add(GlossaryCategory.Gacha);
        m_glossaryCategoryList.Add(GlossaryCategory.Social);
    }

    void LoadGlossaryList(GlossaryCategory cat)
    {
        // The list is emptied first so entries from a previous call don't pile up. For Terms,
        // seven entries are added in a fixed order, HP to PTS.
        if (m_glossaryList.Count > 0){
            m_glossaryList.Clear();
        }

        switch(cat){
            case GlossaryCategory.Terms:{
                m_glossaryList.Add(Glossary.HP);
                m_glossaryList.Add(Glossary.CD);
                m_glossaryList.Add(Glossary.LV);
                m_glossaryList.Add(Glossary.ATK);
                m_glossaryList.Add(Glossary.REC);
                m_glossaryList.Add(Glossary.COST);
                m_glossaryList.Add(Glossary.PTS);
                break;
            }
            case GlossaryCategory.Battle:{
                break;
            }
            case GlossaryCategory.Bots:{
                break;
            }
            case GlossaryCategory.Gacha:{
                break;
            }
            case GlossaryCategory.Social:{
                break;
            }
        }
    }

    /// <summary>
    /// The old buttons are destroyed, and the code waits a frame before adding new ones. Destroy
    /// takes effect at the end of the frame, so the wait keeps the grid from laying out children
    /// that are about to go. The positions are reset both before and after the grid is rebuilt.
    /// </summary>
    IEnumerator SwitchToCategoryState()
    {
        foreach (Transform child in m_scrollPanel.transform){
            GameObject.Destroy(child.gameObject);
        }
        yield return new WaitForEndOfFrame();
        m_scrollPanel.GetComponent<UIDraggablePanel>().ResetPosition();
        foreach (GlossaryCategory cat in m_glossaryCategoryList){
            GameObject glossaryCategoryButton = NGUITools.AddChild(m_scrollPanel, Resources.Load("Info/GlossaryCategoryButton") as GameObject);
            glossaryCategoryButton.GetComponent<GlossaryCategoryButton>().Init(cat);
        }
        m_scrollPanel.GetComponent<UIGrid>().Reposition();
        m_scrollPanel.GetComponent<UIDraggablePanel>().ResetPosition();
        yield return null;
    }

    void LoadGlossaryDetails(GlossaryCategory category)
    {
        LoadGlossaryList(category);
        // The same list object is passed each time, so it holds whatever LoadGlossaryList filled
        // in just before.
        m_detailPanel.GetComponent<GlossaryDetail>().Init(category, m_glossaryList);
    }

    void OnAndroidBackButton()
    {
        OnBackButtonClicked(null);
    }

    void OnBackButtonClicked(GameObject param)
    {
        // Closing all popups, not only the top one, clears the whole stack before the info screen
        // is shown.
        Service.Get<PopupService>().CloseAllPopups();
        Service.Get<PopupService>().ShowInfo();
    }
}
