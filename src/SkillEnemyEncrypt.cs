/*
 * Enemy skill that replaces random board gems with encrypt gems. StartSkill resets the puzzle hint
 * and the popup handler turns it off. After the popup, a coroutine waits briefly and ConvertGems
 * picks candidates, plays particles, destroys each pick and schedules an encrypt gem for the same
 * cell. The cast then ends, which re-enables the hint, and the action counter is reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkillEnemyEncrypt : SkillEnemyBase 
{
	public Tile.TileType _targetType;
	public Tile.TileType _resultType;
	public int _burstCount;
	public int _limit;
	
	private SkillEnemyEncrypt()
	{
		Priority = 0;
		NeedToInterruptPlayer = true;
		TriggerType = SkillTrigger.AttackSequence;
	}
	
	// Use this for initialization
	public override void Start ()
	{
		this.controller = base.GetComponent<EnemyController>();
		base.Start();
	}
	
	// Update is called once per frame
	public override void Update () 
	{
		base.Update();	
	}
	
	/// <summary>
	/// The hint is reset here and disabled after the popup while gems are being replaced;
	/// OnCastFinished turns it back on.
	/// </summary>
	public override void StartSkill()
	{
		base.StartSkill();
		PuzzleHint hint = this.puzzle.GetComponent<PuzzleHint>();
		if (hint != null) {
			hint.MResetHint = true;
		}
	}

	protected override void OnCastFinished ()
	{
		PuzzleHint hint = this.puzzle.GetComponent<PuzzleHint>();
		if (hint != null) {
			hint.enabled = true;
		}
		base.OnCastFinished ();
	}
	
	protected override void OnPopupFinished ()
	{
		PuzzleHint hint = this.puzzle.GetComponent<PuzzleHint>();
		if (hint != null) {
			hint.enabled = false;
		}
		base.StartCoroutine(ConvertGemButWaitForBoardPause());
	}
	
	private void ConvertGems()
	{
		state = State.Animation;
		
		List<GameObject> convertableGems = new List<GameObject>();
		
		for(int i = 0; i <= puzzle.BoardGems.GetUpperBound(0); i++)
		{
			for(int j = 0; j <= puzzle.BoardGems.GetUpperBound(1); j++)
			{
				GameObject currObj = puzzle.BoardGems[i, j];
				
				// A kEmpty target means any tile except a blocker qualifies; otherwise only tiles
				// of exactly the target type do.
				if (this._targetType == Tile.TileType.kEmpty) {
					if (currObj.GetComponent<Tile>()._tileType != Tile.TileType.kBlocker) {
						convertableGems.Add(currObj);
					}
				} else {
					if (currObj.GetComponent<Tile>()._tileType == this._targetType) {
						convertableGems.Add(currObj);
					}
				}
			}
		}
		
		// Converts at most _limit gems and stops early when candidates run out. With _limit 3 and
		// 10 candidates, 3 convert; with _limit Int32.MaxValue (NumberOfCast 0), all 10 do.
		for(int i = this._limit; convertableGems.Count > 0 && i > 0; --i)
		{
			int rand = UnityEngine.Random.Range(0, convertableGems.Count);
			GameObject selectedGem = convertableGems[rand];
			Tile tile = selectedGem.GetComponent<Tile>();
			GameObject outEffect = BattlePrefabsManager.Instance._particleGemOutEffect[(int)tile.Type];
			if (outEffect != null)
			{
				UnityEngine.Object.Instantiate((UnityEngine.Object)outEffect, selectedGem.transform.position, selectedGem.transform.rotation);
			}
			
			GameObject inEffect = BattlePrefabsManager.Instance._particleGemInEffect[10];
			if (inEffect != null)
			{
				UnityEngine.Object.Instantiate((UnityEngine.Object)inEffect, selectedGem.transform.position, selectedGem.transform.rotation);
			}
			StartCoroutine(ShowNewGems(selectedGem.transform.position, tile._x, tile._y, Tile.TilePower.kEmpty, 0.8f, Tile.TileType.kEncrypt));
			
			// Removing the pick keeps the same gem from being chosen twice.
			convertableGems.Remove(selectedGem);
			GameObject.Destroy(selectedGem);

		}
			
		ResetSkill();
		
		PuzzleHint _puzzle = this.puzzle.gameObject.GetComponent<PuzzleHint>();
		
		if(null != _puzzle)
		{
			_puzzle.MResetHint = true;
		}
	}
	
	/// <summary>
	/// After waitTime, creates the gem with _burstCount through the GemFactory singleton, if it
	/// exists, and stores it in BoardGems at the original cell.
	/// </summary>
	public IEnumerator ShowNewGems(Vector3 position, int x, int y, Tile.TilePower power, float waitTime, Tile.TileType convertToGem)
	{
		yield return new WaitForSeconds(waitTime);
		if (MonoSingleton<GemFactory>.instance != null)
		{
			Tile newGem = MonoSingleton<GemFactory>.instance.InstantiateNewGem(position, x, y, convertToGem, power, this._burstCount);
			puzzle.BoardGems[x, y] = newGem.gameObject;
		}
	}
	
	/// <summary>
	/// Yields one frame if the board reports running update functions, then waits 0.25 s before
	/// converting and 0.75 s more before ending the cast.
	/// </summary>
	private IEnumerator ConvertGemButWaitForBoardPause()
	{
		if (this.puzzle.GetCurrentlyRunningUpdateFunctions() > 0)
		{
			yield return null;
		}
		yield return new WaitForSeconds(0.25f);
		ConvertGems();
		yield return new WaitForSeconds(0.75f);
		this.OnCastFinished();
		controller.ResetUnitActionCounter();
	}
	
	/// <summary>
	/// convertFrom becomes the target type and Others becomes the burst count. A NumberOfCast of 0
	/// means no conversion limit.
	/// </summary>
	public void initWithMMobSpecialSkill(MMobSpecialSkill mmobSpecialSkill, Tile.TileType convertFrom)
	{		
		base.initWithMMobSpecialSkill(mmobSpecialSkill);
		this._targetType = convertFrom;
		this._burstCount = this.Others;
		this._limit = (this.NumberOfCast == 0) ? Int32.MaxValue : this.NumberOfCast;
	}
}
