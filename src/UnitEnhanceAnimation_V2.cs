/*
 * Runs the enhance sequence as a chain of coroutines and static events. Init lays out one card per
 * selected unit and reveals them one after another, then sends the first card flying. Each card's
 * arrival raises ON_MOVE_END, which starts the next card until every card has landed. The finale
 * then hands over to the slider, whose ON_BARMAX and ON_LEVEL_COMPLETED events drive the level
 * labels and the ready flag. SetInitialData must run before the bar starts, because the level math
 * depends on m_initiallvl.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using UnityExtensions;

public class UnitEnhanceAnimation_V2 : MonoBehaviour {

	private const float DELAY_BEFORE_MOVEMENT = 1.0f;
	/// <summary>
	/// Five layout positions, indexed 0 to 4, with index 2 as the centre.
	/// </summary>
	[SerializeField] private Transform[] m_slots;
	[SerializeField] GameObject m_templateObj;
	[SerializeField] GameObject m_labelAnim;
	[SerializeField] ParticleSystem m_complete;
	[SerializeField] ParticleSystem m_hitglow;
	[SerializeField] ParticleSystem m_squareGathering;
	[SerializeField] Animation m_animation;
	[SerializeField] GameObject m_info;
	[SerializeField] UnitStatsDisplay m_currentdisplay;
	[SerializeField] UnitSoloNewDisplay m_newDisplay;
	[SerializeField] UnitMaterialList m_materialList;
	[SerializeField] UnitSlider m_slider;
	[SerializeField] BoxCollider m_collider;
	[SerializeField] GameObject m_nextlayer;
	[SerializeField] UnitEnhanceControlLayer m_control;
	[SerializeField] Animation m_lvlAnimation;
	[SerializeField] UILabel m_lvllabel;
	
	public static GalnovoAction ON_ANIMATION_COMPLETED;
	
	private List<GameObject> m_animatedObj;
	/// <summary>
	/// Number of level-ups already shown by ON_BARMAX during this run.
	/// </summary>
	private int m_lvlcount;
	/// <summary>
	/// Level before enhancing; current level minus this gives the total number of levels gained.
	/// </summary>
	private int m_initiallvl;
	/// <summary>
	/// Arrivals counted so far; also the index of the next card to send moving.
	/// </summary>
	private int m_hitcount;
	private bool m_isSliderPlaying;
	/// <summary>
	/// Set once the slider reports completion or the player skips; a later tap then closes the
	/// screen.
	/// </summary>
	private bool m_ready;
	
	
	void OnEnable()
	{
		// The events subscribed here are removed in OnDisable, so handlers do not stack when the
		// object is re-enabled.
		UnitSlider.ON_BARMAX += UpdateCurStats;
		UnitEnhanceMaterial.ON_MOVE_END += PlayRobotAnimation;
		UnitSlider.ON_LEVEL_COMPLETED += ReadyToQuit;
		UnitSlider.ON_BARMAX += OnBarMax;
		m_lvlAnimation.gameObject.SetActive(false);
		m_lvlcount = 0;
		if(m_labelAnim != null)
		{
			m_labelAnim.SetActive(false);
		}
	}
	
	
	void OnDisable()
	{
		UnitSlider.ON_BARMAX -= UpdateCurStats;
		UnitEnhanceMaterial.ON_MOVE_END -= PlayRobotAnimation;
		UnitSlider.ON_LEVEL_COMPLETED -= ReadyToQuit;
		UnitSlider.ON_BARMAX -= OnBarMax;
	}
	
	private void OnBarMax(object[] data)
	{
		m_lvlcount++;
		m_lvllabel.text = string.Format(Text.Get("BM_UEVL_SUCCESS_LEVEL", TextSubjectVerbAgreement.SINGULAR) + "+{0}", m_lvlcount);
		m_lvllabel.ConstraintSize();
		m_lvlAnimation.gameObject.SetActive(true);
		m_lvlAnimation.TryPlayClip("label_in");
		
		// Once the shown level count equals the total gain, taps no longer skip and instead wait
		// for m_ready.
		if(m_lvlcount == UnitSoloDisplay.unitdata.GetCurrentLevel() - m_initiallvl)
		{
			m_isSliderPlaying = false;
		}
	}
	
	
	private void UpdateCurStats(params object[] data)
	{
		Unit tempUnit = new Unit((Unit)data[0]);
		// data[0] is a Unit and data[1] a level number; the copy gains the difference to the XP
		// that GetXPForLevel returns for data[1] minus one, so the stats show that level without
		// touching the original unit.
		uint futureExp = tempUnit.GetXPForLevel(System.Convert.ToInt32(data[1])-1);
		tempUnit.AddEXP((int)(futureExp - tempUnit.exp));
		m_currentdisplay.SetData(tempUnit);
		m_currentdisplay.DisplayData();
		if(tempUnit.getMetaUnit().NextEvolve > 0) {
			// Packs the current level into the low byte and the max level into the high byte, for
			// example 50 | (50 << 8) = 12850.
			CheckUnitLevel((short) (tempUnit.GetCurrentLevel() | (tempUnit.getMetaUnit().MaxLevel << 8)));
		}
	}
	
	
	private void ReadyToQuit(params object[] data)
	{
		m_ready = true;
	}
	
	
	private void PlayRobotAnimation(params object[] data)
	{
		m_animation.TryPlayClip("robot_scale");
		if(m_hitglow != null)
		{
			GameObject hitglow = Instantiate(m_hitglow.gameObject, m_hitglow.transform.position, m_hitglow.transform.rotation) as GameObject;
			hitglow.GetComponent<ParticleSystem>().Play();
		}
		PlayHitAnimation();
	}
	
	
	public void SetInitialData(Unit unit)
	{
		m_initiallvl = unit.GetCurrentLevel();
		m_currentdisplay.SetData(unit);
		m_newDisplay.Init(unit);
		m_materialList.ComputeCost();
		int totalexp = (int)m_materialList.Exp;
		m_slider.SetData(unit, totalexp, true);
	}
	
	
	private void PlayHitAnimation()
	{
		List<Unit> selected = UnitSelectedList.selectedList;
		if(m_squareGathering != null)
		{
			m_squareGathering.Play();
		}
		
		// The pre-increment means the first arrival, with count 1, starts card 1; card 0 was
		// started by DelayedMovement.
		if(++m_hitcount < (m_animatedObj.Count))
		{
			this.StartTask(m_animatedObj[m_hitcount].GetComponent<UnitEnhanceMaterial>().StartMoving());
		}
		
		// With 3 cards, arrivals 1 and 2 start cards 1 and 2, and arrival 3 resets the counter and
		// plays the finale.
		if(m_hitcount == selected.Count)
		{
			m_hitcount = 0;	
			if(m_complete != null)
			{
				var ss = EvbeDor.Service.Get<SoundService>();
				ss.Play("SFX_LEVELUP_ANIM");
				m_complete.Play();
				if(m_squareGathering != null)
				{
					m_squareGathering.Stop();
				}
				m_animation.TryPlayClip("robot_scale_final");
				// The slider starts only when m_complete is assigned.
				this.StartTask(PlaySlider());
			}
		}
	}
	
	
	private GameObject CreateGameObject(Vector3 Position)
	{
		GameObject tempObj = Instantiate(m_templateObj) as GameObject;
		tempObj.transform.parent = transform;
		tempObj.transform.localPosition = Position;
		tempObj.transform.localScale = Vector3.one;
		tempObj.SetActive(true);
		return tempObj;
	}
	
	
	private IEnumerator PlaySlider()
	{
		// Waits until the completion particles, including any children, have finished before
		// showing stats and starting the bar.
		while(m_complete.IsAlive())
		{
			yield return new WaitForEndOfFrame();
		}
		EvbeDor.Service.Get<SoundService>().Play("SFX_CARD_LEVELUP_ANIM");
		if(m_info != null)
		{
			m_info.SetActive(true);
		}
		if(m_labelAnim != null)
		{
			m_labelAnim.SetActive(true);
		}
		
		if(m_currentdisplay != null)
		{
			m_currentdisplay.DisplayData();
			if((m_materialList != null) && (m_newDisplay != null))
			{
				m_slider.UpdateExp((int)m_materialList.Exp);
				m_newDisplay.SetNewDisplay(UnitSoloDisplay.unitdata);
				m_newDisplay.DisplayNewData();
				m_newDisplay.DisplayDifference();
				
				if(m_slider != null)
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
		float timeElapsed = 0.0f;
		// Counts elapsed time from Time.time, so the wait follows the scaled game clock.
		while(timeElapsed < delay)
		{
			timeElapsed = Time.time - startTime;
			yield return new WaitForEndOfFrame();
		}
		
		mat.SetUnitData(data);
	}
	
	
	private IEnumerator DelayedMovement(float delay)
	{
		float startTime = Time.time;
		float timeElapsed = 0.0f;
		while(timeElapsed < delay)
		{
			timeElapsed = Time.time - startTime;
			yield return new WaitForEndOfFrame();
		}
		this.StartTask(m_animatedObj[0].GetComponent<UnitEnhanceMaterial>().StartMoving());
	}
	
	
	private IEnumerator DelayedLaunchSequence()
	{
		List<Unit> selected = UnitSelectedList.selectedList;
		for(int i=0; i<selected.Count; ++i)
		{
			// UntilDone waits for each reveal before the next one starts, so cards appear 0.1
			// seconds apart in selection order.
			yield return this.StartTask(Launch(m_animatedObj[i].GetComponent<UnitEnhanceMaterial>(), selected[i], 0.1f)).UntilDone;
		}
		this.StartTask(DelayedMovement(DELAY_BEFORE_MOVEMENT));
	}
	
	
	public void Init()
	{
		m_animatedObj = new List<GameObject>();
		List<Unit> selected = UnitSelectedList.selectedList;
		// Layouts are kept symmetric: one card uses the centre slot, two use slots 1 and 3, and
		// four leave the centre empty.
		switch(selected.Count)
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

		// Taps are ignored while a popup is open.
		if(transform.parent.GetComponentInParent<PanelControl>().IsPopupActive())
		{
			return;
		}
		// The first tap while the bar fills skips to the final state; a later tap, once m_ready is
		// set, closes the screen.
		if(m_isSliderPlaying)
		{
			m_slider.StopLevelUp();
			m_ready = true;
			m_isSliderPlaying = false;
			m_currentdisplay.SetData(UnitSoloDisplay.unitdata);
			m_currentdisplay.DisplayData();
			int lvlleft = UnitSoloDisplay.unitdata.GetCurrentLevel() - m_initiallvl;
			if(lvlleft > 0)
			{
				// Shows the full gain only if the bar events had not yet shown all the levels.
				if(m_lvlcount < lvlleft)
				{
					m_lvllabel.text = string.Format(Text.Get("BM_UEVL_SUCCESS_LEVEL", TextSubjectVerbAgreement.SINGULAR) + "+{0}", lvlleft);
					m_lvllabel.ConstraintSize();
					m_lvlAnimation.gameObject.SetActive(true);
					m_lvlAnimation.TryPlayClip("label_in");
				}
			}
			if(UnitSoloDisplay.unitdata.getMetaUnit().NextEvolve > 0) {
				CheckUnitLevel((short)(UnitSoloDisplay.unitdata.GetCurrentLevel() + (UnitSoloDisplay.unitdata.getMetaUnit().MaxLevel << 8)));
			}
		}
		else if(m_ready)
		{
			Exit();
		}
	}
	
	private void CheckUnitLevel (short pLevelFlag) {
		// Unpacks the low byte as the current level and the high byte as the max level; the evolve
		// popup appears only when they are equal.
		short lCurrent = (short) (pLevelFlag & 0xff);
		short lMax = (short) (pLevelFlag >> 8);
		if(lCurrent == lMax) {
			transform.parent.GetComponentInParent<PanelControl>().ShowUnitEvolvePopup();
		}
	}
	
	public void Exit()
	{
		if(gameObject.activeSelf)
		{
			var camera = gameObject.GetComponentInParent<Camera>();
			if (camera != null)
				camera.cullingMask ^= 1 << (LayerMask.NameToLayer("UnitDetail") & 31);
		}
		m_control.InitUnitDisplay(UnitSoloDisplay.unitdata);
		m_ready = false;
		m_nextlayer.SetActive(true);
		gameObject.SetActive(false);
		m_info.SetActive(false);	
		
		if(ON_ANIMATION_COMPLETED != null)
		{
			ON_ANIMATION_COMPLETED.InvokeEvent();
		}
		
		EvbeDor.Service.Get<HUDService>().SetSlotActive(true);
	}
}
