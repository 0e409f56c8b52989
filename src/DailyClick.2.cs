/*
 * Drives one chest in the daily reward grid. A click shakes the crate, starts a delayed open, and
 * raises the static OnDailyClicked event with the GameObject's name parsed as an int. After the
 * delay, HoldChest shows the open glow, plays a sound and hides the crate, and registers
 * OnScaleFinished as the TweenScale finish callback, which reveals the reward, label and glow.
 * OpenChestAll is the reveal for the other chests: no shake, the reward shows and the crate fades
 * out. m_open makes either path run once per chest.
 */
using UnityEngine;
using System.Collections;
using UnityExtensions;
using System;
using EvbeDor;

public class DailyClick : MonoBehaviour {
    [SerializeField]
    UITexture m_crate = null;
    [SerializeField]
    GameObject m_reward = null;
    [SerializeField]
    GameObject m_glowfx = null;
    [SerializeField]
    GameObject m_openglowfx = null;
    [SerializeField]
    TweenScale m_tweenscale = null;
    [SerializeField]
    BoxCollider m_box = null;
    [SerializeField]
    GameObject m_label = null;
    [SerializeField]
    float m_fadeoutTime = 0;
    [SerializeField]
    float m_intervalTime = 0;
    bool m_open = false;
    /// <summary>
    /// Static, so every chest shares one event; listeners in this document receive the slot number
    /// as data[0].
    /// </summary>
    public static GalnovoAction OnDailyClicked;


    public void OpenChest()
    {
        if(m_open)
        {
            return;
        }
        if(m_box)
        {
            m_box.enabled = false;
        }
        iTween.ShakePosition(m_crate.gameObject,new Vector3(0.025f,0.025f,0),m_intervalTime);
        StartCoroutine(HoldChest(m_intervalTime));
        m_open = true;
    }

    public void OpenChestAll()
    {
        if(m_open)
        {
            return;
        }
        if (m_box)
        {
            m_box.enabled = false;
        }

        StartCoroutine(HoldChestAll(m_intervalTime));
        m_open = true;
    }

    public void DisableCollider()
    {
        if (m_box)
        {
            m_box.enabled = false;
        }
    }

    IEnumerator HoldChest(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        m_openglowfx.SetActive(true);
        m_openglowfx.transform.localPosition = transform.localPosition;
        // OnScaleFinished is reached by name through the tween's event receiver, so renaming that
        // method breaks the reveal.
        m_tweenscale.eventReceiver = this.gameObject;
        m_tweenscale.callWhenFinished = "OnScaleFinished";

        var sound = Service.Get<SoundService>();
        sound.Play("SFX_Gift_Social");

        if (m_crate != null)
        {
            m_crate.gameObject.SetActive(false);
        }
    }

    IEnumerator HoldChestAll(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        if(m_reward!=null)
        {
            m_reward.SetActive(true);
        }

        if(m_label != null)
        {
            m_label.SetActive(true);
        }

        if (m_crate!= null)
        {
            yield return this.StartTask(GameGUIUtility.FadeOut(m_fadeoutTime, m_crate)).UntilDone;
        }
    }

    void OnClick()
    {
        // OpenChest runs before the event, so this chest is already marked open when listeners
        // call OpenChestAll on every chest, and it returns early for this one.
        OpenChest();
        if(OnDailyClicked!=null)
        {
            // Convert.ToInt32 throws if the object name is not a number, so chest objects must be
            // named by their slot index.
            OnDailyClicked.InvokeEvent(Convert.ToInt32(this.gameObject.name));
        }
    }

    void OnScaleFinished()
    {
        
        if(m_reward!=null)
        {
            m_reward.SetActive(true);
        }

        if (m_label != null)
        {
            m_label.SetActive(true);
        }

        if(m_glowfx!=null)
        {
            m_glowfx.SetActive(true);
            m_glowfx.transform.localPosition = transform.localPosition;
        }

        if(m_openglowfx!=null)
        {
            m_openglowfx.SetActive(false);
        }
    }
}
