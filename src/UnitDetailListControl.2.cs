/*
 * Shows the player's units as swipeable pages using a small ring of reused nodes. Start matches
 * the snap handler's cell to the screen width, loads and sorts units, and lays out up to
 * m_creatednodes nodes around the current index, keyed by index modulo m_creatednodes. OnDisplay
 * supplies the starting unit and sort order that updateUnits uses. On the handler's MOVE_END,
 * OnMoveEnd shifts the index, moves the node left behind to the far side with the next unit,
 * refreshes the info box and plays the current page's portrait. Update disables arrows and
 * dragging while any node is loading.
 */
using UnityEngine;
using EvbeDor;
using System;
using System.Collections;
using System.Collections.Generic;
using String = System.String;
using Type = System.Type;
using Random = UnityEngine.Random;
using UnityExtensions;
using Random2 = EvbeDor.Random;

public class UnitDetailListControl : MonoBehaviour
{
    /// <summary>
    /// One screen width on x, the gap between neighbouring nodes; Start sets m_moveCellDis to the
    /// same width.
    /// </summary>
    private readonly Vector3 NODE_OFFSET = new Vector3(EvbeDorUtilities.RootScreenWidth(), 0, 0);

    [SerializeField]
    private GameObject m_listitem;
    [SerializeField]
    private GameObject m_infobox;
    [SerializeField]
    private GameObject[] m_button;
    [SerializeField]
    private UIButtonAction m_lockaction;
    [SerializeField]
    private UISprite m_lock;
    [SerializeField]
    private float m_timeinterval = 0.5f;
    [SerializeField]
    private UnitDetailInfo m_unitinfo;

	[SerializeField]
	private DragSnapHandler m_dragSnapHandler;

    /// <summary>
    /// Index into m_units of the shown unit; its node is stored under key m_currentindex %
    /// m_creatednodes.
    /// </summary>
    private int m_currentindex;
    private int m_increment;
	private Unit m_currentUnit;
    private OrderType m_sortorder;
    private List<Unit> m_units = new List<Unit>();
    private bool m_updating;
    /// <summary>
    /// Set while FadeOut or DropFlow runs; OnSquadShift ignores clicks while it or m_locked2 is
    /// set.
    /// </summary>
    private bool m_locked;
    /// <summary>
    /// Also stops Update from recomputing the input lock while DropFlow controls it.
    /// </summary>
    private bool m_locked2;
    /// <summary>
    /// Ring size, capped at the unit count in CreateUnitNodes.
    /// </summary>
    private int m_creatednodes = 3;
    private bool m_isloading;

    /// <summary>
    /// Live nodes keyed by ring slot, unit index modulo m_creatednodes.
    /// </summary>
    private Dictionary<int, GameObject> m_unitnodes;
    /// <summary>
    /// Deactivated nodes kept for reuse by getNode.
    /// </summary>
    private Queue<GameObject> m_nodePool;

    private void OnEnable()
    {
		DragSnapHandler.MOVE_END += OnMoveEnd;
		DragSnapHandler.onDragStarted += OnDragStarted;
		DragSnapHandler.onDragFinished += OnDragFinished;
        UnitAllControlLayer.VIEW_UNITS += OnDisplay;
    }

    private void OnDisable()
    {
		DragSnapHandler.MOVE_END -= OnMoveEnd;
		DragSnapHandler.onDragStarted -= OnDragStarted;
		DragSnapHandler.onDragFinished -= OnDragFinished;
        UnitAllControlLayer.VIEW_UNITS -= OnDisplay;
    }

    // Use this for initialization
	private void Awake()
	{
		TutorialService ts = Service.Get<TutorialService>();
		// Hides the lock toggle while the tutorial step is at or before STEP06_COMPLETE.
		if (ts.CurrentTutorialStep <= TutorialStep.STEP06_COMPLETE)
		{
		    m_lockaction.gameObject.SetActive(false);
        }
	}

    void Start()
    {
        // Makes one snap equal one screen width, so snaps line up with NODE_OFFSET.
        m_dragSnapHandler.m_moveCellDis = EvbeDorUtilities.RootScreenWidth();
        m_nodePool = new Queue<GameObject>();
        updateUnits();

    }

    private void Update()
    {
        if (!m_locked2)
        {
            CheckLoading();
        }
    }

    /// <summary>
    /// Runs every frame unless m_locked2 is set, reapplying the input lock from whether any node is
    /// still loading.
    /// </summary>
    private bool CheckLoading()
    {
        bool loading = false;

        foreach (var node in m_unitnodes)
        {
            var display = node.Value.GetComponent<UnitDetailDisplay>();
            if (display.IsLoading)
            {
                loading = true;
                break;
            }
        }

        LockInput(loading);

        return loading;
    }

    /// <summary>
    /// Showing both arrows and then calling DisplayArrowButtons hides whichever arrow has no unit
    /// beyond it.
    /// </summary>
    private void LockInput(bool value)
    {
        m_button[0].SetActive(!value);
        m_button[1].SetActive(!value);

        foreach (var node in m_unitnodes.Values)
        {
            node.GetComponent<DragSnapItem>().IsLocked = value;
        }

        DisplayArrowButtons();
    }

    /// <summary>
    /// Rebuilds and sorts the list, restores the index of m_currentUnit and gives the index and
    /// count to the snap handler so its range checks match. If the unit is absent, FindIndex gives
    /// −1, which matches no layout branch in CreateUnitNodes and logs an error.
    /// </summary>
    private void updateUnits()
    {
        Dictionary<String, Unit> units = GameUtility.GetGamePlayer().GetAllUnits();
        m_units.Clear();

        foreach (KeyValuePair<String, Unit> unit in units)
        {
            m_units.Add(unit.Value);
        }

        SortListOrder(m_sortorder);

        if (m_currentUnit != null)
        {
            m_currentindex = m_units.FindIndex(delegate(Unit unit) { return unit.ID == m_currentUnit.ID; });
			m_dragSnapHandler.m_moveCount = m_currentindex;
        }

		m_dragSnapHandler.m_listsize = m_units.Count;
        CreateUnitNodes();
        DisplayArrowButtons();
        OnLockDisplay();
    }

    private void OnLockDisplay()
    {
        if (m_lock != null)
        {
            if (m_currentUnit.is_locked)
            {
                m_lock.spriteName = "locked_icon";
            }
            else
            {
                m_lock.spriteName = "unlocked_icon";
            }
        }
    }

    /// <summary>
    /// Only hides arrows; LockInput is what shows them again.
    /// </summary>
    private void DisplayArrowButtons()
    {
        if (m_currentindex == 0)
            m_button[0].SetActive(false);
        if (m_currentindex == m_units.Count - 1)
            m_button[1].SetActive(false);
    }

    /// <summary>
    /// Returns live nodes to the pool, then builds nodes for the current unit and its neighbours at
    /// multiples of NODE_OFFSET from the template position.
    /// </summary>
    private void CreateUnitNodes()
    {
        if (m_unitnodes == null)
        {
            m_unitnodes = new Dictionary<int, GameObject>();
        }

        if (m_unitnodes.Count > 0)
        {
            foreach (KeyValuePair<int, GameObject> unitnode in m_unitnodes)
            {
                unitnode.Value.SetActive(false);
                m_nodePool.Enqueue(unitnode.Value);
            }

            m_unitnodes.Clear();
        }

        m_creatednodes = m_creatednodes > m_units.Count ? m_units.Count : m_creatednodes;

        // First unit: units 0 to n−1 go at offsets of 0, 1 and 2 screen widths.
        if (m_currentindex == 0)
        {
            for (int i = 0; i < m_creatednodes; ++i)
            {
                var unode = getNode(m_units[i]);
                unode.transform.localPosition += i * NODE_OFFSET;
                m_unitnodes.Add(i, unode);
            }
            m_unitnodes[0].GetComponent<UnitDetailDisplay>().ShowPrefab = true;
        }
        else if (m_currentindex > 0 && m_currentindex < m_units.Count - 1)
        {
            // Middle unit: the current node stays at the template position with neighbours one
            // width either side. Example: index 4 with 3 slots uses keys 1, 0 and 2 for units 4, 3
            // and 5.
            int index = m_currentindex % m_creatednodes;
            GameObject unode = getNode(m_units[m_currentindex]);
            if (unode != null)
            {
                m_unitnodes.Add(index, unode);
                m_unitnodes[index].GetComponent<UnitDetailDisplay>().ShowPrefab = true;
            }

            index = (m_currentindex - 1) % m_creatednodes;
            unode = getNode(m_units[m_currentindex - 1]);
            if (unode != null)
            {
                unode.transform.localPosition -= NODE_OFFSET;
                m_unitnodes.Add(index, unode);
            }

            index = (m_currentindex + 1) % m_creatednodes;
            unode = getNode(m_units[m_currentindex + 1]);
            if (unode != null)
            {
                unode.transform.localPosition += NODE_OFFSET;
                m_unitnodes.Add(index, unode);
            }
        }
        else if (m_currentindex == m_units.Count - 1)
        {
            // Last unit: the final slotcount units are placed so the last sits at the template
            // position. Example: 5 units and 3 slots give start 2, units 2, 3, 4 at offsets −2,
            // −1, 0 and keys 2, 0, 1.
            int slotcount, start = 0;
            if (m_units.Count >= m_creatednodes)
            {
                slotcount = m_creatednodes;
                start = m_units.Count - m_creatednodes;
            }
            else
            {
                slotcount = m_units.Count;
            }
            for (int i = 0; i < slotcount; ++i)
            {
                var unode = getNode(m_units[i + start]);
                unode.transform.localPosition += (i - slotcount + 1) * NODE_OFFSET;
                m_unitnodes.Add((i + start) % slotcount, unode);
            }
            m_unitnodes[(slotcount - 1 + start) % slotcount].GetComponent<UnitDetailDisplay>().ShowPrefab = true;
        }
        else
        {
            D.Error("Unable to find item ", false);
        }

        DisplayInfo();
        // Hides the template so only the copies show.
        m_listitem.SetActive(false);
    }

    /// <summary>
    /// Sorts in place with the comparer for the order; an unknown value keeps the order read from
    /// the player's dictionary.
    /// </summary>
    private void SortListOrder(OrderType order)
    {
        switch (order)
        {
            case OrderType.NEW:
                {
                    m_units.Sort(new SortUnitByNew());
                    break;
                }

            case OrderType.LEVEL:
                {
                    m_units.Sort(new SortUnitByLevel());
                    break;
                }
            case OrderType.HP:
                {
                    m_units.Sort(new SortUnitByHP());
                    break;
                }
            case OrderType.RARITY:
                {
                    m_units.Sort(new SortUnitByRarity());
                    break;
                }
            case OrderType.COST:
                {
                    m_units.Sort(new SortUnitByCost());
                    break;
                }
            case OrderType.ATK:
                {
                    m_units.Sort(new SortUnitByAtk());
                    break;
                }
            case OrderType.RECOVERY:
                {
                    m_units.Sort(new SortyUnitByRecovery());
                    break;
                }
            default:
                {
                    break;
                }
        }
    }

    /// <summary>
    /// Fades every node but the current one in parallel and holds m_locked until all fades finish.
    /// </summary>
    private IEnumerator FadeOut()
    {
        if (m_isloading)
        {
            yield return null;
        }

        ParallelTasks ptask = new ParallelTasks(this);

        m_locked = true;

        int currentKey = m_currentindex % m_creatednodes;

        foreach (KeyValuePair<int, GameObject> units in m_unitnodes)
        {
            if (units.Key != currentKey)
            {
                ptask.addTask(new Task(this, GameGUIUtility.FadeOut(m_timeinterval, units.Value.GetComponentInChildren<ChangeAlpha>()), true));
            }
        }

        ptask.Start();

        yield return ptask.UntilDone;

        m_locked = false;
    }

    /// <summary>
    /// Reactivates all nodes at once without animating alpha.
    /// </summary>
    private IEnumerator FadeIn()
    {
        foreach (KeyValuePair<int, GameObject> units in m_unitnodes)
        {
            units.Value.SetActive(true);
        }

        yield return null;
    }

    /// <summary>
    /// Holds m_locked2 so CheckLoading in Update cannot unlock input while the portrait plays.
    /// </summary>
    private IEnumerator DropFlow()
    {
		if (m_isloading)
        {
            yield return null;
        }

		m_locked = true;
        m_locked2 = true;
		
		LockInput(true);
		
        // Hides every node but the current one while its portrait plays in, then shows them again
        // and re-enables input.
        int currentKey = m_currentindex % m_creatednodes;

        GameObject cachedNode = null;

        foreach (KeyValuePair<int, GameObject> units in m_unitnodes)
        {
            if (units.Key == currentKey)
            {
				cachedNode = units.Value;
            }

            units.Value.SetActive(false);
        }

		if (cachedNode != null)
		{
            cachedNode.SetActive(true);

		    yield return this.StartTask(cachedNode.GetComponent<UnitDetailDisplay>().displayPrefabFlow()).UntilDone;
		
		}

        foreach (KeyValuePair<int, GameObject> units in m_unitnodes)
        {
            units.Value.SetActive(true);
        }

        m_locked2 = false;

		m_locked = false;
		LockInput(false);
    }

    /// <summary>
    /// Pushes the current unit into the shared info panel.
    /// </summary>
    private void DisplayInfo()
    {
        Unit unit = m_units[m_currentindex];
        m_unitinfo.UnitData = unit;
        m_unitinfo.DisplayData();
    }

    /// <summary>
    /// Toggles the current unit's lock flag and refreshes the icon.
    /// </summary>
    private void SetLock()
    {
        m_currentUnit.is_locked = !m_currentUnit.is_locked;

        OnLockDisplay();
    }

    /// <summary>
    /// Expects a Unit in data[0] and a value in data[1] that unboxes to int.
    /// </summary>
    private void OnDisplay(params object[] data)
    {
        m_currentUnit = (Unit)data[0];
        m_sortorder = (OrderType)(int)data[1];
    }

    /// <summary>
    /// Adds the handler's signed cell count to the index and moves the node now two pages behind to
    /// the far side with the next unit. Example: moving right from index 2 to 3 with 3 slots, key
    /// (3+1)%3 = 1, which held unit 1, gets unit 4 and moves 3 widths right.
    /// </summary>
    private void OnMoveEnd(params object[] data)
    {
        m_increment = (int)data[0];
        m_currentindex += m_increment;
        if (m_currentindex < 0)
        { m_currentindex = 0; }

        // Skipped at index 1, where the first-unit layout already holds units 0 to 2, and at the
        // last index, which has no next unit.
        if (m_increment > 0 && m_currentindex > 1 && m_currentindex < m_units.Count - 1)
        {
            int index = (m_currentindex + 1) % m_creatednodes;
            GameObject newNode = m_unitnodes[index];
            Unit newUnit = m_units[m_currentindex + 1];
            updateNode(newNode, newUnit);
            newNode.transform.localPosition += m_creatednodes * new Vector3(m_dragSnapHandler.m_moveCellDis, 0, 0);
        }

        // Mirror for moving left; skipped at index 0 and near the end, where the last-unit layout
        // already holds the unit needed.
        if (m_increment < 0 && m_currentindex > 0 && m_currentindex < m_units.Count - 2)
        {
            int index = (m_currentindex - 1) % m_creatednodes;
            GameObject newNode = m_unitnodes[index];
            Unit newUnit = m_units[m_currentindex - 1];
            updateNode(newNode, newUnit);
            newNode.transform.localPosition -= m_creatednodes * new Vector3(m_dragSnapHandler.m_moveCellDis, 0, 0);
        }

        DisplayInfo();
        // Started without waiting, so the lines below run before the portrait flow finishes.
        this.StartTask(DropFlow());
        
        m_currentUnit = m_units[m_currentindex];
        DisplayArrowButtons();
        OnLockDisplay();
    }
    
    /// <summary>
    /// Takes a pooled node if there is one and resets its parent, position and scale to the
    /// template's, so offsets added by the caller start from the template position.
    /// </summary>
    private GameObject getNode(Unit unit)
    {
        GameObject unitNode = m_nodePool.Count > 0 ? m_nodePool.Dequeue() : Instantiate(m_listitem) as GameObject;
        unitNode.transform.parent = m_listitem.transform.parent;
        unitNode.transform.localPosition = m_listitem.transform.localPosition;
        unitNode.transform.localScale = m_listitem.transform.localScale;
        unitNode.SetActive(true);
        unitNode.GetComponent<UnitDetailListItem>().SetData(unit);
        return unitNode;
    }

    /// <summary>
    /// Refills a recycled node and clears its ShowPrefab flag.
    /// </summary>
    private void updateNode(GameObject node, Unit unit)
    {
        node.GetComponent<UnitDetailListItem>().SetData(unit);
        node.GetComponent<UnitDetailDisplay>().ShowPrefab = false;
    }

    private void OnSquadShift(GameObject objClicked)
    {					 
        if (m_locked || m_locked2)
        {
            return;
        }

        m_locked = m_locked2 = true;

        string clicked = objClicked.name;
        // The clicked object's name must parse as an integer; it is used as the signed page step.
        int increment = Int32.Parse(clicked);

        if (m_dragSnapHandler.m_updating)
			return;

		// Moves only when the new index stays within the handler's list; OnMoveEnd then gets the
		// step through MOVE_END.
		if (m_dragSnapHandler.m_moveCount + increment >= 0 && m_dragSnapHandler.m_moveCount + increment < m_dragSnapHandler.m_listsize)
		{
			m_dragSnapHandler.m_moveCount += increment;
			this.StartTask(m_dragSnapHandler.Move(increment));
		}
    }

    /// <summary>
    /// Fades the info box out while dragging; OnDragFinished fades it back in.
    /// </summary>
    private void OnDragStarted()
    {
        ChangeAlpha alpha = m_infobox.GetComponent<ChangeAlpha>();
        alpha.Init();
		
        if (alpha != null)
        {
            this.StartTask(GameGUIUtility.FadeOut(m_timeinterval, alpha));
        }
    }

    private void OnDragFinished()
    {
        ChangeAlpha alpha = m_infobox.GetComponent<ChangeAlpha>();
        alpha.Init();

        if (alpha != null)
        {
            this.StartTask(GameGUIUtility.FadeIn(m_timeinterval, alpha));
        }
    }
}
