/*
 * Runs the puzzle board's frame loop and the match-resolution steps of a turn. Update calls every
 * registered update delegate each frame, then drains the one-shot transition delegates once;
 * phases hand off by queuing the next transition. A player swap exchanges two cells in gemArray
 * through DoSwapTile and is animated with HOTween. FindMatch then collects runs of three or more
 * and merges runs that touch, and CheckForComboCoroutine bursts them and reports them to the
 * battle. GenerateSpecialGems builds inactive power gems into _specialTiles, and PlaceSpecialGems
 * later puts them into the grid. gemArray is indexed [x, y], and each Tile's coordinates must
 * match the cell that holds it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;
using Holoville.HOTween;


public partial class PuzzleMain : MonoBehaviour {
    /// <summary>
    /// Builds an _emptyGameobject instance at the tile's board position and writes it into gemArray
    /// at the same cell, so the grid never points at the old object. When destroyObject is false
    /// the caller keeps the old object, which gemArray no longer references. Returns the new
    /// object.
    /// </summary>
    public GameObject ReplaceWithEmptyGem(Tile tile, bool destroyObject=true)
    {
        GameObject go = Instantiate(_emptyGameobject, GetGemPosition(tile._x, tile._y), transform.rotation) as GameObject;
        Tile st = go.GetComponent<Tile>();
        st.X = tile._x;
        st.Y = tile._y;
        st.ReplaceWithNewGem = true;
        st.InTransition = false;
        gemArray[tile._x, tile._y] = go;

        if(destroyObject)
        {
            Destroy(tile.gameObject);
        }
        return go;
    }

    /// <summary>
    /// Ignores a null gem. Otherwise it applies the board's current enabled state, parents the gem
    /// under gemHolder and scales it to the aspect ratio.
    /// </summary>
    private void OnNewGemCreated(Tile gem)
    {
        if (null == gem)
        {
            return;
        }

		gem.SetGemEnabled(currentGemState);            
		// transform.localScale is not z axis.
		// it is x == y axis and the aspectRatio.AROffset is based on width

		gem.transform.parent = gemHolder;
		// Multiplies the current scale rather than assigning it, so each call compounds. With
		// AROffset 1.2, a gem at scale 1 becomes 1.2, and a second call on the same gem would make
		// it 1.44.
		gem.transform.localScale = gem.transform.localScale * aspectRatio.AROffset;
    }

	void Update() {
		// Iterates over a copy because an update delegate may add to or remove from
		// updateFunctionList while running, and changing the live List during foreach would throw.
		List<PuzzleDelegate> tempList = new List<PuzzleDelegate>(updateFunctionList);

		foreach(PuzzleDelegate updateFunction in tempList)
			updateFunction();

		if(transitFunctionList.Count > 0)
		{
			// The list is copied and cleared before any transition runs. A transition queued by
			// one of these calls therefore stays in the list and runs on the next frame, instead
			// of being wiped by the Clear.
			tempList = new List<PuzzleDelegate>(transitFunctionList);
            transitFunctionList.Clear();
			foreach (PuzzleDelegate transitFunction in tempList)
				transitFunction();
		}

		// Calls SetActive only when the HUD's active state differs from the player's ShowLegend
		// setting, so it is not reset every frame.
		if (gameLegendHUD != null && gameLegendHUD.gameObject.activeSelf != Service.Get<PlayerService>().ShowLegend)
		{
			gameLegendHUD.gameObject.SetActive(Service.Get<PlayerService>().ShowLegend);
		}

		// Accumulates frame time in seconds for as long as this component updates.
		playTimer += Time.deltaTime;
	}

	bool IsMatchingHyperTile(ref GameObject hyperGem, ref GameObject targetTile)
	{
		// Returns true when at least one of the two objects holds a kHyper tile. The order of the
		// two arguments does not matter, and neither ref is written.
		Tile hyperTile = hyperGem.GetComponent<Tile>();
		Tile targetT = targetTile.GetComponent<Tile>();
        if(hyperTile._tileType != Tile.TileType.kHyper && targetT._tileType != Tile.TileType.kHyper)
            return false;

        return true;
	}

    List<GameObject> MatchHyperTile(Tile hyperGem, Tile targetGem)
    {
        int count = 0;
		// Returns null unless the first tile is kHyper. When the target is also kHyper, every cell
		// on the board is collected first.
		if(hyperGem._tileType != Tile.TileType.kHyper)
		{
			return null;
		}
        List<GameObject> hyperMatchList = new List<GameObject>();
        if (targetGem._tileType == Tile.TileType.kHyper)
        {
			for(int col = 0; col <= gemArray.GetUpperBound(0); col++)
			{
				for(int row = 0; row <= gemArray.GetUpperBound(1); row++)
				{
					hyperMatchList.Add(gemArray[col,row]);
					count++;
				}
			}
        }

		// Adds every cell whose tile type equals the target's type. GetComponent is read on every
		// cell, so every gemArray entry must be a non-null object with a Tile.
		for(int col = 0; col <= gemArray.GetUpperBound(0); col++)
		{
			for(int row = 0; row <= gemArray.GetUpperBound(1); row++)
			{
				Tile tile = gemArray[col,row].GetComponent<Tile>();
		        if(tile._tileType == targetGem._tileType)
		        {
					hyperMatchList.Add(gemArray[col,row]);
					count++;
		        }
			}
		}

        // count is the number of entries added across both passes.
        D.Log.Invoke(count);
        return hyperMatchList;
    }


    /// <summary>
    /// Picks the cell used as the anchor of a match group. It counts how often each x and each y
    /// occurs among the tiles.
    /// </summary>
    GameObject GetMiddleTile(List<GameObject> TileList)
    {
        // Assumption here is that these tiles are adjacent to each other no matter what
        Dictionary<int, int> xs = new Dictionary<int, int>();
        Dictionary<int, int> ys = new Dictionary<int, int>();

        foreach(GameObject go in TileList)
        {
            Tile t = go.GetComponent<Tile>();

            if(xs.ContainsKey(t._x))
            {
                xs[t._x]++;
            }
            else
            {
                xs[t._x] = 1;
            }

            if(ys.ContainsKey(t._y))
            {
                ys[t._y]++;
            }
            else
            {
                ys[t._y] = 1;
            }
        }

        int middleX = 0;
        int middleY = 0;

        // If there's only one instance of the tile, then its the middle (i.e. vertical or horizontal)
        if(xs.Count == TileList.Count)
        {
            int totalx = 0;
            foreach(int i in xs.Keys)
            {
                totalx += i;
            }
            middleX = totalx / xs.Count;
        }
        else    // else get the max of the x instances
        {
            // Otherwise it takes the most frequent x, and a tie keeps the first key met because
            // the test is strict. For an L made of (1,1), (2,1), (3,1), (3,2), (3,3), x = 3 occurs
            // three times.
            int maxCount = int.MinValue;
            foreach(int i in xs.Keys)
            {
                if(xs[i]>maxCount)
                {
                    maxCount = xs[i];
                    middleX = i;
                }
            }
        }

        // Same rule for y. In the L example, y = 1 occurs three times, so the anchor is the corner
        // cell (3,1). A horizontal run at y 6 yields y 6.
        if(ys.Count == TileList.Count)
        {
            int totaly = 0;
            foreach(int i in ys.Keys)
            {
                totaly += i;
            }
            middleY = totaly / ys.Count;

        }
        else
        {
            int maxCount = int.MinValue;
            foreach(int i in ys.Keys)
            {
                if(ys[i]>maxCount)
                {
                    maxCount = ys[i];
                    middleY = i;
                }
            }

        }
        return gemArray[middleX, middleY];
    }

    void SetMatchListBurstType(List<MatchClass> matchedGems, Tile.BurstType burstMode = Tile.BurstType.Match)
    {
        foreach(MatchClass mc in matchedGems)
        {
            foreach(GameObject go in mc.tileList)
            {
                // ORs the mode into the existing flags, so earlier burst types are kept. A tile
                // that sits in two groups just has the same bit set again.
                go.GetComponent<Tile>().gemBurstType |= burstMode;
            }
        }
    }

    // at this point a,b are the gems that the user has dragged...
    // in truth, power gems can also be created via matching instead.
	void GenerateSpecialGems(List<MatchClass> matchedGems, GameObject tileA = null, GameObject tileB = null)
	{
        // Defaults to the two gems of the player's last swap. Explicit tileA or tileB arguments
        // replace them, for example when a cascade is resolved.
        GameObject com1 = _swappedGemA;
        GameObject com2 = _swappedGemB;

        if (tileA != null)
        {
            com1 = tileA;
        }
        if (tileB != null)
        {
            com2 = tileB;
        }

        StatusEffectPowerCellGenerator pGenerator = gameObject.GetComponent<StatusEffectPowerCellGenerator>();
			
		// Without a gem factory nothing is generated, and the method returns before any match is
		// examined.
		if(null == gemFactory)
		{
			return;
		}

        foreach (MatchClass match in matchedGems)
        {
            int count = match.tileList.Count;

            // When the power cell generator reports a cell is due, even a three-gem group goes on.
            // Otherwise groups under four gems are skipped.
            if (pGenerator && pGenerator.GeneratePowerCell())
            {

            }
            else if (count < 4)
            {
                continue;
            }

            bool gemSpecified = false;
            GameObject specialGem = null;

            // First check if the swapped gems are part of the match
            foreach (GameObject goMatch in match.tileList)
            {
                if (goMatch == com1)
                {
                    specialGem = goMatch;
                    break;
                }
                else if (goMatch == com2)
                {
                    specialGem = goMatch;
                    break;
                }
            }

            if ((specialGem != null))
            {
                gemSpecified = true;
            }

            if (specialGem == null)
            {
                specialGem = GetMiddleTile(match.tileList);
            }

            if (pGenerator && pGenerator.GeneratePowerCell())
            {
                // then this POWER TILE DOESNT BELONG TO THE USER
                GameObject topTile = specialGem;
                // For groups bigger than three, the generated power cell goes on the first tile
                // that differs from specialGem. That keeps it off the cell that the size-based
                // power gem below will use. A three-gem group uses specialGem itself.
                if (count > 3)
                {
                    // account for possibly more than 1 gem
                    foreach (GameObject goMatch in match.tileList)
                    {
                        if (goMatch != topTile)
                        {
                            topTile = goMatch;
                            break;
                        }
                    }
                }
                Tile.TilePower[] tileArray = { Tile.TilePower.kVertical, Tile.TilePower.kHorizontal, Tile.TilePower.kBomb };


                // The integer overload of Random.Range excludes its maximum, so the index is 0, 1
                // or 2 and each of the three powers can be chosen.
                Tile.TilePower powerTile = tileArray[UnityEngine.Random.Range(0, tileArray.Length)];
                Tile tile = topTile.GetComponent<Tile>();
                Tile st = gemFactory.InstantiateNewGem(topTile.transform.position, tile._x, tile._y, tile._tileType,
                    powerTile);
                // just set this up as createEvent thing
                st.gameObject.SetActive(false);
                _specialTiles.Add(st.gameObject);
                match.specialGemGenerated.Add(st.gameObject);
                pGenerator.MarkAsDone();
            }

            // A horizontal run of four has width 4, so it yields kVertical. A vertical run has
            // width 1 and yields kHorizontal.
            if (count == 4)
            {
                Tile tile = specialGem.GetComponent<Tile>();
                Tile st = gemFactory.InstantiateNewGem(specialGem.transform.position, tile._x, tile._y, tile._tileType,
                    match.width != 1 ? Tile.TilePower.kVertical : Tile.TilePower.kHorizontal);
                // When the swapped gem chosen as the spot is a bomb, the new gem goes straight
                // into the bursting set instead of being queued for placement.
                if (gemSpecified && tile.Power == Tile.TilePower.kBomb)
                {
                    AddToBurstingGems(st.gameObject);
                }
                else
                {
                    // just set this up as createEvent thing
                    st.gameObject.SetActive(false);
                    _specialTiles.Add(st.gameObject);
                    match.specialGemGenerated.Add(st.gameObject);
                }
            }
            else if ((count >= 5 && (match.width == 1 || match.height == 1)) || count > 6)
            {
                Tile tile = specialGem.GetComponent<Tile>();
                Tile st = gemFactory.InstantiateNewGem(specialGem.transform.position, tile._x, tile._y,
                    Tile.TileType.kHyper, Tile.TilePower.kHyper);
                if (gemSpecified && tile.Power == Tile.TilePower.kBomb)
                {
                    AddToBurstingGems(st.gameObject);
                }
                else
                {
                    // just set this up as createEvent thing
                    st.gameObject.SetActive(false);
                    _specialTiles.Add(st.gameObject);
                    match.specialGemGenerated.Add(st.gameObject);
                }
            }
            else if (count >= 5)
            {
                Tile tile = specialGem.GetComponent<Tile>();
                Tile st = gemFactory.InstantiateNewGem(specialGem.transform.position, tile.X, tile.Y, tile.Type,
                    Tile.TilePower.kBomb);
                // just set this up as createEvent thing
                st.gameObject.SetActive(false);
                _specialTiles.Add(st.gameObject);
                match.specialGemGenerated.Add(st.gameObject);
            }
        }
	}

    void PlaceSpecialGems()
    {
        // Activates each queued gem and destroys whatever object holds its cell before storing the
        // new gem there. The list is then cleared, so each gem is placed only once. A queued
        // object without a Tile is activated but never put into the grid.
        if (_specialTiles.Count > 0)
        {
            foreach (GameObject go in _specialTiles)
            {
                go.SetActive(true);
                Tile t = go.GetComponent<Tile>();
                if (t)
                {
                    Destroy(gemArray[t._x, t._y]);
                    gemArray[t._x, t._y] = go;
                }
            }
            _specialTiles.Clear();
        }
    }


    /// <summary>
    /// Returns groups of three or more same-type matchable tiles. Vertical runs are found first,
    /// then horizontal runs, and then groups that touch are merged.
    /// </summary>
    List<MatchClass> FindMatch(GameObject[,] cells)
	{
        List<MatchClass> TileGroups = new List<MatchClass>();

        // Find vertical matches
        for(int col = 0; col <= cells.GetUpperBound(0); col++)
        {
            for(int row = 0; row <= cells.GetUpperBound(1); row++)
            {
                MatchClass currentList = new MatchClass();
                GameObject match = cells[col, row];
                if (match == null)
                    continue;

                Tile tileSA1 = match.GetComponent<Tile>();
                // Unmatchable tiles and tiles listed in doubleHyperGemTarget never start a run.
                // Inside the scan they end one.
                if (match == null || !tileSA1.IsMatchable() || doubleHyperGemTarget.Contains(match))
                    continue;

                currentList.tileList.Add(match);
                int maxRow = cells.GetUpperBound(1);
                for(int innerRow = row+1; innerRow <= maxRow; innerRow++)
                {
                    if(cells[col, innerRow] == null)
                    {
                        break;
                    }
                    Tile tileSA2 = cells[col, innerRow].GetComponent<Tile>();
                    if (tileSA2 == null || !tileSA2.IsMatchable() || tileSA1.Type != tileSA2.Type || doubleHyperGemTarget.Contains(cells[col, innerRow]))
                    {
                        // When a run ends on a differing tile, the scan jumps ahead so the next
                        // start is that tile and not a cell inside the run just measured. For
                        // types A, A, A, B, row becomes 2, and the loop's increment resumes at row
                        // 3.
                        row = innerRow - 1;
                        break;
                    }
                    currentList.tileList.Add(cells[col, innerRow]);
                }
                if(currentList.tileList.Count >= 3)
                {
                    // Vertical groups are recorded as width 1 and height equal to the run length.
                    // GenerateSpecialGems reads these to choose the direction of the power gem.
                    currentList.height = (currentList.tileList.Count);
                    currentList.width = 1;
                    TileGroups.Add(currentList);
                }
                else
                {
                    currentList.tileList.Clear();
                }
            }
        }
        // Find horizontal matches
        for(int row = 0; row <= cells.GetUpperBound(1); row++)
        {
            for(int col = 0; col <= cells.GetUpperBound(0); col++)
            {
                MatchClass currentList = new MatchClass();
                GameObject match = cells[col, row];
                if (match == null)
                    continue;
                Tile tileSA1 = match.GetComponent<Tile>();
                // Same rules as the vertical pass, with the scan moving along x.
                if (match == null || !tileSA1.IsMatchable() || doubleHyperGemTarget.Contains(match))
                    continue;
                currentList.tileList.Add(match);
                int maxCol = cells.GetUpperBound(0);
                for(int innerCol = col+1; innerCol <= maxCol; innerCol++)
                {
                    // In case the next col field is null
                    if(cells[innerCol, row] == null)
                    {
                        break;
                    }
                    Tile tileSA2 = cells[innerCol, row].GetComponent<Tile>();
                    if (tileSA2 == null || !tileSA2.IsMatchable() || tileSA1.Type != tileSA2.Type || doubleHyperGemTarget.Contains(cells[innerCol, row]))
                    {
                        col = innerCol - 1;
                        break;
                    }
                    currentList.tileList.Add(cells[innerCol, row]);
                }
                if(currentList.tileList.Count >= 3)
                {
                    // Horizontal groups are height 1 and width equal to the run length.
                    currentList.height = (1);
                    currentList.width = (currentList.tileList.Count);
                    TileGroups.Add(currentList);
                }
                else
                {
                    currentList.tileList.Clear();
                }
            }
        }


        bool mergedOne = false;
        
        // Finds the first pair of groups where a tile of the earlier group is adjacent to the
        // later one, merges the later group into the earlier and removes it. The scan then
        // restarts, because both the group list and the tile list being enumerated have changed.
        // The loop ends when a full pass merges nothing, so a vertical and a horizontal run
        // meeting in an L or T become one group.
        do
        {
            mergedOne = false;
            for (int i = 0; i < TileGroups.Count; i++)
            {
                MatchClass currentList = TileGroups[i]; 

                foreach (GameObject go in currentList.tileList)
                {
                    for (int j = i + 1; j < TileGroups.Count; j++)
                    {
                        MatchClass nextList = TileGroups[j];
                        if (go.GetComponent<Tile>().IsTilesAdjacent(nextList.tileList))
                        {
                            mergedOne = true;
                            currentList.MergeTileList(nextList.tileList);
                            TileGroups.RemoveAt(j);
                            // This break must follow the merge, because the foreach over
                            // currentList.tileList would throw on its next step after the list was
                            // changed.
                            break;
                        }
                    }
                    if (mergedOne)
                    {
                        break;
                    }
                }
                if (mergedOne)
                {
                    break;
                }
            }
        }while (mergedOne);



        return TileGroups;
	}

    /// <summary>
    /// Snaps each gem to the cell given by its current indices, then tweens a toward b's cell and b
    /// toward a's with EaseOutQuart over SwapSpeed. Only a's tween carries the completion callback,
    /// which gets both objects and isFirstSwap. Both tweens share one duration, so they finish
    /// together.
    /// </summary>
    void DoSwapMotionWithCheck(Tile a, Tile b, bool isFirstSwap = true)
	{
		Vector3 aTargetPosition = GetGemPosition(a.X, a.Y);
		Vector3 bTargetPosition = GetGemPosition(b.X, b.Y);
		
		a.transform.position = aTargetPosition;
		b.transform.position = bTargetPosition;
		a.InTransition = true;
		b.InTransition = true;
        
        TweenParms parms = new TweenParms().Prop("position", bTargetPosition).Ease(EaseType.EaseOutQuart).OnComplete(
            OnCompleteSwapAnimationDoComboCheck,
            new object[] {a.gameObject, b.gameObject, isFirstSwap});

		// _swapTweener keeps a's tween so UpdatePuzzleCheckForCombo can tell whether the swap
		// animation is still running.
		_swapTweener = a.GemTweener = HOTween.To(a.transform, PuzzleConstants.Instance.SwapSpeed, parms);
        TweenParms parms2 = new TweenParms().Prop("position", aTargetPosition).Ease(EaseType.EaseOutQuart);
		b.GemTweener = HOTween.To(b.transform, PuzzleConstants.Instance.SwapSpeed, parms2);
        Service.Get<SoundService>().Play("SFX_GEM_SWAP");
		
	}

	/// <summary>
	/// Same motion as DoSwapMotionWithCheck, but on completion it calls OnCompleteSwapAnimation
	/// with only the two objects.
	/// </summary>
	void DoSwapMotion(Tile a, Tile b)
	{
		Vector3 aTargetPosition = GetGemPosition(a.X, a.Y);
		Vector3 bTargetPosition = GetGemPosition(b.X, b.Y);
		
		a.transform.position = aTargetPosition;
		b.transform.position = bTargetPosition;
		a.InTransition = true;
		b.InTransition = true;
        
        TweenParms parms = new TweenParms().Prop("position", bTargetPosition).Ease(EaseType.EaseOutQuart).OnComplete(
            OnCompleteSwapAnimation,
            new object[] {a.gameObject, b.gameObject});

		_swapTweener = a.GemTweener = HOTween.To(a.transform, PuzzleConstants.Instance.SwapSpeed, parms);
        TweenParms parms2 = new TweenParms().Prop("position", aTargetPosition).Ease(EaseType.EaseOutQuart);
		b.GemTweener = HOTween.To(b.transform, PuzzleConstants.Instance.SwapSpeed, parms2);
        Service.Get<SoundService>().Play("SFX_GEM_SWAP");
		
	}
	
    /// <summary>
    /// Swaps two cells of the given grid and rewrites each moved tile's indices to its new cell.
    /// </summary>
    void DoSwapTile(GameObject a, GameObject b, ref GameObject[,] cells)
    {
        Tile aTile = a.GetComponent<Tile>();
        Tile bTile = b.GetComponent<Tile>();
        // The coordinates are copied first because SetIndices on the first moved tile changes its
        // _x and _y. Reading them afterwards would target the wrong cell.
        int aX = aTile._x;
        int aY = aTile._y;
        int bX = bTile._x;
        int bY = bTile._y;
        GameObject temp = cells[aTile._x, aTile._y];
        cells[aX, aY] = cells[bX, bY];
        cells[aX, aY].GetComponent<Tile>().SetIndices(aX, aY);
        cells[bX, bY] = temp;
        cells[bX, bY].GetComponent<Tile>().SetIndices(bX, bY);
    }

	void DoSwapTile(GameObject a, GameObject b)
	{
		if(GameUtility.GetGamePlayer() != null)
		{
			if(GameUtility.GetGamePlayer().tutorialStep == 0)
			{
				// The firstSwapTracked flag means the first-swap analytics event is sent at most
				// once.
				if(AnalyticsManager.firstSwapTracked == false && AnalyticsManager.ftueTracker == 11)
				{
					AnalyticsManager.firstSwapTracked = true;
					AnalyticsManager.trackFirstTimeUserQuestExperience(12, "first_move_freeplay");		// First swap
				}
			}
		}
		
		
        // Swaps a and b within gemArray and updates their indices. It relies on both Tiles still
        // holding their pre-swap coordinates when it is called.
        Tile aTile = a.GetComponent<Tile>();
        Tile bTile = b.GetComponent<Tile>();
        int aX = aTile._x;
        int aY = aTile._y;
        int bX = bTile._x;
        int bY = bTile._y;
        gemArray[aX, aY] = b;
        gemArray[aX, aY].GetComponent<Tile>().SetIndices(aX, aY);
        gemArray[bX, bY] = a;
        gemArray[bX, bY].GetComponent<Tile>().SetIndices(bX, bY);
	}

    void DoTileExtraAction(GameObject tile)
    {
        if(tile == null)
        {
            return;
        }
        Tile t = tile.GetComponent<Tile>();
        if(t == null)
        {
            return;
        }
        // Each power fills Effected through its own helper. Line and blaster bursts increment
        // their achievement counters, while the bomb child kinds do not.
        List<GameObject> Effected = new List<GameObject>();
        switch(t._power)
        {
            case Tile.TilePower.kHorizontal:
				BattleAchievementTracker.Instance.GemBurstLine++;
                GetAffectedTilesForStripedHorizontal(t, Effected);
                break;
            case Tile.TilePower.kVertical:
				BattleAchievementTracker.Instance.GemBurstLine++;
                GetAffectedTilesForStripedVertical(t, Effected);
                break;
            case Tile.TilePower.kBomb:
				BattleAchievementTracker.Instance.GemBurstBlaster++;
                GetAffectedTilesForBomb(t, Effected);
                break;
            case Tile.TilePower.kBombChild:
                GetAffectedTilesForBombChild(t, Effected);
                break;
            case Tile.TilePower.kBombChildBigger:
                GetAffectedTilesForBombChildBigger(t, Effected);
                break;
            case Tile.TilePower.kPower:
            case Tile.TilePower.kEmpty:
                break;
            case Tile.TilePower.kHyper:
				BattleAchievementTracker.Instance.GemBurstHyper++;
                // A hyper gem bursting as an extra action triggers HyperAutoActivate rather than
                // collecting tiles here.
                HyperAutoActivate();
                break;


            // Need to decrease the count of the stasis field (either emtpy it or normal version)
            case Tile.TilePower.kStasis:
                {
                    BurstStasis(t);

                }
                break;
            case Tile.TilePower.kEncrypt:
                break;
        }


        // Checked after the switch, so an encrypt-type tile has its lock reduced whatever its
        // power is.
        if(t._tileType == Tile.TileType.kEncrypt)
        {
            ReduceLockCount(t);
        }
    }

    void TransitionPuzzleWaitForMove()
    {
        AddPuzzleWaitForMoveWithChecks();
    }

    /// <summary>
    /// Lowers the stasis lock by one, never going below zero. At zero, the tile is replaced by a
    /// new gem of the same type with kEmpty power. The grid is updated before the old object is
    /// destroyed. For example, a lock of 2 drops to 1 and nothing changes, while a lock of 1 drops
    /// to 0 and the tile is replaced.
    /// </summary>
    void BurstStasis(Tile t)
    {
        t.lockCount--;
        if(t.lockCount < 0)
        {
            t.lockCount = 0;
        }

        if(t.lockCount == 0 && MonoSingleton<GemFactory>.instance != null)
        {
            Tile st = MonoSingleton<GemFactory>.instance.InstantiateNewGem(t.transform.position, t.X, t.Y, t._tileType,
                Tile.TilePower.kEmpty);
            gemArray[t.X, t.Y] = st.gameObject;
            Destroy(t.gameObject);
        }
    }

    void TransitionCheckForCombo()
    {
		StartCoroutine(CheckForComboCoroutine());
    }

	/// <summary>
	/// Waits one frame at a time while gem regeneration is still running, so matching never reads a
	/// half-refilled board.
	/// </summary>
	private IEnumerator CheckForComboCoroutine()
	{
		while(_gemRegenTask != null && _gemRegenTask.Running)
			yield return null;


        // Need to burst hyper things first
        if(hyperGemTargets.Count > 0)
        {

            // Need to find a non-null hyper gem left in the list...
            // Add that to burst, and then burst the last one too...
            GameObject burstTarget = null;
            foreach (GameObject go in hyperGemTargets)
            {
                if (go != null)
                {
                    burstTarget = go;

                    break;
                }

            }
            if (burstTarget == null)
            {
                hyperGemTargets.Clear();
                AddFunctionToTransitionFunctionList(TransitionPreAttackAnim);
                yield break;
            }
           
            hyperGemTargets.Remove(burstTarget);
            AddToBurstingGems(burstTarget, false);
            if (hyperGemTargets.Count > 0)
            {
                GameObject randomBurst = hyperGemTargets[hyperGemTargets.Count - 1];
                if (randomBurst != null)
                {
                    AddToBurstingGems(randomBurst, false);
                }
                hyperGemTargets.Remove(randomBurst);
            }

            StartCoroutine(WaitForBurstingToFinish());

            yield break;
        }


        // Every burst path ends in WaitForBurstingToFinish, which queues TransitionPowerUpMyBots.
        // When nothing bursts, the turn moves to TransitionPreAttackAnim.
        List<MatchClass> Matches = FindMatch(gemArray);

        bool matchesFound = true;
        if(Matches.Count > 0)
        {
            _animHoldCount = 0;
            // Special gems are generated before the matched tiles are queued to burst, so they are
            // built from the group's tile positions while those still come from gemArray.
            GenerateSpecialGems(Matches);
            SetMatchListBurstType(Matches);
            foreach(MatchClass matchClass in Matches)
            {
                foreach(GameObject go in matchClass.tileList)
                {
                    AddToBurstingGems(go, false);
                }
                // Each merged group is reported to the battle once and counts as one combo. An
                // L-shaped match therefore adds one combo, not two.
                battleManager.RegisterMatch(matchClass.tileList);

                _comboCounter.IncrementCounter();

                combosAchieved++;
				BattleAchievementTracker.Instance.ComboCount = combosAchieved;
                combosThisTurn++;
            }

            // Cleared so that on later cascade passes GenerateSpecialGems places power gems with
            // GetMiddleTile instead of at the old swap position.
            _swappedGemA = null;
            _swappedGemB = null;

            StartCoroutine(WaitForBurstingToFinish());
        }
        else
        {
            // At this stage, need to see if we have any more bomb children left, and activate them as appropriate
            List<GameObject> bombChildren = FindBombChild();
            if(bombChildren.Count > 0)
            {
                foreach(GameObject go in bombChildren)
                {
                    // Resets the flag so the bomb child's extra action runs again when it bursts.
                    go.GetComponent<Tile>().ExtraActionDone = false;    // This will be true again
                    AddToBurstingGems(go, false);
                }
                StartCoroutine(WaitForBurstingToFinish());
            }
            else if(tileHyperCombinedWithBomb != null)
            {
                // A hyper gem combined with a bomb bursts the set returned by MostNumberOfGems,
                // reports it to the battle and then bursts the hyper tile itself. Clearing the
                // field lets this happen only once.
                List<GameObject> mostApplicable = MostNumberOfGems();
                foreach(GameObject go in mostApplicable)
                    AddToBurstingGems(go, false);
                
                battleManager.RegisterMatch(mostApplicable, false, false);

                AddToBurstingGems(tileHyperCombinedWithBomb.gameObject, false);
                tileHyperCombinedWithBomb = null;
                StartCoroutine(WaitForBurstingToFinish());
            }
            else
            {
                AddFunctionToTransitionFunctionList(TransitionPreAttackAnim);
                matchesFound = false;
            }
        }
    }


    void UpdatePuzzleCheckForCombo() {
        
        // _swapTweener is set by the swap motion methods. While that tween is still running, this
        // returns immediately.
        if(_swapTweener != null && !_swapTweener.isComplete)
        {
            
            return;
        }

        
        
    }

	private IEnumerator WaitForBurstingToFinish()
	{
		// Polls once per physics step until _animHoldCount reaches zero. It then queues the next
		// phase, which Update runs when it next drains the transition list.
		while(_animHoldCount > 0)
			yield return new WaitForFixedUpdate();
		
		AddFunctionToTransitionFunctionList(TransitionPowerUpMyBots);
	}

    // need to kick off this coroutine to run the animation prior to firing off the action.
    void TransitionDualSpecialGemActivation()
    {
        StartCoroutine(ShowCharacterAnimationThenDoAction());
    }
}
