/*
 * Drives the enhance animation for the units in UnitSelectedList.selectedList and then the
 * level-up readout. Init places one material card per unit at fixed slots and launches them one at
 * a time. After a delay the first card moves, and each card's ON_MOVE_END plays a hit and starts
 * the next card, until the last hit starts the completion effect and then the level slider.
 * UnitSlider events count the levels gained and update the stats. A click either skips the slider
 * or, once ready, closes this layer and opens the next.
 */
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

public class UnitEnhanceAnimation_V2 : MonoBehaviour
{
	private const float DELAY_BEFORE_MOVEMENT = 0.5f;

	[SerializeField]
	private Transform[] m_slots;

	[SerializeField]
	private GameObject m_templateObj;

	[SerializeField]
	private GameObject m_labelAnim;

	[SerializeField]
	private ParticleSystem m_complete;

	[SerializeField]
	private ParticleSystem m_hitglow;

	[SerializeField]
	private ParticleSystem m_squareGathering;

	[SerializeField]
	private Animation m_animation;

	[SerializeField]
	private GameObject m_info;

	[SerializeField]
	private UnitStatsDisplay m_currentdisplay;

	[SerializeField]
	private UnitSoloNewDisplay m_newDisplay;

	[SerializeField]
	private UnitMaterialList m_materialList;

	[SerializeField]
	private UnitSlider m_slider;

	[SerializeField]
	private BoxCollider m_collider;

	[SerializeField]
	private GameObject m_nextlayer;

	[SerializeField]
	private UnitEnhanceControlLayer m_control;

	[SerializeField]
	private Animation m_lvlAnimation;

	[SerializeField]
	private UILabel m_lvllabel;

	/// <summary>
	/// Material cards in launch order. Indexes match selectedList, so m_hitcount picks the next
	/// card to move.
	/// </summary>
	private List<GameObject> m_animatedObj;

	private int m_lvlcount;

	/// <summary>
	/// Level before enhancing, set by SetInitialData; subtracting it from the current level gives
	/// the number of levels gained.
	/// </summary>
	private int m_initiallvl;

	private int m_hitcount;

	private bool m_isSliderPlaying;

	private bool m_ready;

	public static GalnovoAction ON_ANIMATION_COMPLETED;

	private void OnEnable()
	{
		// ON_BARMAX has two handlers, UpdateCurStats and OnBarMax. Both are added here and removed
		// in OnDisable, so repeated enables don't stack them.
		UnitSlider.ON_BARMAX += UpdateCurStats;
		UnitEnhanceMaterial.ON_MOVE_END += PlayRobotAnimation;
		UnitSlider.ON_LEVEL_COMPLETED += ReadyToQuit;
		UnitSlider.ON_BARMAX += OnBarMax;
		m_lvlAnimation.gameObject.SetActive(false);
		m_lvlcount = 0;
		if (m_labelAnim != null)
		{
			m_labelAnim.SetActive(false);
		}
	}

	private void OnDisable()
	{
		UnitSlider.ON_BARMAX -= UpdateCurStats;
		UnitEnhanceMaterial.ON_MOVE_END -= PlayRobotAnimation;
		UnitSlider.ON_LEVEL_COMPLETED -= ReadyToQuit;
		UnitSlider.ON_BARMAX -= OnBarMax;
	}

	private void OnBarMax(object[] data)
	{
		m_lvlcount++;
		m_lvllabel.text = string.Format(Text.Get("BM_UTM_LEVEL_BTN") + "+{0}", m_lvlcount);
		m_lvlAnimation.gameObject.SetActive(true);
		m_lvlAnimation.TryPlayClip("label_in");
		// When the count reaches the total levels gained, for example level 12 to 15 after the
		// third bar max, the slider counts as finished and a click no longer skips it.
		if (m_lvlcount == UnitSoloDisplay.unitdata.GetCurrentLevel() - m_initiallvl)
		{
			m_isSliderPlaying = false;
		}
	}

	private void UpdateCurStats(params object[] data)
	{
		// Builds a new Unit from data[0] and adds the gap between GetXPForLevel(data[1] - 1) and
		// its exp. For example, exp 40 and a result of 100 adds 60. The stats of that new unit are
		// then shown.
		Unit unit = new Unit((Unit)data[0]);
		uint xPForLevel = unit.GetXPForLevel(System.Convert.ToInt32(data[1]) - 1);
		unit.AddEXP((int)xPForLevel - unit.exp);
		m_currentdisplay.SetData(unit);
		m_currentdisplay.DisplayData();
	}

	private void ReadyToQuit(params object[] data)
	{
		m_ready = true;
	}

	private void PlayRobotAnimation(params object[] data)
	{
		m_animation.TryPlayClip("robot_scale");
		if (m_hitglow != null)
		{
			GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(m_hitglow.gameObject, m_hitglow.transform.position, m_hitglow.transform.rotation);
			gameObject.GetComponent<ParticleSystem>().Play();
		}
		PlayHitAnimation();
	}

	public void SetInitialData(Unit unit)
	{
		m_initiallvl = unit.GetCurrentLevel();
		m_currentdisplay.SetData(unit);
		m_newDisplay.Init(unit);
		m_materialList.ComputeCost();
		int iExpGain = (int)m_materialList.Exp;
		m_slider.SetData(unit, iExpGain, true);
	}

	private void PlayHitAnimation()
	{
		List<Unit> selectedList = UnitSelectedList.selectedList;
		if (m_squareGathering != null)
		{
			m_squareGathering.Play();
		}
		// m_hitcount counts the hits landed, so after the second hit it is 2 and the third card
		// starts moving. Once it equals the selection size, for example 3 of 3, it resets and the
		// finale plays.
		m_hitcount++;
		if (m_hitcount < m_animatedObj.Count)
		{
			this.StartTask(m_animatedObj[m_hitcount].GetComponent<UnitEnhanceMaterial>().StartMoving());
		}
		if (m_hitcount != selectedList.Count)
		{
			return;
		}
		m_hitcount = 0;
		if (m_complete != null)
		{
			EvbeDor.Service.Get<SoundService>().Play("SFX_LEVELUP_ANIM");
			m_complete.Play();
			if (m_squareGathering != null)
			{
				m_squareGathering.Stop();
			}
			m_animation.TryPlayClip("robot_scale_final");
			this.StartTask(PlaySlider());
		}
	}

	private GameObject CreateGameObject(Vector3 Position)
	{
		GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(m_templateObj);
		gameObject.transform.parent = base.transform;
		gameObject.transform.localPosition = Position;
		gameObject.transform.localScale = Vector3.one;
		gameObject.SetActive(true);
		return gameObject;
	}

	private IEnumerator PlaySlider()
	{
		// Waits for the completion particles to finish before showing the info, the labels and the
		// slider.
		while (m_complete.IsAlive())
		{
			yield return new WaitForEndOfFrame();
		}
		EvbeDor.Service.Get<SoundService>().Play("SFX_CARD_LEVELUP_ANIM");
		if (m_info != null)
		{
			m_info.SetActive(true);
		}
		if (m_labelAnim != null)
		{
			m_labelAnim.SetActive(true);
		}
		if (m_currentdisplay != null)
		{
			m_currentdisplay.DisplayData();
			if (m_materialList != null && m_newDisplay != null)
			{
				// The material EXP is fed into the slider before StartLevelUp, and
				// m_isSliderPlaying lets OnClick skip the run.
				m_slider.UpdateExp((int)m_materialList.Exp);
				m_newDisplay.SetNewDisplay(UnitSoloDisplay.unitdata);
				m_newDisplay.DisplayNewData();
				m_newDisplay.DisplayDifference();
				if (m_slider != null)
				{
					m_slider.StartLevelUp();
					m_isSliderPlaying = true;
				}
			}
		}
	}

	private IEnumerator Launch(UnitEnhanceMaterial mat, Unit data, float delay)
	{
		float startTime = Time.time;
		float timeElapsed = 0f;
		// Waits delay seconds, measured with Time.time, then assigns the unit, which starts the
		// card's flip animation.
		while (timeElapsed < delay)
		{
			timeElapsed = Time.time - startTime;
			yield return new WaitForEndOfFrame();
		}
		mat.SetUnitData(data);
	}

	private IEnumerator DelayedMovement(float delay)
	{
		float startTime = Time.time;
		float timeElapsed = 0f;
		while (timeElapsed < delay)
		{
			timeElapsed = Time.time - startTime;
			yield return new WaitForEndOfFrame();
		}
		this.StartTask(m_animatedObj[0].GetComponent<UnitEnhanceMaterial>().StartMoving());
	}

	private IEnumerator DelayedLaunchSequence()
	{
		List<Unit> selected = UnitSelectedList.selectedList;
		for (int i = 0; i < selected.Count; i++)
		{
			// Each launch is awaited, so with three units the cards flip about 0.1 s apart, and
			// movement starts 0.5 s after the last one.
			EvbeDor.Task launch = this.StartTask(Launch(m_animatedObj[i].GetComponent<UnitEnhanceMaterial>(), selected[i], 0.1f));
			yield return launch.UntilDone;
		}
		this.StartTask(DelayedMovement(0.5f));
	}

	public void Init()
	{
		m_animatedObj = new List<GameObject>();
		List<Unit> selectedList = UnitSelectedList.selectedList;
		// Picks slots symmetrically: one unit uses the middle slot 2, two units use slots 1 and 3,
		// and four units leave slot 2 empty.
		switch (selectedList.Count)
		{
		case 1:
			m_animatedObj.Add(CreateGameObject(m_slots[2].localPosition));
			break;
		case 2:
			m_animatedObj.Add(CreateGameObject(m_slots[1].localPosition));
			m_animatedObj.Add(CreateGameObject(m_slots[3].localPosition));
			break;
		case 3:
			m_animatedObj.Add(CreateGameObject(m_slots[1].localPosition));
			m_animatedObj.Add(CreateGameObject(m_slots[2].localPosition));
			m_animatedObj.Add(CreateGameObject(m_slots[3].localPosition));
			break;
		case 4:
			m_animatedObj.Add(CreateGameObject(m_slots[0].localPosition));
			m_animatedObj.Add(CreateGameObject(m_slots[1].localPosition));
			m_animatedObj.Add(CreateGameObject(m_slots[3].localPosition));
			m_animatedObj.Add(CreateGameObject(m_slots[4].localPosition));
			break;
		case 5:
			m_animatedObj.Add(CreateGameObject(m_slots[0].localPosition));
			m_animatedObj.Add(CreateGameObject(m_slots[1].localPosition));
			m_animatedObj.Add(CreateGameObject(m_slots[2].localPosition));
			m_animatedObj.Add(CreateGameObject(m_slots[3].localPosition));
			m_animatedObj.Add(CreateGameObject(m_slots[4].localPosition));
			break;
		}
		this.StartTask(DelayedLaunchSequence());
	}

	private void OnClick()
	{
		// A click while the slider plays stops it and shows the final stats. If fewer level-ups
		// were shown than were gained, the label jumps to the total, for example +3 instead of +1.
		if (m_isSliderPlaying)
		{
			m_slider.StopLevelUp();
			m_ready = true;
			m_isSliderPlaying = false;
			m_currentdisplay.SetData(UnitSoloDisplay.unitdata);
			m_currentdisplay.DisplayData();
			int lvlleft = UnitSoloDisplay.unitdata.GetCurrentLevel() - m_initiallvl;
			if (lvlleft > 0 && m_lvlcount < lvlleft)
			{
				m_lvllabel.text = string.Format(Text.Get("BM_UTM_LEVEL_BTN") + "+{0}", lvlleft);
				m_lvlAnimation.gameObject.SetActive(true);
				m_lvlAnimation.TryPlayClip("label_in");
			}
		}
		else
		{
			// A later click, accepted once ReadyToQuit or a skip has set m_ready, toggles the
			// UnitDetail layer in the parent camera's culling mask and hands the unit to the next
			// layer.
			if (!m_ready)
			{
				return;
			}
			if (base.gameObject.activeSelf)
			{
				Camera componentInParent = base.gameObject.GetComponentInParent<Camera>();
				if (componentInParent != null)
				{
					componentInParent.cullingMask ^= 1 << LayerMask.NameToLayer("UnitDetail");
				}
			}
			m_control.InitUnitDisplay(UnitSoloDisplay.unitdata);
			m_ready = false;
			m_nextlayer.SetActive(true);
			base.gameObject.SetActive(false);
			m_info.SetActive(false);
			if (ON_ANIMATION_COMPLETED != null)
			{
				ON_ANIMATION_COMPLETED.InvokeEvent();
			}
			Service.Get<HUDService>().SetSlotActive(true);
		}
	}
}
