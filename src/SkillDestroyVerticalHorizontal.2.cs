/*
 * Destroys the full row and column through a tapped gem in one skill match. After StartSkill sets
 * WaitingForInput, Update runs base.Update first and then takes the first tap on a Tile.
 * DestroyColumnAndRow gathers both lines, registers them together, drops the board and resets the
 * skill.
 */
using UnityEngine;
using System.Collections.Generic;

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
		base.Update();
		
		if (state == State.WaitingForInput)
		{
			if (Input.GetButtonDown("Fire1"))
			{
				GameObject tileObject = puzzle.GetObjectUnderTouch();
				if(tileObject == null){
					return;
				}
				
				Tile gem = tileObject.GetComponent<Tile>();
				if(gem == null)
				{
					return;
				}
				
				targetGem = gem;
				DestroyColumnAndRow();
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
			// Row pass: x runs over dimension 0 at the target's y.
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
			// Column pass: y runs over dimension 1 at the target's x. Both passes reach the target
			// gem, so it appears twice in matchList and is added twice to the attacking bots.
			GameObject gameObjectReference = puzzle.BoardGems[targetGem._x, i];
			Tile tileRef = gameObjectReference.GetComponent<Tile>();
			
			if (tileRef._tileType != Tile.TileType.kEmpty)
			{
				puzzle.AddToAttackingBots(gameObjectReference);
				matchList.Add(gameObjectReference);
			}
		}

		// Both lines go to the battle manager as a single match.
		battleManager.RegisterMatch(matchList, false, isDestroySkill:true);

		puzzle.DropGemsAfterSkillActivation();
		ResetSkill();
	}
	
	protected override void ApplySkill()
	{
		
	}
}
