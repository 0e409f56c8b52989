/*
 * Shows one unit's experience gain after a battle. SetData works out the starting level and bar
 * fill from the previous exp, ShowUnit fades the row in, and StartLevelUp runs LevelUp to fill the
 * bar by the gained exp, stepping up a level each time the bar fills. progress, slider_max and
 * current_level are set by SetData and then changed by LevelUp, so SetData must run first.
 */
using EvbeDor;
using UnityEngine;
using UnityExtensions;
using System.Collections.Generic;
using System.Collections;

public class PostBattleUnit : MonoBehaviour
{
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
    
    /// <summary>
    /// Assigned from plain ints in SetData and then used in the same arithmetic as an int.
    /// </summary>
    private SecureInt m_gainExp;
    
    private SecureInt m_prevExp;

    /// <summary>
    /// Exp earned inside the current level; slider_max is that level's exp span, and a value of 0
    /// means the unit is at max level.
    /// </summary>
    private float progress;
    
    private float slider_max;

    private int current_level;

    void Awake()
    {
        SliderGlow(false);
        lcl_level_label.SetLocalizedText("QUEST_POSB_UNIT_LEVEL");
    }

    public void SetData(Unit unit, int _prevExp, int _exp)
    {   
        m_unit = unit;
        m_gainExp = _exp;
        m_prevExp = _prevExp;
        m_portrait.mainTexture = m_unit.GetIconThumbnailTexture();

        current_level = m_unit.GetLevel(m_prevExp);
        m_level.text = current_level.ToString();
        m_level_title1.gameObject.SetActive(false);

        // With prevExp 150 and level 3, a GetLevelXP(2) of 100 gives progress 50; with a level
        // span of 200, the bar starts at 0.25.
        progress = m_prevExp - m_unit.GetLevelXP(current_level - 1);
        // Max level is judged from the unit's current level, not the level derived from prevExp.
        if (unit.level == unit.getMetaUnit().MaxLevel)
        {
            slider_max = 0f;
            m_expBar.sliderValue = 1f;
        }
        else
        {
            slider_max = m_unit.GetXPForLevel(current_level) - m_unit.GetXPForLevel(current_level - 1);
            m_expBar.sliderValue = progress / slider_max;
        }
        m_unitName.text = Text.Get(unit.getMetaUnit().UnitName);
        m_exp.text = "+" + m_gainExp;
        D.Log("Current Level " + current_level);
        D.Log("Next Level " + slider_max);
    }

    public IEnumerator ShowUnit(float speed = 1)
    {
        // Needs a ChangeAlpha component on this object; at speed 1 the fade from 0 lasts about one
        // second.
        ChangeAlpha alpha_script = gameObject.GetComponent<ChangeAlpha>();
        while (alpha_script.m_alpha < 1)
        {
            alpha_script.m_alpha += Time.deltaTime * speed;
            yield return null;
        }
    }

    public void StartLevelUp()
    {
        if (gameObject.activeInHierarchy)
        {
            // The coroutine is started only when the object is active in the hierarchy; otherwise
            // no animation runs.
            this.StartTask(LevelUp());
        }
    }

    private IEnumerator LevelUp()
    {
        float overall_progress = 0f;

        D.Log(m_unit.ID + " had " + m_unit.exp.ToString() + " exp");

        if (slider_max == 0f)
        {
            SliderGlow(true);
            m_level_title1.gameObject.SetActive(true);
            m_expBar.sliderValue = 1;
            m_level_title1.text = Text.Get("POSB_MAX_LEVEL");
            m_level_title1.alpha = 1f;
        }
        else
        {
            int level = current_level + 1;
            float delta = 0f;
            float time = 0f;
            // Each frame adds a fifth of slider_max scaled by deltaTime, so one level's bar fills
            // in about five seconds whatever its size. The limit includes the previous frame's
            // step, which lets the total go slightly past m_gainExp.
            while (overall_progress <= m_gainExp + delta)
            {
                delta = (Time.deltaTime * slider_max)/5;
                overall_progress += delta;
                progress += delta;
                // Plays a tick sound about every 0.05 seconds while the bar fills.
                if (time > 0.05f)
                {
                    Service.Get<SoundService>().Play("SFX_ADD_POINTS_2");
                    time = 0;
                }
                else
                {
                    time += Time.deltaTime;
                }

                m_expBar.sliderValue = progress / slider_max;

                // When the bar fills, any overflow is dropped and progress restarts at 0. The
                // label shows the new level and the next level's span is computed; a span of 0
                // means max level was reached and the loop ends.
                if (progress >= slider_max) // PASSED PROGRESS
                {
                    m_level_title1.gameObject.SetActive(true);
                    SliderGlow(true);
                    Service.Get<SoundService>().Play("SFX_CARD_LEVELUP_ANIM");
                    m_level.text = level.ToString();
                    progress = 0f;
                    slider_max = m_unit.GetXPForLevel(level) - m_unit.GetXPForLevel(level-1);
                    level++;
                    if (slider_max == 0f)
                    {
                        m_level_title1.text = Text.Get("POSB_MAX_LEVEL");
                        m_expBar.sliderValue = 1f;
                        break;
                    }
                }
                yield return new WaitForEndOfFrame();
            }

            D.Log(m_unit.ID + " now has " + m_unit.exp.ToString() + " exp");
        }
    }

    /// <summary>
    /// Switches the bar's foreground sprite between its glowing and normal looks.
    /// </summary>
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
}
