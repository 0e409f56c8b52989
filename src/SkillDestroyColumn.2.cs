/*
 * Destroys every non-empty gem in the column of a tapped gem as one skill match. StartSkill moves
 * to WaitingForInput, and Update takes the first tap that lands on a Tile. DestroyColumn then
 * registers the gems with the battle manager, drops the board and resets the skill.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkillDestroyColumn : SkillBase
{
	private Tile targetGem;
	
	public override void Start()
	{
		base.Start();
		skillData = new SkillData(2, "DestroyColumnInput",  "Destroy Column", "Select a gem where to destroy the column");
	}
	
	public override void Update()
	{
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
				
				//After getting the touch location, move to the animation state
				targetGem = gem;
				DestroyColumn();
			}
		}
		
		base.Update();
	}
	
	public override void StartSkill()
	{
		base.StartSkill();
		
		state = State.WaitingForInput;
	}
	
	private void DestroyColumn()
	{
		state = State.Animation;
		
		// do the destroy action
		List<GameObject> matchList = new List<GameObject>();
		// BoardGems is indexed [x, y], and dimension 1 is y, so this walks the whole column at the
		// tapped gem's x, e.g. y 0 to 5 on a six-row board.
		for (int i = 0; i <= puzzle.BoardGems.GetUpperBound(1); ++i)
		{
			GameObject gameObjectReference = puzzle.BoardGems[targetGem._x, i];
			Tile tileRef = gameObjectReference.GetComponent<Tile>();
			
			// Empty cells are skipped so only real gems count toward the match.
			if (tileRef._tileType != Tile.TileType.kEmpty)
			{
				puzzle.AddToAttackingBots(gameObjectReference);
				matchList.Add(gameObjectReference);
			}
		}
		
		battleManager.RegisterMatch(matchList, false, isDestroySkill:true);
		
		puzzle.DropGemsAfterSkillActivation();
		ResetSkill();
	}
	
	protected override void ApplySkill()
	{
		
	}
}
