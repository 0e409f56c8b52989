/// <summary>
/// Holds one row of battle tuning values from the battle_configs table. FromDict reads six floats
/// after the base fields, and ToDict writes them back under the same keys. Read-only properties
/// expose each value, such as mdgm as MinDamage and cr as CriticalRate.
/// </summary>
public class MBattleConfig : EvbeDor.MBaseObject
{
	public float mdgm; // Minimum damage multiplier
	public float arpr; // Attack factor
	public float cr; // Critical rate
	public float dic; // Damage if critical
	public float haphg; // Healing amount per healing gem
	public float uaphg; // Ultimate amount per healing gem

	public MBattleConfig()
	{
	}

	public override void FromDict( EvbeDor.DictionaryExtended info )
	{
		base.FromDict(info);
		// Each value goes through Convert.ToSingle on a boxed object, so a stored int, double or
		// numeric string loads the same way, and a null value becomes 0.
		this.mdgm = System.Convert.ToSingle(info.Get<object>("mdgm"));
		this.arpr = System.Convert.ToSingle(info.Get<object>("arpr"));
		this.cr = System.Convert.ToSingle(info.Get<object>("cr"));
		this.dic = System.Convert.ToSingle(info.Get<object>("dic"));
		this.haphg = System.Convert.ToSingle(info.Get<object>("haphg"));
		this.uaphg = System.Convert.ToSingle(info.Get<object>("uaphg"));
	}

	public override System.Collections.Generic.Dictionary< string, object > ToDict( )
	{
		System.Collections.Generic.Dictionary< string, object > dict = base.ToDict();
		// Dictionary.Add throws if base.ToDict already added the same key, so these keys must stay
		// distinct from the base's keys.
		dict.Add("mdgm", mdgm);
		dict.Add("arpr", arpr);
		dict.Add("cr", cr);
		dict.Add("dic", dic);
		dict.Add("haphg", haphg);
		dict.Add("uaphg", uaphg);
		return dict;
	}

	public float MinDamage
	{
		get { return this.mdgm; }
	}

	public float AttackFactor
	{
		get { return this.arpr; }
	}

	public float CriticalRate
	{
		get { return this.cr; }
	}

	public float DamageIfCritical
	{
		get { return this.dic; }
	}

	public float HealingAmountPerHealingGem
	{
		get { return this.haphg; }
	}

	public float UltimateAmountPerHealingGem
	{
		get { return this.uaphg; }
	}

	public override string getTableName() { return "battle_configs"; }
}
