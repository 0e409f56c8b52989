/*
 * Shows one unit's portrait, level and gained experience after a battle. When LevelUp is called,
 * it animates the experience bar at LEVEL_SPEED bars per second and raises the shown level each
 * time the bar overflows. When the animation ends, it adds the experience to the unit and raises
 * the static OnLevelUpComplete event, so SetData must come before LevelUp.
 */
using UnityEngine;
using System.Collections;
using UnityExtensions;

public class BattleEndUnit : MonoBehaviour
{
	[SerializeField] private UITexture m_portrait;
	[SerializeField] private UILabel m_level;
	[SerializeField] private UILabel m_exp;
	[SerializeField] private UISlider m_expBar;
	[SerializeField] private UILabel m_exp_tick;
	
	private Unit m_unit;
	private SecureInt m_gainExp;

	public static event GalnovoAction OnLevelUpComplete;
	
	readonly float LEVEL_SPEED = 2f;


	void Awake()
	{
	}

	public void SetData(Unit _unit, int _exp)
	{
		m_unit = _unit;
		m_gainExp = (SecureInt)_exp;

		m_level.text = "Lev " + m_unit.GetCurrentLevel();

		m_exp.text = "+" + m_gainExp.ToString();

		// Thumbnails are loaded by ID padded to four digits, so ID 7 becomes 0007.
		m_portrait.SetTexture(Resources.Load("Textures/UnitThumbNails/" + _unit.ID.ToString("D4")) as Texture, false);
	}

	public void LevelUp()
	{
		this.StartTask(LevelUpSlider());
	}

	IEnumerator LevelUpBlink()
	{
		yield return null;
	}

	IEnumerator LevelUpSlider()
	{
		bool bAnimate = true;
		int levelup = 0;
		float time = 0f;
		float exp_added = 0f;
		float slider_max = 0f;
		int m_curExp = m_unit.exp;

		if( GameUtility.GetGamePlayer().level == 1 ) {
			slider_max = m_unit.GetXPForLevel(m_unit.GetCurrentLevel());
		} else {
			slider_max = m_unit.GetXPForLevel(m_unit.GetCurrentLevel())-
									m_unit.GetXPForLevel(m_unit.GetCurrentLevel()-1);
		}

		// Each frame adds deltaTime*LEVEL_SPEED*slider_max, so one full bar fills in half a
		// second. The loop stops once the total added reaches the gained amount.
		while (bAnimate) {
			time += Time.deltaTime * LEVEL_SPEED * slider_max;
			exp_added += Time.deltaTime * LEVEL_SPEED * slider_max;

			m_exp_tick.text = ((m_curExp + time) / slider_max).ToString();
			m_expBar.sliderValue = (m_curExp + time) / slider_max;

			if (exp_added >= (int)m_gainExp) {
				bAnimate = false;
			}

			// On overflow the bar restarts from zero, and slider_max becomes the experience span
			// of the next level.
			if (m_curExp + time > slider_max) {	//level up!!
				this.StartTask(LevelUpBlink());
				levelup++;

				m_curExp = 0;
				time = 0f;

				m_level.text = "Lev " + (m_unit.GetCurrentLevel() + levelup);

				slider_max =	m_unit.GetXPForLevel(m_unit.GetCurrentLevel()+levelup) -
								m_unit.GetXPForLevel(m_unit.GetCurrentLevel()+levelup-1);
			}

			yield return null;

			if (exp_added >= (int)m_gainExp) {
				bAnimate = false;
			}
		}

		yield return null;

		m_unit.AddXP((int)m_gainExp);
		if(OnLevelUpComplete != null)
		 	OnLevelUpComplete();
	}
}
