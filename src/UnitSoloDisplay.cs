/*
 * Shows a single Unit on a detail panel. DisplayData fills text labels with level, stats, name,
 * cost, ID and class, sets star sprites from rarity, and sets the thumbnail, big frame, element
 * orb, lock icon and skill texts. The unit must be assigned through displayUnit before Start,
 * which is when DisplayData first runs. When m_displayPrefab is set, a coroutine loads the unit's
 * asset bundle, instantiates its model under m_parent and plays an appear sound. OnDisable
 * destroys that model, the star objects and every child of m_parent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

public class UnitSoloDisplay : MonoBehaviour
{
    /// <summary>
    /// Label slots by index: 0 level as current/max, 1–3 HP, attack and recovery, 4 cost, 5 ID, 6
    /// name, 8 class type, 9–12 active skill name, level, description and cooldown, 13–16 leader
    /// skill name and description, with 14 and 16 cleared.
    /// </summary>
    [SerializeField]
    UILabel[] m_statsDisplay;
    [SerializeField]
    UISlider m_slider;
    [SerializeField]
    UISprite m_logo;
    [SerializeField]
    UISprite m_lock;
    [SerializeField]
    UITexture m_thumbnail;
    [SerializeField]
    UITexture m_frame;
    [SerializeField]
    UITexture m_bigframe;
    [SerializeField]
    UITexture m_portrait;
    [SerializeField]
    int m_gap;
    [SerializeField]
    GameObject m_star;
    [SerializeField]
    GameObject m_starParent;
    [SerializeField]
    Transform m_starStarPos;
    [SerializeField]
    float m_fillTime;
    
    
    // Do we show the prefab on this page? By default, yes.
    // Do we see the prefb on this page? Use this flag
    [SerializeField] private bool m_displayPrefab = true;
    
    /// <summary>
    /// One star object per rarity slot. DisplayStars toggles them by index, and OnDisable destroys
    /// and clears them, so after the first disable the list is empty and no stars are shown.
    /// </summary>
    [SerializeField]
    List<GameObject> m_starList = new List<GameObject>();
    UnityEngine.GameObject m_unitObj;
    /// <summary>
    /// Four-slot stat arrays. DisplayData fills slots 0–2 of baseStats with HP, attack and
    /// recovery, and computeStatsAfterBonus derives bonusStats from baseStats and bonusPercent slot
    /// by slot.
    /// </summary>
    private int[] baseStats = new int[4];
    private int[] bonusStats = new int[4];
    private int[] bonusPercent = new int[4];
    private Unit m_displayunit;
    public static Unit unitdata;

    SecureInt m_gainExp = (SecureInt)0;


    float m_progress;
    float m_slidermax;
    [SerializeField]
    UITexture m_bg;
    [SerializeField]
    GameObject m_parent;
    [SerializeField]
    GameObject m_lock_object;

    public SecureInt GainedExp
    {
        get { return m_gainExp; }
        set { m_gainExp = value; }
    }
    public Unit displayUnit
    {
        get { return m_displayunit; }
        set { m_displayunit = value; }
    }

    /// <summary>
    /// Dims the background each time the panel is enabled.
    /// </summary>
    void OnEnable()
    {
        if (m_bg != null)
            m_bg.alpha = .3f;
    }

    private void OnDisable()
    {
        if (m_unitObj != null)
        {
            DestroyObject(m_unitObj);
        }

        if (m_starList.Count > 0)
        {
            foreach (var item in m_starList)
            {
                Destroy(item);
            }
            m_starList.Clear();
        }

        if (m_parent != null && m_parent.transform.childCount > 0)
        {
            foreach (Transform child in m_parent.transform)
            {
                DestroyObject(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Turns the HUD slot off as soon as the component is created, before Start shows the unit.
    /// </summary>
    void Awake()
    {
        EvbeDor.Service.Get<HUDService>().SetSlotActive(false);
    }

    // Use this for initialization
    void Start()
    {
        // DisplayData needs displayUnit already assigned here; otherwise it logs an error and
        // shows nothing.
        D.Warn("Starting");
        DisplayData();
    }

    /// <summary>
    /// Sets the unit to a target level given as data[0]. It reads GetLevelXP at index data[0] - 1,
    /// adds the difference from the current exp, then redraws. For example, with data[0] = 5,
    /// GetLevelXP(4) returning 800 and exp 300, AddEXP receives 500. data[0] must be a boxed int,
    /// or the cast throws.
    /// </summary>
    void UpdateUnit(params object[] data)
    {
        var levelExp = m_displayunit.GetLevelXP(((int)data[0]) - 1);

        m_displayunit.AddEXP(((int)levelExp) - m_displayunit.exp);
        DisplayData();
    }

    /// <summary>
    /// Recolours only the HP, attack and recovery labels (slots 1–3).
    /// </summary>
    void ChangeColor(Color textColor)
    {
        m_statsDisplay[1].color = textColor;
        m_statsDisplay[2].color = textColor;
        m_statsDisplay[3].color = textColor;
    }

    /// <summary>
    /// Hides every star but keeps the objects; null entries are skipped.
    /// </summary>
    void ClearStars()
    {

        foreach (var item in m_starList)
        {
            if (item != null)
                item.SetActive(false);
        }
    }
    /// <summary>
    /// After hiding all stars, star ctr stays active with the filled sprite only while ctr &lt;
    /// rarity and ctr &lt; maxRarity. Slots from rarity up to maxRarity get the empty sprite but
    /// are hidden again, so only earned stars remain visible. Example: rarity 3 and maxRarity 5
    /// with six stars shows stars 0–2.
    /// </summary>
    void DisplayStars(int rarity, int maxRarity)
    {
        ClearStars();
        for (int ctr = 0; ctr < m_starList.Count; ++ctr)
        {
            if (m_starList[ctr] == null)
            {
                continue;
            }
            if (ctr < maxRarity)
            {
                m_starList[ctr].SetActive(true);
                if (ctr < rarity)
                    m_starList[ctr].GetComponent<UISprite>().SetSprite("rarity_star");
                else
                {
                    m_starList[ctr].GetComponent<UISprite>().SetSprite("rarity_star_empty");
                    m_starList[ctr].SetActive(false);
                }
            }
            else
                m_starList[ctr].SetActive(false);
        }
    }
    /// <summary>
    /// Adds a truncated percentage to each base stat: base 333 with bonus 10 gives 333 + (int)33.3
    /// = 366. A zero percent leaves the stat unchanged.
    /// </summary>
    void computeStatsAfterBonus()
    {
        for (int ctr = 0; ctr < 4; ++ctr)
        {
            float percentage = bonusPercent[ctr] / 100f;
            bonusStats[ctr] = baseStats[ctr] + (int)(baseStats[ctr] * percentage);
        }
    }

    /// <summary>
    /// Picks the lock or unlock icon from is_locked; does nothing without a lock sprite.
    /// </summary>
    void DisplayLock()
    {
        if (m_lock != null)
       {
            if (m_displayunit.is_locked)
            {
                m_lock.spriteName = "icon_lock";
            }
            else
            {
                m_lock.spriteName = "icon_unlock";
            }
        }
    }

    void DisplayElementType()
    {
        if (m_logo != null)
        {
            // An element value with no matching case leaves the previous orb sprite in place.
            switch ((int)m_displayunit.getMetaUnit().UnitElement)
            {
                case (int)MUnit.enumUnitElement.eGREEN:
                    m_logo.spriteName = "green_orbs";
                    break;
                case (int)MUnit.enumUnitElement.eRED:
                    m_logo.spriteName = "red_orbs";
                    break;
                case (int)MUnit.enumUnitElement.eBLUE:
                    m_logo.spriteName = "blue_orbs";
                    break;
                case (int)MUnit.enumUnitElement.eYELLOW:
                    m_logo.spriteName = "yellow_orbs";
                    break;
                case (int)MUnit.enumUnitElement.ePURPLE:
                    m_logo.spriteName = "purple_orbs";
                    break;
            }
        }
    }

    void DisplayUnit()
    {
        m_thumbnail.SetTexture(m_displayunit.GetIconThumbnailTexture());
    }

    void DisplayFrame()
    {
        if (m_bigframe == null)
            return;
        m_bigframe.SetTexture(m_displayunit.GetBigFrameTexture());
    }

    /// <summary>
    /// Skill text is written only when the label array reaches far enough: arrays of 11 labels or
    /// fewer get no skill text, and the leader skill part also needs more than 15. Without an
    /// active skill, slot 9 shows a localized placeholder and slots 10–12 are cleared; the leader
    /// block does the same with slot 13.
    /// </summary>
    void DisplaySkill()
    {
        MUnitMasterSkill active_skill = m_displayunit.getMetaUnit().GetActiveSkill();

        if (m_statsDisplay.Length <= 11)
            return;

        if (active_skill != null)
        {
            if (m_statsDisplay[9] != null)
                m_statsDisplay[9].text = Text.Get(active_skill.SkillName);

            if (m_statsDisplay[11] != null)
                m_statsDisplay[11].text = Text.Get(active_skill.SkillDescription);

            if (m_statsDisplay[12] != null)
                m_statsDisplay[12].text = displayUnit.GetActiveSkillCooldownWithSkillLevel().ToString();

            if (m_statsDisplay[10] != null)
                m_statsDisplay[10].text = displayUnit.skill_level.ToString();

        }
        else
        {
            if (m_statsDisplay[9] != null)
                m_statsDisplay[9].text = Text.Get("BM_UDD_NO_ACTIVE_SKILL");

            if (m_statsDisplay[11] != null)
                m_statsDisplay[11].text = string.Empty;

            if (m_statsDisplay[12] != null)
                m_statsDisplay[12].text = string.Empty;

            if (m_statsDisplay[10] != null)
                m_statsDisplay[10].text = string.Empty;
        }

        if (m_statsDisplay.Length <= 15)
            return;


        MUnitMasterSkill leader_skill = m_displayunit.getMetaUnit().GetLeaderSkill();

        if (leader_skill != null)
        {
            if (m_statsDisplay[13] != null)
                m_statsDisplay[13].text = Text.Get(leader_skill.SkillName);

            if (m_statsDisplay[15] != null)
                m_statsDisplay[15].text = Text.Get(leader_skill.SkillDescription);

            // The leader skill gets no level or cooldown here, so those slots are cleared even
            // when it exists.
            if (m_statsDisplay[16] != null)
                m_statsDisplay[16].text = string.Empty;

            if (m_statsDisplay[14] != null)
                m_statsDisplay[14].text = string.Empty;
        }
        else
        {
            if (m_statsDisplay[13] != null)
                m_statsDisplay[13].text = Text.Get("BM_UDD_NO_LEADER_SKILL");

            if (m_statsDisplay[15] != null)
                m_statsDisplay[15].text = string.Empty;

            if (m_statsDisplay[16] != null)
                m_statsDisplay[16].text = string.Empty;

            if (m_statsDisplay[14] != null)
                m_statsDisplay[14].text = string.Empty;
        }
    }
    /// <summary>
    /// Public so callers can redraw after changing displayUnit; Start also calls it. Each call with
    /// m_displayPrefab set starts another load-and-spawn coroutine.
    /// </summary>
    public void DisplayData()
    {
        if (m_displayunit == null)
        {
            D.Error("Display Unit is missing");
            return;
        }

        if(m_statsDisplay.Length > 0)
        {
            baseStats[0] = m_displayunit.GetTotalHP();
            baseStats[1] = m_displayunit.GetTotalAttack();
            baseStats[2] = m_displayunit.GetTotalRecovery();

            // Level is shown as current/max, for example 12/50; labels 0, 4, 5, 6 and 8 are
            // skipped when unassigned.
            if (m_statsDisplay[0])
                m_statsDisplay[0].text = string.Format("{0}/{1}", m_displayunit.GetCurrentLevel(), m_displayunit.getMetaUnit().MaxLevel);

            if(m_statsDisplay.Length > 4)
            {
                if (m_statsDisplay[6])
                    m_statsDisplay[6].text = Text.Get(m_displayunit.getMetaUnit().UnitName);

                if (m_statsDisplay[5])
                    m_statsDisplay[5].text = string.Format("#{0}", m_displayunit.unit_id);

                if (m_statsDisplay[4])
                    m_statsDisplay[4].text = (m_displayunit.getMetaUnit().Cost).ToString();

                if (m_statsDisplay[8])
                    m_statsDisplay[8].SetLocalizedText(m_displayunit.GetMetaClassType().Name);
            }

            // Slots 1–3 take baseStats 0–2 (HP, attack, recovery) with no bonus applied.
            for (int ctr = 1; ctr < 4; ++ctr)
                m_statsDisplay[ctr].text = (baseStats[ctr-1]).ToString();
        }

        // Rarity and max rarity come from the meta unit, so every unit of one kind shows the same
        // stars.
        if (m_starList.Count > 0)
            DisplayStars(m_displayunit.getMetaUnit().RarityTier, m_displayunit.getMetaUnit().MaxRarityTier);

        DisplayUnit();

        // Do we show the prefab on this page? By default, yes.
        if (m_displayPrefab) {
            this.StartTask(_DisplayData());
        }

        DisplayElementType();
        DisplayFrame();
        DisplayLock();
        DisplaySkill();
    }

    /// <summary>
    /// Waits until the unit's NB asset bundle flow finishes before instantiating. The model goes on
    /// m_parent's layer and is kept in m_unitObj for OnDisable. The sound plays even when m_parent
    /// is missing.
    /// </summary>
    IEnumerator _DisplayData()
    {
        var unit_loader = EvbeDor.Service.Get<UnitAssetService>();

        yield return this.StartTask(unit_loader.loadSingleUnitFlow(m_displayunit.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.NB)).UntilDone;

        if (m_parent != null)
        {
            m_unitObj = GameGUIUtility.DisplayPrefab(m_parent.transform, m_displayunit, (BH6Constants.GameLayer)m_parent.gameObject.layer, false);
        }

        EvbeDor.Service.Get<SoundService>().Play("SFX_Robot_Appear_Gatcha");
    }

    /// <summary>
    /// Writes bonusStats into label slots 2–5, green when that stat has a positive bonus and white
    /// otherwise. It also fills a sibling label named Bonus under the same parent with the percent,
    /// e.g. (+15%).
    /// </summary>
    void UpdateStatUI()
    {
        for (int ctr = 0; ctr < 4; ++ctr)
        {
            m_statsDisplay[ctr+2].text = (bonusStats[ctr]).ToString();
            m_statsDisplay[ctr+2].color = bonusPercent[ctr] > 0? Color.green : Color.white;
            var child = m_statsDisplay[ctr + 2].gameObject.transform.parent.Find("Bonus");
            if (child)
            {
                UILabel bonusLabel = child.GetComponent<UILabel>();
                if (bonusLabel)
                    bonusLabel.text = string.Format("(+{0}%)", bonusPercent[ctr]);
            }
        }
        
    }

    /// <summary>
    /// Toggles the lock object as a whole, separate from the icon chosen by DisplayLock.
    /// </summary>
    public void ShowLock(bool bEnable)
    {
        if (m_lock_object != null)
            m_lock_object.SetActive(bEnable);
    }
}
