using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Player skill that destroys the tapped gem's row and column.
/// </summary>
public class SkillDestroyVerticalHorizontal : SkillBase
{
	private Tile targetGem;
	
	public override void Start()
	{
		base.Start();
		skillData = new SkillData(5, "DestroyColumnInput",  "Destroy Vertical & Horizontal", "Select a gem where to destroy the column and row");
	}
	
	public override void Update()
	{
		if (state == State.WaitingForInput)
		{
			if (Input.GetButtonDown("Fire1"))
			{
				GameObject obj = puzzle.GetObjectUnderTouch();
				if(obj == null){
					return;
				}
				
				Tile gem = obj.GetComponent<Tile>();
				if(gem == null)
				{
					return;
				}
				
				//After getting the touch location, move to the animation state
				targetGem = gem;
				// Input only moves the skill to AnimationCharacter; DestroyColumnAndRow is not
				// called anywhere in this class.
				state = State.AnimationCharacter;
			}
		}
	}
	
	public override void StartSkill()
	{
		base.StartSkill();
		
		state = State.WaitingForInput;
	}
	
	private void DestroyColumnAndRow()
	{
		state = State.Animation;
		
		// do the destroy action
		List<GameObject> matchList = new List<GameObject>();
		
		// do the row deletion
		for (int i = 0; i <= puzzle.BoardGems.GetUpperBound(0); ++i)
		{
			GameObject gameObjectReference = puzzle.BoardGems[i, targetGem._y];
			Tile tileRef = gameObjectReference.GetComponent<Tile>();
			
			if (tileRef._tileType != Tile.TileType.kEmpty)
			{
				puzzle.AddToAttackingBots(gameObjectReference);
				matchList.Add(gameObjectReference);
			}
		}
		
		// do the column deletion
		for (int i = 0; i <= puzzle.BoardGems.GetUpperBound(1); ++i)
		{
			GameObject gameObjectReference = puzzle.BoardGems[targetGem._x, i];
			Tile tileRef = gameObjectReference.GetComponent<Tile>();
			
			if (tileRef._tileType != Tile.TileType.kEmpty)
			{
				puzzle.AddToAttackingBots(gameObjectReference);
				matchList.Add(gameObjectReference);
			}
		}

		battleManager.RegisterMatch(matchList, false, isDestroySkill:true);

		// This method does not call ResetSkill itself.
		puzzle.DropGemsAfterSkillActivation();
	}
	
	protected override void ApplySkill()
	{
		
	}
}
