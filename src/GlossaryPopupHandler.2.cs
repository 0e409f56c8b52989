/*
 * Runs the glossary popup. When the object wakes it records a view, and on Start it wires the back
 * button, sets the title and loads the Terms category into the detail panel. LoadGlossaryList
 * rebuilds m_glossaryList for one category, and only Terms gets entries, so other categories yield
 * an empty list. SwitchToCategoryState rebuilds the scroll panel with one button per category from
 * m_glossaryCategoryList, which LoadGlossaryCategoryList must fill first. The back button, and the
 * Android back key while enabled, close every popup and open the info screen.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GlossaryPopupHandler : MonoBehaviour {
	[SerializeField]
	private GameObject m_backButton;
	[SerializeField]
	private GameObject m_scrollPanel;
	[SerializeField]
	private GameObject m_detailPanel;
	[SerializeField]
	private UILabel m_titleLabel;
	private List<GlossaryCategory> m_glossaryCategoryList = new List<GlossaryCategory>();
	private List<Glossary> m_glossaryList = new List<Glossary>();

	private void OnEnable()
	{
		ADUtilServiceManager.onAndroidBackClicked += this.OnAndroidBackButton;
	}
	private void OnDisable()
	{
		ADUtilServiceManager.onAndroidBackClicked -= this.OnAndroidBackButton;
	}

	void Awake () {
		AnalyticsManager.trackViewCount("GLOSSARY_PAGE");
	}
	
	// Use this for initialization
	void Start () {
		UIEventListener.Get(m_backButton).onClick += this.OnBackButtonClicked;
		this.m_titleLabel.text = Text.Get("HUD_GLOSSARY", TextSubjectVerbAgreement.SINGULAR);

		LoadGlossaryDetails(GlossaryCategory.Terms);
	}

	private void LoadGlossaryCategoryList() {
		if (this.m_glossaryCategoryList.Count > 0) {
			this.m_glossaryCategoryList.Clear();
		}

		this.m_glossaryCategoryList.Add(GlossaryCategory.Terms);
		this.m_glossaryCategoryList.Add(GlossaryCategory.Battle);
		this.m_glossaryCategoryList.Add(GlossaryCategory.Bots);
		this.m_glossaryCategoryList.Add(GlossaryCategory.Gacha);
		this.m_glossaryCategoryList.Add(GlossaryCategory.Social);
	}
	
	/// <summary>
	/// Clears the list before adding, so repeated calls never accumulate entries.
	/// </summary>
	private void LoadGlossaryList(GlossaryCategory cat) {
		if (this.m_glossaryList.Count > 0) {
			this.m_glossaryList.Clear();
		}

		switch (cat) {
		case GlossaryCategory.Terms:
			this.m_glossaryList.Add(Glossary.HP);
			this.m_glossaryList.Add(Glossary.CD);
			this.m_glossaryList.Add(Glossary.LV);
			this.m_glossaryList.Add(Glossary.ATK);
			this.m_glossaryList.Add(Glossary.REC);
			this.m_glossaryList.Add(Glossary.COST);
			this.m_glossaryList.Add(Glossary.PTS);
			break;
		case GlossaryCategory.Battle:
			break;
		case GlossaryCategory.Bots:
			break;
		case GlossaryCategory.Gacha:
			break;
		case GlossaryCategory.Social:
			break;
		}
	}

	private IEnumerator SwitchToCategoryState() {
		// delete the current list items
		foreach (Transform child in m_scrollPanel.transform) {
			GameObject.Destroy (child.gameObject);
		}

		// Destroy takes effect at the end of the frame, so this wait lets the old children
		// disappear before the panel is reset and refilled.
		yield return new WaitForEndOfFrame();
		m_scrollPanel.GetComponent<UIDraggablePanel>().ResetPosition();

		foreach (GlossaryCategory cat in m_glossaryCategoryList) {
			GameObject glossaryCategoryContent = NGUITools.AddChild(m_scrollPanel, Resources.Load("Info/GlossaryCategoryButton") as GameObject);
			glossaryCategoryContent.GetComponent<GlossaryCategoryButton> ().Init (cat);
		}

		// The grid is repositioned after all buttons are added, and the drag position is then
		// reset to match the new content.
		m_scrollPanel.GetComponent<UIGrid>().Reposition();
		m_scrollPanel.GetComponent<UIDraggablePanel>().ResetPosition();

		yield return null;
	}

	private void LoadGlossaryDetails(GlossaryCategory category) {
		LoadGlossaryList (category);
		this.m_detailPanel.GetComponent<GlossaryDetail> ().Init (category, m_glossaryList);
	}
	
	private void OnAndroidBackButton()
	{
		OnBackButtonClicked(null);
	}


	/// <summary>
	/// Closes every popup, not only this one, before showing the info screen.
	/// </summary>
	private void OnBackButtonClicked(GameObject param) {
		EvbeDor.Service.Get<PopupService>().CloseAllPopups();
		EvbeDor.Service.Get<PopupService>().ShowInfo();
	}
}
