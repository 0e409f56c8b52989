/*
 * Drives the top HUD: player level and XP progress, an energy bar with a refill countdown, both
 * currency counts, and the premium-currency button that opens the shop. Start looks up the widgets
 * by scene path, then RefreshHUD reads the GamePlayer and pushes each value through a property
 * setter, and each setter redraws its own label or bar. Energy changes also arrive through the
 * player's OnEnergyAmountChanged event, subscribed while the component is enabled. When energy is
 * below maximum, a one-second countdown coroutine shows the time to the next refill and calls
 * RefreshHUD at zero, which starts the next countdown if energy is still short.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;

public class HUD : MonoBehaviour
{
    // HUD Title
    [SerializeField]
    private UILabel m_hud_title = null;

    // Player XP
    private UISlider playerLevelProgressBar = null;
    private UILabel playerCurrentLevelLabel = null;
    private UILabel playerLevelProgressLabel = null;
    /// <summary>
    /// When true the XP label shows a percentage, otherwise current/needed; tapping the progress
    /// bar flips it.
    /// </summary>
    private bool playerLevelProgressPercentageLabel = false;

    // Player Energy
    private UISlider playerEnergyBar = null;
    private UILabel playerEnergyPercentageLabel = null;
    private UILabel energyCountdownTimerLabel = null;
    private TimeSpan energyTimespanCountdown;
    private int energyTimerHours = 0;
    private int energyTimerMins = 0;
    private int energyTimerSeconds = 0;

    // Player Credits
    private UILabel playerPremiumCurrencyLabel = null;
    private UILabel playerCurrencyLabel = null;

    /// <summary>
    /// While set, OnPrismPressed returns without opening the shop.
    /// </summary>
    private bool m_prismLock = false;
    public bool PrismLock
    {
        get { return m_prismLock; }
        set { m_prismLock = value; }
    }

    // Currency
    private uint currentCurrencyAmount;
    /// <summary>
    /// The setter writes the label before storing the value, so Start must already have found
    /// playerCurrencyLabel.
    /// </summary>
    public uint CurrentCurrencyAmount
    {
        set
        {
            playerCurrencyLabel.text = value.ToString();
            currentCurrencyAmount = value;
        }
        get { return currentCurrencyAmount; }
    }

    // Premium Currency
    private int currentPremiumCurrencyAmount;
    public int CurrentPremiumCurrencyAmount
    {
        set
        {
            playerPremiumCurrencyLabel.text = value.ToString();
            currentPremiumCurrencyAmount = value;
        }
        get { return currentPremiumCurrencyAmount; }
    }

    // XP
    private float displayXP;
    private int currentXP;
    /// <summary>
    /// Setting XP redraws the label and bar against the xpToNextLevel already stored, so the
    /// divisor has to be set first.
    /// </summary>
    public int CurrentXP
    {
        set
        {
            currentXP = value;
            SetPlayerLevelProgressLabel();
            SetPlayerLevelProgressBar();
        }
        get
        {
            return currentXP;
        }
    }

    private int xpToNextLevel;
    /// <summary>
    /// Negative input means no further level and is stored as 0; at 0 nothing is redrawn here, so
    /// label and bar keep their previous values.
    /// </summary>
    public int XPToNextLevel
    {
        set
        {
            if (value < 0)
            {
                // No more levels can be achieved
                xpToNextLevel = 0;
            }
            else
            {
                xpToNextLevel = value;
            }

            if (xpToNextLevel > 0)
            {
                SetPlayerLevelProgressLabel();
                SetPlayerLevelProgressBar();
            }
        }
        get
        {
            return xpToNextLevel;
        }
    }

    // Level
    private int currentLevel;
    public int CurrentLevel
    {
        set
        {
            currentLevel = value;
            SetPlayerCurrentLevelLabel();
        }
        get
        {
            return currentLevel;
        }
    }

    // Energy
    private int currentEnergy;
    /// <summary>
    /// Each change, including those from the energy event through RefreshEnergy, redraws the bar
    /// and the current/max label.
    /// </summary>
    public int CurrentEnergy
    {
        set
        {
            currentEnergy = value;
            SetEnergyBar();
            SetEnergyLabel();
        }
        get
        {
            return currentEnergy;
        }
    }

    private int maxEnergy;
    public int MaxEnergy
    {
        set
        {
            maxEnergy = value;
            SetEnergyBar();
            SetEnergyLabel();
        }
        get
        {
            return maxEnergy;
        }
    }

    /// <summary>
    /// Subscribes only if a player exists at enable time; OnDisable removes the same handler, so a
    /// disabled HUD gets no energy updates.
    /// </summary>
    private void OnEnable()
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        if (null == player)
            return;

        player.OnEnergyAmountChanged += RefreshEnergy;
    }

    private void OnDisable()
    {
        GamePlayer player = GameUtility.GetGamePlayer();
        if (null == player)
            return;

        player.OnEnergyAmountChanged -= RefreshEnergy;
    }

    private void Start()
    {
        // GameObject.Find sees only active objects, so each of these paths must exist and be
        // active when Start runs, or the GetComponent call throws.
        playerLevelProgressBar = GameObject.Find("TopHUD/PlayerLevel/Progress Bar").GetComponent<UISlider>() as UISlider;
        playerCurrentLevelLabel = GameObject.Find("TopHUD/PlayerLevel/PlayerCurrentLevelLabel").GetComponent<UILabel>() as UILabel;
        UIEventListener.Get(GameObject.Find("TopHUD/PlayerLevel/Progress Bar")).onClick += OnPlayerLevelProgressBarPressed;

        playerEnergyBar = GameObject.Find("TopHUD/EnergyLevel/Energy Bar").GetComponent<UISlider>() as UISlider;
        playerEnergyPercentageLabel = GameObject.Find("TopHUD/EnergyLevel/Energy Bar/EnergyLabel").GetComponent<UILabel>() as UILabel;

        energyCountdownTimerLabel = GameObject.Find("TopHUD/EnergyLevel/EnergyTimer").GetComponent<UILabel>() as UILabel;
        // Timer text stays blank until a countdown writes it.
        energyCountdownTimerLabel.text = string.Empty;

        playerPremiumCurrencyLabel = GameObject.Find("TopHUD/Diamond/DiamondCurrentLabel").GetComponent<UILabel>() as UILabel;
        playerCurrencyLabel = GameObject.Find("TopHUD/Coins/CoinsCurrentLabel").GetComponent<UILabel>() as UILabel;

        playerLevelProgressPercentageLabel = false;
        // RefreshHUD needs every widget found above, so it runs after the lookups; Init then
        // aligns the bar with the XP just loaded.
        RefreshHUD();

        Init();
    }

    private void Init()
    {
        // displayXP starts at the current XP, so the easing coroutine, which moves displayXP
        // toward currentXP, has nothing to animate at first.
        displayXP = CurrentXP;
        // xpToNextLevel is 0 at max level, and then the bar gets the same 0 that
        // SetPlayerLevelProgressBar uses.
        playerLevelProgressBar.sliderValue = (0 == xpToNextLevel) ? 0 : displayXP / xpToNextLevel;
    }

    public void RefreshEnergy(GamePlayer gameplayer)
    {
        if (null == gameplayer)
            return;

        // Assigned through the property so the bar and label update.
        CurrentEnergy = gameplayer.GetEnergy();
    }

    public void RefreshHUD()
    {
        // Without a player the method returns and every widget keeps its current state.
        GamePlayer player = GameUtility.GetGamePlayer();

        if (null == player)
            return;

        // 本日のガチャ権利を通知する
        Service.Get<BH6NotificationService>().ReschedAllLocalNotifications();

        // Written to the field, not the property, before CurrentXP is set, so the XP setter
        // divides by the new level's requirement; Math.Max turns a negative value into 0, as the
        // XPToNextLevel setter does.
        xpToNextLevel = Math.Max(0, player.getMetaPlayerLevel(player.level).xp_to_next_level);
        CurrentXP = player.exp;
        CurrentLevel = player.level;

        // The maximum is stored before RefreshEnergy, so the bar and label it triggers use the new
        // maximum.
        maxEnergy = player.GetMaxEnergy();
        RefreshEnergy(player);

        // Only a player below full energy gets a countdown.
        if (maxEnergy > currentEnergy)
        {
            // calculate fill
            double lastSaveTime = player.GetEnergyLastSaveTime();
            double currentTime = EvbeDorUtilities.GetCurrentTime();
            double curDif = (currentTime - lastSaveTime);
            double baseTime = player.GetEnergyFillTime();

            // Remaining time is the fill interval minus the time since the last save, e.g. a 300 s
            // interval and a save 120 s ago leave 180 s, shown as 3:00.
            double remainTime = baseTime - curDif;
            SetEnergyCountdownTime(remainTime);
        }

        CurrentPremiumCurrencyAmount = player.premium_currency;
        CurrentCurrencyAmount = player.GetCoins();
    }

    private void Update()
    {
    }

    private void OnPlayerLevelProgressBarPressed(GameObject gameObject)
    {
        playerLevelProgressPercentageLabel = !playerLevelProgressPercentageLabel;
        SetPlayerLevelProgressLabel();
    }

    private IEnumerator SetPlayerLevelProgressBarEase()
    {
        // Speed is one level's requirement per second, e.g. 200 XP needed and 0.02 s frames add 4
        // XP per frame; once displayXP passes currentXP the else branch snaps to it and the loop
        // ends.
        float speed = xpToNextLevel;
        while (displayXP != currentXP)
        {
            playerLevelProgressBar.sliderValue = displayXP / xpToNextLevel;
            if (displayXP < currentXP)
            {
                displayXP += speed * Time.deltaTime;
            }
            else
            {
                displayXP = currentXP;
            }

            yield return null;
        }
        yield break;
    }

    private void SetPlayerLevelProgressLabel()
    {
        // Skipped when no progress label is assigned.
        if (playerLevelProgressLabel)
        {
            if (playerLevelProgressPercentageLabel)
            {
                // The "#" pattern rounds to whole digits, e.g. 50 of 200 XP gives "25%".
                playerLevelProgressLabel.text = ((float)currentXP / (float)xpToNextLevel * 100.0f).ToString("#") + "%";
            }
            else
            {
                playerLevelProgressLabel.text = currentXP.ToString() + "/" + xpToNextLevel.ToString();
            }
        }
    }

    private void SetPlayerLevelProgressBar()
    {
        // A zero requirement means no next level, and the bar is emptied instead of dividing by
        // zero.
        if (0 == xpToNextLevel)
        {
            // Max level
            playerLevelProgressBar.sliderValue = 0;
        }
        else
        {
            // Ratio of XP to the requirement, e.g. 150 of 200 gives 0.75.
            playerLevelProgressBar.sliderValue = (float)currentXP / (float)xpToNextLevel;
        }
    }

    private void SetPlayerCurrentLevelLabel()
    {
        playerCurrentLevelLabel.text = CurrentLevel.ToString();

        // Levels of one or two digits use scale 33; from 100 upward the label shrinks to 28.
        if (CurrentLevel <= 99)
        {
            playerCurrentLevelLabel.transform.localScale = new Vector3(33, 33, 1);
        }
        else
        {
            playerCurrentLevelLabel.transform.localScale = new Vector3(28, 28, 1);
        }
    }

    /// <summary>
    /// Fill is current over max, e.g. 30 of 120 energy gives 0.25.
    /// </summary>
    private void SetEnergyBar()
    {
        playerEnergyBar.sliderValue = (float)CurrentEnergy / (float)MaxEnergy;
    }

    private void SetEnergyLabel()
    {
        playerEnergyPercentageLabel.text = CurrentEnergy.ToString() + "/" + MaxEnergy.ToString();
    }

    private void SetEnergyTimerLabel()
    {
        // At full energy the timer is cleared instead of showing a countdown.
        if (CurrentEnergy == MaxEnergy)
        {
            energyCountdownTimerLabel.text = string.Empty;
        }
        else
        {
            // Only minutes and seconds are printed, seconds padded to two digits, e.g. 3 min 5 s
            // gives "3:05".
            energyCountdownTimerLabel.text = string.Format("{0:D1}:{1:D2}", energyTimespanCountdown.Minutes, energyTimespanCountdown.Seconds);
        }
    }

    private IEnumerator EnergyTimerCountdownCoroutine()
    {
        SetEnergyTimerLabel();

        // Each pass waits one second, subtracts one second and redraws, so a 180 s countdown takes
        // about 180 passes.
        while (energyTimespanCountdown > TimeSpan.FromSeconds(0))
        {
            yield return new WaitForSeconds(1);
            energyTimespanCountdown -= TimeSpan.FromSeconds(1);
            SetEnergyTimerLabel();
        }

        // count down finished.
        yield return null;
        // Reloading the player updates energy and, if it is still below maximum, starts the next
        // countdown through SetEnergyCountdownTime.
        RefreshHUD();
        yield break;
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
        // Stops a running countdown before starting a new one; both calls use the string name,
        // which StopCoroutine(string) needs to match a coroutine started by name.
        StopCoroutine("EnergyTimerCountdownCoroutine");

        energyTimespanCountdown = TimeSpan.FromSeconds(seconds);

        StartCoroutine("EnergyTimerCountdownCoroutine");
    }

    /// <summary>
    /// Checks run in order: network, active tutorial, PrismLock, then store purchase support; each
    /// failure returns, and only the network and store cases show a popup.
    /// </summary>
    public void OnPrismPressed()
    {
        // アイテム関連にわりと影響が大きい部分なので、無通信時に基本ボタンは動かなくして情報の齟齬を発生しにくくする
        if (EvbeDorUtilities.IsNetworkNotAvailable())
        {
            Service.Get<PopupService>().ShowNetworkUnAvailable();
            return;
        }
        TutorialService tutorial = Service.Get<TutorialService>();
        if (tutorial && tutorial.TutorialStarted)
            return;

        if (m_prismLock)
        {
            return;
        }

        if (!AppstoreManager.CanMakePurchase())
        {
            Service.Get<PopupService>().ShowGeneralPopup(Text.Get("POPUP_APPSTORE_ERROR_TITLE"),
                                                        Text.Get("POPUP_APPSTORE_ERROR_DESCRIPTION"),
                                                        ErrorType.OtherErrors,
                                                        Text.Get("BUTTON_OK"),
                                                        (action) =>
                                                        {
                                                            Service.Get<PopupService>().CloseTopestPopup(false);
                                                        },
                                                        string.Empty);
            return;
        }

        // If the top popup already holds a ShopScene it is switched to the IAP button unless
        // already in an IAP state; otherwise an IAP-only shop popup opens on the HUDHandler's
        // current tab.
        GameObject topestPopup = Service.Get<PopupService>().GetTopestPopup();

        ShopScene shopScene = null;

        if (topestPopup != null)
        {
            shopScene = topestPopup.GetComponentInChildren<ShopScene>();
        }

        if (shopScene == null)
        {
            // Without a HUDHandler on this object there is no tab to open on, so nothing happens.
            if (GetComponent<HUDHandler>() == null)
            {
                return;
            }

            Service.Get<PopupService>().ShowShopPopup(ShopState.ShopStateIAPOnly, GetComponent<HUDHandler>().m_current_tab);
        }
        else
        {
            if (shopScene.shopState != ShopState.ShopStateIAP
                && shopScene.shopState != ShopState.ShopStateIAPOnly)
            {
                shopScene.OnShopItemClicked(new object[] { ShopItemObjectType.ShopButtonIAP });
            }
        }
    }
}
