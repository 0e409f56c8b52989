/*
 * Places a crosshair on the enemy the player picks as a target and answers which enemy is
 * currently targeted. SetAsNextTarget toggles: picking the marked enemy clears the mark, and
 * picking another enemy moves the mark. Each crosshair is given its position number in the list,
 * and the numbers are recomputed whenever one is removed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TargetManager : MonoBehaviour
{
    public GameObject _assetForCrosshair;

    /// <summary>
    /// Holds crosshair objects, not the enemies. The targeted enemy is read from each one's
    /// Crosshair.CurrentTarget.
    /// </summary>
    private List<GameObject> _crossHairs = new List<GameObject>();

    public int TargetCount { get { return _crossHairs.Count; } }

    // Use this for initialization
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void ResetTargets()
    {
        foreach (GameObject obj in _crossHairs)
        {
            GameObject.Destroy(obj);
        }

        _crossHairs.Clear();
    }

    /// <summary>
    /// Objects without an EnemyController are ignored. Because any existing crosshair is cleared
    /// before a new one is made, the list holds at most one entry after this call.
    /// </summary>
    public void SetAsNextTarget(GameObject target)
    {
        EnemyController currentTarget = target.GetComponent<EnemyController>();
        if (currentTarget == null)
            return;

        if (IsObjectATarget(target))
        {
            ResetTargets();
        }
        else
        {
            if (_crossHairs.Count > 0)
            {
                ResetTargets();
            }

            // The crosshair is parented to the enemy so it follows it, then moved to the enemy's
            // centre point rather than its pivot.
            GameObject ch = Instantiate(_assetForCrosshair, target.transform.position, transform.rotation) as GameObject;
            ch.transform.parent = target.transform;
            ch.transform.position = currentTarget.GetEnemyCenterWorld();

            ch.transform.localScale = new Vector3(2.0f, 2.0f, 2.0f);

            _crossHairs.Add(ch);
            ch.GetComponent<Crosshair>().AttachToTarget(this, target, _crossHairs.Count);
        }
    }

    /// <summary>
    /// Renumbers the remaining crosshairs from 1 in list order. For example, removing the first of
    /// three leaves the others as 1 and 2.
    /// </summary>
    public void RemoveFromTargetList(GameObject obj)
    {
        _crossHairs.Remove(obj);

        int ctr = 1;
        foreach (GameObject item in _crossHairs)
        {
            item.GetComponent<Crosshair>().UpdateOrder(ctr);
            ++ctr;
        }
    }

    public GameObject GetNextTarget()
    {
        GameObject target = null;

        // The Unity bool check also rejects a crosshair that has been destroyed but is still in
        // the list.
        if (_crossHairs.Count > 0 && _crossHairs[0])
        {
            Crosshair ch = _crossHairs[0].GetComponent<Crosshair>();
            target = ch.CurrentTarget;
        }

        return target;
    }

    public GameObject GetTargetWithOffset(int index)
    {
        GameObject target = null;

        if (_crossHairs.Count > 0 && index < _crossHairs.Count && _crossHairs[index])
        {
            Crosshair ch = _crossHairs[index].GetComponent<Crosshair>();
            target = ch.CurrentTarget;
        }

        return target;
    }

    /// <summary>
    /// Returns the crosshair object, not the enemy. If several crosshairs match, the last one wins;
    /// null means no match.
    /// </summary>
    private GameObject IsObjectExistInTargets(GameObject obj)
    {
        GameObject exist = null;
        foreach (GameObject item in _crossHairs)
        {
            Crosshair ch = item.GetComponent<Crosshair>();

            if (obj == ch.CurrentTarget)
            {
                exist = item;
            }
        }

        return exist;
    }

    private Boolean IsObjectATarget(GameObject obj)
    {
        foreach (GameObject item in _crossHairs)
        {
            Crosshair ch = item.GetComponent<Crosshair>();

            if (obj == ch.CurrentTarget)
            {
                return true;
            }
        }

        return false;
    }
}
