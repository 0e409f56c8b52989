/*
 * Enemy skill that replaces random board gems with gems of another colour. After the base popup, a
 * coroutine waits for the board and calls ConvertGems. ConvertGems picks up to _limit candidates,
 * plays out and in effects, destroys each old gem and schedules ShowNewGems to place its
 * replacement 0.8 seconds later. The coroutine then waits for those replacements, resets the board
 * if no move exists, lifts the puzzle interrupt and resets the enemy's action counter.
 * initWithMMobSpecialSkill sets the source colour, result colour and limit from the master data.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SkillEnemyAddBoardBlocker : SkillEnemyBase 
{
	/// <summary>
	/// Colour to convert from; kEmpty means any gem that is not a blocker.
	/// </summary>
	public Tile.TileType _targetType;
	/// <summary>
	/// Colour to convert into; kEmpty means a random draw from randomPouch for each gem.
	/// </summary>
	public Tile.TileType _resultType;
	/// <summary>
	/// Maximum gems converted per cast; int.MaxValue when the master data gives zero.
	/// </summary>
	public int _limit;
	
	private Tile.TileType[] randomPouch = new [] {Tile.TileType.kRed, Tile.TileType.kBlue, Tile.TileType.kGreen, Tile.TileType.kYellow, Tile.TileType.kPurple, Tile.TileType.kPink};
	
	/// <summary>
	/// Defaults: priority 0, interrupts the player, triggered during the attack sequence.
	/// </summary>
	private SkillEnemyAddBoardBlocker()
	{
		Priority = 0;
		NeedToInterruptPlayer = true;
		TriggerType = SkillTrigger.AttackSequence;
	}
	
	public override void Start()
	{
		controller = GetComponent<EnemyController>();
		base.Start();
	}

	public override void Update()
	{
		base.Update();
	}
	
	public override void StartSkill()
	{
		base.StartSkill();
	}
	
	/// <summary>
	/// Called when popup is finished displaying, implement the rest of the skill here
	/// </summary>
	protected override void OnPopupFinished()
	{
		StartCoroutine(ConvertGemButWaitForBoardPause());
	}
	
	private void ConvertGems()
	{
		state = SkillBase.State.Animation;
		
		// do the destroy action
		List<GameObject> matchList = new List<GameObject>();
		
		for (int i = 0; i <= puzzle.BoardGems.GetUpperBound(0); ++i)
		{
			for (int j = 0; j <= puzzle.BoardGems.GetUpperBound(1); ++j)
			{
				GameObject objRef = puzzle.BoardGems[i, j];
				
				if(_targetType == Tile.TileType.kEmpty){
					// if unassigned, then convert whatever coloured gems except enemy's boards
					if(objRef.GetComponent<Tile>()._tileType != Tile.TileType.kBlocker){
						matchList.Add(objRef);
					}
				}
				else
				{
					if(objRef.GetComponent<Tile>()._tileType == _targetType){
						matchList.Add(objRef);
					}
				}
			}
		}
		
		// Stops at whichever runs out first: with 10 candidates and a limit of 3, three gems
		// convert; with the unlimited value all 10 do.
		for (int i = _limit; matchList.Count > 0 && i > 0; --i)
		{
			int randomIndex = UnityEngine.Random.Range(0, matchList.Count);
			
			GameObject objRef = matchList[randomIndex];
			Tile objTile = objRef.GetComponent<Tile>();
			
			// Spawn old gem death VFX.
			GameObject vfxGemOut = BattlePrefabsManager.Instance._particleGemOutEffect[(int)objTile.Type];
			if (vfxGemOut != null)
			{
				Instantiate(vfxGemOut, objRef.transform.position, objRef.transform.rotation);
			}
			
			Tile.TileType convertToGem = Tile.TileType.kRed;
			if(_resultType == Tile.TileType.kEmpty){
				int resultRandIndex;
				do{
					// Indexes equal to the target type's value are redrawn.
					resultRandIndex = UnityEngine.Random.Range(0, randomPouch.Length);
				}while(resultRandIndex == (int)_targetType);
				
				convertToGem = randomPouch[resultRandIndex];
			}
			else{
				convertToGem = _resultType;
			}
			
			// Spawn new gem creation VFX
			GameObject vfxGemIn = BattlePrefabsManager.Instance._particleGemInEffect[(int)convertToGem];
			if (vfxGemIn != null)
			{
				Instantiate(vfxGemIn, objRef.transform.position, objRef.transform.rotation);
			}
			
			// Need to wait a bit for gem to dissappear
			StartCoroutine(ShowNewGems(objRef.transform.position, objTile._x, objTile._y, objTile.Power, 0.8f, convertToGem));			
			
			// ShowNewGems creates the new gem after 0.8 seconds in the old gem's cell with its
			// power, overwriting BoardGems at that moment. Removing the pick from the list keeps
			// it from being drawn twice.
			matchList.Remove(objRef);
			Destroy(objRef);
		}
		
		// The puzzle resumes waiting for a move half a second later, while the replacements are
		// still pending.
		puzzle.SetStateWithDelay(PuzzleMain.PuzzleState.PuzzleWaitForMove, 0.5f);
		ResetSkill();
		OnCastFinished();
	}
	
	public IEnumerator ShowNewGems(Vector3 position, int x, int y, Tile.TilePower power, float waitTime, Tile.TileType convertToGem)
	{
		yield return new WaitForSeconds(waitTime);
		
		GameObject newGem = puzzle.InstantiateNewGem(position, x, y, convertToGem, power);
		puzzle.BoardGems[x,y] = newGem;
	}
	
	private IEnumerator ConvertGemButWaitForBoardPause()
	{
		// Waits a single frame at most; it does not loop until the count reaches zero.
		if(puzzle.GetCurrentlyRunningUpdateFunctions() > 0)
		{
			yield return null;
		}
		
		yield return new WaitForSeconds(1.25f);
		ConvertGems();
		
		// Wait for the new gems to be placed on the board before checking for matches.
		yield return new WaitForSeconds(0.8f);
		// The extra frame follows the 0.8-second wait that matches ShowNewGems' delay, so every
		// replacement is on the board before the hint search.
		yield return null;
		
		PuzzleHint pHint = puzzle.GetComponent<PuzzleHint>();
		if(pHint != null)
		{
			pHint.FindPotentialMatchGroups();
			
			// With no possible match left after the conversion, the board is reset.
			if(!pHint.DoMatchesExist())
			{
				puzzle.ResetBoard(true);
			}
		}
		
		puzzle.LiftInterruptState();
		controller.ResetUnitActionCounter();
	}
	
	public void initWithMMobSpecialSkill(MMobSpecialSkill mmobSpecialSkill, Tile.TileType convertFrom)
	{
		base.initWithMMobSpecialSkill(mmobSpecialSkill);
		
		// Initialize local parameter
		_targetType = convertFrom;
		_resultType = ConvertIntoTileType(Others);
		// E.g. NumberOfCast 4 converts at most four gems, while 0 converts every candidate.
		_limit = (NumberOfCast == 0 ? int.MaxValue : NumberOfCast);		// Author defines limit by NumberOfCast
	}

	private Tile.TileType ConvertIntoTileType(int data)
	{
		// Zero and any value not in the table give kEmpty, which makes ConvertGems draw random
		// colours.
		switch(data)
		{
		case 0: return Tile.TileType.kEmpty;
		case 4: return Tile.TileType.kPink;
		case 5: return Tile.TileType.kRed;
		case 3: return Tile.TileType.kGreen;
		case 6: return Tile.TileType.kBlue;
		case 7: return Tile.TileType.kPurple;
		case 8: return Tile.TileType.kYellow;
		case 9:	return Tile.TileType.kBlocker;
		default: return Tile.TileType.kEmpty;
		}
	}
}
