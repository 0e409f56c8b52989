/*
 * Daily login bonus day record that links a day entry to a group through group_id, stored in the
 * daily_login_main_bonus_day table.
 */
using System.Collections.Generic;
using EvbeDor;

public class MDailyLoginDay : MBaseObject
{
	public int group_id; //Group ID

	public MDailyLoginDay() : base() {}

	public override void FromDict(DictionaryExtended info)
	{
		// Reads group_id and nothing else from the entry.
		group_id = info.Get<int>("group_id");
	}

	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> info = base.ToDict();
		info.Add("group_id", group_id);
		return info;
	}
	
	public override string getTableName() {
		return "daily_login_main_bonus_day";
	}

	public int GroupID { get { return group_id; } }
}
