/*
 * Runs the battle's puzzle side as a chain of transition and update steps that hand control to
 * each other through the transition and update function lists. A wave starts in
 * TransitionWaveStart and is brought on screen by ShowWaveInfo. Player swaps resolve in
 * OnCompleteSwapAnimationDoComboCheck into bursts, combos and skill charge. Enemy turns then go
 * through special skills one at a time, staggered normal attacks, and the polling of their
 * animations before the lose check. ResetBoard reshuffles a board with no possible moves, and the
 * Convert methods swap single tiles for new gems in gemArray.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using EvbeDor;
using UnityExtensions;

public partial class PuzzleMain : MonoBehaviour
{
    #region TransitionFunctions
    /// <summary>
    /// Runs every update until no living enemy in the current wave still expects more damage. It
    /// then removes itself and queues the enemy special-skill step, so enemy attacks never start
    /// while damage is still landing.
    /// </summary>
    private void   UpdateWaitForDots()
    {
        foreach( var enemy in waveManager.CurrentWave)
        {                    
            // Null entries and dead enemies are ignored, so a wave with no living enemies moves
            // straight on.
            if(enemy && enemy.IsAlive() && ( enemy.willReceiveMoreDamage))
            {
                return;
            }
        }
        // The step must remove itself before queuing the next one, or it would keep queuing the
        // transition on every later update.
        RemoveFunctionFromUpdateFunctionList(this.UpdateWaitForDots);
        AddFunctionToTransitionFunctionList(this.TransitionPopEnemySpecialSkills, false);
    }
    
    /// <summary>
    /// Each call starts only the first queued special skill and drops it from the queue; normal
    /// attacks start only once the special list is empty.
    /// </summary>
    public void  TransitionPopEnemySpecialSkills()
    {
        // When the player is already at zero HP, both skill lists are cleared, so no skill starts
        // and the normal-attack step runs with nothing to launch.
        if( player.GetCurrentHP() <= 0)
        {
            enemyAttackSpecialSkillList.Clear();
            enemyAttackNormalSkillList.Clear();
        }

        if( enemyAttackSpecialSkillList.Count > 0)
        {
            enemyAttackSpecialSkillList[0].StartSkill();
            enemyAttackSpecialSkillList.RemoveAt(0);    
        }
        else// okay, no special skill left, let's start normal attacking
        {
            UpdateEnemyNormalSkill();
        }
    }
    
    /// <summary>
    /// Starts each living enemy's normal skill on a stagger of half a second. Once the last attack
    /// has had time to begin, it hands over to UpdateEnemyAttackAnim.
    /// </summary>
    private void   UpdateEnemyNormalSkill()
    {
        bool          skillCreated = false;
        float         accDelay     = 0;                
        float         delayPerAttack= 0.5f;
                
        // Example: three live skills start at 0, 0.5 and 1.0 seconds, leaving accDelay at 1.5, so
        // the animation check is added after 2.0 seconds.
        foreach( var sk in enemyAttackNormalSkillList)
        {
            if( sk.Controller && sk.Controller.IsAlive())
            {                 
                StartCoroutine(StartSkillWithDelay(sk, accDelay));
                accDelay += delayPerAttack;
                skillCreated = true;
            }
        }
        // important, need to add to this so we know who is "attacking" later
        foreach( var enemy in waveManager.CurrentWave)
        {
            // Every living enemy is recorded as attacking, whether or not it had a normal skill
            // queued, because UpdateEnemyAttackAnim waits on this list.
            if( enemy && enemy.IsAlive())
            {
                attackingEnemies.Add(enemy);
            }
        }
        // With no skill started there is nothing to wait for, so the animation check is added at
        // once instead of after a delay.
        if( !skillCreated)
        {
            AddFunctionToUpdateFunctionList(this.UpdateEnemyAttackAnim);
        }
        else
        {
            StartCoroutine(DelayedAddFunctionToUpdateFunctionList(this.UpdateEnemyAttackAnim, accDelay + delayPerAttack));
        }    
    }
    
    /// <summary>
    /// Delays a single enemy skill so that attacks in UpdateEnemyNormalSkill play one after another
    /// rather than together.
    /// </summary>
    IEnumerator StartSkillWithDelay(SkillEnemyBase sk, float delay)
    {
        yield return new WaitForSeconds(delay);
        sk.StartSkill();
    }
    
    /// <summary>
    /// Polled every update; it returns while any recorded enemy is still attacking, then removes
    /// itself and queues the lose check half a second later.
    /// </summary>
    private void UpdateEnemyAttackAnim()
    {
        foreach( var enemy in attackingEnemies)
        {
            if( enemy.IsAttacking())
            {
                return;
            }            
        }
        RemoveFunctionFromUpdateFunctionList(this.UpdateEnemyAttackAnim);
        StartCoroutine(DelayedAddFunctionToTranstitionFunctionList(this.TransitionCheckLoseState, 0.5f));
    }
    #endregion

    /// <summary>
    /// Spawns the fly-trail particle that matches the gem's tile type, at the gem's position and
    /// with this component's rotation. The tile type's integer value indexes the prefab array, and
    /// the method returns null when that index is out of range, so callers must handle a null
    /// result.
    /// </summary>
    private GameObject AttachTail(GameObject gem) 
    {
        int index = (int)gem.GetComponent<Tile>()._tileType;
        if( index < 0 || index >= BattlePrefabsManager.Instance._particleFlyTrail.Length)
        {
            D.Log($"invalid index: {index}");
            return null;
        }
        var newObj = Instantiate( BattlePrefabsManager.Instance._particleFlyTrail[index], gem.transform.position,
                                transform.rotation) as GameObject;                   
        return newObj;
    }
    
	/// <summary>
	/// Replaces every movable, power-free gem with a new random gem that forms no ready match; a
	/// hard reset replaces every gem. Old and new gems are swapped with a scale animation. The
	/// reset counter only climbs through the retry when the new board still has no possible move,
	/// and reaching m_maxReset kills the player.
	/// </summary>
	public void ResetBoard(bool showPopup, bool hardReset = false)
	{
        // Without a gem factory no replacement gems can be made, so the call does nothing.
        if(null == this.gemFactory)
        {
            return;
        }

        // A hard reset restarts the failed-reshuffle count, so earlier failed attempts do not
        // count toward the limit.
        if (hardReset == true)
        {
            this.m_resetCount = 0;
        }

        // The counter is set back to zero only after a pass that leaves moves on the board. For
        // example, with m_maxReset of 3, two passes with no moves recurse to a third call, the
        // count reaches 3, and the player takes damage equal to their current HP before the lose
        // check is queued.
        if ((++this.m_resetCount) >= this.m_maxReset)
        {// it's destroying
            this.player.DealDamage(this.player.GetCurrentHP(), null);
            this.AddFunctionToTransitionFunctionList(this.TransitionCheckLoseState);
            this.ToggleReshufflePopup();
            return;
        }

        if (showPopup == true)
        {
            this.ToggleReshufflePopup();
        }

        GameObject[,] gems = this.BoardGems;
        List<GameObject> resetGems = new List<GameObject>();

        for (int i = 0; i <= gems.GetUpperBound(0); ++i)
        {
            for (int j = 0; j <= gems.GetUpperBound(1); ++j)
            {
                Tile tile = gems[i, j].GetComponent<Tile>();
                // Special gems (non-empty power) and non-movable tiles stay in place unless the
                // reset is hard.
                if (hardReset || (tile.IsMovableType() && tile.Power == Tile.TilePower.kEmpty))
                {
                    resetGems.Add(gems[i, j]);
                }
            }
        }

        // Generate new Gems and position them on top of their temporary counterparts
        List<GameObject> specialGems = new List<GameObject>();
        foreach (GameObject gem in resetGems)
        {
            var  originalGem = gem.GetComponent<Tile>();
            int  posX        = originalGem.X;
            int  posY        = originalGem.Y;

            // The factory is given the live gemArray so that the new gem is chosen not to form a
            // match with its neighbours. Each replacement is written into gemArray straight away,
            // so later replacements in this loop see it.
            Tile specialGem = this.gemFactory.InstantiateRandomGemNoCombo(GetGemPosition(posX, posY), posX, posY, this.gemArray);

            specialGems.Add(specialGem.gameObject);
            this.gemArray[posX, posY] = specialGem.gameObject;
        }

        // The hint checker decides whether the new board has any possible move; without an enabled
        // hint component the board is accepted as it is.
        if ((null != this._puzzleHint) && (this._puzzleHint.enabled))
        {
            this._puzzleHint.FindPotentialMatchGroups();
            if (false == this._puzzleHint.DoMatchesExist())
            {
                // No move exists: the old gems are destroyed at once without animation, while the
                // replacements stay in gemArray, and the reshuffle is retried without a popup.
                while (resetGems.Count > 0)
                {
                    GameObject gem = resetGems[resetGems.Count - 1];
                    resetGems.Remove(gem);
                    GameObject.Destroy(gem);
                }
                specialGems.Clear();
                this.ResetBoard(false);
                return;
            }

            // The hint timer stays off during the animation; onResetBoardAnimationEnd turns it
            // back on.
            this._puzzleHint.TimerEnabled = false;
        }


        if (resetGems.Count != specialGems.Count)
        {
            D.Warn($"Number of Gems to be reset and the number of generated replacement Gems are not equal");
        }

        //Play Animation
        for (int i = 0; i < resetGems.Count; ++i)
        {
            // Each pair gets a 1.2-second sequence of four 0.3-second steps: the old gem grows to
            // 1.25x and shrinks to 0.01x, then the new gem grows to 1.25x and settles back to its
            // own scale.
            Sequence seq = new Sequence();
            seq.Append(HOTween.To(resetGems[i].transform, 300 * 0.001f, new TweenParms().Prop("localScale", resetGems[i].transform.localScale * 1.25f)));
            seq.Append(HOTween.To(resetGems[i].transform, 300 * 0.001f, new TweenParms().Prop("localScale", resetGems[i].transform.localScale * 0.01f)));
            seq.Append(HOTween.To(specialGems[i].transform, 300 * 0.001f, new TweenParms().Prop("localScale", specialGems[i].transform.localScale * 1.25f)));
            seq.Append(HOTween.To(specialGems[i].transform, 300 * 0.001f, new TweenParms().Prop("localScale", specialGems[i].transform.localScale)));
            // The tween targets were computed from the new gem's full scale in the lines above, so
            // shrinking it to 0.01x only now gives it a starting size to grow from. For example,
            // with a scale of 1, the targets are 1.25 and 1 and the gem starts at 0.01.
            specialGems[i].transform.localScale = specialGems[i].transform.localScale * 0.01f;

            if (i == (resetGems.Count - 1))
            {
                // All sequences start in the same frame and last equally long, so only the last
                // one carries the end callback, which receives the whole list of old gems.
                seq.AppendCallback(onResetBoardAnimationEnd, resetGems);
            }
            seq.Play();
        }

        this.m_resetCount = 0;
    }


    /// <summary>
    /// Ends a reshuffle: it destroys the replaced gems passed as the first tween parameter,
    /// re-enables the hint timer, and toggles the reshuffle popup again.
    /// </summary>
    private void onResetBoardAnimationEnd(TweenEvent tweenEventParam)
    {
        List<GameObject> gems = (tweenEventParam.parms as  object[])[0] as List<GameObject>;
        while (gems.Count > 0)
        {
            var gem = gems[gems.Count - 1];
            gems.Remove(gem);
            Destroy(gem);
        }

        if ((null != this._puzzleHint) && (this._puzzleHint.enabled))
        {
            this._puzzleHint.TimerEnabled = true;
        }

        this.ToggleReshufflePopup();
    }
	
	/// <summary>
	/// Creates the crosshair once and reuses it after that. A null target leaves _enemyTarget
	/// unchanged and only makes sure the crosshair exists.
	/// </summary>
	private void SetTarget(GameObject target)
	{
		if(_crossHair == null)
		{
			_crossHair = Instantiate(_crossHairAsset, Vector3.zero, transform.rotation) as GameObject;
		}
		
		if(target)
		{
			_enemyTarget = target;
			_crossHair.transform.position = target.transform.position;
		}
	}
	
	/// <summary>
	/// Takes the target manager's next target first. Failing that, it takes the first living,
	/// active enemy in wave order, and returns null when there is none.
	/// </summary>
	private GameObject GetTarget()
	{
		GameObject t = null;
		t = _targetManager.GetNextTarget();
		if(t == null)
		{
		    foreach(var enemyController in waveManager.CurrentWave)
		    {
		        if(enemyController == null)
		        {
		            continue;
		        }
		        if(!enemyController.gameObject.activeInHierarchy)
		        {
		            continue;
		        }
		        if(enemyController.IsAlive())
		        {
		            t = enemyController.gameObject;
		            break;
		        }
		    }
		}
	    return t;
	
	}


	
    IEnumerator DelayedSoundPlay(float delay, AudioClip sfx)
    {
        yield return new WaitForSeconds(delay);
    }
    #region Convert Special Gems And Tile
	
	/// <summary>
	/// Converts the gem at a board cell to the given power. Hyper power also makes the tile type
	/// hyper. Encrypt power becomes an encrypt-type tile with no power and one lock, and any other
	/// power keeps the gem's current type.
	/// </summary>
	public void ConvertToSpecialGem(Tile.TilePower power, int indexX, int indexY)
	{
        Tile currentGem = this.gemArray[indexX, indexY].GetComponent<Tile>();
        Tile.TileType convertType = currentGem.Type;
        int lockCount = 0;

        if (power == Tile.TilePower.kHyper)
        {
            convertType = Tile.TileType.kHyper;
        }
        else if (power == Tile.TilePower.kEncrypt)
        {
            convertType = Tile.TileType.kEncrypt;
            power = Tile.TilePower.kEmpty;
            lockCount = 1;
        }

        this.ConvertTile(currentGem, convertType, power, lockCount);
    }


    /// <summary>
    /// Replaces a tile with a freshly made gem of the given type, power and lock count at the same
    /// cell. The new gem is placed at the old one's x and y with z forced to 0. It returns false,
    /// leaving the tile untouched, when the tile is null or there is no gem factory.
    /// </summary>
    public bool ConvertTile(Tile convertee, Tile.TileType tileType, Tile.TilePower powerType, int lockCount = 0)
    {
        if (null == convertee)
        {
            D.Warn("convertee is null.");
            return false;
        }

        if(null != GemFactory.instance)
        {
            var newObject = GemFactory.instance.InstantiateNewGem(new Vector3(convertee.transform.position.x, convertee.transform.position.y, 0), convertee.X, convertee.Y, tileType, powerType, lockCount);
            this.gemArray[convertee._x, convertee._y] = newObject.gameObject;
            GameObject.Destroy(convertee.gameObject);

            // The board has changed, so the hint is flagged for reset and will not point at the
            // old gem.
            if (null != this._puzzleHint)
            {
                this._puzzleHint.MResetHint = true;
            }
            return true;
        }
        return false;
    }


    //Convert only the selected tile
    public void ConvertSelectedTile(Tile.TileType tileType, Tile.TilePower powerType, int lockCount = 0)
    {
        if (null == this.selectedGemA)
        {
            D.Warn("selectedGemA is null.");
            return;
        }

        var selectedTile = this.selectedGemA.GetComponent<Tile>();

        // kNone means "keep the tile's own type", so callers can change only the power.
        if ((null != selectedTile) && (tileType == Tile.TileType.kNone))
        {
            tileType = selectedTile._tileType;
        }

        // Selection and its indicator are cleared only when conversion succeeds; on failure the
        // gem stays selected.
        if (this.ConvertTile(selectedTile, tileType, powerType, lockCount))
        { 
            this.selectedGemA = null;
            if (this._currentIndicator)
            {
                Destroy(this._currentIndicator);
            }
        }
    }

    /// <summary>
    /// True only when both swapped gems carry a non-empty power; the ref parameters are only read.
    /// </summary>
    private bool IsSpecialGemsCombined(ref GameObject baseObj, ref GameObject targetObj)
    {
        Tile baseGem = baseObj.GetComponent<Tile>();
        if(baseGem._power == Tile.TilePower.kEmpty)
        {//not special
            return false;
        }

        Tile targetGem = targetObj.GetComponent<Tile>();
        if(targetGem._power == Tile.TilePower.kEmpty)
        {//not special
            return false;
        }

        return true;
    }
    #endregion
        
    #region Win Lose
    /// <summary>
    /// Runs after the player's turn resolves. It saves the turn's combo count into the best-combo
    /// record and clears it, removes or revives dead enemies, then queues either loot collection or
    /// the enemy's turn. The active-skill flag is cleared on both paths.
    /// </summary>
    void TransitionCheckWin()
    {
        _comboCounter.ResetCounter();
        if(combosThisTurn > highestComboAchieved)
        {
            highestComboAchieved = combosThisTurn;
        }
        combosThisTurn = 0;
        // kill all dead ones
        ClearDeadEnemies(); 
        
        // Dead enemies are handled first because a revive can bring an enemy back, and then the
        // wave is not over.
        if(waveManager.AreAllEnemiesDead())
        {
            if( _skillManager.IsActivatingSkill() || IsActivatingSkill)
            {
                IsActivatingSkill = false;
            }
            
            AddFunctionToTransitionFunctionList(this.TransitionFlyLootToHUD);

        }
        else
        {
            AddFunctionToTransitionFunctionList(this.TransitionEnemyAttack);
            if( _skillManager.IsActivatingSkill() || IsActivatingSkill)
            {
                IsActivatingSkill = false;
            }
        }
    }
    
    /// <summary>
    /// Only active enemies are handled. A dead one either revives or plays its exit transition,
    /// depending on WillRevive.
    /// </summary>
    private void ClearDeadEnemies()
    {
        foreach( var enemy in waveManager.CurrentWave)
        {
            if( !enemy.gameObject.activeInHierarchy)
            {
                continue;
            }
            if( enemy.IsDead())
            {
                if( enemy.WillRevive())
                {
                    enemy.PerformRevive();
                }
                else
                {                    
                    enemy.TransitionOut();
                }
            }
        }
    }
    #endregion
        
    #region Wave
    /// <summary>
    /// Sets up the next wave. It saves state, resets the wave counters, queues board setup and
    /// starts active and leader skills the first time only, then fetches the wave and places its
    /// enemies hidden at their slots. The last wave instead gets the boss message, boss music and
    /// boss drop rates.
    /// </summary>
    void TransitionWaveStart()
    {   
        DoSaveStateAtStartOfWave(null);
        BattleAchievementTracker.Instance.ResetWaveCounters();
        if(!boardInitialized)
        {
            AddFunctionToTransitionFunctionList(InitBoard);
        }
        if(!activeSkillInitialized)
        {
            battleManager.InitializeActiveSkills();
            battleManager.InitializeLeaderSkills();
            activeSkillInitialized = true;
        }
        
        waveManager.GetNextWave();
        // The layout is picked by enemy count. For example, three enemies use _enemyPlacement[2]
        // and that layout's child slots named "1", "2" and "3".
        int index = waveManager.CurrentWave.Count -1;   // temporarily making the number of enemy on the wave 
                                                        // as the index to the enemy placement, let's see if 
                                                        // this sticks 
        for(int i=0; i < waveManager.CurrentWave.Count; i++)
        {
            // Without enemyRoot, each enemy is parented to the grandparent of its slot, so it
            // shares the layout's hierarchy while sitting on the slot's position.
            if(enemyRoot)
            {
                waveManager.CurrentWave[i].transform.parent = enemyRoot.transform;
            }
            else
            {
                waveManager.CurrentWave[i].transform.parent = 
                    _enemyPlacement[index].transform.Find((i+1).ToString()).transform.parent.parent;
            }
            
            waveManager.CurrentWave[i].transform.position = _enemyPlacement[index].transform.Find((i+1).ToString()).transform.position;
            waveManager.CurrentWave[i].transform.localScale = Vector3.one;
                        
            // Enemies stay hidden here; ShowWaveInfo activates them once the background stops.
            waveManager.CurrentWave[i].gameObject.SetActive(false);
        }
        
        // The current wave id counts from 1, so it equals TotalWaves only on the final (boss)
        // wave, which shows the boss message instead of the wave label.
        if(waveManager.CurrentWaveId == waveManager.TotalWaves)
        {
            var msg = _waveLabel.transform.parent.Find("Boss_message");
            if(msg != null) 
            {
                bossMessage = msg.gameObject;
                bossMessage.SetActive(true);
            }
            
            if(GameUtility.GetGamePlayer()!=null && GameUtility.GetGamePlayer().tutorialStep!=0)
            {
                this.StartTask(this.BossSoundFlow());
            }

            //Enable the boss mode drop rates
            if (null != this.battleData)
            {
                MLevelStats levelStat = battleData.GetLevelStats();
                int[] CurrentDropRates = null;

                // The level's regular drop rates gate the switch; when they pass, the boss drop
                // rates replace the factory's rates for the rest of the level.
                if ((null == levelStat) || (false == GemFactory.IsValidDropRates(levelStat.GemDropRates)))
                {
                    D.Warn("Current level's drop rates are empty. Boss mob's drop rate won't be initialized");
                }
                else
                {
                    CurrentDropRates = levelStat.BossGemDropRates;

                    if (null != GemFactory.instance)
                    {
                        GemFactory.instance.UpdateDropRates(CurrentDropRates);
                    }
                }
            }
        }
        else
        {
            // The label shows the current and total wave, filled into the localized "BATTLE_WAVE"
            // format.
            string waveText = string.Format(Text.Get("BATTLE_WAVE"), waveManager.CurrentWaveId.ToString(), waveManager.TotalWaves.ToString());
            if( Text.GetCurrentLanguage() == TextLanguage.KOREAN)
            {
                _waveLabel.GetComponent<UILabel>().effectStyle = UILabel.Effect.None;
            }
            
            _waveLabel.GetComponent<UILabel>().text = waveText;
            _waveLabel.gameObject.SetActive(true);
        }

        // A battle restored from a save snaps the background into place instead of scrolling it.
        if (battleManager && battleManager.restoringFromSave)
        {
            bgController.RestorePosition();
        }
        else
        {    
            bgController.StartMoving(firstStart);
        }
        // firstStart is true only for the first wave's StartMoving call.
        firstStart = false;
        
        // The wave intro, which activates the enemies and later starts the first turn, runs only
        // when the player's tutorialStep is non-zero.
        if(GameUtility.GetGamePlayer()!=null && GameUtility.GetGamePlayer().tutorialStep!=0)
        {
            StartCoroutine(ShowWaveInfo());
        }
        
        // Analytics events are sent only while the tutorial is unfinished and only for nodes 1 to
        // 5. Each node reports its own fixed event for each wave it lists; wave 1 is never
        // reported.
        if(true == (GameUtility.GetGamePlayer()!=null && !(Service.Get<TutorialService>().TutorialComplete)))
        {
            if(GameUtility.GetGamePlayer().tutorialStep!=0)
            {
                 if(battleData.GetLevelStats().NodeId < 6)
                {
                int node_id = battleData.GetLevelStats().NodeId;
                switch(node_id)
                {
                    case 1:
                        switch(waveManager.CurrentWaveId)
                        {
                            case 2:
                                AnalyticsManager.trackFirstTimeUserQuestExperience(21, "level_1_start_wave_2");
                                break;
                            case 3:
                                AnalyticsManager.trackFirstTimeUserQuestExperience(22, "level_1_start_boss_battle");
                                break;
                        }
                        break;
                    case 2:
                        switch(waveManager.CurrentWaveId)
                        {
                            case 2:
                                AnalyticsManager.trackFirstTimeUserQuestExperience(29, "level_2_start_wave_2");
                                break;
                            case 3:
                                AnalyticsManager.trackFirstTimeUserQuestExperience(30, "level_2_start_boss_battle");
                                break;
                        }
                        break;
                    case 3:
                        switch(waveManager.CurrentWaveId)
                        {
                            case 2:
                                AnalyticsManager.trackFirstTimeUserQuestExperience(37, "level_3_start_wave_2");
                                break;
                            case 3:
                                AnalyticsManager.trackFirstTimeUserQuestExperience(38, "level_3_start_boss_battle");
                                break;
                        }
                        break;
                    case 4:
                        switch(waveManager.CurrentWaveId)
                        {
                            case 2:
                                AnalyticsManager.trackFirstTimeUserQuestExperience(45, "level_4_start_wave_2");
                                break;
                            case 3:
                                AnalyticsManager.trackFirstTimeUserQuestExperience(48, "level_4_start_boss_battle");
                                break;
                        }
                        break;
                    case 5:
                        switch(waveManager.CurrentWaveId)
                        {
                            case 2:
                                AnalyticsManager.trackFirstTimeUserQuestExperience(55, "level_5_start_wave_2");
                                break;
                            case 3:
                                AnalyticsManager.trackFirstTimeUserQuestExperience(56, "level_5_start_wave_3");
                                break;
                            case 4:
                                AnalyticsManager.trackFirstTimeUserQuestExperience(57, "level_5_start_wave_4");
                                break;
                            case 5:
                                AnalyticsManager.trackFirstTimeUserQuestExperience(58, "level_5_start_boss_battle");
                                break;
                        }
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stops the level's normal music and plays the boss warning sound, then polls every frame
    /// until it finishes before starting the boss music. Without level stats, the boss track name
    /// passed on is null.
    /// </summary>
    private IEnumerator BossSoundFlow()
    {
        string bossBGM = null;
        if ( battleData != null && battleData.GetLevelStats() != null )
        {
            string normalBGM = battleData.GetLevelStats().GetNormalBattleSound();
            Service.Get<SoundService>().Stop(normalBGM);
            bossBGM = battleData.GetLevelStats().GetBossBattleSound();
        }

        Service.Get<SoundService>().Play( "SFX_BOSS_WARNING-01", SoundOpt.IsBGM, string.Empty, true, 1, 1, 128, 0, false );

        while( Service.Get<SoundService>().isMusicPlaying( "SFX_BOSS_WARNING-01" ) )
        {
            yield return null;
        }
        Service.Get<SoundService>().PlayBossBattleBGM( bossBGM );
    }
    
    void UpdateWaveStart()
    {

    }
    
    /// <summary>
    /// Brings a wave on screen. It applies heal-on-wave-start effects, runs the start-of-wave
    /// hooks, waits for the background to stop, and brings enemies in one after another. It then
    /// queues the heal-over-time step (after wave 1), saves wave progress and starts the new turn.
    /// </summary>
    private IEnumerator ShowWaveInfo()
    {
        // Heals from all such effects are added together and applied as one heal. For example,
        // effects of 10 and 15 give a single heal of 25, followed by a 0.75-second pause.
        var effectList = player.GetComponents<StatusEffectHealOnWaveStart>();
        if( effectList.Length >0)
        {
            int totalHealAmount = 0;
            foreach (var effect in effectList)
            {
                totalHealAmount += effect.GetHealValue();                
            }
            player.ApplyHeal(totalHealAmount);                         
            yield return new WaitForSeconds(0.75f);
        }
        	
		allEnemiesWillDie = false;
		List<PlayerCard> listPC = battleManager.PlayerCardsList;
        foreach( var pc in listPC)
        {
			// Start-of-wave hooks run on every player card's status effects and then on the
			// effects attached to this object.
			StatusEffectBase[]  statusEffect = pc.GetComponents<StatusEffectBase>();
			foreach (var status in statusEffect)
			{
				status.OnStartOfWave();
			}
        }
		{
			StatusEffectBase[]  statusEffect = GetComponents<StatusEffectBase>();
			foreach (var status in statusEffect)
			{
				status.OnStartOfWave();
			}
		}
		
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        // Each enemy is switched on and straight back off within the same frame, which lets Unity
        // run their enable callbacks while the enemies stay hidden until the intro below.
        for(int i =0; i < waveManager.CurrentWave.Count; i++)
        {
            waveManager.CurrentWave[i].gameObject.SetActive(true);
        }
        // make enemies not visible
        for(int i =0; i < waveManager.CurrentWave.Count; i++)
        {
            waveManager.CurrentWave[i].gameObject.SetActive(false);
        }
        
        yield return new WaitForEndOfFrame();
        // The flag stays set from here until the enemy entrances and heal queueing are done,
        // marking the time between battles.
        m_isDoingTransitionBetweenBattle = true;
        _skillManager.closeSkillComfirmationPopup();
        while( bgController.IsMoving())
        {
            yield return new WaitForEndOfFrame();
        }
        _waveLabel.gameObject.SetActive(false);
        float        delay              = 0;
        float        delayInterval      = 0.25f;
        // bring in the enemies
        for(int i =0; i < waveManager.CurrentWave.Count; i++)
        {
            // Restored enemies simply appear. New ones enter 0.25 seconds apart: with three
            // enemies the entrances start at 0, 0.25 and 0.5 seconds, and delay ends at 0.75.
            if( battleManager.restoringFromSave)
            {
                waveManager.CurrentWave[i].gameObject.SetActive(true);
            }
            else
            {
                waveManager.CurrentWave[i].EnemyTransitionIn(delay);
                delay += delayInterval;
            }
        }
        // Waits for the last entrance to start; on a restore, delay is still 0.
        yield return new WaitForSeconds(delay);
        yield return new WaitForEndOfFrame();
        
        // bossMessage is set only on the final wave, and it stays visible 1.75 seconds longer.
        if(bossMessage != null)
        {
            yield return new WaitForSeconds(1.75f);
            bossMessage.SetActive(false);
        }
        
        //if wave == 1, we'll have a enemy turn to wait for input
        if(waveManager.CurrentWaveId != 1)
        {
            AddFunctionToTransitionFunctionList(TransitionHealOverTimeUpdate);
        }
            
        StartCoroutine( DelayForEnemySpawnAtStartOfWaveForEnemySkills());
        yield return new WaitForEndOfFrame();
        m_isDoingTransitionBetweenBattle = false;
        
        // save state
        if(GameUtility.GetGamePlayer()!=null && GameUtility.GetGamePlayer().tutorialStep!=0 && battleData != null)
        {
            // curr_wave is saved zero-based, so the first wave saves as 0.
            battleData.curr_wave = waveManager.CurrentWaveId-1;
            battleData.hp_wave_start = player.GetCurrentHP();
            battleData.hp_max = player.GetMaxHP();
            if (null != battleData.star_grade)
            {
                // Star progress is copied only when there are at least two entries, since both of
                // the first two are read.
                if (battleData.star_grade.m_starProgress.Length > 1)
                {
                    battleData.InitStarGrading();
                    battleData.star_progress_1 = battleData.star_grade.m_starProgress[0];
                    battleData.star_progress_2 = battleData.star_grade.m_starProgress[1];
                }
            }
            GameUtility.GetGamePlayer().IsDirty = true;
        }
        // Restored enemies drop their loot again once they are placed.
        if (battleManager && battleManager.restoringFromSave)
        {
            foreach(var ec in waveManager.CurrentWave)
            {
                ec.ReDropLoot();
            }
        }
        // A last 1.25-second pause separates the wave intro from the first turn of the wave.
        yield return new WaitForSeconds(1.25f);
        StartCoroutine(StartNewTurn());
    }
    #endregion
    #region SwapAnimation
    private void OnCompleteTweenChangeState(TweenEvent data)
    {
        if (data.parms as object[] == null)
        {
            return;
        }
    }

    /// <summary>
    /// Runs when the swap tween finishes. Its parameters are gem A, gem B and a flag that says
    /// whether a swap with no valid match should be swapped back. It resolves, in order, a hyper
    /// pair, two special gems, or ordinary matches, and it charges skills and counts the move
    /// whenever something fires.
    /// </summary>
    private void OnCompleteSwapAnimationDoComboCheck(TweenEvent data)
    {
        if (data.parms as object[] == null)
        {
            return;
        }

        // These checks test the stored object reference itself. A gem destroyed during the tween
        // is still a non-null reference here, so it is caught only by the GameObject checks below,
        // which use Unity's destroyed-object equality.
        if ((data.parms as object[])[0] == null)
        {
            return;
        }

        if ((data.parms as object[])[1] == null)
        {
            return;
        }

        GameObject ga = (data.parms as  object[])[0] as GameObject;
        GameObject gb = (data.parms as object[])[1] as GameObject;

        // When neither gem survived the tween, nothing is resolved and the game waits for the
        // next move.
        if(ga == null && gb == null)
        {
            D.Log($"Both gems got destroyed, failing swap");
            AddFunctionToUpdateFunctionList(this.UpdatePuzzleWaitForMove);
            return;
        }

        // When only one gem survived the tween, that gem alone is put back and nothing else is
        // resolved.
        if(ga == null && gb != null)
        {
            // ga got destroyed, failing swap!
            D.Log($"GemA got destroyed, failing swap");
            RevertGemDueToFailedSwap(gb);
            return;
        }
        
        if(gb == null && ga != null)
        {
            // gb got destroyed, failing swap!            
            D.Log($"GemB got destroyed, failing swap");
            RevertGemDueToFailedSwap(ga);
            return;
        }

        // When this flag is false, a swap without a valid match stays in place and the game waits
        // for the next move.
        bool  bShouldRevertSwap = (bool)(data.parms as object[])[2];

		Tile tileA = ga.GetComponent<Tile>();
		Tile tileB = gb.GetComponent<Tile>();

		// Both tiles leave their transition state before the swap is committed with DoSwapTile,
		// ahead of any match search.
		tileA.InTransition = false;
		tileB.InTransition = false;
        DoSwapTile(ga, gb);

        bool anyMatchFound = true;

        // A hyper pair takes priority over a pair of special gems, which takes priority over
        // ordinary matching. The first two paths keep the swapped gems in _swappedGemA and
        // _swappedGemB for the activation step.
        bool isHyperGems = IsMatchingHyperTile(ref ga, ref gb);
        if (isHyperGems)
        {
            BattleAchievementTracker.Instance.GemBurstHyper++;

            _swappedGemA = ga;
            _swappedGemB = gb;
            TransitionHyperBotAnimation();
            this.player.ChargeSkills();
        }
        else if (this.IsSpecialGemsCombined(ref ga, ref gb))
        {
            this._swappedGemA = ga;
            this._swappedGemB = gb;
            TransitionDualSpecialGemActivation();
            this.player.ChargeSkills();
        }
        else
        {
            anyMatchFound = false;
            // FindMatch scans the whole board, so matches that do not touch the swapped gems can
            // also appear in the list.
            List<MatchClass> matchList = FindMatch(gemArray);
            if (matchList.Count > 0) 
            {
                bool isValidMatch = false;
                foreach (MatchClass m in matchList)
                {
                    // The swap is valid only if at least one match contains one of the two swapped
                    // gems.
                    if (m.ContainsGameObject(ga) || m.ContainsGameObject(gb))
                    {                       
                        isValidMatch = true;
                        break;
                    }
                }
                // With no valid match and reverting allowed, the gems swap back; anyMatchFound
                // stays false, and because the flag is true no wait-for-move step is added.
                if (!isValidMatch && bShouldRevertSwap == true)
                {
                    DoSwapMotionWithCheck(tileA,tileB, false);
                }
                else
                {
                    // When the swap is kept, every match in the list bursts, including any that
                    // does not touch the swapped gems.
                    _animHoldCount = 0;
                    GenerateSpecialGems(matchList, ga, gb);
					SetMatchListBurstType(matchList, Tile.BurstType.Match);
                    foreach (MatchClass m in matchList)
                    {
                        foreach (GameObject o in m.tileList)
                        {
                            AddToBurstingGems(o);
                        }
                        battleManager.RegisterMatch(m.tileList, true, false);
                        _comboCounter.IncrementCounter();
                        combosAchieved++;
                        BattleAchievementTracker.Instance.ComboCount = combosAchieved;
                        // Each match counts as one combo. For example, a swap that completes two
                        // lines adds 2 to the combo counter, combosAchieved and combosThisTurn.
                        combosThisTurn++;
                    }
                    anyMatchFound = true;
                    player.ChargeSkills();
                    StartCoroutine(WaitForBurstingToFinish());
                }            
                
            }
            else
            {
                // The hint timer comes back on only when a swap with no match anywhere is
                // reverted; the gems are swapped back here.
                if (bShouldRevertSwap == true)
                {
                    DoSwapMotionWithCheck(tileA,tileB,false);

                    if ((null != _puzzleHint) && (_puzzleHint.enabled))
                    {
                        _puzzleHint.TimerEnabled = true;
                    }
                }
            }
            _swappedGemA = null;
            _swappedGemB = null;
        } 
        // A resolved move changes the gem state with SetGemState(false), adds one to the move
        // counters, and hides the tutorial popup when the tutorial has a sequence.
        if(anyMatchFound)
        {
            SetGemState(false);
            turnsTaken++;
            BattleAchievementTracker.Instance.MoveCount++;
            BattleAchievementTracker.Instance.MovesOnLastWave++;
            if (tutorialController && tutorialController.IsTutorialHasSequence())
                tutorialController.HideTutorialPopup();
        }
        else // the swap will revert itself since nothing's found
        {
            // A swap that is neither matched nor reverted hands control back to
            // UpdatePuzzleWaitForMove.
            if((bShouldRevertSwap == false) && (tileA != null) && (tileB != null))
            {
                AddFunctionToUpdateFunctionList(this.UpdatePuzzleWaitForMove);
            }
        }
    }
#endregion    
}
