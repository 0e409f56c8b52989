/*
 * Converts random board gems for an enemy skill. After the base class popup, a coroutine waits,
 * converts up to _limit gems of the target type and waits again. It then finishes the cast and
 * resets the enemy's action counter. Each conversion plays an out and an in particle and destroys
 * the old gem. A new gem of the result type fills the same cell 0.8 seconds later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SkillEnemyAddBoardBlocker : SkillEnemyBase
{
	public Tile.TileType _targetType;
	public Tile.TileType _resultType;
	public int _limit;

	Tile.TileType[] randomPouch = { Tile.TileType.kRed, Tile.TileType.kBlue, Tile.TileType.kGreen, Tile.TileType.kYellow, Tile.TileType.kPurple, Tile.TileType.kHealing };
	
	/// <summary>
	/// Defaults for every instance: lowest priority, the popup path enabled through
	/// NeedToInterruptPlayer, and the attack-sequence trigger.
	/// </summary>
	private SkillEnemyAddBoardBlocker()
	{
		Priority = 0;
		NeedToInterruptPlayer = true;
		TriggerType = SkillTrigger.AttackSequence;
	}

	public override void Start ()
	{
		controller = GetComponent<EnemyController>();
		base.Start ();
	}
	
	public override void Update ()
	{
		base.Update ();
	}

	public override void StartSkill ()
	{
		base.StartSkill ();

		// reset hint so it doesnt show while popup is showing
		PuzzleHint hint = puzzle.GetComponent<PuzzleHint>();
		if(hint != null)
		{
			hint.MResetHint = true;
		}
	}
	
	protected override void OnCastFinished()
	{
		// enable hint again, when popup and color changing itself is done.
		PuzzleHint hint = puzzle.GetComponent<PuzzleHint>();
		if(hint != null)
		{
			hint.enabled = true;
		}

		base.OnCastFinished();
	}

	protected override void OnPopupFinished()
	{
		// disable hint so it doesnt show while color is changing
		PuzzleHint hint = puzzle.GetComponent<PuzzleHint>();
		if(hint != null)
		{
			hint.enabled = false;
		}
		StartCoroutine(ConvertGemButWaitForBoardPause());
	}

	void ConvertGems()
	{
		state = State.Animation;
		
		List<GameObject> affectedObjects = new List<GameObject> ();
		
		for(int x = 0; x <= puzzle.BoardGems.GetUpperBound(0); x++)
		{
			for(int y = 0; y <= puzzle.BoardGems.GetUpperBound(1); y++)
			{
				var _gem = puzzle.BoardGems[x, y];

				// A kEmpty target means every gem that is not a blocker is a candidate.
				if(_targetType == Tile.TileType.kEmpty)
				{
					if( _gem.GetComponent<Tile>()._tileType != Tile.TileType.kBlocker ) 
						affectedObjects.Add(_gem);
				}
				else
				{
					if(_gem.GetComponent<Tile>()._tileType == _targetType)
					{
						affectedObjects.Add(_gem);
					}
				}

			}
		}
		
		// Stops when either the limit or the candidates run out. Example: _limit 3 with 10
		// candidates converts 3; int.MaxValue converts every candidate.
		for(int i = _limit; affectedObjects.Count > 0 && i > 0; --i)
		{
			int randomIndex = UnityEngine.Random.Range(0, affectedObjects.Count);
			GameObject conversionTarget = affectedObjects[randomIndex];
			
			Tile tile = conversionTarget.GetComponent<Tile>();

			//Instantiate Original Gem Particle Effect
			GameObject outEffect = BattlePrefabsManager.Instance._particleGemOutEffect[(int)tile.Type];
			if(outEffect != null)
			{
				GameObject.Instantiate(outEffect, conversionTarget.transform.position, conversionTarget.transform.rotation);
			}

			Tile.TileType	resultTileType;
			
			// A kEmpty result draws from randomPouch, rerolling while the drawn index equals the
			// integer value of _targetType.
			if(_resultType == Tile.TileType.kEmpty)
			{
				int rndPouchIndex;
				do{
					rndPouchIndex = UnityEngine.Random.Range(0, randomPouch.Length);
				}while(rndPouchIndex == (int)_targetType);
				
				resultTileType = randomPouch[rndPouchIndex];
			}
			else
			{
				resultTileType = _resultType;
			}
			
			//Instantiate New Gem Particle Effect
			GameObject inEffect = null;
			// A stasis result keeps the gem's own type, so its in-effect uses the old type.
			// ShowNewGems then gives the new gem kStasis power.
			if(resultTileType == Tile.TileType.kStasis)
			{
				inEffect = BattlePrefabsManager.Instance._particleGemInEffect[(int)tile.Type];
			}
			else
			{
				inEffect = BattlePrefabsManager.Instance._particleGemInEffect[(int)resultTileType];
			}

			if(inEffect != null)
			{
				GameObject.Instantiate(inEffect, conversionTarget.transform.position, conversionTarget.transform.rotation);
			}
			
			if(resultTileType == Tile.TileType.kStasis)
				StartCoroutine(ShowNewGems(conversionTarget.transform.position, tile._x, tile._y, Tile.TilePower.kStasis, 0.8f, tile._tileType));
			else
				StartCoroutine(ShowNewGems(conversionTarget.transform.position, tile._x, tile._y, tile.Power, 0.8f, resultTileType));

			// Removing the target keeps it from being picked twice; the old gem is destroyed now,
			// while its replacement appears after the delay.
			affectedObjects.Remove(conversionTarget);
			GameObject.Destroy(conversionTarget);
		}
		
		ResetSkill ();

		// stop hint
		PuzzleHint hint = puzzle.gameObject.GetComponent<PuzzleHint>();
		if(null != hint)
		{
			hint.MResetHint = true;
		}
	}
	
	/// <summary>
	/// Writes the new gem into BoardGems at (x, y), with a lock count of 1 for stasis power and 0
	/// otherwise. Nothing is placed if GemFactory.instance is null.
	/// </summary>
	public IEnumerator ShowNewGems (Vector3 position, int x, int y, Tile.TilePower power, float waitTime, Tile.TileType convertToGem) {
		yield return new WaitForSeconds(waitTime);
		if(null != GemFactory.instance)
		{
			int lockCount = power == Tile.TilePower.kStasis? 1 : 0;
			Tile newGem = GemFactory.instance.InstantiateNewGem(position, x, y, convertToGem, power, lockCount);
			puzzle.BoardGems[x, y] = newGem.gameObject;
		}
	}

	IEnumerator ConvertGemButWaitForBoardPause()
	{
		// Waits at most one frame here, whatever the count is.
		if(puzzle.GetCurrentlyRunningUpdateFunctions() > 0)
		{
			yield return null;
		}

		yield return new WaitForSeconds(0.25f);

		ConvertGems();
		
		yield return new WaitForSeconds(0.75f);

		OnCastFinished();

		controller.ResetUnitActionCounter();
	}

	public void initWithMMobSpecialSkill(MMobSpecialSkill mmobSpecialSkill, Tile.TileType convertFrom)
	{
		base.initWithMMobSpecialSkill(mmobSpecialSkill);
		_targetType = convertFrom;

		// Others carries the result-type code, which ConvertIntoTileType maps.
		_resultType = ConvertIntoTileType(Others);

		// A NumberOfCast of 0 means no limit.
		_limit = NumberOfCast != 0 ? NumberOfCast : int.MaxValue;
	}

	/// <summary>
	/// Codes not listed, such as 1 or 2, map to kEmpty like 0, which makes ConvertGems pick a
	/// random result.
	/// </summary>
	private Tile.TileType ConvertIntoTileType(int data)
	{
		switch (data)
		{
			case 0:
				return Tile.TileType.kEmpty;
			case 4:
				return Tile.TileType.kHealing;
			case 5:
				return Tile.TileType.kRed;
			case 3:
				return Tile.TileType.kGreen;
			case 6:
				return Tile.TileType.kBlue;
			case 7:
				return Tile.TileType.kPurple;
			case 8:
				return Tile.TileType.kYellow;
			case 9:
				return Tile.TileType.kBlocker;
			case 10:
				return Tile.TileType.kStasis;

			default:
				return Tile.TileType.kEmpty;
		}
	}
}
