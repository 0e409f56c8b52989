/*
 * Shows one unit's result after a battle. SetData fills the portrait, name and gained-experience
 * text, and sets the bar's starting fill from the experience held before the battle. ShowUnit
 * fades the element in, and StartLevelUp then animates the gain. SetData must run first, because
 * LevelUp reads the progress, slider_max and current_level it leaves behind; a slider_max of zero
 * means max level.
 */
using UnityEngine;
using UnityExtensions;

public class PostBattleUnit : MonoBehaviour
{
	public PostBattleUnit()
	{
	}

	private void Awake()
	{
		SliderGlow(false);
		lcl_level_label.SetLocalizedText("QUEST_POSB_UNIT_LEVEL");
	}

	public void SetData(Unit unit, int _prevExp, int _exp)
	{
		m_unit = unit;
		m_gainExp = (SecureInt)_exp;
		m_prevExp = (SecureInt)_prevExp;
		m_portrait.mainTexture = m_unit.GetIconThumbnailTexture();
		current_level = m_unit.GetLevel((int)m_prevExp);
		m_level.text = current_level.ToString();
		m_level_title1.gameObject.SetActive(false);
		// Experience already earned inside the current level, which is where the bar starts and
		// what LevelUp keeps adding to.
		progress = (int)m_prevExp - (long)m_unit.GetLevelXP(current_level - 1);
		if (unit.level == unit.getMetaUnit().MaxLevel)
		{
			// A zero here tells LevelUp to show the max-level title instead of animating the bar.
			slider_max = 0f;
			m_expBar.sliderValue = 1f;
		}
		else
		{
			slider_max = m_unit.GetXPForLevel(current_level) - m_unit.GetXPForLevel(current_level - 1);
			m_expBar.sliderValue = progress / slider_max;
		}
		m_unitName.text = Text.Get(unit.getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR);
		m_exp.text = "+" + m_gainExp;
		D.Log("Current Level " + current_level);
		D.Log("Next Level " + slider_max);
	}

	/// <summary>
	/// Raises the alpha by deltaTime times speed each frame until it reaches 1, so at speed 1 the
	/// fade lasts about a second; the object needs a ChangeAlpha component.
	/// </summary>
	public System.Collections.IEnumerator ShowUnit(float speed = 1f)
	{
		var alpha_script = base.gameObject.GetComponent<ChangeAlpha>();
		while (alpha_script.m_alpha < 1f)
		{
			alpha_script.m_alpha += Time.deltaTime * speed;
			yield return null;
		}
	}

	public void StartLevelUp()
	{
		// When the object is inactive, no animation starts and the bar stays as SetData left it.
		if (base.gameObject.activeInHierarchy)
		{
			this.StartTask(LevelUp());
		}
	}

	private System.Collections.IEnumerator LevelUp()
	{
		float overall_progress = 0f;
		D.Log(m_unit.ID + " had " + m_unit.exp + " exp");
		if (slider_max == 0f)
		{
			SliderGlow(true);
			m_level_title1.gameObject.SetActive(true);
			m_expBar.sliderValue = 1f;
			m_level_title1.text = Text.Get("POSB_MAX_LEVEL", TextSubjectVerbAgreement.SINGULAR);
			m_level_title1.alpha = 1f;
		}
		else
		{
			int level = current_level + 1;
			float delta = 0f;
			float time = 0f;
			// Keeps adding until overall_progress passes the gained experience plus the previous
			// frame's step.
			while (overall_progress <= (int)m_gainExp + delta)
			{
				// The step scales with the level's size, so each level fills in about five
				// seconds: slider_max 100 at deltaTime 0.02 adds 0.4 per frame.
				delta = Time.deltaTime * slider_max / 5f;
				overall_progress += delta;
				progress += delta;
				// Limits the points sound to roughly one play per 0.05 seconds of frames.
				if (time > 0.05f)
				{
					EvbeDor.Service.Get<SoundService>().Play("SFX_ADD_POINTS_2", SoundOpt.None);
					time = 0f;
				}
				else
				{
					time += Time.deltaTime;
				}
				m_expBar.sliderValue = (float)progress / slider_max;
				if ((float)progress >= slider_max)
				{
					m_level_title1.gameObject.SetActive(true);
					SliderGlow(true);
					EvbeDor.Service.Get<SoundService>().Play("SFX_CARD_LEVELUP_ANIM", SoundOpt.None);
					m_level.text = level.ToString();
					// The bar restarts empty for the next level, whose size comes from
					// GetXPForLevel; a size of zero means max level and ends the loop.
					progress = 0f;
					slider_max = m_unit.GetXPForLevel(level) - m_unit.GetXPForLevel(level - 1);
					level++;
					if (slider_max == 0f)
					{
						m_level_title1.text = Text.Get("POSB_MAX_LEVEL", TextSubjectVerbAgreement.SINGULAR);
						m_expBar.sliderValue = 1f;
						break;
					}
				}
				yield return new WaitForEndOfFrame();
			}
			D.Log(m_unit.ID + " now has " + m_unit.exp + " exp");
		}
	}

	private void SliderGlow(bool bGlow)
	{
		if (bGlow)
		{
			m_expBar.foreground.GetComponent<UISprite>().spriteName = "bar_glow";
		}
		else
		{
			m_expBar.foreground.GetComponent<UISprite>().spriteName = "bar_lightblue";
		}
	}

	[SerializeField]
	private UITexture m_portrait;

	[SerializeField]
	private UILabel m_level;
	[SerializeField]
	private UISlider m_expBar;
	[SerializeField]
	private UILabel m_level_title1;
	[SerializeField]
	private UILabel m_unitName;
	[SerializeField]
	private UILabel m_exp;
	[SerializeField]
	private UILabel lcl_level_label;
	private Unit m_unit;
	private SecureInt m_gainExp;
	private SecureInt m_prevExp;
	private float progress;
	private float slider_max;
	private int current_level;
}
