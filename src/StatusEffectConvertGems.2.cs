/*
 * Board status effect that, on Init, reads a source and a result gem colour from its skill data
 * and converts randomly chosen gems of the source colour into the result colour, up to a limit
 * taken from TurnsLeft. Each chosen gem is destroyed at once with out and in particle effects, and
 * a coroutine spawns its replacement in the same cell after 0.8 seconds. The puzzle is told to
 * wait for a move after half a second, and after 0.8 seconds the board is checked for possible
 * matches and reset if none exist. ApplyStatusToTypeID is the static entry point that hands board
 * targets to the skill.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//this skill changes up to a number of gems of a certain "block type" to another.
public class StatusEffectConvertGems : StatusEffectBase
{
	public Tile.TileType _targetType;
	public Tile.TileType _resultType;
	public int _limit;

	public StatusEffectConvertGems()
	{
	}
	
	public static void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
	{
		// Only board targets are handled; any other TargetTypeId does nothing.
		SkillManager.TargetType targetType = (SkillManager.TargetType)skillSubGroup.TargetTypeId;
		switch (targetType)
		{
			case SkillManager.TargetType.enumTargetTypeBoard:
				skillBase.ApplyStatusEffectToBoard(skillData, skillSubGroup);
				break;
		}
	}

	public override void Init()
	{
		base.Init();
		
		_targetType = GameUtility.ConvertTargetEffectTypeToTileType((SkillManager.TargetEffectType)skillSubGroup.AffectTargetId);
		_resultType = GameUtility.ConvertTargetEffectTypeToTileType((SkillManager.TargetEffectType)skillSubGroup.Others);
		// TurnsLeft doubles as the conversion limit: 0 means no limit, and 5 converts at most five
		// gems.
		_limit = TurnsLeft == 0 ? int.MaxValue : TurnsLeft;
		
		SkillCaster.AddToTargetList(this);
		
		ConvertGems();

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

	private void ConvertGems()
	{
		// Without an assigned puzzle the effect removes itself and converts nothing.
		if (puzzleAssignee == null)
		{
			Destroy(this);
			return;
		}
		
		//Search targeted gems
		List<GameObject> listTargets = new List<GameObject>();
		// GetUpperBound is inclusive, hence the <= in both loops.
		for (int i = 0; i <= puzzleAssignee.BoardGems.GetUpperBound(0); i++)
		{
			for (int j = 0; j <= puzzleAssignee.BoardGems.GetUpperBound(1); j++)
			{
				GameObject go = puzzleAssignee.BoardGems[i, j];
				if (go.GetComponent<Tile>()._tileType == _targetType)
				    listTargets.Add(go);
			}
		}
		
		// Targets are picked at random without repeats until the limit or the list runs out, so
		// with 10 matching gems and a limit of 3, three random gems convert.
		for (int i = _limit; listTargets.Count > 0 && i > 0; i--)
		{
			int index = Random.Range(0, listTargets.Count);
			GameObject go = listTargets[index];
			Tile tile = go.GetComponent<Tile>();
			
			//add out gem Animation
			GameObject outGemEffect = BattlePrefabsManager.Instance._particleGemOutEffect[(int) tile.Type];
			if (outGemEffect != null)
			    Instantiate(outGemEffect, go.transform.position, go.transform.rotation);
			
			//add in gem Animation
			GameObject candyInEffect = BattlePrefabsManager.Instance._particleGemInEffect[(int)_resultType];
			if (candyInEffect != null)
			    Instantiate(candyInEffect, go.transform.position, go.transform.rotation);
			
			// The replacement keeps the old tile's cell and power; the position and cell are
			// captured here because the old gem object is destroyed just below.
			StartCoroutine(ShowNewGems(go.transform.position, tile._x, tile._y, tile.Power, 0.8f));

			listTargets.Remove(go);
			Destroy(go);
		}
		
		puzzleAssignee.SetStateWithDelay(PuzzleMain.PuzzleState.PuzzleWaitForMove, 0.5f);
		
		//Check Board once the replacement gems are in place
		StartCoroutine(CheckBoardAfterConversion(0.8f));
	}
	
	private IEnumerator CheckBoardAfterConversion(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		
		PuzzleHint puzzleHint = puzzleAssignee.GetComponent<PuzzleHint>();
		if (puzzleHint != null)
		{
		    puzzleHint.FindPotentialMatchGroups();
		    // A board with no possible match after conversion is reset.
		    if (!puzzleHint.DoMatchesExist())
		        puzzleAssignee.ResetBoard(true);
		}
	}
	
	public IEnumerator ShowNewGems(Vector3 position, int x, int y, Tile.TilePower power, float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		
		GameObject newGem = puzzleAssignee.InstantiateNewGem(position, x, y, _resultType, power);
		puzzleAssignee.BoardGems[x, y] = newGem;
		
		Destroy(this);
	}
	
	public override void AddIconOnTray(string iconName = "")
	{
	}
}
