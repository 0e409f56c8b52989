/*
 * Holds one unit master skill record: a name, a description and five skill sub-group ids. FromDict
 * and ToDict map each field to a dictionary key of the same name, on top of the base class's
 * entries. The GetSkill methods resolve a positive id into an MSkillSubGroup through the global
 * meta data manager's "skill_sub_group" lookup. GetSubSkillList collects the resolved groups in
 * slot order.
 */
using System.Collections.Generic;

public class MUnitMasterSkill : EvbeDor.MBaseObject
{
    // Properties
    public string _nm;
    public string _desc;
    public int sk1;
    public int sk2;
    public int sk3;
    public int sk4;
    public int sk5;

    // Operations
    public override void FromDict(EvbeDor.DictionaryExtended info)
    {
        // The base class reads its own fields first. The keys below then fill in this class's
        // fields.
        base.FromDict(info);

        _nm = info.Get<string>("_nm");
        _desc = info.Get<string>("_desc");
        sk1 = info.Get<int>("sk1");
        sk2 = info.Get<int>("sk2");
        sk3 = info.Get<int>("sk3");
        sk4 = info.Get<int>("sk4");
        sk5 = info.Get<int>("sk5");
    }

    public override Dictionary<string, object> ToDict()
    {
        // Dictionary.Add throws ArgumentException on a duplicate key. These keys must therefore
        // never match a key the base class has already added.
        Dictionary<string, object> dict = base.ToDict();

        dict.Add("_nm", _nm);
        dict.Add("_desc", _desc);
        dict.Add("sk1", sk1);
        dict.Add("sk2", sk2);
        dict.Add("sk3", sk3);
        dict.Add("sk4", sk4);
        dict.Add("sk5", sk5);

        return dict;
    }

    public string SkillName
    {
        get
        {
            return this._nm;
        }
    }

    public string SkillDescription
    {
        get
        {
            return this._desc;
        }
    }

    public int SkillId1
    {
        get
        {
            return this.sk1;
        }
    }

    public int SkillId2
    {
        get
        {
            return this.sk2;
        }
    }

    public int SkillId3
    {
        get
        {
            return this.sk3;
        }
    }

    public int SkillId4
    {
        get
        {
            return this.sk4;
        }
    }

    public int SkillId5
    {
        get
        {
            return this.sk5;
        }
    }

    public virtual MSkillSubGroup GetSkill1()
    {
        // An id of zero or less marks an empty slot. In that case the method returns null without
        // touching the manager. The cast throws InvalidCastException if the object found is not an
        // MSkillSubGroup.
        if (this.sk1 > 0)
        {
            EvbeDor.MetaManager manager = EvbeDor.GameLoader.Instance.MetaDataManager;
            EvbeDor.MBaseObject skill1 = manager.GetMetaObject(this.sk1, "skill_sub_group");
            return (MSkillSubGroup)skill1;
        }

        return null;
    }

    public virtual MSkillSubGroup GetSkill2()
    {
        if (this.sk2 > 0)
        {
            EvbeDor.MetaManager manager = EvbeDor.GameLoader.Instance.MetaDataManager;
            EvbeDor.MBaseObject skill2 = manager.GetMetaObject(this.sk2, "skill_sub_group");
            return (MSkillSubGroup)skill2;
        }

        return null;
    }

    public virtual MSkillSubGroup GetSkill3()
    {
        if (this.sk3 > 0)
        {
            EvbeDor.MetaManager manager = EvbeDor.GameLoader.Instance.MetaDataManager;
            EvbeDor.MBaseObject skill3 = manager.GetMetaObject(this.sk3, "skill_sub_group");
            return (MSkillSubGroup)skill3;
        }

        return null;
    }

    public virtual MSkillSubGroup GetSkill4()
    {
        if (this.sk4 > 0)
        {
            EvbeDor.MetaManager manager = EvbeDor.GameLoader.Instance.MetaDataManager;
            EvbeDor.MBaseObject skill4 = manager.GetMetaObject(this.sk4, "skill_sub_group");
            return (MSkillSubGroup)skill4;
        }

        return null;
    }

    public virtual MSkillSubGroup GetSkill5()
    {
        if (this.sk5 > 0)
        {
            EvbeDor.MetaManager manager = EvbeDor.GameLoader.Instance.MetaDataManager;
            EvbeDor.MBaseObject skill5 = manager.GetMetaObject(this.sk5, "skill_sub_group");
            return (MSkillSubGroup)skill5;
        }

        return null;
    }

    public List<MSkillSubGroup> GetSubSkillList()
    {
        EvbeDor.MetaManager manager = EvbeDor.GameLoader.Instance.MetaDataManager;
        // When no manager is available, this returns null rather than an empty list, so callers
        // must check for null.
        if (manager == null) return null;

        List<MSkillSubGroup> skillList = new List<MSkillSubGroup>();
        // Slots are checked from 1 to 5, so the list keeps slot order. For example, sk1=4, sk2=0,
        // sk3=9, sk4=0 and sk5=0 give group 4 followed by group 9.
        if (this.sk1 > 0)
            skillList.Add(this.GetSkill1());

        if (this.sk2 > 0)
            skillList.Add(this.GetSkill2());

        if (this.sk3 > 0)
            skillList.Add(this.GetSkill3());

        if (this.sk4 > 0)
            skillList.Add(this.GetSkill4());

        if (this.sk5 > 0)
            skillList.Add(this.GetSkill5());

        // Drops any null entry the getters returned, so the list holds only resolved groups. It
        // may be empty but is never null at this point.
        skillList.RemoveAll(delegate(MSkillSubGroup subSkillGroup) {
            return subSkillGroup == null;
        });

        return skillList;
    }

    public override string getTableName()
    {
        // Names the table whose rows this class is built from.
        return "unit_master_skills";
    }
}
