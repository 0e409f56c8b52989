/*
 * Talent point costs by level. tpc is kept raw so ToDict can write it back unchanged. FromDict
 * also parses each element into pointCost, which PointCost reads by zero-based position. A tpc
 * that is not enumerable leaves the list empty.
 */
using System.Collections.Generic;
using EvbeDor;

public class MTalentPointCost : MBaseObject
{
	public int ml;
	public object tpc;

	public List<int> pointCost;

	public MTalentPointCost()
	{
	}

	public override void FromDict(DictionaryExtended info)
	{
		base.FromDict(info);

		ml = info.Get<int>("ml");
		tpc = info.Get<object>("tpc");

		pointCost = new List<int>();

		var costs = tpc as System.Collections.IEnumerable;
		if (costs != null)
		{
			foreach (var element in costs)
			{
				int cost;
				// Elements that do not parse as int, such as "x" or "1.5", are logged and skipped,
				// so later costs shift down: [2, "x", 4] gives PointCost(1) = 4.
				if (int.TryParse(element.ToString(), out cost))
				{
					pointCost.Add(cost);
				}
				else
				{
					UnityEngine.Debug.Log(element + " Point Cost parse failed!");
				}
			}
		}
	}

	public override Dictionary<string, object> ToDict()
	{
		var ret = base.ToDict();

		ret.Add( "ml", ml);
		ret.Add( "tpc", tpc);

		return ret;
	}

	public int PointCost(int talentId)
	{
		return pointCost[talentId];
	}
	
	public override string getTableName()
	{
		return "player_talent_point_cost";
	}
}
