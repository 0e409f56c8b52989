/*
 * Drives the top bar: level progress, an energy bar with a refill countdown, and currency labels,
 * and it opens the purchase shop when the premium currency button is pressed. Start looks up the
 * bar's widgets by fixed hierarchy paths under TopHUD. RefreshHUD then copies the player's level,
 * experience, energy and currencies through the property setters, which also redraw the matching
 * widgets. While energy is below its maximum, a once-per-second coroutine counts down to the next
 * refill and calls RefreshHUD when it ends, which restarts the countdown if energy is still short.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

// Generic HUD which is used by all the HUDHandlers that you may use in their respective scenes. It provides access to the main HUD elements , all are optional but
// but you need to use this let Init() do its job and the use the Set get methods or Refresh the entire HUD using RefreshHUD method
public class HUD : MonoBehaviour {

    /// <summary>
    /// Optional; SetTitle does nothing when this is unassigned.
    /// </summary>
    [SerializeField] UILabel m_hud_title;

    // Cached References
    private UISlider playerLevelProgressBar;
    private UILabel playerCurrentLevelLabel;
    private UILabel playerLevelProgressLabel;
    /// <summary>
    /// Display mode for the level label: true shows a percentage and false shows current/needed,
    /// and each click on the progress bar flips it.
    /// </summary>
    private bool playerLevelProgressPercentageLabel;

    private UISlider playerEnergyBar;
    private UILabel playerEnergyPercentageLabel;
    private UILabel energyCountdownTimerLabel;

    /// <summary>
    /// Time left until the next energy point; the countdown coroutine lowers it by one second per
    /// tick.
    /// </summary>
    private System.TimeSpan energyTimespanCountdown;
    private int energyTimerHours;
    private int energyTimerMins;
    private int energyTimerSeconds;

    private UILabel playerPremiumCurrencyLabel;
    private UILabel playerCurrencyLabel;

    /// <summary>
    /// While true, OnPrismPressed ignores presses.
    /// </summary>
    private bool m_prismLock;

    public bool PrismLock
    {
        get
        {
            return m_prismLock;
        }
        set
        {
            m_prismLock = value;
        }
    }

    // Instance variables
    private uint currentCurrencyAmount;    // coin and points
    public uint CurrentCurrencyAmount
    {
        get
        {
            return currentCurrencyAmount;
        }

        // These setters write to the labels before storing the value, so they must not run before
        // Start has found the labels; the same holds for the other redrawing setters.
        set
        {
            playerCurrencyLabel.text = value.ToString();
            currentCurrencyAmount = value;
        }
    }

    private int currentPremiumCurrencyAmount;
    public int CurrentPremiumCurrencyAmount
    {
        get { return currentPremiumCurrencyAmount; }
        set 
        { 
            playerPremiumCurrencyLabel.text = value.ToString();
            currentPremiumCurrencyAmount = value;
        }
    }

    [Obsolete("Dont use this variable it returns wrong experience , will remove after testing new experience calculation code")]
    private float displayXP;          // The xp that is displayed

    private int currentXP;
    public int CurrentXP
    {
        get
        {
            return currentXP;
        }
        set
        {
            currentXP = value;
            SetPlayerLevelProgressLabel();
            SetPlayerLevelProgressBar();            // reset the current levelprogress on player so that the progressbar shows the correct value
        }
    }

    private int xpToNextLevel;
    public int XPToNextLevel
    {
        get
        {
            return xpToNextLevel;
        }

        set
        {
            // Negative values are clamped to 0, and at 0 the display is left unchanged, so the
            // percentage and fraction are never computed with a zero divisor here.
            if (value < 0)
                xpToNextLevel = 0;
            else
                xpToNextLevel = value;
            if (xpToNextLevel > 0)
            {
                SetPlayerLevelProgressLabel();
                SetPlayerLevelProgressBar();
            }
        }
    }
    private int currentLevel;
    public int CurrentLevel
    {
        get
        {
            return currentLevel;
        }
        set
        {
            currentLevel = value;
            // update the levelProgressLabel but do NOT update the progress slider as we dont want a abpsolute value just position it from the provide current xp value not from the player
            SetPlayerCurrentLevelLabel();
        }
    }

    private int currentEnergy;
    public int CurrentEnergy
    {
        get
        {
            return currentEnergy;
        }
        set
        {
            // Each energy setter redraws both the bar and the label, so setting either current or
            // max energy redraws using the other's stored value.
            currentEnergy = value;
            SetEnergyBar();
            SetEnergyLabel();
        }
    }
    private int maxEnergy;
    public int MaxEnergy
    {
        get
        {
            return maxEnergy;

        }
        set
        {
            maxEnergy = value;
            SetEnergyBar();
            SetEnergyLabel();
        }
    }

    void OnEnable()
    {
        GamePlayer gplayer = GameUtility.GetGamePlayer();
        // The subscription happens only if a player exists when the HUD is enabled; a HUD enabled
        // earlier gets no energy events until it is enabled again.
        if (gplayer == null)
        {
            return;
        }
        gplayer.OnEnergyAmountChanged += RefreshEnergy;
    }

    void OnDisable()
    {
        GamePlayer gplayer = GameUtility.GetGamePlayer();
        if (gplayer == null)
        {
            return;
        }
        // Removing the handler mirrors OnEnable, so a disabled HUD is no longer called on energy
        // changes.
        gplayer.OnEnergyAmountChanged -= RefreshEnergy;
    }

	// Use this for initialization
	void Start () {

        // GameObject.Find only sees active objects, so each of these paths must exist and be
        // active at Start, or the GetComponent call on the result throws.
        playerLevelProgressBar = GameObject.Find("TopHUD/PlayerLevel/Progress Bar").GetComponent<UISlider>();
        playerCurrentLevelLabel = GameObject.Find("TopHUD/PlayerLevel/PlayerCurrentLevelLabel").GetComponent<UILabel>();
        UIEventListener.Get(GameObject.Find("TopHUD/PlayerLevel/Progress Bar")).onClick += OnPlayerLevelProgressBarPressed;

        playerEnergyBar = GameObject.Find("TopHUD/EnergyLevel/Energy Bar").GetComponent<UISlider>();
        playerEnergyPercentageLabel = GameObject.Find("TopHUD/EnergyLevel/Energy Bar/EnergyLabel").GetComponent<UILabel>();
        energyCountdownTimerLabel = GameObject.Find("TopHUD/EnergyLevel/EnergyTimer").GetComponent<UILabel>();

        // The timer text starts blank and is filled only once a countdown starts.
        energyCountdownTimerLabel.text = string.Empty;

        playerPremiumCurrencyLabel = GameObject.Find("TopHUD/Diamond/DiamondCurrentLabel").GetComponent<UILabel>();
        playerCurrencyLabel = GameObject.Find("TopHUD/Coins/CoinsCurrentLabel").GetComponent<UILabel>();

        playerLevelProgressPercentageLabel = false;

        // default values
        RefreshHUD();
        // RefreshHUD fills in the values first; Init then recomputes the player's stored level
        // progress and redraws the bar from it.
        Init();
	}

    // Updates the level progress of the GamePlayer and shows it on the progress bar
    private void Init()
    {
        GamePlayer player = GameUtility.GetGamePlayer();

        // The bar reads the player's currentLevelProgress, so that value is recalculated first.
        player.setCurrentLevelProgress();
        SetPlayerLevelProgressBar();
    }

    public void RefreshEnergy(GamePlayer gameplayer)
    {
        if (gameplayer == null)
        {
            return;
        }
        // update energy
        this.CurrentEnergy = gameplayer.GetEnergy();
    }

    public void RefreshHUD()
    {
        GamePlayer gplayer = GameUtility.GetGamePlayer();
        if (gplayer == null)
        {
            return;
        }

        EvbeDor.Service.Get<BH6NotificationService>().ReschedAllLocalNotifications();

        // xpToNextLevel and maxEnergy are written to the fields rather than through the setters,
        // so nothing redraws with half-updated values; the CurrentXP setter and the CurrentEnergy
        // setter inside RefreshEnergy then redraw with both values in place.
        this.xpToNextLevel = gplayer.getMetaPlayerLevel(gplayer.level).xp_to_next_level;
        this.CurrentXP = gplayer.exp;
        this.CurrentLevel = gplayer.level;
        this.maxEnergy = gplayer.GetMaxEnergy();

        RefreshEnergy(gplayer);

        if (maxEnergy > currentEnergy)
        {
            // Worked example: a fill time of 300 s with the last save 120 s ago leaves 180 s,
            // which is shown as 3:00.
            double endTime = gplayer.GetEnergyLastSaveTime();
            double currentTime = EvbeDor.EvbeDorUtilities.GetCurrentTime();

            double timeSinceLastSave = currentTime - endTime;
            double fillTime = gplayer.GetEnergyFillTime();

            //timer next one
            double remainingTime = fillTime - timeSinceLastSave;
            // A countdown starts only while energy is short; at full energy a countdown that is
            // already running is left alone.
            this.SetEnergyCountdownTime(remainingTime);
        }

        this.CurrentPremiumCurrencyAmount = gplayer.premium_currency_total;
        this.CurrentCurrencyAmount = gplayer.GetCoins();
    }
	
	// Update is called once per frame
	void Update ()
    {
	}

    #region event handling

    private void OnPlayerLevelProgressBarPressed(GameObject gameObject)
    {
        // switch th modes 
        playerLevelProgressPercentageLabel = !playerLevelProgressPercentageLabel;
        // A click toggles between percentage and fraction and redraws only the label.
        SetPlayerLevelProgressLabel();

    }
    #endregion

    IEnumerator SetPlayerLevelProgressBarEase()
    {
		float speed = (float)xpToNextLevel;

        while (displayXP != currentXP)
        {
			playerLevelProgressBar.sliderValue = displayXP / (float)xpToNextLevel;

            if (displayXP < currentXP )
            {
                displayXP += speed * Time.deltaTime;
            }
            else
            {
                displayXP = currentXP;
            }
            yield return null;			
        }
    }

    private void SetPlayerLevelProgressLabel()
    {
        if ((bool)this.playerLevelProgressLabel)
        {
            if (playerLevelProgressPercentageLabel)
            {
                // The percentage uses the "#" format, so 50 of 200 shows "25%".
                this.playerLevelProgressLabel.text = ((float)currentXP / (float)xpToNextLevel * 100.0f).ToString("#") + "%";
            }
            else
            {
                this.playerLevelProgressLabel.text = currentXP.ToString() + "/" + xpToNextLevel.ToString();
            }
        }
    }

    void SetPlayerLevelProgressBar()
    {
        // The bar follows the player's stored progress value, not currentXP.
        this.playerLevelProgressBar.sliderValue = GameUtility.GetGamePlayer().currentLevelProgress;
    }

    void SetPlayerCurrentLevelLabel()
    {
        playerCurrentLevelLabel.text = this.CurrentLevel.ToString();
        // Levels up to 99 use a scale of 33, and three-digit levels use 28.
        if (CurrentLevel <= 99)
        {
            playerCurrentLevelLabel.transform.localScale = new Vector3(33f, 33f, 1f);
        }
        else
        {
            playerCurrentLevelLabel.transform.localScale = new Vector3(28f, 28f, 1f);
        }
    }

	void SetEnergyBar()
    {
		// Sets the slider to the fraction of energy, so 30 of 60 gives 0.5.
		playerEnergyBar.sliderValue = (float)CurrentEnergy / (float)MaxEnergy;
    }

    void SetEnergyLabel()
    {
		playerEnergyPercentageLabel.text = CurrentEnergy.ToString () + "/" + MaxEnergy.ToString ();
    }

    void SetEnergyTimerLabel()
    {
        // At full energy the timer text is cleared.
        if (CurrentEnergy == MaxEnergy)
        {
            energyCountdownTimerLabel.text = string.Empty;
        }
        else
        {
            // Minutes are shown without padding and seconds with two digits, so 5 minutes 7
            // seconds shows "5:07".
            energyCountdownTimerLabel.text = string.Format("{0:D1}:{1:D2}", energyTimespanCountdown.Minutes, energyTimespanCountdown.Seconds);
        }
    }

    System.Collections.IEnumerator EnergyTimerCountdownCoroutine()
    {
        SetEnergyTimerLabel();
        // Ticks once a second until the time reaches zero; RefreshHUD then reloads the energy and
        // starts a new countdown if energy is still short.
        while (energyTimespanCountdown > System.TimeSpan.FromSeconds(0))
        {
            yield return new WaitForSeconds(1f);
            energyTimespanCountdown -= System.TimeSpan.FromSeconds(1);
            SetEnergyTimerLabel();
        }
        RefreshHUD();
    }

    public void SetTitle(string _title)
    {
        if (m_hud_title != null)
        {
            m_hud_title.SetLocalizedText(_title);
        }
    }

    public void SetEnergyCountdownTime(double seconds)
    {
        // StopCoroutine with a name only stops coroutines that were started by name, so both calls
        // must keep using the string overloads.
        StopCoroutine("EnergyTimerCountdownCoroutine");
        energyTimespanCountdown = System.TimeSpan.FromSeconds(seconds);
        StartCoroutine("EnergyTimerCountdownCoroutine");
    }

    public void OnPrismPressed()
    {
        // The checks run in this order: a shop popup that blocks buttons, no network (which shows
        // the network popup), a running tutorial, PrismLock, and purchases disabled on the store
        // (which shows an error popup whose OK button closes it).
        PopupService popupService = EvbeDor.Service.Get<PopupService>();
        if (null == popupService)
        {
            D.Error.Invoke("PopupService singleton is null.");
            return;
        }

        // Only the topmost popup is checked for a shop.
        GameObject sceneObject = popupService.GetTopestPopup();
        ShopScene shopScene = null;
        if (sceneObject != null)
            shopScene = sceneObject.GetComponentInChildren<ShopScene>();

        if (shopScene != null && shopScene.IsButtonBlock)
            return;

        if (EvbeDor.EvbeDorUtilities.IsNetworkNotAvailable())
        {
            popupService.ShowNetworkUnAvailable(null);
            return;
        }

        TutorialService tutorial_service = EvbeDor.Service.Get<TutorialService>();
        if (tutorial_service && tutorial_service.TutorialStarted)
            return;

        if(PrismLock)
        {
            return;
        }

        // AppStore can not make purchase
        if (!AppstoreManager.CanMakePurchase())
        {
            popupService.ShowGeneralPopup(Text.Get("POPUP_APPSTORE_ERROR_TITLE", TextSubjectVerbAgreement.SINGULAR),
                                    Text.Get("POPUP_APPSTORE_ERROR_DESCRIPTION", TextSubjectVerbAgreement.SINGULAR),
                                    ErrorType.OtherErrors,
                                    Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR),
                                    new GalnovoAction((object[] action) => { 
                                        popupService.CloseTopestPopup(false);
                                        return;
                                    }),
                                    string.Empty, null, false, false);

            return;
        }
         
        if (shopScene == null)
        { 
            // With no shop open, an IAP-only shop opens on the HUDHandler's current tab; if this
            // object has no HUDHandler, nothing happens.
            HUDHandler handher = GetComponent<HUDHandler>();
            if (handher == null)
                return;

            popupService.ShowShopPopup(ShopState.ShopStateIAPOnly, handher.currentTab);
        }
        else if (shopScene.shopState != ShopState.ShopStateIAP && shopScene.shopState != ShopState.ShopStateIAPOnly)
        {
            // An open shop that is not already on an IAP page is switched to IAP; one that is
            // already there is left alone.
            shopScene.OnShopItemClicked(ShopItemObjectType.ShopButtonIAP);
        }
    }
}
