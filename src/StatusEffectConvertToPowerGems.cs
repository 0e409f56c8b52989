/*
 * Gives matching gems a random power gem type, chosen from a set selected by skillSubGroup.Others.
 * The gem keeps its colour unless the power is hyper. Init fills the set before calling base.Init,
 * because base.Init starts the conversion coroutine that draws from it.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatusEffectConvertToPowerGems : StatusEffectConvertGems
{
	/// <summary>
	/// The values are the codes read from skillSubGroup.Others.
	/// </summary>
	public enum PowerGems
	{
		Blaster = 44,
		Line = 45,
		Hyper = 46,
		BlasterLine = 47,
		BlasterHyper = 48,
		LineHyper = 49,
		RandomPower = 50
	}
	
	/// <summary>
	/// If Others matches no case, this list stays empty and every gem gets kEmpty power.
	/// </summary>
	private List<Tile.TilePower> powerGemTypes = new List<Tile.TilePower>();
	
	/// <summary>
	/// Power drawn for a tile by the first of its two lookups, returned to the second one.
	/// </summary>
	private Dictionary<Tile, Tile.TilePower> pendingPowers = new Dictionary<Tile, Tile.TilePower>();
	
	protected override Tile.TileType GetConvertingType(Tile oldTile)
	{
		Tile.TilePower type = GetConvertingPower(oldTile);
		// A hyper power also turns the tile type into kHyper; any other power keeps the old
		// colour.
		return (type == Tile.TilePower.kHyper) ? Tile.TileType.kHyper : oldTile.Type;
	}
	
	protected override Tile.TilePower GetConvertingPower(Tile oldTile)
	{
		Tile.TilePower resultPower = Tile.TilePower.kEmpty;
		
		Tile.TilePower pendingPower;
		if (pendingPowers.TryGetValue(oldTile, out pendingPower))
		{
			pendingPowers.Remove(oldTile);
			return pendingPower;
		}
		
		if (powerGemTypes.Count > 0)
		{
			// Each tile draws once, shared by its type and power, so gems from a mixed set such
			// as LineHyper get independent powers.
			int index = UnityEngine.Random.Range(0, powerGemTypes.Count);
			resultPower = powerGemTypes[index];
			pendingPowers[oldTile] = resultPower;
		}
		
		return resultPower;
	}

	protected override List<GameObject> GenerateCandidateList()
	{
		List<GameObject> resultList = new List<GameObject>();
		
		for (int i = 0; i <= puzzleAssignee.BoardGems.GetUpperBound(0); i++) 
		{
			for (int j = 0; j <= puzzleAssignee.BoardGems.GetUpperBound(1); j++) 
			{
				GameObject gemInScene = puzzleAssignee.BoardGems[i, j];
				// Matches only on an exact _tileType; there is no blocker handling here.
				if (gemInScene.GetComponent<Tile>()._tileType == _targetType)
				{
					resultList.Add(gemInScene);
				}
			}
		}
		
		return resultList;
	}
	
	public override void Init()
	{
		switch((PowerGems)skillSubGroup.Others)
		{
		case PowerGems.Blaster:
			powerGemTypes.Add(Tile.TilePower.kBomb);
			break;
		case PowerGems.Line:
			powerGemTypes.Add(Tile.TilePower.kHorizontal);
			powerGemTypes.Add(Tile.TilePower.kVertical);
			break;
		case PowerGems.Hyper:
			powerGemTypes.Add(Tile.TilePower.kHyper);
			break;
		case PowerGems.BlasterLine:
			powerGemTypes.Add(Tile.TilePower.kBomb);
			powerGemTypes.Add(Tile.TilePower.kHorizontal);
			powerGemTypes.Add(Tile.TilePower.kVertical);
			break;
		case PowerGems.BlasterHyper:
			powerGemTypes.Add(Tile.TilePower.kBomb);
			powerGemTypes.Add(Tile.TilePower.kHyper);
			break;
		case PowerGems.LineHyper:
			powerGemTypes.Add(Tile.TilePower.kHorizontal);
			powerGemTypes.Add(Tile.TilePower.kVertical);
			powerGemTypes.Add(Tile.TilePower.kHyper);
			break;
		case PowerGems.RandomPower:
			powerGemTypes.Add(Tile.TilePower.kBomb);
			powerGemTypes.Add(Tile.TilePower.kHorizontal);
			powerGemTypes.Add(Tile.TilePower.kVertical);
			powerGemTypes.Add(Tile.TilePower.kHyper);
			break;
		}
		
		// base.Init must come last, because it starts the coroutine that calls GetConvertingPower.
		base.Init();
	}

    public override void AddIconOnTray(string iconName = "")
    {
    }
}
