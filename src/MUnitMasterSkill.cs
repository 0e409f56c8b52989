/*
 * Holds one row of the "unit_master_skills" table: a name, a description and up to five skill ids
 * in sk1 to sk5. FromDict reads them and ToDict writes them back under the same keys. Each
 * GetSkillN turns its id into an MSkillSubGroup from the "skill_sub_group" table through
 * GameLoader.Instance's MetaDataManager. GetSubSkillList gathers all the resolved ones in slot
 * order. MUnit's leader, active and passive getters return objects of this type.
 */
using UnityEngine;
using System.Collections.Generic;
using EvbeDor;

//-----------------------------------------------------------------------
//		List of Master Unit Skills
//-----------------------------------------------------------------------
public class MUnitMasterSkill : MBaseObject
{
    // user defined data. 
    public string _nm;          // Name
    public string _desc;        // Description
    /// <summary>
    /// A skill id of 0 or below means an empty slot: the matching GetSkillN returns null for it,
    /// and GetSubSkillList skips it.
    /// </summary>
    public int sk1;             // skill id 1
    public int sk2;		        // skill id 2
    public int sk3;		        // skill id 3
    public int sk4;		        // skill id 4
    public int sk5;		        // skill id 5

    //---------------------------------------------------------
    // function FromDict
    //---------------------------------------------------------
    public override void FromDict(DictionaryExtended info)
    {
        // Base fields first, then the seven fields under the same keys ToDict writes.
        base.FromDict(info);
        _nm = info.Get<string>("_nm");
        _desc = info.Get<string>("_desc");
        sk1 = info.Get<int>("sk1");
        sk2 = info.Get<int>("sk2");
        sk3 = info.Get<int>("sk3");
        sk4 = info.Get<int>("sk4");
        sk5 = info.Get<int>("sk5");
    }

    //---------------------------------------------------------
    // function ToDict
    //---------------------------------------------------------
    public override Dictionary<string, object> ToDict()
    {
        // Add throws ArgumentException if base.ToDict already contains one of these keys.
        Dictionary<string, object> result = base.ToDict();
        result.Add("_nm", this._nm);
        result.Add("_desc", this._desc);
        result.Add("sk1", this.sk1);
        result.Add("sk2", this.sk2);
        result.Add("sk3", this.sk3);
        result.Add("sk4", this.sk4);
        result.Add("sk5", this.sk5);
        return result;
    }

    //---------------------------------------------------------
    public string SkillName
    {
        get
        {
            return _nm;
        }
    }

    //---------------------------------------------------------
    public string SkillDescription
    {
        get
        {
            return _desc;
        }
    }

    //---------------------------------------------------------
    public int SkillId1
    {
        get
        {
            return sk1;
        }
    }

    //---------------------------------------------------------
    public int SkillId2
    {
        get
        {
            return sk2;
        }
    }

    //---------------------------------------------------------
    public int SkillId3
    {
        get
        {
            return sk3;
        }
    }

    //---------------------------------------------------------
    public int SkillId4
    {
        get
        {
            return sk4;
        }
    }

    //---------------------------------------------------------
    public int SkillId5
    {
        get
        {
            return sk5;
        }
    }


    //********************************
    // get skill 
    //********************************
    public virtual MSkillSubGroup GetSkill1()
    {
        // Virtual, so a subclass can change how a slot resolves; GetSubSkillList calls these
        // methods, so an override also changes the list. An id above 0 is looked up and cast
        // directly, so an entry of another type throws InvalidCastException.
        if (sk1 > 0)
        {
            MetaManager mngr = GameLoader.Instance.MetaDataManager;
            return (MSkillSubGroup)mngr.GetMetaObject(sk1, "skill_sub_group");
        }
        return null;
    }
    /// <summary>
    /// Same lookup as GetSkill1, for slot 2.
    /// </summary>
    public virtual MSkillSubGroup GetSkill2()
    {
        if (sk2 > 0)
        {
            MetaManager mngr = GameLoader.Instance.MetaDataManager;
            return (MSkillSubGroup)mngr.GetMetaObject(sk2, "skill_sub_group");
        }
        return null;
    }
    public virtual MSkillSubGroup GetSkill3()
    {
        if (sk3 > 0)
        {
            MetaManager mngr = GameLoader.Instance.MetaDataManager;
            return (MSkillSubGroup)mngr.GetMetaObject(sk3, "skill_sub_group");
        }
        return null;
    }
    public virtual MSkillSubGroup GetSkill4()
    {
        if (sk4 > 0)
        {
            MetaManager mngr = GameLoader.Instance.MetaDataManager;
            return (MSkillSubGroup)mngr.GetMetaObject(sk4, "skill_sub_group");
        }
        return null;
    }
    /// <summary>
    /// Slot 5 uses the same lookup as the other four slots.
    /// </summary>
    public virtual MSkillSubGroup GetSkill5()
    {
        if (sk5 > 0)
        {
            MetaManager mngr = GameLoader.Instance.MetaDataManager;
            return (MSkillSubGroup)mngr.GetMetaObject(sk5, "skill_sub_group");
        }
        return null;
    }

    //******************************
    // get sub skill list
    //******************************
    public List<MSkillSubGroup> GetSubSkillList()
    {
        // Returns null, not an empty list, when the manager is not available, so callers must
        // check for null.
        MetaManager mngr = GameLoader.Instance.MetaDataManager;
        if (mngr == null)
        {
            return null;
        }

        // Slots are added in order sk1 to sk5 and only for ids above 0, so list positions do not
        // match slot numbers once a slot is empty. For example, sk1 10, sk2 0 and sk3 12 give
        // [skill 10, skill 12].
        List<MSkillSubGroup> skillList = new List<MSkillSubGroup>();
        {
            if (sk1 > 0)
            {
                skillList.Add(GetSkill1());
            }

            if (sk2 > 0)
            {
                skillList.Add(GetSkill2());
            }
            if (sk3 > 0)
            {
                skillList.Add(GetSkill3());
            }
            if (sk4 > 0)
            {
                skillList.Add(GetSkill4());
            }
            if (sk5 > 0)
            {
                skillList.Add(GetSkill5());
            }
        }
        // Drops any slot whose lookup came back null, so the list holds only resolved sub groups
        // and can be empty.
        skillList.RemoveAll((MSkillSubGroup subSkillGroup) => { return (subSkillGroup == null); });
        return skillList;
    }

    //Override
    public override string getTableName() { return "unit_master_skills"; }
}
