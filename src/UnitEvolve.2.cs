/*
 * Runs the unit evolution screen. It checks, in a fixed order, that the unit can evolve, is at its
 * maximum level, and that the player has enough coins and materials. The first failed check shows
 * a popup and stops there. When every check passes, it swaps to the animation layer and hands off
 * to the animation component. Closing goes through OnBack, which shows the overall display again,
 * raises BACK_TO_ALL and plays the back transition.
 */
using UnityEngine;
using System.Collections.Generic;
using EvbeDor;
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
	/// Static hooks raised when this screen closes. OnLevelUpClick raises TO_LEVEL_UP before
	/// BACK_TO_ALL, and OnBack raises only BACK_TO_ALL.
	/// </summary>
	public static GalnovoAction BACK_TO_ALL;

	public static GalnovoAction TO_LEVEL_UP;
	#region GUI Functions
	void OnEnable()
	{
		ADUtilServiceManager.onAndroidBackClicked += OnAndroidBack;
		
		// A NextEvolve of 0 marks a unit with no further form, so the screen closes itself as soon
		// as it is enabled.
		if(UnitSoloDisplay.unitdata.getMetaUnit().NextEvolve == 0)
		{
			OnBack();
		}
	}
	
	void OnDisable()
	{
		ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBack;
	}
	
	void Evolve()
	{
		// A failed check has already shown its own popup, so nothing else happens here.
		if (CheckRequirements())
		{
			m_animationlayer.SetActive(true);
			m_evolvelayer.SetActive(false);
			m_animate.Init();
			
			Service.Get<TutorialService>().HideDialogue(true, false);
			Service.Get<HUDService>().SetSlotActive(false);
		}
	}

	void OnLevelUpClick(params object[] data) {
		// The screen hides itself before either hook fires, so handlers that open the level-up
		// view find it inactive.
		gameObject.SetActive(false);

		if(TO_LEVEL_UP != null) {
			TO_LEVEL_UP.InvokeEvent();	
		}
		
		if(BACK_TO_ALL != null) {
			BACK_TO_ALL.InvokeEvent();
		}
	}
	
	bool CheckRequirements()
	{
		Unit meunit = UnitSoloDisplay.unitdata;
		string errorTitle = string.Empty;
		string errorContent = string.Empty;
		string okbtn = Text.Get("BM_UEVL_SUCCESS_OK");
		string levelupbtn = Text.Get("BM_UEVL_SUCCESS_LEVEL");

		// Each check returns at its first failure, so only one popup shows even when several
		// requirements are unmet.
		if (meunit.getMetaUnit().NextEvolve == 0)
		{
			errorTitle = Text.Get("BM_UEVL_ERROR_MAXEVO");
			Service.Get<PopupService>().ShowErrorPopup(errorTitle, string.Empty, ErrorType.OtherErrors, okbtn);
			return false;
		}
		
		// A unit must be exactly at MaxLevel. For example, level 29 with MaxLevel 30 gets a popup
		// whose second button calls OnLevelUpClick.
		if (meunit.GetCurrentLevel() < meunit.getMetaUnit().MaxLevel)
		{
			errorTitle = Text.Get("BM_UEVL_ERROR_MAXLVL");
			errorContent = Text.Get("BM_UEVL_ERROR_MAXLVL_DES");
			Service.Get<PopupService>().ShowGeneraPopupMisc(errorTitle, errorContent, ErrorType.OtherErrors, 
				okbtn, null, levelupbtn, new GalnovoAction(OnLevelUpClick));
			return false;
		}
		
		// Coins are compared with the displayed list's Cost, which is the same amount the
		// animation later deducts.
		if (GameUtility.GetGamePlayer().GetCoins() < m_evolveMatList.Cost) 
		{
			errorTitle = Text.Get("BM_UEVL_ERROR_GOLD");
			errorContent = Text.Get("BM_UEVL_ERROR_GOLD_DES");
			Service.Get<PopupService>().ShowErrorPopup(errorTitle, string.Format(errorContent,m_evolveMatList.Cost), 
				ErrorType.NotEnoughCoins, okbtn);
			return false;
		}

		MEvolutionMaterialRequirement meta_requirements =
			(MEvolutionMaterialRequirement)GameUtility.GetMetaManager().GetMetaObject(
				meunit.getMetaUnit().RarityTier, "evo_material_requirements");

		// The requirement table is chosen by rarity tier and element, and maps an item id to the
		// amount needed.
		Dictionary<uint, int> requirements = meta_requirements.GetEvolutionMaterialRequirement((int)meunit.getMetaUnit().UnitElement);
		foreach (KeyValuePair<uint, int> material_requirement in requirements)
		{
			EvolutionItem mat = GameUtility.GetGamePlayer().GetEvolutionItemFromInventory(material_requirement.Key);
			// An item missing from the inventory counts as having none.
			if (mat == null || mat.amount < material_requirement.Value)
			{
				errorTitle = Text.Get("BM_UEVL_ERROR_MATERIAL_TITLE");
				errorContent = Text.Get("BM_UEVL_ERROR_MATERIAL_CONTENT");
				Service.Get<PopupService>().ShowErrorPopup(errorTitle, string.Format(errorContent), 
					ErrorType.OtherErrors, okbtn);
				return false;
			}
		}

		return true;
	}

	void OnAndroidBack() {
		// Back is ignored during the EVOLVE tutorial step and while the evolve animation layer is
		// showing.
		if(Service.Get<TutorialService>().CurrentTutorialStep != TutorialService.TUTORIALSTEP.EVOLVE 
			&& !m_animationlayer.activeSelf)
		{
			OnBack();
		}
	}
	
	void OnBack()
	{
		if(m_overallDisplay != null)
		{
			m_overallDisplay.SetActive(true);
		}

		if(BACK_TO_ALL != null) {
			BACK_TO_ALL.InvokeEvent();
		}
		
		// The HUD slot hidden in Evolve is turned back on here.
		m_animation.TryPlayClip("Transition_Evolve_back");
		Service.Get<HUDService>().SetSlotActive(true);
	}
	#endregion
}
