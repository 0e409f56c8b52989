/*
 * Shows the unit that the selected unit evolves into: its large frame, rarity stars,
 * element-coloured backgrounds and 3D model. DisplayData runs on every enable and again when
 * UnitEvolveAnimation reports a successful evolution. It resolves the next evolution from
 * UnitSoloDisplay's current unit and builds everything from it, loading the model asynchronously.
 * Stars are destroyed on disable and rebuilt on the next enable. Clicking opens the evolved unit's
 * detail view, except during the evolve tutorial step.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;
public class UnitEvolveDisplay : MonoBehaviour {

    #region serialize member
    [SerializeField]
    private UISprite m_logo;
    [SerializeField]
    private UITexture m_frame;
    [SerializeField]
    private GameObject m_star;
    [SerializeField]
    private GameObject m_starParent;
    [SerializeField]
    private Transform m_starStarPos;
    [SerializeField]
    private Transform m_parentprefab;
    [SerializeField]
    private int     m_gap = 0;
    [SerializeField]
    private UITexture m_background;
    [SerializeField]
    private UITexture m_background1;
    [SerializeField]
    private UITexture m_background2;
    #endregion

    #region private memset
    /// <summary>
    /// The model currently shown. _DisplayData destroys it before showing a new one, so only one is
    /// on screen.
    /// </summary>
    private GameObject  m_unitObj = null;
    /// <summary>
    /// Star clones made by CreateRarityStars. OnDisable destroys and clears them.
    /// </summary>
    private List<GameObject> m_starList = new List<GameObject>();
    private TutorialService m_tutorial;
    private MUnit evolveunit;

    /// <summary>
    /// Each element has three tints (BK_, F_ and BG_), and DisplayFrame applies only the F_ set.
    /// </summary>
    private Color 	BK_RED		{ get { return new Color (0.48235294f,				0, 0); } }
	private Color	F_RED		{ get { return new Color (0.88235f,					0, 0); } }
	private Color	BG_RED		{ get { return new Color (0.4314f,0.1765f, 0.1765f)   ; } }

	private Color	BK_PURPLE	{ get { return new Color (0.5372549f, 0.1764706f, 0); } }
	private Color   F_PURPLE	{ get { return new Color (0.5098f, 0, 1);} }
	private Color   BG_PURPLE	{ get { return new Color (0.3137f, 0.1765f,0.4314f); } }

	private Color	BK_YELLOW	{ get { return new Color (1, 0.84313726f, 0); } }
	private Color	F_YELLOW	{ get { return new Color (1,0.8235f, 0); } }
	private Color	BG_YELLOW	{ get { return new Color (0.39216f,0.29412f, 0.01961f); } }

	private Color   BK_BLUE     { get { return new Color (0.14901961f, 0.2509804f, 1); } }
	private Color   F_BLUE	    { get { return new Color (0, 0.2196f,0.8196f); } }
	private Color   BG_BLUE	    { get { return new Color (0.1765f,0.6696f,0.43922f); } }

	private Color   BK_GREEN    { get { return new Color (0.30980393f, 0.827451f, 0.30980393f);  } }
	private Color   F_GREEN	    { get { return new Color (0.098039f,0.784313f,0.588235f); } }
	private Color   BG_GREEN    { get { return new Color (0.15686f,0.29412f,0.2549f);  } }
    #endregion

    public MUnit EvolvedUnit { get { return evolveunit; } set { evolveunit = value; } }

    #region MonoBehaviour
	/// <summary>
	/// Caches the tutorial service for OnClick. Awake runs before the first OnEnable.
	/// </summary>
	void Awake() {
        m_tutorial = Service.Get<TutorialService>();
    }
    void OnEnable()
    {
        UnitEvolveAnimation.ON_EVOLVE_SUCCESS += Refresh;
        DisplayData();
    }

    void OnDisable()
    {
        UnitEvolveAnimation.ON_EVOLVE_SUCCESS -= Refresh;
        if (m_starList.Count > 0) {
            foreach (var star in m_starList) {
                Destroy(star);
            }
            m_starList.Clear();
        }
    }
    #endregion


	void Refresh(params object[] data){
		DisplayData();
	}

	/// <summary>
	/// The frame texture comes from the evolved unit, but the tint is chosen by the current unit's
	/// element. An element outside the five cases leaves the background colours as they were.
	/// </summary>
	void DisplayFrame() {
		m_frame.SetTexture(evolveunit.GetBigFrameTexture());

		switch(UnitSoloDisplay.unitdata.getMetaUnit().UnitElement) {
			case MUnit.enumUnitElement.eBLUE:
				m_background.color = F_BLUE;
				m_background1.color = F_BLUE;
				m_background2.color = F_BLUE;
				break;
			case MUnit.enumUnitElement.eGREEN:
				m_background.color = F_GREEN;
				m_background1.color = F_GREEN;
				m_background2.color = F_GREEN;
				break;
			case MUnit.enumUnitElement.ePURPLE:
				m_background.color = F_PURPLE;
				m_background1.color = F_PURPLE;
				m_background2.color = F_PURPLE;
				break;
			case MUnit.enumUnitElement.eRED:
				m_background.color = F_RED;
				m_background1.color = F_RED;
				m_background2.color = F_RED;
				break;
			case MUnit.enumUnitElement.eYELLOW:
				m_background.color = F_YELLOW;
				m_background1.color = F_YELLOW;
				m_background2.color = F_YELLOW;
				break;
		}
	}

	/// <summary>
	/// Lays the stars in a row from m_starStarPos, i * m_gap apart on x and at z -1; with m_gap 30
	/// and 3 stars the offsets are 0, 30 and 60. The template is hidden after cloning so only the
	/// clones show.
	/// </summary>
	void CreateRarityStars(int count) {
		foreach (var oldStar in m_starList) {
			Destroy(oldStar);
		}
		m_starList.Clear();
		for (int i = 0; i < count; i ++) {
			GameObject star = (GameObject)Instantiate(m_star);
			star.transform.parent = m_starParent.transform;
			star.transform.localScale = BH6Constants.STAR_TEXTURE_SCALE;
			star.transform.localPosition = m_starStarPos.transform.localPosition + new Vector3(i * m_gap, 0, -1);
			star.SetActive(true);
			m_starList.Add(star);
		}
		m_star.SetActive(false);
	}

	/// <summary>
	/// Looks up the next evolution's meta unit in the unit_stats table; if none is found, nothing
	/// is updated.
	/// </summary>
	public void DisplayData() {
		evolveunit = (MUnit)GameUtility.GetMetaManager().GetMetaObject(UnitSoloDisplay.unitdata.getMetaUnit().NextEvolve, "unit_stats");
		if (evolveunit != null) {
			if (m_star != null) {
				CreateRarityStars(evolveunit.RarityTier);
			}
			DisplayFrame();
			this.StartTask(_DisplayData());
		}
	}

    /// <summary>
    /// The model is created only after the unit's load flow finishes. The old model is destroyed
    /// first, so repeated calls replace it.
    /// </summary>
    private IEnumerator _DisplayData()
    {
		var unit_loader = Service.Get<UnitAssetService>();
		yield return this.StartTask(unit_loader.loadSingleUnitFlow(evolveunit.ID, UnitBundleLoader.UNIT_ASSET_TYPE.NB, false, false)).UntilDone;

		Unit evolvedunit = new Unit(evolveunit.ID);

		if (m_unitObj != null) {
			UnityEngine.Object.DestroyObject(m_unitObj);
		}
		m_unitObj = GameGUIUtility.DisplayPrefab(m_parentprefab, evolvedunit, (BH6Constants.GameLayer) m_parentprefab.gameObject.layer, true, false);
	}

	/// <summary>
	/// Does nothing without an evolved unit or during the evolve tutorial step; otherwise it opens
	/// the detail display for the evolved unit.
	/// </summary>
	void OnClick() {
		if (evolveunit == null)
			return;

		if (m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.EVOLVE) {
			return;
		}

		GameUtility.LaunchUnitDetailDisplay(evolveunit.ID, 1, null, true);
	}
}
