/*
 * Runs the battle turn through queued transition and update functions. A swap callback or combo
 * check decides whether matched tiles burst or the enemy attack comes next. After a match, the
 * attack phase runs: it computes predicted damage, launches the card attacks, polls until the
 * animations and explosions end, then heals and resets before TransitionCheckWin. When the player
 * survives, the turn-start chain runs start-of-turn effects, heal-over-time, then proc effects,
 * re-enables the board and saves the tile states. QuitScene ends the battle once, guarded by
 * isQuitSceneCalled, and records analytics, battle results, tutorial progress and retry flags.
 * Shared state includes gemArray, attackingCards, combosAchieved, turnsTaken and Time.timeScale.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using EvbeDor;
using Holoville.HOTween;
using UnityExtensions;
using UnityEngine;

public partial class PuzzleMain : MonoBehaviour {

	/// <summary>
	/// With matches, every tile of every group is queued to burst and registered with the battle
	/// manager. Without matches, only the enemy-attack transition is queued and no burst coroutine
	/// starts. SetGemState(false) and the turnsTaken increment run in both cases, so turnsTaken
	/// counts every call, matched or not.
	/// </summary>
	public void DoComboCheck()
	{
		List<MatchClass> matches = FindMatch(gemArray);
		
		if (matches.Count > 0) {
			// Resets the hold count that UpdatePreAttackAnim checks, so it starts from zero for
			// this burst.
			_animHoldCount = 0;
			// Special gems are generated from the full match list before the tiles are tagged as
			// Match bursts and queued.
			GenerateSpecialGems(matches);
			SetMatchListBurstType(matches,Tile.BurstType.Match);
			
			foreach (MatchClass match in matches) {
				foreach (GameObject tile in match.tileList) {
					AddToBurstingGems(tile);
				}
				battleManager.RegisterMatch(match.tileList);
				// Counts once per match group, not per tile. Two separate lines of three from one
				// swap add 2 to combosAchieved, to combosThisTurn and to the achievement tracker.
				_comboCounter.IncrementCounter();
				combosAchieved++;
				BattleAchievementTracker.Instance.ComboCount = combosAchieved;
				combosThisTurn++;
			}
			
			// Charged once per call that found matches, however many groups there were.
			player.ChargeSkills();
			
			StartCoroutine(WaitForBurstingToFinish());
			
		} else {
			AddFunctionToTransitionFunctionList(TransitionEnemyAttack);
		}
		
		SetGemState(false);
		turnsTaken++;
		
		// The popup is hidden only when the tutorial has a sequence.
		if(tutorialController && tutorialController.IsTutorialHasSequence())
			tutorialController.HideTutorialPopup();
	}
	

	/// <summary>
	/// The tween's parms must be an object[] holding the two grid objects at index 0 and 1. Both
	/// tiles leave transition before the swap, and highlights are refreshed only when
	/// multiMovesEnabled is set, or when matching is off and dual power gem matching is disabled.
	/// </summary>
	private void OnCompleteSwapAnimation(global::Holoville.HOTween.TweenEvent data)
	{
		
		if(data.parms != null) {
			GameObject gridA = (GameObject)((object[])data.parms)[0];
			GameObject gridB = (GameObject)((object[])data.parms)[1];
			
			Tile tileA = gridA.GetComponent<Tile>();
			Tile tileB = gridB.GetComponent<Tile>();
			
			tileA.InTransition = false;
			tileB.InTransition = false;
		
			DoSwapTile(gridA, gridB);
	
		
			if (multiMovesEnabled || (!_enableMatching && _disableDualPowerGemMatching)) {
				HighlightMatches();
			}
		}
		
	}
	
	
	/// <summary>
	/// Works in two passes. It first deselects every non-empty tile, then selects every tile in any
	/// current match, so highlights from an earlier board layout do not remain.
	/// </summary>
	private void HighlightMatches()
	{
		GameObject gem;
		
		foreach (GameObject g in gemArray) {
			gem = g;
			Tile tile = gem.GetComponent<Tile>();
			if (tile && tile.Type!=Tile.TileType.kEmpty) {
				tile.SetAsSelected(false);
			}
		}
		
		List<MatchClass> matches = FindMatch(gemArray);
		
		if (matches.Count>0) {
			foreach (MatchClass match in matches) {
				foreach (GameObject tileObj in match.tileList) {
					Tile tile = tileObj.GetComponent<Tile>();
					if (tile && tile.Type!=Tile.TileType.kEmpty) {
						tile.SetAsSelected(true);
					}
				}
			}
		}
	}
	
	
	/// <summary>
	/// Tween completion callback that takes the PuzzleDelegate carried as the first parms element
	/// and defers it to the transition list.
	/// </summary>
	private void OnCompleteTweenAddToUpdateFunction(global::Holoville.HOTween.TweenEvent data)
	{
		
		if(data.parms != null) {
			AddFunctionToTransitionFunctionList((PuzzleDelegate)((object[])data.parms)[0]);
		}
	}
	
	
	/// <summary>
	/// Collects every board object whose tile power is either bomb-child kind, skipping null slots.
	/// The list is empty when there are none.
	/// </summary>
	List<GameObject> FindBombChild()
	{
		List<GameObject> listBombChild  = new List<GameObject>();
		GameObject gem;
		
		foreach (GameObject g in gemArray) {
			gem = g;
			
			if (gem != null) {
				if(gem.GetComponent<Tile>().Power == Tile.TilePower.kBombChild 
				|| gem.GetComponent<Tile>().Power == Tile.TilePower.kBombChildBigger){
					listBombChild.Add(gem);
				}
			}
		}
		return listBombChild;
	}

	/// <summary>
	/// UpdateAPMultipliers queues TransitionAttackAnim itself after its delays, so this transition
	/// only starts that chain.
	/// </summary>
	private void TransitionPreAttackAnim() {
		characterMeshController.TriggerHappySmall();
		StartCoroutine(UpdateAPMultipliers());
	}

	private void UpdatePreAttackAnim() {
		if (_animHoldCount > 0) {
			return;
		}
	}
	
	/// <summary>
	/// AOE cards predict damage against every live, active enemy and attack the whole wave. Other
	/// cards pick one target and hit it with Primary plus Secondary AP. The predicted damage lets
	/// WillBeDead foresee deaths before the animations land; GetNextProbablyAliveTarget and the
	/// allEnemiesWillDie check both rely on it.
	/// </summary>
	private void TransitionAttackAnim() {
		
		// Single-target cards are staggered. The first attack uses counter 0, the second 0.125 and
		// the third 0.25, each passed along with the 0.25 start value.
		float cardPosStart = 0.25f;
		float cardPosCounter = 0.0f;
		float cardPosExtra = 0.125f;
		
		attackingCards.Clear();
		
		// Clears last turn's predicted damage, so WillBeDead reflects only this turn's attacks.
		foreach (EnemyController target in waveManager.CurrentWave)
			target.ResetTestDamage();
		
        foreach (PlayerCard pc in battleManager.PlayerCardsList)
        {
			if (pc.IsAttackingAll)
            {
                
                foreach (EnemyController enemyController in waveManager.CurrentWave)
                {
                    if (enemyController == null) continue;
                    if (!enemyController.gameObject.activeInHierarchy) continue;
                    if (!enemyController.IsAlive()) continue;

					if(pc.PrimaryAP > 0) {
					
						// Each status effect may rewrite the damage in turn, and one effect's
						// output feeds the next, so component order matters.
						StatusEffectBase[] components = pc.gameObject.GetComponents<StatusEffectBase>();
						int power = pc.PrimaryAP;
					
						foreach(StatusEffectBase component in components) {
						power = component.PreProcessOutGoingDamage(power);
						}
						
                    enemyController.TestDamage(power, pc.Type);
					}
                }
				
				// An AOE card counts as attacking only with positive primary AP. The continue
				// skips the single-target branch either way.
				if (pc.PrimaryAP > 0) {
					
	                pc.AttackAOE(pc.PrimaryAP, waveManager.CurrentWave, _AOEPoint.transform);
	                attackingCards.Add(pc.gameObject);
				}
                continue;
            }
			else
			{
                //single target attacks.
                GameObject target = GetNextProbablyAliveTarget();
                
                if (target!=null) {
					// For example, PrimaryAP 30 plus SecondaryAP 10 gives 40 before the status
					// effects adjust it.
					int normalAttack = pc.PrimaryAP + pc.SecondaryAP;
				
					if (normalAttack > 0) {
				
						StatusEffectBase[] components = pc.gameObject.GetComponents<StatusEffectBase>();
				
						foreach(StatusEffectBase component in components) {
							int preProcessDamageCalc = normalAttack;
							normalAttack = component.PreProcessOutGoingDamage(normalAttack);
							
							// The label animates only when an effect actually changed the value.
							if(preProcessDamageCalc != normalAttack)
							{
								pc._primaryAPLabel.SetValueWithJump = normalAttack;
							}
						}
				
						EnemyController enemyController = target.GetComponent<EnemyController>();
						// cardPosCounter advances only for cards that really attack, so the
						// stagger has no gaps.
						if (enemyController != null && enemyController.IsAlive()) {
							enemyController.TestDamage(normalAttack, pc.Type);
							
							pc.AttackNormal(normalAttack, target, cardPosStart, cardPosCounter, Tile.TileType.kEmpty);
							attackingCards.Add(pc.gameObject);

							cardPosCounter += cardPosExtra;
                    
						}
					}
                }
			}
		}

        // Starts true and is AND-ed for each enemy. One reviving or surviving enemy makes it
        // false, and an empty wave leaves it true.
        this.allEnemiesWillDie = true;

        //Check if all enemies will die
        foreach (EnemyController target in waveManager.CurrentWave)
        {
            bool enemyWillDie = false;

			if(target.WillRevive()){
				//kick out if enemy will revive
			} else if (target.IsDead() || target.WillBeDead())
            {
                enemyWillDie = true;
            }

            this.allEnemiesWillDie = this.allEnemiesWillDie && enemyWillDie;
        }

		// UpdateAttackAnim is polled from here until every attack and explosion has finished.
		AddFunctionToUpdateFunctionList(UpdateAttackAnim);
	}
	
	/// <summary>
	/// Spawns the first AOE particle prefab under the AOE point, damages every enemy in the current
	/// wave with hpPerTile as kPurple, then lets UpdateNuke wait for the effect.
	/// </summary>
	public void TransitionNuke() {
	
		int hpPerTile = 9999999;
    	cheatParticleFX =
	    	(GameObject)UnityEngine.Object.Instantiate(BattlePrefabsManager.Instance._particleAOEAttack[0], 
				                                       Vector3.zero, Quaternion.identity);

	    cheatParticleFX.transform.parent = _AOEPoint.transform;
	    cheatParticleFX.transform.localPosition = Vector3.zero;
	    cheatParticleFX.transform.localScale = Vector3.one;
	    
		foreach (EnemyController enemyController in waveManager.CurrentWave)  
		{
			enemyController.ReceiveDamage(new Damage(hpPerTile , false 
                , Tile.TileType.kPurple));
    	}

		AddFunctionToUpdateFunctionList(UpdateNuke);
	}
	
	/// <summary>
	/// Unity's overloaded null check is also true for a destroyed object. The function therefore
	/// keeps returning until cheatParticleFX is destroyed, then removes itself and queues
	/// TransitionCheckWin.
	/// </summary>
	private void UpdateNuke()
	{
		if (this.cheatParticleFX != null)  
		{
            return;
		}
		
		RemoveFunctionFromUpdateFunctionList(UpdateNuke);
		AddFunctionToTransitionFunctionList(TransitionCheckWin);
	}
	
	
	private GameObject GetTargetWithOffset(int offset)
	{
		GameObject target = null;
        target = _targetManager.GetTargetWithOffset(offset);
        return target;
	}
	
	
	/// <summary>
	/// Checks in order: the current target if it is not predicted dead, then target-manager offsets
	/// 1 to TargetCount-1, then the first wave enemy that is alive and not predicted dead. If none
	/// qualifies, the last object examined is returned, so callers check IsAlive themselves.
	/// </summary>
	public GameObject GetNextProbablyAliveTarget()
	{
		GameObject target = GetTarget();
		
		if (target != null)
			if (!target.GetComponent<EnemyController>().WillBeDead())
				return target;
		
		//get actual target, then get next one
		for(int i = 1; i < _targetManager.TargetCount; ++i){
			target = _targetManager.GetTargetWithOffset(i);
			if (!target.GetComponent<EnemyController>().WillBeDead())
					return target;
		}
		
		foreach (EnemyController target1 in waveManager.CurrentWave)
        {
            target = target1.gameObject;
            if (!target1.WillBeDead() && target1.IsAlive())
                return target;
        }
		
		return target;
	}
	
	
	/// <summary>
	/// Returns each frame while any attacking card still animates or enemy explosions continue.
	/// Heal is applied before the reset for the next turn, and only then is TransitionCheckWin
	/// queued.
	/// </summary>
	private void UpdateAttackAnim()
	{
		foreach (GameObject card in attackingCards)
		{
			PlayerCard pc = card.GetComponent<PlayerCard>();
			
			if (pc && pc.IsAttacking()) {
				return;
			}
		}
		if (psManager && !psManager.IsEnemyExplosionsDone()) {
			return;
		}

		battleManager.ApplyHeal();

		battleManager.ResetForNextTurn();
		RemoveFunctionFromUpdateFunctionList(UpdateAttackAnim);

		AddFunctionToTransitionFunctionList(TransitionCheckWin);
	}
	
	/// <summary>
	/// When a skill has killed every enemy, the turn finishes through UpdateAttackAnim (heal,
	/// reset, win check). Otherwise only the dead enemies are cleared.
	/// </summary>
	public void ClearDeadAfterSkillCast() {
		if(waveManager.AreAllEnemiesDead()) {
			AddFunctionToUpdateFunctionList(UpdateAttackAnim);
		} else {
			ClearDeadEnemies();
		}
	}
	
	/// <summary>
	/// Waits 0.25 s, and if the combo multiplier exceeds 1, boosts AP and waits another 0.25 s. The
	/// attack is queued after 0.25 s without a bonus and after 0.5 s with one. These waits use
	/// scaled time, so a pause holds them.
	/// </summary>
	private IEnumerator UpdateAPMultipliers() {
		yield return new WaitForSeconds(0.25f);

		if (battleManager.GetComboMultiplier() > 1.0f) {
			battleManager.UpdateAPDueToComboCount();
			yield return new WaitForSeconds(0.25f);
		}
		
		AddFunctionToTransitionFunctionList(TransitionAttackAnim);
	}
	
	private void TransitionPlayerSkill() {
	}
	
	private void UpdatePlayerSkill() {
		if (_skillManager.CurrentState != SkillManager.SkillState.End) {
	        return;
	    }
	}

    /// <summary>
    /// Casts a zero-length 2D ray at the mouse point converted through gemCamera. The result is the
    /// collider object under it, or null when nothing is hit.
    /// </summary>
    public GameObject GetObjectUnderTouch()
    {
        GameObject selectedObject = null;
        var hit2D = Physics2D.Raycast(gemCamera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
        if (hit2D.transform != null)
        {
            selectedObject = hit2D.transform.gameObject;
        }

        return selectedObject;
    }

    /// <summary>
    /// Walks the first array index at the tile's _y, so gemArray is indexed [x, y]. Non-empty tiles
    /// burst and are registered with the false flag, which the combo path does not pass, and no
    /// combo is counted.
    /// </summary>
    public void DestroyRow(Tile affectedTile)
    {
        List<GameObject> gems = new List<GameObject>();
        for (int j = 0; j <= gemArray.GetUpperBound(0); j++)
        {
            GameObject tileObj = gemArray[j, affectedTile._y];
            if (tileObj.GetComponent<Tile>()._tileType != Tile.TileType.kEmpty)
            {
                AddToBurstingGems(tileObj);
                gems.Add(tileObj);
            }
        }
        battleManager.RegisterMatch(gems, false);
        StartCoroutine(WaitForBurstingToFinish());
    }

    /// <summary>
    /// Same as DestroyRow, but walks the second index at the tile's _x.
    /// </summary>
    public void DestroyColumn(Tile affectedTile)
    {
        List<GameObject> gems = new List<GameObject>();
        for (int j = 0; j <= gemArray.GetUpperBound(1); j++)
        {
            GameObject tileObj = gemArray[affectedTile._x, j];
            if (tileObj.GetComponent<Tile>()._tileType != Tile.TileType.kEmpty)
            {
                AddToBurstingGems(tileObj);
                gems.Add(tileObj);
            }
        }
        battleManager.RegisterMatch(gems, false);
        StartCoroutine(WaitForBurstingToFinish());
    }
	
	/// <summary>
	/// Ignored while the tutorial disables the HUD. While the menu is open, time scale 0 freezes
	/// scaled-time waits, and the blocker and gem state follow the menu.
	/// </summary>
	public void ToggleIGM()
	{
		if(tutorialController && tutorialController.disableHud) return;
		bool isEnabled = !_inGameMenu.activeSelf;
		
		_inGameMenu.SetActive(isEnabled);
		
		if(isEnabled)
		{
			Time.timeScale = 0.0f;
		}
		else
		{
			Time.timeScale = 1.0f;
		}
		
		PuzzleBlocker.Instance.SetBlockerActive(isEnabled);

		SetGemState(!isEnabled);
	}
	
	private void OnAndroidBackButton()
	{
		ToggleIGM();
	}
	
	/// <summary>
	/// Toggles only the popup and blocker; the time scale and gem state are left as they are.
	/// </summary>
	public void ToggleReshufflePopup()
	{
		bool isEnabled = !_reshufflePopup.activeSelf;
		_reshufflePopup.SetActive(isEnabled);
		
		PuzzleBlocker.Instance.SetBlockerActive(isEnabled);
	}
	
	public void ToggleHeroSkillBlockerPopup()
	{
		ToggleHeroSkillBlockerPopup(null, null);
	}
	
	/// <summary>
	/// While the popup is open, the parameterless overload is subscribed to the back button, so
	/// back closes it. Closing that way writes null into both labels.
	/// </summary>
	public void ToggleHeroSkillBlockerPopup(string header, string description)
	{
		bool isEnabled = !_heroSkillBlockerPopup.activeSelf;
		_heroSkillBlockerPopup.SetActive(isEnabled);
		
		//header 
		_heroSkillBlockerDesc1.text = header;
		_heroSkillBlockerDesc2.text = description;
		
		if(isEnabled)
		{
			ADUtilServiceManager.onAndroidBackClicked += ToggleHeroSkillBlockerPopup;
		}
		else
		{
			ADUtilServiceManager.onAndroidBackClicked -= ToggleHeroSkillBlockerPopup;
		}
		
		PuzzleBlocker.Instance.SetBlockerActive(isEnabled);
		SetGemState(!isEnabled);
		
		if(_heroSkillBlockerPopup.GetComponentInChildren<GeneralPopupOrganizer>())
			_heroSkillBlockerPopup.GetComponentInChildren<GeneralPopupOrganizer>().Organize();
	}
	
	/// <summary>
	/// Unpauses and detaches the back handler while the confirmation dialog is up. OK quits as a
	/// loss. Cancel closes the dialog, and the coroutine then restores the back handler and the
	/// pause.
	/// </summary>
	private void QuitScene(GameObject objectClicked)
	{
		Time.timeScale = 1.0f;
		ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
		
		PopupService popupService = Service.Get<PopupService>();
		string ok     = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
		popupService.ShowGeneralPopup(Text.Get("POPUP_BATTLE_QUIT_CONFIRMATION_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("POPUP_BATTLE_QUIT_CONFIRMATION_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, ok, new GalnovoAction((System.Object[] action) =>
		{
			Service.Get<PopupService>().CloseTopestPopup();
			QuitScene(false);
		}), Text.Get("BUTTON_CANCEL", TextSubjectVerbAgreement.SINGULAR), new GalnovoAction( (System.Object[] action) =>
      	{
			Service.Get<PopupService>().CloseTopestPopup();
			
			StartCoroutine(AddBackFunctionalityEndOfFrame());
	  	})
		);
	}
	
	/// <summary>
	/// Subscribes the back handler and sets time scale 0 only after the current frame ends.
	/// </summary>
	private IEnumerator AddBackFunctionalityEndOfFrame()
	{
		yield return new WaitForEndOfFrame();
		ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
		Time.timeScale = 0.0f;
	}
	 
	public void QuitSceneLose() {
		QuitScene(false);
	}
	
	/// <summary>
	/// A second call returns at once. Before the result handling it stops waiting for moves,
	/// records HP ratio, marks battleData finished, unbinds back and stops all HOTween tweens.
	/// </summary>
	public void QuitScene(bool didWon = true) {
		if(isQuitSceneCalled) return;
		
		RemoveFunctionFromUpdateFunctionList(UpdatePuzzleWaitForMove);
		
		BattleAchievementTracker.Instance.HPRatioOnEnd = player.GetHPPercentage();
		
		isQuitSceneCalled = true;
		
		if(battleData!=null) {
			battleData.finished = true;
		}
		
		UnBindBack();
		
		if(GameUtility.GetGamePlayer() != null && GameUtility.GetGamePlayer().tutorialStep == (int)TutorialService.TUTORIALSTEP.PUZZLE_INTERACTION)
		{
			AnalyticsManager.firstSwapTracked = false;
			AnalyticsManager.trackFirstTimeUserQuestExperience(13, "tutorial_mission_succeed");
		}
		
		HOTween.Kill();
		
		if (battleData!=null) {
				
			AnalyticsManager.trackPlayTime(QuestStatus.isEvent, battleData.GetLevelStats(), didWon, playTimer);
			
			if (!didWon) {
				MLevelStats levelStats = battleData.GetLevelStats();
				List<Unit> squad = GameUtility.GetGamePlayer().GetSelectedFormation();
				// Progress is curr_wave / MaxBattleWaveCount as floats, so wave 2 of 5 reports
				// 0.4. The first squad member's unit_id is read, so the formation must not be
				// empty.
				AnalyticsManager.trackMissionFailed(QuestStatus.isEvent, levelStats, squad[0].unit_id, (float)battleData.curr_wave/(float)levelStats.MaxBattleWaveCount, false, 0u);
			}
			
			// Event battles pass the result to EventCompleted, and only a loss changes scene here.
			if (QuestStatus.isEvent) {
				battleData.EventCompleted(didWon);
				
				if(!didWon) {
					//Close the IGM popup & force it's disable state
					if(_inGameMenu.activeSelf)
						_inGameMenu.SetActive(false);
					
					Service.Get<SceneService>().EnterQuestScene();
				}
			} else {
                bool passedTutorial = false;
                if (didWon) {
                    if (GameUtility.GetGamePlayer().tutorialStep == (int)TutorialService.TUTORIALSTEP.PUZZLE_INTERACTION) {
						GameUtility.GetGamePlayer().tutorialStep = (int)TutorialService.TUTORIALSTEP.SQUADSETUP;
                        passedTutorial = true;
                        battleData.TutorialBattleCompleted(combosAchieved, turnsTaken);
                        GameUtility.GetGamePlayer().IsDirty = true;

                        this.StartTask(postPuzzlePrologueFlow());
                    } else {
                        if (tutorialController) {
							// The tutorial step is combined as bit flags. Step 0b0101 OR node
							// 0b0010 gives 0b0111.
							GameUtility.GetGamePlayer().tutorialStep |= (int)tutorialController.currentNode;
							GameUtility.GetGamePlayer().IsDirty = true;
						}
                        
                        battleData.BattleCompleted(combosAchieved, turnsTaken);
                    }
                } else {
                    battleData.BattleDefeated();
					
					//Close the IGM popup & force it's disable state
					if(_inGameMenu.activeSelf)
						_inGameMenu.SetActive(false);
					
					Service.Get<SceneService>().EnterQuestScene();
                }
				
				GameUtility.GetGamePlayer().IsDirty = true;
			}
			
		}
		else {
			// Without battleData only tutorial progress is handled, and the game state is posted
			// at once.
			if(GameUtility.GetGamePlayer() != null && GameUtility.GetGamePlayer().tutorialStep == (int)TutorialService.TUTORIALSTEP.PUZZLE_INTERACTION)
			{
				GameUtility.GetGamePlayer().tutorialStep = (int)TutorialService.TUTORIALSTEP.SQUADSETUP;
				
				GameUtility.GetGamePlayer().IsDirty = true;
                GameUtility.GetGameStateManager().PostGameStateOnS3();
				
				//trigger the tutorial akihabara prologue
				this.StartTask(postPuzzlePrologueFlow());
			}
			//since we're in tutorial. We will make sure that we've got the unit already, leading to be the tutorialStep is>0
			//Therefore, we will need to update the tutorialstep manually here
			else if(tutorialController && GameUtility.GetGamePlayer() != null)
			{
				GameUtility.GetGamePlayer().tutorialStep |= (int)tutorialController.currentNode;
				GameUtility.GetGamePlayer().IsDirty = true;
				GameUtility.GetGameStateManager().PostGameStateOnS3();
				
				Service.Get<SceneService>().EnterQuestScene();
			}
		}
        // Stops whichever battle track is playing before the victory music starts.
        if(battleData != null && battleData.GetLevelStats() != null)
        {
            if (Service.Get<SoundService>().isMusicPlaying(battleData.GetLevelStats().GetBossBattleSound()))
            {
                Service.Get<SoundService>().Stop(battleData.GetLevelStats().GetBossBattleSound());
            }
            if (Service.Get<SoundService>().isMusicPlaying(battleData.GetLevelStats().GetNormalBattleSound()))
            {
                Service.Get<SoundService>().Stop(battleData.GetLevelStats().GetNormalBattleSound());
            }
        }

        _skillManager.closeSkillComfirmationPopup();
		if(didWon)
			Service.Get<SoundService>().Play("BGM_VICTORY");
		
		
		
		//TUTORIAL STEP RETRY 
		if(!didWon && player.GetCurrentHP() <= 0)
		{
			if(Service.Get<TutorialService>().CurrentTutorialStep == TutorialService.TUTORIALSTEP.SQUADSETUP)
			{
				Service.Get<TutorialService>().m_forceSquadTutorial = true;
				
				Service.Get<TutorialService>().m_forceLevelTutorial = false;
				Service.Get<TutorialService>().m_forceEvolveTutorial = false;
				Service.Get<TutorialService>().m_forceGachaTutorial = false;
				Service.Get<TutorialService>().m_showPlayerLevelUpHintPopup = false;
			}
			else if(Service.Get<TutorialService>().CurrentTutorialStep == TutorialService.TUTORIALSTEP.LEVELUP)
			{
				Service.Get<TutorialService>().m_forceLevelTutorial = true;
				
				Service.Get<TutorialService>().m_forceSquadTutorial = false;
				Service.Get<TutorialService>().m_forceEvolveTutorial = false;
				Service.Get<TutorialService>().m_forceGachaTutorial = false;
				Service.Get<TutorialService>().m_showPlayerLevelUpHintPopup = false;
			}
			else if(Service.Get<TutorialService>().CurrentTutorialStep == TutorialService.TUTORIALSTEP.EVOLVE)
			{
				Service.Get<TutorialService>().m_forceEvolveTutorial = true;
				
				Service.Get<TutorialService>().m_forceSquadTutorial = false;
				Service.Get<TutorialService>().m_forceLevelTutorial = false;
				Service.Get<TutorialService>().m_forceGachaTutorial = false;
				Service.Get<TutorialService>().m_showPlayerLevelUpHintPopup = false;
			}
			else if(!Service.Get<TutorialService>().HasCompleteGachaTutorial())
			{
				Service.Get<TutorialService>().m_forceGachaTutorial = true;
				
				Service.Get<TutorialService>().m_forceLevelTutorial = false;
				Service.Get<TutorialService>().m_forceSquadTutorial = false;
				Service.Get<TutorialService>().m_forceEvolveTutorial = false;
				Service.Get<TutorialService>().m_showPlayerLevelUpHintPopup = false;
			}
			else
			{
				//player Level hint popup
				Service.Get<TutorialService>().m_forceLevelTutorial = false;
				Service.Get<TutorialService>().m_forceSquadTutorial = false;
				Service.Get<TutorialService>().m_forceEvolveTutorial = false;
				Service.Get<TutorialService>().m_forceGachaTutorial = false;
				Service.Get<TutorialService>().m_showPlayerLevelUpHintPopup = true;
			}
				
		}
		else
		{
			Service.Get<TutorialService>().m_forceLevelTutorial = false;
			Service.Get<TutorialService>().m_forceSquadTutorial = false;
			Service.Get<TutorialService>().m_forceEvolveTutorial = false;
			Service.Get<TutorialService>().m_forceGachaTutorial = false;
			Service.Get<TutorialService>().m_showPlayerLevelUpHintPopup = false;
		}
	}
	
	/// <summary>
	/// With HP at or below zero, the board is blocked, the combo interrupted, the event mission id
	/// cleared, and the retry popup shown and state saved. Otherwise start-of-turn effects run for
	/// each card and then for this object, and the heal-over-time step is queued.
	/// </summary>
	public void TransitionCheckLoseState() {
		//Check player hp to see if dead
		if (player && player.GetCurrentHP() <= 0) {
			FizzleMatches();
			player.UpdateCounters();
			PuzzleBlocker.Instance.SetBlockerActive(true, false);
			SetGemState(false);
			interruptCombo = true;
			
			if (GameUtility.GetGamePlayer() != null) {
				//Set data when retry popup is closed
				if(GameUtility.GetGamePlayer().event_mission_id == 0 && battleData!=null) {
					battleData.finished = true;
				}
				GameUtility.GetGamePlayer().event_mission_id = 0;
				GameUtility.GetGamePlayer().IsDirty = true;
			}
			
			// The back button is unbound and the retry and save run only when a retry popup is
			// assigned.
			if(_retryPopup != null) {
				UnBindBack();
				this.StartTask(ShowRetry());
				DoSaveState();
			}
		} else {
			//Else update status effect on player
			List<PlayerCard> playerCards = battleManager.PlayerCardsList;
			
			foreach(PlayerCard card in playerCards)
			{
				//launch the effect when start
				StatusEffectBase[] components = card.GetComponents<StatusEffectBase>();
		
				foreach(StatusEffectBase component in components)
				{
					component.OnStartOfTurn();
				}
			}
			
			//my squad status effect
			StatusEffectBase[] effectcomponents = GetComponents<StatusEffectBase>();
		
			foreach(StatusEffectBase component in effectcomponents)
			{
				component.OnStartOfTurn();
			}
		
			AddFunctionToTransitionFunctionList(TransitionHealOverTimeUpdate);

			// When every enemy is dead the hint timer stops. Otherwise, when no potential match
			// exists, the board is reset.
			if (_puzzleHint != null && _puzzleHint.enabled)
			{
				_puzzleHint.FindPotentialMatchGroups();
				if (waveManager.AreAllEnemiesDead())
				{
					_puzzleHint.TimerEnabled = false;
				}
				else if (!_puzzleHint.DoMatchesExist())
				{
					ResetBoard(true);
				}
			}
		}
	}
	
	private void TransitionVictory() {
        _skillManager.closeSkillComfirmationPopup();
		// QuitScene(true) runs 0.75 s after this call.
		StartCoroutine(DelayedQuitScene());
	}

    public IEnumerator DelayedQuitScene()
    {
		yield return new WaitForSeconds(0.75f);
	
		if(GameUtility.GetGamePlayer().tutorialStep == (int)TutorialService.TUTORIALSTEP.PUZZLE_INTERACTION)
		{
			QuitScene(true);
		}
		else
		{
	        QuitScene(true);
		}
    }
	
	/// <summary>
	/// Collects positive heal values from heal-over-time and talent-bonus effects on the player.
	/// Values 12, 0 and 5 give [12, 5], and the battle manager is called only when the list is
	/// non-empty.
	/// </summary>
	void TransitionHealOverTimeUpdate()
	{
		StatusEffectHealOverTime[] components = player.GetComponents<StatusEffectHealOverTime>();
		
		List<int> burstValues = new List<int>();
		foreach(StatusEffectHealOverTime component in components)
		{
			int healing = component.GetHealValue();
			if(healing > 0)
			{
				burstValues.Add(healing);
			}
		}
		
		//to update talent heal
		StatusEffectTalentBonus[] statusComponents = player.GetComponents<StatusEffectTalentBonus>();

		foreach(StatusEffectTalentBonus component in statusComponents)
		{
			int healing = component.GetHealValue();
			if(healing > 0)
			{
				burstValues.Add(healing);
			}
		}
		
		if(burstValues.Count>0) {
			battleManager.UpdateHealValue(burstValues);
		}
		
		AddFunctionToTransitionFunctionList(TransitionPlayerProcEffects);
	}
	
	/// <summary>
	/// Last step of the turn-start chain. The board is re-enabled only while the menu is closed, so
	/// an active pause is not undone. Waiting for a move begins, and the state is saved except
	/// during the puzzle-interaction tutorial step.
	/// </summary>
	private void TransitionPlayerProcEffects()
	{
		List<PlayerCard> playerCards = battleManager.PlayerCardsList;
		
		foreach(PlayerCard card in playerCards)
		{
			//launch the effect
			SkillBase[] components = card.GetComponents<SkillBase>();
			
			foreach(SkillBase component in components)
			{
				component.PlayProcEffects();
			}
		}
		
		player.UpdateCounters();
		UpdateCounters();
		
		if (!_inGameMenu.activeSelf) {
			SetGemState(true);
			PuzzleBlocker.Instance.SetBlockerActive(false);
		}
		
		if(tutorialController) {
			tutorialController.IncrementTutorialStep();
			tutorialController.ShowTutorialPopup();
		}
		
		AddFunctionToUpdateFunctionList(UpdatePuzzleWaitForMove);
		
		if( GameUtility.GetGamePlayer().tutorialStep != (int)TutorialService.TUTORIALSTEP.PUZZLE_INTERACTION )
		{
		DoSaveState();
		}
	}
	
	/// <summary>
	/// Saving runs as a coroutine, and onEnd is called only after it completes.
	/// </summary>
	public void DoSaveState(PuzzleDelegate onEnd = null)
	{
		StartCoroutine(SaveState(onEnd));
	}
	
	private IEnumerator SaveState(PuzzleDelegate onEnd)
	{
		battleManager.SavePlayerSkillState();
		
		if(battleData != null)
		{
			// The list is rebuilt from scratch in gemArray's enumeration order, with the last
			// index varying fastest and null slots or tile-less objects skipped.
			battleData.boardState.Clear();
			foreach(GameObject go in gemArray)
			{
				if(go)
				{
					Tile t = go.GetComponent<Tile>();
					if(t)
					{
						battleData.boardState.Add(t.GetState());
					}
				}
			}
		}
		
		yield return new WaitForEndOfFrame(); //wait 3 frames to allow Tiles to activate before operating on them
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		// Set after the frame waits. WaitForEndOfFrame ignores time scale, so the save completes
		// while paused.
		GameUtility.GetGamePlayer().IsDirty = true;
				
		yield return new WaitForEndOfFrame();
		
		if(onEnd!=null) {
			onEnd();
		}
	}
}
