/*
 * Builds the material stock list from the evo_material_list meta table. Every material except the
 * last goes into a grid of template clones, and the last is shown in the separate m_bestMat slot.
 * Each icon shows the player's owned amount and the material's name. The grid is built once in
 * Awake, and while the screen is enabled the Android back button plays the back transition.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;
public class UnitEvolveMaterialDisplay : UnitEvolveMaterialContainer {

	#region SerializeMembers
	[SerializeField]
	private Animation		m_animation;
	[SerializeField]
	private GameObject 		m_template;
	[SerializeField]
	private GameObject 		m_bestMat;
	[SerializeField]
	private Transform 		m_startpos;
	[SerializeField]
	private int 			m_width;
	[SerializeField]
	private int 			m_height;
	[SerializeField]
	private int 			m_gap;
	[SerializeField]
	private int 			m_hgap;
	#endregion

	#region PrivateMembers
	private HUDService m_service;
	private List<MEvolutionMaterial> m_evoMatList;
	#endregion

    #region MonoBehaviour
    void OnEnable() {
        ADUtilServiceManager.onAndroidBackClicked += OnBack;
    }

    void OnDisable() {
        ADUtilServiceManager.onAndroidBackClicked -= OnBack;
    }

    /// <summary>
    /// The template is hidden only after the grid is built, so the clones are created from an
    /// active template and come out active.
    /// </summary>
    void Awake() {
		m_service = Service.Get<HUDService>();
		m_evoMatList = new List<MEvolutionMaterial>();
		PopulateMaterial();
		m_template.SetActive(false);
	}

	/// <summary>
	/// Entries are read by the keys "1" up to the entry count, so the list follows that numeric
	/// order and the table is expected to use consecutive keys from 1.
	/// </summary>
	void PopulateMaterial() {
		MetaTable<MEvolutionMaterial> meM = (MetaTable<MEvolutionMaterial>)GameUtility.GetMetaManager().GetMetaTable("evo_material_list");
		if (meM == null || meM.data.Count <= 0) {
			D.Error("Error: EvoMaterialTable not found or empty");
			return;
		}
		var items = meM.data;
		for (int i = 1; i <= items.Count; i++) {
			m_evoMatList.Add(items[i.ToString()]);
		}
		CreateDisplayObject();
	}

	void CreateDisplayObject() {
		for (int i = 0; i < m_height; i++) {
			for (int j = 0; j < m_width; j++) {
				// Row-major index: with m_width 4, row 1 column 2 is index 6. Reaching the last
				// material stops this row and every later one, because that material goes to m_bestMat.
				int index = i * m_width + j;
				if (index >= m_evoMatList.Count - 1)
					break;

				GameObject newitem = Instantiate(m_template) as GameObject; 
				newitem.transform.parent = transform;
				// Columns are m_gap apart on x, and rows are m_hgap apart on y.
				newitem.transform.localPosition = m_startpos.localPosition + new Vector3(j * m_gap, i * m_hgap, 0);
				newitem.transform.localScale = Vector3.one;

				UnitEvolveMaterial mat = newitem.GetComponent<UnitEvolveMaterial>();
				mat.SetMaterialData(m_evoMatList[index]);
			}
		}

		if (m_bestMat != null) {
			m_bestMat.GetComponent<UnitEvolveMaterial>().SetMaterialData(m_evoMatList[m_evoMatList.Count - 1]);
		}
	}
    #endregion

	/// <summary>
	/// Restores the squad frame and plays the back transition.
	/// </summary>
	void OnBack() {
		m_service.ShowSquadFrame(true);
		m_animation.TryPlayClip("Transition_EvolveMaterialList_back");
	}

	void OnInformationButtonClicked() {
		Service.Get<PopupService>().ShowInformationPopup(InformationPopupCategory.EVOMAT, null);
	}
}
