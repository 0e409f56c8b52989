/*
 * Presents three starter units in fixed slots for the tutorial. Start locks the HUD under KEY,
 * builds placeholder Units from TutorialService.StarterUnits, and loads each unit's full prefab
 * into its slot in parallel. OnUnitSelected receives clicks by slot object name and moves the
 * selection and covers. OnChoose opens a confirmation popup whose positive button runs OnConfirm.
 * OnConfirm unlocks the HUD, replaces the player's units and formations with a fixed three-unit
 * squad, raises ON_SQUAD_EDITED, ends the tutorial and closes the popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class UnitStarterSelection : MonoBehaviour
{
	[SerializeField]
	private GameObject[] m_slots;

	[SerializeField]
	private UILabel[] m_names;

	/// <summary>
	/// OnUnitSelected hides exactly one cover: the one at the same index as the chosen unit's name
	/// label.
	/// </summary>
	[SerializeField]
	private GameObject[] m_covers;

	private TutorialService m_service;

	private HUDService m_HUD;

	private Unit[] m_starterUnits;

	private Unit m_selected;

	public static GalnovoAction ON_SQUAD_EDITED;

	/// <summary>
	/// Locks the HUD in Start and unlocks it in OnConfirm.
	/// </summary>
	private readonly string KEY = "STARTER";
	
	private void Start()
	{
		this.m_service = EvbeDor.Service.Get<TutorialService>();
		this.m_HUD = EvbeDor.Service.Get<HUDService>();
		// HUDService is used here without a null check, so it must be registered before this Start
		// runs; the later check guards only the title.
		this.m_HUD.OpenHUD(false, HUDService.HUDType.Both);
		this.m_HUD.Lock(this.KEY);
		List<uint> starterUnits = this.m_service.StarterUnits;
		ParallelTasks parallelTasks = new ParallelTasks(this);
		// The placeholders carry ID 0 and a unit_id, which is what the meta-data and prefab
		// lookups read. StarterUnits needs at least three entries.
		this.m_starterUnits = new Unit[3];
		this.m_starterUnits[0] = new Unit
		{
			ID = 0u,
			unit_id = starterUnits[0]
		};
		parallelTasks.addTask(this._DisplayData(this.m_starterUnits[0], this.m_slots[0]));
		if (this.m_names[0] != null)
		{
			this.m_names[0].text = Text.Get(this.m_starterUnits[0].getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR);
		}
		this.m_starterUnits[1] = new Unit
		{
			ID = 0u,
			unit_id = starterUnits[1]
		};
		parallelTasks.addTask(this._DisplayData(this.m_starterUnits[1], this.m_slots[1]));
		// The names are crossed: starter 1's name goes into label 2 and starter 2's into label 1,
		// matching the cover indices used in OnUnitSelected.
		if (this.m_names[2] != null)
		{
			this.m_names[2].text = Text.Get(this.m_starterUnits[1].getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR);
		}
		this.m_starterUnits[2] = new Unit
		{
			ID = 0u,
			unit_id = starterUnits[2]
		};
		parallelTasks.addTask(this._DisplayData(this.m_starterUnits[2], this.m_slots[2]));
		if (this.m_names[1] != null)
		{
			this.m_names[1].text = Text.Get(this.m_starterUnits[2].getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR);
		}
		// The three display coroutines start together, and only after all of them are queued.
		parallelTasks.Start();
		// Defaults to the first starter, so OnChoose works without a click.
		this.m_selected = this.m_starterUnits[0];
		if (this.m_HUD != null)
		{
			this.m_HUD.SetHUDTitle(Text.Get("USS_HUDTITLE", TextSubjectVerbAgreement.SINGULAR));
		}
	}

	private IEnumerator _DisplayData(Unit unit, GameObject parent)
	{
		// If the prefab is not yet available, waits for the asset service to load the unit's
		// bundle, then looks it up again. A prefab that is still missing is logged, and the slot
		// stays empty.
		GameObject prefab = unit.GetFullUnitPrefab();
		if (prefab == null)
		{
			UnitAssetService assetservice = EvbeDor.Service.Get<UnitAssetService>();
			yield return this.StartTask(assetservice.loadSingleUnitFlow(unit.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.NB, false, false)).UntilDone;
		}
		prefab = unit.GetFullUnitPrefab();
		if (prefab == null)
		{
			D.Error("Animation cannot be found", false);
		}
		else
		{
			GameObject unit_object = UnityEngine.Object.Instantiate(prefab, prefab.transform.position, prefab.transform.rotation) as GameObject;
			unit_object.SetActive(true);
			// Assigning transform.parent keeps the world position; scale and local position are
			// reset only when the prefab carries a PrefabAnchorPoint.
			unit_object.transform.parent = parent.transform;
			PrefabAnchorPoint anchorpoint = unit_object.GetComponent<PrefabAnchorPoint>();
			if (anchorpoint != null)
			{
				unit_object.transform.localScale = new Vector3(anchorpoint.scaleX, anchorpoint.scaleY, 1f);
				unit_object.transform.localPosition = new Vector3(anchorpoint.x, anchorpoint.y, 0f);
			}
		}
		yield break;
	}

	private void OnUnitSelected(GameObject objclicked)
	{
		// "r" selects starter 0, "g" starter 2 and any other name starter 1. Each case reveals the
		// cover at that starter's label index and covers the other two.
		if (objclicked.name == "r")
		{
			this.m_selected = this.m_starterUnits[0];
			this.m_covers[0].SetActive(false);
			this.m_covers[1].SetActive(true);
			this.m_covers[2].SetActive(true);
		}
		else if (objclicked.name == "g")
		{
			this.m_selected = this.m_starterUnits[2];
			this.m_covers[0].SetActive(true);
			this.m_covers[1].SetActive(false);
			this.m_covers[2].SetActive(true);
		}
		else
		{
			this.m_selected = this.m_starterUnits[1];
			this.m_covers[0].SetActive(true);
			this.m_covers[1].SetActive(true);
			this.m_covers[2].SetActive(false);
		}
	}

	private void OnChoose()
	{
		if (this.m_selected == null)
		{
			return;
		}
		string title = Text.Get("USS_TITLE", TextSubjectVerbAgreement.SINGULAR);
		string content = string.Format(Text.Get("USS_CONTENT", TextSubjectVerbAgreement.SINGULAR), Text.Get(this.m_selected.getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR));
		string unitName = Text.Get(this.m_selected.getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR);
		// String.Replace throws on an empty search string, so coloring is skipped when the
		// localized name is empty. Otherwise each occurrence gets an NGUI color tag chosen by
		// element.
		if (unitName != string.Empty)
		{
			switch (this.m_selected.getMetaUnit().UnitElement)
			{
			case MUnit.enumUnitElement.eRED:
			{
				if (content.Contains(unitName))
				{
					string newValue = "[DC143C]" + unitName + "[-]";
					content = content.Replace(unitName, newValue);
				}
				break;
			}
			case MUnit.enumUnitElement.eGREEN:
			{
				if (content.Contains(unitName))
				{
					string newValue = "[00FF00]" + unitName + "[-]";
					content = content.Replace(unitName, newValue);
				}
				break;
			}
			case MUnit.enumUnitElement.eBLUE:
			{
				if (content.Contains(unitName))
				{
					string newValue = "[00BFFF]" + unitName + "[-]";
					content = content.Replace(unitName, newValue);
				}
				break;
			}
			}
		}
		// Passes null as the negative callback, so cancelling runs no code here.
		EvbeDor.Service.Get<PopupService>().ShowGeneralPopup(title, content, ErrorType.OtherErrors, Text.Get("USS_BUTTON_POSITIVE", TextSubjectVerbAgreement.SINGULAR), new GalnovoAction(this.OnConfirm), Text.Get("USS_BUTTON_NEGATIVE", TextSubjectVerbAgreement.SINGULAR), null, true, false);
	}

	private void OnConfirm(params object[] param)
	{
		// The HUD lock taken in Start is released before the squad is rebuilt.
		this.m_HUD.Unlock(this.KEY);
		GamePlayer gamePlayer = GameUtility.GetGamePlayer();
		// Five slots. The first three receive the new unit IDs, and the rest stay 0.
		List<int> formation = new List<int>
		{
			0,
			0,
			0,
			0,
			0
		};
		int[] unitIds = new int[3];
		gamePlayer.units.Clear();
		Unit unit_0;
		Unit unit_1;
		Unit unit_2;
		// The chosen unit_id selects the starter constant, two companion unit ids and the tutorial
		// analytics step. Ids other than the two compared fall to the last branch.
		if (this.m_selected.unit_id == 61u)
		{
			unit_0 = gamePlayer.AddUnit(BH6Constants.STARTER_UNITS[0], true);
			unit_1 = gamePlayer.AddUnit(22u, true);
			unit_2 = gamePlayer.AddUnit(25u, true);
			AnalyticsManager.trackTutorial(0, 11);
		}
		else if (this.m_selected.unit_id == 94u)
		{
			unit_0 = gamePlayer.AddUnit(BH6Constants.STARTER_UNITS[1], true);
			unit_1 = gamePlayer.AddUnit(13u, true);
			unit_2 = gamePlayer.AddUnit(22u, true);
			AnalyticsManager.trackTutorial(0, 12);
		}
		else
		{
			unit_0 = gamePlayer.AddUnit(BH6Constants.STARTER_UNITS[2], true);
			unit_1 = gamePlayer.AddUnit(13u, true);
			unit_2 = gamePlayer.AddUnit(25u, true);
			AnalyticsManager.trackTutorial(0, 13);
		}
		AnalyticsManager.trackStarterBotSelection(this.m_selected.unit_id);
		AnalyticsManager.trackFirstTimeUserQuestExperience(14, "starter_bot_selected");
		unit_0.isInSquad = true;
		unit_1.isInSquad = true;
		unit_2.isInSquad = true;
		unit_0.is_locked = true;
		unit_1.is_locked = true;
		unit_2.is_locked = true;
		// Convert.ToInt32 throws OverflowException for an ID above int.MaxValue.
		unitIds[0] = System.Convert.ToInt32(unit_0.ID);
		unitIds[1] = System.Convert.ToInt32(unit_1.ID);
		unitIds[2] = System.Convert.ToInt32(unit_2.ID);
		formation[0] = unitIds[0];
		formation[1] = unitIds[1];
		formation[2] = unitIds[2];
		// Every formation is reset to the lead unit alone before the current one is replaced with
		// the three-unit list.
		gamePlayer.formations.Clear();
		for (int i = 0; i < 5; i++)
		{
			gamePlayer.formations.Add(new List<int>
			{
				(int)unit_0.ID,
				0,
				0,
				0,
				0
			});
		}
		gamePlayer.ChangeFormation(gamePlayer.curr_formation_id, formation, true);
		if (UnitStarterSelection.ON_SQUAD_EDITED != null)
		{
			UnitStarterSelection.ON_SQUAD_EDITED.InvokeEvent(new object[0]);
		}
		EvbeDor.Service.Get<TutorialService>().EndCurrentTutorial(false);
		// Closes the confirmation popup, then reopens the HUD that Start hid.
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
		this.m_HUD.OpenHUD(true, HUDService.HUDType.Both);
		AnalyticsManager.trackFirstTimeUserQuestExperience(15, "first_map_view");
	}
}
