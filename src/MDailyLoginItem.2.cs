/// <summary>
/// A plain reward entry of four integers that does not derive from MBaseObject. FromDict reads each
/// value with Get&lt;int&gt;, and ToDict builds a fresh dictionary holding only these keys.
/// MDailyLoginMain builds one of these for each entry of its items map.
/// </summary>
public class MDailyLoginItem
{
	public int type_id;
	public int evo_mat_id;
	public int unit_id;
	public int quantity;
	
	public MDailyLoginItem()
	{
	}
	
	public void FromDict( EvbeDor.DictionaryExtended info )
	{
		this.type_id = info.Get<int>("type_id");
		this.evo_mat_id = info.Get<int>("evo_mat_id");
		this.unit_id = info.Get<int>("unit_id");
		this.quantity = info.Get<int>("quantity");
	}
	
	public System.Collections.Generic.Dictionary< string, object > ToDict( )
	{
		// A new dictionary is created here because no base class supplies one.
		System.Collections.Generic.Dictionary< string, object > dict = new System.Collections.Generic.Dictionary< string, object >();
		dict.Add("type_id", this.type_id);
		dict.Add("evo_mat_id", this.evo_mat_id);
		dict.Add("unit_id", this.unit_id);
		dict.Add("quantity", this.quantity);
		return dict;
	}
	
	public int TypeID
	{
		get { return this.type_id; }
	}
	
	public int EvolutionMaterialID
	{
		get { return this.evo_mat_id; }
	}
	
	public int UnitID
	{
		get { return this.unit_id; }
	}
	
	public int Quantity
	{
		get { return this.quantity; }
	}
}
