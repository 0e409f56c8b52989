/*
 * Lets the player drag a chain of orthogonally adjacent gems and bursts them once the chain
 * reaches eight. Update feeds each touched tile to AddToTail while the button is held. AddToTail
 * grows, backtracks or trims the chain in targetGems, and a rejected tile clears the whole chain.
 * AddGemToList and RemoveGemFromList keep each tile's selected look in step with the list.
 * StartBurstingGems registers the chain as a match, drops the board, re-enables the board input
 * that StartSkill disabled, and resets.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkillDestroyConnected : SkillBase
{
	/// <summary>
	/// True between a press and a release; while true, each frame over a tile tries to extend the
	/// chain.
	/// </summary>
	bool isTouchDown;
	List<Tile> targetGems = new List<Tile>();
	
	public override void Start()
	{
		base.Start();
		isTouchDown = false;
		skillData = new SkillData(116, "SpecialSkill", "Melt Gems", "Melt Gems");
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
				
				isTouchDown = true;
				Tile gem = tileObject.GetComponent<Tile>();

				// A press on a non-tile or on a non-adjacent tile returns false and clears the
				// whole chain.
				if (!AddToTail(gem))
				{
					ClearTargetGems();
				}
			}
			
			else if (Input.GetButtonUp("Fire1"))
			{
				isTouchDown = false;
			}
			
			else if (isTouchDown)
			{
				GameObject tileObject = puzzle.GetObjectUnderTouch();
				if (tileObject == null){
					return;
				}

				Tile gem = tileObject.GetComponent<Tile>();
				if (!AddToTail(gem))
				{
					ClearTargetGems();
					// A failed drag also ends the drag, so the player must press again.
					isTouchDown = false;
				}
			}
		}
	}
	
	public override void StartSkill()
	{
		base.StartSkill();
		
		puzzle.SetInputOnBoardEnabled(false); // to be set to true after start bursting gems
		state = State.WaitingForInput;
		D.Log("Starting " + "SkillDestroyConnected");
	}
	
	
	private void ClearTargetGems()
	{
		foreach (Tile gem in targetGems)
		{
			gem.SetAsSelected(false);
		}
		targetGems.Clear();
	}
	
	private bool IsAdjacentToTail(Tile gem)
	{
		// An empty chain has no tail, so nothing counts as adjacent.
		if (targetGems.Count == 0)
		{
			return false;
		}
		
		return AreAdjacent (GetTail(), gem);
	}

	private bool AreAdjacent(Tile tileA, Tile tileB)
	{
		if (tileA == null)
		{
			return false;
		}
		if (tileB == null)
		{
			return false;
		}
		
		// Only orthogonal neighbours count: same column with Y differing by one, or same row with
		// X differing by one; diagonals and the same tile return false.
		if (tileA.X == tileB.X)
		{
			int yDiff = tileA.Y - tileB.Y;
			if ((yDiff == -1) || (yDiff == 1))
			{
				return true;
			}
		}
		
		else if (tileA.Y == tileB.Y)
		{
			int xDiff = tileA.X - tileB.X;
			if ((xDiff == -1) || (xDiff == 1))
			{
				return true;
			}
		}
		
		return false;
	}
	
	private bool AddToTail(Tile gem)
	{
		if (gem == null)
		{
			return false;
		}
		
		// The first gem is accepted anywhere.
		if (targetGems.Count == 0)
		{
			AddGemToList(gem);
		}
		
		else if (!targetGems.Contains(gem))
		{
			if (IsAdjacentToTail(gem))
			{
				AddGemToList(gem);
			}
			
			else if (AreAdjacent(GetPreTail(), gem))
			{
				// Moving from the tail to a cell next to the previous gem swaps the tail for the
				// new gem instead of failing.
				RemoveGemFromList(GetTail());
				AddGemToList(gem);
			}
			
			else
			{
				return false;
			}
		}
		
		else // On cut off
		{
			// If cutting off not on first or second gem, then cut off everything that is after the item that is cut off.
			if (gem != GetTail() && gem != GetPreTail())
			{
				// Example with chain A,B,C,D,E and a touch on B: E and then D are removed, leaving
				// A,B,C, so the touched gem keeps one gem after it; touching the tail or the
				// pre-tail changes nothing.
				while (gem != GetPreTail())
				{
					RemoveGemFromList(GetTail());
				}
			}
		}
		
		return true;
	}
	
	private Tile GetTail()
	{
		if(targetGems.Count == 0)
		{
			return null;
		}
		
		return targetGems[targetGems.Count - 1];
	}
	
	private Tile GetPreTail()
	{
		if(targetGems.Count <= 1)
		{
			return null;
		}
		
		return targetGems[targetGems.Count - 2];
	}
	

	private void AddGemToList(Tile gem)
	{
		targetGems.Add (gem);
		gem.SetAsSelected(true);
		
		// The check runs on every add, so the burst fires the moment the chain holds eight and the
		// reset empties it.
		if (targetGems.Count == 8)
		{
			StartBurstingGems ();
		}
	}
	
	private void RemoveGemFromList(Tile gem)
	{
		gem.SetAsSelected(false);
		targetGems.Remove (gem);
	}
	
	private void StartBurstingGems()
	{
		state = State.Animation;
		
		// do the destroy action
		List<GameObject> matchList = new List<GameObject>();
		
		foreach (Tile gem in targetGems)
		{
			matchList.Add (gem.gameObject);
			puzzle.AddToAttackingBots(gem.gameObject);
		}
		
		battleManager.RegisterMatch(matchList, false, isDestroySkill:true);
		puzzle.DropGemsAfterSkillActivation();
		// Re-enables the board input that StartSkill turned off.
		puzzle.SetInputOnBoardEnabled(true);
		ResetSkill();
	}
	
	public override void ResetSkill()
	{
		// Clears the list without deselecting the tiles, unlike ClearTargetGems.
		isTouchDown = false;
		targetGems.Clear();
		base.ResetSkill();
	}
	
	protected override void ApplySkill()
	{
		
	}
}
