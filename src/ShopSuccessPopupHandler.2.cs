/*
 * Shows the success popup after a shop purchase. Init uses the single panel: it sets the title, an
 * increment text and icon for the purchase type, and the OK label, then organizes that panel.
 * InitForHeroPowerAndIAP uses the double panel instead and lists premium currency and hero power
 * amounts on two lines. Each init binds OnOKButtonClicked to the OK button of the panel it shows.
 * A click on OK or the Android back button runs the stored callback when set, then calls BindBack
 * on a PuzzleMain if one is in the scene.
 */
using UnityEngine;
using UnityExtensions;

public class ShopSuccessPopupHandler : MonoBehaviour
{
    [SerializeField] private ShopConfirmationType m_type;

    [SerializeField] private GameObject m_singlePanel;
    [SerializeField] private GameObject m_doublePanel;

    [SerializeField] private UITexture m_icon;
    [SerializeField] private UILabel m_titleLabel;

    [SerializeField] private UILabel m_okButtonLabel;
    [SerializeField] private UILabel m_incrementLabel;
    [SerializeField] private GameObject m_okButton;

    [SerializeField] private UILabel m_doublePanelTitleLabel;
    [SerializeField] private UILabel m_doublePanelIncrementLabel1;
    [SerializeField] private UILabel m_doublePanelIncrementLabel2;
    [SerializeField] private UILabel m_doublePanelOKButtonLabel;
    [SerializeField] private GameObject m_doublePanelOKButton;

    /// <summary>
    /// Shared by both panels; the most recent init call decides which callback runs.
    /// </summary>
    private GalnovoAction m_okCallback;

    //------------------------------------------------------------------------------
    // Unity
    //------------------------------------------------------------------------------
    private void OnEnable()
    {
        ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
    }

    //------------------------------------------------------------------------------
    private void OnDisable()
    {
        ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
    }

    //------------------------------------------------------------------------------
    public void Init(ShopConfirmationType type, int quantity, GalnovoAction okCallback = null)
    {
        m_type = type;
        // Removing before adding leaves exactly one subscription on the button, however often Init
        // is called.
        UIEventListener.Get(m_okButton).onClick -= OnOKButtonClicked;
        UIEventListener.Get(m_okButton).onClick += OnOKButtonClicked;
        m_okCallback = okCallback;

        // Only one panel is visible at a time; InitForHeroPowerAndIAP flips these two.
        m_singlePanel.SetActive(true);
        m_doublePanel.SetActive(false);

        m_titleLabel.text = Text.Get("POPUP_SHOP_PURCHASE_SUCCESS_TITLE", TextSubjectVerbAgreement.SINGULAR).ToUpper();

        // Counted types show "label xN", e.g. quantity 3 gives "… x3", and Energy shows a fixed
        // message with no count. Types outside these branches, such as Bundle, keep whatever text
        // and icon were there.
        if (m_type == ShopConfirmationType.Energy)
        {
            m_incrementLabel.text = Text.Get("POPUP_SHOP_RESTORE_ENERGY_SUCCESS_MESSAGE", TextSubjectVerbAgreement.SINGULAR);
            m_icon.mainTexture = Resources.Load<Texture>("Textures/Generic/icon_energy");
        }
        else if (m_type == ShopConfirmationType.InventoryCapacity)
        {
            m_incrementLabel.text = Text.Get("GENERAL_INVENTORY_CAPACITY", TextSubjectVerbAgreement.SINGULAR) + " x" + quantity.ToString();
            m_icon.mainTexture = Resources.Load<Texture>("Textures/Generic/icon_inventoryspace");
        }
        else if (m_type == ShopConfirmationType.FriendCapacity)
        {
            m_incrementLabel.text = Text.Get("GENERAL_FRIEND_CAPACITY", TextSubjectVerbAgreement.SINGULAR) + " x" + quantity.ToString();
            m_icon.mainTexture = Resources.Load<Texture>("Textures/Generic/icon_add_friend_slot");
        }
        else if (m_type == ShopConfirmationType.HeroPower)
        {
            m_incrementLabel.text = Text.Get("GENERAL_HERO_POWER", TextSubjectVerbAgreement.SINGULAR) + " x" + quantity.ToString();
            m_icon.mainTexture = Resources.Load<Texture>("Textures/Generic/icon_heropower");
        }
        else if (m_type == ShopConfirmationType.IAP)
        {
            m_incrementLabel.text = Text.Get("GENERAL_PREMIUM_CURRENCY", TextSubjectVerbAgreement.SINGULAR) + " x" + quantity.ToString();
            m_icon.mainTexture = Resources.Load<Texture>("Textures/Generic/icon_premium");
        }

        // Resizes the icon widget to the size of the chosen texture.
        m_icon.MakePixelPerfect();

        m_okButtonLabel.text = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);

        // The organizer is taken from the single panel, not from this object, so only that panel
        // is arranged.
        m_singlePanel.GetComponent<GeneralPopupOrganizer>().Organize();
    }

    //------------------------------------------------------------------------------
    public void InitForHeroPowerAndIAP(int heroPowerQuantity, int iapQuantity, GalnovoAction okCallback = null)
    {
        // Records the combined type; this path never goes through Init's per-type branches.
        m_type = ShopConfirmationType.HeroPowerAndIAP;
        UIEventListener.Get(m_doublePanelOKButton).onClick -= OnOKButtonClicked;
        UIEventListener.Get(m_doublePanelOKButton).onClick += OnOKButtonClicked;
        m_okCallback = okCallback;

        m_singlePanel.SetActive(false);
        m_doublePanel.SetActive(true);

        m_doublePanelTitleLabel.text = Text.Get("POPUP_SHOP_PURCHASE_SUCCESS_TITLE", TextSubjectVerbAgreement.SINGULAR).ToUpper();
        m_doublePanelOKButtonLabel.text = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);

        // Premium currency goes on the first line and hero power on the second, the reverse of the
        // parameter order.
        m_doublePanelIncrementLabel1.text = Text.Get("GENERAL_PREMIUM_CURRENCY", TextSubjectVerbAgreement.SINGULAR) + " x" + iapQuantity.ToString();
        m_doublePanelIncrementLabel2.text = Text.Get("GENERAL_HERO_POWER", TextSubjectVerbAgreement.SINGULAR) + " x" + heroPowerQuantity.ToString();

        m_doublePanel.GetComponent<GeneralPopupOrganizer>().Organize();
    }

    //------------------------------------------------------------------------------
    private void OnAndroidBackButton()
    {
        // Back is treated as pressing OK, including the PuzzleMain step.
        OnOKButtonClicked(null);
    }

    //------------------------------------------------------------------------------
    private void OnOKButtonClicked(GameObject param)
    {
        if (m_okCallback != null)
        {
            m_okCallback.InvokeEvent();
        }
        // The scene is searched on every click, and BindBack runs only when a PuzzleMain exists; a
        // missing object converts to false.
        PuzzleMain puzzleMain = FindObjectOfType(typeof(PuzzleMain)) as PuzzleMain;
        if (puzzleMain)
        {
            puzzleMain.BindBack();
        }
    }
}
