/*
 * Builds and drives one level's info popup. Awake shows the first tab and calls Init with the
 * current level ID. Init fills in the star conditions and starts LoadMobList, which waits for
 * every needed unit thumbnail and then runs PopulateLootList and PopulateRewardList side by side.
 * Both clone hidden template nodes under the same parent and place them by fixed offsets. Button
 * handlers switch tabs, close the popup, or start a battle. When stamina is lacking, the
 * m_launchShop flag set in OnEnterClicked lets the next shop-list event open the IAP shop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using EvbeDor;
using UnityExtensions;

public class LevelInfoHandler2 : MonoBehaviour {
	[SerializeField] private GameObject m_screen1;
	[SerializeField] private GameObject m_screen2;
	[SerializeField] private GameObject m_scrollbar_1;
	[SerializeField] private GameObject m_scrollbar_2;
	/// <summary>
	/// Its texture is mirrored through a negative x scale when the second tab is selected.
	/// </summary>
	[SerializeField] private UITexture	m_tab;
	[SerializeField] private UILabel	m_title1;
	[SerializeField] private UILabel	m_title2;

	[SerializeField] private UILabel m_achievement_title;
	[SerializeField] private UILabel m_enemy_title;
	[SerializeField] private UISprite m_enemy_background;

	[SerializeField] private UILabel m_instructions;
	/// <summary>
	/// Hidden template for reward icons; each reward is a clone placed beside it under the same
	/// parent.
	/// </summary>
	[SerializeField] private GameObject m_reward_node;
	/// <summary>
	/// Horizontal step used in multiples of 2 and 4 (100 and 200 units) to spread up to five reward
	/// icons around the template's position.
	/// </summary>
	private readonly Vector3 OFFSET_REWARD_NODE = new Vector3(50f, 0f, 0f);
	[SerializeField] private UISprite	m_star1;
	[SerializeField] private UISprite	m_star2;
	[SerializeField] private UISprite	m_star3;
	[SerializeField] private UILabel	m_star1label;
	[SerializeField] private UILabel	m_star2label;
	[SerializeField] private UILabel	m_star3label;

	[SerializeField] private GameObject m_enemy_node;
	/// <summary>
	/// Each enemy clone sits this far below the one before it, so the third enemy is 240 units
	/// below the template.
	/// </summary>
	private readonly Vector3 OFFSET_ENEMY_NODE = new Vector3(0f, 120f, 0f);

	[SerializeField] private UILabel m_cost;

	[SerializeField] private GameObject m_screen1Group;

	[SerializeField] private GameObject m_loot_node;
	/// <summary>
	/// Vertical step per loot row: row index 2 lands 226 units below the template.
	/// </summary>
	private readonly Vector3 LOOT_OFFSET = new Vector3(0f, -113f, 0f);

	private QuestService m_service;

	/// <summary>
	/// Loot entries whose Name matches this text stand for unit drops rather than evolution
	/// materials.
	/// </summary>
	private readonly string UNIT_STRING = "Unit Chance";

	/// <summary>
	/// Only its x component is used, as the tab texture's width for the left or right tab.
	/// </summary>
	private readonly Vector3 TAB_BACKGROUND = new Vector3(504f, 84f, 1f);

	/// <summary>
	/// Subscribes here and unsubscribes in OnDisable, so the handlers only react while the popup is
	/// active.
	/// </summary>
	private void OnEnable() 
	{
		ShopService.OnIAPListOpen += OnIAPListLaunch;
		ADUtilServiceManager.onAndroidBackClicked += OnCloseClicked;
	}
	
	private void OnDisable() 
	{
		ShopService.OnIAPListOpen -= OnIAPListLaunch;
		ADUtilServiceManager.onAndroidBackClicked -= OnCloseClicked;
	}
	
	/// <summary>
	/// Written by BattleReqCheck in OnEnterClicked and cleared after the shop opens, so one failed
	/// entry opens the shop at most once.
	/// </summary>
	private bool m_launchShop;
	/// <summary>
	/// Reacts only if the last Enter press asked for the shop; otherwise the shop-list event is
	/// ignored by this popup.
	/// </summary>
	private void OnIAPListLaunch(params object[] param) 
	{
		if(m_launchShop)
		{
			Service.Get<IAPService>().launchLocation = "level_info";
			Service.Get<PopupService>().ShowShopPopup(ShopState.ShopStateIAPOnly, HUDHandler.HUDTabs.QuestTab);
			m_launchShop = false;
		}
	}	
	
	void Awake()
	{
		m_screen1.SetActive(true);
		m_scrollbar_1.SetActive(true);
		m_screen2.SetActive(false);
		m_scrollbar_2.SetActive(false);

		// The loot template stays hidden; only its clones are shown.
		m_loot_node.SetActive(false);

		m_tab.mainTexture = Resources.Load("Textures/Quest/box_tap_left") as Texture;

		m_service = Service.Get<QuestService>();
		
		// Runs before the enemy title is hidden, but PopulateRewardList makes it visible only
		// after a frame's yield, so the alpha of 0 set below applies first.
		Init((uint)QuestStatus.m_currentlID);

		m_achievement_title.text = Text.Get("QUEST_NODE_INFO_ACHIEVEMENT_LABEL");
		m_enemy_title.text = Text.Get("QUEST_NODE_INFO_ENEMY_LABEL");
		// Enemy heading and background stay invisible until PopulateRewardList finds at least one
		// enemy with special skills.
		m_enemy_title.alpha = 0f;
		m_enemy_background.alpha = 0f;
	}

	public void Init(uint locationID) 
	{
		MLevelStats level = Service.Get<QuestService>().GetLevelById(locationID);
		m_cost.text = level.CostStamina.ToString(); 
		Init(level);
	}

	/// <summary>
	/// If no level is given, nothing is updated and no loading starts.
	/// </summary>
	public void Init(MLevelStats level)
	{
		if(level == null)
		{
			return;
		}

		// A null result keeps the generic reward instruction; otherwise the stars of met
		// conditions turn orange. When all three conditions are met, the completion text is shown.
		Rewards rewards = GameUtility.GetGamePlayer().GetReward(level.ID);

		m_instructions.text = Text.Get("QUEST_NODE_INFO_REWARD_LABEL_INFO");
		if(rewards != null)
		{
			D.Log(rewards.cond1 + " " + rewards.cond2 + " " + rewards.cond3 + " " + rewards.stars);
			m_instructions.text = Text.Get("QUEST_NODE_INFO_REWARD_LABEL");
			if(rewards.cond1)
			{
				m_star1.spriteName = "star_orange";
			}
			if(rewards.cond2)
			{
				m_star2.spriteName = "star_orange";
			}
			if(rewards.cond3)
			{
				m_star3.spriteName = "star_orange";
			}

			if(rewards.cond3 && rewards.cond2 && rewards.cond1)
			{
				m_instructions.text = Text.Get("QUEST_NODE_INFO_REWARD_COMPLETE");
			}
		}

		m_star1label.text = Text.Get("STAR_GRADING_99");
		// The key is built from the condition type and "*" is replaced by its value, e.g. type 3
		// with value 20 reads key STAR_GRADING_3 and puts "20" in place of the star mark.
		m_star2label.text = Text.Get("STAR_GRADING_" + level.Star2Type).Replace("*", level.Star2Value.ToString());
		m_star3label.text = Text.Get("STAR_GRADING_" + level.Star3Type).Replace("*", level.Star3Value.ToString());

		// Bounds are measured in the label's own local space, so with a positive scale the test
		// reduces to a height above 1. With scale 36 and a measured height of 2, 72 > 36, so the
		// label is shrunk to 30.
		Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(m_star1label.transform);
		{
			Vector3 s = bounds.size;
			if (s.y * m_star1label.transform.localScale.y > m_star1label.transform.localScale.y)
			{
				m_star1label.transform.localScale = new Vector3(30f, 30f, 1f);
			}
		}

		bounds = NGUIMath.CalculateRelativeWidgetBounds(m_star2label.transform);
		{
			Vector3 s = bounds.size;
			if (s.y * m_star2label.transform.localScale.y > m_star2label.transform.localScale.y)
			{
				m_star2label.transform.localScale = new Vector3(30f, 30f, 1f);
				// The second and third labels also move down 5 units when shrunk; the first label
				// is only rescaled.
				m_star2label.transform.localPosition -= new Vector3(0f, 5f, 0f);
			}
		}

		bounds = NGUIMath.CalculateRelativeWidgetBounds(m_star3label.transform);
		{
			Vector3 s = bounds.size;
			if (s.y * m_star3label.transform.localScale.y > m_star3label.transform.localScale.y)
			{
				m_star3label.transform.localScale = new Vector3(30f, 30f, 1f);
				m_star3label.transform.localPosition -= new Vector3(0f, 5f, 0f);
			}
		}

        // show enemies
        this.StartTask(LoadMobList(level));
	}

	/// <summary>
	/// Queues thumbnail loads for every mob, every mob group's dui unit and every reward unit, then
	/// waits until all have finished. Only after that does it fill the lists that read those
	/// thumbnails.
	/// </summary>
	private IEnumerator LoadMobList(MLevelStats level) {
        ParallelTasks ptask = new ParallelTasks(this);

        Dictionary<uint, MobUnit> mobList = BattleData.GetMobs(level.ID, true);
        UnitAssetService service = Service.Get<UnitAssetService>();

        // Holds IDs already queued in this pass, so a unit shared by several mobs or rewards is
        // fetched once.
        List<uint> loadedUnits = new List<uint>();

        foreach (KeyValuePair<uint, MobUnit> mob in mobList) {
            if (loadedUnits.Contains(mob.Value.getMetaUnit().ID) == false) {
                if (service.isUnitLoaded(mob.Value.getMetaUnit().ID, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB) == false) {
                    ptask.addTask(service.generateSingleFlow(mob.Value.getMetaUnit().ID, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB));
                    loadedUnits.Add(mob.Value.getMetaUnit().ID);
                }
            }
            if (loadedUnits.Contains((uint)mob.Value.GetMobGroup().dui) == false) {
                // A dui of 0 means the group names no such unit, so nothing is loaded for it.
                if (mob.Value.GetMobGroup().dui != 0 && service.isUnitLoaded((uint)mob.Value.GetMobGroup().dui, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB) == false) {
                    ptask.addTask(service.generateSingleFlow((uint)mob.Value.GetMobGroup().dui, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB));
                    loadedUnits.Add((uint)mob.Value.GetMobGroup().dui);
                }
            }
        }

        Dictionary<uint, int> unitlist = level.GetRewardUnits();

        foreach (KeyValuePair<uint, int> unit in unitlist) {
            if (loadedUnits.Contains(unit.Key)) {
                continue;
            }
            if (service.isUnitLoaded(unit.Key, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB) == false) {
                ptask.addTask(service.generateSingleFlow(unit.Key, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB));
                loadedUnits.Add(unit.Key);
            }
        }
        // The loads run in parallel; the populate coroutines start only once all of them are done.
        ptask.Start();
        yield return ptask.UntilDone;

		this.StartTask(PopulateLootList(level));
		this.StartTask(PopulateRewardList(level));
		yield return null;
	}
	
	/// <summary>
	/// Shows the possible drops as stacked rows, each row one loot node below the last.
	/// </summary>
	private IEnumerator PopulateLootList(MLevelStats level) {
		List<MMasterLoot> master_loot = level.GetLootItems();
		
		List<MMasterLoot> loot_list = new List<MMasterLoot>();
		// Keeps only evolution-material loot and unit-chance loot; every other loot entry is
		// dropped before sorting.
		foreach(MMasterLoot loot in master_loot) {
			if(loot.EvolveMaterialId == 0 && !loot.Name.Equals(UNIT_STRING))
			{
				continue;
			}
			
			loot_list.Add(loot);
		}
		
		loot_list.Sort(MMasterLoot.CompareLoots);

		QuestService m_service = Service.Get<QuestService>();
		// Row index shared by materials and units, so units continue the column below the
		// materials.
		int count = 0;

        ParallelTasks ptask = new ParallelTasks(this);

        List<uint> moblist = new List<uint>();

        foreach (MMasterLoot loot in loot_list) {
			// Material loot whose ID has no material data creates no row and leaves count
			// unchanged.
			if(loot.EvolveMaterialId != 0) {
				MEvolutionMaterial mat = m_service.GetMaterial((uint)loot.EvolveMaterialId);
				if(mat != null) {
					GameObject node = CreateLootNode(level, count);
					LevelInfoNode nodeinfo = node.GetComponent<LevelInfoNode>();
					nodeinfo.SetMatData(mat);
					
					count++;
				}
			} else if(loot.Name.Equals(UNIT_STRING)) {
				// A unit-chance entry expands into one row per mob of the level; mobs whose group
				// has mdd equal to 1 are skipped.
				Dictionary<uint,MobUnit> units = BattleData.GetMobs(level.ID, false);
				foreach(KeyValuePair<uint, MobUnit> unit in units)
				{
					if (unit.Value.GetMobGroup().mdd == 1)
						continue;

					// In event mode a group with a dui shows that unit instead of the mob. moblist
					// keeps each dui to a single row even when several groups share it.
					if (QuestStatus.isEvent && unit.Value.GetMobGroup().dui != 0) {
						if (moblist.Contains((uint)unit.Value.GetMobGroup().dui) == true) {
							continue;
						}

						Unit dummy = new Unit((uint)unit.Value.GetMobGroup().dui);
						moblist.Add((uint)unit.Value.GetMobGroup().dui);
						if(dummy != null) {
							GameObject node = CreateLootNode(level, count);
							LevelInfoNode nodeinfo = node.GetComponent<LevelInfoNode>();
							
							nodeinfo.SetUnitData(dummy.getMetaUnit());
							
							count++;
						}
						continue;
					} 

					GameObject node2 = CreateLootNode(level, count);
					LevelInfoNode nodeinfo2 = node2.GetComponent<LevelInfoNode>();
					
					nodeinfo2.SetUnitData(unit.Value.getMetaUnit());
					
					count++;
				}
				// Yields one frame after each unit-chance entry, so a long mob list does not build
				// all its rows in one frame.
				yield return null;
			}
		}
	}
	
	/// <summary>
	/// Clones the loot template under the same parent and moves it count steps of LOOT_OFFSET down.
	/// Every clone is named after the level ID, so rows can't be told apart by name.
	/// </summary>
	private GameObject CreateLootNode(MLevelStats level, int count)
	{
		GameObject newNode = Instantiate(m_loot_node) as GameObject;
		newNode.transform.parent = m_loot_node.transform.parent;
		newNode.transform.name = level.ID.ToString();
		newNode.transform.localScale = new Vector3(1f, 1f, 1f);
		
		newNode.transform.localPosition = m_loot_node.transform.localPosition;
		newNode.transform.localPosition += LOOT_OFFSET * count;
		newNode.SetActive(true);
		
		return newNode;
	}
	
	/// <summary>
	/// Builds reward icons in a fixed order: evolution materials, units, hero power, social points,
	/// diamonds, coins. It centers them as a row, waits a frame, then lists the enemies that have
	/// special skills.
	/// </summary>
	private IEnumerator PopulateRewardList(MLevelStats level)
	{
		Dictionary<uint, int> evolist = level.GetEvoMatReward();
		Dictionary<uint, int> unitlist = level.GetRewardUnits();
		Dictionary<uint, MobUnit> moblist = BattleData.GetMobs(level.ID, true);
		
		m_reward_node.SetActive(false);

		List<GameObject> rewards = new List<GameObject>();

		foreach(KeyValuePair<uint, int> evo in evolist) 
		{
			MEvolutionMaterial mEvo = GameLoader.Instance.MetaDataManager.GetMetaObject(evo.Key, "evo_material_list") as MEvolutionMaterial;
			if(mEvo != null)
			{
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

		foreach(KeyValuePair<uint, int> unit in unitlist) 
		{	
			D.Log("Getting unit: "+unit.Key);
			MUnit mUnit = GameLoader.Instance.MetaDataManager.GetMetaObject(unit.Key, "unit_stats") as MUnit;
			if(mUnit != null)
			{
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

		// Currency rewards only get an icon when their amount is above zero.
		if(level.RewardHeroPower > 0)
		{
			GameObject node = Instantiate(m_reward_node) as GameObject;
			node.transform.Find("RewardQuantity").GetComponent<UILabel>().text = level.RewardHeroPower.ToString();
			node.transform.Find("RewardPortrait").GetComponent<UITexture>().mainTexture = Resources.Load<Texture>("Textures/Generic/icon_heropower");
			
			node.transform.parent = m_reward_node.transform.parent;
			node.transform.localScale = Vector3.one;
			node.SetActive(true);
			
			rewards.Add(node);
		}

		if(level.RewardSocialPoints > 0)
		{
			GameObject node = Instantiate(m_reward_node) as GameObject;
			node.transform.Find("RewardQuantity").GetComponent<UILabel>().text = level.RewardSocialPoints.ToString();
			node.transform.Find("RewardPortrait").GetComponent<UITexture>().mainTexture = Resources.Load<Texture>("Textures/Generic/icon_social");
			
			node.transform.parent = m_reward_node.transform.parent;
			node.transform.localScale = Vector3.one;
			node.SetActive(true);
			
			rewards.Add(node);
		}

		if(level.RewardDiamonds > 0)
		{
			GameObject node = Instantiate(m_reward_node) as GameObject;
			node.transform.Find("RewardQuantity").GetComponent<UILabel>().text = level.RewardDiamonds.ToString();
			node.transform.Find("RewardPortrait").GetComponent<UITexture>().mainTexture = Resources.Load<Texture>("Textures/Generic/icon_premium");
			
			node.transform.parent = m_reward_node.transform.parent;
			node.transform.localScale = Vector3.one;
			node.SetActive(true);
			
			rewards.Add(node);
		}

		if(level.RewardCoins > 0)
		{
			GameObject node = Instantiate(m_reward_node) as GameObject;
			node.transform.Find("RewardQuantity").GetComponent<UILabel>().text = level.RewardCoins.ToString();
			node.transform.Find("RewardPortrait").GetComponent<UITexture>().mainTexture = Resources.Load<Texture>("Textures/Generic/icon_coin");
			
			node.transform.parent = m_reward_node.transform.parent;
			node.transform.localScale = Vector3.one;
			node.SetActive(true);
			
			rewards.Add(node);
		}

		// Places one to five icons symmetrically around the template's position. For three icons
		// the x offsets are +100, 0 and -100, so the first reward created has the largest x.
		if(rewards.Count == 1)
		{
			rewards[0].transform.localPosition = m_reward_node.transform.localPosition;
		}
		else if(rewards.Count == 2)
		{
			rewards[0].transform.localPosition = m_reward_node.transform.localPosition + OFFSET_REWARD_NODE;
			rewards[1].transform.localPosition = m_reward_node.transform.localPosition - OFFSET_REWARD_NODE;
		}
		else if(rewards.Count == 3)
		{
			rewards[0].transform.localPosition = m_reward_node.transform.localPosition + OFFSET_REWARD_NODE * 2.0f;
			rewards[1].transform.localPosition = m_reward_node.transform.localPosition;
			rewards[2].transform.localPosition = m_reward_node.transform.localPosition - OFFSET_REWARD_NODE * 2.0f;
		}
		else if(rewards.Count == 4)
		{
			rewards[0].transform.localPosition = m_reward_node.transform.localPosition + OFFSET_REWARD_NODE * 4.0f;
			rewards[1].transform.localPosition = m_reward_node.transform.localPosition + OFFSET_REWARD_NODE * 2.0f;
			rewards[2].transform.localPosition = m_reward_node.transform.localPosition - OFFSET_REWARD_NODE * 2.0f;
			rewards[3].transform.localPosition = m_reward_node.transform.localPosition - OFFSET_REWARD_NODE * 4.0f;
		}
		else if(rewards.Count == 5)
		{
			rewards[0].transform.localPosition = m_reward_node.transform.localPosition + OFFSET_REWARD_NODE * 4.0f;
			rewards[1].transform.localPosition = m_reward_node.transform.localPosition + OFFSET_REWARD_NODE * 2.0f;
			rewards[2].transform.localPosition = m_reward_node.transform.localPosition;
			rewards[3].transform.localPosition = m_reward_node.transform.localPosition - OFFSET_REWARD_NODE * 2.0f;
			rewards[4].transform.localPosition = m_reward_node.transform.localPosition - OFFSET_REWARD_NODE * 4.0f;
		}

		yield return null;

		m_enemy_node.SetActive(false);
		int count = 0;
		// Each mob's group is read from the boss table or the mob table, keyed by the mob's gi as
		// a string, depending on which table the mob came from.
		foreach(KeyValuePair<uint,MobUnit> mob in moblist)
		{
			MMobGroup group = null;
			if (mob.Value.GetFileName() == "boss_group")
			{
				var bossTable = (MetaTable<MBossGroup>)GameUtility.GetMetaManager().GetMetaTable("boss_group");
				group = bossTable.data[mob.Value.gi.ToString()];
			} else {
				var mobTable = (MetaTable<MMobGroup>)GameUtility.GetMetaManager().GetMetaTable("mob_group");
				group = mobTable.data[mob.Value.gi.ToString()];
			}

			// Only groups with a special skill list get an enemy row; count tracks the rows shown
			// and sets their vertical step.
			if(group != null && group.special != null)
			{
				GameObject node = Instantiate(m_enemy_node) as GameObject;
				Texture tex = mob.Value.GetIconThumbnailTexture();
				node.transform.Find("Portrait").GetComponent<UITexture>().mainTexture = tex;
				
				node.transform.parent = m_enemy_node.transform.parent;
				node.transform.localPosition = m_enemy_node.transform.localPosition;
				node.transform.localScale = Vector3.one;
				node.transform.localPosition -= OFFSET_ENEMY_NODE * count;
				node.SetActive(true);

				string skill_list = string.Empty;
				int skill_count = 0;
				// Builds one "- skill" line per special skill, with a newline between lines but
				// none after the last.
				foreach(KeyValuePair<string, MMobSpecialSkill> sk in group.special)
				{
					skill_list += "- "+Text.Get("ESN_"+sk.Value.MobSpecialId);
					skill_count++;
					if(skill_count < group.special.Count)
					{
						skill_list += "\n";
					}
				}
				node.transform.Find("SkillName").GetComponent<UILabel>().text = skill_list;

				count++;
			}
		}
		
		// Fits the first screen's collider height to its content, then moves its center by half
		// that height minus 170. With a center of 0 and content height 600, the center ends at
		// -130.
		BoxCollider collider = m_screen1Group.GetComponent<BoxCollider>();
		collider.size = new Vector3(collider.size.x, NGUIMath.CalculateRelativeWidgetBounds(collider.transform).size.y, collider.size.z);
		collider.center = new Vector3(collider.center.x, collider.center.y - collider.size.y/2f + 170f, collider.center.z);

		// With no enemy rows, the enemy heading and background keep the alpha of 0 set in Awake.
		if(count > 0) {
			m_enemy_title.alpha = 1f;
			m_enemy_background.alpha = 1f;
		}
	}
	
	/// <summary>
	/// The clicked tab's name must parse as an integer, or int.Parse throws. A name of 1 shows the
	/// first screen and any other number shows the second.
	/// </summary>
	private void OnLevelInfoTabbed(GameObject objClicked)
	{
		if(int.Parse(objClicked.name) == 1)
		{
			m_screen1.SetActive(true);
			m_screen2.SetActive(false);
			m_scrollbar_1.SetActive(true);
			m_scrollbar_2.SetActive(false);
			
			m_tab.transform.localScale = new Vector3(TAB_BACKGROUND.x, m_tab.transform.localScale.y, m_tab.transform.localScale.z);
		}
		else
		{
			m_screen1.SetActive(false);
			m_screen2.SetActive(true);
			m_scrollbar_1.SetActive(false);
			m_scrollbar_2.SetActive(true);
			
			m_tab.transform.localScale = new Vector3(-TAB_BACKGROUND.x, m_tab.transform.localScale.y, m_tab.transform.localScale.z);
		}
	}
	
	private void OnCloseClicked()
	{
		Service.Get<PopupService>().CloseTopestPopup();
	}
	
	private void OnEnterClicked()
	{
		// Looks the level up again by the current ID from QuestStatus, not from the level passed
		// to Init.
		MLevelStats _level = m_service.GetZone().GetLevelStatsByID((uint)QuestStatus.m_currentlID);
		
		GamePlayer gp = GameUtility.GetGamePlayer();

		// A true result stops entry here. The same call sets m_launchShop, which decides whether
		// the next shop-list event opens the IAP shop.
		if(GameUtility.BattleReqCheck(_level.CostStamina, out m_launchShop))
		{
			return;
		}

		// Event levels always go to battle selection. Other levels go there only when the level is
		// completed or reachable; otherwise the press does nothing.
		if(QuestStatus.isEvent)
		{
			D.Log("show pre battle!");
			Service.Get<PopupService>().ShowBattleSelect();
		}
		else if(m_service.CheckLevelCompleted((uint)QuestStatus.m_currentlID) || m_service.IsReachableQuest((uint)QuestStatus.m_currentlID))
		{
			D.Log("-------------------------- "+QuestStatus.m_currentlID);
			QuestStatus.isEvent = false;
			Service.Get<PopupService>().ShowBattleSelect();
		}
	}

	/// <summary>
	/// Only nodes filled with SetUnitData open the unit detail view; material nodes and objects
	/// without a LevelInfoNode are ignored.
	/// </summary>
	private void OnUnitHoldPress(GameObject pressedNode) 
	{
		LevelInfoNode infoNode = pressedNode.GetComponent<LevelInfoNode>();

		if(infoNode == null) {
			return;
		}

		if(infoNode.GetUnitData() == null)
		{
			return;
		}

		Unit unit = new Unit(infoNode.GetUnitData().ID);
		
		GameUtility.LaunchUnitDetailDisplay(unit, new GalnovoAction(OnUnitDetailCallback));
	}

	/// <summary>
	/// Runs when the unit detail view reports back and reopens the bottom HUD.
	/// </summary>
	private void OnUnitDetailCallback(params object[] param) 
	{
		Service.Get<HUDService>().OpenHUD(true, HUDService.HUDType.Bottom);
	}
}
