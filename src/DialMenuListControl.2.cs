/*
 * Runs a starter-unit picker whose items are laid out along an iTween path. Start locks the HUD
 * under KEY, sizes and places each DialItem, and builds a Unit for each starter constant. The
 * selectedID setter then rewrites the name label and rotates the three logo sprites and faction
 * labels. OnAccept asks for confirmation in a popup and is guarded by m_clicked until OnCancel
 * clears it. OnConfirm replaces the player's units and formations with a fixed three-unit squad
 * and ends the tutorial. HoldSeconds then waits 2.5 seconds and shows the capture popup, whose end
 * callback unlocks the HUD with the same KEY.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Runtime.CompilerServices;
using EvbeDor;
using UnityExtensions;

public class DialMenuListControl : MonoBehaviour
{
	[SerializeField]
	private int m_displayCellW = 320;

	[SerializeField]
	private DialItem[] items;

	[SerializeField]
	private UISprite[] m_logos;

	[SerializeField]
	private UILabel[] m_labels;

	[SerializeField]
	private GameObject[] m_objs;

	[SerializeField]
	private GameObject[] m_gameobjs;

	[SerializeField]
	private int m_selectedid;

	[SerializeField]
	private GameObject m_captureFx;

	private HUDService m_HUD;

	/// <summary>
	/// Passed to HUDService.Lock in Start and to Unlock in OnEndOfAnimation.
	/// </summary>
	private readonly string KEY = "STARTER";

	private int m_totalCellWidthAndGap;

	private int m_totalDialMenuWidth;

	private float m_pathLength;

	private float m_pathLengthPerItem;

	/// <summary>
	/// Built in Start from BH6Constants.STARTER_UNITS and read by SwitchSelected at the selected
	/// index, so setting selectedID before Start dereferences a null list.
	/// </summary>
	private List<Unit> m_selection;

	private Unit m_selected;

	/// <summary>
	/// Set by the first OnAccept and cleared only by OnCancel, so a second accept while the popup
	/// is open does nothing.
	/// </summary>
	private bool m_clicked;

	public int selectedID
	{
		get
		{
			return this.m_selectedid;
		}
		// Assigning refreshes the labels and logos at once. Values other than 0, 1 or 2 are stored
		// but leave the display unchanged.
		set
		{
			this.m_selectedid = value;
			this.SwitchSelected(this.m_selectedid);
		}
	}

	public GameObject[] CreatedItems
	{
		get
		{
			return this.m_gameobjs;
		}
	}

	public int ItemCount
	{
		get
		{
			return this.items.Length;
		}
	}

	public int TotalCellWidthAndGap
	{
		get
		{
			return this.m_totalCellWidthAndGap;
		}
	}

	public int TotalDialMenuWidth
	{
		get
		{
			return this.m_totalDialMenuWidth;
		}
	}

	public float PathLengthPerItem
	{
		get
		{
			return this.m_pathLengthPerItem;
		}
	}

	public static GalnovoAction ON_SQUAD_EDITED;
	
	/// <summary>
	/// Label 0 gets the selected starter's localized name. Labels 1 and 2 get the other two
	/// corporation names, and the logos rotate per case: case 0 shows red, green, blue; case 1
	/// blue, red, green; case 2 green, blue, red. The bracketed hex prefixes and [-] are NGUI color
	/// tags around the localized text.
	/// </summary>
	private void SwitchSelected(int selected)
	{
		switch (selected)
		{
		case 0:
			if (this.m_labels[0] != null)
			{
				this.m_labels[0].text = Text.Get(this.m_selection[0].getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR);
			}
			if (this.m_labels[1] != null)
			{
				this.m_labels[1].text = string.Format("[00FF00]{0}[-]", Text.Get("USS_CORPNAME2_SMALL", TextSubjectVerbAgreement.SINGULAR));
			}
			if (this.m_labels[2] != null)
			{
				this.m_labels[2].text = string.Format("[00BFFF]{0}[-]", Text.Get("USS_CORPNAME1_SMALL", TextSubjectVerbAgreement.SINGULAR));
			}
			if (this.m_logos[0] != null)
			{
				this.m_logos[0].spriteName = "red_orbs";
			}
			if (this.m_logos[1] != null)
			{
				this.m_logos[1].spriteName = "green_orbs";
			}
			if (this.m_logos[2] != null)
			{
				this.m_logos[2].spriteName = "blue_orbs";
			}
			break;
		case 1:
			if (this.m_labels[0] != null)
			{
				this.m_labels[0].text = Text.Get(this.m_selection[1].getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR);
			}
			if (this.m_labels[1] != null)
			{
				this.m_labels[1].text = string.Format("[F7A1B1]{0}[-]", Text.Get("USS_CORPNAME_SMALL", TextSubjectVerbAgreement.SINGULAR));
			}
			if (this.m_labels[2] != null)
			{
				this.m_labels[2].text = string.Format("[00FF00]{0}[-]", Text.Get("USS_CORPNAME2_SMALL", TextSubjectVerbAgreement.SINGULAR));
			}
			if (this.m_logos[0] != null)
			{
				this.m_logos[0].spriteName = "blue_orbs";
			}
			if (this.m_logos[1] != null)
			{
				this.m_logos[1].spriteName = "red_orbs";
			}
			if (this.m_logos[2] != null)
			{
				this.m_logos[2].spriteName = "green_orbs";
			}
			break;
		case 2:
			if (this.m_labels[0] != null)
			{
				this.m_labels[0].text = Text.Get(this.m_selection[2].getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR);
			}
			if (this.m_labels[1] != null)
			{
				this.m_labels[1].text = string.Format("[00BFFF]{0}[-]", Text.Get("USS_CORPNAME1_SMALL", TextSubjectVerbAgreement.SINGULAR));
			}
			if (this.m_labels[2] != null)
			{
				this.m_labels[2].text = string.Format("[F7A1B1]{0}[-]", Text.Get("USS_CORPNAME_SMALL", TextSubjectVerbAgreement.SINGULAR));
			}
			if (this.m_logos[0] != null)
			{
				this.m_logos[0].spriteName = "green_orbs";
			}
			if (this.m_logos[1] != null)
			{
				this.m_logos[1].spriteName = "blue_orbs";
			}
			if (this.m_logos[2] != null)
			{
				this.m_logos[2].spriteName = "red_orbs";
			}
			break;
		}
	}

	private void Start()
	{
		this.m_HUD = EvbeDor.Service.Get<HUDService>();
		if (this.m_HUD != null)
		{
			this.m_HUD.SetHUDTitle(Text.Get("USS_HUDTITLE", TextSubjectVerbAgreement.SINGULAR));
			this.m_HUD.OpenHUD(false, HUDService.HUDType.Both);
			this.m_HUD.Lock(this.KEY);
		}
		// No gap is added, so the stride equals the cell width.
		this.m_totalCellWidthAndGap = this.m_displayCellW;
		// With 3 items at 320 this gives 960.
		this.m_totalDialMenuWidth = this.items.Length * this.m_totalCellWidthAndGap;
		this.m_pathLength = iTween.PathLength(iTweenPath.GetPath("MyPath"));
		// Float division, so an empty items array yields infinity or NaN rather than throwing.
		this.m_pathLengthPerItem = this.m_pathLength / (float)this.items.Length;
		for (int i = 0; i < this.items.Length; i++)
		{
			// Each item is placed at x = i * cell width and bound to the tutorial starter with the
			// same index.
			this.items[i].InitItem(i, new Vector3((float)(i * this.m_displayCellW), 0f, 0f), EvbeDor.Service.Get<TutorialService>().StarterUnits[i]);
		}
		this.m_selection = new List<Unit>();
		for (int i = 0; i < BH6Constants.STARTER_UNITS.Length; i++)
		{
			this.m_selection.Add(new Unit(BH6Constants.STARTER_UNITS[i]));
		}
		// Writes the field directly and calls SwitchSelected once, now that m_selection exists.
		this.m_selectedid = 0;
		this.SwitchSelected(this.m_selectedid);
	}

	private void OnAccept()
	{
		if (this.m_clicked)
		{
			return;
		}
		this.m_clicked = true;
		// Returning here leaves m_clicked set, so later accepts are ignored as well.
		if (this.m_selectedid == -1)
		{
			return;
		}
		// A fresh Unit built from the starter constant at the selected index; OnConfirm and
		// HoldSeconds reuse it.
		this.m_selected = new Unit(BH6Constants.STARTER_UNITS[this.m_selectedid]);
		string title = Text.Get("USS_TITLE", TextSubjectVerbAgreement.SINGULAR);
		string content = string.Format(Text.Get("USS_CONTENT", TextSubjectVerbAgreement.SINGULAR), Text.Get(this.m_selected.getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR));
		string unitName = Text.Get(this.m_selected.getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR);
		// String.Replace throws on an empty search string, so coloring is skipped when the
		// localized name is empty.
		if (unitName != string.Empty)
		{
			// Every occurrence of the name in the formatted message is wrapped in an NGUI color
			// tag chosen by the unit's element. Any other element leaves the name plain.
			switch (this.m_selected.getMetaUnit().UnitElement)
			{
			case MUnit.enumUnitElement.eRED:
			{
				if (content.Contains(unitName))
				{
					string newValue = "[F7A1B1]" + unitName + "[-]";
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
		// The positive button routes to OnConfirm; the negative one routes to OnCancel, which
		// re-enables accepting.
		EvbeDor.Service.Get<PopupService>().ShowGeneralPopup(title, content, ErrorType.OtherErrors, Text.Get("USS_BUTTON_POSITIVE", TextSubjectVerbAgreement.SINGULAR), new GalnovoAction(this.OnConfirm), Text.Get("USS_BUTTON_NEGATIVE", TextSubjectVerbAgreement.SINGULAR), new GalnovoAction(this.OnCancel), true, true);
	}

	private void OnCancel(params object[] param)
	{
		this.m_clicked = false;
	}

	private void OnConfirm(params object[] param)
	{
		GamePlayer gamePlayer = GameUtility.GetGamePlayer();
		// Five formation slots. The first three receive the new unit IDs below, and the last two
		// stay 0.
		List<int> list = new List<int>
		{
			0,
			0,
			0,
			0,
			0
		};
		int[] unitIds = new int[3];
		// Existing units are removed before the three starter-squad units are added.
		gamePlayer.units.Clear();
		Unit unit;
		Unit unit2;
		Unit unit3;
		// The selected unit_id chooses the starter constant, the two companion unit ids and the
		// tutorial analytics step. Any id other than the two compared falls to the last branch.
		if (this.m_selected.unit_id == 61u)
		{
			unit = gamePlayer.AddUnit(BH6Constants.STARTER_UNITS[0], true);
			unit2 = gamePlayer.AddUnit(22u, true);
			unit3 = gamePlayer.AddUnit(25u, true);
			AnalyticsManager.trackTutorial(0, 11);
		}
		else if (this.m_selected.unit_id == 94u)
		{
			unit = gamePlayer.AddUnit(BH6Constants.STARTER_UNITS[1], true);
			unit2 = gamePlayer.AddUnit(13u, true);
			unit3 = gamePlayer.AddUnit(22u, true);
			AnalyticsManager.trackTutorial(0, 12);
		}
		else
		{
			unit = gamePlayer.AddUnit(BH6Constants.STARTER_UNITS[2], true);
			unit2 = gamePlayer.AddUnit(13u, true);
			unit3 = gamePlayer.AddUnit(25u, true);
			AnalyticsManager.trackTutorial(0, 13);
		}
		AnalyticsManager.trackStarterBotSelection(this.m_selected.unit_id);
		AnalyticsManager.trackFirstTimeUserQuestExperience(14, "starter_bot_selected");
		unit.isInSquad = true;
		unit2.isInSquad = true;
		unit3.isInSquad = true;
		unit.is_locked = true;
		unit2.is_locked = true;
		unit3.is_locked = true;
		// Convert.ToInt32 throws OverflowException if an ID exceeds int.MaxValue.
		unitIds[0] = Convert.ToInt32(unit.ID);
		unitIds[1] = Convert.ToInt32(unit2.ID);
		unitIds[2] = Convert.ToInt32(unit3.ID);
		list[0] = unitIds[0];
		list[1] = unitIds[1];
		list[2] = unitIds[2];
		// All five formations are reset to hold the lead unit alone, then the current formation is
		// overwritten with the full three-unit list.
		gamePlayer.formations.Clear();
		for (int i = 0; i < 5; i++)
		{
			gamePlayer.formations.Add(new List<int>
			{
				(int)unit.ID,
				0,
				0,
				0,
				0
			});
		}
		gamePlayer.ChangeFormation(gamePlayer.curr_formation_id, list, true);
		// Subscribers are notified with an empty argument array, and only if any are attached.
		if (DialMenuListControl.ON_SQUAD_EDITED != null)
		{
			DialMenuListControl.ON_SQUAD_EDITED.InvokeEvent(new object[0]);
		}
		EvbeDor.Service.Get<TutorialService>().EndCurrentTutorial(false);
		AnalyticsManager.trackFirstTimeUserQuestExperience(15, "first_map_view");
		if (this.m_captureFx != null)
		{
			this.m_captureFx.SetActive(true);
		}
		// The capture effect plays while HoldSeconds waits 2.5 seconds before the popup appears.
		base.StartCoroutine(this.HoldSeconds(2.5f));
	}

	/// <summary>
	/// Runs once per confirmation. After the delay it plays the capture sound and opens the
	/// new-unit popup, whose end calls OnEndOfAnimation. It then unloads other prefabs, forces a
	/// garbage collection and hides every object in m_objs.
	/// </summary>
	private IEnumerator HoldSeconds(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		EvbeDor.Service.Get<SoundService>().Play("SFX_CARD_CAPTURE", SoundOpt.None, string.Empty, true, 1f, 1f, 128, 0f, false);
		EvbeDor.Service.Get<PopupService>().ShowNewUnitAnimationPopup(this.m_selected, new GalnovoAction(this.OnEndOfAnimation), true);
		GameUtility.UnloadOtherPrefabs();
		GC.Collect();
		GameObject[] objs = this.m_objs;
		for (int i = 0; i < objs.Length; i++)
		{
			GameObject obj = objs[i];
			obj.SetActive(false);
		}

		yield break;
	}

	/// <summary>
	/// Reverses Start: it releases the HUD lock with KEY, reopens the HUD and closes every popup,
	/// including the new-unit one.
	/// </summary>
	private void OnEndOfAnimation(object[] data)
	{
		if (this.m_HUD != null)
		{
			this.m_HUD.Unlock(this.KEY);
			this.m_HUD.OpenHUD(true, HUDService.HUDType.Both);
		}
		EvbeDor.Service.Get<PopupService>().CloseAllPopups();
	}
}
