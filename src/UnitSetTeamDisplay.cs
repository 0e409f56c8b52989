/*
 * Shows the player's active team as up to five colour-coded unit cards and slides the panel
 * holding them between a raised and a lowered position. UpdateTeamSquad reads the current
 * formation, tints each card's frame, backgrounds and element logo, then loads each unit's full
 * artwork in a background task into m_unitdisplay; OnSquadEdited and OnDisable destroy that
 * artwork so a rebuild starts empty. Drag events from UnitSquadFrameDrag move the panel directly,
 * and the drag-end handler or MoveSlider finish the move with the Slide coroutine, which always
 * ends in snap. Both positions are measured from topPosition, captured once in Awake, and the card
 * colliders are enabled only while the panel is lowered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

public class UnitSetTeamDisplay : MonoBehaviour
{
	[SerializeField]
	private UITexture[] m_frame;

	[SerializeField]
	private UITexture[] m_background;

	[SerializeField]
	private UITexture[] m_logo;

	[SerializeField]
	private UITexture[] m_movingbackground;

	[SerializeField]
	private UITexture[] m_movingbackground1;

	[SerializeField]
	private Transform[] m_dispparent;

	[SerializeField]
	private BoxCollider[] m_box;

	[SerializeField]
	private GameObject[] m_slots;

	[SerializeField]
	private string[] m_bgpath2;

	[SerializeField]
	private string[] m_bgpath;

	[SerializeField]
	private float m_limit;

	[SerializeField]
	private float m_timeToReach;

	[SerializeField]
	private Transform m_Image;

	[SerializeField]
	private Camera m_camera;

	[SerializeField]
	private GameObject m_root;

	/// <summary>
	/// True while a drag or a MoveSlider slide is in progress; only snap clears it, so MoveSlider
	/// refuses to start again until the current slide lands.
	/// </summary>
	private bool isMoving;

	[SerializeField]
	private bool m_movable;

	/// <summary>
	/// Raised resting position; the lowered position is always topPosition minus m_limit on y.
	/// </summary>
	private Vector3 topPosition;

	private bool dragUp;

	/// <summary>
	/// False between the start of a Slide and its snap; MoveSlider also checks it before starting a
	/// new slide.
	/// </summary>
	private bool m_reached = true;

	/// <summary>
	/// Current resting state, raised when true; snap uses it to flip m_Image vertically.
	/// </summary>
	private bool m_up = true;

	public List<Unit> TestData = new List<Unit>();

	public List<Unit> m_squaddata = new List<Unit>();

	private List<GameObject> m_unitdisplay = new List<GameObject>();

	private int m_loadGeneration;

	/// <summary>
	/// Net drag (sum of recent deltas) that must be exceeded for the release to follow the drag
	/// direction rather than the nearer position.
	/// </summary>
	private float m_threshold = 1f;

	/// <summary>
	/// A net drag larger than this makes the release snap straight to its target instead of
	/// animating.
	/// </summary>
	private float m_largeMovementThreshold = 50f;

	/// <summary>
	/// Holds the y deltas of the last five drag events; OnDragPressed drops the oldest before
	/// adding a sixth.
	/// </summary>
	private Queue<float> m_Deltas = new Queue<float>(5);

	private Color BK_RED
	{
		get
		{
			return new Color(0.48235294f, 0f, 0f);
		}
	}

	private Color F_RED
	{
		get
		{
			return new Color(0.88235f, 0f, 0f);
		}
	}

	private Color BG_RED
	{
		get
		{
			return new Color(0.4314f, 0.1765f, 0.1765f);
		}
	}

	private Color BK_PURPLE
	{
		get
		{
			return new Color(0.5372549f, 0.1764706f, 0f);
		}
	}

	private Color F_PURPLE
	{
		get
		{
			return new Color(0.5098f, 0f, 1f);
		}
	}

	private Color BG_PURPLE
	{
		get
		{
			return new Color(0.3137f, 0.1765f, 0.4314f);
		}
	}

	private Color BK_YELLOW
	{
		get
		{
			return new Color(1f, 0.84313726f, 0f);
		}
	}

	private Color F_YELLOW
	{
		get
		{
			return new Color(1f, 0.8235f, 0f);
		}
	}

	private Color BG_YELLOW
	{
		get
		{
			return new Color(0.39216f, 0.29412f, 0.01961f);
		}
	}

	private Color BK_BLUE
	{
		get
		{
			return new Color(0.14901961f, 0.2509804f, 1f);
		}
	}

	private Color F_BLUE
	{
		get
		{
			return new Color(0f, 0.2196f, 0.8196f);
		}
	}

	private Color BG_BLUE
	{
		get
		{
			return new Color(0.086f, 0.134f, 0.486f);
		}
	}

	private Color BK_GREEN
	{
		get
		{
			return new Color(0.30980393f, 0.827451f, 0.30980393f);
		}
	}

	private Color F_GREEN
	{
		get
		{
			return new Color(0.098039f, 0.784313f, 0.588235f);
		}
	}

	private Color BG_GREEN
	{
		get
		{
			return new Color(0.15686f, 0.29412f, 0.2549f);
		}
	}

	private Color BK_GRAY
	{
		get
		{
			return new Color(1f, 1f, 1f);
		}
	}

	private Color F_GRAY
	{
		get
		{
			return new Color(0.5f, 0.5f, 0.5f);
		}
	}

	private Color BG_GRAY
	{
		get
		{
			return new Color(0.5f, 0.5f, 0.5f);
		}
	}

	/// <summary>
	/// Duration scales with distance: with m_limit 200 and m_timeToReach 0.4, a 100-unit move takes
	/// 0.2 s, while a 40-unit move needs 0.08 s, which is at most a quarter of 0.4 and so snaps at
	/// once. Both branches end in snap, which is what resets m_reached and isMoving.
	/// </summary>
	private IEnumerator Slide(Vector3 startpos, Vector3 endpos, bool snapToEnd = false)
	{
		float startTime = Time.time;
		float timeElapsed = 0f;
		m_reached = false;
		float timeToReach = Mathf.Abs(endpos.y - startpos.y) / m_limit * m_timeToReach;
		if (snapToEnd || timeToReach <= m_timeToReach / 4f)
		{
			snap(endpos);
		}
		else
		{
			while (timeElapsed < timeToReach)
			{
				timeElapsed = Time.time - startTime;
				base.transform.localPosition = Vector3.Slerp(startpos, endpos, timeElapsed / timeToReach);
				yield return new WaitForEndOfFrame();
			}
			snap(endpos);
		}
	}

	/// <summary>
	/// Flips m_Image upside down when lowered, places the panel exactly at the target and marks the
	/// movement finished.
	/// </summary>
	private void snap(Vector3 endpos)
	{
		Vector3 localScale = m_Image.localScale;
		localScale.y = ((!m_up) ? (-1f) : 1f);
		m_Image.localScale = localScale;
		base.transform.localPosition = endpos;
		m_reached = true;
		isMoving = false;
	}

	private void Awake()
	{
		// Moves the panel by half the difference between the real and the designed screen height
		// before topPosition is recorded, so every later target includes this offset.
		base.transform.localPosition += new Vector3(0f, (EvbeDor.EvbeDorUtilities.RootScreenHeight() - EvbeDor.EvbeDorUtilities.designedHeight) * 0.5f, 0f);
		topPosition = base.transform.localPosition;
		RegisterHandler();
	}

	private void OnEnable()
	{
		UnitSquadFrameDrag.OnDragPressed += OnDragPressed;
		UnitSquadFrameDrag.OnDragEnded += OnDragEnded;
		SquadSetup.OnSquadPageClosed += OnSquadEdited;
		SquadEditHandler.SQUAD_EDIT_CLOSE += OnSquadEdited;
		SquadControlLayer.ON_CLOSE += OnSquadEdited;
		DialMenuListControl.ON_SQUAD_EDITED += OnSquadEdited;
		UnitAllControlLayer.BACK_TO_MAIN += OnSquadEdited;
		HiroPrompt.ON_CLOSE += OnSquadEdited;
		UnitAnimationDisplay.OnEvolveCompleted += OnSquadEdited;
		// Rebuilds the cards on every enable, because OnDisable destroys the loaded artwork.
		UpdateTeamSquad();
		if (m_movable)
		{
			// The cards take clicks only while the panel is lowered.
			SetColliders(!m_up);
		}
	}

	private void OnDisable()
	{
		UnitSquadFrameDrag.OnDragPressed -= OnDragPressed;
		UnitSquadFrameDrag.OnDragEnded -= OnDragEnded;
		SquadSetup.OnSquadPageClosed -= OnSquadEdited;
		SquadEditHandler.SQUAD_EDIT_CLOSE -= OnSquadEdited;
		SquadControlLayer.ON_CLOSE -= OnSquadEdited;
		UnitAllControlLayer.BACK_TO_MAIN -= OnSquadEdited;
		DialMenuListControl.ON_SQUAD_EDITED -= OnSquadEdited;
		HiroPrompt.ON_CLOSE -= OnSquadEdited;
		UnitAnimationDisplay.OnEvolveCompleted -= OnSquadEdited;
		foreach (GameObject item in m_unitdisplay)
		{
			UnityEngine.Object.Destroy(item);
		}
		m_unitdisplay.Clear();
		// A slide or drag cut short by the disable ends at the position that m_up names.
		if (!m_reached || isMoving)
		{
			snap(m_up ? topPosition : (topPosition + new Vector3(0f, 0f - m_limit, 0f)));
		}
		m_reached = true;
		isMoving = false;
	}

	/// <summary>
	/// Called by many close and evolve events; the old artwork is destroyed first so repeated
	/// rebuilds do not stack prefabs under the same parents.
	/// </summary>
	private void OnSquadEdited(params object[] param)
	{
		foreach (GameObject item in m_unitdisplay)
		{
			UnityEngine.Object.Destroy(item);
		}
		m_unitdisplay.Clear();
		m_loadGeneration++;
		UpdateTeamSquad();
	}

	private void Test()
	{
		for (int i = 0; i < 5; i++)
		{
			TestData.Add(new Unit
			{
				ID = (uint)i,
				unit_id = (uint)(200 + i),
				is_locked = true
			});
		}
	}

	/// <summary>
	/// Loads from Resources under Textures/UnitUIFrame; when nothing is found there, the icon_blue
	/// texture under Textures/UnitFull is used instead. pixPerfect resizes the widget to the
	/// texture's own size.
	/// </summary>
	private void LoadTexture(UITexture tex, string pathname, bool pixPerfect = false)
	{
		tex.enabled = true;
		string path = "Textures/UnitUIFrame/" + pathname;
		Texture texture = Resources.Load<Texture>(path);
		if ((bool)tex)
		{
			if ((UnityEngine.Object)texture == (UnityEngine.Object)null)
			{
				D.Warn("you have try to load unvalid unit object!!! system force it to load unit object 1");
				pathname = "icon_blue";
				path = "Textures/UnitFull/" + pathname;
				texture = Resources.Load<Texture>(path);
			}
			tex.SetTexture(texture, false);
			if (pixPerfect)
			{
				tex.MakePixelPerfect();
			}
		}
	}

	private void LoadPrefab(Transform parent, Unit unit)
	{
		if (null == parent || unit == null)
		{
			D.Error("null == parent || null == unit");
		}
		else if (m_dispparent == null)
		{
			D.Error("Parent not found");
		}
		else
		{
			this.StartTask(_LoadPrefab(parent, unit));
		}
	}

	/// <summary>
	/// When the unit's full prefab is not ready yet, the asset service loads it and the task waits
	/// for that to finish; the prefab is then read again, and the method stops with an error if it
	/// is still missing.
	/// </summary>
	private IEnumerator _LoadPrefab(Transform parent, Unit unit)
	{
		int generation = m_loadGeneration;
		GameObject prefab = unit.GetFullUnitPrefab();
		if (prefab == (UnityEngine.Object)null)
		{
			UnitAssetService unitAssetService = EvbeDor.Service.Get<UnitAssetService>();
			yield return this.StartTask(unitAssetService.loadSingleUnitFlow(unit.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.NB, false, false)).UntilDone;
		}
		prefab = unit.GetFullUnitPrefab();
		if (prefab == (UnityEngine.Object)null)
		{
			D.Error("Animation cannot be found");
			yield break;
		}
		if (generation != m_loadGeneration)
		{
			yield break;
		}
		GameObject unit_object = (GameObject)UnityEngine.Object.Instantiate(prefab, prefab.transform.position, prefab.transform.rotation);
		unit_object.SetActive(true);
		unit_object.transform.parent = parent;
		// A PrefabAnchorPoint on the prefab supplies the scale and offset for this card; without
		// one the instance keeps the transform it was created with.
		PrefabAnchorPoint anchor = unit_object.GetComponent<PrefabAnchorPoint>();
		if ((bool)anchor)
		{
			unit_object.transform.localScale = new Vector3(anchor.scaleX, anchor.scaleY, 1f);
			unit_object.transform.localPosition = new Vector3(anchor.x, anchor.y, 0f);
		}
		// Tracked so that OnSquadEdited and OnDisable can destroy it later.
		m_unitdisplay.Add(unit_object);
	}

	public void SetActiveSlots(bool value)
	{
		GameObject[] slots = m_slots;
		foreach (GameObject slot in slots)
		{
			slot.SetActive(value);
		}
	}

	public void UpdateTeamSquad()
	{
		GamePlayer gamePlayer = GameUtility.GetGamePlayer();
		if (gamePlayer == null)
		{
			return;
		}
		m_squaddata = gamePlayer.GetActiveFormation(gamePlayer.curr_formation_id);
		if (m_squaddata == null)
		{
			return;
		}
		// Resets every card to gray with no logo first, so slots left out by the loop below still
		// look empty.
		for (int i = 0; i < m_background.Length; i++)
		{
			if ((bool)m_background[i])
			{
				m_background[i].color = F_GRAY;
			}
		}
		for (int j = 0; j < m_logo.Length; j++)
		{
			if ((bool)m_logo[j])
			{
				m_logo[j].enabled = false;
			}
		}
		if (m_squaddata == null || m_movingbackground1 == null)
		{
			return;
		}
		// Every per-slot array is read at index k in parallel. The loop stops if any of them is
		// too short, and skips only the slot when one of its entries is null.
		for (int k = 0; k < m_squaddata.Count; k++)
		{
			if (k >= m_movingbackground.Length || k >= m_movingbackground1.Length)
			{
				D.Error("i >= m_movingbackground.Length || i >= m_movingbackground1.Length");
				break;
			}
			Unit unit = m_squaddata[k];
			UITexture bg = m_movingbackground[k];
			UITexture bg1 = m_movingbackground1[k];
			if (null == bg || null == bg1)
			{
				D.Error("null == bg || null == bg1");
				continue;
			}
			if (k >= m_bgpath.Length || k >= m_bgpath2.Length)
			{
				D.Error("i >= m_bgpath.Length || i >= m_bgpath2.Length");
				break;
			}
			string bgPath = m_bgpath[k];
			string bgPath2 = m_bgpath2[k];
			if (bgPath == null || bgPath2 == null)
			{
				D.Error("null == bgPath || null == bgPath2");
				continue;
			}
			if (k >= m_frame.Length || k >= m_logo.Length)
			{
				D.Error("i >= m_frame.Length || i >= m_logo.Length");
				break;
			}
			UITexture frame = m_frame[k];
			UITexture logo = m_logo[k];
			// An empty slot keeps a gray frame and hides both moving backgrounds.
			if (unit == null)
			{
				frame.color = F_GRAY;
				LoadTexture(bg, bgPath);
				bg.gameObject.SetActive(false);
				bg1.gameObject.SetActive(false);
				continue;
			}
			bg.gameObject.SetActive(true);
			bg1.gameObject.SetActive(true);
			LoadTexture(bg, bgPath2);
			if (null == frame || null == logo)
			{
				D.Error("null == frame || null == logo");
				continue;
			}
			// An element not listed here leaves the frame and background tints unchanged for this
			// card.
			switch (unit.getMetaUnit().UnitElement)
			{
			case MUnit.enumUnitElement.eBLUE:
				frame.color = F_BLUE;
				bg.color = BG_BLUE;
				LoadTexture(logo, "icon_blue", true);
				bg.color = BK_BLUE;
				bg1.color = BK_BLUE;
				break;
			case MUnit.enumUnitElement.eGREEN:
				frame.color = F_GREEN;
				bg.color = BG_GREEN;
				LoadTexture(logo, "icon_green", true);
				bg.color = BK_GREEN;
				bg1.color = BK_GREEN;
				break;
			case MUnit.enumUnitElement.ePURPLE:
				frame.color = F_PURPLE;
				bg.color = BG_PURPLE;
				LoadTexture(logo, "icon_purple", true);
				bg.color = BK_PURPLE;
				bg1.color = BK_PURPLE;
				break;
			case MUnit.enumUnitElement.eRED:
				frame.color = F_RED;
				bg.color = BG_RED;
				LoadTexture(logo, "icon_red", true);
				bg.color = BK_RED;
				bg1.color = BK_RED;
				break;
			case MUnit.enumUnitElement.eYELLOW:
				frame.color = F_YELLOW;
				bg.color = BG_YELLOW;
				LoadTexture(logo, "icon_yellow", true);
				bg.color = BK_YELLOW;
				bg1.color = BK_YELLOW;
				break;
			}
			if (m_dispparent != null && k < m_dispparent.Length)
			{
				LoadPrefab(m_dispparent[k], unit);
			}
		}
	}

	private void SetColliders(bool value)
	{
		for (int i = 0; i < 5; i++)
		{
			m_box[i].enabled = value;
		}
	}

	private void OnDragPressed(params object[] data)
	{
		// data[0] is the drag delta, and only its y part moves the panel.
		float deltaY = ((Vector2)data[0]).y;
		Vector3 localPosition = base.transform.localPosition;
		Vector3 localPosition2 = base.transform.localPosition;
		localPosition.y += deltaY;
		// Dragging past the top clamps the panel there; Slide with identical endpoints takes zero
		// time and just snaps, which also flips m_Image.
		if (localPosition.y >= topPosition.y)
		{
			if (!m_up)
			{
				SetColliders(false);
				m_up = true;
				this.StartTask(Slide(topPosition, topPosition));
			}
			return;
		}
		// Dragging below the lowered position clamps it in the same way and makes the cards
		// clickable.
		if (localPosition.y <= topPosition.y - m_limit)
		{
			if (m_up)
			{
				SetColliders(true);
				m_up = false;
				this.StartTask(Slide(topPosition + new Vector3(0f, 0f - m_limit, 0f), topPosition + new Vector3(0f, 0f - m_limit, 0f)));
			}
			return;
		}
		isMoving = true;
		base.transform.localPosition = localPosition;
		if (m_Deltas.Count >= 5)
		{
			m_Deltas.Dequeue();
		}
		m_Deltas.Enqueue(deltaY);
	}

	/// <summary>
	/// The summed recent deltas pick the target. For example, with m_limit 200 and a net drag of
	/// 0.5, the panel resting 60 below the top is above the halfway point (100 below) and returns
	/// up. The deltas are cleared even when no drag movement took place.
	/// </summary>
	private void OnDragEnded(params object[] data)
	{
		if (isMoving)
		{
			float totalDelta = 0f;
			foreach (float delta in m_Deltas)
			{
				totalDelta += delta;
			}
			if (totalDelta > m_threshold)
			{
				dragUp = true;
			}
			else if (totalDelta < 0f - m_threshold)
			{
				dragUp = false;
			}
			else
			{
				dragUp = base.transform.localPosition.y > topPosition.y - m_limit / 2f;
			}
			m_up = dragUp;
			SetColliders(!dragUp);
			Vector3 target = ((!dragUp) ? (topPosition + new Vector3(0f, 0f - m_limit, 0f)) : topPosition);
			StartCoroutine(Slide(base.transform.localPosition, target, Mathf.Abs(totalDelta) > m_largeMovementThreshold));
		}
		m_Deltas.Clear();
	}

	/// <summary>
	/// Toggles between raised and lowered.
	/// </summary>
	private void MoveSlider()
	{
		MoveSlider(!m_up);
	}

	/// <summary>
	/// Ignored while a slide is running or a drag is moving the panel.
	/// </summary>
	public void MoveSlider(bool bMoveUp)
	{
		if (m_reached && !isMoving)
		{
			isMoving = true;
			Vector3 localPosition = base.transform.localPosition;
			Vector3 endpos;
			if (bMoveUp)
			{
				endpos = topPosition;
				SetColliders(false);
				m_up = true;
			}
			else
			{
				endpos = topPosition + new Vector3(0f, 0f - m_limit, 0f);
				SetColliders(true);
				m_up = false;
			}
			this.StartTask(Slide(localPosition, endpos));
		}
	}

	private void RegisterHandler()
	{
		EvbeDor.Service.Get<HUDService>().InitSquadHandler(this);
	}

	public void SetCamDepth(int depth)
	{
		m_camera.depth = depth;
	}

	public bool IsSquadFrameMoving
	{
		get
		{
			return isMoving;
		}
	}

	public void EnableMoveButton(bool bEnable)
	{
		m_Image.gameObject.SetActive(bEnable);
	}

	public void EnableSquadFrame(bool bEnable)
	{
		m_root.SetActive(bEnable);
	}

	/// <summary>
	/// Also turns the move button's own collider on or off, so the panel cannot be toggled either.
	/// </summary>
	public void EnableSquadFrameClick(bool bEnable)
	{
		SetColliders(bEnable);
		BoxCollider boxCollider = m_Image.GetComponent<BoxCollider>();
		if ((bool)boxCollider)
		{
			boxCollider.enabled = bEnable;
		}
	}
}
