/*
 * Battle setting record of six float values, read and written under the same short keys as the
 * fields, with the base object's own fields handled first.
 */
using System;
using System.Collections.Generic;

public class MBattleConfig : EvbeDor.MBaseObject
{
	public float mdgm;
	public float arpr;
	public float cr;
	public float dic;
	public float haphg;
	public float uaphg;

	public MBattleConfig() : base() {}

	public override void FromDict(EvbeDor.DictionaryExtended info)
	{
		base.FromDict(info);
		// Each value is fetched as an object and converted, so whole and fractional JSON numbers
		// both become float; a null value becomes 0.
		mdgm = Convert.ToSingle(info.Get<object>("mdgm"));
		arpr = Convert.ToSingle(info.Get<object>("arpr"));
		cr = Convert.ToSingle(info.Get<object>("cr"));
		dic = Convert.ToSingle(info.Get<object>("dic"));
		haphg = Convert.ToSingle(info.Get<object>("haphg"));
		uaphg = Convert.ToSingle(info.Get<object>("uaphg"));
	}

	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> info = base.ToDict();
		info.Add("mdgm", mdgm);
		info.Add("arpr", arpr);
		info.Add("cr", cr);
		info.Add("dic", dic);
		info.Add("haphg", haphg);
		info.Add("uaphg", uaphg);
		return info;
	}

	/// <summary>
	/// The properties return the stored fields unchanged, with no scaling applied.
	/// </summary>
	public float MinDamage { get { return mdgm; } }
	public float AttackFactor { get { return arpr; } }
	public float CriticalRate { get { return cr; } }
	public float DamageIfCritical { get { return dic; } }
	public float HealingAmountPerHealingGem { get { return haphg; } }
	public float UltimateAmountPerHealingGem { get { return uaphg; } }

	public override string getTableName() {
		return "battle_configs";
	}
}
