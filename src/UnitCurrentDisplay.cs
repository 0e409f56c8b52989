using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityExtensions;


/// <summary>
/// Shows the unit held in UnitSoloDisplay.unitdata: rarity stars, element-coloured backgrounds, a
/// large frame and a loaded unit model. OnEnable subscribes to evolve success and builds the
/// display. Refresh tears down the model and stars and builds them again, and OnDisable destroys
/// them and unsubscribes. The model is loaded in a task that waits for UnitAssetService and then
/// places the prefab under m_parentprefab. A click opens unit details except during the EVOLVE
/// tutorial step.
/// </summary>
public class UnitCurrentDisplay : MonoBehaviour
{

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
    private UITexture m_background;
    
    [SerializeField]
    private UITexture m_background1;

        
    [SerializeField]
    private UITexture m_background2;

    [SerializeField]
    private int m_gap;

    /// <summary>
    /// The model built by _DisplayData; it is destroyed before any rebuild and on disable so only
    /// one exists.
    /// </summary>
    private GameObject m_unitObj;

    private Unit m_unit;

    private TutorialService m_tutorial;

    /// <summary>
    /// Star clones from CreateRarityStars; Refresh and OnDisable destroy them before the list is
    /// replaced.
    /// </summary>
    private List<GameObject> m_starList = new List<GameObject>();
  
    /// <summary>
    /// Each colour property builds a new Color from 0–255 channel values divided by 255.
    /// </summary>
    private Color BK_RED
    {
        get { return new Color(123.0f / 255.0f, 0.0f / 255.0f, 0.0f / 255.0f); }
    }

    private Color F_RED
    {
        get { return new Color(225.0f / 255.0f, 0.0f / 255.0f, 0.0f / 255.0f); }
    }

    private Color BG_RED
    {
        get { return new Color(110.0f / 255.0f, 45.0f / 255.0f, 45.0f / 255.0f); }
    }

    private Color BK_PURPLE
    {
        get { return new Color(137.0f / 255.0f, 45.0f / 255.0f, 0.0f / 255.0f); }
    }

    private Color F_PURPLE
    {
        get { return new Color(130.0f / 255.0f, 0.0f / 255.0f, 255.0f / 255.0f); }
    }

    private Color BG_PURPLE
    {
        get { return new Color(80.0f / 255.0f, 45.0f / 255.0f, 110.0f / 255.0f); }
    }

    private Color BK_YELLOW
    {
        get { return new Color(255.0f / 255.0f, 215.0f / 255.0f, 0.0f / 255.0f); }
    }

    private Color F_YELLOW
    {
        get { return new Color(255.0f / 255.0f, 210.0f / 255.0f, 0.0f / 255.0f); }
    }

    private Color BG_YELLOW
    {
        get { return new Color(100.0f / 255.0f, 75.0f / 255.0f, 5.0f / 255.0f); }
    }

    private Color BK_BLUE
    {
        get { return new Color(38.0f / 255.0f, 64.0f / 255.0f, 255.0f / 255.0f); }
    }

    private Color F_BLUE
    {
        get { return new Color(0.0f / 255.0f, 56.0f / 255.0f, 209.0f / 255.0f); }
    }

    private Color BG_BLUE
    {
        get { return new Color(45.0f / 255.0f, 0.6696f, 112.0f / 255.0f); }
    }

    private Color BK_GREEN
    {
        get { return new Color(79.0f / 255.0f, 211.0f / 255.0f, 79.0f / 255.0f); }
    }

    private Color F_GREEN
    {
        get { return new Color(25.0f / 255.0f, 200.0f / 255.0f, 150.0f / 255.0f); }
    }

    private Color BG_GREEN
    {
        get { return new Color(40.0f / 255.0f, 75.0f / 255.0f, 65.0f / 255.0f); }
    }

    private MUnit evolveunit;

    public MUnit EvolvedUnit
    {
        get { return evolveunit; }
        set { evolveunit = value; }
    }

    /// <summary>
    /// Cached here for OnClick's tutorial check.
    /// </summary>
    private void Awake()
    {
        m_tutorial = EvbeDor.Service.Get<TutorialService>();
    }

    private void OnEnable()
    {
        // Subscribing first means an evolve that finishes after enable rebuilds the display
        // through Refresh.
        UnitEvolveAnimation.ON_EVOLVE_SUCCESS += Refresh;
        DisplayData();
    }


    private void OnDisable()
    {
        if (m_unitObj != null)
        {
            DestroyObject(m_unitObj);
        }

        UnitEvolveAnimation.ON_EVOLVE_SUCCESS -= Refresh;

        if (m_starList.Count > 0)
        {
            foreach (GameObject star in m_starList)
            {
                Destroy(star);
            }
            m_starList.Clear();
        }

    }

    /// <summary>
    /// Refresh rebuilds the model and replaces the old stars with new ones.
    /// </summary>
    private void Refresh(params object[] data)
    {
        // The model and stars are destroyed before DisplayData so the rebuilt view does not stack
        // on the old one.
        if (m_unitObj != null)
        {
            DestroyObject(m_unitObj);
        }

        foreach (GameObject star in m_starList)
        {
            Destroy(star);
        }
        m_starList.Clear();

        DisplayData();
    }

    /// <summary>
    /// Only the F_ colours are applied, and the same one goes to all three backgrounds. An element
    /// with no case, such as eNoElement, leaves the previous colours in place.
    /// </summary>
    private void DisplayFrame()
    {
        m_frame.SetTexture(UnitSoloDisplay.unitdata.GetBigFrameTexture());
        //Back ground changes according to the unit element 

        switch (UnitSoloDisplay.unitdata.getMetaUnit().UnitElement)
        {
            case MUnit.enumUnitElement.eBLUE:
                m_background.color = F_BLUE;
                m_background1.color =F_BLUE;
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
    /// With m_gap 40 and count 3, stars sit at x offsets 0, 40 and 80 from m_starStarPos, with z at
    /// -1. Clones are activated explicitly because the template is hidden after the first call. A
    /// count of 0 creates no stars.
    /// </summary>
    private void CreateRarityStars(int count)
    {
        m_starList = new List<GameObject>();
        for (int i = 0; i < count; i++)
        {
            GameObject star = (GameObject)GameObject.Instantiate(m_star);
            star.transform.parent = m_starParent.transform;
            star.transform.localScale = m_star.transform.localScale;
            star.transform.localPosition = m_starStarPos.transform.localPosition + new Vector3((float)(i * m_gap), 0, -1.0f);
            star.SetActive(true);
            m_starList.Add(star);
        }

        m_star.SetActive(false);
    }

    /// <summary>
    /// With no unit set, nothing is built; stars are skipped when there is no template.
    /// </summary>
    public void DisplayData()
    {
        m_unit = UnitSoloDisplay.unitdata;

        if (m_unit != null)
        {
            if (m_star != null)
            {
                CreateRarityStars(m_unit.getMetaUnit().RarityTier);
            }
            DisplayFrame();
            this.StartTask(_DisplayData());
        }
    }

    private IEnumerator _DisplayData()
    {
        UnitAssetService unit_loader = EvbeDor.Service.Get<UnitAssetService>();
        // Waits until the asset load task is done before instantiating the prefab.
        yield return this.StartTask(unit_loader.loadSingleUnitFlow(m_unit.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.NB, false, false)).UntilDone;

        // Removes any model created while the load was pending, for example by an overlapping
        // Refresh, so only the newest stays.
        if (m_unitObj != null)
        {
            DestroyObject(m_unitObj);
        }
        // The prefab is shown on the layer of m_parentprefab, cast to the game layer enum.
        m_unitObj = GameGUIUtility.DisplayPrefab(m_parentprefab, m_unit, (BH6Constants.GameLayer)m_parentprefab.gameObject.layer, true);
    }

    private void OnClick()
    {
        // Clicks are ignored during the EVOLVE tutorial step.
        if (m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.EVOLVE)
        {
            return;
        }

        GameUtility.LaunchUnitDetailDisplay(UnitSoloDisplay.unitdata);
    }
}
