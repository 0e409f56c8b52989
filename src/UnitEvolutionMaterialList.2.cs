/*
 * Builds the list of evolution materials and the gold cost for the unit in
 * UnitSoloDisplay.unitdata. Refresh, which also runs on enable, clears both lists and then calls
 * Init. Init looks up the requirements by rarity tier and element, orders them by descending ID,
 * and binds one UnitEvolveMaterial per slot. It then fills the slots in order, blanks the leftover
 * slots, and computes the cost.
 */
using System;
using System.Collections.Generic;
using UnityExtensions;
using UnityEngine;

public class UnitEvolutionMaterialList : MonoBehaviour
{
	[SerializeField]
	private UILabel m_evolvecost;
	[SerializeField]
	private GameObject[] m_slots;
	
	/// <summary>
	/// One display component per slot, in m_slots order.
	/// </summary>
	private List<UnitEvolveMaterial> m_evolveList = new List<UnitEvolveMaterial>();
	public List<UnitEvolveMaterial> MaterialList {
		get {return m_evolveList;}
	}

	public struct EvolveMaterial
	{
		public MEvolutionMaterial m_evm;
		public uint m_id;
		public int m_value;
	}

	private int m_cost = 0;
	public int Cost {
		get { return m_cost;}
	}
	
	private List<EvolveMaterial> m_materialList = new List<EvolveMaterial>();
	public List<EvolveMaterial> EvolveMaterialList {
		get { return m_materialList;}
	}

	private void OnEnable()
	{
		Refresh ();
	}
	
	private void OnDisable()
	{
	}

	public void ComputeCost()
	{
		// Example: rarity 3 gives 50000, and rarity 6 gives 500000. When NextEvolve is 0, or the
		// rarity is 0 or less, m_cost keeps its previous value, which starts at 0.
		Unit unit = UnitSoloDisplay.unitdata;
		if (unit.getMetaUnit().NextEvolve != 0)
		{
			int rare = unit.getMetaUnit().RarityTier;
			switch (rare)
			{
			case 1: m_cost = 10000;
				break;
			case 2: m_cost = 30000;
				break;
			case 3: m_cost = 50000;
				break;
			case 4: m_cost = 100000;
				break;
			}
			
			if (rare > 4)
			{
				m_cost = 500000;
			}
		}

		if (m_evolvecost != null)
			m_evolvecost.text = m_cost.ToString();
	}
	
	public void Refresh()
	{
		m_evolveList.Clear();
		m_materialList.Clear();
		Init();
	}

	private void Init()
	{	
		CreateMaterialList();
		ComputeCost();
	}

	private void PopulateDisplayList()
	{
		// Expects at least as many slots as materials; slots past the material count are set to
		// empty.
		for (int i = 0; i < m_materialList.Count; ++i)
		{
			m_evolveList[i].SetMaterialData(m_materialList[i].m_evm, m_materialList[i].m_value);

			D.Warn(string.Format("Populating Data: {0}, {1}, {2}", m_materialList[i].m_evm, m_materialList[i].m_id, m_materialList[i].m_value));
		}
		
		for (int i = m_materialList.Count; i < m_evolveList.Count; ++i)
		{
			m_evolveList[i].SetMaterialData(null, 0);
		}
	}
	
	private void CreateMaterialList()
	{
		var unit = UnitSoloDisplay.unitdata;
		var evoMaterialMeta = (MEvolutionMaterialRequirement)GameUtility.GetMetaManager().GetMetaObject((long)unit.getMetaUnit().RarityTier, "evo_material_requirements");
		
		// Keys are material IDs and values are required counts, selected by the unit's element.
		Dictionary<UInt32, int> dictionary = evoMaterialMeta.GetEvolutionMaterialRequirement ((int)unit.getMetaUnit ().UnitElement);
		D.Warn("Materials required count: " + dictionary.Count);

		foreach(KeyValuePair<UInt32, int> pair in dictionary)
		{
			var mMaterial = (MEvolutionMaterial)GameUtility.GetMetaManager().GetMetaObject((long)pair.Key, "evo_material_list");

			EvolveMaterial mat;
			mat.m_evm = mMaterial;
			mat.m_id = pair.Key;
			mat.m_value = pair.Value;
			
			m_materialList.Add(mat);

			// The list is re-sorted after each add, so it ends up ordered by descending ID.
			m_materialList.Sort(new SortByID());
		}
		
		foreach (GameObject go in m_slots)
		{
			m_evolveList.Add(go.GetComponent<UnitEvolveMaterial>());
		}
		
		PopulateDisplayList();
	}
	
	class SortByID : IComparer<EvolveMaterial>
	{
		public SortByID() {}
		
		public int Compare(EvolveMaterial lhs, EvolveMaterial rhs)
		{
			// Example: IDs 3 and 7 sort with 7 first.
			if (lhs.m_id < rhs.m_id)
			{
				return 1;
			}
			else if (lhs.m_id > rhs.m_id)
			{
				return -1;
			}
			
			return 0;
		}
	}

	/// <summary>
	/// Writes fixed count labels into the first two slots, and only when there are at least two
	/// slots.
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
