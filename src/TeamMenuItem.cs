/*
 * A team formation card in a scrolling DList that draws five formation slots and reports taps and
 * holds on them. Before InitItem or UpdateItem runs, SetData must have stored the formation lists,
 * because SetItemBgSprite indexes them by item index. Each LateUpdate compares the card's position
 * with the selector's and raises OnTeamMenuSelected when the card enters range. A press finds the
 * slot button under the touch and arms a hold timer that Update advances. Release, horizontal
 * drift or leaving the slot collider disarms the timer. When the timer passes
 * m_holdTimerThreshold, OnFormationSlotHeld is raised with m_currentIndex and the slot object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

public class TeamMenuItem : DListItem
{
    #region events

    public static GalnovoAction OnTeamMenuSelected;
    public static GalnovoAction OnTeamMenuUnselected;
    public static GalnovoAction OnFormationSlotClicked;
    public static GalnovoAction OnFormationSlotHeld;

    #endregion

    #region member variables

    [SerializeField]
    private GameObject m_activateObj;

    [SerializeField]
    private GameObject m_selectorObj;

    [SerializeField]
    private int m_curIdx = 0;

    [SerializeField]
    private int m_selectedIdx = -1;
    
    [SerializeField] 
    private TweenPosition m_tweenPos;

    [SerializeField] 
    private TweenScale m_tweenScale;

    [SerializeField] 
    private Vector3 m_worldPos;

    [SerializeField]
    private float m_dragThresholdForHold = 50f;

    [SerializeField] 
    private float m_holdTimerThreshold = 2f;

    #endregion

    #region local member variables

    /// <summary>
    /// Seconds counted by Update since the hold timer was armed.
    /// </summary>
    private float m_holdTimer;

    /// <summary>
    /// True while a press on a slot is still a hold candidate; only OnTeamMenuButtonPressed sets
    /// it, and only when a slot was found.
    /// </summary>
    private bool m_flagHoldTimer;

    /// <summary>
    /// The Button object of the touched slot, or null when the touch hit no slot or a hold has
    /// already fired.
    /// </summary>
    private GameObject m_formationSlotObject;

    /// <summary>
    /// Set in OnDragStarted, so OnDrag measures drift from where dragging began, not from the press
    /// point.
    /// </summary>
    private Vector3 m_touchStartDragLocation;

    /// <summary>
    /// One list per formation; each entry is a unit id, with 0 meaning an empty slot.
    /// </summary>
    private List<List<int>> m_formationData;

    #endregion
    
    #region overrides

    /// <summary>
    /// The index, background and name are set before base.InitItem, so the object name and m_curIdx
    /// always track the index.
    /// </summary>
    public override void InitItem(Vector3 startPos, int index, int totalCreatedItem, int totalRealItem, int itemSize, ListType listType, bool loop)
    {
        m_curIdx = index;
        SetItemBgSprite(index);
        this.gameObject.name = index.ToString();
        base.InitItem(startPos, index, totalCreatedItem, totalRealItem, itemSize, listType, loop);
    }

    /// <summary>
    /// Rebinds this recycled card to a new data index and redraws its slots.
    /// </summary>
    public override void UpdateItem(int index)
    {
        m_curIdx = index;
        SetItemBgSprite(index);
        this.gameObject.name = index.ToString();
    }

    /// <summary>
    /// Only the first element is read; if it is not a List&lt;List&lt;int&gt;&gt;, the as-cast
    /// stores null.
    /// </summary>
    public override void SetData(params object[] data)
    {
        if (data != null)
        {
            m_formationData = data[0] as List<List<int>>;
        }
    }

    /// <summary>
    /// With a threshold of 2, the event fires on the first frame where the sum of deltaTime exceeds
    /// 2. The flag and slot are then cleared so the event fires once, and the following click sends
    /// no OnFormationSlotClicked.
    /// </summary>
    private void Update()
    {
        if (m_flagHoldTimer)
        {
            m_holdTimer += Time.deltaTime;
            if (m_holdTimer > m_holdTimerThreshold)
            {
                m_flagHoldTimer = false;
                OnFormationSlotHeld.InvokeEvent(m_currentIndex, m_formationSlotObject);
                m_formationSlotObject = null;
            }
        }
    }

    public override void LateUpdate()
    {
        // Sums the parent's and the card's local positions so that IsSelected can compare the
        // result with the selector's local x.
        m_worldPos = transform.parent.localPosition + transform.localPosition;

        IsSelected();
    }

    #endregion

    #region private

    /// <summary>
    /// Maps an element to its small frame texture; eNoElement uses the blue frame, and any other
    /// value sets a null texture.
    /// </summary>
    private void SetSmallFrame(UITexture frame, MUnit.enumUnitElement element)
    {
        Texture tex = null;
        switch (element)
        {
            case MUnit.enumUnitElement.eBLUE:
                tex = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_blue");
                break;
            case MUnit.enumUnitElement.eGREEN:
                tex = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_green");
                break;
            case MUnit.enumUnitElement.ePURPLE:
                tex = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_purple");
                break;
            case MUnit.enumUnitElement.eRED:
                tex = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_red");
                break;
            case MUnit.enumUnitElement.eYELLOW:
                tex = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_yellow");
                break;
            case MUnit.enumUnitElement.eNoElement:
                tex = Resources.Load<Texture>("Textures/UnitUIFrame/avatar_frame_blue");
                break;
        }
        frame.SetTexture(tex);
    }

    /// <summary>
    /// Expects children named Formation/{i}/AddUnitLabel, UnitNumber, UnitThumbnail and Frame for i
    /// from 0 to 4, and reads exactly five entries, so each formation list needs at least five
    /// items.
    /// </summary>
    private void SetItemBgSprite(int index)
    {
        List<int> curFormation = m_formationData[index];
        for (int i=0;i<5;i++)
        {
            if (curFormation[i] != 0)
            {
                // there is a unit in this slot
                Unit unit = GameUtility.GetGamePlayer().GetUnit((uint)curFormation[i]);
                this.transform.Find(string.Format("Formation/{0}/AddUnitLabel",i)).gameObject.SetActive(false);
                GameObject unitNumObj = this.transform.Find(string.Format("Formation/{0}/UnitNumber", i)).gameObject;
                // The id is zero-padded to four digits, so unit_id 7 shows as "Unit_ID" above
                // "0007".
                unitNumObj.GetComponent<UILabel>().text = string.Format("Unit_ID\n{0}", unit.unit_id.ToString("D4"));

                unitNumObj.SetActive(true);
                UITexture unitImage = this.transform.Find(string.Format("Formation/{0}/UnitThumbnail",i)).GetComponent<UITexture>();

                // The thumbnail path uses the same padded id, for example
                // Textures/UnitThumbNails/0007.
                Texture unitTexture = Resources.Load("Textures/UnitThumbNails/" + unit.unit_id.ToString("D4")) as Texture;
                UITexture frame = this.transform.Find(string.Format("Formation/{0}/Frame", i)).GetComponent<UITexture>();
                // With no thumbnail the add icon is shown, "**" is added to the id label and the
                // element frame is cleared.
                if (unitTexture == null)
                {
                    unitTexture = Resources.Load("Textures/UnitThumbNails/btn_add") as Texture;
                    unitNumObj.GetComponent<UILabel>().text += "**";
                    unitImage.SetTexture(unitTexture);
                    frame.SetTexture(null);
                }
                else
                {
                    unitImage.SetTexture(unitTexture);
                    SetSmallFrame(frame, unit.getMetaUnit().UnitElement);
                }
                unitImage.gameObject.SetActive(true);
            }
            else
            {
                // there is no unit in that slot
                this.transform.Find(string.Format("Formation/{0}/AddUnitLabel", i)).gameObject.SetActive(true);
                GameObject unitNumObj = this.transform.Find(string.Format("Formation/{0}/UnitNumber", i)).gameObject;
                unitNumObj.SetActive(false);
                Transform unitImage = this.transform.Find(string.Format("Formation/{0}/UnitThumbnail", i));
                unitImage.gameObject.SetActive(false);
                this.transform.Find(string.Format("Formation/{0}/Frame", i)).GetComponent<UITexture>().SetTexture(null);
            }
        }
    }

    /// <summary>
    /// Example: with m_worldPos.x = 1000 and the selector at x = 500, the gap is 500, which is
    /// under 600, so the card is selected. The event fires only on the frame m_selectedIdx changes;
    /// leaving range resets it to -1, so coming back fires it again.
    /// </summary>
    private bool IsSelected()
    {
        if (Mathf.Abs(m_worldPos.x - m_selectorObj.transform.localPosition.x) < 600f)
        {
            if (m_selectedIdx != m_curIdx)
            {
                OnTeamMenuSelected.InvokeEvent(this.gameObject, m_curIdx);
            }

            m_selectedIdx = m_curIdx;

            return true;
        }
        else
        {
            m_selectedIdx = -1;
            return false;
        }
    }

    #endregion

    #region direct button callbacks

    /// <summary>
    /// Reports a tap only when the press found a slot and no hold consumed it.
    /// </summary>
    private void onTeamMenuButtonClicked()
    {
        if (m_formationSlotObject)
        {
            OnFormationSlotClicked.InvokeEvent(m_currentIndex, m_formationSlotObject);
        }
    }

    /// <summary>
    /// State is reset first so a slot from an earlier press cannot arm the timer.
    /// </summary>
    private void OnTeamMenuButtonPressed()
    {
        resetHoldParameters();
        ObtainTouchedFormationSlot();
        m_flagHoldTimer = m_formationSlotObject != null;

        //activate timer
    }

    private void OnTeamMenuButtonRelease()
    {
        m_flagHoldTimer = false;
    }

    /// <summary>
    /// Finds the direct child "Formation", then each slot's child "Button" whose world BoxCollider
    /// bounds contain the touch point. The touch point lies on z=0, so the colliders must span z=0.
    /// The break leaves only the inner loop, so when colliders overlap the last matching slot wins.
    /// </summary>
    private void ObtainTouchedFormationSlot()
    {
        Vector3 touchLocation = calculateTouchPositionFromScreenPoint(UICamera.currentTouch.pos);

        GameObject formationHolder = null;
        foreach (Transform e in transform)
        {
            if (e.name == "Formation")
            {
                formationHolder = e.gameObject;
                break;
            }
        }

        if (formationHolder != null)
        {
            foreach (Transform box in formationHolder.transform)
            {
                foreach (Transform overlay in box)
                {
                    if (overlay.name == "Button")
                    {
                        BoxCollider boxCollider = overlay.GetComponent<BoxCollider>();
                        Bounds bounds = boxCollider.bounds;
                        if (bounds.Contains(touchLocation))
                        {
                            m_formationSlotObject = overlay.gameObject;
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// With a threshold of 50, a local x drift of 60 disarms the hold. A smaller drift still
    /// disarms it once the touch leaves the slot's collider.
    /// </summary>
    private void OnDrag(Vector2 delta)
    {
        if (m_flagHoldTimer)
        {
            Vector3 currentTouchPos = calculateTouchPositionFromScreenPoint(UICamera.currentTouch.pos);
            Vector3 dragDelta = transform.InverseTransformPoint(currentTouchPos) - transform.InverseTransformPoint(m_touchStartDragLocation);

            if (Mathf.Abs(dragDelta.x) > m_dragThresholdForHold)
            {
                m_flagHoldTimer = false;
            }
            else
            {
                // m_formationSlotObject is non-null here, because the flag is only armed when a
                // slot was found.
                BoxCollider boxCollider = m_formationSlotObject.GetComponent<BoxCollider>();
                Bounds bounds = boxCollider.bounds;
                if (!bounds.Contains(currentTouchPos))
                {
                    m_flagHoldTimer = false;
                }
            }
        }
    }

    protected override void OnDragStarted()
    {
        base.OnDragStarted();
        if (m_flagHoldTimer)
        {
            m_touchStartDragLocation = calculateTouchPositionFromScreenPoint(UICamera.currentTouch.pos);
        }
    }

    /// <summary>
    /// Same projection as in DragContent: a ray through the current touch onto z=0, or Vector3.zero
    /// if it misses.
    /// </summary>
    private Vector3 calculateTouchPositionFromScreenPoint(Vector2 screenPoint)
    {
        Ray ray = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
        float distance = 0.0f;
        Plane plane = new Plane(Vector3.back, Vector3.zero);
        Vector3 planePoint = Vector3.zero;
        if (plane.Raycast(ray, out distance))
        {
            planePoint = ray.GetPoint(distance);
        }

        return planePoint;
    }

    /// <summary>
    /// Clears the timer, the flag and the touched slot together so the next press starts clean.
    /// </summary>
    private void resetHoldParameters()
    {
        m_holdTimer = 0;
        m_flagHoldTimer = false;
        m_formationSlotObject = null;
    }

    #endregion
}
