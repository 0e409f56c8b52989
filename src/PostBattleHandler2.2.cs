/*
 * Runs the post-battle results sequence: a victory animation, squad and player EXP with coins, the
 * reward panels, an optional diamond screen, and a final ally screen that leads back to the quest
 * scene. InitPostBattle must run first: it reads the battle data, stacks the gained units and
 * materials by ID and fills every panel before any coroutine starts. Screen changes then go
 * through OnScreenClick, which reads m_screenpage to pick the next Launch coroutine. The bTapped
 * flag is shared by all of them: a click sets it to block further input, and each coroutine clears
 * it when its screen is ready for the next tap.
 */
using UnityEngine;
using UnityExtensions;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using EvbeDor;

public class PostBattleHandler2 : MonoBehaviour
{
    #region EDITABLE COMPONENTS
    /// <summary>
    /// Plays every named screen transition clip (top_screen_in, victory_in, victory_end,
    /// level_up_in, screen2_out, screenDiamond_in/out, screen3_in) on one Animation component.
    /// </summary>
    [SerializeField]
    private Animation m_animated_panel;         //Victotyr animation controller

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
    private UILabel m_diamond_title;    //Gained diamond
    [SerializeField]
    private UILabel m_diamond_variable;

    [SerializeField]
    private UILabel m_exp_label;    //'EXP' Label
    [SerializeField]
    private UILabel m_exp_var;      //EXP var

    [SerializeField]
    private UILabel m_coin_var;     //Coins Var

    //Player Level UP
    [SerializeField]
    private UISlider m_level_slider;

    #region -----Localization-----
    [SerializeField]
    private UILabel lcl_victory;        //"Victory"

    [SerializeField]
    private UILabel lcl_levelup;        //"Unit Level Up"

    [SerializeField]
    private UILabel lcl_energyrefilled; //Energy increase / refill
    #endregion

    //SCREEN 1
    [SerializeField]
    private GameObject m_squadunit_node;    //Squad unit to be instantiated

    /// <summary>
    /// One PostBattleUnit per non-null unit in the selected formation, filled by InitScreen1 and
    /// animated together by LaunchScreen1.
    /// </summary>
    private List<PostBattleUnit> m_units_levelup;   //COllection of PostBattleUnits
    #endregion
    #region VARIABLES

    /// <summary>
    /// Read once from the game player in InitPostBattle; every Init and Launch method reads it
    /// afterwards.
    /// </summary>
    private BattleData m_battle;        //For faster reference

    private int m_total_display;        //How many control spaces to use

    /// <summary>
    /// Maps a meta ID to how many copies were gained; units are keyed by their meta unit ID and
    /// materials by material ID.
    /// </summary>
    private Dictionary<uint, int> m_unit_stack;        //for easy stacking
    private Dictionary<uint, int> m_mat_stack;
    /// <summary>
    /// Reward panels in the order InitScreen2 filled them (unit stacks first, then material
    /// stacks); LaunchScreen2 animates them in that order.
    /// </summary>
    private List<GameObject> m_daruma_list; //Store references to the Darumas

    private List<Unit> m_unitsObtained;     //Units gained from quest completion
    private List<MEvolutionMaterial> m_matObtained; //Materials obtained from quest completion
    private int m_social_points;

    /// <summary>
    /// Vertical step between squad unit clones: the clone at index 2 sits 260 units below the
    /// template.
    /// </summary>
    private readonly Vector3 UNIT_OFFSET = new Vector3(0.0f, -130.0f, 0.0f);

    [SerializeField]
    private UILabel m_achievement_title;
    [SerializeField]
    private UILabel m_achievements1;    //achievement 1
    [SerializeField]
    private UILabel m_achievements2;    //achievement 2
    [SerializeField]
    private UILabel m_achievements3;    //achievement 3

    [SerializeField]
    private GameObject m_star1;
    [SerializeField]
    private GameObject m_star2;
    [SerializeField]
    private GameObject m_star3;

    [SerializeField]
    private UILabel m_gain_title;
    [SerializeField]
    private GameObject m_gain_group;    //result of unit gains, based on containers

    [SerializeField]
    private UILabel m_levelup_1;    //Level up
    [SerializeField]
    private UILabel m_levelup_2;    //Social cap grows
    [SerializeField]
    private UILabel m_levelup_3;    //Energy Refilled

    //SCREEN2
    [SerializeField]
    private GameObject m_ally_yes;
    [SerializeField]
    private GameObject m_ally_no;

    [SerializeField]
    private UILabel m_question; //Do you want to add this Player/Are you sure? 

    [SerializeField]
    private UILabel m_ally_points_title;    //Side points "Social Points" / "Friend Points"
    [SerializeField]
    private UILabel m_ally_points_var;  //Corresponding Value
    [SerializeField]
    private UITexture m_ally_portrait;  //Ally UNit portrait
    [SerializeField]
    private UILabel m_ally_level;   //Ally unit level
    [SerializeField]
    private UILabel m_ally_name;    //Ally player name
    [SerializeField]
    private UILabel m_ally_login;   //Ally player last login
    [SerializeField]
    private GameObject m_ally_type; //Visual indicator of whether or not cur ally player is a friend

    /// <summary>
    /// Screen-wide collider kept off until InitPostBattle has filled the screens, so no tap can
    /// arrive earlier.
    /// </summary>
    [SerializeField]
    private GameObject m_collider;  //On-Screen Colider for button-less navigation

    /// <summary>
    /// Current step of the sequence: 0 victory, 1 EXP screen, 2 reward panels, 3 diamond screen.
    /// OnScreenClick switches on it.
    /// </summary>
    private int m_screenpage;
    #endregion

    //shared
    private GameObject m_hudobject;

    #region VICTORY_ANIMATION
    [SerializeField]
    private float m_victoryTextInDelay = 1.2f;
    #endregion

    private CharacterMeshController m_characterMeshController;

    /// <summary>
    /// Starting EXP and the EXP needed for the next level, set in InitLevelUp; LaunchScreen1 reuses
    /// slider_max as the divisor for the bar fill.
    /// </summary>
    float progress;
    float slider_max;
    #region Interpet_Victory
    /// <summary>
    /// m_enterVictoryEnd makes VictoryEnd start at most once. bTapped true means input is blocked
    /// or a tap has already been taken.
    /// </summary>
    private bool m_showingNew, m_enterVictoryEnd, bTapped;

    #endregion

    /////////////////////////
    #region UNITY_FUNCTIONS
    void Start()
    {
        // Every screen starts hidden; InitPostBattle turns the victory screens back on.
        m_screenVictory.SetActive(false);
        m_screenVictoryBackground.SetActive(false);
        m_levelupScreen.SetActive(false);
        m_topScreen.SetActive(false);
        m_screen1.SetActive(false);
        m_screen2.SetActive(false);
        m_screen3.SetActive(false);
        m_screenDiamond.SetActive(false);

        // Input stays blocked with the collider off until InitPostBattle clears the flag.
        bTapped = true;
        m_collider.SetActive(false);


    }

    #endregion
    #region INIT_FUNCTIONS
    /// <summary>
    /// Update stats based on Quest-platform's currently held values
    /// </summary>
    public void InitPostBattle()
    {
        // Needed by LaunchVictory, VictoryEnd and LaunchLevelUp, so InitPostBattle has to run
        // before any of them.
        m_characterMeshController = FindObjectOfType(typeof(CharacterMeshController)) as CharacterMeshController;
        m_battle = GameUtility.GetGamePlayer().battleData;      //Grab the battle data
        m_daruma_list = new List<GameObject>();
        m_units_levelup = new List<PostBattleUnit>();

        //1. Copy the unit item lists first
        m_unitsObtained = m_battle.units_gained;        //Read off all the game flags generated by the battle
        // The lists are used as references to the battle data's own lists. LaunchScreen2 later
        // searches m_unitsObtained.
        m_matObtained = m_battle.materials_gained;

        //2. Stacking
        m_unit_stack = new Dictionary<uint, int>();
        // Duplicates are counted by ID. Units with meta IDs [7, 7, 9] give {7: 2, 9: 1}, and
        // m_total_display becomes 2, one per distinct stack.
        m_mat_stack = new Dictionary<uint, int>();

        // Counts distinct unit stacks plus distinct material stacks, so each reward panel holds
        // one stack.
        m_total_display = 0;
        // A gained unit is grouped by its meta unit ID, not by its own unit ID.
        foreach (Unit u in m_unitsObtained)
        {
            if (m_unit_stack.ContainsKey(u.getMetaUnit().ID))
            {
                ++m_unit_stack[u.getMetaUnit().ID];
            }
            else
            {
                m_unit_stack.Add(u.getMetaUnit().ID, 1);
                ++m_total_display;
            }
        }
        foreach (MEvolutionMaterial mat in m_matObtained)
        {
            if (m_mat_stack.ContainsKey(mat.ID))
            {
                ++m_mat_stack[mat.ID];
            }
            else
            {
                m_mat_stack.Add(mat.ID, 1);
                ++m_total_display;
            }
        }

        //3. Social Currency
        m_social_points += m_battle.social_points;

        // Only the victory screen and its background start visible; the other screens appear later
        // as the sequence moves on.
        m_screenVictory.SetActive(true);
        m_screenVictoryBackground.SetActive(true);
        m_levelupScreen.SetActive(false);
        m_topScreen.SetActive(false);
        m_screen1.SetActive(false);
        m_screen2.SetActive(false);
        m_screen3.SetActive(false);
        m_screenDiamond.SetActive(false);

        // Reset the experience bar color
        UISprite level_bar_fg = m_level_slider.foreground.GetComponent<UISprite>();
        // Restores the normal bar sprite first, because InitLevelUp may swap in the highlight
        // sprite for players at level 200 or above.
        level_bar_fg.spriteName = "EXP_bar";

        // Order matters: InitScreen2 needs the stacks built above, and InitLevelUp sets
        // slider_max, which LaunchScreen1 later reads.
        Init();
        InitScreenVictory();
        InitScreenDefeat();
        InitLevelUp();
        InitScreen1();
        InitScreen2();
        InitScreen3();
        InitScreenDiamond();

        lcl_victory.text = Text.Get("QUEST_POSB_VICTORY");
        lcl_levelup.text = Text.Get("QUEST_POSB_UNIT_LEVELUP");
        m_achievement_title.text = Text.Get("QUEST_POSB_ACHIEVEMENT");
        m_gain_title.text = Text.Get("QUEST_POSB_GAINED");
        lcl_victory.ConstraintSize(0, 0);
        lcl_levelup.ConstraintSize(0, 0);
        lcl_energyrefilled.ConstraintSize(0, 0);
        // Input opens only after every screen has been filled.
        bTapped = false;
        m_collider.SetActive(true);

        // Started without waiting; LaunchVictory plays the next clip on the same Animation
        // component.
        m_animated_panel.PlayAnimationToEnd("top_screen_in", true, this);
    }
    /// <summary>
    /// Stores the HUD object passed in by the caller.
    /// </summary>
    public void SetHUD(GameObject hud)
    {
        m_hudobject = hud;
    }

    private void Init()
    {

    }
    #endregion
    //Initialize the various panels for interactivity

    #region SCREENS
    /// <summary>
    /// Victory (blank, shoudl be filled with animation)
    /// </summary>
    private void InitScreenVictory()
    {
    }

    /// <summary>
    /// Defeat (blank, will be filled with animation)
    /// </summary>
    private void InitScreenDefeat()
    {
    }

    /// <summary>
    /// Level UP (Player)
    /// </summary>
    private void InitLevelUp()
    {
        // Uses the meta data of the level the player had before the battle, so the deltas below
        // show what the level-up added.
        MPlayerLevel mp = GameUtility.GetGamePlayer().getMetaPlayerLevel(m_battle.prevPlayerLevel);

        // Example: 40 EXP toward a level needing 100 gives a starting slider value of 0.4.
        progress = m_battle.prevPlayerEXP;
        slider_max = mp.xp_to_next_level;

        // At level 200 or above the bar is shown full (1 of 1) with the highlight sprite, and
        // LaunchScreen1 then treats slider_max of 1 as a level-up.
        if (m_battle.prevPlayerLevel >= 200)
        {
            slider_max = 1;
            progress = 1;
            UISprite level_bar_fg = m_level_slider.foreground.GetComponent<UISprite>();
            level_bar_fg.spriteName = "EXP_bar_hl";
        }

        //energy level up
        int deltaE = GameUtility.GetGamePlayer().GetMaxEnergy() - mp.energy_cap;
        // Compares current max energy with the previous level's cap. A gain of 2 shows the
        // increase text followed by 2; zero or less shows the refill text instead.
        if (deltaE > 0)
            lcl_energyrefilled.SetLocalizedText(Text.Get("QUEST_POSB_ENERGY_INCREASE") + deltaE.ToString(), true);
        else
            lcl_energyrefilled.text = Text.Get("QUEST_POSB_ENERGY_REF");

        // Same comparison for team capacity. A change of 3 gives "+3 " plus the team point text,
        // and no change leaves the label empty.
        int delta = GameUtility.GetGamePlayer().team_capacity_cap - mp.team_capacity_cap;
        if (delta == 0)
            m_levelup_2.text = "";
        else
            m_levelup_2.text = "+" + (GameUtility.GetGamePlayer().team_capacity_cap - mp.team_capacity_cap) + " " + Text.Get("QUEST_POSB_TEAM_PT");

        // Keeps the starting slider value above zero when the player had no EXP.
        if (progress == 0)
            progress = 0.001f;

        // Bar position is a fraction: progress 40 with slider_max 100 gives 0.4.
        m_level_slider.sliderValue = progress / slider_max;
    }

    /// <summary>
    /// Spawn the unit panels
    /// </summary>
    private void InitScreen1()
    {
        // Counts only non-null units, so it is both the clone's name and the index into
        // prevUnitEXP.
        int i = 0;

        // The template stays hidden; only its clones are shown.
        m_squadunit_node.SetActive(false);
        // For a formation [A, null, B], B becomes clone "1", sits 130 units below A and reads
        // prevUnitEXP[1].
        foreach (Unit u in GameUtility.GetGamePlayer().GetSelectedFormation())
        {
            //Skip nulls
            if (u == null)
                continue;

            //Instantiate and configure clones
            GameObject my_go = (GameObject)Instantiate(m_squadunit_node);
            // Each clone copies the template's parent, position and scale, and is then shifted by
            // its index.
            my_go.name = i.ToString();
            my_go.transform.parent = m_squadunit_node.transform.parent;
            my_go.transform.localPosition = m_squadunit_node.transform.localPosition;
            my_go.transform.localScale = m_squadunit_node.transform.localScale;

            my_go.transform.localPosition += i * UNIT_OFFSET;
            my_go.SetActive(true);
            PostBattleUnit pbu = my_go.GetComponent<PostBattleUnit>();

            // Each unit gets its own previous EXP but the same EXP gain from the battle.
            pbu.SetData(u, m_battle.prevUnitEXP[i], (int)m_battle.unit_exp_gained);
            m_units_levelup.Add(pbu);
            ++i;
        }

        // Starts at +0; CoinUp counts it up during LaunchScreen1.
        m_coin_var.text = "+0";
    }

    /// <summary>
    /// Initializes the victory screen
    /// </summary>
    private void InitScreen2()
    {
        // The star thresholds fill the "*" placeholder in each grading text. For example, a
        // Star2Type of 3 with a requirement of 5 reads "STAR_GRADING_3" and puts 5 in place of
        // "*".
        int star2_count = (int)m_battle.star_grade.m_starReq2;
        int star3_count = (int)m_battle.star_grade.m_starReq3;
        MLevelStats stats = m_battle.GetLevelStats();

        m_achievements1.text = Text.Get("STAR_GRADING_99");

        string msg2_type = "STAR_GRADING_" + stats.Star2Type;
        string star2_content = Text.Get(msg2_type).Replace("*", star2_count.ToString());
        m_achievements2.text = star2_content;

        string msg3_type = "STAR_GRADING_" + stats.Star3Type;
        string star3_content = Text.Get(msg3_type).Replace("*", star3_count.ToString());
        m_achievements3.text = star3_content;
        //Update the reward containers
        //Stacking
        int i = 1;
        // Panels are numbered from 1 and shared between units and materials: two unit stacks and
        // one material stack fill panels 1 to 3.
        foreach (KeyValuePair<uint, int> unit_pair in m_unit_stack)
        {
            // A unit with no meta entry is skipped without using up a panel number.
            MUnit u = (MUnit)GameLoader.Instance.MetaDataManager.GetMetaObject(unit_pair.Key, "unit_stats");
            if (u == null)
                continue;

            // Panels are looked up by name, so the layout must contain children named
            // Animated_Panel_1 and up.
            Transform panel = m_gain_group.transform.FindChild("Animated_Panel_" + i);
            GameObject panel_go = panel.gameObject;
            panel_go.SetActive(true);

            //2. Information
            Transform unit_icon = panel.Find("control_1/colored");
            unit_icon.GetComponent<UITexture>().mainTexture = u.GetIconThumbnailTexture();
            UILabel unit_count = panel.Find("control_count/Count").GetComponent<UILabel>();
            int unit_total = unit_pair.Value;
            unit_count.text = unit_total.ToString();
            // The stored ID tells LaunchScreen2 that this panel holds a unit, which plays a voice,
            // rather than a material.
            RewardData rewardData = panel.GetComponent<RewardData>();
            rewardData.m_unitID = unit_pair.Key;

            //3. Rarity icon
            int rarity_tier = u.RarityTier;

            Transform diamond = panel.Find("control_Daruma/Daruma");
            UITexture dTexture = diamond.GetComponent<UITexture>();
            if (dTexture != null)
            {
                // Each rarity tier picks a daruma texture; bronze, copper and any unmatched tier
                // share the red one.
                switch (rarity_tier)
                {
                    case (int)UnitRarity4Tier.PLUTINUM:
                        dTexture.mainTexture = Resources.Load<Texture>("Textures/Quest/daruma_rainbow");
                        break;
                    case (int)UnitRarity4Tier.GOLD:
                        dTexture.mainTexture = Resources.Load<Texture>("Textures/Quest/daruma_gold");
                        break;
                    case (int)UnitRarity4Tier.SILVER:
                        dTexture.mainTexture = Resources.Load<Texture>("Textures/Quest/daruma_bronze");
                        break;
                    case (int)UnitRarity4Tier.BRONZE:
                        dTexture.mainTexture = Resources.Load<Texture>("Textures/Quest/daruma_red");
                        break;
                    case (int)UnitRarity4Tier.COPPER:
                        dTexture.mainTexture = Resources.Load<Texture>("Textures/Quest/daruma_red");
                        break;
                    default:
                        dTexture.mainTexture = Resources.Load<Texture>("Textures/Quest/daruma_red");
                        break;
                }
                dTexture.MakePixelPerfect();
            }
            // The panel is added in display order; LaunchScreen2 staggers their entrance by this
            // index.
            m_daruma_list.Add(panel_go);
            ++i;
        }

        //Do the same for all of the materials stacked
        foreach (KeyValuePair<uint, int> mat_pair in m_mat_stack)
        {
            // Materials continue numbering from where the units stopped.
            MEvolutionMaterial material = (MEvolutionMaterial)GameUtility.GetMetaManager().GetMetaObject(mat_pair.Key, "evo_material_list");
            if (material == null)
                continue;

            Transform panel = m_gain_group.transform.FindChild("Animated_Panel_" + i);
            GameObject panel_go = panel.gameObject;
            panel_go.SetActive(true);

            //2. Information
            Transform unit_icon = panel.Find("control_1/colored");
            unit_icon.GetComponent<UITexture>().mainTexture = material.GetMaterialTexture();
            UILabel unit_count = panel.Find("control_count/Count").GetComponent<UILabel>();
            int unit_total = mat_pair.Value;
            unit_count.text = unit_total.ToString();

            // A non-zero material ID makes LaunchScreen2 play only the melding sound for this
            // panel.
            RewardData rewardData = panel.GetComponent<RewardData>();
            rewardData.m_matID = mat_pair.Key;

            //3. Rarity icon
            Transform diamond = panel.Find("control_Daruma/Daruma");
                // All materials share the crate texture, whatever their rarity.
                UITexture dTexture = diamond.GetComponent<UITexture>();
                dTexture.mainTexture = Resources.Load<Texture>("Textures/Quest/loot_materials_crate");
                dTexture.MakePixelPerfect();

            m_daruma_list.Add(panel_go);
            ++i;
        }

        //Set the rest disabled, we really have not other option because this is not a list
        for (int x = i; x <= 15; ++x)
        {
            // Panels from the first unused number through 15 are hidden, so panels left from the
            // layout never show stale rewards.
            D.Log("Animated_Panel_" + x);
            Transform panel = m_gain_group.transform.FindChild("Animated_Panel_" + x);
            panel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Initializes the Diamond Monkey screen, with data from the victory page
    /// </summary>
    private void InitScreenDiamond()
    {
        // The amount text is set only for a positive diamond count; that screen is shown only when
        // the count is above zero.
        m_diamond_title.text = Text.Get("QUEST_POSB_DIAMOND_TITLE");

        // More than one diamond uses the plural text and exactly one the singular; in both, "*" is
        // replaced by the count.
        if (m_battle.stage_clear_diamond > 1)
            m_diamond_variable.text = Text.Get("QUEST_POSB_DIAMOND_VAR", TextSubjectVerbAgreement.PLURAL).Replace("*", m_battle.stage_clear_diamond.ToString());
        else if (m_battle.stage_clear_diamond == 1)
            m_diamond_variable.text = Text.Get("QUEST_POSB_DIAMOND_VAR", TextSubjectVerbAgreement.SINGULAR).Replace("*", m_battle.stage_clear_diamond.ToString());
    }

    /// <summary>
    /// Initializes the social panel
    /// </summary>
    private void InitScreen3()
    {

        //Update Social panel
        SocialPlayer currentFriendData = QuestStatus.m_currentaID;

        // A current friend earns 10 social points and only a confirm button; any other player
        // earns 5 and gets the add-friend question with yes and no.
        if (GameUtility.GetGamePlayer().IsFriend(currentFriendData.player_key))
        {
            //Enable it's On / Off indicator
            m_ally_type.SetActive(true);

            // This adds to the running social point total kept in this component; OnYesClicked and
            // OnNoClicked add the currency to the player separately.
            m_social_points += 10;
            m_ally_points_title.SetLocalizedText(Text.Get("QUEST_POSB_FR_PT"), true);
            m_ally_points_var.text = "+" + 10;

            m_ally_no.SetActive(false);
            // With the No button hidden, the Yes button is centered horizontally and keeps its
            // height.
            m_ally_yes.transform.localPosition = new Vector3(0.0f, m_ally_yes.transform.localPosition.y, m_ally_yes.transform.localPosition.z);

            // Hides the question text because a friend is not asked again.
            m_question.alpha = 0;

            Transform label = m_ally_yes.transform.Find("Label");
            label.GetComponent<UILabel>().SetLocalizedText("QUEST_POSB_ALLY_OK", true);

        }
        else
        {
            //Disable it's On / Off indicator
            m_ally_type.SetActive(false);

            m_social_points += 5;
            m_ally_points_title.SetLocalizedText(Text.Get("QUEST_POSB_STR_PT"), true);
            m_ally_points_var.text = "+" + 5;

            // Only this branch sets the question text; the friend branch hides it instead.
            m_question.text = Text.Get("ADD_AS_FRIEND_TITLE");

            Transform label = m_ally_yes.transform.Find("Label");
            label.GetComponent<UILabel>().SetLocalizedText("QUEST_POSB_ALLY_ADD", true);

            label = m_ally_no.transform.Find("Label");
            label.GetComponent<UILabel>().SetLocalizedText("QUEST_POSB_ALLY_REJECT", true);
        }

        //7. Portrait
        if (currentFriendData.leaderCard != null)
        {
            // With no leader card, the portrait and level labels keep whatever they showed before.
            m_ally_portrait.mainTexture = currentFriendData.leaderCard.GetIconThumbnailTexture();
            m_ally_level.text = Text.Get("QUEST_POSB_ALLYUNIT_LV") + currentFriendData.leaderCard.GetCurrentLevel();
        }

        //8. Name
        m_ally_name.text = currentFriendData.getDisplayName();

        //9. Login

        m_ally_login.text = GameUtility.ConvertLongToDateText(currentFriendData.last_login, true) + " " + Text.Get("QUEST_PB_TIME_SUFFIX");

    }

    #endregion
    #region COROUTINES
    /// <summary>
    /// General launch mode
    /// </summary>
    /// <returns></returns>
    public IEnumerator LaunchVictory()
    {
        // Waits until the end of the current frame before blocking input and starting the clip.
        yield return new WaitForEndOfFrame();

        // make input block
        bTapped = true;

        // The victory clip and the hero's delayed victory animation start together.
        m_animated_panel.PlayAnimationToEnd("victory_in", true, this);
        m_characterMeshController.StartVictoryAnimationDelayed();

        // Raises the depth of the parent camera to 3 so this UI draws above cameras with lower
        // depth.
        Camera camera = gameObject.GetComponentInParent<Camera>();
        camera.depth = 3;

        // The sound plays once, after the animation has run longer than m_victoryTextInDelay (1.2
        // s by default). If the clip ends sooner, the sound never plays.
        float time = 0.0f;
        bool isVictoryTextInSoundPlaying = false;
        while (m_animated_panel.isPlaying)
        {
            if (time > m_victoryTextInDelay && !isVictoryTextInSoundPlaying)
            {
                EvbeDor.Service.Get<SoundService>().Play("SFX_victorytext", SoundOpt.None, string.Empty, true, 1.0f, 1.0f, 128);
                isVictoryTextInSoundPlaying = true;
            }
            else
            {
                // Time stops being counted once the sound has started, since it is no longer
                // needed.
                time += Time.deltaTime;
            }
            yield return null;
        }

        // release input block
        bTapped = false;

        // automatically switch to next screen
        float autoclick_delay = 0;
        // Auto-advance: after about 3 seconds with no tap, the coroutine calls OnScreenClick
        // itself.
        while (autoclick_delay < 3)
        {
            autoclick_delay += Time.deltaTime;
            yield return null;
        }
        // Skipped if a tap already entered VictoryEnd. OnScreenClick also does nothing until the
        // hero is on its win loop, so a later tap is then needed.
        if (!m_enterVictoryEnd)
        {
            OnScreenClick();
        }

        yield return null;
    }

    /// <summary>
    /// Leaves the victory screen: waits for the end clip and for the other heroes' animations to
    /// finish, then opens the EXP screen as page 1.
    /// </summary>
    private IEnumerator VictoryEnd()
    {
        // The top screen comes on before the end clip so it is visible as the victory screen
        // leaves.
        m_topScreen.SetActive(true);

        m_characterMeshController.EndVictoryAnimation();

        // Yields on the clip, so the code below runs only after victory_end completes.
        yield return m_animated_panel.PlayAnimationToEnd("victory_end", true, this);

        yield return null;
        // The squad screen waits until no non-selected hero animation is still playing.
        while (m_characterMeshController.IsNonSelectedHeroAnimPlaying())
        {
            yield return null;
        }

        // bTapped is still true from the tap that got here; CoinUp clears it when the coins
        // finish.
        m_screen1.SetActive(true);
        m_screenpage = 1;
        this.StartTask(LaunchScreen1());
    }

    /// <summary>
    /// Custom coroutine for defeat scene
    /// </summary>
    /// <returns></returns>
    private IEnumerator LaunchDefeat()
    {
        yield return null;
    }

    /// <summary>
    /// Show the experience gained from the current quest sortie.
    /// </summary>
    /// <returns></returns>
    private IEnumerator LaunchScreen1()
    {
        //2. Loop through each unit in the party and have it increment independently
        foreach (PostBattleUnit pbu in m_units_levelup)
        {
            // All units and the coin counter count up at the same time.
            this.StartTask(pbu.LevelUp());
        }

        // CoinUp is the step that opens input again, so taps can come before the player EXP bar
        // finishes.
        this.StartTask(this.CoinUp());

        // wait for animations done
        yield return null;
        // Waits for each unit in turn; the loop ends only when every unit has stopped
        // incrementing.
        foreach (PostBattleUnit pbu in m_units_levelup)
        {
            while (pbu.Incrementing)
                yield return null;
        }

        // Set once the level-up screen has been scheduled during the fill, so it is not started a
        // second time below.
        bool bantarget = false;

        MPlayerLevel mp = GameUtility.GetGamePlayer().getMetaPlayerLevel(m_battle.prevPlayerLevel);

        // Target fraction, which may go past 1. Example: 40 previous EXP plus 80 gained over 100
        // gives 1.2; the bar stops at 1.0 and the level-up runs after the loop.
        float dest = (m_battle.prevPlayerEXP + m_battle.player_exp_gained) / slider_max;
        while (m_level_slider.sliderValue < dest)
        {
            if (m_level_slider.sliderValue >= 1.0f)
            {
                m_level_slider.sliderValue = 1.0f;
                break;
            }
            // Base fill rate in EXP per second. With previous EXP it is multiplied by the total:
            // 40 + 80 gives 600 EXP per second, or 6 bar lengths per second when slider_max is
            // 100.
            float fillSpeed = 5.0f;

            if (m_battle.prevPlayerEXP != 0)
                fillSpeed *= (m_battle.player_exp_gained + m_battle.prevPlayerEXP);

            // Progress per frame is the rate times frame time over slider_max. At 60 fps with a
            // rate of 5 and slider_max 100, it is about 0.0008 per frame.
            m_level_slider.sliderValue += Time.deltaTime * fillSpeed / slider_max;
            // With no previous EXP and a level gained, the level-up screen is scheduled once, 0.2 s
            // into the fill. bantarget stops it from being queued again on every frame.
            if (m_battle.prevPlayerEXP == 0 && dest >= 1 && bantarget == false)
            {
                bantarget = true;
                vp_Timer.In(0.2f, () =>
                {
                    this.StartTask(this.LaunchLevelUp());
                }
                );

            }
            yield return null;
        }

        // The level-up screen also runs when slider_max is 1, which is set only for players at
        // level 200 or above, so those players always see it. It runs once: not again when the
        // fill already scheduled it.
        if (!bantarget && ((slider_max != 1 && (m_battle.prevPlayerEXP + m_battle.player_exp_gained) / slider_max >= 1) || (slider_max == 1)))//The user has leveled up
        {
            this.StartTask(LaunchLevelUp());
        }

        //3. End
        yield return null;
    }

    /// <summary>
    /// Increments the player's coin reserve
    /// </summary>
    /// <returns></returns>
    private IEnumerator CoinUp()
    {
        // The counter runs at target per second, so it reaches any amount in about one second. A
        // zero amount skips the loop.
        float progress = 0f;
        uint target = (uint)m_battle.coins_gained;
        while (progress < target)
        {
            // Update progress based on its deltaTime
            progress += Time.deltaTime * target;
            // Shows the whole part only: 37.6 is shown as +37.
            m_coin_var.text = "+" + Mathf.FloorToInt(progress);
            yield return null;
        }

        yield return null;
        // The final text is set to the exact target, since the last step of the loop can go past
        // it.
        progress = target;
        m_coin_var.text = "+" + Mathf.FloorToInt(progress);

        // Opens input on the EXP screen so a tap can go on to the rewards.
        bTapped = false;
    }

    /// <summary>
    /// Show the item containers
    /// </summary>
    /// <returns></returns>
    private IEnumerator LaunchScreen2()
    {
        // The note, reward and button panels are children of the gain group, found by name.
        Animation note_panel = m_gain_group.transform.Find("control_ingameitem_1").GetComponent<Animation>();
        Animation reward_panel = m_gain_group.transform.Find("Reward_Panel").GetComponent<Animation>();
        Animation button_panel = m_gain_group.transform.Find("button_talk_advice_1").GetComponent<Animation>();
        ChangeAlpha note_panel_alpha = m_gain_group.transform.Find("control_ingameitem_1").GetComponent<ChangeAlpha>();
        ChangeAlpha reward_panel_alpha = m_gain_group.transform.Find("Reward_Panel").GetComponent<ChangeAlpha>();
        ChangeAlpha button_panel_alpha = m_gain_group.transform.Find("button_talk_advice_1").GetComponent<ChangeAlpha>();
        note_panel.PlayAnimationToEnd("in", true, this);
        reward_panel.PlayAnimationToEnd("reward_in", true, this);
        button_panel.PlayAnimationToEnd("buttontalk_in", true, this);
        // All three panels fade in linearly from 0 to 255 over 0.2 s while their "in" clips start.
        reward_panel_alpha.StartTween(0.0f, 255.0f, 0.2f, iTween.EaseType.linear);
        note_panel_alpha.StartTween(0.0f, 255.0f, 0.2f, iTween.EaseType.linear);
        button_panel_alpha.StartTween(0.0f, 255.0f, 0.2f, iTween.EaseType.linear);

        // wait for express items
        for (int i = 0; i < m_daruma_list.Count; ++i)
        {
            GameObject daruma = m_daruma_list[i];
            Animation ani = daruma.GetComponent<Animation>();
            RewardData rewardData = daruma.GetComponent<RewardData>();
            // Unit panels play the unit's victory voice. The unit is looked up in the obtained
            // list by a unit_id equal to the stored ID.
            if (rewardData.m_unitID != 0)
            {
                Unit u = m_unitsObtained.Find(x =>
                    x.unit_id == rewardData.m_unitID
                );
                var unitAssetService = EvbeDor.Service.Get<UnitAssetService>();

                // Loads the voice clip for the unit, with three fallback names, and runs the
                // callback once the load finishes.
                unitAssetService.GetAudioClip(
                    u,
                    "VOICE_VICTORY",
                    new string[] { "VOICE_001", "VOICE_002", "VOICE_003" },
                    0,
                    (AudioClip clip, int soundId) =>
                    {
                        // A sound ID of 0 is taken as a failed load and only logged.
                        if (soundId == 0) // NOTE: Assume error callback
                        {
                            Debug.LogError("Failed to load voice");
                        }
                        else
                        {
                            // Stops any voice already playing on the voice channel, plays the
                            // melding one-shot, then the unit's victory voice.
                            EvbeDor.Service.Get<SoundService>().stopOneShotSe((int)BTL_CHANNEL.VOICE); ;
                            EvbeDor.Service.Get<SoundService>().PlayOneShotWithSoundService("ONESHOT_MELDING_SOUND_ID", new EvbeDor.MasterDataManager(), SoundOpt.None, SoundCategory.SE, "", true, 1f, 1f, false, (int)BTL_CHANNEL.VOICE, false, false, false, unitAssetService);
                            unitAssetService.LoadAndPlayVoice(u.unit_id, "VOICE_VICTORY", new string[] { "VOICE_001", "VOICE_002", "VOICE_003" }, 0, false, 1f, 1f, 120f, false, (int)BTL_CHANNEL.VOICE, null);
                        }
                    }
                );
            }

            // Material panels play only the melding one-shot.
            if (rewardData.m_matID != 0)
            {
                EvbeDor.Service.Get<SoundService>().PlayOneShotWithSoundService("ONESHOT_MELDING_SOUND_ID", new EvbeDor.MasterDataManager(), SoundOpt.None, SoundCategory.SE, "", true, 1f, 1f, false, (int)BTL_CHANNEL.VOICE, false, false, false, EvbeDor.Service.Get<UnitAssetService>());
            }

            // The clip is started without waiting, so panel entrances overlap.
            ani.PlayAnimationToEnd("in", true, this);
            // Stagger grows with the index and runs at 1.5× speed: panel index 3 waits 0.3 / 1.5 =
            // 0.2 s before the next one starts.
            float wait = i * 0.1f;
            while (wait > 0)
            {
                wait -= Time.deltaTime * 1.5f;
                yield return null;
            }
        }
        // After all panels have entered, each one switches to its idle loop.
        for (int i = 0; i < m_daruma_list.Count; ++i)
        {
            GameObject daruma = m_daruma_list[i];
            Animation ani = daruma.GetComponent<Animation>();
            ani.PlayAnimationToEnd("idle", true, this);
        }
        // Opens input; the next tap goes to case 2 of OnScreenClick.
        bTapped = false;
        m_screenpage = 2;
        yield return null;
    }

    /// <summary>
    /// Show the result of a new unit
    /// </summary>
    /// <param name="param"></param>
    private void NewUnitAnimationDone(object[] param)
    {
        // Clears the flag that marks a new unit result as showing.
        m_showingNew = false;
    }

    private IEnumerator LaunchScreenDiamond()
    {
        D.Log("LaunchScreenDiamond()");
        // Each clip is yielded, so the reward screen fully leaves before the diamond screen comes
        // in.
        yield return m_animated_panel.PlayAnimationToEnd("screen2_out", true, this);
        yield return m_animated_panel.PlayAnimationToEnd("screenDiamond_in", true, this);
        // Input opens on page 3. OnScreenClick has no case for 3, so a tap only sets bTapped
        // again, which the loop below waits for.
        bTapped = false;
        m_screenpage = 3;

        // Stays on the diamond screen until the next tap.
        while (!bTapped)
            yield return null;

        // bTapped stays true from that tap, so later screen taps do nothing; leaving goes through
        // the yes/no buttons.
        m_screen3.SetActive(true);
        this.StartTask(LaunchScreen3());

        yield return null;
    }

    /// <summary>
    /// Show the final friend request for the quest scene
    /// </summary>
    /// <returns></returns>
    private IEnumerator LaunchScreen3()
    {
        D.Log("LaunchScreen3()");

        // The out clip matches the screen shown before: the diamond screen if diamonds were won,
        // otherwise the reward screen, as in case 2 of OnScreenClick.
        if (m_battle.stage_clear_diamond > 0)
            yield return m_animated_panel.PlayAnimationToEnd("screenDiamond_out", true, this);
        else
            yield return m_animated_panel.PlayAnimationToEnd("screen2_out", true, this);

        // screen3_in runs only after the out clip has finished.
        yield return m_animated_panel.PlayAnimationToEnd("screen3_in", true, this);

        yield return null;
    }

    /// <summary>
    /// Plays the level up animation, updates along with player exp
    /// </summary>
    /// <returns></returns>
    private IEnumerator LaunchLevelUp()
    {
        // The EXP and coin labels are hidden while the level-up screen covers them, and shown
        // again afterwards.
        m_exp_var.gameObject.SetActive(false);
        m_coin_var.gameObject.SetActive(false);

        // The level-up screen, its sound and the hero animation all start together.
        m_levelupScreen.SetActive(true);
        EvbeDor.Service.Get<SoundService>().Play("SFX_PLAYER_LEVELUP", SoundOpt.None, string.Empty, true, 1f, 1f, 128);

        m_characterMeshController.StartLevelUpAnimation();

        yield return m_animated_panel.PlayAnimationToEnd("level_up_in", true, this);

        // Waits for both the clip and the non-selected heroes' animations before hiding the
        // screen.
        while (m_characterMeshController.IsNonSelectedHeroAnimPlaying())
        {
            yield return null;
        }

        m_levelupScreen.SetActive(false);

        m_exp_var.gameObject.SetActive(true);
        m_coin_var.gameObject.SetActive(true);
        yield return null;
    }
    #endregion

    #region CLICK_SIGNALS

    /// <summary>
    /// Body Collider for the next screen
    /// </summary>
    private void OnScreenClick()
    {
        // A click while input is blocked, or a second tap before a screen is ready, is ignored.
        if (bTapped)
            return;

        // Blocked at once; the coroutine started below clears it when its screen is ready.
        bTapped = true;
        switch (m_screenpage)
        {
            // Page 0 leaves the victory screen only once the hero is on its win loop. Before that
            // the tap is given back by clearing bTapped, so it can be tried again.
            case 0:
                {
                    if (!m_characterMeshController.IsOnWinLoop())
                    {
                        bTapped = false;
                        break;
                    }
                    // VictoryEnd has already started; input stays blocked until CoinUp clears it.
                    if (m_enterVictoryEnd)
                    {
                        break;
                    }
                    m_enterVictoryEnd = true;
                    this.StartTask(VictoryEnd());
                    break;
                }
            // From the EXP screen to the reward panels.
            case 1:
                m_screen1.SetActive(false);
                m_screen2.SetActive(true);
                this.StartTask(LaunchScreen2());
                break;
            // From the reward panels to the diamond screen if any diamonds were won, otherwise
            // straight to the ally screen.
            case 2:
                if (m_battle.stage_clear_diamond > 0)
                {
                    m_screen2.SetActive(false);
                    m_screenDiamond.SetActive(true);
                    this.StartTask(LaunchScreenDiamond());
                }
                else
                {
                    m_screen2.SetActive(false);
                    m_screen3.SetActive(true);
                    this.StartTask(LaunchScreen3());
                }

                break;
        }
    }
    private void OnBotClick()
    {
    }

    /// <summary>
    /// Called if the user presses yes to friend request
    /// </summary>
    private void OnYesClicked()
    {
        // An existing friend gets 10 social currency with no other change.
        if (GameUtility.GetGamePlayer().IsFriend(QuestStatus.m_currentaID.playerKey))
        {
            GameUtility.GetGamePlayer().AddSocialCurrency(10);
        }
        else
        {

            GamePlayer gamePlayer = GameUtility.GetGamePlayer();
            // With the friend list at its cap, a shop prompt to raise capacity opens and the
            // method returns, so the player stays on this screen.
            if (gamePlayer.GetFriendCount() >= gamePlayer.GetTotalFriendCapacityCap())
            {
                EvbeDor.Service.Get<ShopService>().ShopButtonIncreaseFriendCapacity(Text.Get("POSB_FRIEND_CAP_ADD_TITLE"), null);
                return;
            }

            // The player is added as a friend, then 5 social currency is granted.
            GameUtility.GetGamePlayer().AddFriend(QuestStatus.m_currentaID);
            GameUtility.GetGamePlayer().AddSocialCurrency(5);
        }

        // Before the tutorial is complete, the choice is tracked for quest nodes 1 to 5 only;
        // other nodes send nothing.
        if (!EvbeDor.Service.Get<TutorialService>().TutorialComplete)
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

        // Reset MoPub Keywords
        CyteraBridge.setMoPubKeywords(EvbeDor.Service.Get<QuestService>().GetLastPlayedLevel().NodeId,
            EvbeDor.Service.Get<QuestService>().GetLatestCompleteLevel().NodeId, PlayerPrefs.GetInt("PLAYER_AGE"), GameUtility.GetGamePlayer().paidUser);

        // After the ad keywords are set from the last played level, the latest completed level,
        // the stored age and paid status, the post-game interstitial is loaded.
        CyteraBridge.loadPostGameInterstitial();

        // Leaves for the quest scene, then posts the game state.
        EvbeDor.Service.Get<SceneService>().EnterQuestScene();

        GameUtility.GetGameStateManager().PostGameStateOnS3();
    }

    /// <summary>
    /// Called if the player refuses to add player as a FRIEND
    /// </summary>
    private void OnNoClicked()
    {
        // Refusing grants 5 social currency and is never blocked by the friend cap.
        GameUtility.GetGamePlayer().AddSocialCurrency(5);

        //Same as Yes but social points + 5

        if (!EvbeDor.Service.Get<TutorialService>().TutorialComplete)
        {
            // The same tutorial tracking as OnYesClicked, with the same step number for each node.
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

        // Reset MoPub Keywords
        CyteraBridge.setMoPubKeywords( EvbeDor.Service.Get<QuestService>().GetLastPlayedLevel().NodeId, 
            EvbeDor.Service.Get<QuestService>().GetLatestCompleteLevel().NodeId, PlayerPrefs.GetInt("PLAYER_AGE"), GameUtility.GetGamePlayer().paidUser);

        // The same exit as OnYesClicked: the interstitial is loaded before the scene changes.
        CyteraBridge.loadPostGameInterstitial();

        // Leaves for the quest scene, then posts the game state.
        EvbeDor.Service.Get<SceneService>().EnterQuestScene();

        GameUtility.GetGameStateManager().PostGameStateOnS3();
    }
    #endregion
}
