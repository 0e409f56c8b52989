/*
 * Plays the material absorb sequence for an evolution and then completes it. Init fills the
 * material widgets, spawns one glow clone at each material's slot and starts a chain of tasks.
 * FadeOutAll fades every slot, MoveAllUnits then slides the glows to m_target, and only after that
 * does Evolve charge gold and LoadUnit evolve the unit data, load its prefab and open the detail
 * view. Each stage polls its task list every frame and starts the next stage itself, so the order
 * is fixed. The glow clones are kept in m_objlist and are destroyed whenever the object is
 * disabled.
 */
using UnityEngine;
using EvbeDor;
using System.Collections;
using System.Collections.Generic;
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

	List<ChangeAlpha> m_alphalist = new List<ChangeAlpha>();
	/// <summary>
	/// Shared by FadeOutAll and MoveAllUnits; each of them clears the list before filling it with
	/// its own tasks.
	/// </summary>
	List<Task> m_tasklist = new List<Task>();

    List<GameObject> m_objlist = new List<GameObject>();

    public static GalnovoAction ON_EVOLVE_SUCCESS;
	
	private void OnEnable()
	{
    }

    private void OnDisable()
    {
        // Destroys every glow that Init spawned, so a later Init starts without leftovers.
        foreach (GameObject obj in m_objlist)
        {
            Destroy(obj);
        }

        m_objlist.Clear();
    }

    public void Init()
    {
        // Without a material list nothing is spawned and the task chain never starts, so Evolve
        // and LoadUnit are never reached.
        if (m_evomatList == null) return;
        m_alphalist.Clear();
        int index = 0;
        for (; index < m_evomatList.EvolveMaterialList.Count; index++)
        {
			m_evolvemat[index].SetMaterialData(m_evomatList.EvolveMaterialList[index].m_evm, 
                                               m_evomatList.EvolveMaterialList[index].m_value);
			
            GameObject def = (GameObject)Instantiate(m_smallglow, 
                                                      m_smallglow.transform.position, 
                                                      m_smallglow.transform.rotation);

            def.transform.parent = transform;
            // Only x and y come from the slot; z is set to 0.
            def.transform.position = new Vector3(m_slots[index].transform.position.x, 
                                                 m_slots[index].transform.position.y, 
                                                 0.0f);
            def.transform.localScale = Vector3.one;
            
            m_objlist.Add(def);
            m_alphalist.Add(m_slots[index].GetComponent<ChangeAlpha>());
            m_slots[index].SetActive(true);
        }
		
		// Material widgets past the end of the list are cleared with null and 0; for example, with
		// 3 materials, entries 3 onward are cleared.
		for (int j = m_evomatList.EvolveMaterialList.Count; j < m_evolvemat.Length; j++)
			m_evolvemat[j].SetMaterialData(null, 0);
		
		//hide the rest of the slot
		for (int j = index; j < 5; j++)
			m_slots[j].SetActive(false);
		
        this.StartTask(FadeOutAll());
    }
	
	//move each unit to menu slot
	IEnumerator MoveToTarget(Transform trans, Vector3 endpos, float timeinterval)
	{
		float startTime = Time.time;
		float TimeElapsed = 0.0f;
		Vector3 startpos = trans.position;
		
		// t is the elapsed time over the interval, so 0.25 s of 0.5 s gives t = 0.5, which is
		// halfway. Vector3.Lerp clamps t above 1, and a zero interval skips the loop and snaps
		// straight to endpos.
		while(TimeElapsed < timeinterval)
		{
		    TimeElapsed = Time.time - startTime;
			
		    float t = TimeElapsed / timeinterval;
		    trans.position = Vector3.Lerp(startpos, endpos, t);
			yield return new WaitForEndOfFrame();
		}
		// The final snap sets the exact end position whatever the frame timing was.
		trans.position = endpos;
	}

    IEnumerator HoldTimer(float seconds)
    {
        yield return new WaitForSeconds(seconds);
    }
	
	IEnumerator LoadUnit()
	{
        Unit myunit = UnitSoloDisplay.unitdata;
        // The unit is evolved before the load check, so the load uses whatever unit_id the evolved
        // unit carries.
        myunit.EvolveUnit();

        UnitAssetService unit_loader = Service.Get<UnitAssetService>();
        if(!unit_loader.isUnitLoaded(myunit.unit_id))
        {
            yield return this.StartTask(unit_loader.loadSingleUnitFlow(myunit.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.PREFAB, false)).UntilDone;
        }
        
        GameUtility.LaunchUnitDetailDisplay(UnitSoloDisplay.unitdata, null);
        yield return StartCoroutine(HoldTimer(1f));

        // Disabling this object runs OnDisable, which destroys the glows; no yield follows, so the
        // event and the tutorial step below still run in the same step.
        if (m_nextlayer!=null)
        {
            m_nextlayer.SetActive(true);
            gameObject.SetActive(false);
        }

        if (ON_EVOLVE_SUCCESS != null)
            ON_EVOLVE_SUCCESS.InvokeEvent();
        
        Service.Get<TutorialService>().ForwardProgress();
	}
	
	void Evolve()
    {
		GameUtility.GetGamePlayer().DeductCoins((uint)m_evomatList.Cost);
        GameUtility.GetGamePlayer().IsDirty = true;
		
		AnalyticsManager.trackResourceSpending(EvbeDor.Analytics.TrackingConstants.SPEND_EVENT.EVOLVE_UNIT,
		                                       EvbeDor.Analytics.TrackingConstants.RESOURCE_TYPE.GOLD,
		                                       EvbeDor.Analytics.TrackingConstants.RESOURCE_SUB_TYPE.DEFAULT,
		                                       m_evomatList.Cost, 
		                                       "evolve",
		                                       1);
        // Refresh HUD so that we can see player info
        Service.Get<HUDService>().RefreshHUD();

        this.StartTask(LoadUnit());
	}
	
	//fadeout all except the unit
	IEnumerator FadeOutAll()
	{
		m_tasklist.Clear();
		int i = 0;
		for (; i < m_evomatList.EvolveMaterialList.Count; i++)
		        m_tasklist.Add(this.StartTask(GameGUIUtility.FadeOut(m_fadeouttime, m_alphalist[i])));
		
		while (true)
		{
		    //check whether all the tasks were completed
			bool completed = false;
		    // The flag is set while any task is still running, and the loop exits on the first
		    // frame where none are.
		    foreach (Task t in m_tasklist)
		    {
		        if (t.Running)
		    			completed = true;
		    }
		    if (!completed) 
				break;
		
		    yield return new WaitForEndOfFrame();
	   }
		
		// Started only after every fade has ended, so the glows move only once the slots have
		// faded.
		this.StartTask(MoveAllUnits());
	}
	
	IEnumerator MoveAllUnits()
	{
		m_tasklist.Clear();
		for (int i = 0; i < m_evomatList.EvolveMaterialList.Count; i++)
			m_tasklist.Add(this.StartTask(MoveToTarget(m_objlist[i].transform, m_target.transform.position, m_movetime)));
		
		while (true)
		{
		    //check whether all the tasks were completed
			bool completed = false;
		    foreach (Task t in m_tasklist)
		    {
		        if (t.Running)
		    			completed = true;
		    }
		    if (!completed) 
				break;

		    yield return new WaitForEndOfFrame();
	   }
		
		// Gold is charged only after every glow has reached m_target.
		Evolve();
	}
}
