/*
 * Runs the between-move bookkeeping of the puzzle battle: it snapshots the board into battle data
 * at wave and turn starts, queues the update and transition steps that drive each turn, and works
 * out which tiles stripe, bomb and paired special gems clear before registering them as matches.
 * It also flies dropped loot to the score display and tallies it, and it routes the retry,
 * paid-continue, loss-aversion, quit and victory buttons. Most steps work by adding or removing
 * delegates on the shared update and transition function lists. Board passes walk gemArray with
 * the first index as X and the second as Y.
 */
using static Gacha;
using EvbeDor;
using Holoville.HOTween;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityExtensions;

public partial class PuzzleMain : MonoBehaviour
{
	/// <summary>
	/// If the board is not initialized yet, nothing is saved and onEnd is never invoked, so callers
	/// must not rely on the callback to continue their flow.
	/// </summary>
	public void DoSaveStateAtStartOfWave(PuzzleDelegate onEnd = null)
	{
		if (this.boardInitialized)
		{
			this.StartCoroutine(this.SaveStateAtStartofWave(onEnd));
		}
	}

	/// <summary>
	/// Copies each tile's state into boardStateAtStartofWave, column by column (X outer, Y inner).
	/// Empty slots and objects without a Tile are skipped, so the list can be shorter than the cell
	/// count. The work is spread over several frames: the player is flagged dirty only after three
	/// frame ends, and onEnd runs one frame end later.
	/// </summary>
	private IEnumerator SaveStateAtStartofWave(PuzzleDelegate onEnd)
	{
		this.battleManager.SavePlayerSkillState();
		if (this.battleData != null)
		{
			// Clearing first keeps the snapshot from mixing in tiles from an earlier wave.
			this.battleData.boardStateAtStartofWave.Clear();
			GameObject[,] gems = this.gemArray;
			int width = gems.GetLength(0);
			int height = gems.GetLength(1);
			for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < height; j++)
				{
					GameObject gem = gems[i, j];
					if (gem)
					{
						Tile tile = gem.GetComponent<Tile>();
						if (tile)
						{
							this.battleData.boardStateAtStartofWave.Add(tile.GetState());
						}
					}
				}
			}
		}
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		GameUtility.GetGamePlayer().IsDirty = true;
		yield return new WaitForEndOfFrame();
		if (onEnd != null)
		{
			onEnd();
		}
	}

	/// <summary>
	/// Lets every status effect component on this object advance its own counters.
	/// </summary>
	private void UpdateCounters()
	{
		StatusEffectBase[] components = base.GetComponents<StatusEffectBase>();
		foreach (StatusEffectBase statusEffect in components)
		{
			statusEffect.UpdateCounters();
		}
	}

	private void UpdateCheckLoseState()
	{
	}

	/// <summary>
	/// Unsubscribes itself from the Android back button before hiding the loss-aversion popup, so a
	/// later back press does not run this again, then shows the retry popup again.
	/// </summary>
	public void OnLossAversionPressedNo()
	{
		ADUtilServiceManager.onAndroidBackClicked -= new Action(this.OnLossAversionPressedNo);
		this._lossAversionPopup.SetActive(false);
		this._retryPopup.SetActive(true);
	}

	public void OnLossAversionPressedQuit()
	{
		ADUtilServiceManager.onAndroidBackClicked -= new Action(this.OnLossAversionPressedNo);
		this.QuitScene(false);
	}

	/// <summary>
	/// When nothing was earned (zero coins, no units, no materials), leaving loses nothing, so the
	/// scene quits without the loss-aversion prompt. If battleData is null, the prompt is shown.
	/// </summary>
	public void OnPressedRetryNo()
	{
		if (this.battleData != null && this.battleData.coins_gained < 1u && this.battleData.units_gained.Count < 1 && this.battleData.materials_gained.Count < 1)
		{
			this.QuitScene(false);
			return;
		}
		base.StartCoroutine(this.ShowLossAversion());
		this._retryPopup.SetActive(false);
	}

	/// <summary>
	/// Shows the polling overlay and sends the retry after half a second; OnRetryResponse hides the
	/// overlay again. The analytics progress is the current wave over the level's wave count, for
	/// example wave 2 of 4 gives 0.5, and it reports the first unit of the selected formation.
	/// </summary>
	public void OnPressedRetryYes()
	{
		GamePlayer gamePlayer = GameUtility.GetGamePlayer();
		if (gamePlayer == null)
		{
			D.Error("gamePlayer is null.");
			return;
		}
		Service.Get<PopupService>().ShowPolling(string.Empty);
		base.StartCoroutine(this.WaitAndRetryBattle());
		List<Unit> selectedFormation = gamePlayer.GetSelectedFormation();
		if (this.battleData != null && selectedFormation != null)
		{
			MLevelStats levelStats = this.battleData.GetLevelStats();
			AnalyticsManager.trackMissionRetry(QuestStatus.isEvent, levelStats, selectedFormation[0].unit_id, this.battleData.heroID, (float)this.battleData.curr_wave / (float)levelStats.MaxBattleWaveCount);
		}
	}

	private IEnumerator WaitAndRetryBattle()
	{
		yield return new WaitForSeconds(0.5f);
		Service.Get<ServerService>().RetryBattle(0, new GalnovoAction(this.OnRetryResponse));
		yield break;
	}

	/// <summary>
	/// On success the continue flow starts. On too few gems the shop opens, and its callback
	/// re-enters OnPressedRetryYes, so a purchase leads straight into a fresh retry request.
	/// </summary>
	public void OnRetryResponse(object[] param)
	{
		Service.Get<PopupService>().HidePolling();
		HttpResponse httpResponse = param[0] as HttpResponse;
		if (httpResponse.IsSuccess())
		{
			this.StartTask(this.ShowContinue());
		}
		else if (httpResponse.Status == StatusCode.NOT_ENOUGH_GEMS)
		{
			Service.Get<IAPService>().launchLocation = "battle";
			Service.Get<ShopService>().onInsufficientDiamondsInBattle(1, new GalnovoAction(delegate(object[] action)
			{
				this.OnPressedRetryYes();
			}), false, 0, true, false);
		}
		else
		{
			GameUtility.HandleErrorMessage(httpResponse.Status);
		}
	}

	public void OnPressedWinOk()
	{
		this._winPopup.SetActive(false);
		this.QuitScene(true);
	}

	/// <summary>
	/// interruptCombo is cleared before AddPuzzleWaitForMoveWithChecks because that method refuses
	/// to resume input while the flag is set.
	/// </summary>
	private void ResetPlayerForRetry()
	{
		this.player.RevivePlayer();
		PuzzleBlocker.Instance.SetBlockerActive(false);
		this.SetGemState(true);
		this.interruptCombo = false;
		this.AddPuzzleWaitForMoveWithChecks();
		if (this._puzzleHint != null && this._puzzleHint.enabled)
		{
			this._puzzleHint.FindPotentialMatchGroups();
		}
		// Music choice: the final wave uses the boss sound flow; tutorial step 0 plays the default
		// track; otherwise the level's own normal-battle sound is used when level stats exist.
		if (this.waveManager.CurrentWaveId == this.waveManager.TotalWaves)
		{
			this.StartTask(this.BossSoundFlow());
		}
		else if (GameUtility.GetGamePlayer() != null && GameUtility.GetGamePlayer().tutorialStep == 0)
		{
			Service.Get<SoundService>().PlayNormalBattleBGM(null);
		}
		else if (this.battleData != null && this.battleData.GetLevelStats() != null)
		{
			Service.Get<SoundService>().PlayNormalBattleBGM(this.battleData.GetLevelStats().GetNormalBattleSound());
		}
		else
		{
			Service.Get<SoundService>().PlayNormalBattleBGM(null);
		}
	}

	public void DropGemsAfterSkillActivation()
	{
		base.StartCoroutine(this.WaitForBurstingToFinish());
	}

	private void OnLevelWasLoaded(int level)
	{
		D.Log("Loaded " + level);
	}

	private IEnumerator SomeDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		yield break;
	}

	/// <summary>
	/// Waits one frame before touching the skill lists. The special-skill transition is queued only
	/// when special skills are pending; the normal list is simply dropped.
	/// </summary>
	private IEnumerator DelayForEnemySpawnAtStartOfWaveForEnemySkills()
	{
		yield return 0;
		this.EnemyAttackNormalSkillList.Clear();
		if (this.enemyAttackSpecialSkillList.Count > 0)
		{
			this.AddFunctionToTransitionFunctionList(new PuzzleDelegate(this.TransitionPopEnemySpecialSkills), false);
		}
		yield break;
	}

	/// <summary>
	/// Does nothing once every enemy is about to die. Otherwise it re-enables the gems and handles
	/// tutorials and hint checks; after one frame it saves the board unless the board is being
	/// restored from a save or the tutorial is at step 0.
	/// </summary>
	private IEnumerator StartNewTurn()
	{
		if (!this.allEnemiesWillDie)
		{
			if (this.player && this.player.GetCurrentHP() <= 0)
			{
				this.AddFunctionToTransitionFunctionList(new PuzzleDelegate(this.TransitionCheckLoseState), false);
			}
			else if (this.battleManager.restoringFromSave)
			{
				this.AddFunctionToUpdateFunctionList(new PuzzleDelegate(this.UpdatePuzzleWaitForMove), false);
			}
			this.SetGemState(true);
			if (this.tutorialController && this.tutorialController.IsTutorialHasSequence() && !this.tutorialController.IsSequenceEmpty())
			{
				this.RemoveInput();
				this.tutorialController.ShowTutorialPopup();
			}
			if (this._puzzleHint != null && this._puzzleHint.enabled)
			{
				this._puzzleHint.FindPotentialMatchGroups();
				// A board with no possible match is reshuffled before the player can move.
				if (!this._puzzleHint.DoMatchesExist())
				{
					this.ResetBoard(true, false);
				}
			}
			yield return null;
			if (!this.battleManager.restoringFromSave && GameUtility.GetGamePlayer().tutorialStep != 0)
			{
				this.battleManager.SavePlayerSkillState();
				if (this.battleData != null)
				{
					// boardState holds the per-turn snapshot, in the same X-outer order as the
					// wave-start snapshot.
					this.battleData.boardState.Clear();
					GameObject[,] gems = this.gemArray;
					int width = gems.GetLength(0);
					int height = gems.GetLength(1);
					for (int i = 0; i < width; i++)
					{
						for (int j = 0; j < height; j++)
						{
							GameObject gem = gems[i, j];
							if (gem)
							{
								Tile tile = gem.GetComponent<Tile>();
								if (tile)
								{
									this.battleData.boardState.Add(tile.GetState());
								}
							}
						}
					}
				}
				yield return new WaitForEndOfFrame();
				GameUtility.GetGamePlayer().IsDirty = true;
				yield return new WaitForEndOfFrame();
				// Input resumes only after the snapshot is stored and the player is flagged dirty,
				// so a move cannot change the board mid-save.
				this.AddFunctionToUpdateFunctionList(new PuzzleDelegate(this.UpdatePuzzleWaitForMove), false);
			}
			// Cleared here so that only the first turn after loading skips the save.
			this.battleManager.restoringFromSave = false;
		}
		yield break;
	}

	/// <summary>
	/// Runs once: it removes itself from the update list, then bursts every tile of the same colour
	/// as tileTriggerForHyperStripe. Each of those tiles gets its extra action before the whole set
	/// is registered as one match.
	/// </summary>
	private void TransitionHyperPlusStripeActivation()
	{
		this.RemoveFunctionFromUpdateFunctionList(new PuzzleDelegate(this.TransitionHyperPlusStripeActivation));
		List<GameObject> sameColorGems = new List<GameObject>();
		GameObject[,] gems = this.gemArray;
		int width = gems.GetLength(0);
		int height = gems.GetLength(1);
		for (int i = 0; i < width; i++)
		{
			for (int j = 0; j < height; j++)
			{
				GameObject gem = gems[i, j];
				Tile tile = gem.GetComponent<Tile>();
				if (this.tileTriggerForHyperStripe.IsSameColor(tile))
				{
					this.DoTileExtraAction(gem);
					sameColorGems.Add(gem);
				}
			}
		}
		this.battleManager.RegisterMatch(sameColorGems, false, false);
		// The half-second delay lets the activation play before the board waits for bursting to
		// finish.
		base.StartCoroutine(this.WaitForTakeOfWithDelay());
	}

	private IEnumerator WaitForTakeOfWithDelay()
	{
		yield return new WaitForSeconds(0.5f);
		this.StartCoroutine(this.WaitForBurstingToFinish());
		yield break;
	}

	private void TransitionHyperPlusBombActivation2()
	{
	}

	/// <summary>
	/// Buckets tiles by Type into six lists, indices 0 to 5, and ignores higher types. Ties keep
	/// the lower type because the comparison is strict. For example, 5 of type 0 and 7 each of
	/// types 2 and 4 return the type 2 list. An empty board returns the empty type 0 list.
	/// </summary>
	private List<GameObject> MostNumberOfGems()
	{
		int typeCount = 6;
		List<GameObject>[] gemsByType = new List<GameObject>[typeCount];
		for (int i = 0; i < typeCount; i++)
		{
			gemsByType[i] = new List<GameObject>();
		}
		GameObject[,] gems = this.gemArray;
		int width = gems.GetLength(0);
		int height = gems.GetLength(1);
		for (int j = 0; j < width; j++)
		{
			for (int k = 0; k < height; k++)
			{
				GameObject gem = gems[j, k];
				Tile tile = gem.GetComponent<Tile>();
				if (tile && (int)tile.Type < typeCount)
				{
					gemsByType[(int)tile.Type].Add(gem);
				}
			}
		}
		List<GameObject> largest = gemsByType[0];
		for (int l = 0; l < typeCount; l++)
		{
			if (gemsByType[l].Count > largest.Count)
			{
				largest = gemsByType[l];
			}
		}
		return largest;
	}

	/// <summary>
	/// Resets waves and restores HP to its base value, then queues a wave start, so the battle
	/// begins again from the first wave flow.
	/// </summary>
	public void RestartPuzzle()
	{
		this.waveManager.ResetWaveManager();
		this._playerHp = this._playerBaseHp;
		this.AddFunctionToTransitionFunctionList(new PuzzleDelegate(this.TransitionWaveStart), false);
	}

	private void LoseGemBehavior()
	{
	}

	/// <summary>
	/// Input resumes only when enemies are not all about to die, no combo is being interrupted and
	/// board input is not disabled.
	/// </summary>
	private void AddPuzzleWaitForMoveWithChecks()
	{
		if (!this.allEnemiesWillDie && !this.interruptCombo && !this.disableInputOnBoard)
		{
			this.AddFunctionToUpdateFunctionList(new PuzzleDelegate(this.UpdatePuzzleWaitForMove), false);
		}
	}

	/// <summary>
	/// Input poll while waiting for a move. If all enemies are already dead it locks the board and
	/// goes to the win check. Otherwise it handles swipes first and then tap-tap selection. A valid
	/// pair starts the swap tween, and in normal play it stops polling until the swap resolves. In
	/// blitz mode outside a tutorial sequence, polling continues so the next swap can begin during
	/// animations.
	/// </summary>
	public void UpdatePuzzleWaitForMove()
	{
		if (this.waveManager.AreAllEnemiesDead())
		{
			this.SetGemState(false);
			this.RemoveFunctionFromUpdateFunctionList(new PuzzleMain.PuzzleDelegate(this.UpdatePuzzleWaitForMove));
			this.AddFunctionToTransitionFunctionList(new PuzzleMain.PuzzleDelegate(this.TransitionCheckWin), false);
		}
		else
		{
			if (this.disableInputOnBoard)
			{
				return;
			}
			Vector2 swipeDir = this.swipeController.GetMouseSwipeDirection();
			bool specialGemTriggered = false;
			if (swipeDir.x != 0f || swipeDir.y != 0f)
			{
				if (this._puzzleHint != null && this._puzzleHint.enabled)
				{
					this._puzzleHint.DisplayMatchHint(false);
				}
				UnityEngine.Object.Destroy(this._currentIndicator);
				// The raycast uses the swipe's start point, not the current pointer, so the gem
				// swapped is the one where the drag began.
				RaycastHit2D hit2D = Physics2D.Raycast(this.gemCamera.ScreenToWorldPoint(this.swipeController.swipeStart), Vector2.zero);
				if (hit2D.transform != null)
				{
					Tile firstTile = (hit2D.transform.gameObject.GetComponent(typeof(Tile)) as Tile);
					if (firstTile && !firstTile.IsAnimating() && firstTile.Type != Tile.TileType.kBlocker && firstTile.IsEnabled && !firstTile.InTransition)
					{
						// The swipe direction is added to grid indices, so a unit direction picks
						// one of the four neighbours. Targets off the board return without a swap.
						int currX = (int)swipeDir.x + firstTile._x;
						int currY = (int)swipeDir.y + firstTile._y;
						if (currY < 0 || currY > this.gemArray.GetUpperBound(1))
						{
							return;
						}
						if (currX < 0 || currX > this.gemArray.GetUpperBound(0))
						{
							return;
						}
						// Gems already queued to burst cannot be swapped, since their cells are
						// about to be emptied.
						if (this.IsInAttackingBots(hit2D.transform.gameObject) || this.IsInAttackingBots(this.gemArray[currX, currY]))
						{
							return;
						}
						if (this.gemArray[currX, currY] == null)
						{
							return;
						}
						Tile secondTile = (this.gemArray[currX, currY].GetComponent(typeof(Tile)) as Tile);
						if (!secondTile.IsAnimating() && secondTile.Type != Tile.TileType.kBlocker && !secondTile.InTransition && secondTile.IsEnabled)
						{
							if (this._enableMatching)
							{
								this.selectedGemA = null;
								this.selectedGemB = null;
								this.DoSwapMotionWithCheck(firstTile, secondTile, true);
								if ((this.tutorialController && this.tutorialController.IsTutorialHasSequence()) || !this.enableBlitz)
								{
									this.RemoveFunctionFromUpdateFunctionList(new PuzzleMain.PuzzleDelegate(this.UpdatePuzzleWaitForMove));
								}
							}
							else
							{
								this.DoSwapMotion(firstTile, secondTile);
							}
							return;
						}
					}
				}
			}
			if (Input.GetButtonDown("Fire1"))
			{
				RaycastHit2D hit2D3 = Physics2D.Raycast(this.gemCamera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
				if (hit2D3.transform != null)
				{
					Tile tempTile1 = (hit2D3.transform.gameObject.GetComponent(typeof(Tile)) as Tile);
					if (tempTile1 && !tempTile1.IsAnimating() && tempTile1.Type != Tile.TileType.kBlocker && tempTile1.IsEnabled && !tempTile1.InTransition)
					{
						if (this._puzzleHint != null && this._puzzleHint.enabled)
						{
							this._puzzleHint.DisplayMatchHint(false);
						}
						UnityEngine.Object.Destroy(this._currentIndicator);
						// A first tap, or a tap that is not next to the selected gem, becomes the
						// new selection. A tap next to the selection attempts the swap.
						if (this.selectedGemA == null || !this.selectedGemA.GetComponent<Tile>().IsAdjacent(hit2D3.transform.gameObject))
						{
							this.selectedGemA = hit2D3.transform.gameObject;
							this._currentIndicator = (UnityEngine.Object.Instantiate(this._indicator, new UnityEngine.Vector3(hit2D3.transform.gameObject.transform.position.x, hit2D3.transform.gameObject.transform.position.y, -10f), base.transform.rotation) as UnityEngine.GameObject);
							if (this._puzzleHint != null && this._puzzleHint.enabled)
							{
								this._puzzleHint.TimerEnabled = true;
							}
						}
						else
						{
							this.selectedGemB = hit2D3.transform.gameObject;
							Tile tempTile2 = (this.selectedGemB.GetComponent(typeof(Tile)) as Tile);
							bool secondGemIsEnabled = !tempTile2.IsAnimating() && tempTile2.Type != Tile.TileType.kBlocker && !tempTile2.InTransition;
							if (this.IsInAttackingBots(this.selectedGemA) || this.IsInAttackingBots(this.selectedGemB) || this.selectedGemA == this.selectedGemB)
							{
								this.selectedGemA = null;
								this.selectedGemB = null;
								if (this._puzzleHint != null && this._puzzleHint.enabled)
								{
									this._puzzleHint.TimerEnabled = true;
								}
								return;
							}
							if (secondGemIsEnabled)
							{
								Tile t1 = (this.selectedGemA.GetComponent(typeof(Tile)) as Tile);
								Tile t2 = (this.selectedGemB.GetComponent(typeof(Tile)) as Tile);
								if (t1.IsAdjacent(t2))
								{
									specialGemTriggered = this.IsMatchingHyperTile(ref this.selectedGemA, ref this.selectedGemB);
									if (specialGemTriggered)
									{
										this.player.ChargeSkills();
									}
									else if (this.IsSpecialGemsCombined(ref this.selectedGemA, ref this.selectedGemB))
									{
										this.player.ChargeSkills();
									}
									if (this._enableMatching)
									{
										if ((this.tutorialController && this.tutorialController.IsTutorialHasSequence()) || !this.enableBlitz)
										{
											this.RemoveFunctionFromUpdateFunctionList(new PuzzleMain.PuzzleDelegate(this.UpdatePuzzleWaitForMove));
										}
										this.DoSwapMotionWithCheck(t1, t2, true);
									}
									else
									{
										this.DoSwapMotion(t1, t2);
									}
									this.selectedGemA = null;
									this.selectedGemB = null;
								}
								UnityEngine.Object.Destroy(this._currentIndicator);
							}
							else if (this._puzzleHint != null && this._puzzleHint.enabled)
							{
								this._puzzleHint.TimerEnabled = true;
							}
						}
					}
				}
				// A tap also hits enemies through the enemy camera, setting the next attack target
				// even on a frame spent on gems.
				RaycastHit2D hit2D2 = Physics2D.Raycast(this.enemyCamera.ScreenToWorldPoint(Input.mousePosition), Vector2.zero);
				if (hit2D2.transform != null)
				{
					this._targetManager.SetAsNextTarget(hit2D2.transform.gameObject);
				}
			}
		}
	}

	private void FizzleMatches()
	{
		foreach (PlayerCard playerCard in this.battleManager.PlayerCardsList)
		{
			playerCard.Reset();
		}
	}

	/// <summary>
	/// currentGemState remembers the last setting; null slots and objects without a Tile are
	/// skipped.
	/// </summary>
	public void SetGemState(bool isEnabled)
	{
		this.currentGemState = isEnabled;
		GameObject[,] gems = this.gemArray;
		int width = gems.GetLength(0);
		int height = gems.GetLength(1);
		for (int i = 0; i < width; i++)
		{
			for (int j = 0; j < height; j++)
			{
				GameObject gem = gems[i, j];
				if (!(gem == null))
				{
					Tile tile = gem.GetComponent<Tile>();
					if (tile)
					{
						tile.SetGemEnabled(isEnabled);
					}
				}
			}
		}
	}

	public int GetCurrentlyRunningUpdateFunctions()
	{
		return this.updateFunctionList.Count;
	}

	/// <summary>
	/// Waits one second before saving, so callers can start it as a coroutine and carry on.
	/// </summary>
	public IEnumerator DelayedSave()
	{
		yield return new WaitForSeconds(1f);
		D.Log("Saving");
		this.DoSaveState(null);
		yield break;
	}

	/// <summary>
	/// Walks the power gem's row (Y fixed, X from 0 to the last column). It skips hyper-gem
	/// targets, empty tiles and both bomb-child powers, so a bomb remnant in the row is not burst
	/// again. The stripe effect is then given the row's first and last cells as its two horizontal
	/// ends.
	/// </summary>
	private void GetAffectedTilesForStripedHorizontal(Tile powerGem, List<GameObject> affectedTiles)
	{
		int y = powerGem.Y;
		for (int i = 0; i <= this.gemArray.GetUpperBound(0); i++)
		{
			GameObject gem = this.gemArray[i, y];
			if (!this.hyperGemTargets.Contains(gem))
			{
				Tile tile = gem.GetComponent<Tile>();
				if (tile.Type != Tile.TileType.kEmpty && tile.Power != Tile.TilePower.kBombChild && tile.Power != Tile.TilePower.kBombChildBigger)
				{
					this.AddToBurstingGems(gem, false);
					affectedTiles.Add(gem);
				}
			}
		}
		this.battleManager.RegisterMatch(affectedTiles, false, false);
		GameObject stripeEffect = UnityEngine.Object.Instantiate(this._stripeActivationPrefab, powerGem.transform.position, powerGem.transform.rotation) as GameObject;
		stripeEffect.GetComponent<StripeActivation>().Init(this.gemArray[0, powerGem.Y], this.gemArray[this.gemArray.GetUpperBound(0), y], null, null);
	}

	/// <summary>
	/// Column version of the horizontal stripe: X is fixed and Y runs from 0 to the last row. The
	/// effect gets the column's end cells in its last two slots, the top index first.
	/// </summary>
	private void GetAffectedTilesForStripedVertical(Tile powerGem, List<GameObject> affectedTiles)
	{
		int x = powerGem.X;
		for (int i = 0; i <= this.gemArray.GetUpperBound(1); i++)
		{
			GameObject gem = this.gemArray[x, i];
			Tile tile = gem.GetComponent<Tile>();
			if (!this.hyperGemTargets.Contains(gem))
			{
				if (tile.Type != Tile.TileType.kEmpty && tile.Power != Tile.TilePower.kBombChild && tile.Power != Tile.TilePower.kBombChildBigger)
				{
					this.AddToBurstingGems(gem, false);
					affectedTiles.Add(gem);
				}
			}
		}
		this.battleManager.RegisterMatch(affectedTiles, false, false);
		GameObject stripeEffect = UnityEngine.Object.Instantiate(this._stripeActivationPrefab, powerGem.transform.position, powerGem.transform.rotation) as GameObject;
		stripeEffect.GetComponent<StripeActivation>().Init(null, null, this.gemArray[x, this.gemArray.GetUpperBound(1)], this.gemArray[x, 0]);
	}

	/// <summary>
	/// Bursts the 3×3 square around the power gem, clipped to the board, without the gem itself.
	/// For example, at X=0, Y=3 the columns -1..1 clip to 0..1 and the rows cover 2..4, which
	/// leaves 6 cells minus the centre, so 5 tiles.
	/// </summary>
	private void GetAffectedTilesForBomb(Tile powerGem, List<GameObject> affectedTiles)
	{
		for (int i = 0; i <= this.gemArray.GetUpperBound(0); i++)
		{
			if (i >= powerGem.X - 1 && i <= powerGem.X + 1)
			{
				for (int j = 0; j <= this.gemArray.GetUpperBound(1); j++)
				{
					if (j >= powerGem.Y - 1 && j <= powerGem.Y + 1)
					{
						GameObject gem = this.gemArray[i, j];
						Tile hitTile = gem.GetComponent<Tile>();
						if (hitTile.Type != Tile.TileType.kEmpty && hitTile.Power != Tile.TilePower.kBombChild && hitTile.Power != Tile.TilePower.kBombChildBigger)
						{
							if (hitTile.X != powerGem.X || hitTile.Y != powerGem.Y)
							{
								this.AddToBurstingGems(gem, false);
								affectedTiles.Add(gem);
							}
						}
					}
				}
			}
		}
		GameObject bombEffect = UnityEngine.Object.Instantiate(BattlePrefabsManager.Instance._bombParticleEffect, powerGem.transform.position + new Vector3(0f, 0f, -0.5f), powerGem.transform.rotation) as GameObject;
		this.battleManager.RegisterMatch(affectedTiles, false, false);
		if (null != MonoSingleton<GemFactory>.instance)
		{
			// The centre is replaced in gemArray by a kBombChild gem of the same type. Its
			// ExtraActionDone is false, so it can act again, and the old tile has CreateEmptyGem
			// cleared.
			Tile tile = MonoSingleton<GemFactory>.instance.InstantiateNewGem(powerGem.transform.position, powerGem.X, powerGem.Y, powerGem.Type, Tile.TilePower.kBombChild, 0);
			powerGem.CreateEmptyGem = false;
			tile.ExtraActionDone = false;
			this.gemArray[powerGem.X, powerGem.Y] = tile.gameObject;
		}
	}

	/// <summary>
	/// Same 3×3 area as the bomb, except that hyper-gem targets are skipped and the centre is not
	/// excluded by position; the power filter already excludes a bomb-child centre.
	/// </summary>
	private void GetAffectedTilesForBombChild(Tile powerGem, List<GameObject> affectedTiles)
	{
		for (int i = 0; i <= this.gemArray.GetUpperBound(0); i++)
		{
			if (i >= powerGem.X - 1 && i <= powerGem.X + 1)
			{
				for (int j = 0; j <= this.gemArray.GetUpperBound(1); j++)
				{
					if (j >= powerGem.Y - 1 && j <= powerGem.Y + 1)
					{
						GameObject gem = this.gemArray[i, j];
						Tile tile = gem.GetComponent<Tile>();
						if (null != tile)
						{
							if (tile.Type != Tile.TileType.kEmpty && tile.Power != Tile.TilePower.kBombChild && tile.Power != Tile.TilePower.kBombChildBigger)
							{
								if (!this.hyperGemTargets.Contains(gem))
								{
									this.AddToBurstingGems(gem, false);
									affectedTiles.Add(gem);
								}
							}
						}
					}
				}
			}
		}
		this.battleManager.RegisterMatch(affectedTiles, false, false);
		GameObject bombEffect = UnityEngine.Object.Instantiate(BattlePrefabsManager.Instance._bombParticleEffect, powerGem.transform.position + new Vector3(0f, 0f, -0.5f), powerGem.transform.rotation) as GameObject;
	}

	/// <summary>
	/// Bursts a 5×5 square, clipped to the board. Unlike the 3×3 versions it does not check
	/// hyper-gem targets.
	/// </summary>
	private void GetAffectedTilesForBombChildBigger(Tile powerGem, List<GameObject> affectedTiles)
	{
		for (int i = 0; i <= this.gemArray.GetUpperBound(0); i++)
		{
			if (i >= powerGem.X - 2 && i <= powerGem.X + 2)
			{
				for (int j = 0; j <= this.gemArray.GetUpperBound(1); j++)
				{
					if (j >= powerGem.Y - 2 && j <= powerGem.Y + 2)
					{
						GameObject gem = this.gemArray[i, j];
						Tile tile = gem.GetComponent<Tile>();
						if (tile.Type != Tile.TileType.kEmpty && tile.Power != Tile.TilePower.kBombChild && tile.Power != Tile.TilePower.kBombChildBigger)
						{
							this.AddToBurstingGems(gem, false);
							affectedTiles.Add(gem);
						}
					}
				}
			}
		}
		this.battleManager.RegisterMatch(affectedTiles, false, false);
	}

	/// <summary>
	/// Clears powerGemA's whole row, then its whole column. The Contains check keeps the crossing
	/// cell from appearing twice in affectedTiles.
	/// </summary>
	private void GetAffectedTilesForDualStripe(Tile powerGemA, Tile powerGemB, List<GameObject> affectedTiles)
	{
		for (int i = 0; i <= this.gemArray.GetUpperBound(0); i++)
		{
			GameObject gem = this.gemArray[i, powerGemA.Y];
			if (gem.GetComponent<Tile>().Type != Tile.TileType.kEmpty)
			{
				this.AddToBurstingGems(gem, false);
				affectedTiles.Add(gem);
			}
		}
		for (int j = 0; j <= this.gemArray.GetUpperBound(1); j++)
		{
			GameObject columnGem = this.gemArray[powerGemA.X, j];
			if (columnGem.GetComponent<Tile>().Type != Tile.TileType.kEmpty)
			{
				this.AddToBurstingGems(columnGem, false);
				if (!affectedTiles.Contains(columnGem))
				{
					affectedTiles.Add(columnGem);
				}
			}
		}
	}

	/// <summary>
	/// A cell is hit when its X is within two of either gem's X and its Y is within two of either
	/// gem's Y. For example, gems at (2,2) and (3,3) give X 0..5 by Y 0..5, a 6×6 block. Both power
	/// gems themselves are left out.
	/// </summary>
	private void GetAffectedTilesForDualBomb(Tile powerGemA, Tile powerGemB, List<GameObject> affectedTiles)
	{
		for (int i = 0; i <= this.gemArray.GetUpperBound(0); i++)
		{
			if ((i >= powerGemA.X - 2 && i <= powerGemA.X + 2) || (i >= powerGemB.X - 2 && i <= powerGemB.X + 2))
			{
				for (int j = 0; j <= this.gemArray.GetUpperBound(1); j++)
				{
					if ((j >= powerGemA.Y - 2 && j <= powerGemA.Y + 2) || (j >= powerGemB.Y - 2 && j <= powerGemB.Y + 2))
					{
						GameObject gem = this.gemArray[i, j];
						Tile hitTile = gem.GetComponent<Tile>();
						if (hitTile.Type != Tile.TileType.kEmpty && hitTile.Power != Tile.TilePower.kBombChild && hitTile.Power != Tile.TilePower.kBombChildBigger && hitTile != powerGemA)
						{
							if (hitTile != powerGemB)
							{
								this.AddToBurstingGems(gem, false);
								affectedTiles.Add(gem);
							}
						}
					}
				}
			}
		}
		if (null != this.gemFactory)
		{
			// Each power gem is replaced in gemArray by a kBombChildBigger gem with
			// ExtraActionDone already true.
			Tile tile = this.gemFactory.InstantiateNewGem(powerGemA.transform.position, powerGemA.X, powerGemA.Y, powerGemA.Type, Tile.TilePower.kBombChildBigger, 0);
			powerGemA.CreateEmptyGem = false;
			tile.ExtraActionDone = true;
			this.gemArray[powerGemA.X, powerGemA.Y] = tile.gameObject;
			Tile tile2 = this.gemFactory.InstantiateNewGem(powerGemB.transform.position, powerGemB.X, powerGemB.Y, powerGemB.Type, Tile.TilePower.kBombChildBigger, 0);
			powerGemB.CreateEmptyGem = false;
			tile2.ExtraActionDone = true;
			this.gemArray[powerGemB.X, powerGemB.Y] = tile2.gameObject;
		}
	}

	/// <summary>
	/// Input is accepted only while UpdatePuzzleWaitForMove is on the update list. A new delegate
	/// matches because delegate equality compares the target and the method.
	/// </summary>
	public bool CanPerformAction()
	{
		return this.updateFunctionList.Contains(new PuzzleDelegate(this.UpdatePuzzleWaitForMove));
	}

	/// <summary>
	/// Enabling adds the wait-for-move step directly, without the checks in
	/// AddPuzzleWaitForMoveWithChecks.
	/// </summary>
	public void SetInputOnBoardEnabled(bool enabled)
	{
		this.disableInputOnBoard = !enabled;
		if (this.disableInputOnBoard)
		{
			this.RemoveFunctionFromUpdateFunctionList(new PuzzleDelegate(this.UpdatePuzzleWaitForMove));
		}
		else
		{
			this.AddFunctionToUpdateFunctionList(new PuzzleDelegate(this.UpdatePuzzleWaitForMove), false);
		}
	}

	private bool IsGettingSwap(GameObject gem)
	{
		bool result = false;
		foreach (SwapPair swapPair in this.swapPairList)
		{
			if (gem == swapPair.gemA || gem == swapPair.gemB)
			{
				result = true;
				break;
			}
		}
		return result;
	}

	private bool IsInAttackingBots(GameObject checkee)
	{
		return this._burstingGems.Contains(checkee);
	}

	/// <summary>
	/// Reward types 2 and 3 fly to the daruma display and type 4 flies to the coins display;
	/// anything else is removed and destroyed at once. The loop runs over a copy because that
	/// branch removes items from OnScreenLoot.
	/// </summary>
	private void TransitionFlyLootToHUD()
	{
		if (this.OnScreenLoot.Count == 0)
		{
			this.OnLootHandled();
			return;
		}
		List<GameObject> lootCopy = new List<GameObject>(this.OnScreenLoot);
		bool anyFlying = false;
		foreach (GameObject lootObject in lootCopy)
		{
			BattleLoot battleLoot = lootObject.GetComponent<BattleLoot>();
			MMasterLoot loot = battleLoot.Loot;
			switch (loot.RewardType)
			{
			case 2:
				battleLoot.MoveLootToObject(this.lootDarumaHUD.gameObject, new BattleLoot.OnMoveLootFinished(this.TransitionGetLoot));
				anyFlying = true;
				break;
			case 3:
				battleLoot.MoveLootToObject(this.lootDarumaHUD.gameObject, new BattleLoot.OnMoveLootFinished(this.TransitionGetLoot));
				anyFlying = true;
				break;
			case 4:
				battleLoot.MoveLootToObject(this.lootCoinsHUD.gameObject, new BattleLoot.OnMoveLootFinished(this.TransitionGetLoot));
				anyFlying = true;
				break;
			case 5:
			default:
				this.OnScreenLoot.Remove(lootObject.gameObject);
				UnityEngine.Object.Destroy(lootObject.gameObject);
				break;
			}
		}
		// When nothing is flying, no TransitionGetLoot callback will arrive, so the wave is
		// finished here instead.
		if (!anyFlying)
		{
			this.OnLootHandled();
		}
	}

	/// <summary>
	/// Called when a flying loot piece arrives. It adds the reward to battleData, updates and
	/// pulses the matching counter, then removes and destroys the piece. The call that empties
	/// OnScreenLoot finishes the wave through OnLootHandled.
	/// </summary>
	public void TransitionGetLoot(TweenEvent data)
	{
		if (data.parms == null || this.battleData == null)
		{
			return;
		}
		BattleLoot battleLoot = (data.parms as object[])[0] as BattleLoot;
		MMasterLoot loot = battleLoot.Loot;
		switch (loot.RewardType)
		{
		case 2:
		{
			MEvolutionMaterial material = this.GetMaterial((uint)loot.EvolveMaterialId);
			if (material != null)
			{
				this.battleData.materials_gained.Add(material);
				if (this.lootDarumaLabelHUD && this.lootDarumaHUD)
				{
					// The daruma counter shows materials and units together, for example 2
					// materials and 1 unit show "3".
					this.lootDarumaLabelHUD.text = (this.battleData.materials_gained.Count + this.battleData.units_gained.Count).ToString();
					this.OnTweenHUD(this.lootDarumaHUD.gameObject);
					this.OnTweenHUD(this.lootDarumaLabelHUD.gameObject);
				}
			}
			break;
		}
		case 3:
		{
			Unit unit = new Unit(battleLoot.GetComponent<BattleLoot>().unitIdThatDropped);
			if (unit != null)
			{
				this.battleData.units_gained.Add(unit);
				if (this.lootDarumaLabelHUD && this.lootDarumaHUD)
				{
					this.lootDarumaLabelHUD.text = (this.battleData.materials_gained.Count + this.battleData.units_gained.Count).ToString();
					this.OnTweenHUD(this.lootDarumaHUD.gameObject);
					this.OnTweenHUD(this.lootDarumaLabelHUD.gameObject);
				}
			}
			break;
		}
		case 4:
		{
			// A coin drop is worth the level's Money, or the loot's own ln value in events. A
			// value of zero or less adds nothing.
			int coins = this.battleData.GetLevelStats().Money;
			if (QuestStatus.isEvent)
			{
				coins = loot.ln;
			}
			if (coins > 0)
			{
				this.battleData.coins_gained += (uint)coins;
				if (this.lootCoinsLabelHUD && this.lootCoinsHUD)
				{
					this.lootCoinsLabelHUD.text = this.battleData.coins_gained.ToString();
					this.OnTweenHUD(this.lootCoinsLabelHUD.gameObject);
					this.OnTweenHUD(this.lootCoinsHUD.gameObject);
				}
			}
			break;
		}
		}
		this.OnScreenLoot.Remove(battleLoot.gameObject);
		UnityEngine.Object.Destroy(battleLoot.gameObject);
		GameUtility.GetGamePlayer().IsDirty = true;
		if (this.OnScreenLoot.Count == 0)
		{
			this.OnLootHandled();
		}
	}

	/// <summary>
	/// The last wave goes to victory; any other wave queues the next wave start and, in events,
	/// reports the current wave to the server.
	/// </summary>
	private void OnLootHandled()
	{
		if (this.waveManager.IsLastWave())
		{
			this.characterMeshController.TriggerHappyBig();
			this.AddFunctionToTransitionFunctionList(new PuzzleDelegate(this.TransitionVictory), false);
		}
		else
		{
			this.characterMeshController.TriggerHappyBig();
			this.AddFunctionToTransitionFunctionList(new PuzzleDelegate(this.TransitionWaveStart), false);
			if (QuestStatus.isEvent)
			{
				GamePlayer gamePlayer = GameUtility.GetGamePlayer();
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				int value = (this.battleData != null) ? this.battleData.curr_wave : 0;
				dictionary.Add("event_mission_id", gamePlayer.event_mission_id);
				dictionary.Add("event_type", gamePlayer.event_type);
				dictionary.Add("current_wave", value);
				Service.Get<ServerService>().EventProgress(dictionary, 0, null);
			}
		}
	}

	/// <summary>
	/// Pulses the object to 1.25 times its size over 0.25 seconds, then back. Both targets are
	/// taken from the scale at the moment of the call.
	/// </summary>
	private void OnTweenHUD(GameObject hudObject)
	{
		Sequence sequence = new Sequence();
		sequence.Append(HOTween.To(hudObject.transform, 0.25f, new TweenParms().Prop("localScale", hudObject.transform.localScale * 1.25f)));
		sequence.Append(HOTween.To(hudObject.transform, 0.25f, new TweenParms().Prop("localScale", hudObject.transform.localScale)));
		sequence.Play();
	}

	/// <summary>
	/// Scans the whole evolution material table without stopping early, so the last entry with a
	/// matching ID wins; null is returned when none matches.
	/// </summary>
	public MEvolutionMaterial GetMaterial(uint matid)
	{
		MetaTable<MEvolutionMaterial> metaTable = (MetaTable<MEvolutionMaterial>)GameUtility.GetMetaManager().GetMetaTable("evo_material_list");
		MEvolutionMaterial result = null;
		foreach (KeyValuePair<string, MEvolutionMaterial> keyValuePair in metaTable.data)
		{
			if (keyValuePair.Value.ID == matid)
			{
				result = keyValuePair.Value;
			}
		}
		return result;
	}

	/// <summary>
	/// Tests a swap on a copy of the grid. Array.Copy copies the GameObject references element by
	/// element, so the tiles are shared with the real board.
	/// </summary>
	private bool TestIfWillGenerateMatches(GameObject a, GameObject b)
	{
		GameObject[,] destinationArray = new GameObject[this._gridWidth, this._gridHeight];
		Array.Copy(this.gemArray, destinationArray, this.gemArray.GetLength(0) * this.gemArray.GetLength(1));
		Tile tileA = a.GetComponent<Tile>();
		Tile tileB = b.GetComponent<Tile>();
		int x = tileA._x;
		int y = tileA._y;
		int x2 = tileB._x;
		int y2 = tileB._y;
		destinationArray[x, y] = b;
		// SetIndices changes the shared Tile components, so FindMatch sees the swapped positions.
		destinationArray[x, y].GetComponent<Tile>().SetIndices(x, y);
		destinationArray[x2, y2] = a;
		destinationArray[x2, y2].GetComponent<Tile>().SetIndices(x2, y2);
		List<PuzzleMain.MatchClass> matches = this.FindMatch(destinationArray);
		// Putting the indices back undoes that change, so the live tiles keep their real
		// coordinates after the test.
		destinationArray[x, y].GetComponent<Tile>().SetIndices(x2, y2);
		destinationArray[x2, y2].GetComponent<Tile>().SetIndices(x, y);
		return matches.Count > 0;
	}
}
