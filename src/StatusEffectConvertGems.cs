/*
 * Randomly picks board gems of a target type and replaces them with new gems of a result type.
 * Init reads the target and result types from the skill subgroup, sets a cap from TurnsLeft,
 * registers with the caster, and starts the ConvertGems coroutine. That coroutine locks board
 * input and removes the picked gems, saving each gem's position, cell, new type and power. After a
 * short wait it builds the replacements into the same BoardGems cells, unlocks input and removes
 * this component. Subclasses change the behaviour through GetConvertingType, GetConvertingPower
 * and GenerateCandidateList.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class StatusEffectConvertGems : StatusEffectBase
{
	public Tile.TileType _targetType;
	public Tile.TileType _resultType;
	/// <summary>
	/// Largest number of gems converted in one cast.
	/// </summary>
	public int _limit;
	
	/// <summary>
	/// Keeps what the replacement gem needs, because the old gem object is destroyed before the
	/// replacement is built.
	/// </summary>
	protected struct GemToConvert
	{
		public Vector3 position;
		public int tileX;
		public int tileY;
		public Tile.TileType type;
		public Tile.TilePower power;
		
		public GemToConvert(Vector3 _position, int _tileX, int _tileY, Tile.TileType _type, Tile.TilePower _power)
		{
			position = _position;
			tileX = _tileX;
			tileY = _tileY;
			type = _type;
			power = _power;
		}
	}
	
	/// <summary>
	/// Only board-targeted subgroups are applied; any other target type does nothing.
	/// </summary>
	public static void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
	{
		SkillManager.TargetType effectTarget = (SkillManager.TargetType)skillSubGroup.TargetTypeId;
		
		switch(effectTarget)
		{
		case SkillManager.TargetType.enumTargetTypeBoard:
			skillBase.ApplyStatusEffectToBoard(skillData, skillSubGroup);
			break;
		default:
			break;
		}
	}

	public override void Init()
	{
		base.Init();
		
		_targetType = GameUtility.ConvertTargetEffectTypeToTileType((SkillManager.TargetEffectType)skillSubGroup.AffectTargetId);
		_resultType = GameUtility.ConvertTargetEffectTypeToTileType((SkillManager.TargetEffectType)skillSubGroup.Others);
		// For example, TurnsLeft 3 converts at most three gems, and TurnsLeft 0 converts every
		// candidate.
		_limit = (TurnsLeft != 0) ? TurnsLeft : int.MaxValue;
		
		SkillCaster.AddToTargetList(this);
		// The coroutine reads _targetType, _resultType and _limit, so it must start after they are
		// set.
		StartCoroutine(ConvertGems());
	}
	
	protected override void InitValidationLists()
    {
        listValidTargetEffectTypes = new List<SkillManager.TargetEffectType>();
		
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeAllElements);
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeBlue);
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeGreen);
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypePurple);
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeRed);
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeYellow);
    }
	
	protected virtual Tile.TileType GetConvertingType(Tile oldTile)
	{
		return _resultType;
	}
	
	/// <summary>
	/// A gem keeps its old power unless it is null or a blocker (encrypt or stasis), in which case
	/// the result is kEmpty.
	/// </summary>
	protected virtual Tile.TilePower GetConvertingPower(Tile oldTile)
	{
		Tile.TilePower resultPower = Tile.TilePower.kEmpty;
		
		if (null != oldTile &&
			oldTile.Type != Tile.TileType.kEncrypt &&
			oldTile.Type != Tile.TileType.kStasis)
		{
			resultPower = oldTile.Power;
		}
		
		return resultPower;
	}

	/// <summary>
	/// For kAllBlockers, collects encrypt and stasis tiles; for any other target type, collects
	/// tiles whose _tileType equals it exactly. Cells without a Tile component are skipped.
	/// </summary>
	virtual protected List<GameObject> GenerateCandidateList()
	{
		List<GameObject> resultList = new List<GameObject>();
		
		if (null != puzzleAssignee && null != puzzleAssignee.BoardGems)
		{
			for (int i = 0; i <= puzzleAssignee.BoardGems.GetUpperBound(0); i++) 
			{
				for (int j = 0; j <= puzzleAssignee.BoardGems.GetUpperBound(1); j++) 
				{
					GameObject gemInScene = puzzleAssignee.BoardGems[i, j];
					Tile gem = gemInScene.GetComponent<Tile>();
					
					if (null == gem) continue;

					if (_targetType == Tile.TileType.kAllBlockers)
					{
						if (gem.Type == Tile.TileType.kEncrypt || gem.Type == Tile.TileType.kStasis)
						{
							resultList.Add(gemInScene);
						}
					}
					else if (gem._tileType == _targetType)
					{
						resultList.Add(gemInScene);
					}
				}
			}
		}
		
		return resultList;
	}
	
	private IEnumerator ConvertGems()
	{		
		// With no board to work on, the component removes itself at once.
		if (puzzleAssignee == null)
		{
			Destroy(this);
			yield break;
		}
		
		// Input stays off until every replacement is placed.
		puzzleAssignee.SetInputOnBoardEnabled(false);
		List<GameObject> gemList = GenerateCandidateList();
		int toConvert = _limit;
		
		List<GemToConvert> gemsToConvert = new List<GemToConvert>();
		
		GemEffectManager fxPlayer = MonoSingleton<GemEffectManager>.instance;

		// Picks without repeats: each pass removes the chosen gem and uses one unit of the budget,
		// so 10 candidates with _limit 3 give three distinct gems.
		while (gemList.Count > 0 && toConvert > 0)
		{
			int index = UnityEngine.Random.Range(0, gemList.Count);
			
			GameObject target = gemList[index];
			
			if (null != target)
			{
				Tile oldTile = target.GetComponent<Tile>();
				
				if (null != oldTile)
				{
					if (null != fxPlayer)
					{
						fxPlayer.PlayConvertGemFx(oldTile.Type, _resultType, target.transform);
					}
					
					Tile.TileType type = GetConvertingType(oldTile);
					Tile.TilePower power = GetConvertingPower(oldTile);
					GemToConvert gem = new GemToConvert(target.transform.position, oldTile._x, oldTile._y, type, power);
					gemsToConvert.Add(gem);
				}
				
			    // From here until the second loop fills the cell, the board cell still points at
			    // the destroyed gem.
			    Destroy(target);
			}
			
			gemList.Remove(target);
			toConvert--;
		}
		
		// The pause gives the conversion effect time to play before the new gems appear.
		float waitTime = 0.8f;
		yield return new WaitForSeconds(waitTime);
		
		while (gemsToConvert.Count > 0)
		{
			GemToConvert gem = gemsToConvert[0];
			
			Tile newGem = MonoSingleton<GemFactory>.instance.InstantiateNewGem(gem.position, gem.tileX, gem.tileY, gem.type, gem.power);			
			
			if (null != newGem)
			{
				// The new gem is written back into the same cell the old one held.
				puzzleAssignee.BoardGems[gem.tileX, gem.tileY] = newGem.gameObject;		
			}
			
			gemsToConvert.RemoveAt(0);
		}
		
		puzzleAssignee.SetInputOnBoardEnabled(true);
		// Unity defers Destroy until the end of the frame, so the hint reset below still runs.
		Destroy(this);
		
		PuzzleHint puzzlehint = puzzleAssignee.GetComponent<PuzzleHint>();
		
		if (puzzlehint != null)
		{
			// The board has changed, so any shown hint is reset.
			puzzlehint.MResetHint = true;
		}
	}

    /// <summary>
    /// This effect shows no tray icon.
    /// </summary>
    public override void AddIconOnTray(string iconName = "")
    {
    }
}
