/*
 * Lets unit master-skill entries resolve their five skill slots from scene data instead of the
 * base MUnitMasterSkill lookup. Each MUnitMasterSkillLocal has one flag per slot. When the flag is
 * set, GetSkillN finds the scene's LocalSubSkillList and looks up the slot's inherited skN id,
 * returning null for ids of zero or below. When the flag is cleared, it defers to the base
 * implementation. MasterSkillListLocal indexes its inspector-set entries by SkillID in Start so
 * GetMasterSkill can fetch one by ID.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class MUnitMasterSkillLocal : MUnitMasterSkill {

    [SerializeField]
    int skillID;
    
    public int SkillID {
        get { return skillID; }
    }
    
    /// <summary>
    /// Per-slot switches, all true by default, so a slot reads the scene sub-skill list unless it
    /// is cleared in the inspector.
    /// </summary>
    [SerializeField]
    bool skill1Local = true;
    [SerializeField]
    bool skill2Local = true;
    [SerializeField]
    bool skill3Local = true;
    [SerializeField]
    bool skill4Local = true;
    [SerializeField]
    bool skill5Local = true;

    
    
    public override MSkillSubGroup GetSkill1()
    {
        if (!skill1Local) {
            return base.GetSkill1();
        }
        
        if (sk1 > 0)
        {
            // Needs a LocalSubSkillList in the scene whose Start has already run, because its
            // dictionary is filled there.
            LocalSubSkillList subList = Object.FindObjectOfType(typeof(LocalSubSkillList)) as LocalSubSkillList;
            return subList.GetSkillSubGroup(sk1);
        }
        return null;
    }
    
    
    public override MSkillSubGroup GetSkill2()
    {
        if (!skill2Local) {
            return base.GetSkill2();
        }
        
        if (sk2 > 0)
        {
            LocalSubSkillList subList = Object.FindObjectOfType(typeof(LocalSubSkillList)) as LocalSubSkillList;
            return subList.GetSkillSubGroup(sk2);
        }
        return null;
    }
    
    public override MSkillSubGroup GetSkill3()
    {
        if (!skill3Local) {
            return base.GetSkill3();
        }
        
        if (sk3 > 0)
        {
            LocalSubSkillList subList = Object.FindObjectOfType(typeof(LocalSubSkillList)) as LocalSubSkillList;
            return subList.GetSkillSubGroup(sk3);
        }
        return null;
    }
    
    public override MSkillSubGroup GetSkill4()
    {
        if (!skill4Local) {
            return base.GetSkill4();
        }
        
        if (sk4 > 0)
        {
            LocalSubSkillList subList = Object.FindObjectOfType(typeof(LocalSubSkillList)) as LocalSubSkillList;
            return subList.GetSkillSubGroup(sk4);
        }
        return null;
    }
    
    public override MSkillSubGroup GetSkill5()
    {
        if (!skill5Local) {
            return base.GetSkill5();
        }
        
        if (sk5 > 0)
        {
            LocalSubSkillList subList = Object.FindObjectOfType(typeof(LocalSubSkillList)) as LocalSubSkillList;
            return subList.GetSkillSubGroup(sk5);
        }
        return null;
    }
}

public class MasterSkillListLocal : MonoBehaviour {
    [SerializeField]
    private MUnitMasterSkillLocal[] mMasterSkillLocalList;

    Dictionary<uint,MUnitMasterSkillLocal> mUnitMasterSkillDict = new Dictionary<uint, MUnitMasterSkillLocal>();

    void Start () {
        foreach (MUnitMasterSkillLocal local in mMasterSkillLocalList) {
            // SkillID is cast to uint for the key, so an ID of -1 would be stored as 4294967295;
            // duplicate IDs make Add throw.
            mUnitMasterSkillDict.Add((uint)local.SkillID,local);
        }
    }
    
    public MUnitMasterSkillLocal GetMasterSkill(uint skillID) {
        return mUnitMasterSkillDict[skillID];
    }
}
