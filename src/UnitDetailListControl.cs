/*
 * Runs a paged carousel of the player's units. It copies every owned unit into unit_data, sorts it
 * by the order sent with the view event and keeps at most three pooled pages around the current
 * index. Pages are keyed by unit index modulo the page count. When DragSnapHandler reports a
 * finished move, the page that fell off one side is refilled with the next unit and shifted to the
 * other side. Each move refreshes the info panel, replays the current page's drop and updates the
 * arrows and lock icon. While any page is loading its model, arrows and dragging stay locked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;

public class UnitDetailListControl : MonoBehaviour {
	[SerializeField] GameObject 		m_listitem;
	[SerializeField] GameObject			m_infobox;
	[SerializeField] GameObject[]		m_button;
	[SerializeField] UIButtonAction		m_lockaction;
	[SerializeField] UISprite 			m_lock;
	[SerializeField] UnitDetailInfo		m_unitinfo;
	[SerializeField] DragSnapHandler	m_dragSnapHandler;
	[SerializeField] private float 		m_timeinterval = 0.5f;

	int 		m_currentindex;
	int 		m_increment;
	Unit		m_currentUnit;
	OrderType	m_sortorder;

	bool 		m_updating;
	bool		m_locked;
	bool		m_locked2;
	bool		m_isloading;

	/// <summary>
	/// Pages keyed by unit index modulo m_creatednodes; released pages wait in m_nodePool until
	/// getNode reuses them.
	/// </summary>
	Dictionary<int, GameObject> m_unitnodes;
	Queue<GameObject>			m_nodePool;

	private readonly Vector3 NODE_OFFSET = new Vector3(EvbeDor.EvbeDorUtilities.RootScreenWidth(), 0, 0);

	void OnEnable()
	{
		m_dragSnapHandler.MOVE_END += OnMoveEnd;
		DragSnapHandler.onDragStarted += OnDragStarted;
		DragSnapHandler.onDragFinished += OnDragFinished;
		UnitAllControlLayer.VIEW_UNITS += OnDisplay;
	}

	void OnDisable()
	{
		m_dragSnapHandler.MOVE_END -= OnMoveEnd;
		DragSnapHandler.onDragStarted -= OnDragStarted;
		DragSnapHandler.onDragFinished -= OnDragFinished;
		UnitAllControlLayer.VIEW_UNITS -= OnDisplay;
	}

	void Awake()
	{
		TutorialService tutorial_service = Service.Get<TutorialService>();
		if(tutorial_service.CurrentTutorialStep <= TutorialService.TUTORIALSTEP.EVOLVE){
			m_lockaction.gameObject.SetActive (false);
		}
	}

	void Start () {
		m_dragSnapHandler.m_moveCellDis = EvbeDor.EvbeDorUtilities.RootScreenWidth();
		m_nodePool = new Queue<GameObject>();
		updateUnits();
	}
	
	void Update () {
		if (!m_locked2) {
			CheckLoading();
		}
	}

	/// <summary>
	/// Runs every frame outside a move and its drop, so the arrow buttons and page drag locks follow
	/// whether any page's model is still loading.
	/// </summary>
	bool CheckLoading()
	{
		bool isLoading = false;
		foreach(KeyValuePair<int, GameObject> node in m_unitnodes){
			UnitDetailDisplay nodeDisplay = node.Value.GetComponent<UnitDetailDisplay>();
			if(nodeDisplay.IsLoading){
				isLoading = true;
				break;
			}
		}
		
		LockInput(isLoading);
		
		return isLoading;
	}
	
	/// <summary>
	/// Shows both arrows when input is unlocked; DisplayArrowButtons then hides whichever has no
	/// neighbour, so at index 0 the left arrow stays hidden.
	/// </summary>
	void LockInput(bool value)
	{
		m_button[0].SetActive(!value);
		m_button[1].SetActive(!value);
		foreach(GameObject node in m_unitnodes.Values){
			node.GetComponent<DragSnapItem>().IsLocked = value;
		}

		DisplayArrowButtons();
	}

	/// <summary>
	/// m_currentUnit comes from OnDisplay; its position in the sorted list becomes both the page
	/// index and the snap handler's move count, so the carousel opens on that unit.
	/// </summary>
	void updateUnits()
	{
		Dictionary<string, Unit> units = GameUtility.GetGamePlayer().GetAllUnits();
		unit_data.Clear();
		foreach (KeyValuePair<string, Unit> unit in units){
			unit_data.Add(unit.Value);
		}
		
		SortListOrder(m_sortorder);

		if(m_currentUnit != null){
			m_currentindex = unit_data.FindIndex(unit => unit.ID == m_currentUnit.ID);
			m_dragSnapHandler.m_moveCount = m_currentindex;
		}

		m_dragSnapHandler.m_listsize = unit_data.Count;

		CreateUnitNodes();

		DisplayArrowButtons();
		OnLockDisplay();
	}

	void OnLockDisplay()
	{
		if(m_lock != null){
			if(m_currentUnit.is_locked) {
				m_lock.spriteName = "locked_icon";
			} else {
				m_lock.spriteName = "unlocked_icon";
			}
		}
	}
	
	void DisplayArrowButtons()
	{
		if (m_currentindex == 0) {
			m_button[0].SetActive(false);
		}
		
		if (m_currentindex == unit_data.Count - 1) {
			m_button[1].SetActive(false);
		}
	}

	int m_creatednodes = 3;
	void CreateUnitNodes()
	{
		if(m_unitnodes == null){
			m_unitnodes = new Dictionary<int, GameObject>();
		}
		if(m_unitnodes.Count > 0){
			foreach(KeyValuePair<int, GameObject> node in m_unitnodes){
				node.Value.SetActive(false);
				m_nodePool.Enqueue(node.Value);
			}
			m_unitnodes.Clear();
		}

		// Caps the page count at the list size, so with two units only two pages exist and keys
		// are taken modulo 2.
		m_creatednodes = m_creatednodes <= unit_data.Count ? m_creatednodes : unit_data.Count;
		
		// Index 0 lays out units 0, 1 and 2 at 0, 1 and 2 screen widths, each keyed by its own
		// index.
		if(m_currentindex == 0){
			for(int i = 0; i < m_creatednodes; i++){
				GameObject new_unit_node = getNode(unit_data[i]);
				new_unit_node.transform.localPosition += (i * NODE_OFFSET);
				m_unitnodes.Add(i, new_unit_node);
			}
			m_unitnodes[0].GetComponent<UnitDetailDisplay>().ShowPrefab = true;
		}
		else if(m_currentindex > 0 && m_currentindex < unit_data.Count - 1){
			// For a middle index, the current, previous and next units are keyed by index modulo
			// the page count. At index 4 with three pages these keys are 1, 0 and 2, which are the
			// keys OnMoveEnd looks up.
			int	key = m_currentindex % m_creatednodes;
			GameObject newNode = getNode(unit_data[m_currentindex]);
			if (newNode != null) {
				m_unitnodes.Add(key, newNode);
				m_unitnodes[key].GetComponent<UnitDetailDisplay>().ShowPrefab = true;
			}
			key = (m_currentindex - 1) % m_creatednodes;
			newNode = getNode(unit_data[m_currentindex - 1]);
			if(newNode != null) {
				newNode.transform.localPosition -= NODE_OFFSET;
				m_unitnodes.Add(key, newNode);
			}
			key = (m_currentindex + 1) % m_creatednodes;
			newNode = getNode(unit_data[m_currentindex + 1]);
			if(newNode != null) {
				newNode.transform.localPosition += NODE_OFFSET;
				m_unitnodes.Add(key, newNode);
			}
		}
		else if(m_currentindex == unit_data.Count - 1){
			// At the last index, the final nodeCount units sit to the left of the current page. With 5
			// units and 3 pages, units 2, 3 and 4 go to offsets -2, -1 and 0 with keys 2, 0 and 1,
			// and key 1 is shown.
			int nodeCount;
			int start = 0;
			if(unit_data.Count >= m_creatednodes) {
				nodeCount = m_creatednodes;
				start = unit_data.Count-m_creatednodes;
			} else {
				nodeCount = unit_data.Count;
			}
			
			for(int i = 0; i < nodeCount; i++){
				GameObject new_unit_node = getNode(unit_data[i + start]);
				new_unit_node.transform.localPosition += ((i - nodeCount + 1) * NODE_OFFSET);
				m_unitnodes.Add((i + start) % nodeCount, new_unit_node);
			}
			m_unitnodes[(nodeCount - 1 + start) % nodeCount].GetComponent<UnitDetailDisplay>().ShowPrefab = true;
		}
		else{
			D.Error("Unable to find item ");
		}
		DisplayInfo();
	
		// The template page only supplies parent, position and scale to getNode, so it is hidden
		// once real pages exist.
		m_listitem.SetActive(false);
	}

	void SortListOrder(OrderType order)
	{
		
		switch(order){
		case OrderType.NEW:
			unit_data.Sort(new SortUnitByNew());
			break;
		case OrderType.LEVEL:
			unit_data.Sort(new SortUnitByLevel());
			break;
		case OrderType.HP:
			unit_data.Sort(new SortUnitByHP ());
			break;
		case OrderType.RARITY:
			unit_data.Sort(new SortUnitByRarity ());
			break;
		case OrderType.COST:
			unit_data.Sort(new SortUnitByCost ());
			break;
		case OrderType.ATK:
			unit_data.Sort(new SortUnitByAtk ());
			break;
		case OrderType.RECOVERY:
			unit_data.Sort(new SortyUnitByRecovery ());
			break;
		default:
			break;
		}
	}

	IEnumerator FadeOut()
	{
		if(m_isloading){
			yield return null;
		}
		var ptask = new ParallelTasks (this);
		m_locked = true;
		int currentKey = m_currentindex % m_creatednodes;
		foreach(KeyValuePair<int, GameObject> units in m_unitnodes){
			if (units.Key != currentKey) {
				ptask.addTask(new EvbeDor.Task(this, GameGUIUtility.FadeOut(m_timeinterval, units.Value.GetComponentInChildren<ChangeAlpha>()), true));
			}
		}
		ptask.Start();
		yield return ptask.UntilDone;
		m_locked = false;
	}

	/// <summary>
	/// Hides every page but the one keyed by the current index while its model drops, then shows
	/// them all again. Both lock flags are set and input stays locked until then.
	/// </summary>
	IEnumerator DropFlow()
	{
		if(m_isloading){
			yield return null;
		}
		m_locked = true;
		m_locked2 = true;
		LockInput(true);
		int currentKey = m_currentindex % m_creatednodes;
		GameObject unitToDisplay = null;
		foreach(KeyValuePair<int, GameObject> units in m_unitnodes){
			if (units.Key == currentKey) {
				unitToDisplay = units.Value;
			}
			units.Value.SetActive(false);
		}
		if (unitToDisplay != null) {
			unitToDisplay.SetActive(true);
			yield return this.StartTask(unitToDisplay.GetComponent<UnitDetailDisplay>().displayPrefabFlow()).UntilDone;
		}
		foreach(KeyValuePair<int, GameObject> units in m_unitnodes){
			units.Value.SetActive(true);
		}
		m_locked2 = false;
		m_locked = false;
		LockInput(false);
	}

	void DisplayInfo()
	{
		Unit unitdata = unit_data[m_currentindex];
		D.Warn("CurrentUnit Level: " + unit_data[m_currentindex].GetLevel());

		m_unitinfo.UnitData = unitdata;
		m_unitinfo.DisplayData();
	}

	void SetLock()
	{
		GameUtility.GetGamePlayer().LockUnit(m_currentUnit, !m_currentUnit.is_locked);
		OnLockDisplay();
	}

	List<Unit> unit_data = new List<Unit>();
	
	void OnDisplay(params object[] data)
	{
		m_currentUnit = (Unit) data[0];
		m_sortorder = (OrderType) (int) data[1];
	}

	/// <summary>
	/// data[0] is the signed number of cells moved. Moving forward to index i refills page key
	/// (i+1) mod 3 with unit i+1 and pushes it three cell widths right; moving back mirrors this on
	/// the left. With five units, going from 1 to 2 turns the page that held unit 0 into unit 3.
	/// </summary>
	void OnMoveEnd(params object[] data)
	{
		m_increment = (int)data[0];
		m_currentindex += m_increment;
		if(m_currentindex < 0){
			m_currentindex = 0;
		}

		if(m_increment > 0 && m_currentindex > 1 && m_currentindex < unit_data.Count - 1){
			int key = (m_currentindex + 1) % m_creatednodes;
			GameObject node = m_unitnodes[key];
			Unit unit = unit_data[m_currentindex + 1];
			updateNode(node, unit);
			node.transform.localPosition += m_creatednodes * new Vector3(m_dragSnapHandler.m_moveCellDis, 0, 0);
		}
		else if(m_increment < 0 && m_currentindex > 0 && m_currentindex < (unit_data.Count - 2)){
			int key = (m_currentindex - 1) % m_creatednodes;
			GameObject node = m_unitnodes[key];
			Unit unit = unit_data[m_currentindex - 1];
			updateNode(node, unit);
			node.transform.localPosition -= m_creatednodes * new Vector3(m_dragSnapHandler.m_moveCellDis, 0, 0);
		}

		DisplayInfo();
		this.StartTask(DropFlow());

		// m_currentUnit follows the new index, so the lock toggle and lock icon act on the unit
		// now shown.
		m_currentUnit = unit_data[m_currentindex];
		DisplayArrowButtons();
		OnLockDisplay();
	}

	/// <summary>
	/// Reuses a pooled page when one is free, otherwise clones the template. It then resets the
	/// page to the template's parent, position and scale and hands it the unit, which starts
	/// loading the model.
	/// </summary>
	GameObject getNode(Unit unit)
	{
		GameObject node = (m_nodePool.Count > 0) ? m_nodePool.Dequeue() : Instantiate(m_listitem) as GameObject;
		node.transform.parent = m_listitem.transform.parent;
		node.transform.localPosition = m_listitem.transform.localPosition;
		node.transform.localScale = m_listitem.transform.localScale;
		node.SetActive(true);
		node.GetComponent<UnitDetailListItem>().SetData(unit);
		
		return node;
	}

	/// <summary>
	/// Recycled pages load their model with ShowPrefab off, which leaves it hidden until DropFlow
	/// reveals it as the current page.
	/// </summary>
	void updateNode(GameObject node, Unit unit)
	{
		node.GetComponent<UnitDetailListItem>().SetData(unit);
		node.GetComponent<UnitDetailDisplay>().ShowPrefab = false;
	}

	/// <summary>
	/// The clicked arrow's object name is parsed as the shift; the move is applied only if it keeps
	/// the move count inside the list.
	/// </summary>
	void OnSquadShift(GameObject objClicked)
	{
		if(m_locked || m_locked2){
			return;
		}
		m_locked = m_locked2 = true;
		string clickeditemid = objClicked.name;
		int shift = int.Parse(clickeditemid);

		if (m_dragSnapHandler.m_updating) {
			return;
		}
		
		if(m_dragSnapHandler.m_moveCount + shift >= 0 && m_dragSnapHandler.m_moveCount + shift < m_dragSnapHandler.m_listsize){
			m_dragSnapHandler.m_moveCount += shift;
			this.StartTask(m_dragSnapHandler.Move(shift));
		}
	}

	/// <summary>
	/// The info panel fades out while a drag is under way and fades back in when it ends.
	/// </summary>
	void OnDragStarted()
	{
		ChangeAlpha anime_alpha = m_infobox.GetComponent<ChangeAlpha>();
		anime_alpha.Init();
		if(anime_alpha != null){
			this.StartTask(GameGUIUtility.FadeOut(m_timeinterval, anime_alpha));
		}
	}

	void OnDragFinished()
	{
		ChangeAlpha anime_alpha = m_infobox.GetComponent<ChangeAlpha>();
		anime_alpha.Init();
		if(anime_alpha != null){
			this.StartTask(GameGUIUtility.FadeIn(m_timeinterval, anime_alpha));
		}
	}
}
