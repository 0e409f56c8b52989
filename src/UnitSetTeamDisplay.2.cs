/*
 * Shows the player's active formation as five slots, tinting each frame, background and moving
 * background by the unit's element and loading each unit's model asynchronously under its slot
 * parent. The panel also slides vertically between topPosition and a point m_limit below it. Drag
 * events, MoveSlider, or a snap on disable drive that movement. m_up records which end the panel
 * is at or heading to, and each end change sets the slot colliders to the opposite of m_up.
 * m_loadVersion is bumped whenever the shown models are destroyed, so model loads started earlier
 * stop before instantiating.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;

public class UnitSetTeamDisplay : MonoBehaviour
{
	/// <summary>
	/// Each element has three tints built fresh on every read: BK_ values go to both moving
	/// backgrounds, F_ values to the frame and BG_ values to the background, as assigned in
	/// UpdateTeamSquad.
	/// </summary>
	private Color		BK_RED
	{
		get
		{
			return new Color(123.0f / 255.0f, 0, 0);
		}
	}

	private Color		F_RED
	{
		get
		{
			return new Color(0.88235f, 0.0f / 255.0f, 0.0f / 255.0f);
		}
	}

	private Color		BG_RED
	{
		get
		{
			return new Color(0.4314f, 0.1765f, 0.1765f);
		}
	}

	private Color		BK_PURPLE
	{
		get
		{
			return new Color(137.0f / 255.0f, 45.0f / 255.0f, 0);
		}
	}

	private Color		F_PURPLE
	{
		get
		{
			return new Color(0.5098f, 0.0f / 255.0f, 255 / 255.0f);
		}
	}

	private Color		BG_PURPLE
	{
		get
		{
			return new Color(0.3137f, 0.1765f, 0.4314f);
		}
	}

	private Color		BK_YELLOW
	{
		get
		{
			return new Color(255.0f / 255.0f, 215.0f / 255.0f, 0);
		}
	}

	private Color		F_YELLOW
	{
		get
		{
			return new Color(255.0f / 255.0f, 0.8235f, 0.0f / 255.0f);
		}
	}

	private Color		BG_YELLOW
	{
		get
		{
			return new Color(0.39216f, 0.29412f, 0.01961f);
		}
	}

	private Color		BK_BLUE
	{
		get
		{
			return new Color(38.0f / 255.0f, 64.0f / 255.0f, 255 / 255.0f);
		}
	}

	private Color		F_BLUE
	{
		get
		{
			return new Color(0.0f / 255.0f, 0.2196f, 0.8196f);
		}
	}

	private Color		BG_BLUE
	{
		get
		{
			return new Color(0.086f, 0.134f, 0.486f);
		}
	}

	private Color		BK_GREEN
	{
		get
		{
			return new Color(79.0f / 255.0f, 211.0f / 255.0f, 79.0f / 255.0f);
		}
	}

	private Color		F_GREEN
	{
		get
		{
			return new Color(0.098039f, 0.784313f, 0.588235f);
		}
	}

	private Color		BG_GREEN
	{
		
		get
		{
			return new Color(0.15686f, 0.29412f, 0.2549f);
		}
	}

	private Color		BK_GRAY
	{
		get
		{
			return new Color(255.0f / 255.0f, 255 / 255.0f, 255 / 255.0f);
		}
	}

	/// <summary>
	/// F_GRAY is applied to every background at the start of UpdateTeamSquad and to the frame of an
	/// empty slot.
	/// </summary>
	private Color		F_GRAY
	{
		get
		{
			return new Color(0.5f, 0.5f, 0.5f);
		}
	}

	private Color		BG_GRAY
	{
		get
		{
			return new Color(0.5f, 0.5f, 0.5f);
		}
	}

#region UI ELEMENT VARIABLES
		
		/// <summary>
		/// UpdateTeamSquad and SetColliders index m_logo, m_background and m_box up to 4, and the
		/// other slot arrays up to the formation's count, so each needs an entry per slot.
		/// </summary>
		[SerializeField]
		UITexture[]		m_frame;
		[SerializeField]
		UITexture[]		m_background;
		[SerializeField]
		UITexture[]		m_logo;
		[SerializeField]
		UITexture[]		m_movingbackground;
		[SerializeField]
		UITexture[]		m_movingbackground1;
		[SerializeField]
		Transform[]		m_dispparent;
		[SerializeField]
		BoxCollider[]	m_box;
		[SerializeField]
		GameObject[]	m_slots;
		/// <summary>
		/// m_bgpath2 names the background texture for an occupied slot and m_bgpath the one for an
		/// empty slot, both relative to Textures/UnitUIFrame/.
		/// </summary>
		[SerializeField] 
		string[] m_bgpath2;
		[SerializeField]
		string[] m_bgpath;

		/// <summary>
		/// m_limit is the vertical distance between the up and down positions; m_timeToReach is the
		/// slide duration for a full m_limit of travel, scaled down in Slide for shorter moves.
		/// </summary>
		[SerializeField]
		float			m_limit;
		[SerializeField]
		float 			m_timeToReach;
		/// <summary>
		/// snap sets this transform's y scale to 1 when up and -1 when down, and
		/// EnableSquadFrameClick toggles its collider.
		/// </summary>
		[SerializeField]
		Transform 		m_Image;

		[SerializeField]
		private Camera	m_camera;

		/// <summary>
		/// When set, OnEnable restores the collider state that matches m_up.
		/// </summary>
		[SerializeField]
		bool			m_movable;

#endregion

#region GAME ELEMENT VARIABLES

		public List<Unit>					TestData = new List<Unit>();

		/// <summary>
		/// False while Slide runs and set back by snap; MoveSlider refuses to start while it is
		/// false.
		/// </summary>
		private bool						m_reached = true;

		public List<Unit>					m_squaddata = new List<Unit>();

		/// <summary>
		/// True when the panel is at, or sliding toward, topPosition.
		/// </summary>
		private bool						m_up = true;

		private List<GameObject>			m_unitdisplay = new List<GameObject> { };

		/// <summary>
		/// Generation counter read by _LoadPrefab before and after any asset download.
		/// </summary>
		private int							m_loadVersion;

		// SLIDER
		private IEnumerator Slide(Vector3 startpos, Vector3 endpos, bool snapToEnd = false)
		{
			// Duration scales with distance. With m_limit 100 and m_timeToReach 0.4, a 50-unit
			// move takes 0.2 s, while one of 25 units or less (0.1 s or under) snaps at once.
			// Vector3.Slerp clamps t at 1, and the final position is always set by snap.
			float startTime = Time.time;
			float timeElapsed = 0.0f;
			m_reached = false;

			// determine how fast to move depending on the amount to travel

			float timeToReach = Mathf.Abs (endpos.y - startpos.y) / m_limit * m_timeToReach;

			if( snapToEnd || timeToReach <= m_timeToReach/4 )
			{
				snap(endpos);
				yield break;
			}

			while (timeElapsed < timeToReach)
			{
				timeElapsed = (Time.time - startTime);

				// Slerp position
				transform.localPosition = Vector3.Slerp(startpos, endpos, timeElapsed/timeToReach );

				yield return new WaitForEndOfFrame();
			}

			snap(endpos);
		}

		/// <summary>
		/// Final step of every slide: orients m_Image from m_up, places the panel, sets m_reached
		/// and clears isMoving so new moves are accepted.
		/// </summary>
		void snap(Vector3 endpos)
		{
			Vector3 scale = m_Image.localScale;
			if(m_up)
				scale.y = 1;
			else
				scale.y = -1;
			m_Image.localScale = scale;

			transform.localPosition = endpos;
			m_reached = true;
			isMoving = false;
		}


		private void Awake()
		{
			// Offsets by half the difference between the root screen height and the designed
			// height, and that spot becomes topPosition, from which every slide target is
			// measured.
			transform.localPosition += new Vector3(0, (EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * 0.5f, 0);
			topPosition = transform.localPosition;
			RegisterHandler ();

		}


		/// <summary>
		/// Subscriptions here are removed one-for-one in OnDisable, so a handler added to one must
		/// be added to the other.
		/// </summary>
		private void OnEnable()
		{

			UnitSquadFrameDrag.OnDragPressed += OnDragPressed;
			UnitSquadFrameDrag.OnDragEnded += OnDragEnded;
			SquadSetup.OnSquadPageClosed += OnSquadEdited; 
			SquadEditHandler.SQUAD_EDIT_CLOSE += OnSquadEdited;
			SquadControlLayer.ON_CLOSE += OnSquadEdited;
			DialMenuListControl.ON_SQUAD_EDITED += OnSquadEdited;
			HiroPrompt.ON_CLOSE += OnSquadEdited;
			UpdateTeamSquad();

			if(m_movable)
				SetColliders(!m_up);
		}

		/// <summary>
		/// Destroys the shown models and bumps m_loadVersion so pending loads abandon; a slide or
		/// drag still under way is finished at once by snapping to the end m_up names.
		/// </summary>
		private void OnDisable()
		{
			UnitSquadFrameDrag.OnDragPressed -= OnDragPressed;
			UnitSquadFrameDrag.OnDragEnded -= OnDragEnded;
			SquadSetup.OnSquadPageClosed -= OnSquadEdited; 
			SquadEditHandler.SQUAD_EDIT_CLOSE -= OnSquadEdited;
			SquadControlLayer.ON_CLOSE -= OnSquadEdited;
			DialMenuListControl.ON_SQUAD_EDITED -= OnSquadEdited;
			HiroPrompt.ON_CLOSE -= OnSquadEdited;

			foreach(GameObject g in m_unitdisplay)
				Destroy(g);

			m_unitdisplay.Clear();
			m_loadVersion++;
			if(!m_reached || isMoving)
				snap(m_up ? topPosition : topPosition + new Vector3(0, -m_limit, 0));
			m_reached = true;
		}

		/// <summary>
		/// Shared handler for every squad-change event: discards models, invalidates pending loads,
		/// then rebuilds.
		/// </summary>
		private void OnSquadEdited(params object[] param)
		{
			foreach(GameObject g in m_unitdisplay)
				Destroy(g);
			
			m_unitdisplay.Clear();
			m_loadVersion++;
			UpdateTeamSquad();
		}

		private void Test()
		{
			for(uint i = 0; i < 5; i++)
			{
				TestData.Add (new Unit { ID = i, unit_id = 200 + i, is_locked = true });
			}
		}

		  

		/// <summary>
		/// Looks under Textures/UnitUIFrame/; if nothing loads it falls back to icon_blue under
		/// Textures/UnitFull/. pixPerfect resizes the widget to the texture, which the element
		/// logos use.
		/// </summary>
		private void LoadTexture(UITexture tex, string pathname, bool pixPerfect = false)
		{
			tex.enabled = true;
			string path = "Textures/UnitUIFrame/" + pathname;
			Texture texture = Resources.Load<Texture>(path);

			if( tex != null )
			{
				if( texture == null )
				{
					D.Warn("you have try to load unvalid unit object!!! system force it to load unit object 1");
					pathname = "icon_blue";
					path = "Textures/UnitFull/" + pathname;
					texture = Resources.Load<Texture>(path);
				}

				tex.SetTexture(texture);
				if(pixPerfect)
					tex.MakePixelPerfect();
			}
		}

		private void LoadPrefab(Transform parent, Unit unit)
		{
			if(m_dispparent == null)
			{
				D.Error("Parent not found");
				return;
			}

			this.StartTask(_LoadPrefab(parent, unit));
		}

		private IEnumerator _LoadPrefab(Transform parent, Unit unit)
		{
			// The version is captured before any wait. If the prefab is not yet available the
			// asset service's load is awaited, and a rebuild or disable in the meantime makes the
			// load stop here instead of attaching a model to a slot.
			int version = m_loadVersion;
			GameObject prefab = unit.GetFullUnitPrefab();
			// Run as a task in case we need to download assets
			if( prefab == null )
			{
				var assetservice = Service.Get<UnitAssetService>();
				yield return this.StartTask(assetservice.loadSingleUnitFlow(
					unit.unit_id,
					UnitBundleLoader.UNIT_ASSET_TYPE.NB, false, false)).UntilDone;
			}
			if(version != m_loadVersion)
				yield break;
			prefab = unit.GetFullUnitPrefab();

			if(prefab == null)
			{
				D.Error("Animation cannot be found");
			}
			else
			{
				// The model is only added to m_unitdisplay once it has loaded. A rebuild that runs
				// while a load is still pending drops that model.
				GameObject unit_object = Instantiate(prefab, prefab.transform.position, prefab.transform.rotation) as GameObject;
				unit_object.SetActive(true);
				unit_object.transform.parent = parent;

				// Setting parent keeps the instance's world position, so without an anchor point
				// it stays where the prefab was placed; an anchor point overrides local scale and
				// position inside the slot parent.
				PrefabAnchorPoint anchorpoint = unit_object.GetComponent<PrefabAnchorPoint>();
				if(anchorpoint != null) {
					unit_object.transform.localScale = new Vector3(anchorpoint.scaleX, anchorpoint.scaleY, 1);
					unit_object.transform.localPosition = new Vector3(anchorpoint.x, anchorpoint.y, 0);
				}

				m_unitdisplay.Add(unit_object);
			}
		}

		public void SetActiveSlots(bool value)
		{
			foreach(GameObject g in m_slots)
				g.SetActive(value);
		}

		/// <summary>
		/// Resets the five logos and backgrounds, then walks the active formation. A null entry
		/// marks an empty slot: gray frame, empty-slot background, moving backgrounds hidden. A
		/// unit gets its element's tints and logo and starts its model load. An element outside the
		/// five cases leaves the frame and moving-background colours as they were, with the logo
		/// hidden.
		/// </summary>
		public void UpdateTeamSquad()
		{
			GamePlayer player = GameUtility.GetGamePlayer();
			m_squaddata = player.GetActiveFormation(player.curr_formation_id);

			for(int i=0; i<5; ++i)
			{
				m_logo[i].enabled = false;
				m_background[i].color = F_GRAY;
			}

			// Try and get  the current equipped formation
			for(int i = 0; i < m_squaddata.Count; ++i)
			{
				Unit u = m_squaddata[i];

				if( u == null )
				{
					m_frame[i].color = F_GRAY;
					LoadTexture(m_background[i], m_bgpath[i]);
					m_movingbackground[i].gameObject.SetActive(false);
					m_movingbackground1[i].gameObject.SetActive(false);
				}
				else
				{
					m_movingbackground[i].gameObject.SetActive(true);
					m_movingbackground1[i].gameObject.SetActive(true);
					LoadTexture(m_background[i], m_bgpath2[i]);
					switch(u.getMetaUnit().UnitElement)
					{
					case MUnit.enumUnitElement.eBLUE:
						m_frame[i].color = F_BLUE;
						m_background[i].color = BG_BLUE;
						LoadTexture(m_logo[i], "icon_blue", true);
						m_movingbackground[i].color = BK_BLUE;
						m_movingbackground1[i].color = BK_BLUE;
						break;
					case MUnit.enumUnitElement.eGREEN:
						m_frame[i].color = F_GREEN;
						m_background[i].color = BG_GREEN;
						LoadTexture(m_logo[i], "icon_green", true);
						m_movingbackground[i].color = BK_GREEN;
						m_movingbackground1[i].color = BK_GREEN;
						break;
					case MUnit.enumUnitElement.ePURPLE:
						m_frame[i].color = F_PURPLE;
						m_background[i].color = BG_PURPLE;
						LoadTexture(m_logo[i], "icon_purple", true);
						m_movingbackground[i].color = BK_PURPLE;
						m_movingbackground1[i].color = BK_PURPLE;
						break;
					case MUnit.enumUnitElement.eRED:
						m_frame[i].color = F_RED;
						m_background[i].color = BG_RED;
						LoadTexture(m_logo[i], "icon_red", true);
						m_movingbackground[i].color = BK_RED;
						m_movingbackground1[i].color = BK_RED;
						break;
					case MUnit.enumUnitElement.eYELLOW:
						m_frame[i].color = F_YELLOW;
						m_background[i].color = BG_YELLOW;
						LoadTexture(m_logo[i], "icon_yellow", true);
						m_movingbackground[i].color = BK_YELLOW;
						m_movingbackground1[i].color = BK_YELLOW;
						break;
					}

					LoadPrefab(m_dispparent[i], m_squaddata[i]);
				}
			}
		}

		/// <summary>
		/// Touches exactly indices 0 to 4 of m_box.
		/// </summary>
		void SetColliders(bool value)
		{
			for(int i = 0; i < 5; ++i)
			{
				m_box[i].enabled = value;
			}
		}

#endregion
#region MOUSE & TOUCH HANDLER
		/// <summary>
		/// increase the used length
		/// number of samples to take into account when finding average velocity
		/// </summary>					
		 
		Queue<float>			m_Deltas = new Queue<float>(5);
		/// <summary>
		/// Summed recent drag deltas above +m_threshold choose up, below -m_threshold choose down,
		/// and anything between is decided by position; a sum larger in magnitude than
		/// m_largeMovementThreshold makes the slide snap.
		/// </summary>
		float 					m_threshold = 1.0f;
		float					m_largeMovementThreshold = 50.0f;

		Vector3						topPosition;
		/// <summary>
		/// True during a drag between the ends or a MoveSlider slide; snap clears it.
		/// </summary>
		bool 						isMoving;

		bool 						dragUp;

		void OnDragPressed(params object[] data)
		{
			// data[0] is a Vector2 drag delta of which only y is used. Moves that would pass an
			// end are dropped, except the first, which flips m_up and colliders and snaps to that
			// end. Between the ends the panel follows the drag.
			float delta = ((Vector2)data[0]).y;
			Vector3 currPosition = transform.localPosition;

			currPosition.y += delta;

			if(currPosition.y >= topPosition.y)
			{
				if(!m_up)
				{
					SetColliders(false);
					m_up = true;

					// Start and end are the same point, so the zero travel makes Slide snap at
					// once, which also flips m_Image.
					this.StartTask(Slide(topPosition, topPosition, false));						
				}
			}
			else if(currPosition.y <= topPosition.y - m_limit)
			{	
				if(m_up)
				{
					SetColliders(true);
					m_up = false;
					this.StartTask(Slide(topPosition + new Vector3(0, -m_limit, 0), topPosition + new Vector3(0, -m_limit, 0), false));		
				}
			}			
			else
			{
				isMoving = true;
				transform.localPosition = currPosition;
				// Holds at most five samples: once five are held the oldest is dropped, and every
				// delta is then enqueued.
				if(m_Deltas.Count >= 5)
					m_Deltas.Dequeue();
					m_Deltas.Enqueue(delta);
			}
		}

		void OnDragEnded(params object[] data)
		{
			// Only a drag that moved the panel is settled, but the samples are cleared either way.
			if( isMoving )
			{
				float combinedDelta = 0.0f;
				foreach (float velocity in m_Deltas)
					combinedDelta += velocity;

				// With m_limit 100, deltas summing to +3 choose up. A sum of 0.5 falls back to
				// position, so a panel 40 below topPosition goes up and one 60 below goes down. A
				// sum of -80 exceeds 50 in magnitude, so the panel snaps down.
				if (combinedDelta > m_threshold) 
					dragUp = true;
				else if (combinedDelta < -m_threshold)
					dragUp = false;
				else
					dragUp = transform.localPosition.y > topPosition.y - m_limit/2.0f;

				m_up = dragUp;
				SetColliders (!dragUp);

				Vector3 endpos = dragUp ? topPosition : topPosition + new Vector3 (0, -m_limit, 0);
				this.StartTask (Slide (transform.localPosition, endpos, (Mathf.Abs (combinedDelta) > m_largeMovementThreshold)));
			}

			m_Deltas.Clear ();
		}

		/// <summary>
		/// Toggles to the end opposite the current one.
		/// </summary>
		void MoveSlider()
		{
			MoveSlider(!m_up);
		}

		public void MoveSlider(bool bMoveUp)
		{
			// Ignored while a slide or drag is under way. m_up and the colliders change before the
			// slide starts, so OnDisable can snap to the right end.
			if(!m_reached || isMoving)
				return;

			isMoving = true;

			Vector3 startpos = transform.localPosition;
			Vector3 endpos;

			if(bMoveUp)
			{
				endpos = topPosition;
				SetColliders(false);
				m_up = true;
			}
			else
			{
				endpos = topPosition + new Vector3(0, -m_limit, 0);
				SetColliders(true);
				m_up = false;
			}

			this.StartTask(Slide(startpos, endpos));
		}

		public bool IsSquadFrameMoving
		{
			get
			{
				return isMoving;
			}
		}

#endregion

		public void EnableMoveButton( bool bEnable )
		{
			m_Image.gameObject.SetActive( bEnable );
		}

		public void EnableSquadFrame(bool bEnable)
		{
			m_root.SetActive(bEnable);
		}

		[SerializeField]
		GameObject m_root;

	//HANDLER----------------------------------------

		private void RegisterHandler()
		{
			// Hands this instance to HUDService.
			HUDService hud_service = EvbeDor.Service.Get<HUDService> ();
			hud_service.InitSquadHandler (this);
		}

		/// <summary>
		/// Sets the slot colliders and, if m_Image has one, its collider to the same state.
		/// </summary>
		public void EnableSquadFrameClick(bool bEnable)
		{
			SetColliders (bEnable);
			BoxCollider c = m_Image.GetComponent<BoxCollider> ();
			if (c != null) 
			{
				c.enabled = bEnable;
			}
		}	

		public void SetCamDepth(int depth)
		{
			m_camera.depth = depth;
		}
}
