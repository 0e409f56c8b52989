/*
 * Builds a lookup in Start from the inspector-set sub-skill groups, each an MSkillSubGroup with
 * its own serialized SubSkillID; GetSkillSubGroup reads by that ID, throws on unknown IDs, and a
 * duplicate ID makes Start throw.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class MSkillSubGroupLocal : MSkillSubGroup {
    [SerializeField]
    private int subSkillID;

    public int SubSkillID {
        get { return subSkillID; }
    }
    
}
public class LocalSubSkillList : MonoBehaviour {
    [SerializeField]
    private MSkillSubGroupLocal[] mSkillSubGroupLocalList;

    Dictionary<int,MSkillSubGroupLocal> mSkillSubGroupLocalDict = new Dictionary<int, MSkillSubGroupLocal>();
    // Use this for initialization
    void Start () {
        foreach (MSkillSubGroupLocal localSubSkill in mSkillSubGroupLocalList) {
            mSkillSubGroupLocalDict.Add(localSubSkill.SubSkillID,localSubSkill);
        }
    }
    
    public MSkillSubGroupLocal GetSkillSubGroup(int subGroupID) {
        return mSkillSubGroupLocalDict[subGroupID];
    }
    
}
