/*
 * The helper (ally) choice before a battle ("BattleSelectCytera2.0_Popup", opened by
 * PopupService.ShowBattleSelect once a quest level or event stage is picked). It loads the leader
 * thumbnails of everyone the player knows, lists the allies SocialData.getAllies offers (friends
 * first, then strangers and bots) as AllyNode rows, and re-sorts them by the next SortType each
 * time the sort button is pressed. Picking a row starts the battle with that ally: a quest level
 * builds its battle with GamePlayer.GetBattleForQuest, a new event stage asks the server with
 * StartEvent and builds it from the reply, and a continued event keeps the battle it already has.
 * The stage's energy is paid, a friend's cooldown starts, and the game moves to PuzzleScene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;
using JsonFx.Json;
using EvbeDor;

public class PreBattleHandler : MonoBehaviour
{
	/// <summary>The leader stat the allies are sorted by and that each row shows.</summary>
	public enum SortType
	{
		Attack,
		Attribute,
		AttributeAtk,
		HP,
		Rarity,
		Recovery,
		Level
	}

	const string ALLY_NODE_PREFAB = "Quest/AllyNode";

	[SerializeField] private UIGrid m_grid;
	[SerializeField] private GameObject m_sortButton;
	[SerializeField] private GameObject m_backButton;

	private SortType m_sortType = SortType.Attack;
	private List<SocialPlayer> m_allies = new List<SocialPlayer>();
	private bool m_starting;

	void OnEnable()
	{
		ADUtilServiceManager.onAndroidBackClicked += OnAndroidBack;
	}

	void OnDisable()
	{
		ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBack;
	}

	void Start()
	{
		UIEventListener.Get(m_sortButton).onClick += OnSortClicked;
		UIEventListener.Get(m_backButton).onClick += OnBackClicked;
		StartCoroutine(LoadAllies());
	}

	IEnumerator LoadAllies()
	{
		// getAllies offers only players whose leader unit is loaded.
		GamePlayer player = GameUtility.GetGamePlayer();
		List<uint> leaders = new List<uint>();
		foreach (SocialPlayer p in player.getEveryone(true))
		{
			if (p.leaderCard != null && !leaders.Contains(p.leaderCard.unit_id))
			{
				leaders.Add(p.leaderCard.unit_id);
			}
		}
		yield return this.StartTask(Service.Get<UnitAssetService>().loadMultipleUnits(leaders, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB)).UntilDone;

		m_allies = player.getAllies();
		ShowAllies();
	}

	void ShowAllies()
	{
		foreach (Transform child in m_grid.transform)
		{
			Destroy(child.gameObject);
		}
		foreach (SocialPlayer ally in m_allies)
		{
			GameObject node = NGUITools.AddChild(m_grid.gameObject, Resources.Load(ALLY_NODE_PREFAB) as GameObject);
			// The row's button sends OnAllySelected here; AllyNode turns it off while a friend cools down.
			UIButtonMessage message = node.GetComponent<UIButtonMessage>();
			if (message == null) message = node.AddComponent<UIButtonMessage>();
			message.target = gameObject;
			message.functionName = "OnAllySelected";
			node.GetComponent<AllyNode>().SetData(ally, m_sortType);
		}
		m_grid.Reposition();
	}

	void OnSortClicked(GameObject button)
	{
		m_sortType = (SortType)(((int)m_sortType + 1) % Enum.GetValues(typeof(SortType)).Length);
		m_allies.Sort(Comparer(m_sortType));
		ShowAllies();
	}

	static IComparer<SocialPlayer> Comparer(SortType type)
	{
		switch (type)
		{
		case SortType.Attribute: return new SortSocialPlayerByElement();
		case SortType.AttributeAtk: return new SortSocialPlayerByElementAtk();
		case SortType.HP: return new SortSocialPlayerByHP();
		case SortType.Rarity: return new SortSocialPlayerByRarity();
		case SortType.Recovery: return new SortSocialPlayerByRecovery();
		case SortType.Level: return new SortSocialPlayerByLeaderLevel();
		default: return new SortSocialPlayerByAtk();
		}
	}

	void OnAllySelected(GameObject node)
	{
		if (m_starting)
		{
			return;
		}
		SocialPlayer ally = node.GetComponent<AllyNode>().GetPlayer();
		GamePlayer player = GameUtility.GetGamePlayer();
		m_starting = true;

		QuestStatus.m_currentaID = ally;
		// No hero is chosen before a battle in this version; Hiro (with Baymax) leads by default.
		if ((uint)QuestStatus.m_currenthID == 0)
		{
			QuestStatus.m_currenthID = (uint)Hero.Hiro;
		}
		if (player.IsFriend(ally.playerKey))
		{
			// AllyNode greys a friend out for six hours from this time.
			ally.lastUsedTime = DateTime.Now.Ticks;
		}

		if (!QuestStatus.isEvent)
		{
			player.GetBattleForQuest((uint)QuestStatus.m_currentlID);
			player.DeductEnergy(player.battleData.GetLevelStats().CostStamina);
			EnterBattle();
		}
		else if (QuestStatus.m_event_startdata != null && player.battleData != null && player.battleData.event_data == QuestStatus.m_event_startdata && !player.battleData.finished)
		{
			// A continued event already has its battle; it only takes the ally.
			player.battleData.ally = ally;
			player.battleData.heroID = (int)(uint)QuestStatus.m_currenthID;
			EnterBattle();
		}
		else
		{
			var form = new Dictionary<string, object>();
			form.Add("event_type", QuestStatus.m_selected_event.EventType);
			form.Add("event_id", QuestStatus.m_selected_event.ID);
			form.Add("location_id", QuestStatus.m_selected_location_data.LocationId);
			Service.Get<PopupService>().ShowPolling(string.Empty);
			Service.Get<ServerService>().StartEvent(form, 0, StartEventResponse);
		}
	}

	void StartEventResponse(params object[] param)
	{
		Service.Get<PopupService>().HidePolling();
		HttpResponse response = param[0] as HttpResponse;
		if (!response.IsSuccess())
		{
			m_starting = false;
			if (GameUtility.HandleErrorMessage(response.Status))
			{
				return;
			}
			Service.Get<PopupService>().ShowErrorPopup(Text.Get("EVENT_CONTINUE_FAIL_TITLE"), Text.Get("EVENT_CONTINUE_FAIL_MSG"), ErrorType.OtherErrors, Text.Get("BUTTON_OK"), null, false, false);
			return;
		}

		MEventStartData data = JsonReader.Deserialize<MEventStartData>(response.GetDecodedResponse());
		GamePlayer player = GameUtility.GetGamePlayer();
		QuestStatus.m_event_startdata = data;
		player.event_mission_id = (int)data.event_mission_id;
		player.event_type = data.event_type;
		player.GetBattleForEvent(data);
		player.DeductEnergy(QuestStatus.m_selected_location_data.Stamina);
		EnterBattle();
	}

	void EnterBattle()
	{
		GameUtility.GetGamePlayer().IsDirty = true;
		Service.Get<PopupService>().CloseAllPopups();
		Service.Get<SceneService>().EnterPuzzleScene();
	}

	void OnBackClicked(GameObject button)
	{
		Service.Get<PopupService>().CloseTopestPopup();
	}

	void OnAndroidBack()
	{
		OnBackClicked(null);
	}
}
