/*
 * Drives a rotating dial of three starter units. Start locks the HUD, spaces the dial items along
 * an iTween path and builds one Unit per starter constant. Setting selectedID rewrites the three
 * name labels and orb sprites so that slot 0 names the chosen unit. OnAccept shows a confirm
 * popup, and OnConfirm rebuilds the player's units and formations around the choice. HoldSeconds
 * then waits, plays the capture sound and shows the new-unit animation, whose end callback unlocks
 * the HUD with the same KEY that Start used to lock it.
 */
using System.Collections.Generic;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

public class DialMenuListControl : MonoBehaviour {
  [SerializeField]
  private DialItem[] items;
  [SerializeField]
  private int m_displayCellW = 320;
  private readonly string KEY = "STARTER";

  // Graphical & Text components
  [SerializeField]
  private UISprite[] m_logos;

  [SerializeField]
  private UILabel[] m_labels;

  [SerializeField]
  private GameObject[] m_objs;
  [SerializeField]
  private GameObject[] m_gameobjs;
  /// <summary>
  /// Index into m_selection and BH6Constants.STARTER_UNITS. Values 0 to 2 pick a layout in
  /// SwitchSelected, and -1 makes OnAccept return before any popup.
  /// </summary>
  [SerializeField]
  private int m_selectedid;
  [SerializeField]
  private GameObject m_captureFx;

  /// <summary>
  /// The setter refreshes labels and orbs immediately and reads m_selection, so it must not be set
  /// before Start has built that list.
  /// </summary>
  public int selectedID {
    get { return m_selectedid; }
    set {
      m_selectedid = value;
      SwitchSelected(m_selectedid);
    }
  }

  private HUDService m_HUD;

  // Variables for moving
  private int m_totalCellWidthAndGap;
  private int m_totalDialMenuWidth;

  private float m_pathLength;
  private float m_pathLengthPerItem;

  public GameObject[] CreatedItems {
    get { return m_gameobjs; }
  }

  public int ItemCount {
    get { return items.Length; }
  }
  public int TotalCellWidthAndGap {
    get { return m_totalCellWidthAndGap; }
  }
  public int TotalDialMenuWidth {
    get { return m_totalDialMenuWidth; }
  }
  public float PathLengthPerItem {
    get { return m_pathLengthPerItem; }
  }

  /// <summary>
  /// Rotates text and orb sprites so that slot 0 always shows the selected unit's name and slots 1
  /// and 2 show corporation names, each wrapped in an NGUI colour tag. For example, selected = 1
  /// gives logos blue, red, green. m_labels and m_logos need at least three entries; null entries
  /// are skipped, and a value outside 0 to 2 leaves everything unchanged.
  /// </summary>
  private void SwitchSelected(int selected) {
    switch (selected) {
    case 0:
      if (m_labels[0] != null) {
        m_labels[0].text = Text.Get(m_selection[0].getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR);
      }
      if (m_labels[1] != null) {
        m_labels[1].text = string.Format("[00FF00]{0}[-]", Text.Get("USS_CORPNAME2_SMALL", TextSubjectVerbAgreement.SINGULAR));
      }
      if (m_labels[2] != null) {
        m_labels[2].text = string.Format("[00BFFF]{0}[-]", Text.Get("USS_CORPNAME1_SMALL", TextSubjectVerbAgreement.SINGULAR));
      }


      if (m_logos[0] != null) {
        m_logos[0].spriteName = "red_orbs";
      }
      if (m_logos[1] != null) {
        m_logos[1].spriteName = "green_orbs";
      }
      if (m_logos[2] != null) {
        m_logos[2].spriteName = "blue_orbs";
      }
      break;
    case 1:
      if (m_labels[0] != null) {
        m_labels[0].text = Text.Get(m_selection[1].getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR);
      }
      if (m_labels[1] != null) {
        m_labels[1].text = string.Format("[F7A1B1]{0}[-]", Text.Get("USS_CORPNAME_SMALL", TextSubjectVerbAgreement.SINGULAR));
      }
      if (m_labels[2] != null) {
        m_labels[2].text = string.Format("[00FF00]{0}[-]", Text.Get("USS_CORPNAME2_SMALL", TextSubjectVerbAgreement.SINGULAR));
      }

      if (m_logos[0] != null) {
        m_logos[0].spriteName = "blue_orbs";
      }
      if (m_logos[1] != null) {
        m_logos[1].spriteName = "red_orbs";
      }
      if (m_logos[2] != null) {
        m_logos[2].spriteName = "green_orbs";
      }
      break;
    case 2:
      if (m_labels[0] != null) {
        m_labels[0].text = Text.Get(m_selection[2].getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR);
      }
      if (m_labels[1] != null) {
        m_labels[1].text = string.Format("[00BFFF]{0}[-]", Text.Get("USS_CORPNAME1_SMALL", TextSubjectVerbAgreement.SINGULAR));
      }
      if (m_labels[2] != null) {
        m_labels[2].text = string.Format("[F7A1B1]{0}[-]", Text.Get("USS_CORPNAME_SMALL", TextSubjectVerbAgreement.SINGULAR));
      }

      if (m_logos[0] != null) {
        m_logos[0].spriteName = "green_orbs";
      }
      if (m_logos[1] != null) {
        m_logos[1].spriteName = "blue_orbs";
      }
      if (m_logos[2] != null) {
        m_logos[2].spriteName = "red_orbs";
      }
      break;
    }
  }

  private void Start() {
    m_HUD = Service.Get<HUDService>();
    if (m_HUD != null) {
      m_HUD.SetHUDTitle(Text.Get("USS_HUDTITLE", TextSubjectVerbAgreement.SINGULAR));
      m_HUD.OpenHUD(false);
      m_HUD.Lock(KEY);
    }

    // Widths come from the cell width, so three items at 320 give a total dial width of 960.
    m_totalCellWidthAndGap = m_displayCellW;
    m_totalDialMenuWidth = (items.Length) * (m_totalCellWidthAndGap);
    // The length of the scene path named MyPath is split evenly per item; a length of 900 over
    // three items gives 300 per item.
    m_pathLength = iTween.PathLength(iTweenPath.GetPath("MyPath"));
    m_pathLengthPerItem = m_pathLength / (items.Length);

    for (int i = 0; i < items.Length; ++i) {
      items[i].InitItem(i, new Vector3(i * m_displayCellW, 0, 0), Service.Get<TutorialService>().StarterUnits[i]);
    }

    // m_selection follows BH6Constants.STARTER_UNITS, while the dial items above follow
    // TutorialService.StarterUnits. SwitchSelected and OnAccept both index the constants.
    m_selection = new System.Collections.Generic.List<Unit>();
    for (int i = 0; i < BH6Constants.STARTER_UNITS.Length; ++i) {
      m_selection.Add(new Unit(BH6Constants.STARTER_UNITS[i]));
    }

    // Initialize the orb colors;
    m_selectedid = 0;
    SwitchSelected(m_selectedid);

    m_dialDraggablePanel = GetComponent<DialDraggablePanel>();
  }

  /// <summary>
  /// m_clicked stops a second popup from opening while one is shown. Only OnCancel clears it, so
  /// after a confirm the choice cannot be made again.
  /// </summary>
  private void OnAccept() {
    if (m_clicked) {
      return;
    }

    m_clicked = true;
    if (m_selectedid == -1) {
      return;
    }

    // A fresh Unit for the chosen constant; OnConfirm and HoldSeconds read it later.
    m_selected = new Unit(BH6Constants.STARTER_UNITS[m_selectedid]);

    string title = Text.Get("USS_TITLE", TextSubjectVerbAgreement.SINGULAR);
    string content = string.Format(Text.Get("USS_CONTENT", TextSubjectVerbAgreement.SINGULAR), Text.Get(m_selected.getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR));

    string unitName = Text.Get(m_selected.getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR);
    // Every occurrence of the unit name in the popup text is wrapped in the colour tag for its
    // element. An empty name, or an element outside the three cases, leaves the text plain.
    if (unitName != string.Empty) {
      switch (m_selected.getMetaUnit().UnitElement) {
      case MUnit.enumUnitElement.eRED:
        if (content.Contains(unitName)) {
          content = content.Replace(unitName, "[F7A1B1]" + unitName + "[-]");
        }
        break;
      case MUnit.enumUnitElement.eGREEN:
        if (content.Contains(unitName)) {
          content = content.Replace(unitName, "[00FF00]" + unitName + "[-]");
        }
        break;
      case MUnit.enumUnitElement.eBLUE:
        if (content.Contains(unitName)) {
          content = content.Replace(unitName, "[00BFFF]" + unitName + "[-]");
        }
        break;
      }
    }

    Service.Get<PopupService>().ShowGeneralPopup(title, content,
        ErrorType.OtherErrors, Text.Get("USS_BUTTON_POSITIVE", TextSubjectVerbAgreement.SINGULAR), new GalnovoAction(OnConfirm),
        Text.Get("USS_BUTTON_NEGATIVE", TextSubjectVerbAgreement.SINGULAR), new GalnovoAction(OnCancel), true, true);
  }
  private void OnCancel(params object[] param) {
    m_clicked = false;
  }

  /// <summary>
  /// Replaces the player's whole unit list with three locked squad units chosen by the starter's
  /// unit_id. The branches for ids 61 and 94 use the first two constants, and any other id falls to
  /// the third. Each branch also sends its own tutorial step to analytics.
  /// </summary>
  private void OnConfirm(params object[] param) {
    m_dialDraggablePanel.scale = Vector3.zero;

    // Set starter unit to being in the squad and make them locked.
    GamePlayer gamePlayer = GameUtility.GetGamePlayer();
    List<int> formation = new List<int>() { 0, 0, 0, 0, 0 };
    int[] unit_ids = new int[3];
    gamePlayer.units.Clear();
    Unit unit_0, unit_1, unit_2;
    if (m_selected.unit_id == 61) {
      unit_0 = gamePlayer.AddUnit(BH6Constants.STARTER_UNITS[0], true);
      unit_1 = gamePlayer.AddUnit(22, true);
      unit_2 = gamePlayer.AddUnit(25, true);
      AnalyticsManager.trackTutorial(0, 11);
    } else if (m_selected.unit_id == 94) {
      unit_0 = gamePlayer.AddUnit(BH6Constants.STARTER_UNITS[1], true);
      unit_1 = gamePlayer.AddUnit(13, true);
      unit_2 = gamePlayer.AddUnit(22, true);
      AnalyticsManager.trackTutorial(0, 12);
    } else {
      unit_0 = gamePlayer.AddUnit(BH6Constants.STARTER_UNITS[2], true);
      unit_1 = gamePlayer.AddUnit(13, true);
      unit_2 = gamePlayer.AddUnit(25, true);
      AnalyticsManager.trackTutorial(0, 13);
    }

    // track users who selected a starter bot
    AnalyticsManager.trackStarterBotSelection(m_selected.unit_id);
    AnalyticsManager.trackFirstTimeUserQuestExperience(14, "starter_bot_selected");

    unit_0.isInSquad = true;
    unit_1.isInSquad = true;
    unit_2.isInSquad = true;
    unit_0.is_locked = true;
    unit_1.is_locked = true;
    unit_2.is_locked = true;
    // Convert.ToInt32 throws if an ID lies outside the int range.
    unit_ids[0] = System.Convert.ToInt32(unit_0.ID);
    unit_ids[1] = System.Convert.ToInt32(unit_1.ID);
    unit_ids[2] = System.Convert.ToInt32(unit_2.ID);
    formation[0] = unit_ids[0];
    formation[1] = unit_ids[1];
    formation[2] = unit_ids[2];

    // All five formations are reset to hold only the lead unit, then the current formation is
    // replaced by the three IDs; IDs 7, 8 and 9 give [7, 8, 9, 0, 0].
    gamePlayer.formations.Clear();
    for (int i = 0; i < 5; ++i) {
      gamePlayer.formations.Add(new List<int> {
        (int) unit_0.ID, 0, 0, 0, 0
      });
    }
    gamePlayer.ChangeFormation(gamePlayer.curr_formation_id, formation, true);

    // Static event shared by every instance and separate from the one on UnitStarterSelection. It
    // is raised only after the formation change.
    if (ON_SQUAD_EDITED != null) {
      ON_SQUAD_EDITED.InvokeEvent();
    }
    Service.Get<TutorialService>().EndCurrentTutorial(false);
    AnalyticsManager.trackFirstTimeUserQuestExperience(15, "first_map_view");

    if (m_captureFx != null) {
      m_captureFx.SetActive(true);
    }

    // The HUD stays locked until the animation popup opened by HoldSeconds calls back.
    StartCoroutine(HoldSeconds(2.5f));
  }

  /// <summary>
  /// Runs 2.5 seconds after confirming. The animation popup is shown before other prefabs are
  /// unloaded and a full garbage collection is forced, and m_objs are switched off last, so none of
  /// its entries may be null.
  /// </summary>
  private System.Collections.IEnumerator HoldSeconds(float seconds) {
    yield return new WaitForSeconds(seconds);
    Service.Get<SoundService>().Play("SFX_CARD_CAPTURE");
    Service.Get<PopupService>().ShowNewUnitAnimationPopup(m_selected, new GalnovoAction(OnEndOfAnimation));

    GameUtility.UnloadOtherPrefabs();
    System.GC.Collect();

    foreach (GameObject obj in m_objs) {
      obj.SetActive(false);
    }
  }

  /// <summary>
  /// Uses the same KEY as the Lock in Start, then closes every popup, including the animation one.
  /// </summary>
  private void OnEndOfAnimation(object[] data) {
    if (m_HUD != null) {
      m_HUD.Unlock(KEY);
      m_HUD.OpenHUD(true);
    }

    Service.Get<PopupService>().CloseAllPopups();
  }

  private Unit m_selected;
  private System.Collections.Generic.List<Unit> m_selection;
  private bool m_clicked;
  private DialDraggablePanel m_dialDraggablePanel;

  public static GalnovoAction ON_SQUAD_EDITED;
}
