/*
 * Destroys every non-empty gem in the row of a tapped gem as one skill match. StartSkill waits for
 * input, and Update takes the first tap on a Tile. DestroyRow then registers the match, drops the
 * board and resets.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkillDestroyRow : SkillBase
{
	private Tile targetGem;
	
	public override void Start()
	{
		base.Start();
		skillData = new SkillData(2, "DestroyRow",  "Destroy Row", "Select a gem where to destroy the column");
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
				DestroyRow();
			}
		}
		
		base.Update();
	}
	
	public override void StartSkill()
	{
		base.StartSkill();
		
		state = State.WaitingForInput;
	}
	
	private void DestroyRow()
	{
		state = State.Animation;	
		// do the destroy action
		List<GameObject> matchList = new List<GameObject>();
		// Dimension 0 of BoardGems is x, so this walks every column at the tapped gem's y.
		for (int i = 0; i <= puzzle.BoardGems.GetUpperBound(0); ++i)
		{
			GameObject gameObjectReference = puzzle.BoardGems[i, targetGem._y];
			Tile tileRef = gameObjectReference.GetComponent<Tile>();
			
			// Empty cells are left out of both the attacking bots and the match list.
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
