/*
 * Runs the evolve screen for the unit held in UnitSoloDisplay.unitdata. An evolve request first
 * passes CheckRequirements, which tests the next evolution, max level, gold and each material in
 * that order, and shows a popup for the first check that fails. When all checks pass, Evolve
 * charges the gold, logs the spend, swaps the evolve layer for the animation layer and starts
 * m_animate. Going back, through OnBack or the Android back hook that is registered only while the
 * screen is enabled, reactivates the overall display and raises BACK_TO_ALL. The static events are
 * null-checked because they may have no subscriber.
 */
using UnityEngine;
using EvbeDor;
using System.Collections.Generic;
using UnityExtensions;

public class UnitEvolve : MonoBehaviour
{
	[SerializeField]
	UnitEvolutionMaterialList m_evolveMatList;

	[SerializeField]
	UIButton m_evolvebutton;

	[SerializeField]
	UILabel m_label;

    [SerializeField]
    GameObject m_overallDisplay;

    [SerializeField]
    Animation m_animation;
	
	[SerializeField]
	GameObject m_animationlayer;

	[SerializeField]
	GameObject m_evolvelayer;
    
    [SerializeField]
    UnitEvolveAnimation_V2 m_animate;


	/// <summary>
	/// Static, so a subscriber hears it from whichever instance raises it; OnBack and
	/// OnLevelUpClick both raise it.
	/// </summary>
	public static GalnovoAction BACK_TO_ALL;
	public static GalnovoAction TO_LEVEL_UP;

	private void OnEnable()
	{
        // Subscribed here and removed in OnDisable, so only an enabled screen reacts to back
        // presses.
        ADUtilServiceManager.onAndroidBackClicked += OnAndroidBack;

        // A NextEvolve of 0 marks a unit with no further form, so the screen closes itself as soon
        // as it opens for such a unit.
        if (UnitSoloDisplay.unitdata.getMetaUnit().NextEvolve == 0u)
            OnBack();
	}
    private void OnDisable()
    {
        ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBack;
    }
	

	void Evolve()
	{
		// Each failing check has already shown its own popup, so nothing is charged and the method
		// just stops.
		if (!CheckRequirements()) return;
		
		// Convert.ToUInt32 throws OverflowException for a negative or too large cost rather than
		// wrapping, which stops the method before the spend is tracked.
		GameUtility.GetGamePlayer().DeductCoins(System.Convert.ToUInt32(m_evolveMatList.Cost));
		AnalyticsManager.trackResourceSpending(EvbeDor.Analytics.TrackingConstants.SPEND_EVENT.EVOLVE_UNIT,
		                                       EvbeDor.Analytics.TrackingConstants.RESOURCE_TYPE.GOLD,
		                                       EvbeDor.Analytics.TrackingConstants.RESOURCE_SUB_TYPE.DEFAULT,
		                                       m_evolveMatList.Cost, 
		                                       "evolve",
		                                       1);

        // Refresh HUD so that we can see player info
        Service.Get<HUDService>().RefreshHUD();

        // While the animation layer is active, OnAndroidBack ignores back presses, so the
        // evolution cannot be left partway through.
        m_animationlayer.SetActive(true);
        m_evolvelayer.SetActive(false);
        m_animate.Init();
        Service.Get<TutorialService>().HideDialogue(true, false);
        // The HUD slot stays hidden until OnBack turns it on again.
        Service.Get<HUDService>().SetSlotActive(false);
	}

	void OnLevelUpClick(params object[] data)
	{
		// Disabling first also unhooks the Android back handler through OnDisable; TO_LEVEL_UP is
		// then raised before BACK_TO_ALL.
		gameObject.SetActive(false);
		if (TO_LEVEL_UP != null)
			TO_LEVEL_UP.InvokeEvent();

		if (BACK_TO_ALL != null)
			BACK_TO_ALL.InvokeEvent();
	}

    //  For Evoveling requirements
    bool CheckRequirements()
    {
        Unit curunit = UnitSoloDisplay.unitdata;

        // To build string we need to show for requirements
        string title = string.Empty;
        string error = string.Empty;
        // The OK label and the level-up label are built once here because several of the failure
        // popups below share them.
        string exitButtonText = Text.Get("BM_UEVL_SUCCESS_OK", TextSubjectVerbAgreement.SINGULAR);
        string forward = Text.Get("BM_UEVL_SUCCESS_LEVEL", TextSubjectVerbAgreement.SINGULAR);
        
        //  Check if there is a future evolution for the unit
        if (curunit.getMetaUnit().NextEvolve == 0u)
        {
            title = Text.Get("BM_UEVL_ERROR_MAXEVO", TextSubjectVerbAgreement.SINGULAR);
            Service.Get<PopupService>().ShowErrorPopup(title, string.Empty, 
                                                    ErrorType.OtherErrors,
                                                    exitButtonText, null);
            return false;
        }

        //  Check if the unit level meets the requirement of the unit in question
        if (curunit.GetCurrentLevel() < curunit.getMetaUnit().MaxLevel)
        {
            title = Text.Get("BM_UEVL_ERROR_MAXLVL", TextSubjectVerbAgreement.SINGULAR);
            error = Text.Get("BM_UEVL_ERROR_MAXLVL_DES", TextSubjectVerbAgreement.SINGULAR);
            Service.Get<PopupService>().ShowGeneraPopupMisc(title, error,
                                                      ErrorType.OtherErrors,
                                                      exitButtonText,null,
                                                      forward,
                                                      new GalnovoAction(this.OnLevelUpClick), true);
            return false;
        }

        //  Check if the player has enough gold to continue with the evolution
        if ((long)GameUtility.GetGamePlayer().GetCoins() < m_evolveMatList.Cost)
        {
            title = Text.Get("BM_UEVL_ERROR_GOLD", TextSubjectVerbAgreement.SINGULAR);
            error = Text.Get("BM_UEVL_ERROR_GOLD_DES", TextSubjectVerbAgreement.SINGULAR);
            Service.Get<PopupService>().ShowErrorPopup(title, string.Format(error, m_evolveMatList.Cost), 
                                                    ErrorType.NotEnoughCoins,
                                                    exitButtonText, null);
            return false;
        }

        //  Check if the player has the necessary materials
        MEvolutionMaterialRequirement metaEvolveMat = (MEvolutionMaterialRequirement)GameUtility.GetMetaManager().GetMetaObject((long)curunit.getMetaUnit().RarityTier,
                                                                                                                                "evo_material_requirements");
        //  Get mats from meta by element
        Dictionary<uint, int> matList = metaEvolveMat.GetEvolutionMaterialRequirement((int)curunit.getMetaUnit().UnitElement);
        foreach(var req in matList)
        {
            EvolutionItem item = GameUtility.GetGamePlayer().GetEvolutionItemFromInventory(req.Key);
            // A missing inventory entry counts as holding none. For example, needing 3 of an item
            // while holding 2 fails, and only the first short material produces a popup.
            if (item == null
                || item.amount < req.Value)
            {
                //  Material requirements if the player does not have enough materials
                title = Text.Get("BM_UEVL_ERROR_MATERIAL_TITLE", TextSubjectVerbAgreement.SINGULAR);
                error = Text.Get("BM_UEVL_ERROR_MATERIAL_CONTENT", TextSubjectVerbAgreement.SINGULAR);
                Service.Get<PopupService>().ShowErrorPopup(title, string.Format(error, new object[0]), 
                                                            ErrorType.OtherErrors,
                                                            exitButtonText, null);
                return false;
            }
        }

        // Reached only when all four checks pass.
        return true;
    }

	
	void OnAndroidBack()
	{
        // Back is ignored during the EVOLVE tutorial step and while the evolution animation layer
        // is showing.
        if (Service.Get<TutorialService>().CurrentTutorialStep != TutorialService.TUTORIALSTEP.EVOLVE && !m_animationlayer.activeSelf)
            OnBack();
	}
	
	void OnBack()
	{
        // Null-checked because it may be left unassigned in the inspector.
        if (m_overallDisplay != null)
            m_overallDisplay.SetActive(true);
        if (BACK_TO_ALL != null)
            BACK_TO_ALL.InvokeEvent();
        
		m_animation.TryPlayClip("Transition_Evolve_back");

        // Restores the HUD slot that Evolve hid.
        Service.Get<HUDService>().SetSlotActive(true);
	}
}
