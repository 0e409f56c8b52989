/*
 * Builds the evolution material screen on Awake. Materials are read from the evo_material_list
 * meta table by the keys "1" up to the table's count. All but the last are laid out in a grid of
 * template clones, and the last goes to the m_bestMat slot. The Android back button, subscribed
 * only while enabled, restores the squad frame and plays the back transition.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;
using EvbeDor;

public class UnitEvolveMaterialDisplay : MonoBehaviour {

    [SerializeField] private Animation m_animation;
    [SerializeField] private GameObject m_template;
	[SerializeField] private GameObject m_bestMat;
    [SerializeField] private Transform m_startpos;
    [SerializeField] private int m_width;
    [SerializeField] private int m_height;
    [SerializeField] private int m_gap;
    [SerializeField] private int m_hgap;

    private bool m_eventBanner = false;

    public bool EventBannerLaunched { 
        get { return m_eventBanner;} 
        set {m_eventBanner = value;}
    }

    private HUDService m_service;

    private List<MEvolutionMaterial> m_evoMatList;

    void OnEnable() {
        ADUtilServiceManager.onAndroidBackClicked += OnBack;
    }

    void OnDisable() {
        ADUtilServiceManager.onAndroidBackClicked -= OnBack;
    }

    void Awake()
    {
        m_service = EvbeDor.Service.Get<HUDService>();
        m_evoMatList = new List<MEvolutionMaterial>();

        PopulateMaterial();

        // Hidden only after the clones are made, so clones of an active template start active.
        m_template.SetActive(false);
    }

    void PopulateMaterial() {
        var evoMatTable = GameUtility.GetMetaManager().GetMetaTable("evo_material_list") as MetaTable<MEvolutionMaterial>;

        // An absent or empty table logs an error and builds no cells.
        if (evoMatTable == null || evoMatTable.data.Count <= 0) {
            D.Error("Error: EvoMaterialTable not found or empty");
            return;
        }

        var evoMatMetaObj = evoMatTable.data;

        for (int i = 1; i <= evoMatMetaObj.Count; i++) {
            m_evoMatList.Add((MEvolutionMaterial)evoMatMetaObj[i.ToString()]);
        }
        
        CreateDisplayObject();
    }

    void CreateDisplayObject() {
        for (int y = 0; y < m_height; y++) {
            for (int x = 0; x < m_width; x++) {
                // Cells fill row by row. With m_width 4, m_height 2 and six materials, cells 0 to
                // 4 get materials 0 to 4, and material 5 goes to m_bestMat.
                int count = y * m_width + x;

                // The last material is left out of the grid; every later cell is skipped too.
                if (count >= m_evoMatList.Count - 1) {
                    break;
                }

                GameObject newitem = (GameObject) Instantiate(m_template);
                newitem.transform.parent = this.transform;
                // Columns step by m_gap and rows by m_hgap from the start marker.
                newitem.transform.localPosition = m_startpos.localPosition + new Vector3(x * m_gap, y * m_hgap, 0.0f);
                newitem.transform.localScale = Vector3.one;

                UnitEvolveMaterial mat = newitem.GetComponent<UnitEvolveMaterial>();
                mat.SetMaterialData(m_evoMatList[count]);

            }
        }

        if (m_bestMat != null) {
            m_bestMat.GetComponent<UnitEvolveMaterial>().SetMaterialData(m_evoMatList[m_evoMatList.Count-1]);
        }
    }

    void OnBack() {
        m_service.ShowSquadFrame(true);
        m_animation.TryPlayClip("Transition_EvolveMaterialList_back");
    }
}
