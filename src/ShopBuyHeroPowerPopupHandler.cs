/*
 * Shows the player's hero power and premium currency in a buy popup, and closes it from its close
 * button or from Android back.
 */
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class ShopBuyHeroPowerPopupHandler : MonoBehaviour
{
    [SerializeField]
    UILabel m_titleLabel;
    [SerializeField]
    UILabel m_heroPowerValueLabel;
    [SerializeField]
    UILabel m_premiumCurrencyValueLabel;
    [SerializeField]
    GameObject m_closeButton;
    public static GalnovoAction closeCallback;
    private PuzzleMain puzzle;

    void OnEnable()
    {
        ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
    }

    void OnDisable()
    {
        ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
    }

    void Start()
    {
        // Plain assignment replaces any onClick handler the listener already had.
        UIEventListener.Get(m_closeButton).onClick = OnCloseButtonClicked;
        m_titleLabel.SetLocalizedText("POPUP_BUY_HERO_POWER_TITLE");
        m_heroPowerValueLabel.text = GameUtility.GetGamePlayer().hero_power.ToString();
        m_premiumCurrencyValueLabel.text = GameUtility.GetGamePlayer().premium_currency_total.ToString();
        // Looked up once at start; it stays null when no PuzzleMain exists in the scene, and
        // closing then skips BindBack.
        puzzle = FindObjectOfType(typeof(PuzzleMain)) as PuzzleMain;
    }

    private void OnAndroidBackButton()
    {
        OnCloseButtonClicked(null);
    }

    /// <summary>
    /// The popup is closed first, then the static closeCallback runs if set, then
    /// PuzzleMain.BindBack; both close paths go through here.
    /// </summary>
    void OnCloseButtonClicked(GameObject param)
    {
        Service.Get<PopupService>().CloseTopestPopup();
        if (closeCallback != null)
        {
            closeCallback.InvokeEvent();
        }

        if (puzzle)
        {
            puzzle.BindBack();
        }
    }
}
