/*
 * A talent record: name, description, max and unlock levels, up to two parent talents with
 * required levels, type, affected color, and a set of stat bonuses. Integer fields are read with
 * Get<int>. Bonus fields are read as objects and converted with Convert.ToSingle, so a source
 * value of 5 or 0.15 loads as a float either way. ToDict writes every field back under its own
 * key.
 */
using System.Collections.Generic;
using EvbeDor;

public class MTalent : MBaseObject
{
	public string _nm;
	public string _desc;
	public int ml;
	public int tul;
	/// <summary>
	/// Two parent slots: p1id with p1l and p2id with p2l each pair a parent talent id with the
	/// level it needs, as ParentID1/ParentLvl1 and ParentID2/ParentLvl2 expose them. Nothing here
	/// checks that the ids exist.
	/// </summary>
	public int p1id;
	public int p1l;
	public int p2id;
	public int p2l;
	public int tt;
	public int ac;
	/// <summary>
	/// Among the bonus fields, bg, ertr, alcrr and fsl are integers and the rest are floats.
	/// Changing a field's type also means changing its line in FromDict, since integers use
	/// Get&lt;int&gt; and floats go through Convert.ToSingle.
	/// </summary>
	public float hp;
	public float att;
	public float rc;
	public float peb;
	public float beb;
	public float dr;
	public float rd;
	public float ph;
	public int bg;
	public float bpri;
	public float bdri;
	public int ertr;
	public float idrl;
	public float insd;
	public float gdi;
	public int alcrr;
	public int fsl;

	public MTalent()
	{
	}

	public override void FromDict(DictionaryExtended info)
	{
		base.FromDict(info);

		_nm = info.Get<string>("_nm");
		_desc = info.Get<string>("_desc");
		ml = info.Get<int>("ml");
		tul = info.Get<int>("tul");
		p1id = info.Get<int>("p1id");
		p1l = info.Get<int>("p1l");
		p2id = info.Get<int>("p2id");
		p2l = info.Get<int>("p2l");
		tt = info.Get<int>("tt");
		ac = info.Get<int>("ac");
		// Reading through object lets a whole number in the source, such as 10, become 10f.
		// Convert.ToSingle also accepts numeric strings and turns a null into 0.
		hp = System.Convert.ToSingle(info.Get<object>("hp"));
		att = System.Convert.ToSingle(info.Get<object>("att"));
		rc = System.Convert.ToSingle(info.Get<object>("rc"));
		peb = System.Convert.ToSingle(info.Get<object>("peb"));
		beb = System.Convert.ToSingle(info.Get<object>("beb"));
		dr = System.Convert.ToSingle(info.Get<object>("dr"));
		rd = System.Convert.ToSingle(info.Get<object>("rd"));
		ph = System.Convert.ToSingle(info.Get<object>("ph"));
		bg = info.Get<int>("bg");
		bpri = System.Convert.ToSingle(info.Get<object>("bpri"));
		bdri = System.Convert.ToSingle(info.Get<object>("bdri"));
		ertr = info.Get<int>("ertr");
		idrl = System.Convert.ToSingle(info.Get<object>("idrl"));
		insd = System.Convert.ToSingle(info.Get<object>("insd"));
		gdi = System.Convert.ToSingle(info.Get<object>("gdi"));
		alcrr = info.Get<int>("alcrr");
		fsl = info.Get<int>("fsl");
	}

	public override Dictionary<string, object> ToDict()
	{
		var ret = base.ToDict();

		ret.Add( "_nm", _nm);
		ret.Add( "_desc", _desc);
		ret.Add( "ml", ml);
		ret.Add( "tul", tul);
		ret.Add( "p1id", p1id);
		ret.Add( "p1l", p1l);
		ret.Add( "p2id", p2id);
		ret.Add( "p2l", p2l);
		ret.Add( "tt", tt);
		ret.Add( "ac", ac);
		// Floats are written boxed as float, so a value that loaded from an integer comes back as
		// a float in the dictionary.
		ret.Add( "hp", hp);
		ret.Add( "att", att);
		ret.Add( "rc", rc);
		ret.Add( "peb", peb);
		ret.Add( "beb", beb);
		ret.Add( "dr", dr);
		ret.Add( "rd", rd);
		ret.Add( "ph", ph);
		ret.Add( "bg", bg);
		ret.Add( "bpri", bpri);
		ret.Add( "bdri", bdri);
		ret.Add( "ertr", ertr);
		ret.Add( "idrl", idrl);
		ret.Add( "insd", insd);
		ret.Add( "gdi", gdi);
		ret.Add( "alcrr", alcrr);
		ret.Add( "fsl", fsl);

		return ret;
	}
	
	public string TalentName
	{
		get { return _nm; }
	}
	
	public string TalentDescription
	{
		get { return _desc; }
	}
	
	public int TalentMaxLevel
	{
		get { return ml; }
	}
	
	public int TalentUnlockLevel
	{
		get { return tul; }
	}
	
	public int ParentID1
	{
		get { return p1id; }
	}
	
	public int ParentLvl1
	{
		get { return p1l; }
	}
	
	public int ParentID2
	{
		get { return p2id; }
	}
	
	public int ParentLvl2
	{
		get { return p2l; }
	}
	
	public int TalentType
	{
		get { return tt; }
	}
	
	public int AffectedColor
	{
		get { return ac; }
	}
	
	public float HP
	{
		get { return hp; }
	}
		
	public float AttackPower
	{
		get { return att; }
	}
		
	public float Recovery
	{
		get { return rc; }
	}
	
	public float ExpBoostPlayer
	{
		get { return peb; }
	}
	
	public float ExpBoostUnit
	{
		get { return beb; }
	}
	
	public float LessDamage
	{
		get { return dr; }
	}
		
	public float ReflectDamage
	{
		get { return rd; }
	}	
	
	public float HealOverTurn
	{
		get { return ph; }	
	}
	
	public int GoldBoostFlat
	{
		get { return bg; }
	}
	
	public float PartDropRateIncrease
	{
		get { return bpri; }
	}
	
	public float BotDropRateIncrease
	{
		get { return bdri; }
	}
	
	public int EnergyRechargeTimerReduction
	{
		get { return ertr; }
	}
	
	public float IncDamageReductionLeaderSkill
	{
		get { return idrl; }
	}
	
	public float IncreaseNukeSkillDamage
	{
		get { return insd; }
	}
	
	public float GoldBoostPercent
	{
		get { return gdi; }	
	}
	
	public int AllyLuckyCatCostReduction
	{
		get { return alcrr; }	
	}
	
	public int FriendSlotLimit
	{
		get { return fsl; }	
	}

    public override string getTableName()
    {
		return "player_talent_main";
    }
}
