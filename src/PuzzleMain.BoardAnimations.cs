/*
 * Partial MonoBehaviour code that runs board animations through HOTween tweens and coroutines,
 * which the rest of the class drives through its update and transition function lists. Special
 * combos follow one pattern. They collect the affected tiles and start an AddToAttackingBotSpecial
 * coroutine for each one, and each coroutine raises gemsInAnimation at once and lowers it after
 * its burst. The combo then waits for that shared counter to reach zero before it destroys tiles
 * and queues board regeneration. The retry, give-up and continue screens all reuse the child
 * objects of one popup, which InitDefeatComponents looks up and caches. Blitz mode sets a flag for
 * a set time, then waits for every gem to stop moving before it checks for combos.
 */
#pragma warning disable 0219
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;
using EvbeDor;
using System;

public partial class PuzzleMain : MonoBehaviour
{
    /// <summary>
    /// Holds the tiles of one match, along with the width and height of the box that bounds them.
    /// </summary>
    public class MatchClass
    {
        public List<GameObject> tileList;
        public List<GameObject> specialGemGenerated; //this list is used to avoid creating more than one special gem because our matches code is not perfect
        
        /// <summary>
        /// Both are in tiles and only MergeTileList updates them, so a new instance reports 0 by 0.
        /// </summary>
        public int width, height;

        public MatchClass()
        {
            width = 0; height = 0;
            tileList = new List<GameObject>();
            specialGemGenerated = new List<GameObject>();
        }

        /// <summary>
        /// Appends only tiles that are not already listed, then recomputes the bounding box over
        /// the whole list rather than just the new tiles.
        /// </summary>
        public void MergeTileList(List<GameObject> incomingList)
        {
            foreach (GameObject tile in incomingList)
            {
                if (tileList.Contains(tile) == false)
                    tileList.Add(tile);
            }

            int minX, minY, maxX, maxY;
            // The minimums start high and the maximums start at 0, so the first tile replaces
            // them; this holds while coordinates are non-negative and below 1000.
            minX = 1000; minY = 1000; maxX = 0; maxY = 0;
            foreach (GameObject tile in tileList)
            {
                // Every object in the list must carry a Tile component, or the field reads below
                // fail.
                Tile iTile = tile.GetComponent<Tile>();
                if (iTile._x < minX)
                    minX = iTile._x;
                if (iTile._x > maxX)
                    maxX = iTile._x;
                if (iTile._y < minY)
                    minY = iTile._y;
                if (iTile._y > maxY)
                    maxY = iTile._y;
            }
            // Both ends are included, so tiles at x 2, 3 and 4 on row 5 give a width of 3 and a
            // height of 1.
            width = maxX - minX + 1;
            height = maxY - minY + 1;
        }

        public bool ContainsGameObject(GameObject tile)
        {
            return tileList.Contains(tile);
        }
    }

    /// <summary>
    /// Pairs a gem's colour type with its special power.
    /// </summary>
    public struct TypeAndPower //Small structure I use to pass data around
    {
        public Tile.TileType type;
        public Tile.TilePower power;

        public TypeAndPower(Tile.TileType _type, Tile.TilePower _power)
        {
            type = _type; power = _power;
        }
    }

    /// <summary>
    /// The two gems that take part in one swap attempt.
    /// </summary>
    public struct SwapPair
    {
        public GameObject gemA;
        public GameObject gemB;

        public SwapPair(GameObject a, GameObject b)
        {
            gemA = a;
            gemB = b;
        }
    }

    /// <summary>
    /// Tweens a gem back to the grid position of its own X and Y after a swap is rejected. The
    /// tween is stored on the tile, and the Tile is passed to the completion handler so that the
    /// handler can clear its transition flag.
    /// </summary>
    private void RevertGemDueToFailedSwap(GameObject gemObject)
    {
        Tile iTile = gemObject.GetComponent<Tile>();
        if (iTile)
        {
            Vector3 iPosition = GetGemPosition(iTile.X, iTile.Y);
            TweenParms iTweenParms = new TweenParms().Prop("position", iPosition);
            iTweenParms.Ease(EaseType.EaseOutQuart);
            iTweenParms.OnComplete(OnCompleteRevertGem, iTile);
            iTile.GemTweener = HOTween.To(iTile.transform, PuzzleConstants.Instance.SwapSpeed, iTweenParms);
        }
    }

    private void OnCompleteRevertGem(TweenEvent data)
    {
        if (data.parms != null)
        {
            // This is the Tile passed as the tween parameter in RevertGemDueToFailedSwap.
            Tile iTile = data.parms[0] as Tile;
            iTile.InTransition = false;

            // Each reverted gem re-adds the wait-for-move update, so input resumes once the revert
            // tween ends.
            AddFunctionToUpdateFunctionList(UpdatePuzzleWaitForMove, false);
        }
    }

    /// <summary>
    /// This only sets the flag; the wait-for-move update is removed separately by
    /// RemovePuzzleWaitForMove, while AddInput restores both.
    /// </summary>
    public void RemoveInput()
    {
        disableInputOnBoard = true;
    }

    public void RemovePuzzleWaitForMove()
    {
        RemoveFunctionFromUpdateFunctionList(UpdatePuzzleWaitForMove);
    }

    public void AddInput()
    {
        disableInputOnBoard = false;
        D.Log("adding input");
        AddFunctionToUpdateFunctionList(UpdatePuzzleWaitForMove, false);
    }

    /// <summary>
    /// Must be run with StartCoroutine; it turns gems off for elapse seconds and then turns them
    /// back on.
    /// </summary>
    public IEnumerator DisableGemForTime(float elapse)
    {
        SetGemState(false);
        yield return new WaitForSeconds(elapse);
        SetGemState(true);
    }

    #region Defeat Retry Screen
    void OnDefeatScreenClicked()
    {
        Service.Get<SceneService>().EnterQuestScene();
    }

    /// <summary>
    /// Looks up the popup's title label, background, buttons and dark screen by hierarchy path,
    /// once, and caches them. Every Show method below calls this before touching those fields, and
    /// a path that does not match leaves a null that fails on .gameObject.
    /// </summary>
    void InitDefeatComponents()
    {
        if (m_retry_label == null)
            m_retry_label = _retryPopup.transform.Find("Anchor Top/Title/Label").gameObject;
        if (m_retry_background == null)
            m_retry_background = _retryPopup.transform.Find("Anchor Top/Title/Background").gameObject;
        if (m_retry_buttons == null)
            m_retry_buttons = _retryPopup.transform.Find("Anchor Bottom/Buttons").gameObject;
        if (m_retry_darkscreen == null)
            m_retry_darkscreen = _retryPopup.transform.Find("DarkScreen").gameObject;
    }

    public IEnumerator ShowLossAversion()
    {
        ADUtilServiceManager.onAndroidBackClicked += OnLossAversionPressedNo;
        _lossAversionPopup.SetActive(true);
        _lossAversionPopup.GetComponent<PopulateLossAversion>().Populate();
        yield return null;
    }

    /// <summary>
    /// Sets m_retry so that a later ShowGiveUp skips the defeat animation. It fades the dark screen
    /// from 0 to 0.8 alpha over 0.5 s, then bounces the title panel from 0.67 to full scale over
    /// 0.25 s, plays the defeat animation, slides the buttons in and switches the music to the
    /// looping defeat track.
    /// </summary>
    IEnumerator ShowRetry()
    {
        m_retry = true;
        // The popup must be active before its children are found and shown.
        _retryPopup.SetActive(true); // show then child ui elements
        InitDefeatComponents();

        Transform bgParent = m_retry_background.transform.parent;
        // The title panel is hidden here so that it can bounce in after the fade.
        if (bgParent != null)
            bgParent.gameObject.SetActive(false);
        m_retry_label.SetActive(true);

        // Once the resets are used up, the header shows the resume text instead of the retry text.
        if (m_resetCount >= m_maxReset)
        {
            m_retry_label.GetComponent<UILabel>().text = Text.Get("BATTLE_RESUME_NOMOVE", TextSubjectVerbAgreement.SINGULAR);
        }
        else
        {
            m_retry_label.GetComponent<UILabel>().text = Text.Get("RETRY_DIALOG_HEADER", TextSubjectVerbAgreement.SINGULAR);
        }

        m_retry_buttons.SetActive(false);
        m_retry_background.SetActive(true);

        UITexture bgTexture = m_retry_darkscreen.GetComponent<UITexture>();
        if (bgTexture != null)
        {
            float fadeInTime = .5f;
            bgTexture.alpha = 0.0f;
            HOTween.To(bgTexture, fadeInTime, new TweenParms()
                .Prop("alpha", new PlugFloat(.8f)));
            yield return new WaitForSeconds(fadeInTime);
        }

        if (bgParent != null)
        {
            float bounceUpTime = .25f;
            bgParent.gameObject.SetActive(true);
            bgParent.localScale = Vector3.one * .67f;
            HOTween.To(bgParent, bounceUpTime, new TweenParms()
                    .Prop("localScale", new Vector3(1, 1, 1))
                    .Ease(EaseType.EaseOutBack));
            yield return new WaitForSeconds(bounceUpTime);
        }

        characterMeshController.StartDefeatAnimation();

        if (m_retry_buttons != null)
        {
            m_retry_buttons.SetActive(true);
            Vector3 origPosition = m_retry_buttons.transform.localPosition;
            // The buttons start 300 units below their resting place and tween back to the saved
            // position over 0.5 s.
            m_retry_buttons.transform.localPosition = m_retry_buttons.transform.localPosition - new Vector3(0, 300, 0);
            HOTween.To(m_retry_buttons.transform, .5f, new TweenParms()
                    .Prop("localPosition", origPosition));
        }

        // Both the normal and boss tracks are stopped because either one may be playing.
        if (battleData != null && battleData.GetLevelStats() != null)
        {
            string normalBGM = battleData.GetLevelStats().GetNormalBattleSound();
            Service.Get<SoundService>().Stop(normalBGM);
            string bossBGM = battleData.GetLevelStats().GetBossBattleSound();
            Service.Get<SoundService>().Stop(bossBGM);
        }
        Service.Get<SoundService>().Play("BGM_DEFEAT", SoundOpt.LOOP_BGM, string.Empty, true, 1.0f, 1.0f);
        yield return null;
    }

    /// <summary>
    /// Shows the lose header and fades the dark screen to 0.5 alpha at 0.2 per second, which takes
    /// 2.5 s from 0. After ShowRetry the alpha is already 0.8, so the loop is skipped.
    /// </summary>
    IEnumerator ShowGiveUp()
    {
        _retryPopup.SetActive(true); // show then child ui elements   	
        InitDefeatComponents();

        m_retry_buttons.SetActive(false);
        m_retry_label.SetActive(true);
        m_retry_label.GetComponent<UILabel>().text = Text.Get("LOSE_DIALOG_HEADER", TextSubjectVerbAgreement.SINGULAR);
        m_retry_background.SetActive(true);

        // The defeat animation plays here only when the retry screen has not played it and no
        // non-selected hero animation is running.
        if (!m_retry && !characterMeshController.IsNonSelectedHeroAnimPlaying())
            characterMeshController.StartDefeatAnimation();

        UITexture tex = m_retry_darkscreen.GetComponent<UITexture>();
        float alpha = .5f;
        while (tex.alpha < alpha)
        {
            tex.alpha += Time.deltaTime * .2f;
            yield return null;
        }
        // The dark screen's collider is only enabled after the fade is done.
        m_retry_darkscreen.GetComponent<BoxCollider>().enabled = true;
        // Snaps to exactly 0.5, since the last step of the loop can overshoot.
        tex.alpha = .5f;

        yield return null;
    }

    /// <summary>
    /// Plays the revive animation and polls each fixed update until the character is idle. It then
    /// restores the back button, hides the popup, resets the player and shows the heal-bar
    /// particles. Finally it makes sure the board still has a move.
    /// </summary>
    IEnumerator ShowContinue()
    {
        // Cleared so that a later ShowGiveUp plays the defeat animation again.
        m_retry = false;

        InitDefeatComponents();

        m_retry_buttons.SetActive(false);
        m_retry_label.SetActive(true);
        m_retry_label.GetComponent<UILabel>().text = Text.Get("CONTINUE_DIALOG_HEADER", TextSubjectVerbAgreement.SINGULAR);
        m_retry_background.SetActive(true);

        characterMeshController.StartReviveAnimation();

        while (!characterMeshController.IsIdle())
        {
            yield return new WaitForFixedUpdate();
        }

        BindBack();
        m_retry_label.SetActive(false);
        m_retry_background.SetActive(false);
        _retryPopup.SetActive(false);
        ResetPlayerForRetry();
        GameUtility.GetGamePlayer().event_mission_id = eventMissionId;
        // Marks the player data as changed after the event mission id is written.
        GameUtility.GetGamePlayer().IsDirty = true;
        GameObject healBarEffects = BattlePrefabsManager.Instance._particleHealBar;
        healBarEffects.GetComponentInChildren<ParticleSystem>().Play();

        if (_puzzleHint != null && _puzzleHint.enabled == true)
        {
            _puzzleHint.FindPotentialMatchGroups();
            if (!_puzzleHint.DoMatchesExist())
                ResetBoard(true, m_resetCount >= m_maxReset); // auto clear the board, don't allow shuffle
        }
        yield return null;
    }
    #endregion

    /* Special Gem Animator Members*/
    private IEnumerator DoAnimForStripeAndBomb(Tile a, Tile b)
    {
        // Phase one clears the three rows centred on a's row (clamped at 0), and phase two clears
        // the three columns centred on a's column. Each phase registers its tiles as a match, waits
        // for the bursts and then destroys them.
        GameObject bombEffect;
        bombEffect = Instantiate(BattlePrefabsManager.Instance._bombParticleEffect, a.gameObject.transform.position + new Vector3(0.0f, 0.0f, -0.5f), Quaternion.identity) as GameObject;
        List<GameObject> affectedTiles = new List<GameObject>();
        int kRowWidth = 1; //Extra Area
        // With a on row 0, yStart clamps to 0, so only rows 0 and 1 are cleared.
        int yStart = a._y - kRowWidth;
        if (yStart < 0)
        {
            yStart = 0;
        }
        int yEnd = a._y + kRowWidth;
        if (yEnd >= TilesYBound())
        {
            yEnd = TilesYBound();
        }

        for (int y = yStart; y <= yEnd; y++)
        {
            for (int x = 0; x <= gemArray.GetUpperBound(0); x++)
            {
                GameObject gem = gemArray[x, y];
                Tile t = gem.GetComponent<Tile>();
                if (t._tileType == Tile.TileType.kEmpty)
                {
                    continue;
                }
                // Stops a tile from bursting twice within this phase.
                if(affectedTiles.Contains(gem) == false )
                {
                    // Bursts spread outward from a: a tile 3 columns away starts 0.225 s after one
                    // in a's own column.
                    float delay = Mathf.Abs(a.X - t.X) * 0.075f;
                    StartCoroutine(AddToAttackingBotSpecial(gem, delay, false, false, true));
                    affectedTiles.Add(gem);
                }
                // Only in a's column does each row get a horizontal stripe effect that spans the
                // whole row.
                if (a.X == t.X)
                {
                    GameObject hgo = Instantiate(_stripeActivationPrefab, t.transform.position, t.transform.rotation) as GameObject;
                    StripeActivation sa = hgo.GetComponent<StripeActivation>();
                    //Just in case the tile order changes, check again albeit verbosely
                    sa.Init(gemArray[0, t.Y], gemArray[gemArray.GetUpperBound(0), t.Y], null, null);
                }
            }
        }
        battleManager.RegisterMatch(affectedTiles, false, false);

        // When the power-cell status effect is present and allows it, a random tile from this
        // phase is chosen. A gem of the same type, with a random vertical, horizontal or bomb
        // power, is created in its place, kept inactive, added to _specialTiles and marked done.
        if (gameObject.GetComponent<StatusEffectPowerCellGenerator>())
        {
            StatusEffectPowerCellGenerator powerCellGenerator = GetComponent<StatusEffectPowerCellGenerator>();
            if (powerCellGenerator.GeneratePowerCell())
            {
                // generate a power cell 
                int randomIndex = UnityEngine.Random.Range(0, affectedTiles.Count);
                Tile.TilePower[] powerArray = { Tile.TilePower.kVertical, Tile.TilePower.kHorizontal, Tile.TilePower.kBomb };

                GameObject replacee = affectedTiles[randomIndex];

                Tile.TilePower randomTilePower = powerArray[UnityEngine.Random.Range(0, powerArray.Length)];
                Tile oldTile = replacee.GetComponent<Tile>();
                if (null != MonoSingleton<GemFactory>.instance)
                {
                    Tile newGem = MonoSingleton<GemFactory>.instance.InstantiateNewGem(replacee.transform.position, oldTile._x, oldTile._y, oldTile._tileType, randomTilePower, 0);
                    newGem.gameObject.SetActive(false);
                    _specialTiles.Add(newGem.gameObject);
                    powerCellGenerator.MarkAsDone();
                }
            }
        }

        // Every burst coroutine raised the counter before its first yield, so this wait covers all
        // of them.
        while (gemsInAnimation > 0)
        {
            yield return null;
        }

        // The list is cleared so phase two registers and destroys only its own tiles.
        DestroyTileThenPutParticles(affectedTiles);
        affectedTiles.Clear();

        int kColWidth = 1;
        int xStart = a.X - kColWidth;
        if (xStart < 0)
        {
            xStart = 0;
        }
        int xEnd = a.X + kColWidth;

        if (xEnd >= TilesXBound()) // TileArrayXBound not exist use this
        {
            xEnd = TilesXBound();
        }

        for (int x = xStart; x <= xEnd; x++)
        {
            for (int y = 0; y <= gemArray.GetUpperBound(1); y++)
            {
                GameObject gem = gemArray[x, y];
                Tile t = gem.GetComponent<Tile>();
                // Here the vertical stripe effects spawn only on a's row, one for each cleared
                // column.
                if (a.Y == t.Y)
                {
                    GameObject hgo = Instantiate(_stripeActivationPrefab, t.transform.position, t.transform.rotation) as GameObject;
                    StripeActivation sa = hgo.GetComponent<StripeActivation>();
                    //Just in case the tile order changes, check again albeit verbosely
                    sa.Init(null, null, gemArray[t.X, 0], gemArray[t.X, gemArray.GetUpperBound(1)]);
                }
                if(t._tileType == Tile.TileType.kEmpty)
                {
                    continue;
                }
                // The +1 means that even tiles on a's own row wait 0.075 s, and each extra row
                // away adds another 0.075 s.
                float delay = (Mathf.Abs(a.Y - t.Y) + 1) * 0.075f;
                StartCoroutine(AddToAttackingBotSpecial(gem, delay, false, false, true));
                affectedTiles.Add(gem);
            }
        }
        battleManager.RegisterMatch(affectedTiles, false, false);
        while (gemsInAnimation > 0)
        {
            yield return new WaitForFixedUpdate();
        }
        DestroyTileThenPutParticles(affectedTiles);
        // Regeneration is queued only after both phases have finished.
        AddFunctionToTransitionFunctionList( TransitionRegenGems , false);
    }

    private IEnumerator AddToAttackingBotSpecial(GameObject gem, float delay, bool destroyOnEnd = false,
                                                 bool generateEmpty = false,
                                                 bool enableExtraAction = false,
                                                 PuzzleDelegate callOnEnd = null)
    {
        // StartCoroutine runs this body up to its first yield before it returns, so callers see
        // the counter raised as soon as they start the coroutine.
        gemsInAnimation++;
        yield return new WaitForSeconds(delay);
        Tile t = gem.GetComponent<Tile>();
        // The coordinates are kept so that an empty cell can still be placed if the object is
        // destroyed during the burst.
        int x = t.X;
        int y = t.Y;

        // The sound and particle prefab are picked by indexing with the tile type's integer value.
        Service.Get<SoundService>().PlayOnUpdate(orbBurstSFX[(int)t.Type]);

        GameObject effect = Instantiate(BattlePrefabsManager.Instance._particleMatchEffect[(int)t.Type], gem.transform.position, gem.transform.rotation) as GameObject;
        AddTrailEffectAfterGemBurstThenUpdateLabel(t);

        yield return new WaitForSeconds(PuzzleConstants.Instance.GemBurstTime);

        GameObject.Destroy(effect);

        // The extra action runs at most once for each tile, guarded by ExtraActionDone.
        if(enableExtraAction && !t.ExtraActionDone)
        {
            DoTileExtraAction(gem);
        }

        yield return new WaitForEndOfFrame();
        // The counter drops before the cell replacement, destruction and callback below.
        gemsInAnimation--;
        if (generateEmpty)
        {
            // Unity's bool conversion is false for a destroyed object, and in that case the
            // coordinates saved earlier are used.
            if ((bool)gem)
            {
                gemArray[t.X, t.Y] = GenerateEmptyCell(gem);
            }
            else
            {
                gemArray[x, y] = GenerateEmptyCell(x, y);
            }
        }
        if (destroyOnEnd)
        {
            GameObject.Destroy(gem);
        }
        if (callOnEnd != null)
            callOnEnd();
    }

    /// <summary>
    /// For each tile, this optionally puts an empty cell in its place and destroys it after 0.125
    /// s. It also sends a trail toward every player card whose type matches or that rallies this
    /// type.
    /// </summary>
    private void DestroyTileThenPutParticles(List<GameObject> affectedTiles)
    {
        for (int i = 0; i < affectedTiles.Count; ++i)
        {
            // Entries that Unity already destroyed, such as those from destroyOnEnd bursts,
            // compare equal to null and are skipped.
            if (null == affectedTiles[i])
                continue;

            // The Tile is still readable after the Destroy call below, because the destroy is
            // deferred.
            Tile tempDest = affectedTiles[i].GetComponent<Tile>();
            // remove it on board.
            if (tempDest.CreateEmptyGem)
                gemArray[tempDest.X, tempDest.Y] = GenerateEmptyCell(affectedTiles[i]);

            // delete it
            Destroy(affectedTiles[i], 0.125f);
            foreach (PlayerCard card in battleManager.PlayerCardsList)
            {
                if (card.Type == tempDest.Type || (card.IsRallying != null && card.IsRallying(tempDest.Type)))
                {
                    // create particles then delete it.
                    GameObject kObject = AttachTail(tempDest.gameObject);
                    // The card's position is turned into screen space with the main camera and
                    // then back into the gem camera's world space, so the trail ends over the
                    // card.
                    Vector3 kTargetPos = Camera.main.WorldToScreenPoint(card.transform.position);
                    Vector3 destination = gemCamera.ScreenToWorldPoint(kTargetPos);

                    Vector3 middle = (destination - tempDest.gameObject.transform.position) * 0.5f + tempDest.gameObject.transform.position;
                    middle += new Vector3(0, 0, -3);
                    Vector3 startPos = tempDest.gameObject.transform.position;
                    // The control point sits halfway up, 3 units nearer the camera and at the
                    // gem's own x, so the curve first rises straight and then bends toward the
                    // card.
                    middle = new Vector3(startPos.x, middle.y, middle.z);
                    Vector3[] pathVector = { tempDest.gameObject.transform.position, middle, destination };
                    float speedValue = 0.075f; 
                    // The duration is 0.075 s per world unit, so a 20-unit flight takes 1.5 s.
                    float distanceOffset = Mathf.Abs((destination - tempDest.gameObject.transform.position).magnitude);

                    HOTween.To(kObject.transform, speedValue * distanceOffset, new TweenParms()
                        .Prop("position", new PlugVector3Path(pathVector, EaseType.EaseInCubic, false, PathType.Curved))
                        .OnComplete(OnCompleteTweenDestroy, kObject as object));
                }
            }
        }
    }

    /// <summary>
    /// Called when the ultimate animation ends; it clears the flag and hides that animation object.
    /// </summary>
    public void OnCompleteUltiAnimation()
    {
        isUltimateAnimating = false;
        ultimateAnimation.gameObject.SetActive(false);
    }

    private IEnumerator DoAnimForHyperAndStripe(Tile stripe, Tile hyper)
    {
        yield break;
    }

    #region 2.0 Double Hyper Activation

    /// <summary>
    /// Targets every gem on the board and registers them once as a match. It then clears the board
    /// one column at a time, with a trail from hyperB's position to each gem. After each column is
    /// empty it starts a regeneration pass, and after the last column it regenerates again and
    /// queues the combo check.
    /// </summary>
    private IEnumerator DoubleHyperActivation(Tile hyperA, Tile hyperB)
    {
        // 1. All the gems on the board are target

        foreach (GameObject gem in gemArray)
        {
            // doubleHyperGemTarget is a shared field, filled here and cleared once every column is
            // done.
            doubleHyperGemTarget.Add(gem);
        }

        Vector3 startPosition = hyperB.transform.position;
        float delay = 0.0f;

        battleManager.RegisterMatch(doubleHyperGemTarget, true);

        // 2. Add gembursts
        BattleAchievementTracker.Instance.GemBurstHyper ++;
        BattleAchievementTracker.Instance.GemBurstHyper++; // 2 hyper gem bursts, same effect so 1 launch method thus only 1 gem burst, increment by 2

        for (int i = 0; i < gemArray.GetLength(0); i++) // bottom to top
        {
            delay = 0.0f;
            for (int j = gemArray.GetLength(1) - 1; j >= 0; j--) // left to right
            {
                GameObject gem = gemArray[i, j];
                Tile t = gem.GetComponent<Tile>();

                if (t.IsEmpty) // skip empty spaces
                    continue;

                // Delays grow by 0.1 s per non-empty gem within a column, so a column with three
                // gems fires at 0.1, 0.2 and 0.3 s.
                delay += 0.1f;
                StartCoroutine(ShootGems(delay, startPosition, gem, j == 0));
            }

            // 3. Check for matches
            yield return StartCoroutine(WaitForColumnToBeEmpty(i));

            StartCoroutine(RegenForDoubleHyper()); // does not need to wait till end, needs to monitor for combos.
        }

        doubleHyperGemTarget.Clear();
        // Waits for the last regeneration pass started by RegenForDoubleHyper.
        while (regenTask != null && regenTask.Running)
        {
            yield return null;
        }
        
        // 4. End of all animations, then check for combos
        yield return new WaitForSeconds(xtraDelay);
        
        regenTask = RegenerateBoard();

        while (regenTask != null && regenTask.Running)
        {
            yield return null;
        }

        AddFunctionToTransitionFunctionList(TransitionCheckForCombo, false);

        yield break;
    }

    /// <summary>
    /// After the delay, spawns a trail at origin and tweens it to the target, destroying it when it
    /// arrives. The travel time is 0.1 s per unit of distance, so 10 units takes 1 s. The target's
    /// burst uses the same delay, so the gem pops as the trail arrives and is left as an empty
    /// cell.
    /// </summary>
    private IEnumerator ShootGems(float delay, Vector3 origin, GameObject target, bool lastInColumn)
    {

        yield return new WaitForSeconds(delay);

        GameObject effect = Instantiate(BattlePrefabsManager.Instance.doubleHyperTrail, origin, target.transform.rotation) as GameObject;

        // create particle trail
        float speed = Vector3.Distance(origin, target.transform.position) * 0.1f;
        TweenParms parms = new TweenParms().Prop("position", target.transform.position);
        HOTween.To(effect.transform, speed, parms.OnComplete(OnCompleteTweenDestroy, effect));
        // delete gem
        StartCoroutine( AddToAttackingBotSpecial(target, speed, true, true) );
    }

    /// <summary>
    /// Polls every frame until each cell in the column reports IsEmpty; it depends on the bursts
    /// putting empty cells in place of the gems.
    /// </summary>
    private IEnumerator WaitForColumnToBeEmpty(int col)
    {
        while (true)
        {
            bool allEmpty = true;
            
            for (int j = gemArray.GetLength(1) - 1; j >= 0; j--) // left to right
            {
                GameObject gem = gemArray[col, j];
                Tile t = gem.GetComponent<Tile>();

                if(!t.IsEmpty)
                {
                    allEmpty = false;
                }
            }

            if(allEmpty)
            {
                break;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Starts RegenForDoubleHyper as a coroutine.
    /// </summary>
    private void StartRegeForDoubleHyper()
    {
        StartCoroutine(RegenForDoubleHyper());
    }

    /// <summary>
    /// Passes are serialised through regenTask: this waits for any running regeneration, starts its
    /// own and waits for that too, then looks for new matches. Each match creates its special gems,
    /// bursts and empties all of its tiles, and adds to the combo counters.
    /// </summary>
    private IEnumerator RegenForDoubleHyper()
    {
        while (regenTask != null && regenTask.Running)
        {
            yield return null;
        }

        regenTask = RegenerateBoard();

        while (regenTask != null && regenTask.Running)
        {
            yield return null;
        }

        List<MatchClass> Matches = FindMatch(gemArray);
        bool matchesFound = true;
        xtraDelay = 0.0f;
        if (Matches.Count > 0)
        {
            GenerateSpecialGems(Matches);   // everything here is for creating the hyper gem, vert gem, or horiz gem, which is part of the standard process
            SetMatchListBurstType(Matches, Tile.BurstType.Match);

            foreach (MatchClass mc in Matches)
            {
                // Any match sets the extra delay to one burst time, whatever the number of
                // matches.
                xtraDelay = PuzzleConstants.Instance.GemBurstTime;  
                foreach (GameObject tile in mc.tileList)
                {
                    StartCoroutine(AddToAttackingBotSpecial(tile, 0.0f, true, true ));
                }
                battleManager.RegisterMatch(mc.tileList,true);
                _comboCounter.IncrementCounter();
                combosAchieved++;
                BattleAchievementTracker.Instance.ComboCount = combosAchieved; // *Just in case we get more than 4 combos
                combosThisTurn++;
            }
        }
    }
    #endregion

    /// <summary>
    /// Activates the root object of the post-battle handler, initialises it and runs the victory
    /// sequence as a task.
    /// </summary>
    public void ShowPostBattle()
    {
        postBattleHandler.transform.root.gameObject.SetActive(true);
        postBattleHandler.InitPostBattle();
        UnityExtensions.CoroutineExtensions.StartTask(this, postBattleHandler.LaunchVictory());
    }

    public void BindBack()
    {
        // Each call adds another subscription, so two BindBack calls make OnAndroidBackButton run
        // twice per press until there are two UnBindBack calls.
        ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
    }
    public void UnBindBack()
    {
        ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;       
    }

    /// <summary>
    /// Does nothing unless multi-moves are enabled or a skill triggered it. A call made while blitz
    /// is active neither restarts nor extends the timer.
    /// </summary>
    public void EnableBlitz(float waitTime, bool skillInitiated=false)
    {
        if (!multiMovesEnabled && !skillInitiated)
        {
            return;
        }
        if (blitzModeActive)
        {
            return;
        }
        blitzModeActive = true;
        StartCoroutine(WaitForBlitzDuration(waitTime));
    }

    /// <summary>
    /// Shows the countdown when there is one, hiding any tutorial popup. When the time is up it
    /// stops taking moves and waits until no non-empty gem is in transition, then runs the combo
    /// check.
    /// </summary>
    IEnumerator WaitForBlitzDuration(float waitTime)
    {
        if ((bool)countDowner)
        {
            if ((bool)tutorialController && tutorialController.IsTutorialHasSequence())
            {
                tutorialController.HideTutorialPopup();
            }
            countDowner.startTime = waitTime;
            countDowner.StartCountDown();
        }
        yield return new WaitForSeconds(waitTime);
        blitzModeActive = false;

        RemoveFunctionFromUpdateFunctionList(UpdatePuzzleWaitForMove);

        bool doneSwapping = false;
        while (!doneSwapping)
        {
            doneSwapping = true;
            // Yielding before the scan lets at least one frame pass between checks.
            yield return null;
            foreach (GameObject goTile in gemArray)
            {
                if (goTile)
                {
                    Tile tileComp = goTile.GetComponent<Tile>();
                    if (tileComp && tileComp.Type != Tile.TileType.kEmpty)
                    {
                        // A single gem still moving makes the result false for this frame.
                        doneSwapping &= !tileComp.InTransition;
                    }
                }
            }
        }
        DoComboCheck();
    }
    /// <summary>
    /// The status effect is cleared only when the conversion succeeds, so a rejected tap leaves
    /// tap-to-convert active.
    /// </summary>
    private void ConvertTappedGem(GameObject tappedGem)
    {
        if(statusEffectTapToConvert.ConvertGem(tappedGem))
        {
            statusEffectTapToConvert = null;
        }
    }

    /// <summary>
    /// Arms tap-to-convert for the next tap and drops any half-made swap selection and its
    /// indicator.
    /// </summary>
    public void ConvertGemOnNextTap(StatusEffectTapToConvertGems statusEffect)
    {
        statusEffectTapToConvert = statusEffect;
        _swappedGemA = null;
        if(_currentIndicator)
        {
            Destroy(_currentIndicator);
        }
    }
}
