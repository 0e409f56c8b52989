/*
 * Shows the unit that the currently selected unit evolves into. Each enable, and each
 * ON_EVOLVE_SUCCESS while enabled, runs DisplayData. DisplayData looks up the next-evolve unit in
 * the unit_stats meta data, rebuilds its rarity stars, sets the frame and element tint, and then
 * loads the unit's assets before placing its model. Stars are destroyed on disable and rebuilt on
 * the next enable, while the model is only replaced by the next load. Clicking opens that unit's
 * detail view outside the evolve tutorial step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class UnitEvolveDisplay : MonoBehaviour {

#region Color Constants
    private Color BK_RED {
        get { return new Color(0.48235294f, 0.0f, 0.0f); }
    }
    private Color F_RED {
        get { return new Color(0.88235f, 0.0f, 0.0f); }
    }
    private Color BG_RED {
        get { return new Color(0.4314f, 0.1765f, 0.1765f); }
    }
    private Color BK_PURPLE {
        get { return new Color(0.5372549f, 0.1764706f, 0.0f); }
    }
    private Color F_PURPLE {
        get { return new Color(0.5098f, 0.0f, 1f); }
    }
    private Color BG_PURPLE {
        get { return new Color(0.3137f, 0.1765f, 0.4314f); }
    }
    private Color BK_YELLOW {
        get { return new Color(1.0f, 0.84313726f, 0.0f); }
    }
    private Color F_YELLOW {
        get { return new Color(1.0f, 0.8235f, 0.0f); }
    }
    private Color BG_YELLOW {
        get { return new Color(0.39216f, 0.29412f, 0.01961f); }
    }
    private Color BK_BLUE {
        get { return new Color(0.14901961f, 0.2509804f, 1.0f); }
    }
    private Color F_BLUE {
        get { return new Color(0.0f, 0.2196f, 0.8196f); }
    }
    private Color BG_BLUE {
        get { return new Color(0.1765f, 0.6696f, 0.43922f); }
    }
    private Color BK_GREEN {
        get { return new Color(0.30980393f, 0.827451f, 0.30980393f); }
    }
    private Color F_GREEN {
        get { return new Color(0.098039f, 0.784313f, 0.588235f); }
    }
    private Color BG_GREEN {
        get { return new Color(0.15686f, 0.29412f, 0.2549f); }
    }

#endregion

    [SerializeField] private UISprite m_logo;
    [SerializeField] private UITexture m_frame;
    [SerializeField] private GameObject m_star;
    [SerializeField] private GameObject m_starParent;

    [SerializeField] private Transform m_starStarPos;
    [SerializeField] private Transform m_parentprefab;
    [SerializeField] private int m_gap;

    [SerializeField] private UITexture m_background;
    [SerializeField] private UITexture m_background1;
    [SerializeField] private UITexture m_background2;

    /// <summary>
    /// The model placed by the last load. Each time _DisplayData finishes, it replaces this model
    /// rather than adding another.
    /// </summary>
    private GameObject m_unitObj;

    private TutorialService m_tutorial;

    /// <summary>
    /// Meta entry of the next-evolve unit. It is null after a failed lookup, which makes OnClick do
    /// nothing.
    /// </summary>
    private MUnit evolveunit;

    /// <summary>
    /// Star clones owned by this display. Every rebuild and every OnDisable destroys them before
    /// clearing the list.
    /// </summary>
    private List<GameObject> m_starList = new List<GameObject>();

    public MUnit EvolvedUnit { 
        get { return this.evolveunit;}
        set { this.evolveunit = value;} 
    }

    void Awake() {
        m_tutorial = EvbeDor.Service.Get<TutorialService>();
    }

	void OnEnable() {
        UnitEvolveAnimation.ON_EVOLVE_SUCCESS += Refresh;
        DisplayData();
    }

    void OnDisable() { 
        UnitEvolveAnimation.ON_EVOLVE_SUCCESS -= Refresh;
        // Stars are destroyed here and rebuilt by DisplayData on the next enable. The model is
        // kept until the next load replaces it.
        if (m_starList.Count > 0) {
            foreach (GameObject obj in m_starList) {
                Destroy(obj);
            }

            m_starList.Clear();
        }
    }

    void Refresh(params object[] data) {
        DisplayData();
    }

    void DisplayFrame()
    {
        m_frame.SetTexture(this.evolveunit.GetBigFrameTexture());

        // The tint follows the current unit's element, not the evolved unit's. An element not
        // listed leaves the three backgrounds at their previous colour.
        switch (UnitSoloDisplay.unitdata.getMetaUnit().UnitElement)
        {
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
            default:
                break;
        }
    }

    void CreateRarityStars(int count) {
        foreach (GameObject obj in m_starList) {
            Destroy(obj);
        }
        m_starList.Clear();

        for (int i = 0; i < count; i++) {
            // Clones are activated explicitly because the template is hidden after the first
            // build.
            GameObject star = (GameObject)Instantiate(m_star);
            star.transform.parent = m_starParent.transform;
            star.transform.localScale = m_star.transform.localScale;
            // Stars line up along x from the start marker, each m_gap further on and 1 unit toward
            // -z. With m_gap 30 and three stars, the offsets are 0, 30 and 60.
            star.transform.localPosition = m_starStarPos.transform.localPosition + new Vector3(i * m_gap, 0.0f, -1.0f);
            star.SetActive(true);
            m_starList.Add(star);
        }

        m_star.SetActive(false);
    }

    public void DisplayData() {
		// NextEvolve is the meta key of the evolved unit and is cast to long for GetMetaObject.
		evolveunit = GameUtility.GetMetaManager().GetMetaObject((long)UnitSoloDisplay.unitdata.getMetaUnit().NextEvolve, "unit_stats") as MUnit;

        // If no unit is found, the earlier stars, frame and model stay as they were.
        if (evolveunit != null) {
            if (m_star != null) {
                CreateRarityStars(evolveunit.RarityTier);
            }

            DisplayFrame();
            
            this.StartTask(_DisplayData());
        }
    }
    
    IEnumerator _DisplayData() {
        UnitAssetService unit_loader = EvbeDor.Service.Get<UnitAssetService>();

        // Waits until the unit's assets finish loading, so the Unit and its prefab are built from
        // loaded data.
        yield return this.StartTask(unit_loader.loadSingleUnitFlow(evolveunit.ID, UnitBundleLoader.UNIT_ASSET_TYPE.NB, false, false)).UntilDone;

        Unit evolvedunit = new Unit(evolveunit.ID);
        
        // The old model is destroyed first so only one is shown. The new one takes the parent's
        // layer.
        if (m_unitObj != null)
            DestroyObject(m_unitObj);
        
        m_unitObj = GameGUIUtility.DisplayPrefab(m_parentprefab, evolvedunit, (BH6Constants.GameLayer)m_parentprefab.gameObject.layer, true, false);
    }

    void OnClick() {
        // Clicks do nothing without an evolved unit or during the evolve tutorial step.
        if (evolveunit == null)
            return;

        if (m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.EVOLVE)
            return;

		GameUtility.LaunchUnitDetailDisplay(evolveunit.ID, 1, null, true, false);
    }
}
