/*
 * Clears one column picked by tap. StartSkill waits for input, and Update takes the Tile under the
 * next press as the target. DestroyColumn then bursts every non-empty gem in that tile's column
 * and registers them with the battle manager as one match. Finally it refills the board and resets
 * the skill.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkillDestroyColumn : SkillBase 
{
	Tile targetGem;
	
	public override void Start ()
	{
		base.Start ();

		skillData = new SkillData(2,"DestroyColumnInput", "Destroy Column", 
		                           "Select a gem where to destroy the column");
	}
	public override void Update ()
	{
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

				DestroyColumn();
			}
		}

		base.Update ();
	}

	public override void StartSkill ()
	{
		base.StartSkill ();
		state = State.WaitingForInput;
	}

	void DestroyColumn()
	{
		state = State.Animation;

		List<GameObject> burstedGems = new List<GameObject> ();

		// GetUpperBound(1) is the last index of the second dimension, so every cell sharing the
		// target's _x is visited.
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
