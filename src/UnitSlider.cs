/*
 * Animates a unit's experience bar as gained experience is added, from the progress within its
 * current level across any level-ups, with percentage text, tick sounds and a glowing bar. SetData
 * must be called first: it stores two copies of the unit, the gained amount and the starting
 * progress and level span. StartLevelUp runs the animation, while StopLevelUp cancels it and jumps
 * to the final state that PreviewSlider computes from the total experience. Listeners learn of
 * each filled bar through ON_BARMAX and of the end of the animation through ON_LEVEL_COMPLETED.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityExtensions;

public class UnitSlider : MonoBehaviour
{
	public static GalnovoAction ON_BARMAX;

	public static GalnovoAction ON_LEVEL_COMPLETED;

	[SerializeField]
	private UISlider m_expBar;

	[SerializeField]
	private UILabel m_percent;

	private EvbeDor.Task m_curTask;

	private Unit m_unit;

	private Unit m_originalUnit;

	private SecureInt m_gainExp;

	private bool m_glow;

	/// <summary>
	/// Experience gained inside the current level; the bar shows progress / slider_max.
	/// </summary>
	private float progress;

	private float slider_max;

	private void Awake()
	{
		SliderGlow(false);
	}

	public void SetData(Unit unit, int _exp, bool glow = true)
	{
		m_unit = new Unit(unit);
		m_originalUnit = new Unit(unit);
		m_gainExp = (SecureInt)_exp;
		SliderGlow(false);
		int currentLevel = m_unit.GetCurrentLevel();
		// For example, if the previous level ends at 100, the current one at 250 and the unit has
		// 160, progress is 60 and slider_max is 150, giving 0.4 and "40%".
		progress = m_unit.exp - m_unit.GetXPForLevel(currentLevel - 1);
		D.Warn("Progress: " + progress);
		slider_max = m_unit.GetXPForLevel(currentLevel) - m_unit.GetXPForLevel(currentLevel - 1);
		D.Warn("Unit Current Xp: " + m_unit.exp);
		D.Warn(string.Format("progress xp: {0}, slider max: {1}, xp req: {2}, xp req1: {3}, currentlevel: {4}  ", progress, slider_max, m_unit.GetXPForLevel(currentLevel), m_unit.GetXPForLevel(currentLevel - 1), currentLevel));
		m_expBar.sliderValue = progress / slider_max;
		if ((bool)m_percent)
		{
			m_percent.text = $"{Math.Truncate(m_expBar.sliderValue * 100f)}%";
		}
		m_glow = glow;
	}

	public void UpdateExp(int _exp)
	{
		m_gainExp = (SecureInt)_exp;
	}

	/// <summary>
	/// At or above the unit's max level the bar is shown full; otherwise it shows the progress
	/// within the level reached by the summed experience.
	/// </summary>
	public void PreviewSlider(Unit unit, int _exp)
	{
		D.Warn("Preview Slider");
		int exp = unit.exp + _exp;
		int level = unit.GetLevel(exp);
		if (level < unit.getMetaUnit().MaxLevel)
		{
			progress = exp - unit.GetXPForLevel(level - 1);
			slider_max = unit.GetXPForLevel(level) - unit.GetXPForLevel(level - 1);
			m_expBar.sliderValue = progress / slider_max;
			if ((bool)m_percent)
			{
				m_percent.text = $"{Math.Truncate(m_expBar.sliderValue * 100f)}%";
			}
		}
		else
		{
			m_expBar.sliderValue = 1f;
			if ((bool)m_percent)
			{
				m_percent.text = "100%";
			}
		}
	}

	public void StartLevelUp()
	{
		m_curTask = this.StartTask(LevelUp());
	}

	/// <summary>
	/// Kills the running animation and shows the end result straight away, computed from the
	/// unchanged copy of the unit.
	/// </summary>
	public void StopLevelUp()
	{
		if (m_curTask != null)
		{
			m_curTask.Kill();
		}
		SliderGlow(true);
		PreviewSlider(m_originalUnit, (int)m_gainExp);
	}

	private IEnumerator LevelUp()
	{
		float overall_progress = 0f;
		if (m_unit.GetCurrentLevel() == m_unit.getMetaUnit().MaxLevel)
		{
			SliderGlow(m_glow);
			m_expBar.sliderValue = 1f;
			if (ON_LEVEL_COMPLETED != null)
			{
				ON_LEVEL_COMPLETED();
			}
			yield break;
		}
		int level = m_unit.GetCurrentLevel();
		if (progress + (float)(int)m_gainExp >= slider_max)
		{
			SliderGlow(true);
		}
		float delta = 0f;
		float time = 0f;
		while (overall_progress < (float)(int)m_gainExp)
		{
			// The fill rate is twice a level's span per second, so each level takes about half a
			// second whatever its size.
			delta = Time.deltaTime * slider_max * 2f;
			overall_progress += delta;
			progress += delta;
			m_expBar.sliderValue = progress / slider_max;
			if ((bool)m_percent)
			{
				m_percent.text = $"{Math.Truncate(m_expBar.sliderValue * 100f)}%";
			}
			if (time > 0.05f)
			{
				EvbeDor.Service.Get<SoundService>().Play("SFX_ADD_POINTS_2");
				time = 0f;
			}
			else
			{
				time += Time.deltaTime;
			}
			// Any excess beyond the filled level is dropped when progress resets to 0;
			// PreviewSlider at the end shows the exact final bar. The loop also ends when the next
			// level has a zero span or is the max level.
			if (progress >= slider_max)
			{
				SliderGlow(m_glow);
				level++;
				if (ON_BARMAX != null)
				{
					ON_BARMAX(m_unit, level);
				}
				progress = 0f;
				slider_max = m_unit.GetXPForLevel(level) - m_unit.GetXPForLevel(level - 1);
				if (slider_max == 0f || level == m_unit.getMetaUnit().MaxLevel)
				{
					SliderGlow(true);
					EvbeDor.Service.Get<SoundService>().Play("SFX_CARD_LEVELUP_ANIM");
					m_expBar.sliderValue = 1f;
					if ((bool)m_percent)
					{
						m_percent.text = "100%";
					}
					break;
				}
			}
			yield return new WaitForEndOfFrame();
		}
		PreviewSlider(m_unit, (int)m_gainExp);
		if (ON_LEVEL_COMPLETED != null)
		{
			ON_LEVEL_COMPLETED();
		}
	}

	private void SliderGlow(bool bGlow)
	{
		m_expBar.foreground.GetComponent<UISprite>().spriteName = ((!bGlow) ? "bar_lightblue" : "bar_glow");
	}
}
