/*
 * Maps string keys to MDailyLoginItem rewards for daily_login_main_bonus. FromDict turns each
 * entry of the nested "items" dictionary into an item parsed by MDailyLoginItem.FromDict and keeps
 * its key. ToDict reverses this by nesting each item's own dictionary under that key.
 */
using System.Collections.Generic;

public class MDailyLoginMain : EvbeDor.MBaseObject
{
	public Dictionary<string, MDailyLoginItem> items;
	
	public MDailyLoginMain()
	{
	}
	
	public override void FromDict( EvbeDor.DictionaryExtended info )
	{
		Dictionary<string, object> groupDict = info.Get<Dictionary<string, object>>("items");
		// When "items" is absent, items stays null and ToDict then omits the key, so a null map
		// round-trips as null.
		if (groupDict != null)
		{
			this.items = new Dictionary<string, MDailyLoginItem>();
			
			foreach (KeyValuePair<string, object> entry in groupDict)
			{
				MDailyLoginItem item = new MDailyLoginItem();
				item.FromDict(new EvbeDor.DictionaryExtended(entry.Value as Dictionary<string, object>));
				// The keys come from a source dictionary, so they are unique and Add cannot
				// collide in the freshly created map.
				this.items.Add(entry.Key, item);
			}
		}
	}
	
	public override System.Collections.Generic.Dictionary< string, object > ToDict( )
	{
		System.Collections.Generic.Dictionary< string, object > dict = base.ToDict();
		if (this.items != null)
		{
			Dictionary<string, object> groupDict = new Dictionary<string, object>();
			foreach (KeyValuePair<string, MDailyLoginItem> entry in this.items)
			{
				groupDict.Add(entry.Key, entry.Value.ToDict());
			}
			dict.Add("items", groupDict);
		}
		return dict;
	}
	
	public override string getTableName() { return "daily_login_main_bonus"; }
	
	public Dictionary<string, MDailyLoginItem> ItemGroup
	{
		get { return this.items; }
	}
}
