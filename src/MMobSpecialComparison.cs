/*
 * Holds one mob_special_comparison row of eleven integers, each read by FromDict and written by
 * ToDict under the same short key on top of the base dictionary, and each exposed through a
 * read-only property.
 */
using System.Collections.Generic;
using EvbeDor;

public class MMobSpecialComparison : MBaseObject
{
	public int sec;

	public int sbd;

	public int ar;

	public int c;

	public int aid;

	public int sbdp;

	public int md;

	public int ns;

	public int sp;

	public int nor;

	public int rh;

	public int SkillEffectCode
	{
		get
		{
			return sec;
		}
	}

	public int SkillBaseDamage
	{
		get
		{
			return sbd;
		}
	}

	public int AttackReduction
	{
		get
		{
			return ar;
		}
	}

	public int Chance
	{
		get
		{
			return c;
		}
	}

	public int AdditionalIntDamage
	{
		get
		{
			return aid;
		}
	}

	public int SkillBaseDamagePercentage
	{
		get
		{
			return sbdp;
		}
	}

	public int MPDrain
	{
		get
		{
			return md;
		}
	}

	public int NumberOfShields
	{
		get
		{
			return ns;
		}
	}

	public int ShieldProtection
	{
		get
		{
			return sp;
		}
	}

	public int NumberOfRevive
	{
		get
		{
			return nor;
		}
	}

	public int ReviveHP
	{
		get
		{
			return rh;
		}
	}

	/// <summary>
	/// Keys read here must match those in ToDict one for one so a row survives a round trip; a key
	/// the base dictionary already holds would make ToDict throw on Add.
	/// </summary>
	public override void FromDict(DictionaryExtended info)
	{
		base.FromDict(info);
		sec = info.Get<int>("sec");
		sbd = info.Get<int>("sbd");
		ar = info.Get<int>("ar");
		c = info.Get<int>("c");
		aid = info.Get<int>("aid");
		sbdp = info.Get<int>("sbdp");
		md = info.Get<int>("md");
		ns = info.Get<int>("ns");
		// In this row sp backs ShieldProtection, which has no link to the fields of the same name
		// in other rows.
		sp = info.Get<int>("sp");
		nor = info.Get<int>("nor");
		rh = info.Get<int>("rh");
	}

	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> dictionary = base.ToDict();
		dictionary.Add("sec", sec);
		dictionary.Add("sbd", sbd);
		dictionary.Add("ar", ar);
		dictionary.Add("c", c);
		dictionary.Add("aid", aid);
		dictionary.Add("sbdp", sbdp);
		dictionary.Add("md", md);
		dictionary.Add("ns", ns);
		dictionary.Add("sp", sp);
		dictionary.Add("nor", nor);
		dictionary.Add("rh", rh);
		return dictionary;
	}

	public override string getTableName()
	{
		return "mob_special_comparison";
	}
}
