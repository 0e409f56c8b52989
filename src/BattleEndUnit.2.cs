/*
 * Shows one unit's portrait, level and gained experience, and animates its experience bar. SetData
 * must run before LevelUp, because the animation reads the stored unit. The experience is added to
 * the unit only after the bar finishes, and then the static OnLevelUpComplete event fires.
 */
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;

public class BattleEndUnit : UnityEngine.MonoBehaviour
{
    public static event GalnovoAction OnLevelUpComplete;

    [UnityEngine.SerializeField]
    private UITexture m_portrait;

    [UnityEngine.SerializeField]
    private UILabel m_level;

    [UnityEngine.SerializeField]
    private UILabel m_exp;

    [UnityEngine.SerializeField]
    private UISlider m_expBar;

    [UnityEngine.SerializeField]
    private UILabel m_exp_tick;

	Unit m_unit = null;

    SecureInt m_gainExp;
    readonly float LEVEL_SPEED = 2.0f;

    void Awake()
    {
    }

    /////// FUNCTIONS ///////
    public void SetData(Unit _unit, int _exp)
    {
        m_unit = _unit;
        m_gainExp = _exp;

        m_level.text = "Lev " + m_unit.GetCurrentLevel();
        m_exp.text = "+" + m_gainExp.ToString ();

        // The unit ID is padded to four digits, so ID 7 loads Textures/UnitThumbNails/0007.
        m_portrait.SetTexture(UnityEngine.Resources.Load<UnityEngine.Texture>("Textures/UnitThumbNails/" + _unit.ID.ToString("D4")));
    }

	public void LevelUp()
	{
		this.StartTask(LevelUpSlider());
	}
	
	System.Collections.IEnumerator LevelUpBlink() 
	{ 
		yield return null; 
	}

    System.Collections.IEnumerator LevelUpSlider()
    {
        bool bAnimate = true;

        int levelup = 0;

        float time = 0.0f;
        float exp_added = 0.0f;
		float slider_max = 0.0f;
		
        int m_curExp = m_unit.exp;

		// Sets the bar length for the current level. It uses the cumulative threshold when the
		// player (not the unit) is level 1, and otherwise the difference between this level's
		// threshold and the previous one.
		if(GameUtility.GetGamePlayer().level == 1){
			slider_max = m_unit.GetXPForLevel(m_unit.GetCurrentLevel());

		} else {
			slider_max = (m_unit.GetXPForLevel(m_unit.GetCurrentLevel()) - m_unit.GetXPForLevel( m_unit.GetCurrentLevel() - 1));		
		}

        while (bAnimate)
        {
            // Each frame advances by deltaTime times 2 times the bar length, so any level's bar
            // fills in half a second. For example, a length of 100 at 0.02 s per frame adds 4 per
            // frame.
            time += UnityEngine.Time.deltaTime * LEVEL_SPEED * slider_max;
            exp_added += UnityEngine.Time.deltaTime * LEVEL_SPEED * slider_max;

			m_exp_tick.text = ((m_curExp + time)/ slider_max).ToString();
            m_expBar.sliderValue = (m_curExp + time) / slider_max;

            if (exp_added >= (int)m_gainExp)
            {
                bAnimate = false;
            }

			// On overflow the bar restarts from zero with the next level's length. Meanwhile
			// exp_added keeps counting across levels until it reaches the gained amount.
			if(m_curExp + time > slider_max)
			{
                this.StartTask(LevelUpBlink());

				levelup++;
				
				m_curExp = 0;
				time = 0.0f;

				m_level.text = "Lev " + (m_unit.GetCurrentLevel() + levelup);

				slider_max = m_unit.GetXPForLevel(m_unit.GetCurrentLevel() + levelup) - m_unit.GetXPForLevel( m_unit.GetCurrentLevel() + levelup - 1);
			}

            yield return null;

            if (exp_added >= (int)m_gainExp)
            {
                bAnimate = false;
            }
        }

        yield return null;

        m_unit.AddXP((int)m_gainExp);

        OnLevelUpComplete.InvokeEvent();
    }
}
