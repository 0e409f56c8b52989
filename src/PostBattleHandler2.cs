/*
 * Drives the results sequence after a won battle as a tap-driven page machine. InitPostBattle
 * reads the player's battle data, groups duplicate rewards by ID, fills every page's labels up
 * front and plays the intro. LaunchVictory plays the victory animation and moves on by itself
 * after a timeout. Each later tap goes through OnScreenClick, which uses m_screenpage to choose
 * the next coroutine: victory end, squad experience, star goals and gains, an optional diamond
 * bonus, then the ally page. The shared bTapped flag gates input; an accepted tap sets it, and
 * whichever step is ready for the next tap clears it. The ally page's yes and no handlers grant
 * social currency, log tutorial analytics, set ad keywords and return to the quest scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;

public partial class PostBattleHandler2 : MonoBehaviour
{

#region Editor Inputs
    [SerializeField]
    private Animation m_animated_panel;

    [SerializeField]
    private GameObject m_screenVictory;
    [SerializeField]
    private GameObject m_screenVictoryBackground;

    [SerializeField]
    private GameObject m_screenDefeat;

    [SerializeField]
    private GameObject m_levelupScreen;

    [SerializeField]
    private GameObject m_topScreen;

    [SerializeField]
    private GameObject m_screen1;

    [SerializeField]
    private GameObject m_screen2;

    [SerializeField]
    private GameObject m_screen3;
    
    [SerializeField]
    private GameObject m_screen_reveal;

    [SerializeField]
    private GameObject m_screenDiamond;

    [SerializeField]
    private UILabel m_diamond_title;

    [SerializeField]
    private UILabel m_diamond_variable;

    [SerializeField]
    private UILabel m_exp_label;

    [SerializeField]
    private UILabel m_exp_var;
    [SerializeField]
    private UILabel m_coin_var;

    [SerializeField]
    private UISlider m_level_slider;

    [SerializeField]
    private GameObject m_squadunit_node;
    /// <summary>
    /// Holds the PostBattleUnit components that InitScreen1 clones from m_squadunit_node, one per
    /// occupied formation slot.
    /// </summary>
    private List<PostBattleUnit> m_units_levelup;

    [SerializeField]
    private UILabel m_achievement_title;
    [SerializeField]
    private UILabel m_achievements1;
    [SerializeField]
    private UILabel m_achievements2;
    [SerializeField]
    private UILabel m_achievements3;
    [SerializeField]
    private GameObject m_star1;
    [SerializeField]
    private GameObject m_star2;
    [SerializeField]
    private GameObject m_star3;

    [SerializeField]
    private UILabel m_gain_title;
    [SerializeField]
    private GameObject m_gain_group;
    [SerializeField]
    private UILabel m_levelup_1;
    [SerializeField]
    private UILabel m_levelup_2;
    [SerializeField]
    private UILabel m_levelup_3;

    [SerializeField]
    private GameObject m_ally_yes;
    [SerializeField]
    private GameObject m_ally_no;

    [SerializeField]
    private UILabel m_question;

    [SerializeField]
    private UILabel m_ally_points_title;
    [SerializeField]
    private UILabel m_ally_points_var;

    [SerializeField]
    private UITexture m_ally_portrait;
    [SerializeField]
    private UILabel m_ally_level;
    [SerializeField]
    private UILabel m_ally_name;
    [SerializeField]
    private UILabel m_ally_login;

    [SerializeField]
    private GameObject m_ally_type;

    [SerializeField]
    private GameObject m_collider;
    
    /// <summary>
    /// Seconds between releasing input after victory_in and playing the victory text sound in
    /// LaunchVictory.
    /// </summary>
    [SerializeField]
    private float m_victoryTextInDelay = 1.2f;

    /// <summary>
    /// Scene objects that LaunchVictory destroys once the victory phase is over, before it unloads
    /// unused assets.
    /// </summary>
    [SerializeField]
    private GameObject[] m_disposableObjects;


    [SerializeField]
    private UILabel lcl_victory;
    [SerializeField]
    private UILabel lcl_levelup;
    [SerializeField]
    private UILabel lcl_energyrefilled;
#endregion

    private BattleData m_battle;

    /// <summary>
    /// Count of distinct reward entries, meaning unit IDs plus material IDs, not the total number
    /// of items gained.
    /// </summary>
    private int m_total_display;

    /// <summary>
    /// Maps a unit meta ID to how many copies were gained; InitScreen2 shows one reward panel per
    /// key with the value as its count.
    /// </summary>
    private Dictionary<uint, int> m_unit_stack;
    private Dictionary<uint, int> m_mat_stack;
    /// <summary>
    /// Reward panels that InitScreen2 activated, in panel order: units first, then materials.
    /// </summary>
    private List<GameObject> m_daruma_list;

    private List<Unit> m_unitsObtained;
    private List<MEvolutionMaterial> m_matObtained;
    
    /// <summary>
    /// Running total of social points: the battle's own points plus the ally bonus of 5 or 10 added
    /// in InitScreen3.
    /// </summary>
    private int m_social_points;

    /// <summary>
    /// Current results page used by OnScreenClick: 0 is victory, 1 is squad experience, 2 is stars
    /// and gains, 3 is the diamond bonus.
    /// </summary>
    private int m_screenpage;

    [SerializeField]
    private GameObject m_hudPrefab;
    private GameObject m_hudobject;

    /// <summary>
    /// Vertical step between squad rows in InitScreen1; the row at unitCount n sits n × 130 units
    /// below the template.
    /// </summary>
    private readonly Vector3 UNIT_OFFSET = new Vector3(0f, -130f, 0f);

    private CharacterMeshController m_characterMeshController;

	void OnEnable()
	{
	}

	void OnDisable()
	{
	}

	void Start()
	{
		// Every page starts hidden, so nothing shows before InitPostBattle enables the victory
		// screen.
		m_screenVictory.SetActive(false);
        m_screenVictoryBackground.SetActive(false);
		m_levelupScreen.SetActive(false);
		m_topScreen.SetActive(false);
		m_screen1.SetActive(false);
		m_screen2.SetActive(false);
		m_screen3.SetActive(false);
        m_screenDiamond.SetActive(false);
        
        // Setting bTapped makes OnScreenClick ignore taps, and the collider is off as well;
        // InitPostBattle clears both once the data is loaded.
        bTapped = true; //block input universally until intro transition some of these will become part of the intro.
        m_collider.SetActive(false);
    }

    void OnIAPListLaunch(params System.Object[] param)
    {
        // Tags the purchase source before the IAP-only shop opens on the quest tab; the params are
        // ignored.
        Service.Get<IAPService>().launchLocation = "post_battle";
        Service.Get<PopupService>().ShowShopPopup(ShopState.ShopStateIAPOnly, HUDHandler.HUDTabs.QuestTab);
    }


    /// <summary>
    /// Must run after the player's battleData is filled in. Every Init* method reads m_battle, and
    /// InitScreen2 reads the stacks built here, so the order below matters.
    /// </summary>
    public void InitPostBattle()
    {
		// LaunchVictory, VictoryEnd, LaunchLevelUp and OnScreenClick call this controller without
		// null checks, so the scene must contain one.
		m_characterMeshController = FindObjectOfType(typeof(CharacterMeshController)) as CharacterMeshController;

        m_battle = GameUtility.GetGamePlayer().battleData;

        m_daruma_list = new List<GameObject>();

        m_units_levelup = new List<PostBattleUnit>();

        m_unitsObtained = m_battle.units_gained;
        m_matObtained = m_battle.materials_gained;

        m_unit_stack = new Dictionary<uint, int>();
        m_mat_stack = new Dictionary<uint, int>();
        
        m_total_display = 0;

        // Groups duplicates by meta ID. For example, three units with ID 7 and one with ID 9 give
        // {7:3, 9:1} and add 2 to m_total_display.
        foreach(Unit unit in m_unitsObtained)
        {
            if (!m_unit_stack.ContainsKey(unit.getMetaUnit().ID))
            {
                m_unit_stack.Add(unit.getMetaUnit().ID, 1);
                m_total_display++;
            }
            else
            {
                m_unit_stack[unit.getMetaUnit().ID]++;
            }
        }

        foreach(MEvolutionMaterial mat in m_matObtained)
        {
            if (!m_mat_stack.ContainsKey(mat.ID))
            {
                m_mat_stack.Add(mat.ID, 1);
                m_total_display++;
            }
            else
            {
                m_mat_stack[mat.ID]++;
            }
        }

        // Adds to the field rather than assigning it, so any points already held remain;
        // InitScreen3 adds the ally bonus afterwards.
        m_social_points += m_battle.social_points;

		m_screenVictory.SetActive(true);
        m_screenVictoryBackground.SetActive(true);
		m_levelupScreen.SetActive(false);
		m_topScreen.SetActive(false);
		m_screen1.SetActive(false);
		m_screen2.SetActive(false);
		m_screen3.SetActive(false);
        m_screenDiamond.SetActive(false);

        // Resets the bar sprite because InitLevelUp may switch it to the highlight sprite.
        m_level_slider.foreground.GetComponent<UISprite>().spriteName = "EXP_bar";

	
		Init();
		InitScreenVictory();
		InitScreenDefeat();
		InitLevelUp();
		InitScreen1();
		InitScreen2();
		InitScreen3();
        InitScreenDiamond();

        lcl_victory.text = Text.Get("POSB_VICTORY");
        lcl_levelup.text = Text.Get("POSB_UNIT_LEVELUP");

        m_achievement_title.text = Text.Get("POSB_ACHIEVEMENT");
        m_gain_title.text = Text.Get("POSB_GAINED");

        lcl_victory.ConstraintSize(0, 0);
        lcl_levelup.ConstraintSize(0, 0);
        lcl_energyrefilled.ConstraintSize(0, 0);
        // Input opens only after all pages are filled, so an early tap cannot reach a page that is
        // still empty.
        bTapped = false;
        m_collider.SetActive(true); 
        // The intro is started without waiting here; the returned value is not awaited.
        m_animated_panel.PlayAnimationToEnd("top_screen_in", true, this);
	}

    public void SetHUD(GameObject hud)
    {
        m_hudobject = hud;
    }

	private void Init()
	{
	}

	private void InitScreenVictory()
	{

	}

	private void InitScreenDefeat()
	{

	}

	/// <summary>
	/// Sets the experience bar from the player's level and experience before the battle, and builds
	/// the energy and team-capacity gain texts from the difference between current values and those
	/// of the previous level's meta.
	/// </summary>
	private void InitLevelUp()
	{

        MPlayerLevel level = GameUtility.GetGamePlayer().getMetaPlayerLevel(m_battle.prevPlayerLevel);

        int minXP = 0;

        // Above level 1, the lower bound is the previous level's xp_to_next_level.
        // For example, level 5 with a level-4 threshold of 1000, a level-5 threshold of 1500 and
        // 1200 experience gives progress 200 of 500, so the bar is at 0.4.
        if (m_battle.prevPlayerLevel > 1)
        {
            MPlayerLevel metaLevel = (MPlayerLevel)GameUtility.GetMetaManager().GetMetaObject(m_battle.prevPlayerLevel - 1, "player_xp_revised");
            if (metaLevel != null)
            {
                minXP = metaLevel.xp_to_next_level;
            }
        }

        progress = m_battle.prevPlayerEXP - minXP;
        slider_max = level.xp_to_next_level - minXP; 

        // At level 200 or above the bar is pinned full and switched to the highlight sprite.
        if (m_battle.prevPlayerLevel >= 200)
        {
            slider_max = 1f;
            progress = 1f;
            m_level_slider.foreground.GetComponent<UISprite>().spriteName = "EXP_bar_hl";
        }

        // A positive difference shows the energy increase with its amount; otherwise the plain
        // refill text is shown.
        int refill = (GameUtility.GetGamePlayer().GetMaxEnergy() - level.energy_cap);
        if (refill > 0)
            lcl_energyrefilled.SetLocalizedText(Text.Get("QUEST_POSB_ENERGY_INCREASE") + refill.ToString(), true);
        else
            lcl_energyrefilled.text =  Text.Get("QUEST_POSB_ENERGY_REF");

        int teamCapacityIncrease = GameUtility.GetGamePlayer().team_capacity_cap - level.team_capacity_cap;

        // An empty text hides the team-capacity line when the capacity did not change. In Russian
        // the label comes before the amount, in other languages after it.
        if (teamCapacityIncrease == 0)
        {
            m_levelup_2.text = string.Empty;
        }
        //check if language is russian
        else if (Text.GetCurrentLanguage() == TextLanguage.RUSSIAN)
        {
            m_levelup_2.text = Text.Get("QUEST_POSB_TEAM_PT") + " +" + (GameUtility.GetGamePlayer().team_capacity_cap - level.team_capacity_cap);
        }
        else
        {
            m_levelup_2.text = "+" + (GameUtility.GetGamePlayer().team_capacity_cap - level.team_capacity_cap) + " " + Text.Get("QUEST_POSB_TEAM_PT");
        }

        // A zero progress is nudged above zero, but the Clamp below keeps the bar at 0.1 at least,
        // so an empty bar still shows a sliver.
        if (progress == 0f)
        {
            progress = 0.001f;
        }

        m_level_slider.sliderValue = Mathf.Clamp(progress / slider_max, 0.1f, 1.0f);

	}

	/// <summary>
	/// Builds one squad row per occupied formation slot by cloning the hidden template under the
	/// same parent.
	/// </summary>
	private void InitScreen1()
	{
        int counter = 0;
        int unitCount = 0;

        m_squadunit_node.SetActive(false);
        foreach (Unit unit in GameUtility.GetGamePlayer().GetSelectedFormation())
        {
            // An empty slot still advances counter, so prevUnitEXP stays indexed by formation
            // slot, but not unitCount, so the rows close up. With [A, null, B], B goes in row 1,
            // reads prevUnitEXP[2] and is named "2".
            if (unit == null)
            {
                counter++;
                continue;
            }

            GameObject pbUnit = Instantiate(m_squadunit_node) as GameObject;

            pbUnit.name = counter.ToString();

            pbUnit.transform.parent = m_squadunit_node.transform.parent;
            pbUnit.transform.localPosition = m_squadunit_node.transform.localPosition;
            pbUnit.transform.localScale = m_squadunit_node.transform.localScale;
            pbUnit.transform.localPosition += unitCount * UNIT_OFFSET;

            pbUnit.SetActive(true);

            PostBattleUnit unitcomp = pbUnit.GetComponent<PostBattleUnit>();
            // Every unit gets the same unit_exp_gained; only the starting experience differs per
            // slot.
            unitcomp.SetData(unit, m_battle.prevUnitEXP[counter], (int)m_battle.unit_exp_gained);

            m_units_levelup.Add(unitcomp);

            counter++;
            unitCount++;
        }

        // Coins always show +0 here; the count is not animated from m_battle in this method.
        m_coin_var.text = "+" + 0;
	}

    /// <summary>
    /// Fills the three star-goal texts and the gained-rewards grid, which has panels named
    /// Animated_Panel_1 to Animated_Panel_15.
    /// </summary>
    private void InitScreen2()
    {
        uint star2Req = (uint)(int)m_battle.star_grade.m_starReq2;
        uint star3Req = (uint)(int)m_battle.star_grade.m_starReq3;

        MLevelStats lvlStats = m_battle.GetLevelStats();

        m_achievements1.text = Text.Get("STAR_GRADING_99", TextSubjectVerbAgreement.SINGULAR);

        // The "*" in the localized goal text is replaced with the star requirement. Star 1 always
        // uses a fixed grading text, while stars 2 and 3 follow the level's configured types.
        string star2achieve = (Text.Get("STAR_GRADING_" + lvlStats.Star2Type, TextSubjectVerbAgreement.SINGULAR)).Replace("*",star2Req.ToString());
        m_achievements2.text = star2achieve;

        string star3achieve = (Text.Get("STAR_GRADING_" + lvlStats.Star3Type, TextSubjectVerbAgreement.SINGULAR)).Replace("*", star3Req.ToString());
        m_achievements3.text = star3achieve;

        // A panel index shared by both loops: units fill the first panels, then materials continue
        // from the next one. Entries whose meta lookup fails do not use up a panel.
        int index = 1;
        
        foreach (KeyValuePair<uint, int> unit in m_unit_stack)
        {
            MUnit memunit = (MUnit)GameLoader.Instance.MetaDataManager.GetMetaObject(unit.Key, "unit_stats");

            if (memunit == null)
            {
                continue;
            }

            Transform panel = m_gain_group.transform.FindChild("Animated_Panel_" + index);
            GameObject panelObject = panel.gameObject;

            panelObject.SetActive(true);

            panel.Find("control_1/colored").GetComponent<UITexture>().mainTexture = memunit.GetIconThumbnailTexture();

            panel.Find("control_count/Count").GetComponent<UILabel>().text = unit.Value.ToString();
            panel.GetComponent<RewardData>().m_unitID = unit.Key;

            int rarity = memunit.RarityTier;

            UITexture daruma = panel.Find("control_Daruma/Daruma").GetComponent<UITexture>();

            if (daruma != null)
            {

                // Rarity tiers 1 to 5 select the badge texture; any other tier falls back to the
                // red badge.
                switch (rarity)
                {
                    case 5:
                        daruma.mainTexture = Resources.Load<Texture>("Textures/Quest/daruma_rainbow");
                        break;
                    case 4:
                        daruma.mainTexture = Resources.Load<Texture>("Textures/Quest/daruma_gold");
                        break;
                    case 3:
                        daruma.mainTexture = Resources.Load<Texture>("Textures/Quest/daruma_silver");
                        break;
                    case 2:
                        daruma.mainTexture = Resources.Load<Texture>("Textures/Quest/daruma_bronze");
                        break;
                    case 1:
                        daruma.mainTexture = Resources.Load<Texture>("Textures/Quest/daruma_red");
                        break;
                    default:
                        daruma.mainTexture = Resources.Load<Texture>("Textures/Quest/daruma_red");
                        break;
                }
                daruma.MakePixelPerfect();
            }
            m_daruma_list.Add(panelObject);

            index++;
        }

        foreach (KeyValuePair<uint, int> item in m_mat_stack)
        {
            MEvolutionMaterial memitem = (MEvolutionMaterial)GameUtility.GetMetaManager().GetMetaObject((long)item.Key, "evo_material_list");

            if (memitem == null)
            {
                continue;
            }

            Transform panel = m_gain_group.transform.FindChild("Animated_Panel_" + index);
            GameObject panelObject = panel.gameObject;

            panelObject.SetActive(true);

            panel.Find("control_1/colored").GetComponent<UITexture>().mainTexture = memitem.GetMaterialTexture();
            panel.Find("control_count/Count").GetComponent<UILabel>().text = item.Value.ToString();
            panel.GetComponent<RewardData>().m_matID = item.Key;

            UITexture daruma = panel.Find("control_Daruma/Daruma").GetComponent<UITexture>();
            // Materials always use the crate texture instead of a rarity badge.
            daruma.mainTexture = Resources.Load<Texture>("Textures/Quest/loot_materials_crate");
            daruma.MakePixelPerfect();

            m_daruma_list.Add(panelObject);

            index++;
        }

        // Hides every panel that was not filled, up to 15; more than 15 distinct rewards would
        // look for panels that do not exist.
        for (int i = index; i <= 15; i++)
        {
            D.Log("Animated_Panel_"+i);
            Transform panel = m_gain_group.transform.FindChild("Animated_Panel_" + i);

            panel.gameObject.SetActive(false);
        }
    }

    private void InitScreenDiamond()
    {
        m_diamond_title.text = Text.Get("QUEST_POSB_DIAMOND_TITLE", TextSubjectVerbAgreement.SINGULAR);

        // A count above 1 uses the plural text and exactly 1 the singular. At 0 the label keeps
        // its previous text, and OnScreenClick then skips the diamond page.
        if (m_battle.stage_clear_diamond > 1)
        {
           m_diamond_variable.text = Text.Get("QUEST_POSB_DIAMOND_VAR", TextSubjectVerbAgreement.PLURAL).Replace("*", m_battle.stage_clear_diamond.ToString());
        }
        else if (m_battle.stage_clear_diamond == 1)
        {
           m_diamond_variable.text = Text.Get("QUEST_POSB_DIAMOND_VAR", TextSubjectVerbAgreement.SINGULAR).Replace("*", m_battle.stage_clear_diamond.ToString());
        }
    }

    /// <summary>
    /// Builds the ally page from battleData.ally. An existing friend earns 10 social points and
    /// sees only a centred confirm button; anyone else earns 5 and is asked whether to add them,
    /// with yes and no buttons.
    /// </summary>
    private void InitScreen3()
    {
        SocialPlayer player = GameUtility.GetGamePlayer().battleData.ally;

        if (GameUtility.GetGamePlayer().IsFriend(player.player_key))
        {
            m_ally_type.SetActive(true);

            m_social_points += 10;
            m_ally_points_title.SetLocalizedText(Text.Get("QUEST_POSB_FR_PT"));
            m_ally_points_var.text = "+" + 10;

            m_ally_no.SetActive(false);
			// With the no button hidden, the yes button moves to x = 0 so that it sits centred,
			// and the question text is faded out.
			m_ally_yes.transform.localPosition = new Vector3(0,m_ally_yes.transform.localPosition.y,m_ally_yes.transform.localPosition.z);
            m_question.alpha = 0f;

            Transform label = m_ally_yes.transform.Find("Label");

            label.GetComponent<UILabel>().SetLocalizedText("QUEST_POSB_ALLY_OK");
        }
        else
        {
            m_ally_type.SetActive(false);

            m_social_points += 5;
            m_ally_points_title.SetLocalizedText(Text.Get("QUEST_POSB_STR_PT"));
            m_ally_points_var.text = "+" + 5;

            m_question.text = Text.Get("ADD_AS_FRIEND_TITLE");

            Transform label = m_ally_yes.transform.Find("Label");
            label.GetComponent<UILabel>().SetLocalizedText("QUEST_POSB_ALLY_ADD");

            Transform label2 = m_ally_no.transform.Find("Label");
            label2.GetComponent<UILabel>().SetLocalizedText("QUEST_POSB_ALLY_REJECT");
        }

        if (player.leaderCard != null)
        {
            m_ally_portrait.mainTexture = player.leaderCard.GetIconThumbnailTexture();
            m_ally_level.text = Text.Get("QUEST_POSB_ALLYUNIT_LV") + player.leaderCard.GetCurrentLevel();
        }

		m_ally_name.text = player.getDisplayName();
		// In French the time suffix comes before the login date; in other languages it comes
		// after.
		if(Text.GetCurrentLanguage() == TextLanguage.FRENCH)
		{
			m_ally_login.text = Text.Get("QUEST_PB_TIME_SUFFIX", TextSubjectVerbAgreement.SINGULAR) + " " + GameUtility.ConvertLongToDateText(player.last_login);
		}
		else
		{
			m_ally_login.text = GameUtility.ConvertLongToDateText(player.last_login) + " " + Text.Get("QUEST_PB_TIME_SUFFIX", TextSubjectVerbAgreement.SINGULAR);
		}
    }

    /// <summary>
    /// Used by InitLevelUp for the experience bar: progress is experience into the current level
    /// and slider_max is that level's span.
    /// </summary>
    float progress = 0f;
    float slider_max = 0f;

    bool m_showingNew = false;
    bool m_enterVictoryEnd = false;
    bool m_capacityShopCurrencyGiven = false;
    /// <summary>
    /// Input gate shared by every step. OnScreenClick ignores taps while it is true and sets it on
    /// each accepted tap; the step that is ready for the next tap clears it.
    /// </summary>
    bool bTapped = false;
    /// <summary>
    /// Plays the victory phase with input blocked until victory_in finishes. After the text delay
    /// and a further 3 seconds it moves on by itself if the player has not tapped, then clears the
    /// battle scene.
    /// </summary>
    public IEnumerator LaunchVictory()
    {
        yield return new WaitForEndOfFrame();
        bTapped = true;


        yield return m_animated_panel.PlayAnimationToEnd("victory_in", true, this);
		m_characterMeshController.StartVictoryAnimationDelayed();

		Camera camera = gameObject.GetComponentInParent<Camera>();
		// Raises the results camera's depth so this UI draws above the other cameras.
		camera.depth = 3.0f;

		bTapped = false;

		yield return new WaitForSeconds(m_victoryTextInDelay);

		Service.Get<SoundService>().Play("SFX_victorytext");

		yield return new WaitForSeconds(3f);

        // The timeout uses the same path as a tap. OnScreenClick still refuses it if bTapped is
        // set or the hero is not yet in its win loop.
        if (!m_enterVictoryEnd)
        {
            // if time runs out, complete get to the next state.
            OnScreenClick();
        }

        if (m_disposableObjects != null)
        {
            foreach (var disposingObj in m_disposableObjects)
            {
                Destroy(disposingObj);
            }
            // The terrain is destroyed only when a disposable list is assigned.
            var terrain = FindObjectOfType<WaypointCircuitArray>();
            if (null != terrain)
            {
                Destroy(terrain.gameObject);
            }
        }

        // Waiting one frame lets the Destroy calls take effect before unloading, so the destroyed
        // objects' assets can be released.
        yield return null;

        Resources.UnloadUnusedAssets();

        System.GC.Collect();
    }

    /// <summary>
    /// Runs once, started from page 0. It ends the victory pose, waits for the end animation and
    /// for the other heroes' animations, then moves to page 1.
    /// </summary>
    private IEnumerator VictoryEnd()
    {
        m_topScreen.SetActive(true);

		m_characterMeshController.EndVictoryAnimation();
        yield return m_animated_panel.PlayAnimationToEnd("victory_end", true, this);

		yield return null;

		while(m_characterMeshController.IsNonSelectedHeroAnimPlaying())
		{
			yield return null;
		}

        m_screen1.SetActive(true);
        m_screenpage = 1;

        CoroutineExtensions.StartTask(this, LaunchScreen1());
    }

    private IEnumerator LaunchDefeat()
    {
        yield return null;
    }

    /// <summary>
    /// Squad experience page (from PostBattleHandler2.2.cs): every unit bar and the coin count
    /// run up while the player bar fills from where InitLevelUp left it; a full bar shows the
    /// level-up screen.
    /// </summary>
    private IEnumerator LaunchScreen1()
    {
        foreach (PostBattleUnit pbu in m_units_levelup)
        {
            pbu.StartLevelUp();
        }
        this.StartTask(this.CoinUp());
        yield return null;
        float dest = (progress + (int)m_battle.exp_gained) / slider_max;
        while (m_level_slider.sliderValue < dest && m_level_slider.sliderValue < 1.0f)
        {
            m_level_slider.sliderValue += Time.deltaTime * 5.0f * Mathf.Max(1.0f, progress + (int)m_battle.exp_gained) / slider_max;
            yield return null;
        }
        if (dest >= 1.0f)
        {
            this.StartTask(LaunchLevelUp());
        }
    }

    /// <summary>
    /// Gains page (from PostBattleHandler2.2.cs): plays the panels in and brings in each reward
    /// panel 0.1 s after the one before, then sets them all idling and takes taps again on
    /// page 2 (the star reward, then the next page, which starts the ally page).
    /// </summary>
    private IEnumerator LaunchScreen2()
    {
        foreach (string panel in new string[] { "control_ingameitem_1", "Reward_Panel", "button_talk_advice_1" })
        {
            m_gain_group.transform.Find(panel).GetComponent<ChangeAlpha>().m_alpha = 1.0f;
        }
        m_gain_group.transform.Find("control_ingameitem_1").GetComponent<Animation>().PlayAnimationToEnd("in", true, this);
        m_gain_group.transform.Find("Reward_Panel").GetComponent<Animation>().PlayAnimationToEnd("reward_in", true, this);
        m_gain_group.transform.Find("button_talk_advice_1").GetComponent<Animation>().PlayAnimationToEnd("buttontalk_in", true, this);
        for (int i = 0; i < m_daruma_list.Count; ++i)
        {
            m_daruma_list[i].GetComponent<Animation>().PlayAnimationToEnd("in", true, this);
            float wait = i * 0.1f;
            while (wait > 0)
            {
                wait -= Time.deltaTime * 1.5f;
                yield return null;
            }
        }
        for (int i = 0; i < m_daruma_list.Count; ++i)
        {
            m_daruma_list[i].GetComponent<Animation>().PlayAnimationToEnd("idle", true, this);
        }
        bTapped = false;
        m_screenpage = 2;
    }

    /// <summary>
    /// Local progress shadows the field of the same name. The end sets the exact coin total and
    /// reopens input.
    /// </summary>
    private IEnumerator CoinUp()
    {
        float progress = 0f;
        uint target = (uint)m_battle.coins_gained;

        while (progress < target)
        {
            progress += Time.deltaTime * target;
            m_coin_var.text = "+" + Mathf.FloorToInt(progress);
            yield return null;
        }

        yield return null;

        progress = target;
        m_coin_var.text = "+" + Mathf.FloorToInt(progress);

        bTapped = false;
    }

    void NewUnitAnimationDone(object[] param)
    {
        m_showingNew = false;
    }

    /// <summary>
    /// Shows the diamond bonus after screen 2 and then waits for a tap. OnScreenClick has no case
    /// for page 3, so a tap only sets bTapped, and that ends this loop.
    /// </summary>
    private IEnumerator LaunchScreenDiamond()
    {
        D.Log("LaunchScreenDiamond()");
        
        yield return m_animated_panel.PlayAnimationToEnd("screen2_out", true, this);

        yield return m_animated_panel.PlayAnimationToEnd("screenDiamond_in", true, this);

        bTapped = false;
        m_screenpage = 3;
        while(!bTapped)
        {
            yield return null;
        }
		m_screen3.SetActive(true);
        CoroutineExtensions.StartTask(this, LaunchScreen3());
        yield return null;
    }

    private IEnumerator LaunchScreen3()
    {
        D.Log("LaunchScreen3()");
        // The outgoing animation must match the page that is showing: the diamond page when
        // it was shown, otherwise screen 2.
        if (m_screenpage == 3)
        {
            yield return m_animated_panel.PlayAnimationToEnd("screenDiamond_out", true, this);
        }
        else
        {
            yield return m_animated_panel.PlayAnimationToEnd("screen2_out", true, this);
        }

		yield return m_animated_panel.PlayAnimationToEnd("screen3_in", true, this);
        
        yield return null;
    }

    /// <summary>
    /// Hides the page texts while the level-up overlay and hero animation play, then restores them
    /// and closes the overlay; the order of the hiding and restoring lists must stay matched.
    /// </summary>
    private IEnumerator LaunchLevelUp()
    {
        // Participants
        m_exp_var.gameObject.SetActive(false);
        m_coin_var.gameObject.SetActive(false);
        m_levelupScreen.SetActive(true);
        lcl_victory.gameObject.SetActive(false);
        m_exp_label.gameObject.SetActive(false);
        m_achievements1.gameObject.SetActive(false);
        m_achievements2.gameObject.SetActive(false);
        m_achievements3.gameObject.SetActive(false);
        m_achievement_title.gameObject.SetActive(false);
        m_gain_title.gameObject.SetActive(false);
        
        Service.Get<SoundService>().Play("SFX_PLAYER_LEVELUP");
        m_characterMeshController.StartLevelUpAnimation();

        yield return m_animated_panel.PlayAnimationToEnd("level_up_in", true, this);
		
		while(m_characterMeshController.IsNonSelectedHeroAnimPlaying())
		{
			yield return null;
		}

        yield return new WaitForSeconds(1.0f);

        lcl_victory.gameObject.SetActive(true);
        m_exp_label.gameObject.SetActive(true);
        m_achievements1.gameObject.SetActive(true);
        m_achievements2.gameObject.SetActive(true);
        m_achievements3.gameObject.SetActive(true);
        m_achievement_title.gameObject.SetActive(true);
        m_gain_title.gameObject.SetActive(true);

        m_levelupScreen.SetActive(false);
        m_exp_var.gameObject.SetActive(true);
        m_coin_var.gameObject.SetActive(true);
        
        yield return null;
    }

    /// <summary>
    /// Handles a tap on the full-screen collider. It does nothing while bTapped is set, then sets
    /// it and acts on m_screenpage; each branch either clears bTapped again or leaves that to the
    /// coroutine it starts.
    /// </summary>
    private void OnScreenClick()
    {
		if(bTapped)
		{
			return;
		}

        bTapped = true;

        
        switch (m_screenpage)
        {
			case 0:

				// A tap before the hero reaches the win loop is dropped and input reopens. If
				// VictoryEnd has already begun, the tap is swallowed and input stays blocked for
				// VictoryEnd's chain.
				if(!m_characterMeshController.IsOnWinLoop())
				{
					bTapped = false;
					return;

				}

				if(m_enterVictoryEnd)
				{
					return;
				}
				
				m_enterVictoryEnd = true;

            	CoroutineExtensions.StartTask(this, VictoryEnd());
            	break;

            case 1:
                
                m_screen1.SetActive(false);

                m_screen2.SetActive(true);

                CoroutineExtensions.StartTask(this, LaunchScreen2());

                break;
            case 2:
				// The first tap on page 2 only offers the star reward and reopens input; the
				// second tap leaves the page. When QuestStatus.m_warn_user is set, the diamond
				// page is skipped.
				if (!bShownStarRewards)
				{
					TryGiveStarReward();
					bTapped = false;
				} else if (QuestStatus.m_warn_user)
                {
					m_screen2.SetActive(false);
                   
					m_screen3.SetActive(true);

					CoroutineExtensions.StartTask(this, LaunchScreen3());
                }
                else if (m_battle.stage_clear_diamond > 0)
                {
                    //go to diamond screen
					m_screen2.SetActive(false);

					m_screenDiamond.SetActive(true);

					CoroutineExtensions.StartTask(this, LaunchScreenDiamond());
                }
                else
                {
                    m_screen2.SetActive(false);

                    m_screen3.SetActive(true);

                    CoroutineExtensions.StartTask(this, LaunchScreen3());
                }
                break;
            default:
                break;
        }
    }
    
    private void OnBotClick()
    {
    }

    /// <summary>
    /// Called by the ally page's yes button. It logs the tutorial analytics step for nodes 1 to 5,
    /// then grants social currency and adds the friend when there is room. When the friend list is
    /// full, it shows a popup or the capacity shop and returns without leaving the results screen.
    /// </summary>
    private void OnYesClicked()
    {
		if (!Service.Get<TutorialService>().TutorialComplete)
		{
			switch (m_battle.GetLevelStats().NodeId)
			{
				case 1:
					AnalyticsManager.trackFirstTimeUserQuestExperience(24, "level_1_add_friend_choice");
					break;
				case 2:
					AnalyticsManager.trackFirstTimeUserQuestExperience(32, "level_2_add_friend_choice");
					break;
				case 3:
					AnalyticsManager.trackFirstTimeUserQuestExperience(40, "level_3_add_friend_choice");
					break;
				case 4:
					AnalyticsManager.trackFirstTimeUserQuestExperience(50, "level_4_add_friend_choice");
					break;
				case 5:
					AnalyticsManager.trackFirstTimeUserQuestExperience(60, "level_5_add_friend_choice");
					break;
			}
		}
        
        if (GameUtility.GetGamePlayer().IsFriend(GameUtility.GetGamePlayer().battleData.ally.playerKey))
        {
            //Already friends, we have bonus social but no other action required
            GameUtility.GetGamePlayer().AddSocialCurrency(10);	
        }
        else
        {
			GamePlayer player = GameUtility.GetGamePlayer();
			// When the friend list is full, a player whose purchased capacity is 25 or more gets a
			// failure popup and gets no currency. Otherwise the capacity shop opens and 5 social
			// currency is granted.
			if (player.GetFriendCount() >= (long)player.GetTotalFriendCapacityCap())
			{
				if ((long)player.friend_capacity_purchased >= 25L)
				{
					//open confirm box
					PopupService popup = Service.Get<PopupService>();

					GalnovoAction button_cb = delegate
					{
						popup.CloseTopestPopup(false);
					};
					                    
					string buttonText = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
					popup.ShowGeneralPopup(Text.Get("POPUP_SHOP_PURCHASE_FRIEND_CAPACITY_FAIL_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("POPUP_SHOP_FRIEND_PURCHASE_FAILURE_MESSAGE", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, buttonText, button_cb, string.Empty, null, false, false);
					return;
				}
				else
				{
					Service.Get<ShopService>().ShopButtonIncreaseFriendCapacity(Text.Get("POSB_FRIEND_CAP_ADD_TITLE", TextSubjectVerbAgreement.SINGULAR), ShopActivityLocation.PostBattle, null, null, null);
					if (!m_capacityShopCurrencyGiven)
					{
						m_capacityShopCurrencyGiven = true;
						GameUtility.GetGamePlayer().AddSocialCurrency(5);
					}
					return;
				}
			}
			else
			{
	            GameUtility.GetGamePlayer().AddFriend(GameUtility.GetGamePlayer().battleData.ally);
	            GameUtility.GetGamePlayer().AddSocialCurrency(5);
			}
        }
        // The same exit as OnNoClicked: ad keywords from the last played and latest completed
        // levels, the stored age and the paid flag, then the interstitial, the quest scene and the
        // saved game state.
        CyteraBridge.setMoPubKeywords(Service.Get<QuestService>().GetLastPlayedLevel().NodeId, Service.Get<QuestService>().GetLatestCompleteLevel().NodeId, PlayerPrefs.GetInt("PLAYER_AGE"), GameUtility.GetGamePlayer().paidUser);
        CyteraBridge.loadPostGameInterstitial();

        Service.Get<SceneService>().EnterQuestScene();
        GameUtility.GetGameStateManager().PostGameStateOnS3(); 
    }

    /// <summary>
    /// Called by the no button. It always grants 5 social currency, logs the same tutorial step as
    /// the yes choice, and leaves through the same exit.
    /// </summary>
    private void OnNoClicked()
    {

        GameUtility.GetGamePlayer().AddSocialCurrency(5);
		if (!Service.Get<TutorialService>().TutorialComplete)
		{
			switch (m_battle.GetLevelStats().NodeId)
			{
				case 1:
					AnalyticsManager.trackFirstTimeUserQuestExperience(24, "level_1_add_friend_choice");
					break;
				case 2:
					AnalyticsManager.trackFirstTimeUserQuestExperience(32, "level_2_add_friend_choice");
					break;
				case 3:
					AnalyticsManager.trackFirstTimeUserQuestExperience(40, "level_3_add_friend_choice");
					break;
				case 4:
					AnalyticsManager.trackFirstTimeUserQuestExperience(50, "level_4_add_friend_choice");
					break;
				case 5:
					AnalyticsManager.trackFirstTimeUserQuestExperience(60, "level_5_add_friend_choice");
					break;
			}
		}
        
        CyteraBridge.setMoPubKeywords(Service.Get<QuestService>().GetLastPlayedLevel().NodeId, Service.Get<QuestService>().GetLatestCompleteLevel().NodeId, PlayerPrefs.GetInt("PLAYER_AGE"), GameUtility.GetGamePlayer().paidUser);
        CyteraBridge.loadPostGameInterstitial();

        Service.Get<SceneService>().EnterQuestScene();
        GameUtility.GetGameStateManager().PostGameStateOnS3();  
    }

	/// <summary>
	/// Set by TryGiveStarReward so that the next page-2 tap leaves the page instead of offering the
	/// reward again.
	/// </summary>
	private bool bShownStarRewards = false;

    private static GalnovoAction bua;
	/// <summary>
	/// Opens the star rewards popup only for a 3-star result that gained something from star
	/// grading. The flag is set either way, so a tap with nothing to show simply moves on.
	/// </summary>
	private void TryGiveStarReward()
	{
		//check if we have something to reveal
		bool bShowStars = m_battle.sg_coins_gained > 0 ||
						  m_battle.sg_diamonds_gained > 0 ||
						  m_battle.sg_hero_power > 0 ||
						  (m_battle.sg_materials_gained != null && m_battle.sg_materials_gained.Count > 0) ||
						  m_battle.sg_social_points > 0 ||
						  (m_battle.sg_units_gained != null && m_battle.sg_units_gained.Count > 0);
		bShowStars = bShowStars && m_battle.stars >= 3;

		if(bShowStars)
		{
			Service.Get<PopupService>().ShowStarRewardsPopup();
		}

		bShownStarRewards = true;
	}
}
