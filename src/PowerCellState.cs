/*
 * One cell of the battle board as the save keeps it (BattleData.boardState): its position, gem
 * type and power (Tile.TileType / Tile.TilePower as ints) and encrypt lock count.
 */
using System.Collections.Generic;
using EvbeDor;

public class PowerCellState
{
	public int x;
	public int y;
	public int type;
	public int power;
	public int lockCount;

	public PowerCellState()
	{
	}

	public PowerCellState(int x, int y, int type, int power, int lockCount)
	{
		this.x = x;
		this.y = y;
		this.type = type;
		this.power = power;
		this.lockCount = lockCount;
	}

	public void FromDict(DictionaryExtended info)
	{
		x = info.Get<int>("x");
		y = info.Get<int>("y");
		type = info.Get<int>("type");
		power = info.Get<int>("power");
		lockCount = info.Get<int>("lockCount");
	}

	public Dictionary<string, object> ToDict()
	{
		var ret = new Dictionary<string, object>();
		ret.Add("x", x);
		ret.Add("y", y);
		ret.Add("type", type);
		ret.Add("power", power);
		ret.Add("lockCount", lockCount);
		return ret;
	}
}
