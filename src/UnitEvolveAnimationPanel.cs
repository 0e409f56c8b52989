/*
 * Shows the evolved unit with its camera and unit animations. SetData picks a camera by material
 * count, then loads the unit prefab and places it. While the panel is enabled, PlayAnimation
 * answers UnitEvolveAnimation_V2.PLAY_EVOLVE_ANIMATION by running the unit clip once and the
 * camera clip each time, raising ON_UNIT_END and ON_END as each clip finishes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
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

    private Unit m_displayUnit;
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

        // Cameras and clip names are indexed from a count of 2, so 2 materials use index 0 and 5
        // use index 3; a count below 2 gives a negative index and throws.
        m_index = materialNumber - 2;
        m_cameras[m_index].SetActive(true);

        this.StartTask(LoadPrefab());
    }

    void PlayAnimation(object[] Data)
    {
		// Nothing in this class resets m_UnitTask, so the unit clip plays at most once per panel
		// even if the event fires again.
		if(m_unitanim!=null && m_UnitTask == null)
			m_UnitTask = this.StartTask(PlayUnitAnimation());
		
        this.StartTask(PlayAnimation());
    }
	
	IEnumerator PlayUnitAnimation()
	{
        yield return m_unitanim.PlayAnimationToEnd(m_clipname[m_index], true, this);
		
		if(ON_UNIT_END!=null)
			ON_UNIT_END.InvokeEvent();
	}

    IEnumerator PlayAnimation()
    {
        Animation anim = m_cameras[m_index].GetComponent<Animation>();
        yield return anim.PlayAnimationToEnd(anim.clip.name, true, this);

        if (ON_END != null)
            ON_END.InvokeEvent();
		
		// Runs only after the camera clip ends; it does not wait for the unit clip.
		Service.Get<PopupService>().CloseTopestPopup(false);
    }

    IEnumerator LoadPrefab()
    {
        yield return this.StartTask(_DisplayData()).UntilDone;
    }

    IEnumerator _DisplayData()
    {
        UnitAssetService unit_loader = Service.Get<UnitAssetService>();
        // Waits for the NB asset to finish loading before DisplayPrefab places it under m_parent
        // on that object's layer.
        yield return this.StartTask(unit_loader.loadSingleUnitFlow(m_displayUnit.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.NB, false)).UntilDone;
        
        if (m_parent != null)
            GameGUIUtility.DisplayPrefab(m_parent.transform,
                                         m_displayUnit,
                                         (BH6Constants.GameLayer)m_parent.gameObject.layer);
    }
}
