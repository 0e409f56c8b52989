/*
 * Drives one chest on the pick-a-chest screen. A click shakes the crate for m_intervalTime, then
 * hides it and shows the open glow, and raises OnDailyClicked with the number parsed from the
 * object's name. When the scale tween finishes it calls OnScaleFinished, which reveals the reward,
 * label and glow. OpenChestAll is the quiet path used on every chest: it shows reward and label
 * and fades the crate out. m_open is the flag the controller polls to tell when every chest is
 * done.
 */
using UnityEngine;
using System.Collections;
using UnityExtensions;

public class DailyClick : MonoBehaviour
{
	//--------------VARIABLES---------------//
	[SerializeField] private UITexture m_crate;
	[SerializeField] private GameObject m_reward;
	[SerializeField] private GameObject m_glowfx;
	[SerializeField] private GameObject m_openglowfx;
	[SerializeField] private TweenScale m_tweenscale;
	[SerializeField] private BoxCollider m_box;
	[SerializeField] private GameObject m_label;
	[SerializeField] private float m_fadeoutTime;
	[SerializeField] private float m_intervalTime;
	
	/// <summary>
	/// DailyControlLayer reads this every frame. OpenChest sets it at once, but HoldChestAll sets
	/// it only after the fade, so a chest that is still fading counts as closed.
	/// </summary>
	public bool m_open = false;
	//----------------------------------------//

	//-------------CALLBACKS-----------------//
	public static GalnovoAction OnDailyClicked;
	//----------------------------------------//

	//-------------METHODS------------------//
	/// <summary>
	/// Open the chest.
	/// </summary>
	public void OpenChest()
	{
		// A second click, or the open-all pass reaching an already opened chest, does nothing.
		if (m_open)
		{
			return;
		}
		if (m_box)
		{
			m_box.enabled = false;
		}
		iTween.ShakePosition(m_crate.gameObject, new Vector3(.025f, .025f, 0f), m_intervalTime);
		StartCoroutine(HoldChest(m_intervalTime));
		m_open = true;
	}

	/// <summary>
	/// Opens the chest with no animations. Used for stand alone.
	/// </summary>
	public void OpenChestAll()
	{
		if (m_open)
		{
			return;
		}
		if (m_box)
		{
			m_box.enabled = false;
		}
		this.StartTask(HoldChestAll(m_intervalTime));	
	}

	/// <summary>
	/// Disables the collider until all chest is opened
	/// </summary>
	public void DisableCollider()
	{
		if(m_box)
		{
			m_box.enabled = false;
		}
	}

	//--------------COROUTINES----------------//
	IEnumerator HoldChest(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		m_openglowfx.SetActive(true);
		m_openglowfx.transform.localPosition = gameObject.transform.localPosition;
		m_tweenscale.eventReceiver = gameObject;
		m_tweenscale.callWhenFinished = "OnScaleFinished";
		EvbeDor.Service.Get<SoundService>().Play("SFX_Gift_Social", SoundOpt.None, string.Empty, true, 1f, 1f, 128, 0f, false);
		if(m_crate != null)
		{
			m_crate.gameObject.SetActive(false);
		}
	}

	IEnumerator HoldChestAll(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		if(m_reward != null)
		{
			m_reward.SetActive(true);
		}
		if(m_label != null)
		{
			m_label.SetActive(true);
		}
		if(m_crate != null)
		{
			yield return this.StartTask(GameGUIUtility.FadeOut(m_fadeoutTime,m_crate)).UntilDone;
			m_open = true;
		}
	}
	//----------------------------------------//

	//--------------GET CALLBACKS-------------//

	void OnClick()
	{
		OpenChest();
		if(OnDailyClicked != null)
		{
			// The GameObject name must parse as an integer, or Convert throws a FormatException.
			// That number is the slot DailyLoginRewardList swaps the server's prize into, so chest
			// names must match list positions.
			OnDailyClicked.InvokeEvent(System.Convert.ToInt32(gameObject.name));
		}
	}

	void OnScaleFinished()
	{
		if(m_reward != null)
		{
			m_reward.SetActive(true);
		}
		if(m_label != null)
		{
			m_label.SetActive(true);
		}
		if(m_glowfx != null)
		{
			m_glowfx.SetActive(true);
			m_glowfx.transform.localPosition = gameObject.transform.localPosition;
		}
		if(m_openglowfx != null)
		{
			m_openglowfx.SetActive(false);
		}
	}
	//----------------------------------------//
}
