/*
 * Plays the power-up animation for the selected units. Init fills one slot per selected unit with
 * its frame and portrait, places a copy of the small glow on each slot, and hides unused slots. It
 * then starts a chain: FadeOutAll fades every slot together, MoveAllUnits slides every glow to the
 * target, and Enhance opens the next layer and raises ON_LEVELUP. m_objlist and m_alphalist share
 * indexes with UnitSelectedList.selectedList, so the selection must stay the same while the
 * animation runs. Disabling destroys the glow copies.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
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
	private Transform  m_target;

	[SerializeField]
	private GameObject[] m_slots;

	[SerializeField]
	private UITexture[] m_frames;
	[SerializeField]
	private UITexture[] m_portrait;

	[SerializeField]
	private GameObject m_nextlayer;

	List<ChangeAlpha> m_alphalist = new List<ChangeAlpha>();
	List<EvbeDor.Task> m_tasklist = new List<EvbeDor.Task>();
	List<GameObject> m_objlist = new List<GameObject>();

	public static GalnovoAction ON_LEVELUP;

	void OnDisable()
	{
		foreach( var obj in m_objlist )
			Object.DestroyObject(obj);

		// Clearing lets a later Init add glows starting again from index 0.
		m_objlist.Clear();
	}

	public void Init()
	{
		var temp = UnitSelectedList.selectedList;
	
		for( int i = 0; i < temp.Count; i++ )
		{
			m_slots[i].SetActive(true);
			m_frames[i].SetTexture( temp[i].GetSmallFrameTexture(),false );
			m_portrait[i].SetTexture( temp[i].GetIconThumbnailTexture(),false ); 

			var obj = (GameObject)Instantiate(m_smallglow, m_smallglow.transform.position, m_smallglow.transform.rotation);
			obj.transform.parent   = this.transform;
            // Keeps the slot's x and y but puts z at 0.
            obj.transform.position = new Vector3( m_slots[i].transform.position.x, m_slots[i].transform.position.y ,0);
			obj.transform.localScale = Vector3.one;

			m_objlist.Add(obj);
			m_alphalist.Add(m_slots[i].GetComponent<ChangeAlpha>());
		}

		//余白のあるフレームを非表示
		for(int i = temp.Count; i<5; i++)
		{
			m_slots[i].SetActive(false);
		}

		this.StartTask(FadeOutAll());
	}

	IEnumerator MoveToTarget( Transform trans, Vector3 endpos, float timeinterval )
	{
		float startTime    = Time.time;
		float TimeElapsed  = 0;
		var   startpos     = trans.position;

		while ( TimeElapsed < timeinterval)
		{
			TimeElapsed = Time.time - startTime;

			// With a 0.5-second interval, 0.25 seconds elapsed gives t = 0.5, the midpoint. Lerp
			// clamps t above 1, and the last line snaps the position to endpos.
			float t = TimeElapsed/timeinterval; 
			trans.position = Vector3.Lerp( startpos,endpos, t);     
			
			yield return new WaitForEndOfFrame();
		}
		
		trans.position = endpos;

	}

	IEnumerator HoldTimer(float seconds)
	{
	    yield return new WaitForSeconds(seconds);

	}
	
	void Enhance()
	{
		StartCoroutine(HoldTimer(1.0f));
        if (m_nextlayer != null)
        {
            m_nextlayer.SetActive(true);
            // Deactivating this object runs OnDisable, which destroys the glow copies.
            gameObject.SetActive(false);

        }
        if (ON_LEVELUP != null) ON_LEVELUP();

	}

	IEnumerator FadeOutAll()
	{  
		m_tasklist.Clear();
		
		for( int i=0;i<UnitSelectedList.selectedList.Count;i++)
		{
			m_tasklist.Add( this.StartTask(GameGUIUtility.FadeOut(m_fadeouttime,m_alphalist[i])) );
		}
		
		// Checks every frame until no fade task is still running, so the move begins only after
		// every slot has faded.
		bool bLoop = true;
		while(bLoop)
		{
			bLoop = false;

			foreach( var task in m_tasklist )
			{
				if( task.Running )
				{
					bLoop=true;
				}
			}
			yield return new WaitForEndOfFrame();
		}

        this.StartTask(MoveAllUnits());
		
	}

	IEnumerator MoveAllUnits()
	{ 
		m_tasklist.Clear();
		
		for( int i=0;i<UnitSelectedList.selectedList.Count;i++)
		{
			m_tasklist.Add( this.StartTask(MoveToTarget(m_objlist[i].transform,m_target.transform.position,m_movetime)) );
		}
		
		// Same wait as in FadeOutAll, so Enhance runs only after every glow has reached the
		// target.
		bool bLoop = true;
		while(bLoop)
		{
			bLoop = false;
			
			foreach( var task in m_tasklist )
			{
				if( task.Running )
				{
					bLoop=true;
				}
			}
			yield return new WaitForEndOfFrame();
		}

		
		Enhance();
	}
}
