/// <summary>
/// Holds the group_id of a daily_login_main_bonus_day row. FromDict reads it with Get&lt;int&gt;,
/// and ToDict appends it to the base dictionary under the same key; GroupID exposes it.
/// </summary>
public class MDailyLoginDay : EvbeDor.MBaseObject
{
	public int group_id;
	
	public MDailyLoginDay()
	{
	}
	
	public override void FromDict( EvbeDor.DictionaryExtended info )
	{
		this.group_id = info.Get<int>("group_id");
	}
	
	public override System.Collections.Generic.Dictionary< string, object > ToDict( )
	{
		System.Collections.Generic.Dictionary< string, object > dict = base.ToDict();
		dict.Add("group_id", this.group_id);
		return dict;
	}
	
	public override string getTableName() { return "daily_login_main_bonus_day"; }
	
	public int GroupID
	{
		get { return this.group_id; }
	}
}
