/*
 * Resolves a swap of power gems and everything that follows it on the puzzle board. A combined
 * swap first plays a hero or ultimate animation while a blocker holds input. It then turns the
 * pair into a list of gems to burst, registers that list with the battle manager and waits for
 * bursting to end. Each burst runs as its own coroutine: it raises _animHoldCount, weakens
 * neighbouring encrypt gems and fires extra actions. TransitionPowerUpMyBots then grants action
 * points with trail tweens, and once no holds remain the board is refilled, dropped and animated
 * before the combo check, while TransitionEnemyAttack opens the enemy phase.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using EvbeDor;

public partial class PuzzleMain : MonoBehaviour
{
    #region Swap Mechanics

    // Called when an input (swap) has been done and we have to check whether or not it gets resolved.
    IEnumerator ShowCharacterAnimationThenDoAction()
    {
        Tile tileA = _swappedGemA.GetComponent<Tile>();
        Tile tileB = _swappedGemB.GetComponent<Tile>();

        // Two hyper gems end the coroutine at once, before any counter, blocker or animation runs,
        // so the swap fields and the indicator are left exactly as they were.
        if ((tileA._power == Tile.TilePower.kHyper) && (tileB._power == Tile.TilePower.kHyper)) {
            yield break;
        }

        // Each gem is counted on its own. A stripe swapped with a bomb adds one to GemBurstLine
        // and one to GemBurstBlaster, and two stripes add two line bursts.
        switch (tileA.Power) {
            case Tile.TilePower.kHorizontal:
            case Tile.TilePower.kVertical:
                BattleAchievementTracker.Instance.GemBurstLine++;
                break;
            case Tile.TilePower.kBomb:
                BattleAchievementTracker.Instance.GemBurstBlaster++;
                break;
        }

        switch (tileB.Power) {
            case Tile.TilePower.kHorizontal:
            case Tile.TilePower.kVertical:
                BattleAchievementTracker.Instance.GemBurstLine++;
                break;
            case Tile.TilePower.kBomb:
                BattleAchievementTracker.Instance.GemBurstBlaster++;
                break;
        }

        CharacterAnimType animType = CharacterAnimType.Idle;
        if (((tileA.Power == Tile.TilePower.kVertical) || 
             (tileA.Power == Tile.TilePower.kHorizontal)) &&
            ((tileB.Power == Tile.TilePower.kVertical) || 
             (tileB.Power == Tile.TilePower.kHorizontal))) {
            animType = (CharacterAnimType)UnityEngine.Random.Range(1, 2);
        } else if ((tileA._power == Tile.TilePower.kBomb) && 
                     ((tileB._power == Tile.TilePower.kHorizontal) || (tileB._power == Tile.TilePower.kVertical)) || 
                   ((tileB._power == Tile.TilePower.kBomb) && 
                     ((tileA._power == Tile.TilePower.kHorizontal) || (tileA._power == Tile.TilePower.kVertical)))) {
            animType = (CharacterAnimType)UnityEngine.Random.Range(3, 4);
        } else if ((tileA._power == Tile.TilePower.kBomb) && (tileB._power == Tile.TilePower.kBomb)) {
            animType = (CharacterAnimType)UnityEngine.Random.Range(3, 4);
        }

        // just so we don't wait indefinitely for it since the gem explosions are isn't really 
        // finished at this point
        PuzzleBlocker.Instance.SetBlockerActive(true, true);
        // The hero animation is picked at random, not from the gem powers; the loop below only
        // waits for the mesh controller to report idle again.
        characterMeshController.StartRandomHeroAnimation();

        // Gems are switched off for the length of the animation and switched back on afterwards,
        // paired with the input blocker raised just above.
        SetGemState(false);
        // One fixed-update yield first gives the animation a step to leave the idle state before
        // IsIdle is polled, so the loop does not see the old idle state and exit at once.
        yield return new WaitForFixedUpdate();

        while (!characterMeshController.IsIdle()) {
            yield return new WaitForFixedUpdate();
        }

        SetGemState(true);
        PuzzleBlocker.Instance.SetBlockerActive(false);

        // Marking both gems as done makes AddToBurstingGemsCoroutine skip DoTileExtraAction for
        // them, so their single stripe or bomb effect does not fire on top of the combined effect
        // chosen below.
        tileA.ExtraActionDone = true;
        tileB.ExtraActionDone = true;

        List<GameObject> affectedTiles = new List<GameObject>();
        // Any mix of horizontal and vertical counts as a dual stripe; the helper fills
        // affectedTiles with the cells the pair clears.
        if (((tileA.Power == Tile.TilePower.kVertical) || 
             (tileA.Power == Tile.TilePower.kHorizontal)) &&
            ((tileB.Power == Tile.TilePower.kVertical) || 
             (tileB.Power == Tile.TilePower.kHorizontal))) {
            GetAffectedTilesForDualStripe(tileA, tileB, affectedTiles);
        } else if ((tileA._power == Tile.TilePower.kBomb) && 
                     ((tileB._power == Tile.TilePower.kHorizontal) || (tileB._power == Tile.TilePower.kVertical)) || 
                   ((tileB._power == Tile.TilePower.kBomb) && 
                     ((tileA._power == Tile.TilePower.kHorizontal) || (tileA._power == Tile.TilePower.kVertical)))) {
            // The stripe-plus-bomb combination is handed entirely to DoAnimForStripeAndBomb and
            // this coroutine stops. Nothing below runs for it, including the clearing of the swap
            // fields and the indicator.
            StartCoroutine(DoAnimForStripeAndBomb(tileA, tileB));
            yield break;
        } else if ((tileA._power == Tile.TilePower.kBomb) && (tileB._power == Tile.TilePower.kBomb)) {
            GetAffectedTilesForDualBomb(tileA, tileB, affectedTiles);
        }
        
        // Unity's boolean test is false for a destroyed object as well as for null, so a swapped
        // gem already removed is skipped. Added gems join affectedTiles so they count toward the
        // registered match.
        if (_swappedGemA) {
            AddToBurstingGems(_swappedGemA);
            affectedTiles.Add(_swappedGemA);
        }

        if (_swappedGemB) {
            AddToBurstingGems(_swappedGemB);
            affectedTiles.Add(_swappedGemB);
        }

        battleManager.RegisterMatch(affectedTiles);

        // if ever we use status effect skills, this class will be attached to PuzzleMain
        if (gameObject.GetComponent<StatusEffectPowerCellGenerator>()) {
            StatusEffectPowerCellGenerator powerCellGenerator = GetComponent<StatusEffectPowerCellGenerator>();
            // When a power cell is due, one random tile of the match is chosen. Random.Range with
            // int arguments excludes the upper bound, so with 5 affected tiles the index runs from
            // 0 to 4.
            if (powerCellGenerator.GeneratePowerCell()) {
                int randomIndex = UnityEngine.Random.Range(0, affectedTiles.Count);
                Tile.TilePower[] powerArray = new Tile.TilePower[]{
                    Tile.TilePower.kVertical,
                    Tile.TilePower.kHorizontal,
                    Tile.TilePower.kBomb
                };

                GameObject replacee = affectedTiles[randomIndex];
                // Each of the three powers has an equal chance because the index spans 0 to
                // powerArray.Length minus one.
                Tile.TilePower randomTilePower = powerArray[UnityEngine.Random.Range(0, powerArray.Length)];

                Tile oldTile = replacee.GetComponent<Tile>();

                if (null != MonoSingleton<GemFactory>.instance) {
                    // The new gem copies the burst tile's position, grid indices and colour but
                    // carries the rolled power.
                    Tile newGem = MonoSingleton<GemFactory>.instance.InstantiateNewGem(
                        replacee.transform.position,
                        oldTile._x,
                        oldTile._y,
                        oldTile._tileType,
                        randomTilePower
                    );

                    // The gem is kept inactive and queued in _specialTiles, and
                    // TransitionPowerUpMyBots calls PlaceSpecialGems after processing the burst.
                    // MarkAsDone is only reached when the gem factory exists.
                    newGem.gameObject.SetActive(false);
                    _specialTiles.Add(newGem.gameObject);
                    powerCellGenerator.MarkAsDone();
                }
            }
        }

        // The swap is cleared and the indicator destroyed only after the match is registered,
        // because the steps above still read _swappedGemA and _swappedGemB.
        _swappedGemA = null;
        _swappedGemB = null;

        Destroy(_currentIndicator);
        // From here the burst coroutines started by AddToBurstingGems run on their own, and
        // WaitForBurstingToFinish takes over the flow.
        StartCoroutine(WaitForBurstingToFinish());
    }

    void TransitionHyperBotAnimation()
    {
        // Only starts the hyper coroutine; this method returns at once while the coroutine
        // continues over later frames.
        StartCoroutine(ShowCharacterAnimationThenDoActionForHyper());
    }

    // Called when an input (swap) has been done and we have to check whether or not it gets resolved.
    IEnumerator ShowCharacterAnimationThenDoActionForHyper()
    {
        List<GameObject> matchedTiles = null;

        // The gem whose power is kHyper becomes hyperGem; if tileA is not hyper, tileB takes that
        // role.
        Tile tileA = _swappedGemA.GetComponent<Tile>();
        Tile tileB = _swappedGemB.GetComponent<Tile>();

        Tile hyperGem = null;
        Tile otherGem = null;

        if (tileA.Power == Tile.TilePower.kHyper) {
            hyperGem = tileA;
            otherGem = tileB;
        } else {
            hyperGem = tileB;
            otherGem = tileA;
        }

        // play some basic animation here
        CharacterAnimType animType = CharacterAnimType.Idle;
        // The partner's power picks the animation. A stripe gives Power1, a bomb or another hyper
        // gives Power2, and a plain gem keeps Idle, which skips both the animation and the
        // blocker.
        if ((otherGem.Power == Tile.TilePower.kVertical) ||
            (otherGem.Power == Tile.TilePower.kHorizontal)) {
            animType = CharacterAnimType.Power1;
            BattleAchievementTracker.Instance.GemBurstLine++;
        } else if (otherGem.Power == Tile.TilePower.kBomb) {
            animType = CharacterAnimType.Power2;
            BattleAchievementTracker.Instance.GemBurstBlaster++;
        } else if (otherGem.Power == Tile.TilePower.kHyper) {
            animType = CharacterAnimType.Power2;
        }

        if (animType != CharacterAnimType.Idle) {
            // just so we don't wait indefinitely for it since the gem explosions are isn't really 
            // finished at this point
            PuzzleBlocker.Instance.SetBlockerActive(true, true);
            // Equal powers take the dual-hyper path, which plays the ultimate animation and its
            // sound instead of a hero animation.
            if (tileA.Power == tileB.Power) {
                // dual hyper usage here
                isUltimateAnimating = true;
                Service.Get<SoundService>().Play("SFX_ALL_ANIM_1", SoundOpt.None, string.Empty, true, 1f, 1f, 128, 0f, false);
                ultimateAnimation.gameObject.SetActive(true);
                yield return new WaitForFixedUpdate();
                // isUltimateAnimating is set just above and must be cleared elsewhere when the
                // ultimate animation ends; until then this coroutine keeps waiting.
                while (isUltimateAnimating) {
                    yield return new WaitForFixedUpdate();
                }
            } else {
                characterMeshController.StartRandomHeroAnimation();
                yield return new WaitForFixedUpdate();
                while (!characterMeshController.IsIdle()) {
                    yield return new WaitForFixedUpdate();
                }
            }

            PuzzleBlocker.Instance.SetBlockerActive(false);
        }

        // Both fields are cleared on every hyper swap, so a previous swap's trigger never carries
        // into this one; only the stripe branch sets tileTriggerForHyperStripe again.
        tileHyperCombinedWithBomb = null;
        tileTriggerForHyperStripe = null;

        // Equal powers go to DoubleHyperActivation, which takes over the rest of the resolution.
        if (otherGem.Power == hyperGem.Power) {
            StartCoroutine(DoubleHyperActivation(otherGem, hyperGem));
            yield break;
        } else if ((otherGem.Power == Tile.TilePower.kVertical) || 
                   (otherGem.Power == Tile.TilePower.kHorizontal)) {
            // The stripe gem is remembered as the trigger, and hyperGemTargets is emptied so it
            // holds only this activation's converted gems.
            tileTriggerForHyperStripe = otherGem;
            hyperGemTargets.Clear();

            // Every board cell is scanned except the hyper gem's own. Each gem of the stripe's
            // colour is destroyed and replaced in gemArray by a new gem of that colour at the same
            // position.
            for (int i = 0; i <= gemArray.GetUpperBound(0); i++) {
                for (int j = 0; j <= gemArray.GetUpperBound(1); j++) {
                    Tile tile = gemArray[i, j].GetComponent<Tile>();
                    if (tile == hyperGem) {
                        continue;
                    }

                    if (otherGem.IsSameColor(tile)) {
                        // The roll runs from 0 to 98 because the upper bound is exclusive. An odd
                        // roll gives kBombChild and an even roll gives kBomb, so 37 gives a bomb
                        // child and 98 gives a bomb.
                        int roll = UnityEngine.Random.Range(0, 99);
                        if (null != MonoSingleton<GemFactory>.instance) {
                            Tile newGem = MonoSingleton<GemFactory>.instance.InstantiateNewGem(
                                                new Vector3(tile.transform.position.x, tile.transform.position.y, 0f),
                                                tile.X,
                                                tile.Y,
                                                tile.Type,
                                                ((roll % 2) == 1) ? Tile.TilePower.kBombChild : Tile.TilePower.kBomb
                            );
                            Destroy(gemArray[i, j]);
                            gemArray[tile.X, tile.Y] = newGem.gameObject;
                            hyperGemTargets.Add(newGem.gameObject);
                        }
                    }
                }
            }
        
            // The hyper cell becomes an empty cell before the hyper gem goes. GenerateEmptyCell
            // reads the gem's position and indices, and the destroy is delayed by 0.075 seconds.
            gemArray[hyperGem.X, hyperGem.Y] = GenerateEmptyCell(hyperGem.gameObject);
            hyperGem.ExtraActionDone = true;

            // AddToBurstingGems runs the burst coroutine up to its first wait immediately, so
            // _animHoldCount is already raised when the loop below first checks it.
            AddToBurstingGems(hyperGem.gameObject);
            Destroy(hyperGem.gameObject, 0.075f);

            // wait for extra actions to finish
            while (_animHoldCount > 0) {
                yield return new WaitForFixedUpdate();
            }

            // This branch neither registers a match nor starts WaitForBurstingToFinish; it goes
            // straight to refilling the board once every hold is released.
            AddFunctionToTransitionFunctionList(new PuzzleDelegate(TransitionRegenGems));
            yield break;
        } else if (otherGem.Power == Tile.TilePower.kBomb) {
            // This follows the same flow as the stripe branch, but every gem of the bomb's colour
            // becomes a kBombChild with no roll, and tileTriggerForHyperStripe stays null.
            hyperGemTargets.Clear();

            for (int i = 0; i <= gemArray.GetUpperBound(0); i++) {
                for (int j = 0; j <= gemArray.GetUpperBound(1); j++) {
                    Tile tile = gemArray[i, j].GetComponent<Tile>();
                    if (tile == hyperGem) {
                        continue;
                    }

                    if (otherGem.IsSameColor(tile)) {
                        if (null != MonoSingleton<GemFactory>.instance) {
                            // Here the old object is destroyed before the new gem is made. The
                            // tile reference still works for the call below because Unity carries
                            // out Destroy later in the frame.
                            Destroy(gemArray[i, j]);
                            Tile newGem = MonoSingleton<GemFactory>.instance.InstantiateNewGem(
                                new Vector3(tile.transform.position.x, tile.transform.position.y, 0f),
                                tile.X,
                                tile.Y,
                                tile.Type,
                                Tile.TilePower.kBombChild
                            );
                            hyperGemTargets.Add(newGem.gameObject);
                            gemArray[tile.X, tile.Y] = newGem.gameObject;
                        }
                    }
                }
            }
            
            // clears out the hyper tile then schedule regeneration of tiles after explosion
            gemArray[hyperGem.X, hyperGem.Y] = GenerateEmptyCell(hyperGem.gameObject);
            hyperGem.ExtraActionDone = true;

            AddToBurstingGems(hyperGem.gameObject);
            Destroy(hyperGem.gameObject, 0.075f);

            // wait for extra actions to finish
            while (_animHoldCount > 0) {
                yield return new WaitForFixedUpdate();
            }

            AddFunctionToTransitionFunctionList(new PuzzleDelegate(TransitionRegenGems));
            yield break;
        } else {
            // match all tiles here 
            matchedTiles = MatchHyperTile(hyperGem, otherGem);
            // With a plain partner gem, every gem MatchHyperTile returns is burst, and the whole
            // list is registered as one match.
            foreach (GameObject go in matchedTiles) {
                AddToBurstingGems(go);
            }

            // register to battle manager
            battleManager.RegisterMatch(matchedTiles);

            // Only the first swapped gem whose tile type is kHyper is handled. It is marked done
            // so its burst skips DoTileExtraAction, then it is burst itself.
            if (_swappedGemA && (_swappedGemA.GetComponent<Tile>()._tileType == Tile.TileType.kHyper)) {
                _swappedGemA.GetComponent<Tile>().ExtraActionDone = true;
                AddToBurstingGems(_swappedGemA);
            } else if (_swappedGemB && (_swappedGemB.GetComponent<Tile>()._tileType == Tile.TileType.kHyper)) {
                _swappedGemB.GetComponent<Tile>().ExtraActionDone = true;
                AddToBurstingGems(_swappedGemB);
            }

            _swappedGemA = null;
            _swappedGemB = null;

            Destroy(_currentIndicator);
            StartCoroutine(WaitForBurstingToFinish());
        }
    }

    void HyperAutoActivate()
    {
        // Bursts whatever MostNumberOfGems returns and registers it as a match. Unlike the swap
        // paths, it touches neither the swap fields nor the indicator, and it does not start
        // WaitForBurstingToFinish.
        List<GameObject> matchedTiles = MostNumberOfGems();
        foreach (GameObject go in matchedTiles) {
            AddToBurstingGems(go);
        }

        battleManager.RegisterMatch(matchedTiles);
    }

    void UpdateHyperBotAnimation()
    {
    }

    #endregion

    // Once our bursting gems have finished animating, they're marked for destruction.
    void TransitionPowerUpMyBots()
    {
        // Entries that are null or already destroyed fail Unity's null comparison and are skipped.
        for (int i = 0; i < _burstingGems.Count; i++) {
            if (_burstingGems[i] == null) {
                continue;
            }

            Tile t = _burstingGems[i].GetComponent<Tile>();
            // Gems flagged CreateEmptyGem leave an empty cell in their slot, which RegenerateBoard
            // fills later; regeneration sets this flag on gems taken from boardSource.
            if (t.CreateEmptyGem) {
                gemArray[t.X, t.Y] = GenerateEmptyCell(_burstingGems[i]);
            }

            // handles cleanup
            Destroy(_burstingGems[i], 0.125f);

            // Action points are granted here at once with false. They are granted again with true
            // when the trail tween completes, so each matching card gets both calls for every gem.
            IncrementUnitAP(t);
            AddTrailEffectAfterGemBurstThenUpdateLabel(t);
        }

        // Special gems are placed after every burst has been processed and before the list is
        // cleared. UpdatePowerUpMyBots then waits on _animHoldCount before regeneration starts.
        PlaceSpecialGems();
        _burstingGems.Clear();
        AddFunctionToUpdateFunctionList(new PuzzleDelegate(UpdatePowerUpMyBots));
    }

    private void AddTrailEffectAfterGemBurstThenUpdateLabel(Tile t)
    {
        // Only cards of the gem's type get a trail, plus cards whose IsRallying delegate is set
        // and returns true for that type; IncrementUnitAP uses the same filter.
        foreach (PlayerCard pc in battleManager.PlayerCardsList) {
            if ((pc.Type != t.Type) && (!(pc.IsRallying != null && pc.IsRallying(t.Type)))) {
                continue;
            }

            // Each qualifying card gets its own trail object, so a gem matching three cards sends
            // three trails.
            GameObject go = AttachTail(t.gameObject);

            // The card's end point is projected to screen coordinates through the main camera and
            // back through gemCamera, so the path ends where the card appears in gem-board space.
            Vector3 pcScreenPosition = Camera.main.WorldToScreenPoint(pc.GetTrailEffectEndPoint());
            Vector3 vec = gemCamera.ScreenToWorldPoint(pcScreenPosition);

            // The middle waypoint lies halfway between gem and card, is moved 3 units toward
            // negative z and then takes the gem's x. For a gem at (2,0,0) and a card at (6,8,0),
            // it becomes (2,4,-3), so the curve rises straight up before bending.
            Vector3 dv = ((vec - t.gameObject.transform.position) * 0.5f) + (t.gameObject.transform.position);
            float temp_f = -3f;
            dv += new Vector3(0f, 0f, temp_f);

            Vector3[] arrayWayPoints;

            Vector3 pos = t.gameObject.transform.position;

            dv = new Vector3(pos.x, dv.y, dv.z);

            Vector3[] localWayPoints;
            localWayPoints = new Vector3[]{t.gameObject.transform.position, dv, vec};
            arrayWayPoints = localWayPoints;

            float temp;

            float f;
            temp = 0.075f;

            // Duration grows linearly with distance at 0.075 seconds per unit, so a trail 8 units
            // long takes 0.6 seconds.
            float distance = Mathf.Abs((vec - t.gameObject.transform.position).magnitude);

            f = temp * distance;

            // The trail object, tile and card are passed as completion parameters in that order,
            // and OnCompleteTweenUpdateLabel reads them back at indices 0, 1 and 2.
            HOTween.To(
                go.transform,
                f,
                new TweenParms().Prop(
                    "position",
                    new PlugVector3Path(arrayWayPoints, EaseType.EaseInCubic, false, PathType.Curved)
                ).OnComplete(OnCompleteTweenUpdateLabel, go, t, pc)
            );
        }
    }

    private void IncrementUnitAP(Tile t)
    {
        foreach (PlayerCard pc in battleManager.PlayerCardsList) {
            if ((pc.Type != t.Type) && (!(pc.IsRallying != null && pc.IsRallying(t.Type)))) {
                continue;
            }

            // Grants each matching card the immediate share of action points for this gem.
            pc.IncrementAP(t, false);
        }
    }

    private void OnCompleteTweenUpdateLabel(TweenEvent data)
    {
        // Destroys the trail object shortly after it arrives and gives the card its arrival call
        // with true.
        if (data.parms != null) {
            Destroy(data.parms[0] as GameObject, 0.075f);
            PlayerCard pc = (data.parms[2] as PlayerCard);
            Tile t = (data.parms[1] as Tile);
            pc.IncrementAP(t, true);
        }
    }

    // At this point, we have matched some gems. May none of the gems segued into an animation sequence,
    // blocks are being regenerated again.
    private GameObject GenerateEmptyCell(GameObject replacee)
    {
        // Returns null for a missing replacee. Otherwise the empty cell takes the replacee's x and
        // y position, with z forced to 0, and its _x and _y indices.
        if (replacee == null) {
            return null;
        }

        // Assign the thing so he is where he needs to be
        GameObject dropIn = Instantiate(_emptyGameobject, new Vector3(replacee.transform.position.x, replacee.transform.position.y, 0), base.transform.rotation) as GameObject;
        Tile drop = dropIn.GetComponent<Tile>();
        Tile r = replacee.GetComponent<Tile>();
        drop.X = r._x;
        drop.Y = r._y;

        // ReplaceWithNewGem marks the empty cell for the replacement pass of RegenerateBoard,
        // which turns only flagged empties into new gems.
        drop.ReplaceWithNewGem = true;
        drop.InTransition = false;
        return dropIn;
    }

    /// <summary>
    /// This overload places the empty cell by grid position; unlike the other one, it leaves
    /// InTransition as the prefab sets it.
    /// </summary>
    private GameObject GenerateEmptyCell(int x, int y)
    {
        // Assign the thing so he is where he needs to be
        GameObject dropIn = Instantiate(_emptyGameobject, GetGemPosition(x, y), base.transform.rotation) as GameObject;
        Tile drop = dropIn.GetComponent<Tile>();
        drop.X = x;
        drop.Y = y;

        drop.ReplaceWithNewGem = true;
        return dropIn;
    }

    private void UpdatePowerUpMyBots()
    {
        // The while acts as an if: the method returns each frame while burst holds remain. Once
        // _animHoldCount reaches zero, it schedules regeneration and removes itself from the
        // update list.
        while (_animHoldCount > 0) {
            return;
        }
        AddFunctionToTransitionFunctionList(new PuzzleDelegate(TransitionRegenGems));
        RemoveFunctionFromUpdateFunctionList(new PuzzleDelegate(UpdatePowerUpMyBots));
    }

    public void ForceBoardRegen(Tile.TileType tileOverride)
    {
        // The override type is used for every gem created in this one regeneration and is reset to
        // kEmpty at its end. The returned task is not kept, so no UpdateRegenGems step follows.
        tileOverrideOnRegen = tileOverride;
        RegenerateBoard();
    }

    private void TransitionRegenGems()
    {
        // The task is stored so UpdateRegenGems can poll it. A null task, returned when there is
        // no gemFactory or nothing to animate, lets the next update move on at once.
        _gemRegenTask = RegenerateBoard();
        AddFunctionToUpdateFunctionList(new PuzzleDelegate(UpdateRegenGems));
    }

    private Task RegenerateBoard()
    {
        // Without a gem factory, nothing is filled or moved and null is returned.
        if (null == gemFactory) {
            return null;
        }

        List<GameObject> generatedTiles = new List<GameObject>();

        // Moved is reset on every tile, so only gems that drop or are created in this pass get
        // animated at the end.
        foreach (GameObject go in gemArray) {
            if (go == null) {
                continue;
            }
            
            Tile t = go.GetComponent<Tile>();
            if (t) {
                t.Moved = false;
            }
        }

        // Fill in the blanks
        for (int i = 0; i <= gemArray.GetUpperBound(0); i++) {
            for (int j = 0; j <= gemArray.GetUpperBound(1); j++) {
                GameObject go = gemArray[i, j];
                // Any null slot becomes an empty tile at its grid position, so the drop pass below
                // treats it like a cleared gem.
                if (go == null) {
                    // Assign the thing so he is where he needs to be
                    GameObject dropIn = Instantiate(_emptyGameobject, GetGemPosition(i, j), base.transform.rotation) as GameObject;
                    Tile drop = dropIn.GetComponent<Tile>();
                    drop.X = i;
                    drop.Y = j;

                    gemArray[i, j] = dropIn;
                }
            }
        }

        // Now drop those dudes
        for (int i = 0; i <= gemArray.GetUpperBound(0); i++) {
            for (int j = 0; j <= gemArray.GetUpperBound(1); j++) {
                GameObject go = gemArray[i, j];
                if (go == null) {
                    continue;
                }

                Tile t = go.GetComponent<Tile>();

                // For each empty cell, scanning its column from index 0 upward, the first
                // non-empty, non-blocker gem at a higher index is sought. Blockers are stepped
                // over, so a gem can fall past one.
                if ((t != null) && 
                    (t.Type == Tile.TileType.kEmpty) && 
                    (t.Type != Tile.TileType.kBlocker)) {
                    // Do the actual dropping.
                    for (int k = (j + 1); k <= gemArray.GetUpperBound(1); k++) {
                        Tile tt = gemArray[i, k].GetComponent<Tile>();
                        if (tt.Type != Tile.TileType.kEmpty && tt.Type != Tile.TileType.kBlocker) {
                            // A gem still in transition is left in place, and the empty cell is
                            // marked not to be replaced this pass. Otherwise the gem and the empty
                            // cell swap places and the gem is flagged Moved.
                            if (tt.InTransition) {
                                t.ReplaceWithNewGem = false;
                            } else {
                                t.ReplaceWithNewGem = true;

                                // Because the scan moves upward, the empty cell now at k is
                                // visited later and pulls the next gem down. In a column of empty,
                                // empty, red at indices 0 to 2, red moves to 0 and the empties end
                                // at 1 and 2.
                                gemArray[i, j] = gemArray[i, k];
                                gemArray[i, j].GetComponent<Tile>().SetIndices(i, j);
                                gemArray[i, j].GetComponent<Tile>().Moved = true;

                                gemArray[i, k] = go;
                                gemArray[i, k].GetComponent<Tile>().SetIndices(i, k);
                            }
                            break;
                        }
                    }
                }
            }
        }

        // replace the empty gems with real gems
        for (int j = 0; j < gemArray.GetLength(0); j++) {
            // In this pass j is the column and i the row. jToffset counts the cells refilled in
            // this column, so each new gem starts one row higher above the board: on an 8-row
            // board, the first appears at row 8 and the second at row 9.
            int jToffset = 0;
            for (int i = 0; i < gemArray.GetLength(1); i++) {
                if (gemArray[j, i] != null) {
                    if (gemArray[j, i].GetComponent<Tile>().Type == Tile.TileType.kEmpty && gemArray[j, i].GetComponent<Tile>().ReplaceWithNewGem) {
                        Destroy(gemArray[j, i]);
                        if (null != boardSource) {
                            // A gem preset by boardSource for this column is used first. It is
                            // enabled, flagged CreateEmptyGem, re-parented under gemHolder, scaled
                            // by the aspect-ratio offset and given a GemMovement if it lacks one.
                            Transform g = boardSource.GetGemAtColumn(j);
                            if (g) {
                                Tile tg = g.gameObject.GetComponent<Tile>();
                                if (tg) {
                                    tg.SetGemEnabled(true);
                                    tg.CreateEmptyGem = true;
                                    tg.SetIndices(j, i);
                                }

                                g.parent = gemHolder;
                                g.localScale = g.localScale * aspectRatio.AROffset;
                                g.position = GetGemPosition(j, gemArray.GetLength(1) + jToffset);
                                tg.SetGemEnabled(currentGemState);
                                gemArray[j, i] = g.gameObject;
                                if (null == tg.GetComponent<GemMovement>()) {
                                    tg.gameObject.AddComponent<GemMovement>();
                                }
                            } else if (tileOverrideOnRegen != Tile.TileType.kEmpty) {
                                Tile tile= gemFactory.InstantiateNewGem(GetGemPosition(j, gemArray.GetLength(1) + jToffset), j, i, tileOverrideOnRegen);
                                gemArray[j, i] = tile.gameObject;
                                generatedTiles.Add(gemArray[j, i]);
                            } else {
                                Tile tile = gemFactory.InstantiateRandomGem(GetGemPosition(j, gemArray.GetLength(1) + jToffset), j,i);
                                gemArray[j, i] = tile.gameObject;
                                generatedTiles.Add(gemArray[j, i]);
                            }
                            
                        } else if (tileOverrideOnRegen != Tile.TileType.kEmpty) {
                            Tile tile = gemFactory.InstantiateNewGem(GetGemPosition(j, gemArray.GetLength(1) + jToffset), j, i, tileOverrideOnRegen);
                            gemArray[j, i] = tile.gameObject;
                            generatedTiles.Add(gemArray[j, i]);
                        } else {
                            Tile tile = gemFactory.InstantiateRandomGem(GetGemPosition(j, gemArray.GetLength(1) + jToffset), j,i);
                            gemArray[j, i] = tile.gameObject;
                            generatedTiles.Add(gemArray[j, i]);
                        }

                        // Every refilled cell is flagged Moved, so the animation pass drops it
                        // from its spawn row to its slot.
                        gemArray[j, i].GetComponent<Tile>().Moved = true;
                        ++jToffset;
                    }
                }
            }
        }

        // The override applies to a single regeneration only.
        tileOverrideOnRegen = Tile.TileType.kEmpty;

        // Moved gems are animated in parallel, each as a delay followed by a move to its slot. The
        // delay grows by 0.05 seconds per row, so row 0 starts at once and row 3 after 0.15
        // seconds.
        ParallelTasks gemAnimTasks = new ParallelTasks(this);
        float columnMovingDelay = 0.05f;
        float movingDelay = 0f;

        for (int j = 0; j <= gemArray.GetUpperBound(1); j++) {
            for (int i = 0; i <= gemArray.GetUpperBound(0); i++) {
                if (gemArray[i, j] == null) {
                    continue;
                }

                Tile t = gemArray[i, j].GetComponent<Tile>();
                if (t.Moved) {
                    GemMovement gemMovement = t.GetComponent<GemMovement>();
                    // Gems already dropping are skipped so they are not given a second movement
                    // task.
                    if (gemMovement.IsDropping) continue;

                    SeriesTasks gemAnimTask = new SeriesTasks(this);
                    gemAnimTask.addTask(delayFlow(movingDelay));
                    gemAnimTask.addTask(gemMovement.generateTask(GetGemPosition(i, j)));
                    
                    gemAnimTasks.addTask(gemAnimTask);
                }
            }
            movingDelay += columnMovingDelay;
        }

        // Only a task with work is started and returned; when nothing moved, the method returns
        // null.
        if (gemAnimTasks.taskCnt > 0) {
            gemAnimTasks.Start();
            return gemAnimTasks;
        }

        return null;
    }

    IEnumerator delayFlow(float delay)
    {
        // A zero delay finishes without waiting a frame. Otherwise frame times are summed until
        // they reach the delay, so the wait can run over by up to one frame.
        if(delay == 0) yield break;

        float time = 0;
        while(time<delay) {
            time += Time.deltaTime;
            yield return null;
        }
    }

    private void UpdateRegenGems()
    {
        // Polled each update until the regeneration animation stops; then this step removes itself
        // and schedules the combo check.
        if (_gemRegenTask != null && _gemRegenTask.Running) {
            return;
        }

        RemoveFunctionFromUpdateFunctionList(new PuzzleDelegate(UpdateRegenGems));
        AddFunctionToTransitionFunctionList(new PuzzleDelegate(TransitionCheckForCombo));
    }

    void OnCompleteTweenDestroy(TweenEvent data)
    {
        // Destroys the object passed first in the tween parameters shortly after the tween
        // completes.
        if (data.parms != null) {
            Destroy(data.parms[0] as GameObject, 0.075f);
        }
    }

    public void AddToBurstingGems(GameObject gem, bool destroyObjectAfter = false)
    {
        // The coroutine runs synchronously up to its first wait. By the time this returns, the gem
        // is listed and _animHoldCount is raised, unless the gem is encrypted.
        StartCoroutine(AddToBurstingGemsCoroutine(gem, destroyObjectAfter));
    }

    private IEnumerator AddToBurstingGemsCoroutine(GameObject gem, bool destroyObjectAfter = false)
    {
        // Null objects and gems already in the list are ignored, so bursting the same listed gem
        // twice does nothing the second time.
        if (gem != null && !_burstingGems.Contains(gem)) {
            Tile t = gem.GetComponent<Tile>();
            // Locked gems, and gems to be destroyed afterwards, are not listed, so
            // TransitionPowerUpMyBots never grants points or trails for them.
            if (!destroyObjectAfter && !t.IsLocked()) {
                _burstingGems.Add(gem);
            }

            // An encrypted gem only loses one lock and stops; it plays no effect and takes no
            // hold.
            if (t.Type == Tile.TileType.kEncrypt) {
                ReduceLockCount(t);
                yield break;
            }

            HasBlockerNeighbor(t);

            // particles usage over here
            if (null != GemEffectManager.instance) {
                GemEffectManager.instance.PlayBurstEffect(t);
            }

            // The hold is raised before the wait and released after it, so steps polling
            // _animHoldCount wait GemBurstTime plus one frame for every burst.
            _animHoldCount++;
            yield return new WaitForSeconds(PuzzleConstants.Instance.GemBurstTime);

            // The gem's own extra action runs after the burst time, unless a combined swap has
            // already marked it done.
            if (!t.ExtraActionDone) {
                DoTileExtraAction(gem);
            }

            // force one more yield return so the gem being cleaned has a time to act
            yield return null;
            _animHoldCount--;

            if (destroyObjectAfter) {
                Destroy(gem);
            }
        }
    }

    private bool HasBlockerNeighbor(Tile tile)
    {
        bool found = false;
        // Only gems whose burst type includes the Match flag weaken their neighbours; gems burst
        // by other means return false at once.
        if ((tile.gemBurstType & Tile.BurstType.Match) != Tile.BurstType.Match) {
            return found;
        }

        // Each of the four orthogonal neighbours is checked within the board bounds and must be a
        // non-null kEncrypt tile. Every such neighbour loses one lock, so one gem can weaken up to
        // four, and a gem at x 0 skips its left side.
        if ((tile.X != 0) && 
            (gemArray[tile.X - 1, tile.Y] != null) && 
            (gemArray[tile.X - 1, tile.Y].GetComponent<Tile>()._tileType == Tile.TileType.kEncrypt)) {
            found = true;
            ReduceLockCount(gemArray[tile.X - 1, tile.Y].GetComponent<Tile>());
        }

        if ((tile.X < gemArray.GetUpperBound(0)) && 
            (gemArray[tile.X + 1, tile.Y] != null) && 
            (gemArray[tile.X + 1, tile.Y].GetComponent<Tile>()._tileType == Tile.TileType.kEncrypt)) {
            found = true;
            ReduceLockCount(gemArray[tile.X + 1, tile.Y].GetComponent<Tile>());
        }

        if ((tile.Y != 0) && 
            (gemArray[tile.X, tile.Y - 1] != null) && 
            (gemArray[tile.X, tile.Y - 1].GetComponent<Tile>()._tileType == Tile.TileType.kEncrypt)) {
            found = true;
            ReduceLockCount(gemArray[tile.X, tile.Y - 1].GetComponent<Tile>());
        }

        if ((tile.Y < gemArray.GetUpperBound(1)) && 
            (gemArray[tile.X, tile.Y + 1] != null) && 
            (gemArray[tile.X, tile.Y + 1].GetComponent<Tile>()._tileType == Tile.TileType.kEncrypt)) {
            found = true;
            ReduceLockCount(gemArray[tile.X, tile.Y + 1].GetComponent<Tile>());
        }

        return found;
    }

    #region Enemy Skills

    private void ReduceLockCount(Tile t)
    {
        // Once the count reaches zero or below, it is clamped to 0 and the gem is swapped for an
        // empty cell and explodes. The early return leaves the gem in place when it has no display
        // controller or the controller is flagged destroyed.
        t.lockCount--;

        if (t.lockCount <= 0) {
            t.lockCount = 0;
            EncryptGemDisplayController ed = t.GetComponent<EncryptGemDisplayController>();

            if ((null == ed) || ed.destroyed) {
                return;
            }

            ReplaceWithEmptyGem(t, false);
            ed.StartExplodeAnimation();
        }
    }

    private void TransitionEnemyAttack()
    {
        // The attack lists are cleared before each enemy phase, so no skill or attacker from the
        // previous turn carries over.
        attackingEnemies.Clear();
        enemyAttackNormalSkillList.Clear();
        enemyAttackSpecialSkillList.Clear();

        bool willJump = false;
        // Counters are updated on every live enemy in the wave, with no early exit. willJump
        // becomes true if any enemy reports, after its update, that it will receive more damage.
        foreach (EnemyController c in waveManager.CurrentWave) {
            if (c && c.IsAlive()) {
                c.UpdateCounters();
                willJump |= c.willReceiveMoreDamage;
            }
        }

        // If any enemy does, UpdateWaitForDots runs first in the update list; otherwise the
        // special skill step is scheduled directly.
        if (willJump) {
            AddFunctionToUpdateFunctionList(new PuzzleDelegate(UpdateWaitForDots));
        } else {
            AddFunctionToTransitionFunctionList(new PuzzleDelegate(TransitionPopEnemySpecialSkills));
        }
    }


    #endregion
}
