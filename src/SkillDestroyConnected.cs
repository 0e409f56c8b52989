/*
 * Melts a path the player traces through orthogonally adjacent gems, bursting it once it reaches
 * eight. While the skill waits for input, each press and drag passes the touched tile to
 * AddToTail. AddToTail grows the chain, swaps its last gem or trims back to a revisited one; a
 * tile that fits none of these clears the chain. Board input is off from StartSkill until the
 * burst turns it back on.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkillDestroyConnected : SkillBase 
{
	int maxGems;
	bool isTouchDown;
	List<Tile> targetGems = new List<Tile>();

	public override void Start ()
	{
		base.Start ();
		isTouchDown = false;

		skillData = new SkillData(116, "SpecialSkill", "Melt Gems", "Melt Gems");
	}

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

				isTouchDown = true;
				Tile gem = tileObject.GetComponent<Tile>();

				// A misfit on press clears the chain but keeps the drag active, so the next frame
				// starts a new chain from the tile under the touch.
				if(!AddToTail(gem))
					ClearTargetGems();

			}
			else if(Input.GetButtonUp("Fire1"))
			{
				isTouchDown = false;
			}
			else if(isTouchDown)
			{
				GameObject tileObject = puzzle.GetObjectUnderTouch();
				if(tileObject == null)
					return;

				Tile gem = tileObject.GetComponent<Tile>();

				// During a drag, a misfit both clears the chain and ends the drag; a new press is
				// needed to start again.
				if(!AddToTail(gem))
				{
					ClearTargetGems();
					isTouchDown = false;
				}
			}
		}
	}

	public override void StartSkill ()
	{
		base.StartSkill ();
		puzzle.SetInputOnBoardEnabled(false);
		state = State.WaitingForInput;

		D.Log ("Starting SkillDestroyConnected");
	}

	void ClearTargetGems()
	{
		foreach(Tile gem in targetGems)
			gem.SetAsSelected(false);

		targetGems.Clear();
	}

	bool IsAdjacentToTail(Tile gem)
	{
		if(targetGems.Count == 0)
			return false;

		return AreAdjacent(GetTail(), gem);
	}

	/// <summary>
	/// Only the four orthogonal neighbours count. Example: (2,3) and (2,4) are adjacent, while the
	/// diagonal (2,3) and (3,4) are not.
	/// </summary>
	bool AreAdjacent(Tile tileA, Tile tileB)
	{
		if(tileA == null)
			return false;

		if(tileB == null)
			return false;

		if(tileA.X == tileB.X)
		{
			int yOffset = (tileA.Y - tileB.Y);

			if(yOffset == -1 || yOffset == 1)
				return true;
		}
		else if(tileA.Y == tileB.Y)
		{
			int xOffset = (tileA.X - tileB.X);
			
			if(xOffset == -1 || xOffset == 1)
				return true;
		}

		return false;
	}

	bool AddToTail(Tile gem)
	{
		if(gem == null)
			return false;

		if(targetGems.Count == 0) 
		{
			AddGemToList(gem);
		}
		else if(!targetGems.Contains(gem)) //new gem
		{
			if(IsAdjacentToTail(gem))
			{
				AddGemToList(gem);
			}
			else if( AreAdjacent(GetPreTail(), gem))
			{
				RemoveGemFromList( GetTail() );
				AddGemToList(gem);
			}
			else
			{
				return false;
			}
		}
		else if(gem != GetTail() && gem != GetPreTail())   //a gem that already in the chain
		{
			while(gem != GetPreTail())
				RemoveGemFromList( GetTail());
		}

		return true;
	}

	Tile GetTail()
	{
		if(targetGems.Count == 0)
			return null;

		return targetGems[targetGems.Count - 1];
	}

	Tile GetPreTail()
	{
		if(targetGems.Count <= 1)
			return null;

		return targetGems[targetGems.Count - 2];
	}

	void AddGemToList(Tile gem)
	{
		targetGems.Add(gem);
		gem.SetAsSelected(true);

		// Exactly the eighth gem triggers the burst, so the chain never grows past eight.
		if(targetGems.Count == 8)
			StartBurstingGems();
	}

	void RemoveGemFromList(Tile gem)
	{
		gem.SetAsSelected(false);
		targetGems.Remove(gem);
	}

	void StartBurstingGems()
	{
		state = State.Animation;

		List<GameObject> burstedGems = new List<GameObject>();

		foreach(Tile gem in targetGems)
		{
			burstedGems.Add(gem.gameObject);
			puzzle.AddToBurstingGems(gem.gameObject, false);
		}

		battleManager.RegisterMatch(burstedGems, false, true);
		puzzle.DropGemsAfterSkillActivation();
		puzzle.SetInputOnBoardEnabled(true);

		ResetSkill ();
	}

	public override void ResetSkill ()
	{
		isTouchDown = false;
		targetGems.Clear();
		base.ResetSkill ();
	}

	protected override void ApplySkill ()
	{
	}
}
