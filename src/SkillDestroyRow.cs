/*
 * Clears one row picked by tap. StartSkill waits for input, and Update takes the Tile under the
 * next press as the target. DestroyRow then bursts every non-empty gem sharing that tile's _y and
 * registers them as one match. Finally it refills the board and resets the skill.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkillDestroyRow : SkillBase 
{
	Tile targetGem;
	
	public override void Start ()
	{
		base.Start ();

		skillData = new SkillData(2,"DestroyRow", "Destroy Row", 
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

				DestroyRow();
			}
		}

		base.Update ();
	}

	public override void StartSkill ()
	{
		base.StartSkill ();
		state = State.WaitingForInput;
	}

	void DestroyRow()
	{
		state = State.Animation;

		List<GameObject> burstedGems = new List<GameObject> ();

		// GetUpperBound(0) is the last index of the first dimension, so the loop walks the whole
		// row at the target's _y.
		for(int x = 0; x <= puzzle.BoardGems.GetUpperBound(0); x++)
		{
			GameObject gem = puzzle.BoardGems[x, targetGem._y];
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
