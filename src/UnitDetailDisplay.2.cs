/*
 * Shows one unit's 3D model under a camera for a detail screen. DisplayPrefab starts
 * _LoadPrefabFlow as a UnitAssetService task and sets IsLoading. The flow waits for the unit's
 * assets and replaces any previous instance with a new one placed under m_camera on the camera's
 * layer. It then either plays a drop-in animation or hides the model, and clears the loading flag.
 * A hidden model can later be revealed by displayPrefabFlow, which plays the same drop, while
 * _DisplayPrefab is a variant that sets alpha through ChangeAlpha instead of dropping.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using BH6Constants;
using EvbeDor;
using UnityExtensions;

public class UnitDetailDisplay : MonoBehaviour
{
    [SerializeField] private GameObject m_camera;
    [SerializeField] private GameObject m_dropEffect;
    [SerializeField] private float m_dropHeight = 10.0f;
    [SerializeField] private float m_dropTime = 0.5f;
    private GameObject m_unitObj;
    private Unit m_unitData;
    /// <summary>
    /// Backing field for ShowPrefab; it decides whether a loaded model is shown at once or kept
    /// hidden (or at zero alpha).
    /// </summary>
    public bool m_display;
    /// <summary>
    /// True from DisplayPrefab until a load flow reaches its end; it stays true if the flow never
    /// completes.
    /// </summary>
    private bool m_loading;
    #region public interfaces
    public Unit UnitData
    {
        get { return m_unitData; }
        set { m_unitData = value; }
    }

    public bool ShowPrefab
    {
        get { return m_display; }
        set { m_display = value; }
    }
    public bool IsLoading
    {
        get { return m_loading; }
    }


    private void OnEnable()
    {
    }

    private void OnDisable()
    {
    }


    public IEnumerator _DisplayPrefab()
    {

        UnitAssetService unit_loader = Service.Get<UnitAssetService>();
        // Waits until all asset types for this unit have loaded before building the instance.
        yield return
                            Service.Get<UnitAssetService>().StartTask(unit_loader.loadSingleUnitFlow(m_unitData.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.ALL, false)).UntilDone;
        //remove last instance

        if (m_unitObj != null)
        {
            GameObject.DestroyObject(m_unitObj);
        }

        
        m_unitObj = GameGUIUtility.DisplayPrefab(m_camera.transform, m_unitData, (GameLayer)m_camera.layer, false, true);

        // Alpha 1 shows the model, while 0 leaves it in the scene but invisible.
        ChangeAlpha AnimeAlpha = m_unitObj.AddComponent<ChangeAlpha>();
        if (ShowPrefab)
        {
            AnimeAlpha.m_alpha = 1.0f;
        }
        else
        {
            AnimeAlpha.m_alpha =  0.0f;
        }

        m_loading = false;
    }

    public IEnumerator _LoadPrefabFlow()
    {
        //first load unit - queue it
        {
            UnitAssetService unit_loader = Service.Get<UnitAssetService>();
            yield return
                                Service.Get<UnitAssetService>().StartTask(unit_loader.loadSingleUnitFlow(m_unitData.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.ALL, false)).UntilDone;
            //remove last instance
            if (m_unitObj != null)
            {
                // Checked again after the wait, because this public flow can also be started
                // without DisplayPrefab first destroying the old instance.
                GameObject.DestroyObject(m_unitObj);
            }

            m_unitObj = GameGUIUtility.DisplayPrefab(m_camera.transform, m_unitData, (GameLayer)m_camera.layer, false, true);
            if (ShowPrefab)
            {
                yield return Service.Get<UnitAssetService>().StartTask(_UnitDropFlow(m_unitObj, m_unitData)).UntilDone;
            }
            else
            {
                // The hidden model stays in place so displayPrefabFlow can activate it later and
                // play the drop.
                m_unitObj.SetActive(false);
            }

            m_loading = false;
        }
    }

    private IEnumerator _UnitDropFlow(GameObject unit, Unit unitData)
    {
        if (unit == null || unitData == null || unitData.getMetaUnit() == null)
        {
            yield break;
        }

        // Lifts the model by m_dropHeight, then iTween moves it down by the same amount, so it
        // ends where it was placed; the defaults drop it 10 units over 0.5 seconds.
        unit.transform.position += new Vector3(0, m_dropHeight, 0);

        MUnit metaUnit = unitData.getMetaUnit();

        iTween.MoveBy(unit, iTween.Hash("amount", new Vector3(0, -m_dropHeight, 0),
                                        "easetype", iTween.EaseType.easeInSine, "time", m_dropTime));

        float time = 0;
        // Frame-by-frame wait for the tween's duration, so the particles start about when the
        // model lands.
        while (time < m_dropTime)
        {
            time += Time.deltaTime;
            yield return null;
        }

        //after it returns, run particles
        {
            if (metaUnit != null)
            {
                GameObject dropEffect = Instantiate(m_dropEffect) as GameObject;
                dropEffect.transform.parent = unit.transform; dropEffect.transform.localScale = Vector3.one; dropEffect.transform.localPosition = Vector3.zero;
                // Unity objects compare equal to null once destroyed, so this waits until the
                // effect is destroyed by itself or with its parent. Until then neither this task
                // nor _LoadPrefabFlow's clearing of m_loading finishes.
                while (dropEffect != null)
                {
                    yield return null;
                }
            }
        }
    }

    public IEnumerator displayPrefabFlow()
    {
        // Requires m_unitObj from an earlier load; a null instance throws here.
        m_unitObj.SetActive(true);
        yield return Service.Get<UnitAssetService>().StartTask(_UnitDropFlow(m_unitObj, m_unitData)).UntilDone;
    }
    public void DisplayPrefab()
    {
        // Without a camera or unit data nothing loads, and IsLoading keeps its previous value.
        if (m_camera == null || m_unitData == null)
        {
            return;
        }

        //remove last instance
        if (m_unitObj != null)
        {
            Destroy(m_unitObj);
        }

        Service.Get<UnitAssetService>().StartTask(_LoadPrefabFlow());
        m_loading = true;

    }

    #endregion


}
