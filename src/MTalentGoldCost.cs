/*
 * Gold costs for talent levels. tgc is kept raw so ToDict can write it back unchanged. FromDict
 * also parses each element into goldCost, which GoldCost reads by zero-based position. A tgc that
 * is not enumerable leaves the list empty.
 */
using System.Collections.Generic;
using EvbeDor;

public class MTalentGoldCost : MBaseObject
{
	public int ml;
	public object tgc;

	public List<int> goldCost;

	public MTalentGoldCost()
	{
	}

	public override void FromDict(DictionaryExtended info)
	{
		base.FromDict(info);

		ml = info.Get<int>("ml");
		tgc = info.Get<object>("tgc");

		goldCost = new List<int>();

		var costs = tgc as System.Collections.IEnumerable;
		if (costs != null)
		{
			foreach (var element in costs)
			{
				int cost;
				// Elements that do not parse as int, such as "x" or "1.5", are logged and skipped,
				// so later costs shift down: [100, "x", 300] gives GoldCost(1) = 300.
				if (int.TryParse(element.ToString(), out cost))
				{
					goldCost.Add(cost);
				}
				else
				{
					UnityEngine.Debug.Log(element + " Gold Cost parse failed!");
				}
			}
		}
	}

	public override Dictionary<string, object> ToDict()
	{
		var ret = base.ToDict();

		ret.Add( "ml", ml);
		ret.Add( "tgc", tgc);

		return ret;
	}

	public int GoldCost(int talentId)
	{
		return goldCost[talentId];
	}
	
	public override string getTableName()
	{
		return "player_talent_gold_cost";
	}
}
