/*
 * Jobs 4 and 30-38: the hub's HUD and tab bar, the info menu and its screens (mission log, codex, help, glossary,
 * profile, options, accounts, about), account migration and the guided tutorials; run from InitScene against the
 * server stand-in, a player who is past the first battle (GameRun.NewPlayer) going to the hub (frame 150).
 */
using System;
using System.IO;
using EvbeDor;
using Host;
using UnityEngine;
using Xunit;

public class InfoJobsTests
{
	const string Play = "150:playButton";
	const string InfoTab = "360:HUD/BottomHUD/Info";

	// the hub, then the info menu's entry at frame 370
	static string ToInfoEntry(string entry, int frames, params string[] more)
	{
		string[] inputs = new string[3 + more.Length];
		inputs[0] = Play;
		inputs[1] = InfoTab;
		inputs[2] = "370:Info_Popup(Clone)/Grid/" + entry;
		more.CopyTo(inputs, 3);
		return GameRun.PlayAgain(frames, inputs);
	}

	// a tap on an active object, then the frames after it
	static void Tap(string path, int frames = 10)
	{
		GameObject go = GameHost.Find(path);
		Assert.True(go != null, path + " is not active");
		go.SendMessage("OnClick");
		EngineHost.RunFrames(frames);
	}

	static bool Active(string path)
	{
		return GameHost.Find(path) != null;
	}

	[Fact]
	public void HudShowsThePlayerAndItsTabsAndBackKeyNavigate()
	{
		GameRun.NewPlayer();
		string run = GameRun.PlayAgain(365, Play, InfoTab);
		Assert.DoesNotContain("[Exception]", run);
		Assert.Contains("EnergyLabel: \"15/15\"", GameRun.Scene);
		Assert.Contains("Title: \"HUD_INFO\"", GameRun.Scene);
		Assert.True(Active("Info_Popup(Clone)"));
		Assert.Equal("info_selected", GameHost.Find("HUD/BottomHUD/Info").GetComponent<UIImageButton>().normalSprite);

		// the back key on the info menu goes back to the quest map; on the map it asks before quitting
		GameHost.Find("ADUtilServiceManager").SendMessage("OnAndroidBackClicked");
		EngineHost.RunFrames(5);
		Assert.False(Active("Info_Popup(Clone)"));
		Assert.Equal("fight_selected", GameHost.Find("HUD/BottomHUD/Fight").GetComponent<UIImageButton>().normalSprite);
		Tap("HUD/BottomHUD/Fight");
		Assert.Equal("HUD_FIGHT", GameHost.Find("HUD/TopHUD/Title").GetComponent<UILabel>().text);
		GameHost.Find("ADUtilServiceManager").SendMessage("OnAndroidBackClicked");
		EngineHost.RunFrames(5);
		Assert.Equal("APP_EXIT_TITLE", GameHost.Find("General_Popup(Clone)/Title").GetComponent<UILabel>().text);
	}

	[Fact]
	public void EnergyRefillsOnePointPerFillTimeUpToItsMaximum()
	{
		GameRun.NewPlayer();
		GameRun.PlayAgain(360, Play);
		GamePlayer player = GameUtility.GetGamePlayer();
		TimeBasedResource energy = player.time_based_resources["energy"];

		// spending from full starts the refill period now; the HUD counts it down
		Assert.True(player.DeductEnergy(5));
		Assert.Equal(10, player.GetEnergy());
		Service.Get<HUDService>().RefreshHUD();
		EngineHost.RunFrames(35);
		Assert.Matches("^4:5[0-9]$", GameHost.Find("HUD/TopHUD/EnergyLevel/EnergyTimer").GetComponent<UILabel>().text);

		// two periods and 10 s later: two points, the 10 s carried into the next period
		energy.last_save_time -= 2 * energy.fill_time + 10;
		Assert.Equal(12, energy.Value);
		Assert.InRange(EvbeDorUtilities.GetCurrentTime() - energy.last_save_time, 10, 12);

		// more than is held is refused; a long wait fills only to the maximum
		Assert.False(energy.DeductValue(13));
		energy.last_save_time -= 10 * energy.fill_time;
		Assert.Equal(15, energy.Value);

		// above the maximum (a gift), then spent under it: the time it sat full refills nothing
		Assert.True(player.AddEnergy(5));
		energy.last_save_time -= 3 * energy.fill_time;
		Assert.True(player.DeductEnergy(10));
		Assert.Equal(10, player.GetEnergy());
	}

	[Fact]
	public void MissionLogRewardIsClaimedOnlyOnce()
	{
		// the first two levels won: their chapters (the levels' hql) are reached
		GameRun.NewPlayer((p) =>
		{
			ParentZone zone = p.GetParentZone(2400);
			zone.reached_quest_id = zone.prev_reached_quest_id = zone.last_played_quest_id = 24000301;
			zone.reached_forked_nodes = "24000101,24000301;";
		});
		uint coins = GameUtility.GetGamePlayer().GetCoins();
		// claimed in the run's last frame: the run's end (the player leaving the app) keeps it in the save
		string run = ToInfoEntry("MissionLog", 391, "380:StoryListButton(Clone)/Detail", "390:StoryInfo_Popup(Clone)/Details/Claim");
		Assert.DoesNotContain("[Exception]", run);
		Assert.Contains("MissionLogNotice\n          Label: \"2\"", GameRun.Scene);
		Assert.Contains("Chapter: \"CHAPTER_TITLE_0002\"", GameRun.Scene);
		GamePlayer player = GameUtility.GetGamePlayer();
		// the chapter opened is read, the other still new
		Assert.Equal(1, player.GetNewMissionLogCount());
		Assert.Equal(coins + 200, player.GetCoins());
		Assert.True(player.HasClaimedMissionLogReward(2));
		Assert.True(Active("General_Popup_Reward(Clone)"));
		Assert.False(Active("StoryInfo_Popup(Clone)/Details/Claim"));
		Assert.True(Active("StoryInfo_Popup(Clone)/Details/Claimed"));

		// the claim again (a second tap that reaches the handler) is refused and credits nothing
		GameHost.Find("StoryInfo_Popup(Clone)/Details").SendMessage("OnClaimRewardsButtonClicked", null, SendMessageOptions.DontRequireReceiver);
		EngineHost.RunFrames(5);
		Assert.Equal(coins + 200, player.GetCoins());
		Assert.Equal("POPUP_MISSION_LOG_CLAIM_FAILURE_MESSAGE_CLAIMED", GameHost.Find("General_Popup(Clone)/Message").GetComponent<UILabel>().text);

		// kept: the next session shows the chapter claimed and the coins
		ToInfoEntry("MissionLog", 400, "380:StoryListButton(Clone)/Detail");
		Assert.True(Active("StoryInfo_Popup(Clone)/Details/Claimed"));
		Assert.False(Active("StoryInfo_Popup(Clone)/Details/Claim"));
		Assert.Equal(coins + 200, GameUtility.GetGamePlayer().GetCoins());
	}

	[Fact]
	public void OptionValuesAreKeptAcrossARestart()
	{
		GameRun.NewPlayer();
		string run = ToInfoEntry("Options", 420, "380:Service:OnMusicVolumeChange:0.2", "381:Options_Popup(Clone)/Settings/Hints",
			"382:Options_Popup(Clone)/Settings/LanguageButton", "390:OptionToggleButton(Clone)/Button", "395:Options_Popup(Clone)/OK", "400:Options_Popup(Clone)/OK");
		Assert.DoesNotContain("[Exception]", run);
		Assert.False(Active("Options_Popup(Clone)"));

		ToInfoEntry("Options", 380);
		Assert.Equal(0.2f, GameHost.Find("Options_Popup(Clone)/Settings/Music").GetComponent<UISlider>().sliderValue);
		Assert.Equal(0.5f, GameHost.Find("Options_Popup(Clone)/Settings/Effects").GetComponent<UISlider>().sliderValue);
		Assert.False(GameHost.Find("Options_Popup(Clone)/Settings/Hints").GetComponent<UICheckbox>().isChecked);
		Assert.True(GameHost.Find("Options_Popup(Clone)/Settings/Legend").GetComponent<UICheckbox>().isChecked);
		Assert.Equal(GameLanguage.FRENCH, GameUtility.GetGamePlayer().playerGameLanguage);
	}

	[Fact]
	public void AccountRowsSignInNeverSignsInAndTheNotificationToggleIsSaved()
	{
		GameRun.NewPlayer();
		ToInfoEntry("Options", 380, "375:Options_Popup(Clone)/Settings/Accounts/Template(Clone)/Button");
		string scene = GameHost.Scene();
		Assert.Contains("Label: \"OPTION_SIGN_IN\"", scene);
		Assert.DoesNotContain("OPTION_ACHIEVEMENT", scene);
		Assert.DoesNotContain("OPTIONS_SYNC_DATA", scene);

		GamePlayer player = GameUtility.GetGamePlayer();
		Assert.True(player.pushNotificationEnabled);
		// the notification row (the rows are clones of one template)
		Transform notification = null;
		foreach (Transform row in GameHost.Find("Options_Popup(Clone)/Settings/Accounts").transform)
		{
			if (row.gameObject.activeSelf && row.Find("Label").GetComponent<UILabel>().text == "OPTIONS_NOTIFICATION")
			{
				notification = row;
			}
		}
		notification.Find("Button").gameObject.SendMessage("OnClick");
		EngineHost.RunFrames(60);
		Assert.False(player.pushNotificationEnabled);
		Assert.Equal("OPTIONS_NOTIFICATION_OFF", notification.transform.Find("Button/Label").GetComponent<UILabel>().text);
	}

	[Theory]
	[InlineData("ChooseA", 1500)]
	[InlineData("ChooseB", 1000)]
	public void MigrationToAnotherDeviceKeepsTheChosenProfile(string choice, uint coins)
	{
		GameRun.NewPlayer();
		GameRun.PlayAgain(360, Play);
		// this device's profile moves on from the copy saved on S3 (the upload at the run's end), then the player
		// starts on another device
		EngineHost.RunFrames(60);
		GameUtility.GetGamePlayer().AddCoins(500, true);
		GameUtility.GetGamePlayer().IsDirty = true;
		EngineHost.RunFrames(60);
		File.WriteAllText(Path.Combine(GameRun.DataDir, "device-id"), "another-device");

		string run = GameRun.PlayAgain(100);
		Assert.Contains("PLAYING_FROM_OTHER_DEVICE", run);
		Assert.Equal("DEVICE_MIGRATION_HEADER1", GameHost.Find("Migration_Popup(Clone)/Header").GetComponent<UILabel>().text);

		run = GameRun.PlayAgain(500, "100:" + choice, "110:Confirm", "250:playButton");
		Assert.DoesNotContain("[Exception]", run);
		Assert.Contains("migrate_device Success", run);
		Assert.Contains("[Host] scene QuestScene", run);
		Assert.Equal(coins, GameUtility.GetGamePlayer().GetCoins());
		Assert.Contains("CoinsCurrentLabel: \"" + coins + "\"", GameRun.Scene);

		// this device is the player's now: the next start goes straight on
		run = GameRun.PlayAgain(100);
		Assert.DoesNotContain("PLAYING_FROM_OTHER_DEVICE", run);
	}

	[Theory]
	[InlineData("Codex", "CodexPopup(Clone)/Title", "HUD_CODEX")]
	[InlineData("HelpTips", "HelpAndTipsPopup(Clone)/Title", "HUD_HELP_AND_TIPS")]
	[InlineData("Glossary", "Glossary_Popup(Clone)/Title", "HUD_GLOSSARY")]
	[InlineData("UserInfo", "UserProfilePopup(Clone)/PlayerLevel", "USER_PROFILE_PLAYER_LEVEL 1")]
	[InlineData("About", "AboutPopup(Clone)/Title", "HUD_ABOUT")]
	public void InfoMenuOpensItsScreenAndItsBackButtonReturns(string entry, string label, string text)
	{
		GameRun.NewPlayer();
		string run = ToInfoEntry(entry, 380);
		Assert.DoesNotContain("[Exception]", run);
		Assert.Equal(text, GameHost.Find(label).GetComponent<UILabel>().text);
		string popup = label.Substring(0, label.IndexOf('/'));
		Tap(popup + "/Back");
		Assert.False(Active(popup));
		Assert.True(Active("Info_Popup(Clone)"));
	}

	[Fact]
	public void TutorialStagesAdvanceFromTheStarterToTheSquadSetup()
	{
		GameRun.NewPlayer((p) => p.UNIT_MANAGEMENT_TUTORIAL = (int)TutorialService.TUTORIALSTEP.START);
		GameRun.PlayAgain(360, Play);
		TutorialService tutorial = Service.Get<TutorialService>();
		GamePlayer player = GameUtility.GetGamePlayer();
		Assert.Equal(TutorialService.TUTORIALSTEP.START, tutorial.CurrentTutorialStep);
		Assert.True(Active("HUD/BottomHUD/Team/TutorialNotice"));

		// the starter picked ends the first stage; the first battle won (bit 2) moves it on to the squad setup
		tutorial.EndCurrentTutorial(false);
		Assert.Equal(TutorialService.TUTORIALSTEP.SQUADSETUP, tutorial.CurrentTutorialStep);
		Assert.True(tutorial.TutorialStepCompleted(TutorialService.TUTORIALSTEP.START_COMPLETE));
		Assert.False(tutorial.TutorialStepCompleted(TutorialService.TUTORIALSTEP.SQUADSETUP));

		// the squad set up: the stage waits at its end, with nothing left to point at
		tutorial.EndCurrentTutorial(false);
		Assert.Equal(TutorialService.TUTORIALSTEP.SQUADSETUP_COMPLETE, tutorial.CurrentTutorialStep);
		Assert.False(Active("HUD/BottomHUD/Team/TutorialNotice"));
		Assert.False(tutorial.TutorialComplete);

		// reading the stage moves it on once the level-up bit is set; skipping completes it all
		player.tutorialStep |= 4;
		Assert.Equal(TutorialService.TUTORIALSTEP.LEVELUP, tutorial.CurrentTutorialStep);
		tutorial.SkipTutorial();
		Assert.True(tutorial.TutorialComplete);
	}

	// job 3: the starter dial dragged to the right turns its second starter to the front (the panel's spring snaps it
	// there), its name shows, and Accept takes it: it leads a squad of three
	[Fact]
	public void StarterDialDraggedToTheSecondStarterAcceptsIt()
	{
		GameRun.NewPlayer((p) => p.UNIT_MANAGEMENT_TUTORIAL = (int)TutorialService.TUTORIALSTEP.START);
		string run = GameRun.PlayAgain(400, Play, "--drag 340:StarterDialMenu_Popup(Clone)/Dial/0:400,0");
		Assert.DoesNotContain("[Exception]", run);
		Assert.True(GameHost.Find("StarterDialMenu_Popup(Clone)/Dial/1").transform.position.magnitude < 0.001f);
		Assert.Equal("Aqua Lancer", GameHost.Find("StarterDialMenu_Popup(Clone)/Labels/0").GetComponent<UILabel>().text);

		Tap("StarterDialMenu_Popup(Clone)/Accept");
		Tap("General_Popup(Clone)/Button1", 100);
		Assert.True(EngineHost.Send("NewUnitAnimationPopup(Clone)", "OnPress", true));
		EngineHost.RunFrames(10);
		Assert.False(Active("StarterDialMenu_Popup(Clone)"));
		Assert.Equal(new uint[] { 94, 13, 22, 0, 0 }, Array.ConvertAll(GameUtility.GetGamePlayer().GetSelectedFormation().ToArray(), (u) => u == null ? 0 : u.unit_id));
	}

	[Fact]
	public void HelpShowsACategorysTipsAboutOpensItsLinkAndInformationPages()
	{
		GameRun.NewPlayer();
		string run = ToInfoEntry("HelpTips", 400, "380:HelpAndTipsButton(Clone)/Detail");
		Assert.DoesNotContain("[Exception]", run);
		Assert.Contains("Title: \"HELP_TITLE_CAT1_TIP0001\"", GameRun.Scene);
		Assert.Contains("Title: \"HELP_TITLE_CAT1_TIP0017\"", GameRun.Scene);

		run = ToInfoEntry("About", 400, "380:AboutPopup(Clone)/Links/Support", "390:General_Popup(Clone)/Button1");
		Assert.Contains("[OpenURL] http", run);

		// the paged information from the gacha screen's information button: three pages, then closed
		Service.Get<PopupService>().CloseAllPopups();
		Service.Get<PopupService>().ShowGachaPopup();
		EngineHost.RunFrames(5);
		Tap("Gacha_Popup(Clone)/Information");
		Assert.Equal("INFORMATION_GACHA_TITLE", GameHost.Find("InformationPopup(Clone)/Title").GetComponent<UILabel>().text);
		Tap("InformationPopup(Clone)/Next");
		Assert.Equal("INFORMATION_GACHA_2", GameHost.Find("InformationPopup(Clone)/Scroll/Content/Text").GetComponent<UILabel>().text);
		Tap("InformationPopup(Clone)/Next");
		Assert.Equal("BUTTON_CLOSE", GameHost.Find("InformationPopup(Clone)/Next/Label").GetComponent<UILabel>().text);
		Tap("InformationPopup(Clone)/Next");
		Assert.False(Active("InformationPopup(Clone)"));
	}

	[Fact]
	public void CodexKnowledgeOfAUnitOnlyRisesAndIsKept()
	{
		GameRun.NewPlayer();
		GameRun.PlayAgain(360, Play);
		GamePlayer player = GameUtility.GetGamePlayer();
		Assert.Equal(UnitKnowledgeType.Unknown, player.GetPlayerUnitKnowledge(13));
		player.SetPlayerUnitKnowledge(13, UnitKnowledgeType.Seen);
		player.SetPlayerUnitKnowledge(13, UnitKnowledgeType.Unknown);
		Assert.Equal(UnitKnowledgeType.Seen, player.GetPlayerUnitKnowledge(13));
		player.AddUnit(13);
		player.SetPlayerUnitKnowledge(13, UnitKnowledgeType.Seen);
		Assert.Equal(UnitKnowledgeType.Possess, player.GetPlayerUnitKnowledge(13));

		// kept; the enemies met in a battle (quest 1-1's first wave, by their units) are seen
		EngineHost.RunFrames(60);
		GameRun.PlayAgain(1000, Play, "330:Buildings/1/qst/Background", "340:NodeDialog/InfoLabel", "400:LevelInfo2.0_Popup(Clone)/Enter", "700:Allies/AllyNode(Clone)");
		player = GameUtility.GetGamePlayer();
		Assert.Equal(UnitKnowledgeType.Possess, player.GetPlayerUnitKnowledge(13));
		Assert.All(player.battleData.waveList[0].mobUnits, (m) => Assert.Equal(UnitKnowledgeType.Seen, player.GetPlayerUnitKnowledge(m.unit_id)));
	}

	[Fact]
	public void CodexListsTheUnitsInNumberOrderTheOwnedOnesInFullColour()
	{
		GameRun.NewPlayer((p) => { p.AddUnit(13); p.SetPlayerUnitKnowledge(14, UnitKnowledgeType.Seen); });
		// the codex loads every unit's thumbnail: a texture
		string run = ToInfoEntry("Codex", 380);
		Assert.DoesNotContain("[Exception]", run);
		Assert.DoesNotContain("LoadUnitThumbnails", run);
		uint last = 0;
		int neverMet = 0;
		foreach (Transform item in GameHost.Find("CodexPopup(Clone)/List").transform)
		{
			if (item.gameObject.activeSelf)
			{
				uint id = uint.Parse(item.Find("Number").GetComponent<UILabel>().text.Replace("CODEX_UNIT_NUMBER", ""));
				Assert.True(id > last);
				// a unit never met shows the placeholder, a seen one its thumbnail in grey, an owned one in full colour
				UnitKnowledgeType known = GameUtility.GetGamePlayer().GetPlayerUnitKnowledge(id);
				UITexture thumb = item.Find("Thumb").GetComponent<UITexture>();
				if (known == UnitKnowledgeType.Unknown)
				{
					Assert.Equal("avatar_undiscovered", thumb.mainTexture.name);
					neverMet++;
				}
				else
				{
					Assert.Equal(known == UnitKnowledgeType.Possess ? Color.white : Color.grey, thumb.color);
				}
				// once loaded, the rows are filled again: an owned unit shows its own thumbnail
				Texture loaded = Service.Get<UnitAssetService>().getAsset(id, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB) as Texture;
				Assert.NotNull(loaded);
				if (known == UnitKnowledgeType.Possess)
				{
					Assert.Same(loaded, thumb.mainTexture);
				}
				last = id;
			}
		}
		Assert.True(last > 14);
		Assert.True(neverMet > 0);
	}

	// job 31: a drag up the codex's list scrolls it (its draggable panel, as NGUI's) to its last rows: Bramble Slime,
	// met in a battle, in grey
	[Fact]
	public void CodexListDraggedUpShowsItsLastRowsTheSeenOnesGrey()
	{
		GameRun.NewPlayer((p) => p.SetPlayerUnitKnowledge(902, UnitKnowledgeType.Seen));
		string run = ToInfoEntry("Codex", 450, "--drag 400:CodexPopup(Clone)/List/4:0,500");
		Assert.DoesNotContain("[Exception]", run);
		UITexture thumb = null;
		foreach (Transform item in GameHost.Find("CodexPopup(Clone)/List").transform)
		{
			if (item.Find("Number")?.GetComponent<UILabel>().text == "CODEX_UNIT_NUMBER0902")
			{
				thumb = item.Find("Thumb").GetComponent<UITexture>();
			}
		}
		Assert.Equal(Color.grey, thumb.color);
	}

	// job 31: the list's panel clips its visible rows, so a drag past its top or its end springs back: the first
	// row comes back to the clip's soft top edge; two drags up bring the last row in and leave it in sight
	[Fact]
	public void CodexListDraggedPastEitherEndSpringsBack()
	{
		GameRun.NewPlayer();
		ToInfoEntry("Codex", 600, "--drag 400:CodexPopup(Clone)/List/4:0,-300");
		Transform list = GameHost.Find("CodexPopup(Clone)/List").transform;
		Assert.InRange(list.localPosition.y, -41f, 0f);

		GameRun.NewPlayer();
		ToInfoEntry("Codex", 600, "--drag 400:CodexPopup(Clone)/List/4:0,500", "--drag 440:CodexPopup(Clone)/List/8:0,500");
		list = GameHost.Find("CodexPopup(Clone)/List").transform;
		Transform last = null;
		foreach (Transform item in list)
		{
			if (item.Find("Number")?.GetComponent<UILabel>().text == "CODEX_UNIT_NUMBER0912")
			{
				last = item;
			}
		}
		Assert.InRange(list.localPosition.y + last.localPosition.y, -250f, 50f);
	}

	// job 31: a unit table shorter than the codex's slots (4 columns, 3 visible rows and a spare: 16) fills one row
	// per unit and leaves the other slots hidden
	[Fact]
	public void CodexWithFewerUnitsThanSlotsFillsARowPerUnit()
	{
		GameRun.NewPlayer();
		ToInfoEntry("Codex", 450);
		MetaTable<MUnit> table = GameUtility.GetMetaManager().GetMetaTable("unit_stats") as MetaTable<MUnit>;
		var all = new System.Collections.Generic.Dictionary<string, MUnit>(table.data);
		try
		{
			table.data = new System.Collections.Generic.Dictionary<string, MUnit>();
			foreach (var row in System.Linq.Enumerable.Take(all, 10))
			{
				table.data.Add(row.Key, row.Value);
			}
			CodexUnitDynamicListHandler codex = GameHost.Find("CodexPopup(Clone)/List").GetComponent<CodexUnitDynamicListHandler>();
			codex.Refresh();
			EngineHost.RunFrames(5);
			int rows = 0;
			foreach (Transform item in codex.transform)
			{
				if (item.gameObject.activeSelf && item.Find("Number") != null)
				{
					rows++;
				}
			}
			Assert.Equal(10, rows);
		}
		finally
		{
			table.data = all;
		}
	}

	[Fact]
	public void SquadSetupTutorialGivesItsUnitAndShowsTheGuide()
	{
		// past the first battle and the starter pick: the squad setup stage, started from the team screen
		GameRun.NewPlayer();
		GameRun.PlayAgain(440, Play, "360:HUD/BottomHUD/Team", "380:UnitScene_Popup(Clone)/Menu/Squad", "420:General_Popup_Reward(Clone)/Button");
		TutorialService tutorial = Service.Get<TutorialService>();
		UILabel guide = GameHost.Find("HiroPrompt_Popup(Clone)/Dialogue/Text").GetComponent<UILabel>();
		Assert.Equal(TutorialService.TUTORIALSTEP.SQUADSETUP, tutorial.CurrentTutorialStep);
		Assert.Equal("SSP_SLOT", guide.text);
		Assert.True(tutorial.TutorialStarted);
		Assert.True(Service.Get<HUDService>().IsLocked());

		// the pointed slot gets the given unit from the list; the fight tab then ends the stage
		Tap("Squads/0/3", 40);
		Assert.Equal("SSP_SELECT", guide.text);
		Unit given = tutorial.AddedSquadUnit;
		Assert.Equal(7u, given.unit_id);
		SquadScrollListItem item = Array.Find(GameHost.Find("EditSquadSelectionPopup(Clone)/List").GetComponentsInChildren<SquadScrollListItem>(), (i) => i.UnitData != null && i.UnitData.ID == given.ID);
		item.gameObject.SendMessage("OnClick");
		EngineHost.RunFrames(40);
		Assert.Equal("SSP_MANAGE", guide.text);
		Assert.Equal(given.ID, GameUtility.GetGamePlayer().GetSelectedFormation()[3].ID);
		Tap("HUD/BottomHUD/Fight", 40);
		Assert.Equal(TutorialService.TUTORIALSTEP.SQUADSETUP_COMPLETE, tutorial.CurrentTutorialStep);
		Assert.False(tutorial.TutorialStarted);
		Assert.False(Service.Get<HUDService>().IsLocked());
		Assert.False(Active("HiroPrompt_Popup(Clone)"));
	}

	// job 4: in the squad-setup stage only the pointed slot takes a tap, and the team menu offers only Squad
	[Fact]
	public void SquadSetupStageTakesOnlyItsSlot()
	{
		GameRun.NewPlayer();
		string run = GameRun.PlayAgain(460, Play, "360:HUD/BottomHUD/Team", "380:UnitScene_Popup(Clone)/Menu/Squad", "420:General_Popup_Reward(Clone)/Button", "440:Squads/0/0", "450:Squads/0/2");
		Assert.Contains("Squads/0/0: its collider is off", run);
		Assert.Contains("Squads/0/2: its collider is off", run);
		Assert.Equal("SSP_SLOT", GameHost.Find("HiroPrompt_Popup(Clone)/Dialogue/Text").GetComponent<UILabel>().text);
		Assert.True(Active("UnitScene_Popup(Clone)/Menu/Squad"));
		foreach (string entry in new[] { "LevelUp", "Evolve", "Bots", "Sell", "Research" })
		{
			Assert.False(Active("UnitScene_Popup(Clone)/Menu/" + entry), entry);
		}
	}

	// job 4: the level-up stage, once its tutorial battle is won (tutorialStep bit 4; the squad setup done with unit #7):
	// the training unit given, the guide through picking #7, the material and the fusion, a tap on the guide ends it
	[Fact]
	public void LevelUpStageGivesTheTrainingUnitAndGuidesThroughTheFusion()
	{
		// (the picked materials are a static list that another test's run may have left filled; a new process has none)
		UnitSelectedList.selectedList.Clear();
		GameRun.NewPlayer((p) => { p.tutorialStep = 6; p.UNIT_MANAGEMENT_TUTORIAL = (int)TutorialService.TUTORIALSTEP.SQUADSETUP_COMPLETE; p.starterUnitId = (int)p.AddUnit(7).ID; });
		GameRun.PlayAgain(520, Play, "360:HUD/BottomHUD/Team", "380:UnitScene_Popup(Clone)/Menu/LevelUp", "500:General_Popup_Reward(Clone)/Button");
		TutorialService tutorial = Service.Get<TutorialService>();
		UILabel guide = GameHost.Find("HiroPrompt_Popup(Clone)/Dialogue/Text").GetComponent<UILabel>();
		Unit given = tutorial.AddedSquadUnit, training = tutorial.AddedLevelUnit;
		Assert.Equal(TutorialService.TUTORIALSTEP.LEVELUP, tutorial.CurrentTutorialStep);
		Assert.Equal("LP_GIVEN", guide.text);
		Assert.Equal(tutorial.ExpUnit, training.unit_id);

		Tap("AllBots/List/" + GameHost.Find("AllBots/List").GetComponent<UnitDynamicListHandler>().ObjectList.IndexOf(given), 60);
		Assert.Equal("LP_SELECT", guide.text);
		Tap("Enhance/List/" + GameHost.Find("Enhance/List").GetComponent<UnitSellDynamicListHandler>().ObjectList.IndexOf(training), 30);
		Assert.Equal("LP_CHOOSE", guide.text);
		Tap("Enhance/Main/Fuse", 300);
		Assert.Null(GameUtility.GetGamePlayer().GetUnit(training.ID));
		Tap("Enhance/Animation", 30);
		Tap("Enhance/Animation", 30);
		Assert.Equal("LP_RESULT", guide.text);
		Assert.True(given.GetCurrentLevel() >= 10);
		Tap("HiroPrompt_Popup(Clone)", 60);
		Assert.Equal(TutorialService.TUTORIALSTEP.LEVELUP_COMPLETE, tutorial.CurrentTutorialStep);
		Assert.False(Service.Get<HUDService>().IsLocked());
	}

	// job 4: the level-up and evolve stages take no other unit than the given one, and a tap on the guide ends neither
	// before its last step
	[Fact]
	public void LevelUpAndEvolveStagesTakeOnlyTheGivenUnit()
	{
		UnitSelectedList.selectedList.Clear();
		GameRun.NewPlayer((p) => { p.tutorialStep = 6; p.UNIT_MANAGEMENT_TUTORIAL = (int)TutorialService.TUTORIALSTEP.SQUADSETUP_COMPLETE; p.starterUnitId = (int)p.AddUnit(7).ID; });
		string run = GameRun.PlayAgain(560, Play, "360:HUD/BottomHUD/Team", "380:UnitScene_Popup(Clone)/Menu/LevelUp", "500:General_Popup_Reward(Clone)/Button", "540:HiroPrompt_Popup(Clone)");
		Assert.Contains("HiroPrompt_Popup(Clone): its collider is off", run);
		TapAnotherUnit(TutorialService.TUTORIALSTEP.LEVELUP, "LP_GIVEN");

		GameRun.NewPlayer((p) => { p.tutorialStep = 14; p.UNIT_MANAGEMENT_TUTORIAL = (int)TutorialService.TUTORIALSTEP.LEVELUP_COMPLETE; Unit u = p.AddUnit(7); u.level = 20; p.starterUnitId = (int)u.ID; });
		run = GameRun.PlayAgain(520, Play, "360:HUD/BottomHUD/Team", "380:UnitScene_Popup(Clone)/Menu/Evolve", "500:HiroPrompt_Popup(Clone)");
		Assert.Contains("HiroPrompt_Popup(Clone): its collider is off", run);
		TapAnotherUnit(TutorialService.TUTORIALSTEP.EVOLVE, "EV_GIVEN");
	}

	// the stage still runs at its first step; its list's Sort is off, and a tap on a unit other than the given one
	// leaves it there
	static void TapAnotherUnit(TutorialService.TUTORIALSTEP stage, string first)
	{
		TutorialService tutorial = Service.Get<TutorialService>();
		Assert.Equal(stage, tutorial.CurrentTutorialStep);
		Assert.False(GameHost.Find("AllBots/Sort").GetComponent<UIButton>().isEnabled);
		Unit given = tutorial.AddedSquadUnit;
		int other = GameHost.Find("AllBots/List").GetComponent<UnitDynamicListHandler>().ObjectList.FindIndex((u) => u != null && u.ID != given.ID && (u.unit_id < 205 || u.unit_id > 219));
		Tap("AllBots/List/" + other, 60);
		Assert.Equal(first, GameHost.Find("HiroPrompt_Popup(Clone)/Dialogue/Text").GetComponent<UILabel>().text);
	}

	// job 4: the evolve stage once its tutorial battle is won (bit 8): its gifts (items 5 and 10) evolve #7 into #8;
	// then, the level with lvid 5 won (bit 32; the branch 24000202-24000303-24000404-24000505 done), the gacha stage's free
	// draw gives unit 33 and closing its detail ends the tutorial: the Build tab's notice is gone on the next start
	[Fact]
	public void EvolveAndGachaStagesEndTheTutorial()
	{
		GameRun.NewPlayer((p) =>
		{
			p.tutorialStep = 46;
			p.UNIT_MANAGEMENT_TUTORIAL = (int)TutorialService.TUTORIALSTEP.LEVELUP_COMPLETE;
			Unit yellow = p.AddUnit(7);
			yellow.level = 20;
			p.starterUnitId = (int)yellow.ID;
			p.GetParentZone(2400).reached_forked_nodes = "24000101,24000201;24000202,24000401;";
		});
		GameRun.PlayAgain(520, Play, "360:HUD/BottomHUD/Team", "380:UnitScene_Popup(Clone)/Menu/Evolve");
		TutorialService tutorial = Service.Get<TutorialService>();
		Unit given = tutorial.AddedSquadUnit;
		Assert.Equal(TutorialService.TUTORIALSTEP.EVOLVE, tutorial.CurrentTutorialStep);
		Tap("AllBots/List/" + GameHost.Find("AllBots/List").GetComponent<UnitDynamicListHandler>().ObjectList.IndexOf(given), 50);
		Tap("General_Popup_Reward(Clone)/Button", 30);
		Tap("Evolve/EvolveButton", 300);
		Assert.Equal(8u, given.unit_id);
		Tap("UnitScene_Popup(Clone)/EvolveAnimation", 40);
		Tap("HiroPrompt_Popup(Clone)", 60);
		// the evolve stage ended; with bit 32 the stage read next is the gacha's
		Assert.Equal(TutorialService.TUTORIALSTEP.GACHA, tutorial.CurrentTutorialStep);

		GameRun.PlayAgain(600, Play, "330:HUD/BottomHUD/Build", "400:Gacha_Popup(Clone)/Premium", "420:Confirmation/BuySingle");
		Assert.False(Service.Get<TutorialService>().TutorialComplete);
		UICamera.currentTouch.pos = new Vector2(0, 500);
		EngineHost.Send("GachaAnimationPremiumPopup(Clone)", "OnPress", true);
		UICamera.currentTouch.pos = new Vector2(0, 150);
		EngineHost.Send("GachaAnimationPremiumPopup(Clone)", "OnPress", false);
		EngineHost.RunFrames(280);
		EngineHost.Send("GachaAnimationPremiumPopup(Clone)", "OnPress", false);
		EngineHost.RunFrames(20);
		Tap("UnitDetailDisplay(Clone)/Close", 30);
		Assert.Equal(33u, GameUtility.GetGamePlayer().tutorialGachaUnitID);
		Assert.True(Service.Get<TutorialService>().TutorialComplete);
		// the next start: the content download the title asks for, then the hub
		GameRun.PlayAgain(480, "100:General_Popup(Clone)/Button1", "300:playButton");
		Assert.True(Active("HUD/BottomHUD/Build"));
		Assert.False(Active("HUD/BottomHUD/Build/TutorialNotice"));
	}

	// job 4: the gacha stage's guide (GachaTutorial): on the gacha screen Social and the confirmation's close off, the
	// HUD's gems 5 up until the single draw; on the drawn unit's detail its guide's tap hides the dialogue
	[Fact]
	public void GachaStageGuideLeavesOnlyTheSingleDraw()
	{
		GameRun.NewPlayer((p) =>
		{
			p.tutorialStep = 46;
			p.UNIT_MANAGEMENT_TUTORIAL = (int)TutorialService.TUTORIALSTEP.EVOLVE_COMPLETE;
			p.GetParentZone(2400).reached_forked_nodes = "24000101,24000201;24000202,24000401;";
		});
		GameRun.PlayAgain(400, Play, "330:HUD/BottomHUD/Build");
		Assert.Equal("GACHA_GIVEN", GameHost.Find("HiroPrompt_Popup(Clone)/Dialogue/Text").GetComponent<UILabel>().text);
		Assert.False(GameHost.Find("Gacha_Popup(Clone)/Social").collider.enabled);
		Tap("Gacha_Popup(Clone)/Premium");
		Assert.False(GameHost.Find("Confirmation/Close").collider.enabled);
		UILabel gems = GameHost.Find("HUD/TopHUD/Diamond/DiamondCurrentLabel").GetComponent<UILabel>();
		Assert.Equal((GameUtility.GetGamePlayer().premium_currency + 5).ToString(), gems.text);
		Tap("Confirmation/BuySingle", 180);
		Assert.Equal(GameUtility.GetGamePlayer().premium_currency.ToString(), gems.text);
		UICamera.currentTouch.pos = new Vector2(0, 500);
		EngineHost.Send("GachaAnimationPremiumPopup(Clone)", "OnPress", true);
		UICamera.currentTouch.pos = new Vector2(0, 150);
		EngineHost.Send("GachaAnimationPremiumPopup(Clone)", "OnPress", false);
		EngineHost.RunFrames(280);
		EngineHost.Send("GachaAnimationPremiumPopup(Clone)", "OnPress", false);
		EngineHost.RunFrames(20);
		Assert.True(Active("HiroPrompt_Popup(Clone)/Dialogue"));
		Tap("UnitDetailDisplay(Clone)/Tutorial");
		Assert.False(Active("HiroPrompt_Popup(Clone)/Dialogue"));
	}
}
