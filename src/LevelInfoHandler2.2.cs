/*
 * Builds a level info popup with two tabbed screens for the quest level whose id is in
 * QuestStatus.m_currentlID. Awake selects the first tab and calls Init, which fills the star
 * conditions and starts LoadMobList as a coroutine. LoadMobList loads any missing unit thumbnails
 * in parallel and waits for them, and only then starts PopulateLootList and PopulateRewardList
 * side by side, because both read those textures. Each list is built by cloning an inactive
 * template node. The enter handler checks stamina and stores its out value in m_launchShop, which
 * the IAP-list event handler later reads and clears.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EvbeDor;
using UnityExtensions;

public class LevelInfoHandler2 : MonoBehaviour {

#region Serialized members
    [SerializeField] GameObject m_screen1;
    [SerializeField] GameObject m_screen2;
    [SerializeField] GameObject m_scrollbar_1;
    [SerializeField] GameObject m_scrollbar_2;
    [SerializeField] UITexture m_tab;
    [SerializeField] UILabel m_title1;
    [SerializeField] UILabel m_title2;
    [SerializeField] UILabel m_achievement_title;
    [SerializeField] UILabel m_enemy_title;
    [SerializeField] UISprite m_enemy_background;
    [SerializeField] UILabel m_instructions;
    /// <summary>
    /// Hidden template cloned for each reward icon; its local position is the centre the icons are
    /// laid out around.
    /// </summary>
    [SerializeField] GameObject m_reward_node;
    [SerializeField] UISprite m_star1;
    [SerializeField] UISprite m_star2;
    [SerializeField] UISprite m_star3;
    [SerializeField] UILabel m_star1label;
    [SerializeField] UILabel m_star2label;
    [SerializeField] UILabel m_star3label;
    /// <summary>
    /// Hidden template cloned for each special-enemy row; the first row sits exactly at its
    /// position.
    /// </summary>
    [SerializeField] GameObject m_enemy_node;

    [SerializeField] UILabel m_cost;

    [SerializeField] GameObject m_screen1Group;
    /// <summary>
    /// Hidden loot row template, kept inactive by Awake, whose clones carry LevelInfoNode
    /// components that OnUnitHoldPress reads.
    /// </summary>
    [SerializeField] GameObject m_loot_node;

#endregion

#region Private members

    private QuestService m_service;
    /// <summary>
    /// Horizontal step between reward icons; PopulateRewardList uses it and its multiples (x2, x4)
    /// so icons end up 100 units apart for any count from two to five.
    /// </summary>
    private readonly Vector3 OFFSET_REWARD_NODE = new Vector3(50, 0, 0);
    /// <summary>
    /// Each special-enemy row is placed this far below the previous one, so row n sits at the
    /// template position minus (0, 120n, 0).
    /// </summary>
    private readonly Vector3 OFFSET_ENEMY_NODE = new Vector3(0, 120, 0);
    /// <summary>
    /// Vertical step for loot rows; row n is placed at the template position plus (0, -113n, 0).
    /// </summary>
    private readonly Vector3 LOOT_OFFSET = new Vector3(0, -113, 0);
    /// <summary>
    /// A loot entry with this exact name and no evolve material stands for unit drops and expands
    /// into one row per non-enemy mob.
    /// </summary>
    private readonly string UNIT_STRING = "Unit Chance";
    /// <summary>
    /// Only x is read: the tab texture's x scale is set to +504 or -504, mirroring it to mark which
    /// tab is selected.
    /// </summary>
    private readonly Vector3 TAB_BACKGROUND = new Vector3(504, 84, 1);
    /// <summary>
    /// Set from the out argument of BattleReqCheck in OnEnterClicked and cleared once
    /// OnIAPListLaunch opens the shop; while false the IAP-list event is ignored.
    /// </summary>
    private bool m_launchShop = false;
#endregion

    /// <summary>
    /// Subscriptions are paired with the removals in OnDisable, so both handlers fire only while
    /// this component is enabled.
    /// </summary>
    void OnEnable() {
        ShopService.OnIAPListOpen += OnIAPListLaunch;
        ADUtilServiceManager.onAndroidBackClicked += OnCloseClicked;
    }

    void OnDisable() {
        ShopService.OnIAPListOpen -= OnIAPListLaunch;
        ADUtilServiceManager.onAndroidBackClicked -= OnCloseClicked;
    }

    /// <summary>
    /// Runs on every OnIAPListOpen broadcast but acts only after OnEnterClicked has set
    /// m_launchShop. It tags the purchase origin as level_info, opens the IAP-only shop and resets
    /// the flag, so a later broadcast does not open it again.
    /// </summary>
    void OnIAPListLaunch(params object[] param) {
        if (m_launchShop) {
            Service.Get<IAPService>().launchLocation = "level_info";
            Service.Get<PopupService>().ShowShopPopup(global::ShopState.ShopStateIAPOnly, HUDHandler.HUDTabs.QuestTab);
            m_launchShop = false;
        }
    }

    /// <summary>
    /// Starts on the first tab and fills the view for the current quest level. The enemy title and
    /// its background stay invisible until PopulateRewardList creates at least one enemy row.
    /// </summary>
    void Awake() {
        m_screen1.SetActive(true);
        m_scrollbar_1.SetActive(true);
        m_screen2.SetActive(false);
        m_scrollbar_2.SetActive(false);
        m_loot_node.SetActive(false);
        m_tab.mainTexture = Resources.Load("Textures/Quest/box_tap_left") as Texture;
        m_service = Service.Get<QuestService>();

        Init((uint)QuestStatus.m_currentlID);
        
        m_achievement_title.text = Text.Get("QUEST_NODE_INFO_ACHIEVEMENT_LABEL", TextSubjectVerbAgreement.SINGULAR);
        m_enemy_title.text = Text.Get("QUEST_NODE_INFO_ENEMY_LABEL", TextSubjectVerbAgreement.SINGULAR);

        m_enemy_title.alpha = 0f;
        m_enemy_background.alpha = 0f;
    }

    /// <summary>
    /// Looks up the level by id, shows its stamina cost and hands the level to the MLevelStats
    /// overload.
    /// </summary>
    public void Init(uint locationID) {

        MLevelStats curLevel = Service.Get<QuestService>().GetLevelById(locationID);

        m_cost.text = curLevel.CostStamina.ToString();
        Init (curLevel);
    }

   

    /// <summary>
    /// A null level leaves the view untouched. Star sprites are only ever switched to orange here,
    /// so a star whose condition is unmet keeps the sprite set on the prefab.
    /// </summary>
    public void Init(MLevelStats level) {
        if (level != null) {
            Rewards r = GameUtility.GetGamePlayer().GetReward (level.ID);
            m_instructions.text = Text.Get ("QUEST_NODE_INFO_REWARD_LABEL_INFO", TextSubjectVerbAgreement.SINGULAR);

            // With no saved reward record the instructions keep the INFO text. With one they
            // switch to the reward text, and to the completion text when all three conditions are
            // met.
            if (r != null) {
                D.Log(r.cond1 + " " + r.cond2 + " " + r.cond3 + " " + r.stars);
                m_instructions.text = Text.Get ("QUEST_NODE_INFO_REWARD_LABEL", TextSubjectVerbAgreement.SINGULAR);
                if (r.cond1) {
                    m_star1.spriteName = "star_orange";
                }
                if (r.cond2) {
                    m_star2.spriteName = "star_orange";
                }
                if (r.cond3) {
                    m_star3.spriteName = "star_orange";
                }
                if (r.cond3 && r.cond2 && r.cond1) {
                    m_instructions.text = Text.Get ("QUEST_NODE_INFO_REWARD_COMPLETE", TextSubjectVerbAgreement.SINGULAR);
                }
            }
            m_star1label.text = Text.Get("STAR_GRADING_99", TextSubjectVerbAgreement.SINGULAR);
            // The text for stars 2 and 3 comes from a key built from the condition type, with '*'
            // replaced by the target value; e.g. Star2Type 3 and Star2Value 10 read key
            // STAR_GRADING_3 and show 10 in place of '*'.
            m_star2label.text = Text.Get("STAR_GRADING_"+level.Star2Type, TextSubjectVerbAgreement.SINGULAR).Replace("*", level.Star2Value.ToString());
            m_star3label.text = Text.Get("STAR_GRADING_"+level.Star3Type, TextSubjectVerbAgreement.SINGULAR).Replace("*", level.Star3Value.ToString());

			// Both sides are multiplied by the same scale, so for a positive scale the test is
			// just bounds height > 1 in the label's local units. When it holds, the label is
			// rescaled to 30, and labels 2 and 3 are also moved down by 5 units.
			Bounds s1bounds = NGUIMath.CalculateRelativeWidgetBounds(m_star1label.transform);
			if (s1bounds.size.y * m_star1label.transform.localScale.y > m_star1label.transform.localScale.y) {
				m_star1label.transform.localScale = new Vector3(30, 30, 1);
			}
			
			Bounds s2bounds = NGUIMath.CalculateRelativeWidgetBounds(m_star2label.transform);
			if (s2bounds.size.y * m_star2label.transform.localScale.y > m_star2label.transform.localScale.y) {
				m_star2label.transform.localScale = new Vector3(30, 30, 1);
				m_star2label.transform.localPosition -= new Vector3(0,5,0);
			}
			
			Bounds s3bounds = NGUIMath.CalculateRelativeWidgetBounds(m_star3label.transform);
			if (s3bounds.size.y * m_star3label.transform.localScale.y > m_star3label.transform.localScale.y) {
				m_star3label.transform.localScale = new Vector3(30, 30, 1);
				m_star3label.transform.localPosition -= new Vector3(0,5,0);
			}

            // Asset loading and the list building that depends on it run as a coroutine, so Init
            // returns before any list exists.
            this.StartTask(LoadMobList(level));
        }
    }


    /// <summary>
    /// Queues a thumbnail load for each mob unit and reward unit whose thumbnail is not yet loaded,
    /// runs them together and waits for all of them. Only after that does it start the two populate
    /// coroutines, which read those thumbnail textures.
    /// </summary>
    IEnumerator LoadMobList(MLevelStats level) {
		// Thumb
		ParallelTasks ptask = new ParallelTasks (this);
		Dictionary<uint, MobUnit> mobList = BattleData.GetMobs(level.ID, true);
		UnitAssetService unitAssetService = Service.Get<UnitAssetService> ();
		// Holds the ids queued during this call, so a unit that appears as several mobs, or also
		// as a reward, is requested only once.
		List<uint> thumbList = new List<uint>();
		foreach (KeyValuePair<uint, MobUnit> item in mobList) {
			//thumb
			if (thumbList.Contains(item.Value.getMetaUnit().ID)) {
				continue;
			}
			if (!unitAssetService.isUnitLoaded (item.Value.getMetaUnit ().ID, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB)) {
				ptask.addTask (unitAssetService.generateSingleFlow (item.Value.getMetaUnit().ID, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB, false, false));
				thumbList.Add(item.Value.getMetaUnit().ID);
			}
		}
		Dictionary<uint, int> unitlist = level.GetRewardUnits();
		foreach (KeyValuePair<uint, int> unit in unitlist) {
			// LOAD TEXTURE FROM UNIT
			if (thumbList.Contains(unit.Key)) {
				continue;
			}
			if (!unitAssetService.isUnitLoaded (unit.Key, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB)) {
				ptask.addTask (unitAssetService.generateSingleFlow (unit.Key, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB, false, false));
				thumbList.Add(unit.Key);
			}
		}
		// The queued flows run together, and yielding UntilDone suspends this coroutine until the
		// parallel set reports done.
		ptask.Start ();
		yield return ptask.UntilDone;

        // Both list builders are started as independent coroutines and are not awaited here.
        this.StartTask(PopulateLootList(level));
        this.StartTask(PopulateRewardList(level));
        yield return null;
    }

    /// <summary>
    /// Keeps only loot that is an evolution material or the unit-chance entry and sorts it with
    /// MMasterLoot.CompareLoots. It then adds one row per material found and one per non-enemy mob
    /// for the unit entry; count is the running row index that CreateLootNode turns into a vertical
    /// offset.
    /// </summary>
    IEnumerator PopulateLootList(MLevelStats level) {
        
        List<MMasterLoot> master_loot = level.GetLootItems();
        List<MMasterLoot> loot_list = new List<MMasterLoot>();
        foreach (var loot in master_loot) {
            // Entries that are neither a material (id 0) nor named UNIT_STRING are dropped before
            // sorting.
            if (loot.EvolveMaterialId == 0 && !loot.Name.Equals(UNIT_STRING)) {
                continue;
            }
            loot_list.Add(loot);
        }

        loot_list.Sort(MMasterLoot.CompareLoots);

        // This local variable hides the field of the same name and holds the same service lookup.
        QuestService m_service = Service.Get<QuestService>();
        int count = 0;

        ParallelTasks ptask = new ParallelTasks(this);

        foreach (var loot in loot_list) {
            if (loot.EvolveMaterialId != 0) {
                MEvolutionMaterial mat = m_service.GetMaterial((uint)loot.EvolveMaterialId);

                // A material id with no matching MEvolutionMaterial adds no row and does not
                // advance count, so the rows stay contiguous.
                if (mat != null) {
                    GameObject node = CreateLootNode(level, count);
                    LevelInfoNode nodeinfo = node.GetComponent<LevelInfoNode>();
                    nodeinfo.SetMatData(mat);
                    count++;
                }
            }
            else if (loot.Name.Equals(UNIT_STRING)) {
                
                Dictionary<uint, MobUnit> units = BattleData.GetMobs(level.ID, false);
                foreach (KeyValuePair<uint, MobUnit> unit in units) {
                    // Mobs whose group display setting is ENEMY are left out of the loot rows;
                    // every other mob of the level gets its own unit row.
                    if (unit.Value.GetMobGroup().mdd == (int)MobDisplaySetting.ENEMY)
                        continue;

                    GameObject node = CreateLootNode(level, count);
                    LevelInfoNode nodeinfo = node.GetComponent<LevelInfoNode>();
                    nodeinfo.SetUnitData(unit.Value.getMetaUnit());
                    count++;
                }
                // Yields one frame after each batch of unit rows has been created.
                yield return null;
            }
        }

        // Once all rows exist, the first screen's collider height is set to twice the widget
        // bounds measured under it, keeping its x and z, so the taller list is covered.
        BoxCollider collider = m_screen1Group.GetComponent<BoxCollider>();
        collider.size = new Vector3(collider.size.x, NGUIMath.CalculateRelativeWidgetBounds(collider.transform).size.y * 2, collider.size.z);
    }

    /// <summary>
    /// Clones the hidden loot template under the same parent, names it after the level id and
    /// places it count x LOOT_OFFSET from the template; e.g. count 2 sits 226 units below it.
    /// </summary>
    private GameObject CreateLootNode(MLevelStats level, int count) {
        GameObject node = Instantiate(m_loot_node) as GameObject;
        node.transform.parent = m_loot_node.transform.parent;
        node.transform.name = level.ID.ToString();
        node.transform.localScale = new Vector3(1, 1, 1);
        node.transform.localPosition = m_loot_node.transform.localPosition;
        node.transform.localPosition += LOOT_OFFSET * count;
        node.SetActive(true);
        return node;
    }

    /// <summary>
    /// Builds one reward icon per evolution-material reward and per reward unit, then one each for
    /// positive hero power, social points, diamonds and coins, in that order, and centres them on
    /// the template. After one frame it adds a row for each mob whose group has a specials
    /// collection.
    /// </summary>
    IEnumerator PopulateRewardList (MLevelStats level) {
        Dictionary<uint, int> evolist = level.GetEvoMatReward();
        Dictionary<uint, int> unitlist = level.GetRewardUnits();
        Dictionary<uint, MobUnit> moblist = BattleData.GetMobs(level.ID, true);
        // The template itself stays hidden; only the clones are shown.
        m_reward_node.SetActive(false);
        List<GameObject> rewards = new List<GameObject>();

        foreach (var evo in evolist) {
            MEvolutionMaterial mEvo =  (MEvolutionMaterial)GameLoader.Instance.MetaDataManager.GetMetaObject(evo.Key, "evo_material_list");
            // A material or unit id with no metadata entry produces no icon and is not counted in
            // the layout.
            if (mEvo != null) {
                Texture tex = mEvo.GetMaterialTexture();
                GameObject node = Instantiate(m_reward_node) as GameObject;
                node.transform.Find("RewardQuantity").GetComponent<UILabel>().text = evo.Value.ToString();
                node.transform.Find("RewardPortrait").GetComponent<UITexture>().mainTexture = tex;
                node.transform.parent = m_reward_node.transform.parent;
                node.transform.localScale = Vector3.one;
                node.SetActive(true);
                rewards.Add(node);
            }
        }

        foreach (var unit in unitlist) {
            D.Log("Getting unit: " + unit.Key);
            MUnit mUnit = (MUnit)GameLoader.Instance.MetaDataManager.GetMetaObject(unit.Key, "unit_stats");
            if (mUnit != null) {
                Texture tex = mUnit.GetIconThumbnailTexture();
                GameObject node = Instantiate(m_reward_node) as GameObject;
                node.transform.Find("RewardQuantity").GetComponent<UILabel>().text = unit.Value.ToString();
                node.transform.Find("RewardPortrait").GetComponent<UITexture>().mainTexture = tex;
                node.transform.parent = m_reward_node.transform.parent;
                node.transform.localScale = Vector3.one;
                node.SetActive(true);
                rewards.Add(node);
            }
        }

        // Currency rewards use fixed icons loaded from Resources and appear only when their amount
        // is above zero.
        if (level.RewardHeroPower > 0) {
            GameObject node = Instantiate(m_reward_node) as GameObject;
            node.transform.Find("RewardQuantity").GetComponent<UILabel>().text = level.RewardHeroPower.ToString();
            node.transform.Find("RewardPortrait").GetComponent<UITexture>().mainTexture = Resources.Load<Texture>("Textures/Generic/icon_heropower");
            node.transform.parent = m_reward_node.transform.parent;
            node.transform.localScale = Vector3.one;
            node.SetActive(true);
            rewards.Add(node);
        }

        if (level.RewardSocialPoints > 0) {
            GameObject node = Instantiate(m_reward_node) as GameObject;
            node.transform.Find("RewardQuantity").GetComponent<UILabel>().text = level.RewardSocialPoints.ToString();
            node.transform.Find("RewardPortrait").GetComponent<UITexture>().mainTexture = Resources.Load<Texture>("Textures/Generic/icon_social");
            node.transform.parent = m_reward_node.transform.parent;
            node.transform.localScale = Vector3.one;
            node.SetActive(true);
            rewards.Add(node);
        }

        if (level.RewardDiamonds > 0) {
            GameObject node = Instantiate(m_reward_node) as GameObject;
            node.transform.Find("RewardQuantity").GetComponent<UILabel>().text = level.RewardDiamonds.ToString();
            node.transform.Find("RewardPortrait").GetComponent<UITexture>().mainTexture = Resources.Load<Texture>("Textures/Generic/icon_premium");
            node.transform.parent = m_reward_node.transform.parent;
            node.transform.localScale = Vector3.one;
            node.SetActive(true);
            rewards.Add(node);
        }

        if (level.RewardCoins > 0) {
            GameObject node = Instantiate(m_reward_node) as GameObject;
            node.transform.Find("RewardQuantity").GetComponent<UILabel>().text = level.RewardCoins.ToString();
            node.transform.Find("RewardPortrait").GetComponent<UITexture>().mainTexture = Resources.Load<Texture>("Textures/Generic/icon_coin");
            node.transform.parent = m_reward_node.transform.parent;
            node.transform.localScale = Vector3.one;
            node.SetActive(true);
            rewards.Add(node);
        }

        // calculate the offset
        if (rewards.Count == 1) {
            // Icons are centred on the template 100 units apart, with the first icon furthest
            // toward +x; e.g. 4 rewards go to +200, +100, -100 and -200 on x. With 0 or more than
            // 5 rewards no position is assigned here.
            rewards[0].transform.localPosition = m_reward_node.transform.localPosition;
        }
        else if (rewards.Count == 2) {
            rewards[0].transform.localPosition = m_reward_node.transform.localPosition + OFFSET_REWARD_NODE;
            rewards[1].transform.localPosition = m_reward_node.transform.localPosition - OFFSET_REWARD_NODE;
        }
        else if (rewards.Count == 3) {
            rewards[0].transform.localPosition = m_reward_node.transform.localPosition + (OFFSET_REWARD_NODE*2);
            rewards[1].transform.localPosition = m_reward_node.transform.localPosition;
            rewards[2].transform.localPosition = m_reward_node.transform.localPosition - (OFFSET_REWARD_NODE*2);
        }
        else if (rewards.Count == 4) {
            rewards[0].transform.localPosition = m_reward_node.transform.localPosition + (OFFSET_REWARD_NODE*4);
            rewards[1].transform.localPosition = m_reward_node.transform.localPosition + (OFFSET_REWARD_NODE*2);
            rewards[2].transform.localPosition = m_reward_node.transform.localPosition - (OFFSET_REWARD_NODE*2);
            rewards[3].transform.localPosition = m_reward_node.transform.localPosition - (OFFSET_REWARD_NODE*4);
        }
        else if (rewards.Count == 5) {
            rewards[0].transform.localPosition = m_reward_node.transform.localPosition + (OFFSET_REWARD_NODE*4);
            rewards[1].transform.localPosition = m_reward_node.transform.localPosition + (OFFSET_REWARD_NODE*2);
            rewards[2].transform.localPosition = m_reward_node.transform.localPosition;
            rewards[3].transform.localPosition = m_reward_node.transform.localPosition - (OFFSET_REWARD_NODE*2);
            rewards[4].transform.localPosition = m_reward_node.transform.localPosition - (OFFSET_REWARD_NODE*4);
        }

        // wait one frame
        yield return null;

        // Enemy rows use the same cloning pattern. count advances only for mobs whose group has
        // specials, so the rows stack without gaps.
        m_enemy_node.SetActive(false);
        int count = 0;
        foreach (var unit in moblist) { 
            MMobGroup group = null;
            // Boss mobs read their group from the boss_group table and all others from mob_group;
            // both tables are keyed by the mob's gi as a string.
            if (unit.Value.GetFileName() == "boss_group") {
                MetaTable<MBossGroup> bossTable = (MetaTable<MBossGroup>)GameUtility.GetMetaManager().GetMetaTable("boss_group");
                group = bossTable.data[unit.Value.gi.ToString()];
            } else {
                MetaTable<MMobGroup> mobTable = (MetaTable<MMobGroup>)GameUtility.GetMetaManager().GetMetaTable("mob_group");
                group = mobTable.data[unit.Value.gi.ToString()];
            }
            if (group != null && group.special != null) {
                GameObject node = Instantiate(m_enemy_node) as GameObject;
                Texture tex = unit.Value.GetIconThumbnailTexture();
                node.transform.Find("Portrait").GetComponent<UITexture>().mainTexture = tex;
                node.transform.parent = m_enemy_node.transform.parent;
                node.transform.localPosition = m_enemy_node.transform.localPosition;
                node.transform.localScale = Vector3.one;
                node.transform.localPosition -= OFFSET_ENEMY_NODE * count;
                node.SetActive(true);

                // Joins one localized skill name per special, each prefixed with '- ', with line
                // breaks only between entries; three specials give three lines and no trailing
                // break.
                string skill_list = string.Empty;
                int skill_count = 0;
                foreach (var sk in group.special) {
                    skill_list += "- " + Text.Get("ESN_" + sk.Value.MobSpecialId, TextSubjectVerbAgreement.SINGULAR);
                    skill_count++;
                    if (skill_count < group.special.Count) {
                        skill_list += "\n";
                    }
                }
                node.transform.Find("SkillName").GetComponent<UILabel>().text = skill_list;
                count++;
            }
        }

        // The title and background are revealed only when at least one enemy row was created.
        if (count > 0) {
            m_enemy_title.alpha = 1f;
            m_enemy_background.alpha = 1f;
        }
    }

    /// <summary>
    /// The clicked tab's object name selects the screen: 1 shows screen 1 and any other integer
    /// shows screen 2, while a name that is not an integer makes int.Parse throw. The tab texture
    /// is mirrored by flipping the sign of its x scale.
    /// </summary>
    private void OnLevelInfoTabbed(GameObject objClicked) {
        if (int.Parse(objClicked.name) == 1) {
            m_screen1.SetActive(true);
            m_screen2.SetActive(false);
            m_scrollbar_1.SetActive(true);
            m_scrollbar_2.SetActive(false);
            m_tab.transform.localScale = new Vector3(TAB_BACKGROUND.x, m_tab.transform.localScale.y, m_tab.transform.localScale.z);
        }
        else {
            m_screen1.SetActive(false);
            m_screen2.SetActive(true);
            m_scrollbar_1.SetActive(false);
            m_scrollbar_2.SetActive(true);
            m_tab.transform.localScale = new Vector3(-TAB_BACKGROUND.x, m_tab.transform.localScale.y, m_tab.transform.localScale.z);
        }
    }

    /// <summary>
    /// Also runs on the Android back event while this component is enabled, closing the topmost
    /// popup.
    /// </summary>
    private void OnCloseClicked() {
        Service.Get<PopupService>().CloseTopestPopup(false);
    }

    /// <summary>
    /// Re-reads the current level from the zone rather than using the one Init showed. If
    /// BattleReqCheck returns true the method stops, leaving its out value in m_launchShop for
    /// OnIAPListLaunch. Event quests go straight to battle select; other quests do so only when the
    /// level is already completed or reached, and otherwise nothing happens.
    /// </summary>
    private void OnEnterClicked() {

        MLevelStats quest = m_service.GetZone().GetLevelStatsByID((uint)QuestStatus.m_currentlID);
        GamePlayer player = GameUtility.GetGamePlayer();
        if (GameUtility.BattleReqCheck (quest.CostStamina, out m_launchShop)) {
            return;
        }

        if (QuestStatus.isEvent) {
            D.Log("show pre battle!");
            Service.Get<PopupService>().ShowBattleSelect();

            return;
        }

        if (m_service.CheckLevelCompleted((uint)QuestStatus.m_currentlID) || m_service.IsReachedQuest((uint)QuestStatus.m_currentlID)) {
            D.Log("-------------------------- " + QuestStatus.m_currentlID);
            
            QuestStatus.isEvent = false;
			Service.Get<PopupService>().ShowBattleSelect();
        }
    }

    /// <summary>
    /// A long press on a unit loot row builds a Unit from the row's meta id and opens its detail
    /// view; OnUnitDetailCallback reopens the bottom HUD when that view calls back.
    /// </summary>
    void OnUnitHoldPress(GameObject pressedNode) {

        LevelInfoNode info = pressedNode.GetComponent<LevelInfoNode>();

        // Only nodes that carry a LevelInfoNode with unit data respond. A material node has no unit
        // data, so its GetUnitData returns null.
        if (info == null || info.GetUnitData() == null) {
            return; 
        }

        Unit unit = new Unit(info.GetUnitData().ID);

        GameUtility.LaunchUnitDetailDisplay(unit, OnUnitDetailCallback);
    }

    void OnUnitDetailCallback(params object[] param) {
        Service.Get<HUDService>().OpenHUD(true, HUDService.HUDType.Bottom);
    }
}
