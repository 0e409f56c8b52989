/*
 * Animates a unit's experience bar after a gain. SetData builds two copies of the unit and shows
 * its progress in the current level, StartLevelUp runs LevelUp to fill the bar frame by frame
 * across level-ups, and StopLevelUp kills that animation and jumps to the end state from
 * PreviewSlider. ON_BARMAX fires each time the bar fills, and ON_LEVEL_COMPLETED fires when the
 * animation ends. SetData must come first, since LevelUp relies on the progress and slider_max it
 * sets.
 */
using UnityEngine;
using System.Collections;
using UnityExtensions;
using System.Collections.Generic;

public class UnitSlider : MonoBehaviour
{
	[SerializeField]
	private UISlider m_expBar;
	[SerializeField]
	private UILabel m_percent;

	//variables
	private EvbeDor.Task	m_curTask;
	private Unit			m_unit;
	private Unit			m_originalUnit;
	/// <summary>
	/// Experience to add on top of the unit's exp; UpdateExp can change it, and LevelUp rereads it
	/// on every frame.
	/// </summary>
	private SecureInt		m_gainExp;
	private bool			m_glow;

	/// <summary>
	/// progress is experience into the current level and slider_max that level's width, so the bar
	/// shows their ratio.
	/// </summary>
	float progress;
	float slider_max;

	public static GalnovoAction ON_BARMAX;
	public static GalnovoAction ON_LEVEL_COMPLETED;

	void Awake ()
	{
		SliderGlow(false);
	}

	public void SetData(Unit unit, int _exp, bool glow = true)
	{
		m_unit = new Unit (unit);
		m_originalUnit = new Unit (unit);
		m_gainExp = _exp;

		SliderGlow(false);

		int currLevel = m_unit.GetCurrentLevel ();
		// Example: if GetXPForLevel(currLevel - 1) is 100, GetXPForLevel(currLevel) is 250 and exp
		// is 160, progress is 60, slider_max 150, the bar 0.4 and the label 40%.
		progress = m_unit.exp - m_unit.GetXPForLevel (currLevel - 1);
		slider_max = m_unit.GetXPForLevel (currLevel) - m_unit.GetXPForLevel (currLevel - 1);
		D.Warn ("Unit Current Xp: " + m_unit.exp);
		D.Warn ("progress xp: "+progress+", slider max: "+slider_max+", xp req: "+m_unit.GetXPForLevel (currLevel)+", xp req1: "+m_unit.GetXPForLevel (currLevel-1)+", currentlevel: "+currLevel+"  ");

		m_expBar.sliderValue = progress / slider_max;

		if (m_percent != null)
						m_percent.text = System.String.Format ("{0}%", System.Math.Truncate (m_expBar.sliderValue * 100));

		m_glow = glow;
	}
	public void UpdateExp(int _exp)
	{
		m_gainExp = _exp;
	}

	public void PreviewSlider(Unit unit, int _exp)
	{
		D.Warn ("Preview Slider");
		// Uses the level for the summed experience and the progress within it, or a full bar when
		// that level reaches MaxLevel.
		int total_exp = unit.exp + _exp;
		int newLevel = unit.GetLevelForXP ((uint)total_exp);
		if (newLevel < unit.getMetaUnit ().MaxLevel) {
				progress = total_exp - unit.GetXPForLevel (newLevel - 1);
				slider_max = unit.GetXPForLevel (newLevel) - unit.GetXPForLevel (newLevel - 1);
				m_expBar.sliderValue = progress / slider_max;

				if (m_percent != null)
						m_percent.text = System.String.Format ("{0}%", System.Math.Truncate (m_expBar.sliderValue * 100));
		} else
		{
				m_expBar.sliderValue = 1;
				if (m_percent != null)
						m_percent.text = "100%";
		}
	}

	public void StartLevelUp()
	{
		m_curTask = this.StartTask(LevelUp());
	}

	public void StopLevelUp()
	{
		if(m_curTask != null)
			m_curTask.Kill();

		SliderGlow(true);
		PreviewSlider(m_originalUnit, m_gainExp);
	}

	IEnumerator LevelUp()
	{
		float overall_progress = 0.0f;

		if( m_unit.GetCurrentLevel () == m_unit.getMetaUnit ().MaxLevel ) {
			SliderGlow (m_glow);
				m_expBar.sliderValue = 1;

			if(ON_LEVEL_COMPLETED != null)
				ON_LEVEL_COMPLETED.InvokeEvent(new object[0]);
		} else {
			int currlevel = m_unit.GetCurrentLevel ();

			if (progress + m_gainExp >= slider_max)
				SliderGlow (true);

			// get the distance per second
			float delta = 0.0f;
			float time = 0.0f;
			while( overall_progress < m_gainExp )
			{	
				// Fills at twice slider_max per second, so each level takes about half a second
				// whatever its width; overall_progress counts the experience animated so far.
				delta = Time.deltaTime * slider_max * 2.0f;
				overall_progress += delta;
				progress += delta;


				m_expBar.sliderValue = progress / slider_max;

				if (m_percent != null)
					m_percent.text = System.String.Format ("{0}%", System.Math.Truncate (m_expBar.sliderValue * 100));

				// Throttles the tick sound to roughly one play every 0.05 s.
				if(time > 0.05f)
				{
					EvbeDor.Service.Get<SoundService>().Play("SFX_ADD_POINTS_2", SoundOpt.None, string.Empty, true, 1.0f, 1.0f, 128, 0.0f, false);
					time = 0.0f;
				}
				else
				{
					time+= Time.deltaTime; 
				}

				if( progress >= slider_max ) // EXP BAR IS FULL
				{
					SliderGlow(m_glow);
					currlevel++;

					if(ON_BARMAX != null)
					{
						ON_BARMAX.InvokeEvent(new object[] { m_unit, currlevel });
					}

					//reset bar and recalibrate max
					progress = 0.0f;
					slider_max = m_unit.GetXPForLevel(currlevel) - m_unit.GetXPForLevel(currlevel-1);

					// A zero-width level or reaching MaxLevel ends the animation with a full bar.
					if( slider_max == 0.0f || currlevel == m_unit.getMetaUnit().MaxLevel ) // MAX LEVEL
					{
						SliderGlow(true);
						EvbeDor.Service.Get<SoundService>().Play("SFX_CARD_LEVELUP_ANIM", SoundOpt.None, string.Empty, true, 1.0f, 1.0f, 128, 0.0f, false);
						m_expBar.sliderValue = 1;

						if (m_percent != null)
							m_percent.text = "100%";

						break;
					}
				}

				yield return new WaitForEndOfFrame();
			}

			// The loop itself leaves m_unit.exp unchanged, so this sets the exact final position
			// regardless of per-frame overshoot.
			PreviewSlider(m_unit, m_gainExp);

			if(ON_LEVEL_COMPLETED != null)
				ON_LEVEL_COMPLETED.InvokeEvent(new object[0]);
		} 
	}

	/// <summary>
	/// Switches the bar's foreground sprite between the glow and plain sprites.
	/// </summary>
	void SliderGlow(bool bGlow)
	{
		//transition component
		m_expBar.foreground.GetComponent<UISprite>().spriteName = bGlow ? "bar_glow" : "bar_lightblue";
	}
}
