/*
 * Holds one "skill_sub_group" record: a name, a description and twenty-one integer values, loaded
 * by FromDict and written back by ToDict under identical short keys. FromDict and ToDict must list
 * the same keys, or a value written by one would not be read back by the other. Any caller can
 * change the public fields, while the properties below give the same values read-only under
 * descriptive names.
 */
using System.Collections.Generic;
using EvbeDor;

public class MSkillSubGroup : MBaseObject
{
	//skill_sub_group
	public	string 	_nm;
	public	string	_desc;
	public	int 	tti;
	public	int 	afi;
	public	int 	sti;
	public	int 	ap;
	public	int 	dfc;
	public	int 	rec;
	public	int 	cr;
	public	int 	hp;
	public	int 	mp;
	public	int 	skc;
	public	int 	tr;
	public	int 	ot;
	public	int 	ld;
	public	int 	cat;
	public	int 	cac;
	public	int		catr;
	public	int		rat;
	public	int		rac;
	public	int		ratr;
	public	int		awhg;
	public	int		awhl;

	public MSkillSubGroup()
	{
	}

    public override void FromDict(DictionaryExtended info)
    {
        // Base fields are read first, and the keys below are read in the same order that ToDict
        // writes them.
        base.FromDict(info);

		this._nm = info.Get<string>("_nm");
		this._desc = info.Get<string>("_desc");
		this.tti = info.Get<int>("tti");
		this.afi = info.Get<int>("afi");
		this.sti = info.Get<int>("sti");
		this.ap = info.Get<int>("ap");
		this.dfc = info.Get<int>("dfc");
		this.rec = info.Get<int>("rec");
		this.cr = info.Get<int>("cr");
		this.hp = info.Get<int>("hp");
		this.mp = info.Get<int>("mp");
		this.skc = info.Get<int>("skc");
		this.tr = info.Get<int>("tr");
		this.ot = info.Get<int>("ot");
		this.ld = info.Get<int>("ld");
		this.cat = info.Get<int>("cat");
		this.cac = info.Get<int>("cac");
		this.catr = info.Get<int>("catr");
		this.rat = info.Get<int>("rat");
		this.rac = info.Get<int>("rac");
		this.ratr = info.Get<int>("ratr");
		this.awhg = info.Get<int>("awhg");
		this.awhl = info.Get<int>("awhl");

    }

    public override Dictionary<string, object> ToDict()
    {
        // Because this starts from the base dictionary, every key added here must differ from the
        // base class's keys, since Dictionary.Add throws on a duplicate.
        Dictionary<string, object> dict = base.ToDict();

		dict.Add ("_nm", this._nm);
		dict.Add("_desc", this._desc);
		dict.Add("tti", this.tti);
		dict.Add("afi", this.afi);
		dict.Add("sti", this.sti);
		dict.Add("ap", this.ap);
		dict.Add("dfc", this.dfc);
		dict.Add("rec", this.rec);
		dict.Add("cr", this.cr);
		dict.Add("hp", this.hp);
		dict.Add("mp", this.mp);
		dict.Add("skc", this.skc);
		dict.Add("tr", this.tr);
		dict.Add("ot", this.ot);
		dict.Add("ld", this.ld);
		dict.Add("cat", this.cat);
		dict.Add("cac", this.cac);
		dict.Add("catr", this.catr);
		dict.Add("rat", this.rat);
		dict.Add("rac", this.rac);
		dict.Add("ratr", this.ratr);
		dict.Add("awhg", this.awhg);
		dict.Add("awhl", this.awhl);

        return dict;
    }
	
	/// <summary>
	/// Each property returns its field unchanged, with no range check or conversion, so SkillChance
	/// is whatever integer skc holds.
	/// </summary>
	public	string 	SkillName { get { return this._nm; } }
	public	string	SkillDescription { get { return this._desc; } }
	public	int 	TargetTypeId { get { return this.tti; } }
	public	int 	AffectTargetId { get { return this.afi; } }
	public	int 	SkillTypeId { get { return this.sti; } }
	public	int 	AttackPower { get { return this.ap; } }
	public	int 	Defense { get { return this.dfc; } }
	public	int 	Recovery { get { return this.rec; } }
	public	int 	Critical { get { return this.cr; } }
	public	int 	HP { get { return this.hp; } }
	public	int 	MP { get { return this.mp; } }
	public	int 	SkillChance { get { return this.skc; } }
	public	int 	Turn { get { return this.tr; } }
	public	int 	Others { get { return this.ot; } }
	public	int 	LessDamage { get { return this.ld; } }
	/// <summary>
	/// cat, cac and catr are read as CauseAfflictionType, CauseAfflictionChance and
	/// CauseAfflictionTurn, and rat, rac and ratr as the matching ResistAffliction properties.
	/// </summary>
	public	int 	CauseAfflictionType { get { return this.cat; } }
	public	int 	CauseAfflictionChance { get { return this.cac; } }
	public	int		CauseAfflictionTurn { get { return this.catr; } }
	public	int		ResistAfflictionType { get { return this.rat; } }
	public	int		ResistAfflictionChance { get { return this.rac; } }
	public	int		ResistAfflictionTurn { get { return this.ratr; } }
	/// <summary>
	/// awhg and awhl come out as WhenHPMoreThan and WhenHPLessThan; nothing in this class compares
	/// them against a hit-point value.
	/// </summary>
	public	int		WhenHPMoreThan { get { return this.awhg; } }
	public	int		WhenHPLessThan { get { return this.awhl; } }

	public override string getTableName()
	{
		return "skill_sub_group";
	}
}
