/*
 * Runs the fixed three-slot starter screen. Start locks the HUD, builds three placeholder units
 * from TutorialService.StarterUnits, loads and places their models in parallel, and fills the name
 * labels. A click on a slot sets m_selected and uncovers that slot. OnChoose asks for
 * confirmation, and OnConfirm unlocks the HUD, rebuilds the player's locked three-unit squad and
 * formations, ends the tutorial and closes the popup.
 */
using System.Collections.Generic;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

public class UnitStarterSelection : MonoBehaviour {
  [SerializeField]
  private GameObject[] m_slots;
  [SerializeField]
  private UILabel[] m_names;
  [SerializeField]
  private GameObject[] m_covers;
  private TutorialService m_service;
  private HUDService m_HUD;

  // Units and their parent nodes to spawn. In order
  private Unit[] m_starterUnits;

  // Private variable to hold which unit is selected
  private Unit m_selected;

  // Delegate
  public static GalnovoAction ON_SQUAD_EDITED;

  /// <summary>
  /// The same key is used for the Lock in Start and the Unlock in OnConfirm.
  /// </summary>
  private readonly string KEY = "STARTER";

  private void Start() {
    m_service = Service.Get<TutorialService>();
    m_HUD = Service.Get<HUDService>();
    m_HUD.OpenHUD(false);
    m_HUD.Lock(KEY);

    // Needs at least three starter ids. The units get ID 0 because only unit_id and their metadata
    // are read here.
    System.Collections.Generic.List<uint> SKU_Units = m_service.StarterUnits;
    ParallelTasks tasks = new ParallelTasks(this);

    m_starterUnits = new Unit[3];
    m_starterUnits[0] = new Unit { ID = 0, unit_id = SKU_Units[0] };
    tasks.addTask(_DisplayData(m_starterUnits[0], m_slots[0]));

    // Labels follow the on-screen order rather than the array order: label 1 names unit 2 and
    // label 2 names unit 1, matching the g and fallback branches of OnUnitSelected.
    if (m_names[0] != null) {
      m_names[0].text = Text.Get(m_starterUnits[0].getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR);
    }

    m_starterUnits[1] = new Unit { ID = 0, unit_id = SKU_Units[1] };
    tasks.addTask(_DisplayData(m_starterUnits[1], m_slots[1]));

    if (m_names[2] != null) {
      m_names[2].text = Text.Get(m_starterUnits[1].getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR);
    }

    m_starterUnits[2] = new Unit { ID = 0, unit_id = SKU_Units[2] };
    tasks.addTask(_DisplayData(m_starterUnits[2], m_slots[2]));

    if (m_names[1] != null) {
      m_names[1].text = Text.Get(m_starterUnits[2].getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR);
    }

    // All three model loads run together, and the first unit is preselected so OnChoose works
    // without a click.
    tasks.Start();
    m_selected = m_starterUnits[0];

    if (m_HUD != null) {
      m_HUD.SetHUDTitle(Text.Get("USS_HUDTITLE", TextSubjectVerbAgreement.SINGULAR));
    }
  }

  /// <summary>
  /// If the full prefab is not available, loads the unit's bundle and waits until it is done, then
  /// looks again. A prefab that is still missing only logs an error and leaves the slot empty.
  /// </summary>
  private System.Collections.IEnumerator _DisplayData(Unit unit, GameObject parent) {
    var prefab = unit.GetFullUnitPrefab();
    if (prefab == null) {
      var assetservice = Service.Get<UnitAssetService>();
      yield return this.StartTask(assetservice.loadSingleUnitFlow(unit.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.NB, false, false)).UntilDone;
    }

    prefab = unit.GetFullUnitPrefab();
    if (prefab == null) {
      D.Error("Animation cannot be found");
    }
    else {
      var unit_object = Instantiate(prefab, prefab.transform.position, prefab.transform.rotation) as GameObject;
      unit_object.SetActive(true);
      // Assigning parent keeps the world transform, so without a PrefabAnchorPoint the model keeps
      // the prefab's placement. With one, its scale and local offset are applied.
      unit_object.transform.parent = parent.transform;
      var anchorpoint = unit_object.GetComponent<PrefabAnchorPoint>();

      if (anchorpoint != null) {
        unit_object.transform.localScale = new Vector3(anchorpoint.scaleX, anchorpoint.scaleY, 1);
        unit_object.transform.localPosition = new Vector3(anchorpoint.x, anchorpoint.y, 0);
      }
    }
  }

  /// <summary>
  /// Chooses by the clicked object's name: r picks unit 0 and cover 0, g picks unit 2 and cover 1,
  /// and any other name picks unit 1 and cover 2. The chosen slot's cover is hidden and the other
  /// two are shown.
  /// </summary>
  private void OnUnitSelected(GameObject objclicked) {
    if (objclicked.name == "r") {
      m_selected = m_starterUnits[0];
      m_covers[0].SetActive(false);
      m_covers[1].SetActive(true);
      m_covers[2].SetActive(true);
    }
    else if (objclicked.name == "g") {
      m_selected = m_starterUnits[2];
      m_covers[0].SetActive(true);
      m_covers[1].SetActive(false);
      m_covers[2].SetActive(true);
    }
    else {
      m_selected = m_starterUnits[1];
      m_covers[0].SetActive(true);
      m_covers[1].SetActive(true);
      m_covers[2].SetActive(false);
    }
  }

  /// <summary>
  /// Builds the same confirm popup as the dial screen, but with a different red tag for red units
  /// and no action passed for the negative button.
  /// </summary>
  private void OnChoose() {
    if (m_selected == null) {
      return;
    }

    string title = Text.Get("USS_TITLE", TextSubjectVerbAgreement.SINGULAR);
    string content = string.Format(Text.Get("USS_CONTENT", TextSubjectVerbAgreement.SINGULAR), Text.Get(m_selected.getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR));

    string unitName = Text.Get(m_selected.getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR);
    if (unitName != string.Empty) {
      switch (m_selected.getMetaUnit().UnitElement) {
      case MUnit.enumUnitElement.eRED:
        if (content.Contains(unitName)) {
          content = content.Replace(unitName, "[DC143C]" + unitName + "[-]");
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
        Text.Get("USS_BUTTON_NEGATIVE", TextSubjectVerbAgreement.SINGULAR), null, true, false);
  }

  /// <summary>
  /// Unlocks the HUD before anything else, then rebuilds the squad as the dial screen does. The
  /// unit_id picks one of three fixed trios, all three units are locked into the squad, and
  /// analytics records the matching step.
  /// </summary>
  private void OnConfirm(params object[] param) {
    m_HUD.Unlock(KEY);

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
    unit_ids[0] = System.Convert.ToInt32(unit_0.ID);
    unit_ids[1] = System.Convert.ToInt32(unit_1.ID);
    unit_ids[2] = System.Convert.ToInt32(unit_2.ID);
    formation[0] = unit_ids[0];
    formation[1] = unit_ids[1];
    formation[2] = unit_ids[2];

    // Every formation starts with only the lead unit, and the current formation then gets all
    // three IDs.
    gamePlayer.formations.Clear();
    for (int i = 0; i < 5; ++i) {
      gamePlayer.formations.Add(new List<int> {
        (int) unit_0.ID, 0, 0, 0, 0
      });
    }

    gamePlayer.ChangeFormation(gamePlayer.curr_formation_id, formation, true);

    if (ON_SQUAD_EDITED != null) {
      ON_SQUAD_EDITED.InvokeEvent();
    }

    // The confirm popup is closed directly here, and the HUD reopens at once because no capture
    // animation follows.
    Service.Get<TutorialService>().EndCurrentTutorial(false);
    Service.Get<PopupService>().CloseTopestPopup(false);
    m_HUD.OpenHUD(true);
    AnalyticsManager.trackFirstTimeUserQuestExperience(15, "first_map_view");
  }
}
