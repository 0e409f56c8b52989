/*
 * Runs the level-up screen for the unit held in UnitSoloDisplay.unitdata. Picking material units
 * updates UnitSelectedList, recomputes the cost through UnitMaterialList and refreshes five
 * thumbnail slots. Okay asks for confirmation by popup when a rare unit is chosen, and Fuse starts
 * the animation only if the fusion call succeeds. OnLevelUp and OnLevelComplete, raised by the
 * animation classes, clear the selection and redraw the current and new stats. During the level-up
 * tutorial step, selection takes a separate path, and holding a unit or pressing Android back does
 * nothing. Handlers are added in OnEnable and removed in OnDisable.
 */
using EvbeDor;
using UnityExtensions;
using UnityEngine;

public class UnitEnhanceControlLayer : UnitControlLayer
{
	[SerializeField]
	private GameObject m_attention;
	[SerializeField]
	private GameObject[] m_currentLayer = new GameObject[3];
	[SerializeField]
	private GameObject m_animateLevelup;

	[SerializeField]
	private UnitEnhanceAnimation_V2 m_enhanceAnimation;

	[SerializeField]
	private GameObject m_enhancelayer;
	[SerializeField]
	private UnitSlider m_slider;
	[SerializeField]
	private UnitSoloNewDisplay m_newstats;
	[SerializeField]
	private UnitSoloDisplay m_curstats;
	[SerializeField]
	private UILabel m_lvllabel;
	[SerializeField]
	private UnitSellDynamicListHandler m_list;
	
	[SerializeField]
	private UITexture[] m_portrait = new UITexture[5];
	[SerializeField]
	private UITexture[] m_tframe = new UITexture[5];
	[SerializeField]
	private UITexture m_unitTex;
	[SerializeField]
	private UITexture m_frame;

	[SerializeField]
	private GameObject m_sortbutton;
	[SerializeField]
	private UIButton m_choosebutton;

	[SerializeField]
	private Animation m_animation;
	[SerializeField]
	private BoxCollider m_collider;

	public static GalnovoAction ON_FUSE;
	public static GalnovoAction BACK_TO_ALL;

	private static GalnovoAction acs = null;
	/// <summary>
	/// Makes the tutorial advance only once; it is not reset anywhere in this class.
	/// </summary>
	private bool m_updated;

	private TutorialService m_tutorial;
	/// <summary>
	/// Set by InitUnitDisplay; Fuse and OnLevelComplete depend on it having been called.
	/// </summary>
	private Unit m_selectedunit;

	protected override void OnEnable()
	{	
		UnitEnhanceAnimation_V2.ON_ANIMATION_COMPLETED += OnLevelComplete;
		UnitEnhanceAnimation.ON_LEVELUP += OnLevelUp;
		RareUnitWarning.ON_CONFIRM += Fuse;
		DragContent.OnUnitHold += OnUnitHold;
		ADUtilServiceManager.onAndroidBackClicked += OnAndroidBack;

		base.OnEnable ();
		// The choose button stays disabled until something is selected.
		m_choosebutton.SetButtonEnable(false);
		LoadTexture();
	}
	
	protected override void OnDisable()
	{
		UnitEnhanceAnimation_V2.ON_ANIMATION_COMPLETED -= OnLevelComplete;
		UnitEnhanceAnimation.ON_LEVELUP -= OnLevelUp;
		RareUnitWarning.ON_CONFIRM -= Fuse;
		DragContent.OnUnitHold -= OnUnitHold;
		ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBack;

		base.OnDisable ();
	}

	void Start()
	{
		m_tutorial = Service.Get<TutorialService>();
	}

	public void InitUnitDisplay(Unit unit)
	{
		m_selectedunit = unit;

		if (m_lvllabel != null) 
		{
			var level = m_selectedunit.GetCurrentLevel();
			// At max level this shows the max-level text; otherwise it shows the level prefix
			// followed by the number.
			m_lvllabel.text = level == m_selectedunit.getMetaUnit().MaxLevel
				? Text.Get("THUMB_MAXLEVEL", TextSubjectVerbAgreement.SINGULAR)
				: Text.Get("QUEST_PB_SQUAD_LEVEL", TextSubjectVerbAgreement.SINGULAR) + m_selectedunit.GetCurrentLevel();
		}

		InitCurrentDisplay();

		if (m_newstats != null) 
		{
			m_newstats.Init (unit);
			m_newstats.DisplayData();
		}

		if (m_slider != null) 
		{
			m_slider.SetData (unit, 0, true);
		}
	}

	private void InitCurrentDisplay()
	{
		var unit = UnitSoloDisplay.unitdata;
		// The display gets a new Unit built from the shared unitdata, not the shared instance
		// itself.
		var copy = new Unit (unit);
		m_curstats.displayUnit = copy;
		m_curstats.DisplayData ();
	}

	private void LoadTexture()
	{
		m_frame.SetTexture(UnitSoloDisplay.unitdata.GetBigFrameTexture(), false);
		m_unitTex.SetTexture(GameUtility.GetIconThumbnailTextureForUnit(UnitSoloDisplay.unitdata), false);
	}

	protected override void OnUnitSelected(object[] param)
	{
		// In the tutorial, the unit is added directly, skipping the base handler, and only if its
		// ID is not already a value in m_curDict.
		if(m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.LEVELUP)
		{
			m_cur = (UnitDragContent)param[0];
			if (!m_curDict.ContainsValue(m_cur.UnitData.ID))
			{
				UnitSelectedList.AddUnitToList(m_cur.UnitData);
				UpdateKeys();
				RefreshCountList();
			}

			var list = m_selectedList as UnitMaterialList;
			list.ComputeCost();

			if(!m_updated)
			{
				m_tutorial.ForwardProgress();
				m_updated = true;
				
				m_choosebutton.SetButtonEnable(true);
			}
		}
		else
		{
			base.OnUnitSelected(param);
			var list = m_selectedList as UnitMaterialList;
			list.ComputeCost();

			// The button is enabled exactly when the selection is non-empty.
			if (UnitSelectedList.selectedList.Count == 0)
			{
				m_choosebutton.SetButtonEnable(false);
			}
			else
			{
				m_choosebutton.SetButtonEnable(true);
			}
		}
		
		Refresh();
	}

	private void OnBack(params object[] data)
	{
		m_list.Refresh();
	}
	private void OnUnitHold(params object[] data)
	{
		if(m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.LEVELUP)
		{
			return;
		}
		// data[1] is cast to the held Unit.
		GameUtility.LaunchUnitDetailDisplay((Unit)data[1], null, false, false);
	}
	
	private void Refresh()
	{
		var list = UnitSelectedList.selectedList;
		// With no selection, every frame is hidden and every portrait is reset to the empty
		// avatar.
		if (list.Count == 0)
		{
			var path = "Textures/UnitThumbNails/avatar_empty";
			Texture thumbnail = Resources.Load<Texture>(path);

			for (int i = 0; i < m_tframe.Length; ++i)
			{
				m_tframe[i].gameObject.SetActive(false);
				m_portrait[i].SetTexture(thumbnail, false);
			}
			
			return;
		}
		
		int middle = 0;
		// Slots are filled by index, so the selection must not exceed m_tframe.Length. Example:
		// with 3 units, slots 0 to 2 show them and slots 3 and 4 reset to empty.
		for (; middle < list.Count; ++middle)
		{
			if (m_tframe[middle] != null)
			{
				m_tframe[middle].gameObject.SetActive (true);

				DisplayUnit(list[middle], m_portrait[middle], m_tframe[middle]);
			}
		}

		var path2 = "Textures/UnitThumbNails/avatar_empty";
		Texture thumbnail2 = Resources.Load<Texture>(path2);
		for (int i = middle; i < m_tframe.Length; ++i)
		{
			if (m_tframe[middle] != null)
			{
				m_tframe[i].gameObject.SetActive(false);
				m_portrait[i].SetTexture(thumbnail2, false);
			}
		}
	}

	private void DisplayUnit(Unit unitdata, UITexture thumbnail, UITexture frame)
	{	
		if (thumbnail != null)
		{
			thumbnail.SetTexture(unitdata.GetIconThumbnailTexture(), false);
		}

		if (frame != null)
		{
			frame.SetTexture(unitdata.GetSmallFrameTexture(), false);
		}
	}

	private void Clear()
	{
		ClearList ();
		UnitSelectedList.selectedList.Clear ();

		var list = m_selectedList as UnitMaterialList;
		list.ComputeCost ();

		m_choosebutton.SetButtonEnable(false);
		// Clearing the selection also clears the rare flag, so the next Okay skips the popup.
		UnitSelectedList.rareUnit = false;
		
		Refresh ();
	}

	void OnAndroidBack()
	{
		// Back is allowed only outside the tutorial and while no level-up animation is showing.
		if (m_tutorial.CurrentTutorialStep != TutorialService.TUTORIALSTEP.LEVELUP &&
		    !m_enhanceAnimation.gameObject.activeSelf)
		{
			Back();
		}
	}
	
	private void Back()
	{
		m_animation.TryPlayClip ("Transition_Levelup_back");
		// Other listeners, such as the unit grid, refresh on this event.
		BACK_TO_ALL.InvokeEvent();

		UnitSelectedList.ClearList();
		Refresh();

		var service = Service.Get<HUDService>();
		service.SetSlotActive(true);
		service.OpenHUD(true, HUDService.HUDType.Bottom);
	}

	private void DisplayCurrentLayer(bool value)
	{
		for (int i = 0; i < m_currentLayer.Length; ++i)
		{
			m_currentLayer[i].SetActive(value);
		}
	}

	private void Okay()
	{
		// A rare material first lists the selection and asks for confirmation; Fuse runs only on
		// OK.
		if (UnitSelectedList.rareUnit)
		{
			var list = m_selectedList as UnitMaterialList;
			list.DisplaySelectedList ();
			var popup = Service.Get<PopupService>();
			var ok = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
			popup.ShowGeneralPopup(Text.Get("BM_USL_ATT_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("BM_USL_ATT_DES", TextSubjectVerbAgreement.SINGULAR) + "\n"+ Text.Get("BM_USL_ATT_DESB", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors,
			                       ok, 
			                       action=> { popup.CloseTopestPopup(); Fuse();},
			                       Text.Get("BUTTON_CANCEL", TextSubjectVerbAgreement.SINGULAR), 
			                       action => { popup.CloseTopestPopup();},false);
			
		}
		else
		{
			Fuse();
		}

		// The dialogue is hidden as soon as Okay runs, whether or not the popup is later
		// confirmed.
		if(m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.LEVELUP)
		{
			m_tutorial.HideDialogue(true); //Hide
		}
	}

	
	private void OnLevelUp(params object[] data)
	{
		// Layers 0 and 1 are hidden and layer 2 is shown.
		m_currentLayer[0].SetActive (false);
		m_currentLayer[1].SetActive (false);
		m_currentLayer[2].SetActive (true);

		Service.Get<HUDService>().OpenHUD(false, HUDService.HUDType.Bottom);
		m_slider.StartLevelUp ();

		m_list.Refresh ();
		Clear ();

		m_collider.enabled = true;
		m_sortbutton.SetActive (false);
	}

	/// <summary>
	/// The optional parameter lets this method also serve as the RareUnitWarning.ON_CONFIRM
	/// handler. If the fusion call fails, only the attention object and the HUD slot change.
	/// </summary>
	private void Fuse(object[] data = null)
	{
		m_attention.SetActive (false);
		
		// The animation receives the selected unit before the fusion call.
		m_enhanceAnimation.SetInitialData (m_selectedunit);

		var list = m_selectedList as UnitMaterialList;
		if (list.FuseUnitInList ())
		{
			m_animateLevelup.SetActive (true);
			m_enhancelayer.SetActive (false);

			Service.Get<HUDService>().OpenHUD(false, HUDService.HUDType.Bottom); 
			m_enhanceAnimation.Init();
		}

		Service.Get<HUDService>().SetSlotActive(false);
	}

	private void OnLevelComplete(object[] data)
	{
		if(m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.LEVELUP)
		{
			m_tutorial.ForwardProgress();
			m_tutorial.HideDialogue(false);
		}

		Service.Get<HUDService>().OpenHUD(false, HUDService.HUDType.Bottom); 

		m_list.Refresh ();
		m_choosebutton.SetButtonEnable(false);
		ClearList ();

		UnitSelectedList.selectedList.Clear ();

		Refresh ();

		// The current stats are redrawn from unitdata after the fusion.
		InitCurrentDisplay ();

		DisplayCurrentLayer (true);

		m_newstats.Init (m_selectedunit);
		m_newstats.DisplayData ();
		
		m_choosebutton.SetButtonEnable(false);
	}
}
