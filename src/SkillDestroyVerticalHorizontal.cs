/*
 * Targets both lines through a tapped gem. StartSkill waits for input; a press over a Tile stores
 * it as the target and calls DestroyColumnAndRow, which collects
 * non-empty gems across the first board index at the target's _y, then across the second index at
 * its _x. It registers them as one match, refills the board and resets the skill.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkillDestroyVerticalHorizontal : SkillBase 
{
	Tile targetGem;

	public override void Start ()
	{
		base.Start ();
		skillData = new SkillData(5,"DestroyColumnInput", "Destroy Vertical & Horizontal",
		                           "Select a gem where to destroy the column and row");
	}

	/// <summary>
	/// Like the row and column skills, this Update calls base.Update.
	/// </summary>
	public override void Update ()
	{
		base.Update ();
		if(state == State.WaitingForInput)
		{
			if(Input.GetButtonDown("Fire1"))
			{
				GameObject tileObject = puzzle.GetObjectUnderTouch();
				if(tileObject == null)
					return;

				Tile gem = tileObject.GetComponent<Tile>();
				if(gem == null)
					return;

				targetGem = gem;

				DestroyColumnAndRow();
			}
		}
	}
	
	public override void StartSkill ()
	{
		base.StartSkill ();
		state = State.WaitingForInput;
	}

	void DestroyColumnAndRow()
	{
		state = State.Animation;

		List<GameObject> burstedGems = new List<GameObject> ();
		
		for(int x = 0; x <= puzzle.BoardGems.GetUpperBound(0); x++)
		{
			GameObject gem = puzzle.BoardGems[x, targetGem._y];
			if(gem.GetComponent<Tile>()._tileType != Tile.TileType.kEmpty)
			{
				puzzle.AddToBurstingGems(gem, false);
				burstedGems.Add(gem);
			}

		}
		for(int y = 0; y <= puzzle.BoardGems.GetUpperBound(1); y++)
		{
			GameObject gem = puzzle.BoardGems[targetGem._x, y];
			if(gem.GetComponent<Tile>()._tileType != Tile.TileType.kEmpty)
			{
				puzzle.AddToBurstingGems(gem, false);
				burstedGems.Add(gem);
			}
		}

		battleManager.RegisterMatch(burstedGems, false, true);
		puzzle.DropGemsAfterSkillActivation();

		ResetSkill ();
	}

	protected override void ApplySkill ()
	{
	}
}
