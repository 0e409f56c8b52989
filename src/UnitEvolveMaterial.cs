/*
 * Shows one evolution material as an icon with the player's owned amount, optionally against a
 * required amount, and opens a where-to-get popup when clicked. Clicks are coordinated through the
 * parent UnitEvolveMaterialContainer's EventBannerLaunched flag. The sibling icons share that
 * flag, so only one popup is open at a time.
 */
using UnityEngine;
using EvbeDor;
using UnityExtensions;
public class UnitEvolveMaterial : MonoBehaviour {

	#region PriavteMembers
	private MEvolutionMaterial   matdata;
	private UnitEvolveMaterialContainer m_display;
	#endregion

	#region SerializeMembers
	[SerializeField]
	private UILabel m_itemcount;
	[SerializeField]
	private UILabel m_itemname;
	[SerializeField]
	private UITexture m_texture;
	#endregion

    #region MonoBehaviour
    /// <summary>
    /// Start runs after Awake, so the container is known only from the first frame on, and clicks
    /// before then are ignored.
    /// </summary>
    private void Start()
    {
        m_display = GetComponentInParent<UnitEvolveMaterialContainer>();
    }
    #endregion

	/// <summary>
	/// Null data shows the empty avatar and hides the count label.
	/// </summary>
	public void SetMaterialData(MEvolutionMaterial data, int maxcount = 0) {
		matdata = data;
		if (data != null) {
			m_texture.SetTexture(data.GetMaterialTexture());
                DisplayMaterialData(data.MaterialName, data.ID, maxcount);
		}
		else {
			string imageSrc = "Textures/UnitThumbNails/avatar_empty";
			Texture tex = Resources.Load<UnityEngine.Texture>(imageSrc);
			m_texture.SetTexture(tex);
			m_itemcount.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Reads the amount from the player's inventory, treating a missing item as 0. With maxcount
	/// above 0 it shows "owned / needed", in red when short: owning 2 of 3 shows "2 / 3" in red,
	/// and 3 of 3 shows it in white. With maxcount 0 it shows only the owned amount and the
	/// localized name.
	/// </summary>
	public void DisplayMaterialData(string name, uint itemid, int maxcount = 0) {

		EvolutionItem user_evolution_item = GameUtility.GetGamePlayer().GetEvolutionItemFromInventory(itemid);
		m_itemcount.gameObject.SetActive(true);

		if (maxcount > 0) {
			if (m_itemcount != null)
				m_itemcount.text = (user_evolution_item != null) ? string.Format("{0} / {1}",user_evolution_item.amount,maxcount) : string.Format("{0} / {1}",0,maxcount);
                if (user_evolution_item == null || user_evolution_item.amount <= 0 || user_evolution_item.amount < maxcount) {
					m_itemcount.color = Color.red;
				}
				else {
					m_itemcount.color = Color.white;
				}
        }
        else {
            if (m_itemcount != null)
                m_itemcount.text = (user_evolution_item != null) ? user_evolution_item.amount.ToString() : "0";
            if (m_itemname != null) {
                m_itemname.SetLocalizedText(name);
            }
        }
	}

    public void SetCountLabel(string value) {
        m_itemcount.text = value;
        m_itemcount.color = Color.white;
    }

	/// <summary>
	/// Ignored without data or during the evolve tutorial step.
	/// </summary>
	void OnMaterialClick() {
		if (matdata == null || Service.Get<TutorialService>().CurrentTutorialStep == TutorialService.TUTORIALSTEP.EVOLVE)
			return;

		// The flag is set before the popup opens, and a second click while it is set returns
		// early.
		if (m_display != null) {
			if (m_display.EventBannerLaunched == false) {
				m_display.EventBannerLaunched = true;
			}
			else {
				return;
			}
		}
		else {
			return;
		}

        // OnClose is passed for all three callbacks, so any way of closing the popup clears the
        // flag.
        Service.Get<PopupService>().ShowEvoMatWherePopup(matdata, OnClose, OnClose, OnClose, false);
    }

    private void OnClose(params object[] data)
    {
        if (m_display != null) {
            m_display.EventBannerLaunched = false;
        }
    }
}
