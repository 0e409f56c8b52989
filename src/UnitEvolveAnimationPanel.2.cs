/*
 * Shows the evolved unit in a camera setup picked by material count and plays its animations.
 * SetData picks the camera and loads the unit's asset. It then places the prefab under m_parent.
 * While enabled, the panel listens to UnitEvolveAnimation_V2.PLAY_EVOLVE_ANIMATION. That event
 * starts the camera clip and, once, the unit clip. SetData must run before the event, because both
 * clips use its index.
 */
using System.Collections;
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class UnitEvolveAnimationPanel : MonoBehaviour
{
	[SerializeField]
	Transform m_parent;
	[SerializeField]
	GameObject[] m_cameras;
	[SerializeField]
	string[] m_clipname;
	[SerializeField]
	Animation m_unitanim;
	
	Unit m_displayUnit;

	int m_index;
	Task m_UnitTask;

	public static GalnovoAction ON_END;
	public static GalnovoAction ON_UNIT_END;
	
	void OnEnable()
	{
		UnitEvolveAnimation_V2.PLAY_EVOLVE_ANIMATION += PlayAnimation;
	}
	
	void OnDisable()
	{
		UnitEvolveAnimation_V2.PLAY_EVOLVE_ANIMATION -= PlayAnimation;
	}
	
	public void SetData(uint unit_id, int materialNumber)
	{
		m_displayUnit = new Unit(unit_id);
		// Two materials select index 0 and three select index 1. This needs materialNumber to be
		// at least 2 and within m_cameras.
		m_index = materialNumber - 2;
		m_cameras[m_index].SetActive(true);
		this.StartTask(LoadPrefab());
	}
	
	void PlayAnimation(params object[] Data)
	{
		// The m_UnitTask check stops a second event from starting the unit clip again. The camera
		// clip still plays on every event.
		if (m_unitanim != null && m_UnitTask == null)
		{
			m_UnitTask = this.StartTask(PlayUnitAnimation());
		}
		
		this.StartTask(PlayAnimation());
	}

	IEnumerator PlayUnitAnimation()
	{
		// The unit clip name comes from the same index as the camera.
		yield return m_unitanim.PlayAnimationToEnd(m_clipname[m_index], true, this);
		
		if (ON_UNIT_END != null)
		{
			ON_UNIT_END.InvokeEvent();
		}
	}
	
	IEnumerator PlayAnimation()
	{
		Animation anim = m_cameras[m_index].GetComponent<Animation>();
		yield return anim.PlayAnimationToEnd(anim.clip.name, true, this);
		
		if (ON_END != null)
		{
			ON_END.InvokeEvent();
		}
		// The topmost popup closes only after the camera clip ends and ON_END fires.
		Service.Get<PopupService>().CloseTopestPopup(false);
	}
	
	IEnumerator LoadPrefab()
	{
		Task coro = this.StartTask(_DisplayData());
		yield return coro.UntilDone;
	}

	IEnumerator _DisplayData()
	{
		UnitAssetService unit_loader = Service.Get<UnitAssetService>();
		// The NB asset type must finish loading before DisplayPrefab can place the unit.
		yield return this.StartTask(unit_loader.loadSingleUnitFlow(m_displayUnit.unit_id,UnitBundleLoader.UNIT_ASSET_TYPE.NB)).UntilDone;
		
		if (m_parent != null)
		{
			GameGUIUtility.DisplayPrefab(m_parent.transform, m_displayUnit, (BH6Constants.GameLayer)m_parent.gameObject.layer, true, true);
		}
	}
}
