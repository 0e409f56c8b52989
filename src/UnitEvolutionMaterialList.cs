/*
 * Shows the materials and coin cost needed to evolve the unit held in UnitSoloDisplay.unitdata.
 * Each enable calls Refresh, which clears both lists and rebuilds them. The requirement table for
 * the unit's rarity tier is filtered by the unit's element, turned into EvolveMaterial entries
 * sorted by descending id, and written into the slot components in order. ComputeCost then picks a
 * cost from the rarity tier and writes it to the label. Both steps read the same static unit, so
 * it must be set before this object is enabled.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UnitEvolutionMaterialList : UnitEvolveMaterialContainer
{
    private List<UnitEvolveMaterial> m_evolveList = new List<UnitEvolveMaterial>();
    private List<EvolveMaterial> m_materialList = new List<EvolveMaterial>();

    [SerializeField]
    private UILabel m_evolvecost;

    [SerializeField]
    private GameObject[] m_slots;

    private int m_cost;

    /// <summary>
    /// Orders by descending id: Compare(3, 7) returns 1, so the material with id 7 is placed before
    /// the one with id 3.
    /// </summary>
    class SortByID : IComparer<EvolveMaterial>
    {    
        public int Compare(EvolveMaterial lhs, EvolveMaterial rhs)
        {
            if (lhs.m_id < rhs.m_id)
                return 1;
            else if (lhs.m_id > rhs.m_id)
                return -1;
            else
                return 0;
        }
    }

    public struct EvolveMaterial
    {
        public MEvolutionMaterial m_evm;
        public uint m_id;
        public int m_value;
    }

    public List<UnitEvolveMaterial> MaterialList
    {
        get { return m_evolveList; }
    }

    public List<EvolveMaterial> EvolveMaterialList
    {
        get { return m_materialList; }
    }

    public int Cost
    {
        get { return m_cost; }
    }

    void OnEnable()
    {
        Refresh();
    }

    void OnDisable()
    {
    }

    /// <summary>
    /// The cost only changes when the unit has a next evolution; otherwise m_cost keeps its
    /// previous value, which starts at 0. Tiers 1 to 4 give 10000, 30000, 50000 and 100000, any
    /// tier above 4 gives 500000, and a tier of 0 or below leaves the old value.
    /// </summary>
    public void ComputeCost()
    {
        var unitdata = UnitSoloDisplay.unitdata;
        if (unitdata.getMetaUnit().NextEvolve != 0)
        {
            int rarity = unitdata.getMetaUnit().RarityTier;
            switch (rarity)
            {
                case 1:
                    m_cost = 10000;
                    break;
                case 2:
                    m_cost = 30000;
                    break;
                case 3:
                    m_cost = 50000;
                    break;
                case 4:
                    m_cost = 100000;
                    break;
            }
            if (rarity > 4)
            {
                m_cost = 500000;
            }
        }
        
        if (m_evolvecost != null)
            m_evolvecost.text = m_cost.ToString();
    }

    public void Refresh()
    {
        // CreateMaterialList only appends, so without these clears every enable would add the
        // slots and materials again.
        m_evolveList.Clear();
        m_materialList.Clear();
        Init();
    }

    void Init()
    {   
       CreateMaterialList();
       ComputeCost();
    }

    /// <summary>
    /// Pairs material i with slot i, so there must be at least as many slots as materials. For
    /// example, 2 materials and 4 slots fill slots 0 and 1 and blank out slots 2 and 3.
    /// </summary>
    void PopulateDisplayList()
    {
        for (int i = 0; i < m_materialList.Count; i++)
        {
            m_evolveList[i].SetMaterialData(m_materialList[i].m_evm, m_materialList[i].m_value);
            D.Warn(string.Format("Populating Data: {0}, {1}, {2}", m_materialList[i].m_evm, m_materialList[i].m_id, m_materialList[i].m_value));
        }
        for (int i = m_materialList.Count; i < m_evolveList.Count; i++)
        {
            m_evolveList[i].SetMaterialData(null, 0);
        }
    }

    void CreateMaterialList()
    {
        Unit unitdata = UnitSoloDisplay.unitdata;
        MEvolutionMaterialRequirement emRequirement = (MEvolutionMaterialRequirement)GameUtility.GetMetaManager().GetMetaObject((long)unitdata.getMetaUnit().RarityTier, "evo_material_requirements");
        Dictionary<uint, int> materialList = emRequirement.GetEvolutionMaterialRequirement((int)unitdata.getMetaUnit().UnitElement);

        D.Warn("Materials required count: " + materialList.Count);
        foreach(KeyValuePair<uint, int> kv in materialList)
        {
            MEvolutionMaterial emMaterial = (MEvolutionMaterial)GameUtility.GetMetaManager().GetMetaObject((long)kv.Key, "evo_material_list");

            EvolveMaterial em = new EvolveMaterial();
            em.m_evm = emMaterial;
            em.m_id = kv.Key;
            em.m_value = kv.Value;
            m_materialList.Add(em);
            // The list is sorted again after every add, so it ends up in descending id order
            // whatever order the dictionary yields.
            m_materialList.Sort(new SortByID());
        }
        // Slots are taken in the order of the serialized m_slots array, which sets the on-screen
        // order of the sorted materials.
        foreach (GameObject g in m_slots)
        {
            m_evolveList.Add(g.GetComponent<UnitEvolveMaterial>());
        }

        PopulateDisplayList();
    }

    /// <summary>
    /// Writes fixed count labels into the first two slots, and does nothing when fewer than two
    /// slots are assigned.
    /// </summary>
    public void SetTutorialMaterialCount()
    {
        if (m_slots != null && m_slots.Length >= 2)
        {
            m_slots[0].GetComponent<UnitEvolveMaterial>().SetCountLabel("10/10");
            m_slots[1].GetComponent<UnitEvolveMaterial>().SetCountLabel("1/1");
        }
    }
}
