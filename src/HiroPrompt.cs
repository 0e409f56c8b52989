/*
 * Shows the tutorial guide's dialogue box and pointer arrow, with the text chosen by an integer
 * progress counter. Awake locks the HUD, registers the component with TutorialService and resets
 * the counter. ForwardProgress and ReverseProgress then change the counter and redraw through
 * SetGachaText when m_forGacha is set, and otherwise through SetText, which branches on the
 * service's current step. Progress values are cast to per-step enums whose names are the
 * localization keys. OnClick ends the current tutorial, restores the HUD and releases the lock.
 */
using System;
using UnityEngine;

public class HiroPrompt : MonoBehaviour
{
	[SerializeField]
	private UILabel m_tutoralText;
	[SerializeField]
	private UILabel m_taptocontinue;
	[SerializeField]
	private GameObject m_arrowMain;
	[SerializeField]
	private GameObject m_dialogueBox;
	[SerializeField]
	private BoxCollider m_endCollider;
	[SerializeField]
	private Vector3 m_UpPosition;
	[SerializeField]
	private Vector3 m_startpos;
	[SerializeField]
	private GameObject m_arrowParent;
	[SerializeField]
	private Transform[] m_arrowPos;
	[SerializeField]
	private UIRoot m_rootref;
	private int m_progress;
	private string m_displayText;
	private TutorialService m_tutorial;
	private HUDService m_hud;
	private string m_name;
	public bool m_forGacha;
	public static GalnovoAction ON_CLOSE;
	/// <summary>
	/// The same key is passed to Lock in Awake and to Unlock in SetText and OnClick.
	/// </summary>
	private readonly string KEY = "Tutorial";
	[SerializeField]
	private float m_AnimateTime = 1f;
	private bool m_continueFadeOut = true;
	/// <summary>
	/// Each enum's member names double as localization keys through ToString, one per progress
	/// value; the *_TOTAL member equals the count of real steps.
	/// </summary>
	public enum SQUADSETUPPROGRESS
	{
		SSP_SLOT,
		SSP_SELECT,
		SSP_MANAGE,
		SSP_TOTAL
	}
	public enum LEVELPROGRESS
	{
		LP_GIVEN,
		LP_SELECT,
		LP_CHOOSE,
		LP_RESULT,
		LP_TOTAL
	}
	public enum EVOLVEPROGRESS
	{
		EV_GIVEN,
		EV_OK,
		EV_RESULT,
		EV_TOTAL
	}
	public enum GACHAPROGRESS
	{
		GACHA_GIVEN,
		GACHA_BUILD,
		GACHA_RESULT,
		GACHA_TOTAL
	}
	public void SetGachaText()
	{
		// Gacha progress is tracked under analytics id 9; from progress 2 (GACHA_RESULT) the
		// tap-to-continue label is shown.
		AnalyticsManager.trackTutorial(9, this.m_progress);
		if (this.m_progress == 2)
		{
			this.m_taptocontinue.gameObject.SetActive(true);
		}
		this.m_tutoralText.text = Text.Get(((HiroPrompt.GACHAPROGRESS)this.m_progress).ToString(), TextSubjectVerbAgreement.SINGULAR);
	}
	public void SetText()
	{
		// The analytics id is half the step's enum value plus five, using integer division; a step
		// valued 4 gives 7, and a step valued 5 also gives 7.
		int tutorialId = (int)this.m_tutorial.CurrentTutorialStep / 2 + 5;
		AnalyticsManager.trackTutorial(tutorialId, this.m_progress);
		// NGUI colour tag; text wrapped in it and closed with "[-]" renders yellow.
		string colourTag = "[FFFF00]";
		int arrowIndex = 0;
		switch (this.m_tutorial.CurrentTutorialStep)
		{
		case TutorialService.TUTORIALSTEP.SQUADSETUP:
			this.m_tutoralText.text = Text.Get(((HiroPrompt.SQUADSETUPPROGRESS)this.m_progress).ToString(), TextSubjectVerbAgreement.SINGULAR);
			// Squad setup uses arrow slots 0 to 2 directly; level up starts at slot 3 and evolve
			// at slot 6, and both of those are guarded against a short array.
			this.m_arrowMain.transform.position = this.m_arrowPos[this.m_progress].position;
			if (this.m_progress == 1)
			{
				// The format gets the unit name twice, so the localized text can use both {0} and
				// {1}.
				this.m_tutoralText.text = string.Format(Text.Get(((HiroPrompt.SQUADSETUPPROGRESS)this.m_progress).ToString(), TextSubjectVerbAgreement.SINGULAR), Text.Get(this.m_tutorial.AddedSquadUnit.getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR), Text.Get(this.m_tutorial.AddedSquadUnit.getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR));
			}
			else if (this.m_progress != 0)
			{
				// At progress 2 and beyond, the box slides up and the HUD lock is released.
				iTween.MoveTo(base.gameObject, iTween.Hash(new object[]
				{
					"position",
					this.m_UpPosition,
					"islocal",
					true,
					"time",
					this.m_AnimateTime
				}));
				this.m_hud.Unlock(KEY);
			}
			break;
        case TutorialService.TUTORIALSTEP.LEVELUP:
			arrowIndex = this.m_progress + 3;
			if (arrowIndex < this.m_arrowPos.Length)
			{
				this.m_arrowMain.transform.position = this.m_arrowPos[arrowIndex].position;
			}
			if (this.m_progress == 0)
			{
				// ArrowPosition is raised by 0.3 and then multiplied by activeHeight/2; with
				// activeHeight 640 and y 0.2, the local y becomes 0.5 × 320 = 160.
				Vector3 vector = this.m_tutorial.ArrowPosition;
				vector.y += 0.3f;
				this.m_arrowMain.transform.localPosition = vector / (2f / this.m_rootref.activeHeight);
				this.m_tutoralText.text = string.Format(Text.Get(((HiroPrompt.LEVELPROGRESS)this.m_progress).ToString(), TextSubjectVerbAgreement.SINGULAR), Text.Get(this.m_tutorial.AddedSquadUnit.getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR));
			}
			else if (this.m_progress == 1)
			{
				this.m_tutoralText.text = string.Format(Text.Get(((HiroPrompt.LEVELPROGRESS)this.m_progress).ToString(), TextSubjectVerbAgreement.SINGULAR), Text.Get(this.m_tutorial.AddedSquadUnit.getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR));
			}
			else if (this.m_progress == 2)
			{
				iTween.MoveTo(base.gameObject, iTween.Hash(new object[]
				{
					"position",
					this.m_UpPosition,
					"islocal",
					true,
					"time",
					this.m_AnimateTime
				}));
				this.m_tutoralText.text = string.Format(Text.Get(((HiroPrompt.LEVELPROGRESS)this.m_progress).ToString(), TextSubjectVerbAgreement.SINGULAR), Text.Get(this.m_tutorial.AddedSquadUnit.getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR));
			}
			else
			{
				// Progress 3 or more ends the level up walkthrough: the arrow is hidden, the end
				// collider and tap prompt are shown, and the box returns to its start position.
				this.m_arrowMain.SetActive(false);
				this.m_endCollider.enabled = true;
				this.m_taptocontinue.gameObject.SetActive(true);
				iTween.MoveTo(base.gameObject, iTween.Hash(new object[]
				{
					"position",
					this.m_startpos,
					"islocal",
					true,
					"time",
					this.m_AnimateTime
				}));
				this.m_tutoralText.text = string.Format(Text.Get(((HiroPrompt.LEVELPROGRESS)this.m_progress).ToString(), TextSubjectVerbAgreement.SINGULAR), Text.Get(this.m_tutorial.AddedSquadUnit.getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR));
			}
			{
				// Every occurrence of the unit name in the final text is wrapped in the yellow
				// tag; an empty name is skipped, since String.Replace rejects an empty search
				// string.
				string unitName = Text.Get(this.m_tutorial.AddedSquadUnit.getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR);
				if (unitName != string.Empty && this.m_tutoralText.text.Contains(unitName))
				{
					string highlightedName = colourTag + unitName + "[-]";
					this.m_tutoralText.text = this.m_tutoralText.text.Replace(unitName, highlightedName);
				}
			}
			break;
        case TutorialService.TUTORIALSTEP.EVOLVE:
			arrowIndex = this.m_progress + 6;
			if (arrowIndex < this.m_arrowPos.Length)
			{
				this.m_arrowMain.transform.position = this.m_arrowPos[arrowIndex].position;
			}
			if (this.m_progress == 0)
			{
				Vector3 vector2 = this.m_tutorial.ArrowPosition;
				vector2.y += 0.3f;
				this.m_arrowMain.transform.localPosition = vector2 / (2f / this.m_rootref.activeHeight);
				this.m_tutoralText.text = string.Format(Text.Get(((HiroPrompt.EVOLVEPROGRESS)this.m_progress).ToString(), TextSubjectVerbAgreement.SINGULAR), Text.Get(this.m_tutorial.AddedSquadUnit.getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR));
			}
			else if (this.m_progress == 1)
			{
				this.m_tutoralText.text = string.Format(Text.Get(((HiroPrompt.EVOLVEPROGRESS)this.m_progress).ToString(), TextSubjectVerbAgreement.SINGULAR), Text.Get(this.m_tutorial.AddedSquadUnit.getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR));
				// The name is kept at progress 1 so the later result text can show both it and the
				// unit's name at that later time.
				this.m_name = this.m_tutorial.AddedSquadUnit.getMetaUnit().UnitName;
			}
			else
			{
				// Any progress above 1 is treated as the result screen.
				this.m_endCollider.enabled = true;
				this.m_taptocontinue.gameObject.SetActive(true);
				this.m_tutoralText.text = string.Format(Text.Get(((HiroPrompt.EVOLVEPROGRESS)this.m_progress).ToString(), TextSubjectVerbAgreement.SINGULAR), Text.Get(this.m_name, TextSubjectVerbAgreement.SINGULAR), Text.Get(this.m_tutorial.AddedSquadUnit.getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR));
			}
			{
				string unitName = Text.Get(this.m_tutorial.AddedSquadUnit.getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR);
				if (unitName != string.Empty && this.m_tutoralText.text.Contains(unitName))
				{
					string highlightedName = colourTag + unitName + "[-]";
					this.m_tutoralText.text = this.m_tutoralText.text.Replace(unitName, highlightedName);
				}
			}
			break;

        case TutorialService.TUTORIALSTEP.GACHA:
			// This gacha branch only sets the GACHAPROGRESS text, with no analytics call or arrow
			// change, unlike SetGachaText.
			this.m_tutoralText.text = Text.Get(((HiroPrompt.GACHAPROGRESS)this.m_progress).ToString(), TextSubjectVerbAgreement.SINGULAR);
			break;
		}
	}
	private void Awake()
	{
		this.m_tutorial = EvbeDor.Service.Get<TutorialService>();
		this.m_hud = EvbeDor.Service.Get<HUDService>();
		// The lock stays until SetText reaches squad setup progress 2 or more, or until the prompt
		// is closed through OnClick.
		this.m_hud.Lock(KEY);
		this.m_tutorial.InitDialogue(this);
		this.m_arrowMain.SetActive(true);
		this.m_progress = 0;
		base.transform.localPosition = this.m_startpos;
		this.m_taptocontinue.gameObject.SetActive(false);
		// Stops any tap-to-continue fade tween named "ContinueFade" still running on this object.
		iTween.StopByName(base.gameObject, "ContinueFade");
		this.m_taptocontinue.SetLocalizedText("HIRO_TAPANYWHERE", true, new object[0]);
	}
	public int GetProgress()
	{
		return this.m_progress;
	}
	public void ForwardProgress()
	{
		this.m_progress++;
		if (this.m_forGacha)
		{
			this.SetGachaText();
		}
		else
		{
			this.SetText();
		}
	}
	public void ReverseProgress()
	{
		this.m_progress--;
		if (this.m_forGacha)
		{
			this.SetGachaText();
		}
		else
		{
			this.SetText();
		}
	}
	public void HideDialogue(bool value, bool arrow = false)
	{
		// HideDialogue(true) hides both the box and the arrow; HideDialogue(false) shows the box
		// but still hides the arrow unless arrow is true.
		this.m_dialogueBox.SetActive(!value);
		this.m_arrowMain.SetActive(arrow);
	}
	private void OnClick()
	{
		// Taps during squad setup are ignored, so that step cannot be closed from here.
		if (this.m_tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.SQUADSETUP)
		{
			return;
		}
		this.m_tutorial.EndCurrentTutorial(true);
		EvbeDor.Service.Get<PopupService>().CloseAllPopups();
		this.m_hud.OpenHUD(true, HUDService.HUDType.Both);
		this.m_hud.EnableSquadFrame(true);
		this.m_hud.ShowTeamScene(true);
		// ON_CLOSE is static, so a listener set from any screen is invoked on each close that gets
		// past the squad setup check.
		if (ON_CLOSE != null)
		{
			HiroPrompt.ON_CLOSE.InvokeEvent();
		}
		EvbeDor.Service.Get<PopupService>().ShowUnitSelect();
		this.m_hud.Unlock(KEY);
	}
	public void EnableArrows(bool value)
	{
		this.m_arrowParent.SetActive(value);
	}
	private void FadeCallback(float alpha)
	{
		if (m_taptocontinue != null)
		{
			m_taptocontinue.alpha = alpha;
		}
	}
	private void FadeOnComplete()
	{
		// Flips the fade direction flag each time a fade finishes.
		this.m_continueFadeOut = !this.m_continueFadeOut;
	}
}
