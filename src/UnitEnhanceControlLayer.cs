/*
 * Runs the level-up screen for the unit held in UnitSoloDisplay.unitdata. Material units picked in
 * the list are gathered in the static UnitSelectedList and shown in five portrait slots. Okay
 * warns about rare materials before Fuse hands the selection to the material list. A successful
 * fuse swaps to the animation layer. The animation's level-up event then clears the selection, and
 * its completion event rebuilds the displays. Leaving through Back or a forced evolve raises
 * BACK_TO_ALL, which makes the unit list screens rebuild. During the LEVELUP tutorial step,
 * selection, the hold-to-view action and the Android back button all behave differently.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

public class UnitEnhanceControlLayer : UnitControlLayer
{
    [SerializeField]
    private GameObject m_attention;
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
    private UITexture m_unitTex;
    [SerializeField]
    private UITexture m_frame;
    [SerializeField]
    private GameObject m_sortbutton;
    /// <summary>
    /// Three layer objects. OnLevelUp shows only the third one; DisplayCurrentLayer shows or hides
    /// all three.
    /// </summary>
    [SerializeField]
    private GameObject[] m_currentLayer = new GameObject[3];
    [SerializeField]
    private UIButton m_choosebutton;
    /// <summary>
    /// The five portrait and frame slots used by Refresh; selected units fill them from index 0.
    /// </summary>
    [SerializeField]
    private UITexture[] m_portrait = new UITexture[5];
    [SerializeField]
    private UITexture[] m_tframe = new UITexture[5];
    [SerializeField]
    private Animation m_animation;
    [SerializeField]
    private BoxCollider m_collider;
    /// <summary>
    /// Set on the first material picked in the tutorial, so that the tutorial is moved forward only
    /// once.
    /// </summary>
    private bool m_updated;
    private TutorialService m_tutorial;
    private Unit m_selectedunit;
    public static GalnovoAction ON_FUSE;
    public static GalnovoAction BACK_TO_ALL;
    private static GalnovoAction dws;

    private void Back()
    {
        this.m_animation.TryPlayClip("Transition_Levelup_back");
        this.ResetData();
    }

    /// <summary>
    /// Empties both the base list and the static selection. It recomputes the cost, disables the
    /// choose button and clears the rare flag, so that no warning carries over to the next fuse.
    /// </summary>
    private void Clear()
    {
        this.ClearList();
        UnitSelectedList.selectedList.Clear();
        ((UnitMaterialList) this.m_selectedList).ComputeCost();
        this.m_choosebutton.SetButtonEnable(false, true, new Color(), new Color());
        UnitSelectedList.rareUnit = false;
        this.Refresh();
    }

    /// <summary>
    /// Closes the level-up animation, plays the forced transition to evolve, and then resets the
    /// shared selection through ResetData.
    /// </summary>
    public void CloseThenOpenEvolveScreen()
    {
        this.m_animateLevelup.GetComponent<UnitEnhanceAnimation_V2>().Exit();
        this.m_animation.TryPlayClip("Transition_Evolve_Forced");
        this.ResetData();
    }

    private void DisplayCurrentLayer(bool value)
    {
        for (int i = 0; i < this.m_currentLayer.Length; i++)
        {
            this.m_currentLayer[i].SetActive(value);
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

    /// <summary>
    /// Hides the attention marker and passes the selected unit to the animation before it calls
    /// FuseUnitInList. The layers switch only when that call returns true. The HUD slot is
    /// deactivated in both cases.
    /// </summary>
    private void Fuse(object[] data = null)
    {
        this.m_attention.SetActive(false);
        this.m_enhanceAnimation.SetInitialData(this.m_selectedunit);
        if (((UnitMaterialList) this.m_selectedList).FuseUnitInList())
        {
            this.m_animateLevelup.SetActive(true);
            this.m_enhancelayer.SetActive(false);
            EvbeDor.Service.Get<HUDService>().OpenHUD(false, HUDService.HUDType.Bottom);
            this.m_enhanceAnimation.Init();
        }
        EvbeDor.Service.Get<HUDService>().SetSlotActive(false);
    }

    /// <summary>
    /// Wraps the shared unit in a new Unit instance for the current-stats display.
    /// </summary>
    private void InitCurrentDisplay()
    {
        Unit unitdata = UnitSoloDisplay.unitdata;
        Unit displayCopy = new Unit(unitdata);
        this.m_curstats.displayUnit = displayCopy;
        this.m_curstats.DisplayData();
    }

    /// <summary>
    /// The label shows the max-level text when the current level equals MaxLevel. Otherwise it
    /// shows the level prefix followed by the number; for example, level 12 of 50 gives the prefix
    /// and "12".
    /// </summary>
    public void InitUnitDisplay(Unit unit)
    {
        this.m_selectedunit = unit;
        if (this.m_lvllabel != null)
        {
            int currentLevel = this.m_selectedunit.GetCurrentLevel();
            this.m_lvllabel.text = (currentLevel != this.m_selectedunit.getMetaUnit().MaxLevel) ? (Text.Get("QUEST_PB_SQUAD_LEVEL", TextSubjectVerbAgreement.SINGULAR) + this.m_selectedunit.GetCurrentLevel()) : Text.Get("THUMB_MAXLEVEL", TextSubjectVerbAgreement.SINGULAR);
            this.m_lvllabel.SetLocalizedText(this.m_lvllabel.text, true, new object[0]);
        }
        this.InitCurrentDisplay();
        if (this.m_newstats != null)
        {
            this.m_newstats.Init(unit);
            this.m_newstats.DisplayData();
        }
        if (this.m_slider != null)
        {
            this.m_slider.SetData(unit, 0, true);
        }
    }

    /// <summary>
    /// Reads UnitSoloDisplay.unitdata, so that unit must already be set when the layer is enabled.
    /// </summary>
    private void LoadTexture()
    {
        this.m_frame.SetTexture(UnitSoloDisplay.unitdata.GetBigFrameTexture(), false);
        this.m_unitTex.SetTexture(GameUtility.GetIconThumbnailTextureForUnit(UnitSoloDisplay.unitdata), false);
    }

    /// <summary>
    /// The back button is ignored during the LEVELUP tutorial step and while the animation object
    /// is active.
    /// </summary>
    private void OnAndroidBack()
    {
        if ((this.m_tutorial.CurrentTutorialStep != TutorialService.TUTORIALSTEP.LEVELUP) && !this.m_enhanceAnimation.gameObject.activeSelf)
        {
            this.Back();
        }
    }

    private void OnBack(params object[] data)
    {
        this.m_list.Refresh();
    }

    protected override void OnDisable()
    {
        UnitEnhanceAnimation_V2.ON_ANIMATION_COMPLETED -= new GalnovoAction(this.OnLevelComplete);
        UnitEnhanceAnimation.ON_LEVELUP -= new GalnovoAction(this.OnLevelUp);
        RareUnitWarning.ON_CONFIRM -= new GalnovoAction(this.Fuse);
        DragContent.OnUnitHold -= new GalnovoAction(this.OnUnitHold);
        ADUtilServiceManager.onAndroidBackClicked -= new Action(this.OnAndroidBack);
        base.OnDisable();
    }

    /// <summary>
    /// Rare-warning confirmations are routed to Fuse. The choose button starts disabled until a
    /// material is picked.
    /// </summary>
    protected override void OnEnable()
    {
        UnitEnhanceAnimation_V2.ON_ANIMATION_COMPLETED += new GalnovoAction(this.OnLevelComplete);
        UnitEnhanceAnimation.ON_LEVELUP += new GalnovoAction(this.OnLevelUp);
        RareUnitWarning.ON_CONFIRM += new GalnovoAction(this.Fuse);
        DragContent.OnUnitHold += new GalnovoAction(this.OnUnitHold);
        ADUtilServiceManager.onAndroidBackClicked += new Action(this.OnAndroidBack);
        base.OnEnable();
        this.m_choosebutton.SetButtonEnable(false, true, new Color(), new Color());
        this.LoadTexture();
    }

    /// <summary>
    /// Runs when the animation finishes. It moves the tutorial forward, rebuilds the list, empties
    /// the selection and slots, and rebuilds the current and new stats for the selected unit with
    /// all three layers shown.
    /// </summary>
    private void OnLevelComplete(object[] data)
    {
        if (this.m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.LEVELUP)
        {
            this.m_tutorial.ForwardProgress();
            this.m_tutorial.HideDialogue(false, false);
        }
        EvbeDor.Service.Get<HUDService>().OpenHUD(false, HUDService.HUDType.Bottom);
        this.m_list.Refresh();
        this.m_choosebutton.SetButtonEnable(false, true, new Color(), new Color());
        this.ClearList();
        UnitSelectedList.selectedList.Clear();
        this.Refresh();
        this.InitCurrentDisplay();
        this.DisplayCurrentLayer(true);
        this.m_newstats.Init(this.m_selectedunit);
        this.m_newstats.DisplayData();
        this.m_choosebutton.SetButtonEnable(false, true, new Color(), new Color());
    }

    /// <summary>
    /// Runs when the unit levels up during the animation. It shows only the third layer, starts the
    /// slider's level-up, and clears the selection through Clear.
    /// </summary>
    private void OnLevelUp(params object[] data)
    {
        this.m_currentLayer[0].SetActive(false);
        this.m_currentLayer[1].SetActive(false);
        this.m_currentLayer[2].SetActive(true);
        EvbeDor.Service.Get<HUDService>().OpenHUD(false, HUDService.HUDType.Bottom);
        this.m_slider.StartLevelUp();
        this.m_list.Refresh();
        this.Clear();
        this.m_collider.enabled = true;
        this.m_sortbutton.SetActive(false);
    }

    /// <summary>
    /// In the LEVELUP tutorial step, a unit is only ever added and is skipped if its ID is already
    /// among m_curDict's values. Otherwise the base class handles the selection, and the choose
    /// button is enabled only while the selection is non-empty. In both branches the cost and the
    /// portraits are refreshed.
    /// </summary>
    protected override void OnUnitSelected(object[] param)
    {
        if (this.m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.LEVELUP)
        {
            this.m_cur = (UnitDragContent) param[0];
            if (!this.m_curDict.ContainsValue(this.m_cur.UnitData.ID))
            {
                UnitSelectedList.AddUnitToList(this.m_cur.UnitData);
                this.UpdateKeys();
                this.RefreshCountList();
            }
            ((UnitMaterialList) this.m_selectedList).ComputeCost();
            if (!this.m_updated)
            {
                this.m_tutorial.ForwardProgress();
                this.m_updated = true;
                this.m_choosebutton.SetButtonEnable(true, true, new Color(), new Color());
            }
        }
        else
        {
            base.OnUnitSelected(param);
            ((UnitMaterialList) this.m_selectedList).ComputeCost();
            if (UnitSelectedList.selectedList.Count == 0)
            {
                this.m_choosebutton.SetButtonEnable(false, true, new Color(), new Color());
            }
            else
            {
                this.m_choosebutton.SetButtonEnable(true, true, new Color(), new Color());
            }
        }
        this.Refresh();
    }

    private void OnUnitHold(params object[] data)
    {
        if (this.m_tutorial.CurrentTutorialStep != TutorialService.TUTORIALSTEP.LEVELUP)
        {
            // The hold event is expected to carry the held Unit at index 1.
            GameUtility.LaunchUnitDetailDisplay((Unit) data[1], null, false, false);
        }
    }

    /// <summary>
    /// When a rare unit is among the materials, a popup is shown: confirming runs Fuse and
    /// cancelling only closes the popup. The tutorial dialogue is hidden straight away in both
    /// branches and does not wait for the popup.
    /// </summary>
    private void Okay()
    {
        if (UnitSelectedList.rareUnit)
        {
            ((UnitMaterialList) this.m_selectedList).DisplaySelectedList();
            PopupService service = EvbeDor.Service.Get<PopupService>();
            string decision = Text.Get("BUTTON_OK", TextSubjectVerbAgreement.SINGULAR);
            service.ShowGeneralPopup(Text.Get("BM_USL_ATT_TITLE", TextSubjectVerbAgreement.SINGULAR), Text.Get("BM_USL_ATT_DES", TextSubjectVerbAgreement.SINGULAR) + "\n" + Text.Get("BM_USL_ATT_DESB", TextSubjectVerbAgreement.SINGULAR), ErrorType.OtherErrors, decision, delegate (object[] action) {
                EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
                this.Fuse(null);
            }, Text.Get("BUTTON_CANCEL", TextSubjectVerbAgreement.SINGULAR), delegate (object[] action) {
                EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
            }, false, false);
        }
        else
        {
            this.Fuse(null);
        }
        if (this.m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.LEVELUP)
        {
            this.m_tutorial.HideDialogue(true, false);
        }
    }

    /// <summary>
    /// With no selection, all five slots are hidden and show the empty avatar. Otherwise the first
    /// N slots show the selected units and the rest are emptied. For example, 3 selected units fill
    /// slots 0 to 2 and empty slots 3 and 4.
    /// </summary>
    private void Refresh()
    {
        List<Unit> selectedList = UnitSelectedList.selectedList;
        if (selectedList.Count == 0)
        {
            string path = "Textures/UnitThumbNails/avatar_empty";
            Texture texture = Resources.Load<Texture>(path);
            for (int i = 0; i < this.m_tframe.Length; i++)
            {
                this.m_tframe[i].gameObject.SetActive(false);
                this.m_portrait[i].SetTexture(texture, false);
            }
        }
        else
        {
            int j = 0;
            while (j < selectedList.Count)
            {
                if (this.m_tframe[j] != null)
                {
                    this.m_tframe[j].gameObject.SetActive(true);
                    this.DisplayUnit(selectedList[j], this.m_portrait[j], this.m_tframe[j]);
                }
                j++;
            }
            string path = "Textures/UnitThumbNails/avatar_empty";
            Texture texture = Resources.Load<Texture>(path);
            for (int k = j; k < this.m_tframe.Length; k++)
            {
                if (this.m_tframe[k] != null)
                {
                    this.m_tframe[k].gameObject.SetActive(false);
                    this.m_portrait[k].SetTexture(texture, false);
                }
            }
        }
    }

    /// <summary>
    /// BACK_TO_ALL is raised before the selection is cleared. UnitDynamicListHandler listens to
    /// this event and rebuilds its list.
    /// </summary>
    private void ResetData()
    {
        if (BACK_TO_ALL != null)
        {
            BACK_TO_ALL(new object[0]);
        }
        UnitSelectedList.ClearList();
        this.Refresh();
        EvbeDor.Service.Get<HUDService>().SetSlotActive(true);
        EvbeDor.Service.Get<HUDService>().OpenHUD(true, HUDService.HUDType.Bottom);
    }

    /// <summary>
    /// m_tutorial is only set here. The handlers subscribed in OnEnable read it, so they depend on
    /// Start having already run.
    /// </summary>
    private void Start()
    {
        this.m_tutorial = EvbeDor.Service.Get<TutorialService>();
    }
}
