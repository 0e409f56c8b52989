/*
 * Fills in and runs a shop purchase confirmation popup. Init stores the type and both callbacks,
 * hooks the buy and cancel buttons, picks a localized description and icon for the purchase type,
 * and sets the title, cost and button texts. It then lays out the buy button content through
 * AdjustButtonLabel and asks the GeneralPopupOrganizer on the same object to arrange the popup.
 * The cancel button and the Android back button both end in the cancel callback, the buy button in
 * the buy callback, and either does nothing while its callback is null. The back-button
 * subscription lasts only while the component is enabled.
 */
using UnityEngine;
using System.Collections;
using UnityExtensions;

public class ShopConfirmationPopupHandler : MonoBehaviour
{
    [SerializeField] private ShopConfirmationType m_type;
    [SerializeField] private UITexture m_icon;
    [SerializeField] private UILabel m_titleLabel;
    [SerializeField] private UILabel m_descriptionLabel;
    [SerializeField] private UILabel m_buyButtonLabel;
    [SerializeField] private UILabel m_buyButtonCostLabel;
    [SerializeField] private UILabel m_cancelButtonLabel;
    [SerializeField] private GameObject m_buyButton;
    [SerializeField] private GameObject m_cancelButton;
    [SerializeField] private GameObject m_prismIconObject;
    [SerializeField] private GameObject m_buyButtonContentContainer;
    [SerializeField] private GameObject m_buyButtonBG;

    /// <summary>
    /// Set by Init and read by the click handlers; a null callback turns its button into a no-op.
    /// </summary>
    private GalnovoAction m_cancelCallback;
    private GalnovoAction m_buyCallback;

    //------------------------------------------------------------------------------
    // Unity
    //------------------------------------------------------------------------------
    private void OnEnable()
    {
        // Subscribed here and removed in OnDisable, so a back press reaches this popup only while
        // it is enabled.
        ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
    }

    //------------------------------------------------------------------------------
    private void OnDisable()
    {
        ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
    }

    //------------------------------------------------------------------------------
    public void Init(ShopConfirmationType type, int quantity, int totalCost, string title = "", GalnovoAction cancelCallback = null, GalnovoAction buyCallback = null)
    {
        m_type = type;
        UIEventListener.Get(m_buyButton).onClick += OnBuyButtonClicked;
        UIEventListener.Get(m_cancelButton).onClick += OnCancelButtonClicked;

        m_buyCallback = buyCallback;
        m_cancelCallback = cancelCallback;

        // Each type chooses a localization key; Text.Get also receives totalCost, then
        // string.Format fills {0} with totalCost and, for every type except Energy, {1} with
        // quantity. For example, InventoryCapacity with totalCost 50 and quantity 10 formats with
        // (50, 10). A type matching none of these branches keeps the previous description and
        // icon.
        if (m_type == ShopConfirmationType.Energy)
        {
            m_descriptionLabel.text = string.Format(Text.Get("POPUP_SHOP_RESTORE_ENERGY", totalCost), totalCost);
            m_icon.mainTexture = Resources.Load<Texture>("Textures/Generic/icon_energy");
        }
        else if (m_type == ShopConfirmationType.InventoryCapacity)
        {
            m_descriptionLabel.text = string.Format(Text.Get("POPUP_SHOP_INCREASE_INVENTORY_CAPACITY", totalCost), totalCost, quantity);
            m_icon.mainTexture = Resources.Load<Texture>("Textures/Generic/icon_inventoryspace");
        }
        else if (m_type == ShopConfirmationType.FriendCapacity)
        {
            m_descriptionLabel.text = string.Format(Text.Get("POPUP_SHOP_INCREASE_FRIEND_CAPACITY", totalCost), totalCost, quantity);
            m_icon.mainTexture = Resources.Load<Texture>("Textures/Generic/icon_add_friend_slot");
        }
        else if (m_type == ShopConfirmationType.HeroPower)
        {
            m_descriptionLabel.text = string.Format(Text.Get("POPUP_SHOP_BUY_HERO_POWER", totalCost), totalCost, quantity);
            m_icon.mainTexture = Resources.Load<Texture>("Textures/Generic/icon_heropower");
        }
        else if (m_type == ShopConfirmationType.IAP)
        {
            m_descriptionLabel.text = string.Format(Text.Get("POPUP_SHOP_BUY_PREMIUM_CURRENCY", totalCost), totalCost, quantity);
            m_icon.mainTexture = Resources.Load<Texture>("Textures/Generic/icon_premium");
        }
        else if (m_type == ShopConfirmationType.Bundle)
        {
            m_titleLabel.text = title;
            m_descriptionLabel.text = string.Format(Text.Get("POPUP_SHOP_BUY_BUNDLE", totalCost), totalCost, quantity);
            m_icon.mainTexture = Resources.Load<Texture>("Textures/Generic/icon_bundle");
        }

        // Resizes the icon widget to the size of the texture loaded just above.
        m_icon.MakePixelPerfect();

        m_titleLabel.text = title;
        m_buyButtonCostLabel.text = totalCost.ToString();
        // Both button captions are upper-cased; the cost label shows the raw number.
        m_cancelButtonLabel.text = Text.Get("BUTTON_CANCEL", TextSubjectVerbAgreement.SINGULAR).ToUpper();
        m_buyButtonLabel.text = Text.Get("BUTTON_BUY", TextSubjectVerbAgreement.SINGULAR).ToUpper();

        // The layout measures the label texts, so it must start after all texts above are set.
        StartCoroutine("AdjustButtonLabel");
        gameObject.GetComponent<GeneralPopupOrganizer>().Organize();
    }

    //------------------------------------------------------------------------------
    private IEnumerator AdjustButtonLabel()
    {
        // Each width is the widget bounds in its own space times its local X scale, which gives
        // its size in the parent's units.
        float purchaseLabelWidth = NGUIMath.CalculateRelativeWidgetBounds(m_buyButtonLabel.transform).size.x * m_buyButtonLabel.transform.localScale.x;
        float purchaseIconWidth = NGUIMath.CalculateRelativeWidgetBounds(m_prismIconObject.transform).size.x * m_prismIconObject.transform.localScale.x;
        float purchaseCostWidth = NGUIMath.CalculateRelativeWidgetBounds(m_buyButtonCostLabel.transform).size.x * m_buyButtonCostLabel.transform.localScale.x;

        // Layout order is label, a 10-unit gap, prism icon, then cost. With label 60, icon 20 and
        // cost 30, totalWidth is 120, the icon sits at x 70 and the cost at x 90.
        float totalWidth = purchaseLabelWidth + 10.0f + purchaseIconWidth + purchaseCostWidth;

        m_buyButtonLabel.transform.localPosition = new Vector3(0.0f, 0.0f, -1.0f);
        m_prismIconObject.transform.localPosition = new Vector3(m_buyButtonLabel.transform.localPosition.x + purchaseLabelWidth + 10f, 0.0f, -1.0f);
        m_buyButtonCostLabel.transform.localPosition = new Vector3(m_prismIconObject.transform.localPosition.x + purchaseIconWidth, 0.0f, -1.0f);

        // The background's X scale is used as its width.
        float buyButtonBGWidth = m_buyButtonBG.transform.localScale.x;
        float factor = 1.0f;

        // Content may fill at most 80% of the background. With a width of 100 and totalWidth 120,
        // factor is 80 / 120 ≈ 0.667 and the container shrinks to that; if the content fits,
        // factor stays 1 and the scale is left alone.
        if (totalWidth > buyButtonBGWidth * 0.8f)
        {
            factor = ((buyButtonBGWidth * 0.8f) / totalWidth);
            m_buyButtonContentContainer.transform.localScale = new Vector3(factor, factor, 1.0f);
        }

        // Shifting left by half the scaled width centres the row: with the numbers above, x
        // becomes 120 × 0.667 × -0.5 = -40.
        m_buyButtonContentContainer.transform.localPosition = new Vector3(totalWidth * factor * -0.5f, 0.0f, -1.0f);

        // All work happens before the only yield, so the layout is done during the StartCoroutine
        // call itself.
        yield return null;
    }

    //------------------------------------------------------------------------------
    private void OnAndroidBackButton()
    {
        // Back acts exactly like Cancel; the handler does not use its GameObject argument.
        OnCancelButtonClicked(null);
    }

    //------------------------------------------------------------------------------
    private void OnCancelButtonClicked(GameObject param)
    {
        if (m_cancelCallback != null)
        {
            m_cancelCallback.InvokeEvent();
        }
    }

    //------------------------------------------------------------------------------
    private void OnBuyButtonClicked(GameObject param)
    {
        if (m_buyCallback != null)
        {
            m_buyCallback.InvokeEvent();
        }
    }

}
