/*
 * Places one dial item on an iTween path every frame according to how far its parent panel has
 * scrolled, and reports the item as selected when it nears either end of the path. InitItem must
 * run first. It names the object by its index, records the parent's starting position and the
 * item's starting fraction, and starts loading the unit artwork behind a busy popup. On selection
 * the item sets the list's selectedID and raises OnMenuItemisSelected with its GameObject, which
 * the panel parses by name to compute its snap target.
 */
using System.Collections;
using UnityEngine;
using UnityExtensions;

public class DialItem : MonoBehaviour
{
    [SerializeField]
    private float m_threshold;

    [SerializeField]
    private GameObject m_bgSprite;
    [SerializeField]
    private GameObject m_selectorObj;
    [SerializeField]
    private Transform m_parent;
    [SerializeField]
    private Vector3 m_OriParentPos;
    private int m_selectedIdx;
    /// <summary>
    /// Raised with the item's GameObject when it enters the selection zone and the list's selection
    /// changes.
    /// </summary>
    public static GalnovoAction OnMenuItemisSelected;

    private float m_percentage;
    private float m_originalPercentageLocation;

    //Fortuning variables
    [SerializeField]
    private float m_scrollToleranceTuning = 0.15f;


    void LateUpdate()
    {
        TransformMenuItem();
    }

    /// <summary>
    /// Data passed from MenuListControl
    /// </summary>
    public void InitItem(int index, Vector3 pos, uint unitID)
    {
        // The name doubles as the index; the selectedID comparison and the panel's int.Parse both
        // rely on it.
        this.gameObject.name = index.ToString();
        // The parent's position at this moment is the baseline for all later scroll offsets.
        m_OriParentPos = this.transform.parent.transform.localPosition;
        transform.localPosition = pos;

        m_originalPercentageLocation = Mathf.Abs (transform.localPosition.x / transform.parent.GetComponent<DialMenuListControl>().TotalDialMenuWidth);
        putOnDialPath(m_originalPercentageLocation);

        this.StartTask(_DisplayData(unitID));
    }

    

    /// <summary>
    /// Puts the RectTransform given object of MenuItem onto the iTween path at certain percentage
    /// </summary>
    void putOnDialPath(float percentage)
    {
        iTween.PutOnPath(this.gameObject, iTweenPath.GetPath("MyPath"), percentage);
    }

    /// <summary>
    /// Depending on the current position, TransformMenuItem calculate where to push the item to
    /// 
    /// ie.
    /// TotalMenuWidth can be caculated in MenuListControl
    /// For a MenuItem, start positions are:  0, -500, -1000, -1500, -2000
    /// As if user scroll right once,  the moving distance will be adding 140(when tuning value is set to 1) to every item
    /// it would become:    140, -360, -860,  -1360,     -1860
    /// by converting it by using TotalMenuWidth, we got :  140/3100 = 0.045159, -0.1161, -0.2774, -0.4387, -O.6
    /// then allocate these data into PutOnDialPath to push item to the correct position in dial
    /// </summary>
    void TransformMenuItem()
    {
        ////based on the cell location & the moving distance
        Vector3 movingDelta = m_OriParentPos - this.transform.parent.transform.localPosition;
        // Fraction = parent travel since init divided by TotalDialMenuWidth, plus the starting
        // fraction. Example with width 3100: an item at -1000 starts at 0.3226, and a parent move
        // of -140 adds 0.0452, giving 0.3677.
        m_percentage = (movingDelta.x / this.transform.parent.GetComponent<DialMenuListControl>().TotalDialMenuWidth) + m_originalPercentageLocation;

        //making sure percentage is never greater than 1
        m_percentage  -= Mathf.Floor(m_percentage);

        // The fraction has already been wrapped into [0, 1) by subtracting its floor, so -0.2
        // becomes 0.8 before placement.
        putOnDialPath(m_percentage);

 

        // Both ends of the path form the selection zone; with tolerance 0.15, fractions below 0.15
        // or above 0.85 select the item.
        bool nearZeroPos = m_scrollToleranceTuning > m_percentage;
        bool nearOnePos = m_percentage > (1f - m_scrollToleranceTuning);

        DialMenuListControl mlc = this.transform.parent.GetComponent<DialMenuListControl>();

        //Fortuning fix
        if (nearZeroPos || nearOnePos)
        {
            //no modification of the control value when menu scrolling
            if (mlc.selectedID.ToString() != this.gameObject.name)
            {
                //if this is not current seleced item, then it is seleceted first time
                if (int.TryParse(this.gameObject.name, out m_selectedIdx))
                {
                    // Fires only when the list's selection changes, so the event isn't repeated
                    // every frame while the item stays in the zone.
                    mlc.selectedID = m_selectedIdx;
                    OnMenuItemisSelected.InvokeEvent(this.gameObject);
                }
            }
        }


        nearZeroPos = m_scrollToleranceTuning <= m_percentage;
        nearOnePos = m_percentage <= (1f - m_scrollToleranceTuning);
        if (nearZeroPos && nearOnePos)
        {
            // Outside the zone the index is cleared to -1.
            m_selectedIdx = -1;
        }
    } 

    IEnumerator _DisplayData(uint unitID)
    {
        Unit newItemData = new Unit(unitID);
        UnitAssetService unit_loader = EvbeDor.Service.Get<UnitAssetService>();

        // The busy popup stays up until the asset load task finishes; the prefab is displayed only
        // after that, and only when m_parent is set.
        EvbeDor.Service.Get<PopupService>().ShowPolling();
        yield return this.StartTask( unit_loader.loadSingleUnitFlow(unitID, UnitBundleLoader.UNIT_ASSET_TYPE.NB)).UntilDone;
        EvbeDor.Service.Get<PopupService>().HidePolling();
        

        if (m_parent != null)
        {
            GameGUIUtility.DisplayPrefab(m_parent.transform, newItemData, (BH6Constants.GameLayer)m_parent.gameObject.layer);
        }        
    }


}
