/*
 * Plays a pop-in each time the object is enabled: its UI widgets fade from m_startAlpha to fully
 * opaque while the transform grows past its original size and settles back. Awake gathers the
 * widgets on the object and its children and records the original scale. OnEnable runs popupFlow
 * as a Task that drives the fade and the scale coroutines in parallel. OnDisable kills that task
 * and restores the small, faded start state for the next enable. The two scale steps use iTween,
 * whose completion callback clears m_isScaling, and the coroutine polls that flag every frame.
 */
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityEngine;

public class PopupAnimation : MonoBehaviour
{
	[SerializeField]
	private float m_startScale = 0.5f;

	[SerializeField]
	private float m_maxScale = 1.1f;

	[SerializeField]
	private float m_changeAlphaTime = 0.3f;

	[SerializeField]
	private float m_enlargeTime = 0.1f;

	[SerializeField]
	private float m_shrinkTime = 0.05f;

	[SerializeField]
	private float m_startAlpha;

	private List<UIWidget> m_widgetList;

	private bool m_isScaling;

	private Vector3 m_orginScale;

	private Task m_mainTask;

	private void Start()
	{
	}

	private void Update()
	{
	}

	private void Awake()
	{
		m_widgetList = new List<UIWidget>();
		UIWidget[] componentsInChildren = GetComponentsInChildren<UIWidget>();
		UIWidget component = GetComponent<UIWidget>();
		if (componentsInChildren != null && componentsInChildren.Length > 0)
		{
			m_widgetList.AddRange(componentsInChildren);
		}
		if (component != null)
		{
			m_widgetList.Add(component);
		}
		m_orginScale = base.transform.localScale;
		changeAlpha(m_startAlpha);
		changeScale(m_startScale);
	}

	private void OnEnable()
	{
		m_mainTask = new Task(this, popupFlow(), true);
	}

	private void OnDisable()
	{
		if (m_mainTask != null)
		{
			m_mainTask.Kill();
		}
		base.transform.localScale = m_orginScale;
		changeAlpha(m_startAlpha);
		changeScale(m_startScale);
	}

	private void changeAlpha(float alpha)
	{
		foreach (UIWidget widget in m_widgetList)
		{
			widget.color = new Color(widget.color.r, widget.color.g, widget.color.b, alpha);
		}
	}

	private void changeScale(float scale)
	{
		// Scales relative to the current localScale, so callers reset to m_orginScale first. For
		// example, an original scale of 1 with m_startScale 0.5 gives 0.5, and z is left
		// untouched.
		base.transform.localScale = new Vector3(base.transform.localScale.x * scale, base.transform.localScale.y * scale, base.transform.localScale.z);
	}

	private IEnumerator popupFlow()
	{
		ParallelTasks mainTask = new ParallelTasks(this);
		mainTask.addTask(changeAlphaFlow());
		mainTask.addTask(scaleUpFlow());
		mainTask.Start();
		yield return mainTask.UntilDone;
	}

	private IEnumerator changeAlphaFlow()
	{
		float time = 0f;
		float alpha = m_startAlpha;
		while (time < m_changeAlphaTime)
		{
			changeAlpha(alpha);
			// Alpha rises linearly at 1/m_changeAlphaTime per second, so with the default 0.3 s it
			// climbs from 0 toward 1. The changeAlpha(1f) after the loop covers any frame-timing
			// shortfall.
			alpha += 1f * Time.deltaTime / m_changeAlphaTime;
			time += Time.deltaTime;
			yield return null;
		}
		changeAlpha(1f);
		yield return null;
	}

	private IEnumerator scaleUpFlow()
	{
		// The overshoot target is the original scale times m_maxScale, for example 1 × 1.1 = 1.1
		// in x and y, with z kept.
		Vector3 targetScale = new Vector3(m_orginScale.x * m_maxScale, m_orginScale.y * m_maxScale, m_orginScale.z);
		base.transform.localScale = m_orginScale;
		changeScale(m_startScale);
		m_isScaling = true;
		// iTween calls "onScaleComplete" by name on this object when the tween ends, which
		// releases the wait loop below.
		iTween.ScaleTo(base.gameObject, iTween.Hash("easeType", iTween.EaseType.linear, "scale", targetScale, "time", m_enlargeTime, "oncomplete", "onScaleComplete"));
		while (m_isScaling)
		{
			yield return null;
		}
		// The flag is re-armed before the shrink tween, because the first callback has cleared it.
		m_isScaling = true;
		iTween.ScaleTo(base.gameObject, iTween.Hash("easeType", iTween.EaseType.linear, "scale", m_orginScale, "time", m_shrinkTime, "oncomplete", "onScaleComplete"));
		while (m_isScaling)
		{
			yield return null;
		}
		// Snaps to the exact original scale so that tween rounding leaves no residue.
		base.transform.localScale = m_orginScale;
	}

	private void onScaleComplete()
	{
		m_isScaling = false;
	}
}
