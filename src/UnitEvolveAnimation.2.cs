/*
 * Plays the evolution sequence and then applies the evolution. Init fills the material slots and
 * places a glow copy over each used slot. It then chains the coroutines FadeOutAll, MoveAllUnits
 * and Evolve. Each stage waits until every one of its per-slot tasks has stopped. Evolve deducts
 * the cost, and LoadUnit evolves the unit data, loads its prefab, shows its detail view and raises
 * ON_EVOLVE_SUCCESS.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;

public class UnitEvolveAnimation : MonoBehaviour
{
	[SerializeField]
	float m_fadeouttime;
	[SerializeField]
	float m_movetime;
	[SerializeField]
	GameObject m_smallglow;
	[SerializeField]
	GameObject m_bigglow;
	[SerializeField]
	Transform m_target;
	[SerializeField]
	UnitEvolutionMaterialList m_evomatList;
	[SerializeField]
	GameObject[] m_slots;
	[SerializeField]
	UnitEvolveMaterial[] m_evolvemat;
	[SerializeField]
	GameObject m_nextlayer;
	public static GalnovoAction ON_EVOLVE_SUCCESS;
	/// <summary>
	/// The entries at index i in these lists belong to material i, so they must stay in step with
	/// EvolveMaterialList.
	/// </summary>
	List<ChangeAlpha> m_alphalist = new List<ChangeAlpha>();
	List<Task> m_tasklist = new List<Task>();
	List<GameObject> m_objlist = new List<GameObject>();

	void OnEnable()
	{
	}
	
	void OnDisable()
	{
		// The glow copies made in Init are destroyed whenever this object is deactivated,
		// including when LoadUnit hands over to the next layer.
		foreach (GameObject obj in m_objlist)
		{
			DestroyObject(obj);
		}
		m_objlist.Clear();
	}
	
	public void Init()
	{
		if (m_evomatList == null)
		{
			return;
		}
		
		m_alphalist.Clear();
		int i = 0;
		// m_evolvemat and m_slots need at least as many entries as there are materials. The
		// hard-coded 5 below also requires m_slots to have at least five entries.
		for (i = 0; i < m_evomatList.EvolveMaterialList.Count; ++i)
		{
			m_evolvemat[i].SetMaterialData(m_evomatList.EvolveMaterialList[i].m_evm, m_evomatList.EvolveMaterialList[i].m_value);
			GameObject obj = Instantiate(m_smallglow, m_smallglow.transform.position, m_smallglow.transform.rotation) as GameObject;
			obj.transform.parent = transform;
			// Only the slot's x and y are copied. Z is forced to 0 so the glow sits on the UI
			// plane.
			obj.transform.position = new Vector3(m_slots[i].transform.position.x, m_slots[i].transform.position.y, 0f);
			obj.transform.localScale = Vector3.one;
			m_objlist.Add(obj);
			m_alphalist.Add(m_slots[i].GetComponent<ChangeAlpha>());
			m_slots[i].SetActive(true);
		}
		
		// Unused entries are cleared, so with 3 materials, m_evolvemat[3] onward get null data and
		// slots 3 and 4 are hidden.
		for (int j = i; j < m_evolvemat.Length; ++j)
		{
			m_evolvemat[j].SetMaterialData(null, 0);			
		}
		
		for (int j = i; j < 5; ++j)
		{
			m_slots[j].SetActive(false);
		}
		
		// With a null material list, Init returns earlier and no coins are deducted.
		this.StartTask(FadeOutAll());
	}
	IEnumerator FadeOutAll()
	{
		m_tasklist.Clear();
		for (int i = 0 ; i < m_evomatList.EvolveMaterialList.Count; ++i)
		{
			m_tasklist.Add(this.StartTask(GameGUIUtility.FadeOut(m_fadeouttime, m_alphalist[i])));
		}
		// The loop polls once per frame and exits only when no fade task is running. With no
		// materials, the task list is empty and it exits at once.
		while(true)
		{
			bool isrunning = false;
			foreach (Task taskittr in m_tasklist)
			{
				if (taskittr.Running)
				{
					isrunning = true;
				}
			}
			if (isrunning == false)
			{
				break;
			}
			yield return new WaitForEndOfFrame();
		}		
		this.StartTask(MoveAllUnits());
	}

	IEnumerator MoveAllUnits()
	{
		m_tasklist.Clear();
		for (int i = 0 ; i < m_evomatList.EvolveMaterialList.Count; ++i)
		{
			m_tasklist.Add(this.StartTask(MoveToTarget(m_objlist[i].transform, m_target.transform.position, m_movetime)));		
		}
		while(true)
		{
			bool isrunning = false;
			foreach (Task taskittr in m_tasklist)
			{
				if (taskittr.Running)
				{
					isrunning = true;
				}
			}
			if (isrunning == false)
			{
				break;
			}
			yield return new WaitForEndOfFrame();
		}
		// The coin deduction happens only after every glow has reached the target.
		Evolve();
	}

	IEnumerator MoveToTarget(Transform trans, Vector3 endpos, float timeinterval)
	{		
		float startTime = Time.time;
		float TimeElapsed = 0.0f;
		Vector3 startpos = trans.position;
		// t is elapsed over interval. With an interval of 0.5, after 0.25 seconds t is 0.5 and the
		// glow is halfway there.
		while (TimeElapsed < timeinterval)
		{
			TimeElapsed = Time.time - startTime;
			float t = TimeElapsed / timeinterval;
			trans.position = Vector3.Lerp(startpos, endpos, t);
			yield return new WaitForEndOfFrame();
		}
		// Snapping to endpos also covers an interval of zero or less, where the loop body never
		// runs.
		trans.position = endpos;
	}

	IEnumerator HoldTimer(float seconds)
	{
		yield return new WaitForSeconds(seconds);
	}

	IEnumerator LoadUnit()
	{
		Unit myunit = UnitSoloDisplay.unitdata;
		// The unit data is evolved before the asset check, so the id looked up is the one after
		// evolution.
		myunit.EvolveUnit();
		UnitAssetService unit_loader = Service.Get<UnitAssetService>();
		if (!unit_loader.isUnitLoaded(myunit.unit_id))
		{
			yield return this.StartTask(unit_loader.loadSingleUnitFlow(myunit.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.PREFAB)).UntilDone;
		}
		
		// Launch detail display
		GameUtility.LaunchUnitDetailDisplay(UnitSoloDisplay.unitdata);
		// The detail display gets one second before this layer gives way to the next.
		yield return StartCoroutine(HoldTimer(1.0f));
		if (m_nextlayer != null)
		{
			m_nextlayer.SetActive(true);
			// Deactivating this object triggers OnDisable, which destroys the glow copies.
			gameObject.SetActive(false);
		}
		if (ON_EVOLVE_SUCCESS != null)
		{
			ON_EVOLVE_SUCCESS.InvokeEvent();
		}

		Service.Get<TutorialService>().ForwardProgress();
	}
	
	void Evolve()
	{
		// deduct coin
		GameUtility.GetGamePlayer().DeductCoins((uint)m_evomatList.Cost);
		GameUtility.GetGamePlayer().IsDirty = true;
		AnalyticsManager.trackResourceSpending(
		    EvbeDor.Analytics.TrackingConstants.SPEND_EVENT.EVOLVE_UNIT, 
				    EvbeDor.Analytics.TrackingConstants.RESOURCE_TYPE.GOLD, 
				    	m_evomatList.Cost, "evolve", 1);
		
		Service.Get<HUDService>().RefreshHUD();
		
		this.StartTask(LoadUnit());
	}
}
