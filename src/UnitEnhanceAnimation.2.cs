/*
 * Plays the enhance sequence for the units in UnitSelectedList.selectedList. Init fills one slot
 * and one glow copy per unit, FadeOutAll fades every slot, MoveAllUnits slides every glow to the
 * target, and Enhance switches to the next layer and raises ON_LEVELUP. Each stage starts the next
 * only after all of its tasks stop running, and m_tasklist is reused by both stages. Glow copies
 * are kept in m_objlist and destroyed on disable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

public class UnitEnhanceAnimation : MonoBehaviour
{
	[SerializeField]
	private float m_fadeouttime;

	[SerializeField]
	private float m_movetime;

	[SerializeField]
	private GameObject m_smallglow;

	[SerializeField]
	private GameObject m_bigglow;

	[SerializeField]
	private Transform m_target;

	[SerializeField]
	private GameObject[] m_slots;

	[SerializeField]
	private UITexture[] m_frames;

	[SerializeField]
	private UITexture[] m_portrait;

	[SerializeField]
	private GameObject m_nextlayer;

	private List<ChangeAlpha> m_alphalist = new List<ChangeAlpha>();

	private List<EvbeDor.Task> m_tasklist = new List<EvbeDor.Task>();

	private List<GameObject> m_objlist = new List<GameObject>();

	public static GalnovoAction ON_LEVELUP;

	private void OnDisable()
	{
		foreach (GameObject item in m_objlist)
		{
			UnityEngine.Object.DestroyObject(item);
		}
		m_objlist.Clear();
	}

	public void Init()
	{
		List<Unit> selectedList = UnitSelectedList.selectedList;
		for (int i = 0; i < selectedList.Count; i++)
		{
			m_slots[i].SetActive(true);
			m_frames[i].SetTexture(selectedList[i].GetSmallFrameTexture());
			m_portrait[i].SetTexture(selectedList[i].GetIconThumbnailTexture());
			GameObject gameObject = (GameObject)UnityEngine.Object.Instantiate(m_smallglow, m_smallglow.transform.position, m_smallglow.transform.rotation);
			gameObject.transform.parent = base.transform;
			gameObject.transform.position = new Vector3(m_slots[i].transform.position.x, m_slots[i].transform.position.y, 0f);
			gameObject.transform.localScale = Vector3.one;
			m_objlist.Add(gameObject);
			m_alphalist.Add(m_slots[i].GetComponent<ChangeAlpha>());
		}
		// Five slots are assumed; slots past the selection are hidden, so three units hide slots 3
		// and 4.
		for (int j = selectedList.Count; j < 5; j++)
		{
			m_slots[j].SetActive(false);
		}
		this.StartTask(FadeOutAll());
	}

	private IEnumerator FadeOutAll()
	{
		m_tasklist.Clear();
		for (int i = 0; i < UnitSelectedList.selectedList.Count; i++)
		{
			m_tasklist.Add(this.StartTask(GameGUIUtility.FadeOut(m_fadeouttime, m_alphalist[i])));
		}
		// Polls every frame until no fade task is still running, so the stage waits for the
		// slowest fade.
		bool moving;
		do
		{
			moving = false;
			foreach (EvbeDor.Task item in m_tasklist)
			{
				if (item.Running)
				{
					moving = true;
				}
			}
			yield return new WaitForEndOfFrame();
		}
		while (moving);
		this.StartTask(MoveAllUnits());
	}

	private IEnumerator MoveAllUnits()
	{
		m_tasklist.Clear();
		for (int i = 0; i < UnitSelectedList.selectedList.Count; i++)
		{
			m_tasklist.Add(this.StartTask(MoveToTarget(m_objlist[i].transform, m_target.transform.position, m_movetime)));
		}
		bool moving;
		do
		{
			moving = false;
			foreach (EvbeDor.Task item in m_tasklist)
			{
				if (item.Running)
				{
					moving = true;
				}
			}
			yield return new WaitForEndOfFrame();
		}
		while (moving);
		Enhance();
	}

	private IEnumerator MoveToTarget(Transform trans, Vector3 endpos, float timeinterval)
	{
		float startTime = Time.time;
		float TimeElapsed = 0f;
		Vector3 startpos = trans.position;
		// t is elapsed time over the interval, so 0.3 s of 1.2 s puts the glow a quarter of the
		// way. A zero interval skips the loop, and the final assignment places the glow exactly at
		// endpos.
		while (TimeElapsed < timeinterval)
		{
			TimeElapsed = Time.time - startTime;
			float t = TimeElapsed / timeinterval;
			trans.position = Vector3.Lerp(startpos, endpos, t);
			yield return new WaitForEndOfFrame();
		}
		trans.position = endpos;
	}

	private IEnumerator HoldTimer(float seconds)
	{
		yield return new WaitForSeconds(seconds);
	}

	private void Enhance()
	{
		StartCoroutine(HoldTimer(1f));
		if (m_nextlayer != null)
		{
			m_nextlayer.SetActive(true);
			// Hiding this object triggers OnDisable, which destroys the glow copies; ON_LEVELUP is
			// still raised afterwards because the method keeps running.
			base.gameObject.SetActive(false);
		}
		if (ON_LEVELUP != null)
		{
			ON_LEVELUP.InvokeEvent();
		}
	}
}
