/*
 * Shows one evolution material: its texture and owned amount, optionally as owned over required,
 * or the empty avatar when there is no material. Clicking opens the where-to-find popup. The
 * parent UnitEvolveMaterialDisplay's EventBannerLaunched flag is set on open and cleared by every
 * popup callback, so only one such popup from that display opens at a time.
 */
using UnityEngine;

public class UnitEvolveMaterial : MonoBehaviour {

    private MEvolutionMaterial matdata;
    private UnitEvolveMaterialDisplay m_display;

    [SerializeField] private UILabel m_itemcount;
    [SerializeField] private UILabel m_itemname;
    [SerializeField] private UITexture m_texture;

    // Use this for initialization
    void Start () {
        // Found once at Start. Without a parent display, clicks never open the popup.
        m_display = GetComponentInParent<UnitEvolveMaterialDisplay>();
	}

    public void SetMaterialData(MEvolutionMaterial data, int maxcount =0) {
        this.matdata = data;
        if (data != null) {
            m_texture.SetTexture(data.GetMaterialTexture());
            DisplayMaterialData(data.MaterialName, data.ID,maxcount);
        }
        else {
            string textureToLoad = "Textures/UnitThumbNails/avatar_empty";
            Texture texture = Resources.Load<Texture>(textureToLoad);
            m_texture.SetTexture(texture);
            m_itemcount.gameObject.SetActive(false);
        }
    }

    public void DisplayMaterialData(string name, uint itemid , int maxcount =0) {
        EvolutionItem evoMaterial = GameUtility.GetGamePlayer().GetEvolutionItemFromInventory(itemid);

		m_itemcount.gameObject.SetActive (true);

        // With a required count, the label reads owned / required and turns red when short. Owning
        // 2 of 5 shows 2 / 5 in red, while 5 of 5 shows white. Without a required count, only the
        // owned amount and the name are shown. A missing inventory entry counts as 0.
        if (maxcount > 0) {
            if (m_itemcount != null) {
                m_itemcount.text = evoMaterial == null ? string.Format ("{0} / {1}" , 0, maxcount) : string.Format ("{0} / {1}", evoMaterial.amount, maxcount);
            }

            if (evoMaterial == null || evoMaterial.amount <= 0 || evoMaterial.amount < maxcount) {
                m_itemcount.color = Color.red;
            }
            else {
                m_itemcount.color = Color.white;
            }
        }
        else {
            if (m_itemcount != null) {
                m_itemcount.text = evoMaterial == null ? "0" : evoMaterial.amount.ToString();
            }
            if (m_itemname != null) {
				m_itemname.SetLocalizedText(name);
            }
        }
    }

    public void SetCountLabel(string value) {
        // Sets the text directly and clears any red shortage colour.
        m_itemcount.text = value;
        m_itemcount.color = Color.white;
    }

    void OnMaterialClick() {
        if (matdata == null || EvbeDor.Service.Get<TutorialService>().CurrentTutorialStep == TutorialService.TUTORIALSTEP.EVOLVE)
			return;

        if (m_display != null && m_display.EventBannerLaunched == false) {
            m_display.EventBannerLaunched = true;
        }
        else {
            return;
        }

        EvbeDor.Service.Get<PopupService>().ShowEvoMatWherePopup(matdata, OnClose, OnClose, OnClose, false);
    }

    void OnClose(params object[] data) {
        if(m_display != null)
            m_display.EventBannerLaunched = false;
    }
}
