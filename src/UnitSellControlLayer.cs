/*
 * Sells units chosen from a list. Selecting units recomputes the sale total, and the clear and
 * sell buttons are enabled only while the shared UnitSelectedList has entries. SellConfirm sells
 * at once for ordinary selections, but when a rare unit is selected it first asks in a general
 * popup and sells from its OK callback. Button handlers toggle the sub-layers for the list, the
 * confirmations and the done message, and the shared selection is cleared on back, on Okay and on
 * disable, so each visit starts empty.
 */
using UnityEngine;
using UnityExtensions;

public class UnitSellControlLayer : UnitControlLayer
{
    [SerializeField]
    private GameObject                      m_currentLayer;
    [SerializeField]
    private GameObject                      m_sellConfrimLayer;
    [SerializeField]
    private GameObject                      m_sellConfirm2Layer;
    [SerializeField]
    private GameObject                      m_sellDoneLayer;
    [SerializeField] 
    private UnitSellDynamicListHandler      m_sellList;
    [SerializeField] 
    private GameObject                      m_overallDisplay;
    [SerializeField]
    private GameObject                      m_clearButton;
    [SerializeField]
    private GameObject                      m_sellbutton;
    [SerializeField] 
    private Animation                       m_animation;
    [SerializeField]
    private UILabel                         m_saleText;

    /// <summary>
    /// Raised by OnBack after the back clip starts; it is a separate event from
    /// PanelControl.BACK_TO_ALL.
    /// </summary>
    public static GalnovoAction                BACK_TO_ALL;

    /// <summary>
    /// The buttons start disabled because nothing is selected yet.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        DragContent.OnUnitHold          += OnUnitHold;
        // A confirm from RareUnitWarning only hides the confirm and current layers through
        // SellConfirmTwo; it sells nothing.
        RareUnitWarning.ON_CONFIRM      += SellConfirmTwo;

        ADUtilServiceManager.onAndroidBackClicked += OnBack;

        SetButtonEnable(false);
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        DragContent.OnUnitHold          -= OnUnitHold;
        RareUnitWarning.ON_CONFIRM      -= SellConfirmTwo;

        ADUtilServiceManager.onAndroidBackClicked -= OnBack;

        // Resets the total label to 0 and empties the shared selection, so the next opening starts
        // clean.
        if(m_saleText != null)
            m_saleText.text = "0";

        UnitSelectedList.ClearList();
    }

    /// <summary>
    /// Return action given to the unit detail display; it rebuilds the sell list.
    /// </summary>
    void OnBackToSell(params object[] data)
    {
        m_sellList.Refresh();
    }
    
    /// <summary>
    /// data[1] must be the held Unit, since the cast throws for any other type.
    /// </summary>
    void OnUnitHold(params object[] data)
    {
        GameUtility.LaunchUnitDetailDisplay((Unit)data[1], new GalnovoAction(OnBackToSell), true, false);
    }
	
    /// <summary>
    /// After the base class updates the selection, the sale total is recomputed and the buttons
    /// follow the count: 0 selected disables both, and 1 or more enables them.
    /// </summary>
    protected override void OnUnitSelected(object[] param)
	{
		base.OnUnitSelected(param);
		
        ((UnitSellList)m_selectedList).ComputeSale();

        int var = (UnitSelectedList.selectedList.Count == 0) ? 0 : 1;

        SetButtonEnable(var != 0);
	}

	/// <summary>
	/// Either button may be unassigned and is then skipped.
	/// </summary>
	void SetButtonEnable(bool value)
	{
        if(m_clearButton != null)
            m_clearButton.SetButtonEnable( value , "btn_small_red_hl");

        if(m_sellbutton != null)
            m_sellbutton.SetButtonEnable( value , "btn_small_green");
    }

	/// <summary>
	/// Both this layer's list and the shared selection are emptied before the total is recomputed,
	/// so the sale total becomes that of an empty selection.
	/// </summary>
	void Clear()
	{
        ClearList();
        UnitSelectedList.ClearList();
		((UnitSellList)m_selectedList).ComputeSale();

        SetButtonEnable(false);
	}
	
    /// <summary>
    /// Returns at once on an empty selection. Otherwise the buttons are disabled, so a second sell
    /// can't start while this one is pending.
    /// </summary>
    void SellConfirm()
    {
        if(UnitSelectedList.selectedList.Count == 0) return;

        SetButtonEnable(false);

        // With a rare unit selected, the sale waits on the popup: OK closes it and runs Sell, and
        // Cancel closes it and re-enables the buttons.
        if(UnitSelectedList.rareUnit)
        {
            string yes_text = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);

            EvbeDor.Service.Get<PopupService>().ShowGeneralPopup(
            Text.Get("BM_USL_ATT_TITLE", TextSubjectVerbAgreement.SINGULAR),
            Text.Get("BM_USL_ATT_DES", TextSubjectVerbAgreement.SINGULAR) + "\n" + Text.Get("BM_USL_ATT_DESB", TextSubjectVerbAgreement.SINGULAR),
            ErrorType.OtherErrors,            
            yes_text,
            delegate(object[] action) {
                EvbeDor.Service.Get<PopupService>().CloseTopestPopup();

                Sell();

    			return ;
            },
            Text.Get("BUTTON_CANCEL", TextSubjectVerbAgreement.SINGULAR),
            delegate(object[] action) {
                EvbeDor.Service.Get<PopupService>().CloseTopestPopup();

                SetButtonEnable(true);

                return ;
            },
            false);
        }
        else
        {
            ((UnitSellList)m_selectedList).SellUnitsInList();
    	    // Without a rare unit the list is emptied and refreshed right after the sale and the
    	    // done layer shown, with no confirm layers toggled.
    	    ClearList();

            if(m_sellList != null)
                m_sellList.Refresh();

            m_sellDoneLayer.SetActive(true);
        }
    }

    /// <summary>
    /// Hides only the confirm and current layers; it neither sells nor shows the done layer.
    /// </summary>
    void SellConfirmTwo(object[] data)
    {
        m_sellConfrimLayer.SetActive(false);
        m_currentLayer.SetActive(false);
    }

    /// <summary>
    /// Hides both layers, sells the selected units, shows the done layer and then empties and
    /// refreshes the list; UnitSelectedList itself is cleared later by Okay.
    /// </summary>
    void Sell()
    {
        m_sellConfrimLayer.SetActive(false);
        m_currentLayer.SetActive(false);

        ((UnitSellList)m_selectedList).SellUnitsInList(); 
        m_sellDoneLayer.SetActive(true);

	    ClearList();

        if(m_sellList != null)
            m_sellList.Refresh();
    }

    /// <summary>
    /// Steps back from the first confirmation to the list layer.
    /// </summary>
    void Cancel()
    {
        m_sellConfrimLayer.SetActive(false);
        m_currentLayer.SetActive(true);
    }

    /// <summary>
    /// Steps back from the second confirmation to the first.
    /// </summary>
    void CancelTwo()
    {
        m_sellConfirm2Layer.SetActive(false);
        m_sellConfrimLayer.SetActive(true);
    }

    /// <summary>
    /// Leaves the done layer for the list layer, resets the total label to 0 and empties the shared
    /// selection.
    /// </summary>
    void Okay()
    {        
        m_sellDoneLayer.SetActive(false);
        m_currentLayer.SetActive(true);

        if(m_saleText != null)
            m_saleText.text = "0";

        UnitSelectedList.ClearList();
    }

    /// <summary>
    /// Runs for the Android back button while this layer is enabled: plays the back clip, raises
    /// BACK_TO_ALL and drops the selection.
    /// </summary>
    void OnBack()
    {
        m_animation.TryPlayClip("Transition_Sell_back");
        if(BACK_TO_ALL != null) BACK_TO_ALL.InvokeEvent();

        UnitSelectedList.ClearList();
    }
}
