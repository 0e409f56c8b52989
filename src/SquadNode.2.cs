/*
 * Builds a squad preview screen. Slot one shows the player's leader as a full instantiated prefab
 * with tinted backgrounds. Slots two to five show thumbnails with level text, and a second big
 * frame shows a social ally's leader card. The synchronous setters start prefab loads without
 * waiting. The *Flow variants are coroutines that wait for the asset service before setting frames
 * and colours. The spawned prefabs are held in m_currentLeader and m_allyUnit, and are destroyed
 * before each reload and when the component is disabled.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using EvbeDor;
using UnityExtensions;
using GameHelper;

public class SquadNode : MonoBehaviour
{
	/// <summary>
	/// Slot roots chosen by list position 0 to 4 in SetUnitData and SetUnitDataFlow. Their children
	/// are found by name: LvlLabel, LeaderSkill, LeaderDescription, ActiveSkill, ActiveDescription
	/// and Background on slot one; Portrait, Frame and Label on the others.
	/// </summary>
	[SerializeField] private GameObject	m_unit1;
	[SerializeField] private GameObject	m_unit2;
	[SerializeField] private GameObject	m_unit3;
	[SerializeField] private GameObject	m_unit4;
	[SerializeField] private GameObject	m_unit5;
	/// <summary>
	/// The ally root only supplies the LvlLabel child. The ally and leader slot objects are only
	/// moved by ReStylePosition.
	/// </summary>
	[SerializeField] private GameObject	m_unit_ally;
	[SerializeField] private GameObject m_ally_slot;
	[SerializeField] private GameObject m_leader_slot;
	/// <summary>
	/// Bound as the _Mask texture of each material that SetPortrait creates.
	/// </summary>
	[SerializeField] private Texture	m_mask;
	[SerializeField] private UITexture	m_leadertab;
	[SerializeField] private UITexture	m_activetab;
	[SerializeField] private UITexture	m_background;
	[SerializeField] private UITexture	m_backgroundally;
	[SerializeField] private UITexture	m_backgroundSmoke1;
	[SerializeField] private UITexture	m_backgroundSmoke2;
	[SerializeField] private UITexture	m_backgroundSmokeAlly1;
	[SerializeField] private UITexture	m_backgroundSmokeAlly2;
	/// <summary>
	/// Both arrays are indexed 0 for the player's leader and 1 for the ally, so each needs at least
	/// two entries or the ally setters throw IndexOutOfRangeException.
	/// </summary>
	[SerializeField] private UITexture[] m_bigframes;
	[SerializeField] private Transform[] m_bigframenodes;	// holder to attach the actual data[1]
	[SerializeField] private UILabel m_lcl_leader;
	[SerializeField] private UILabel m_lcl_ally;
	[SerializeField] private UILabel m_lcl_level_unit1;
	[SerializeField] private UILabel m_lcl_level_unit2;
	[SerializeField] private UILabel m_lcl_level_unit3;
	[SerializeField] private UILabel m_lcl_level_unit4;
	[SerializeField] private UILabel m_lcl_level_unit5;
	[SerializeField] private UILabel m_lcl_level_ally;
	/// <summary>
	/// Prefab instances owned by this component; they are parented under the big frame nodes and
	/// destroyed here rather than by the caller.
	/// </summary>
	private GameObject m_currentLeader;
	private GameObject m_allyUnit;
	/// <summary>
	/// Looked up by name through Shader.Find in SetPortrait, so the shader must be included in the
	/// build for the lookup to succeed.
	/// </summary>
	private readonly string CUSTOM_SHADER = "Unlit - Transparent Colored with Masking";

	/// <summary>
	/// Each palette property builds a new Color struct on every read, so callers can change the
	/// returned value without affecting later reads.
	/// </summary>
	private static Color F_RED
	{
		get
		{
			return new Color(0.88235f,0.0f,0.0f);
		}
	}
	
	private static Color F_PURPLE
	{
		get
		{
			return new Color(0.50980f,0.0f,1.0f);
		}
	}

	private static Color F_YELLOW
	{
		get
		{
			return new Color(1.0f,0.8235f,0.0f);
		}
	}
	private static Color F_BLUE
	{
		get
		{
			return new Color(0.0f,0.1765f,0.902f);
		}
	}
	private static Color F_GREEN
	{
		get
		{
			return new Color(0.098039f,0.784313f,0.588235f);
		}
	}

	private static Color F_GRAY
	{
		get
		{
			return new Color(0.5f,0.5f,0.5f);
		}
	}

	/// <summary>
	/// Only the slot two to five level captions get the plain key here; slot one and the ally get
	/// level text with the number appended when data is set.
	/// </summary>
	void Awake()
	{
		m_lcl_leader.SetLocalizedText("QUEST_PB_SQUAD_LEADER");
		m_lcl_ally.SetLocalizedText("QUEST_PB_SQUAD_ALLY");
		m_lcl_level_unit2.SetLocalizedText("QUEST_PB_SQUAD_LEVEL");	// since the rest are the same.
		m_lcl_level_unit3.SetLocalizedText("QUEST_PB_SQUAD_LEVEL");
		m_lcl_level_unit4.SetLocalizedText("QUEST_PB_SQUAD_LEVEL");
		m_lcl_level_unit5.SetLocalizedText("QUEST_PB_SQUAD_LEVEL");
	}

	void OnEnable()
	{
	}

	/// <summary>
	/// Unity's bool conversion is false for destroyed objects, so these checks also pass over
	/// prefabs that were already destroyed elsewhere. Clearing both instances here means
	/// re-enabling and setting data again does not stack copies.
	/// </summary>
	void OnDisable()
	{
		if (m_currentLeader)
		{
			Destroy(m_currentLeader);
		}

		if (m_allyUnit)
		{
			Destroy(m_allyUnit);
		}
	}


	/// <summary>
	/// Gets the unit's prefab. If it is missing and the asset service reports it unloaded, it waits
	/// for a single-unit load and asks again. Note that the loaded check uses the meta unit ID
	/// while the load uses unit_id. If the prefab is missing but the service already reports it
	/// loaded, no load runs and the second lookup fails with an error log.
	/// </summary>
	private IEnumerator _LoadPrefab(Transform node, Unit unit, bool isLeader =	true)
	{
		GameObject prefab = unit.GetFullUnitPrefab();

		if(prefab == null)
		{
			UnitAssetService assetservice = Service.Get<UnitAssetService>();
			if(!assetservice.isUnitLoaded(unit.getMetaUnit().ID,UnitBundleLoader.UNIT_ASSET_TYPE.PREFAB))
			{
				yield return CoroutineExtensions.StartTask(this, assetservice.loadSingleUnitFlow(unit.unit_id,UnitBundleLoader.UNIT_ASSET_TYPE.NB,false,false)).UntilDone;
			}
		}

		// A second lookup is needed because the first result is stale after a load. It is also
		// repeated when no load took place.
		prefab = unit.GetFullUnitPrefab();

		if(prefab == null)
		{
			D.Error("Animation cannot be found ID: " + unit.unit_id);
		}
		else
		{
			// The clone spawns at the prefab's own world pose. Assigning the parent afterwards
			// keeps that world pose, so without an anchor point the local offset depends on where
			// the node sits.
			GameObject unit_object = (GameObject)Instantiate(prefab,prefab.transform.position,prefab.transform.rotation);
			unit_object.SetActive(true);
			unit_object.transform.parent = node;
			PrefabAnchorPoint anchorpoint = unit_object.GetComponent<PrefabAnchorPoint>();
			// A PrefabAnchorPoint overrides the local placement. For example, scaleX 2, scaleY 2,
			// x 10, y -40 gives local scale (2,2,1) and local position (10,-40,0) under the node.
			if(anchorpoint != null)
			{
				unit_object.transform.localScale = new Vector3(anchorpoint.scaleX,anchorpoint.scaleY,1);
				unit_object.transform.localPosition = new Vector3(anchorpoint.x, anchorpoint.y,0);
			}
			// A new leader destroys the previous one first. The ally reference is simply
			// overwritten, so the ally setters destroy the old ally before they start a load.
			if(isLeader)
			{
				if(m_currentLeader)
				{
					Destroy(m_currentLeader);
				}
				m_currentLeader = unit_object;
			}
			else
			{
				m_allyUnit = unit_object;
			}
		}
		yield return null;
	}

	/// <summary>
	/// Fire-and-forget wrapper that returns before the prefab exists. Its default flag is false,
	/// unlike the coroutine's, and both callers here pass the flag explicitly.
	/// </summary>
	private void LoadPrefab(Transform node, Unit unit, bool isLeader = false)
	{
		if(node == null)
		{
			D.Error("Parent not found");
			return;
		}

		CoroutineExtensions.StartTask(this, _LoadPrefab(node, unit, isLeader));
	}

	// call this when the portrait needs to be associated with a mask.

	private void SetPortrait(UITexture ui_tex,Texture loaded_tex)
	{
		// A new Material is created on each call and assigned to the texture, combining the given
		// image as _MainTex with the shared mask.
		Shader shader = Shader.Find(CUSTOM_SHADER);
		Material mat = new Material(shader);
		
		mat.SetTexture("_MainTex", loaded_tex);
		mat.SetTexture("_Mask", m_mask);
		ui_tex.material = mat;
	}

	private void SetSmallFrame(UITexture frame,Texture tex)
	{
		// Re-enables the frame, since the empty-slot branches of SetUnitData disable it.
		frame.enabled = true;
		frame.SetTexture(tex);
	}

	// updates the preview of your ally
	public void SetAllyData(SocialPlayer data)
	{
		// safety code to remove the previous ally
		if(m_allyUnit)
		{
			Destroy(m_allyUnit);
		}
		// data must be non-null, because leaderCard is read before any check. With no leader card
		// nothing is changed, so the previous frame and colour stay visible.
		if(data.leaderCard != null)
		{
			// The load starts asynchronously, so the frame texture, tint and level below are
			// applied before the ally prefab appears.
			LoadPrefab(m_bigframenodes[1],data.leaderCard,false);
			m_bigframes[1].mainTexture = data.leaderCard.getMetaUnit().GetBigFrameTexture();

			// An element outside these five cases leaves the previous ally background colour.
			// Unlike SetAllyDataFlow, this path does not tint the ally smoke layers.
			switch(data.leaderCard.getMetaUnit().UnitElement)
			{
			case MUnit.enumUnitElement.eBLUE:
				m_backgroundally.color = F_BLUE;
				break;
			case MUnit.enumUnitElement.eGREEN:
				m_backgroundally.color = F_GREEN;
				break;
			case MUnit.enumUnitElement.ePURPLE:
				m_backgroundally.color = F_PURPLE;
				break;
			case MUnit.enumUnitElement.eRED:
				m_backgroundally.color = F_RED;
				break;
			case MUnit.enumUnitElement.eYELLOW:
				m_backgroundally.color = F_YELLOW;
				break;
			}

			// transform.Find must locate a child named LvlLabel; the null check only covers a
			// child that lacks a UILabel component.
			UILabel label = m_unit_ally.transform.Find("LvlLabel").GetComponent<UILabel>();
			if(label != null)
			{
				// The level is appended straight after the localized caption; if the key resolves
				// to "Lv." and the level is 12, the label reads "Lv.12".
				string label_text = Text.Get ("QUEST_PB_SQUAD_LEVEL",TextSubjectVerbAgreement.SINGULAR) + data.leaderCard.GetCurrentLevel();
				label.SetLocalizedText(label_text);
			}
		}
		else
		{
			// or just leave it empty

		}
	}

	/// <summary>
	/// Positions in unitIDs map to slots: element 0 is the leader, elements 1 to 4 are thumbnails.
	/// A sixth or later ID matches no slot and changes nothing. An empty list only removes the
	/// leader prefab.
	/// </summary>
	public void SetData(List<int> unitIDs,bool bSquadEdit = false)
	{
		if(m_currentLeader)
		{
			Destroy(m_currentLeader);
		}
		int count = 0;
		foreach(int unitID in unitIDs)
		{
			SetUnitData(unitID,count,bSquadEdit);
			++count;
		}
	}

	/// <summary>
	/// Uses only the first ID; a null or empty list leaves the leader panel untouched.
	/// </summary>
	public void SetLeaderData(List<int> unitIDs)
	{
		if(unitIDs != null)
		{
			if(unitIDs.Count > 0)
			{
				SetUnitDataLeader(unitIDs[0],0);
			}
		}
	}

	// reposition to fit the current resolution
	public void ReStylePosition()
	{
		// Offsets are added to the current positions, so each call moves the slots again. With the
		// root height 100 above the designed height, the ally, leader and slot-one objects rise
		// 100 × 0.3 = 30. Slots two to five subtract 100 × -0.15 = -15, so they also rise by 15.
		if(EvbeDorUtilities.IsHigherScreen())
		{
			float FACTOR = 0.3f;
			float SCALE_DOWN = -0.15f;
			// Ally slot and leader slot needs to be higher up
			m_unit_ally.transform.localPosition += new Vector3(0,(EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * FACTOR,0);
			m_unit1.transform.localPosition += new Vector3(0,(EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * FACTOR,0);
			m_ally_slot.transform.localPosition += new Vector3(0,(EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * FACTOR,0);
			m_leader_slot.transform.localPosition += new Vector3(0,(EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * FACTOR,0);

			// player Slot 2/3/4/5 needs to be higher up but less
			m_unit2.transform.localPosition -= new Vector3(0,(EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * SCALE_DOWN,0);
			m_unit3.transform.localPosition -= new Vector3(0,(EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * SCALE_DOWN,0);
			m_unit4.transform.localPosition -= new Vector3(0,(EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * SCALE_DOWN,0);
			m_unit5.transform.localPosition -= new Vector3(0,(EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * SCALE_DOWN,0);
		}
		else if(EvbeDorUtilities.IsWiderScreen())
		{
			// nothing is done here
		}


	}

	/// <summary>
	/// Fills slot one's level, leader-skill and active-skill text and tints the leader tab, active
	/// tab and backgrounds by element. An ID of 0 clears the text labels and returns early, so the
	/// tints from the previous unit remain.
	/// </summary>
	private void SetUnitDataLeader(int unitID, int index)
	{
		// only leader
		GameObject unitobject = m_unit1;
		UILabel label = unitobject.transform.Find("LvlLabel").GetComponent<UILabel>();
		UILabel leaderLabel = unitobject.transform.Find("LeaderSkill").GetComponent<UILabel>();
		UILabel leaderDesc	= unitobject.transform.Find("LeaderDescription").GetComponent<UILabel>();
		UILabel activeLabel = unitobject.transform.Find("ActiveSkill").GetComponent<UILabel>();
		UILabel activeDesc  = unitobject.transform.Find("ActiveDescription").GetComponent<UILabel>();

		if(unitID == 0)
		{
			// empty out everything
			if(label != null)
			{
				label.text = string.Empty;
			}

			if(leaderLabel != null)
			{
				leaderLabel.text = string.Empty;
			}

			if(leaderDesc != null)
			{
				leaderDesc.text = string.Empty;
			}

			if(activeLabel != null)
			{
				activeLabel.text = string.Empty;
			}
			
			if(activeDesc != null)
			{
				activeDesc.text = string.Empty;
			}

			return;
		}
		// The int is cast to uint for the lookup, so a negative ID wraps to a large unsigned
		// value.
		Unit unit = GameUtility.GetGamePlayer().GetUnit((uint)unitID);

		// Gray is the fallback when the element matches none of the cases below. element_color is
		// computed in each branch, but only slot_color is applied later, to the Background sprite.
		Color element_color = Color.gray;
		Color slot_color = Color.gray;

		switch(unit.getMetaUnit().UnitElement)
		{
		case MUnit.enumUnitElement.eBLUE:
			element_color = Color.cyan;
			slot_color = F_BLUE;
			m_leadertab.color = F_BLUE;
			if(m_background != null)
			{
				m_background.color = F_BLUE;
			}
			if(m_activetab != null)
			{
				m_activetab.color = F_BLUE;
			}
			if(m_backgroundSmoke1 != null)
			{
				m_backgroundSmoke1.color = F_BLUE;
			}
			if(m_backgroundSmoke2 != null)
			{
				m_backgroundSmoke2.color = F_BLUE;
			}
			break;
		case MUnit.enumUnitElement.eGREEN:
			element_color = Color.green;
			slot_color = F_GREEN;
			m_leadertab.color = F_GREEN;
			if(m_background != null)
			{
				m_background.color = F_GREEN;
			}
			if(m_activetab != null)
			{
				m_activetab.color = F_GREEN;
			}
			if(m_backgroundSmoke1 != null)
			{
				m_backgroundSmoke1.color = F_GREEN;
			}
			if(m_backgroundSmoke2 != null)
			{
				m_backgroundSmoke2.color = F_GREEN;
			}
			break;
		case MUnit.enumUnitElement.ePURPLE:
			element_color = F_PURPLE;
			slot_color = F_PURPLE;
			m_leadertab.color = F_PURPLE;
			if(m_background != null)
			{
				m_background.color = F_PURPLE;
			}
			if(m_activetab != null)
			{
				m_activetab.color = F_PURPLE;
			}
			if(m_backgroundSmoke1 != null)
			{
				m_backgroundSmoke1.color = F_PURPLE;
			}
			if(m_backgroundSmoke2 != null)
			{
				m_backgroundSmoke2.color = F_PURPLE;
			}
			break;
		case MUnit.enumUnitElement.eRED:
			element_color = Color.red;
			slot_color = F_RED;
			m_leadertab.color = F_RED;
			if(m_background != null)
			{
				m_background.color = F_RED;
			}
			if(m_activetab != null)
			{
				m_activetab.color = F_RED;
			}
			if(m_backgroundSmoke1 != null)
			{
				m_backgroundSmoke1.color = F_RED;
			}
			if(m_backgroundSmoke2 != null)
			{
				m_backgroundSmoke2.color = F_RED;
			}
			break;
		case MUnit.enumUnitElement.eYELLOW:
			element_color = Color.yellow;
			slot_color = F_YELLOW;
			m_leadertab.color = F_YELLOW;
			if(m_background != null)
			{
				m_background.color = F_YELLOW;
			}
			if(m_activetab != null)
			{
				m_activetab.color = F_YELLOW;
			}
			if(m_backgroundSmoke1 != null)
			{
				m_backgroundSmoke1.color = F_YELLOW;
			}
			if(m_backgroundSmoke2 != null)
			{
				m_backgroundSmoke2.color = F_YELLOW;
			}
			break;
		}

		// The slot's Background child sprite takes the element colour; a missing child or sprite
		// is skipped.
		Transform background_frame = unitobject.transform.Find("Background");
		if(background_frame != null)
		{
			UISprite bf_sprite = background_frame.GetComponent<UISprite>();
			if(bf_sprite != null)
			{
				bf_sprite.color = slot_color;
			}
		}
		if(label != null)
		{
			string label_text = Text.Get ("QUEST_PB_SQUAD_LEVEL",TextSubjectVerbAgreement.SINGULAR) + unit.GetCurrentLevel();
			label.SetLocalizedText(label_text);
		}

		// set the leader skill info
		// NOTE: we do not have access to skill views since it is too hard to tell between player or other meta units
		MUnitMasterSkill lsk = unit.getMetaUnit().GetLeaderSkill();
		// A unit with no leader skill gets empty leader text instead of keeping the previous
		// unit's skill.
		if(leaderLabel != null && lsk != null)
		{
			leaderLabel.text = Text.Get (lsk.SkillName,TextSubjectVerbAgreement.SINGULAR);
		}
		else
		{
			leaderLabel.text = string.Empty;
		}

		if(leaderDesc != null && lsk != null)
		{
			leaderDesc.text = Text.Get (lsk.SkillDescription,TextSubjectVerbAgreement.SINGULAR);
		}
		else
		{
			leaderDesc.text = string.Empty;
		}

		// Same pattern for the active skill, also read from the meta unit.
		MUnitMasterSkill ask = unit.getMetaUnit().GetActiveSkill();
		if(leaderLabel != null && ask != null)
		{
			activeLabel.text = Text.Get (ask.SkillName,TextSubjectVerbAgreement.SINGULAR);
		}
		else
		{
			activeLabel.text = string.Empty;
		}
		
		if(leaderDesc != null && ask != null)
		{
			activeDesc.text = Text.Get (ask.SkillDescription,TextSubjectVerbAgreement.SINGULAR);
		}
		else
		{
			activeDesc.text = string.Empty;
		}

	}

	/// <summary>
	/// Slot one loads the full prefab, big frame, background tint and level. The other slots show
	/// the icon thumbnail and level. With no unit, slots two to five show either an add button or
	/// an empty avatar, and slot one is left as it was.
	/// </summary>
	private void SetUnitData(int unitID, int index, bool bSquadEdit = false)
	{
		GameObject unitobject = null;
		// The unit is looked up before the slot is chosen, so an out-of-range index still performs
		// the lookup.
		Unit unit = GameUtility.GetGamePlayer().GetUnit((uint)unitID);
		switch(index)
		{
		case 0:
			unitobject = m_unit1;
			break;
		case 1:
			unitobject = m_unit2;
			break;
		case 2:
			unitobject = m_unit3;
			break;
		case 3:
			unitobject = m_unit4;
			break;
		case 4:
			unitobject = m_unit5;
			break;
		}

		if(unit != null && unitobject != null)
		{
			if(index == 0)
			{
				// The leader prefab loads asynchronously; the frame texture and tint below are set
				// in the same frame, before it appears.
				LoadPrefab(m_bigframenodes[0],unit,true);
				m_bigframes[0].mainTexture = unit.getMetaUnit().GetBigFrameTexture();

				switch(unit.getMetaUnit().UnitElement)
				{
				case MUnit.enumUnitElement.eBLUE:
					// This branch writes m_background without a null check, unlike
					// SetUnitDataLeader, so the field must be assigned.
					m_background.color = F_BLUE;
					if(m_backgroundSmoke1 != null)
					{
						m_backgroundSmoke1.color = F_BLUE;
					}
					if(m_backgroundSmoke2 != null)
					{
						m_backgroundSmoke2.color = F_BLUE;
					}
					break;
				case MUnit.enumUnitElement.eGREEN:
					m_background.color = F_GREEN;
					if(m_backgroundSmoke1 != null)
					{
						m_backgroundSmoke1.color = F_GREEN;
					}
					if(m_backgroundSmoke2 != null)
					{
						m_backgroundSmoke2.color = F_GREEN;
					}
					break;
				case MUnit.enumUnitElement.ePURPLE:
					m_background.color = F_PURPLE;
					if(m_backgroundSmoke1 != null)
					{
						m_backgroundSmoke1.color = F_PURPLE;
					}
					if(m_backgroundSmoke2 != null)
					{
						m_backgroundSmoke2.color = F_PURPLE;
					}
					break;
				case MUnit.enumUnitElement.eRED:
					m_background.color = F_RED;
					if(m_backgroundSmoke1 != null)
					{
						m_backgroundSmoke1.color = F_RED;
					}
					if(m_backgroundSmoke2 != null)
					{
						m_backgroundSmoke2.color = F_RED;
					}
					break;
				case MUnit.enumUnitElement.eYELLOW:
					m_background.color = F_YELLOW;
					if(m_backgroundSmoke1 != null)
					{
						m_backgroundSmoke1.color = F_YELLOW;
					}
					if(m_backgroundSmoke2 != null)
					{
						m_backgroundSmoke2.color = F_YELLOW;
					}
					break;
				}

				UILabel label = unitobject.transform.Find("LvlLabel").GetComponent<UILabel>();
				if(label != null)
				{
					string label_text = Text.Get ("QUEST_PB_SQUAD_LEVEL",TextSubjectVerbAgreement.SINGULAR) + unit.GetCurrentLevel();
					label.SetLocalizedText(label_text);
				}
			}
			else
			{
				// The Portrait and Label children must exist on slots two to five, because their
				// components are used without null checks.
				UITexture texture = unitobject.transform.Find("Portrait").GetComponent<UITexture>();
				Texture loaded_tex = unit.GetIconThumbnailTexture();

				// needs to be un-altered for our unit select UI.
				texture.mainTexture = loaded_tex;
				UILabel label = unitobject.transform.Find("Label").GetComponent<UILabel>();
				label.text = Text.Get ("QUEST_PB_SQUAD_LEVEL",TextSubjectVerbAgreement.SINGULAR) + unit.GetCurrentLevel();
			}

		}
		else if(unit == null && unitobject != null)
		{
			// silhouette is of yourself you should know who's who :)
			if(index == 0)
			{
			}
			else
			{
				// when we are in squad edit we want the big plus button
				if(bSquadEdit)
				{
					// In squad edit mode an empty slot shows the add button. Resources.Load
					// resolves the path under a Resources folder, and the cast yields null if the
					// asset is not a Texture.
					UITexture texture = unitobject.transform.Find("Portrait").GetComponent<UITexture>();
					UITexture frame = unitobject.transform.Find("Frame").GetComponent<UITexture>();
					if(texture != null)
					{
						Texture loaded_tex = Resources.Load("Textures/UnitThumbNails/btn_add") as Texture;
						texture.mainTexture = loaded_tex;
					}
					if(frame != null)
					{
						// The frame is hidden and the label cleared only when a Frame texture
						// exists. SetSmallFrame is what re-enables a frame.
						frame.enabled = false;
						UILabel label = unitobject.transform.Find("Label").GetComponent<UILabel>();
						label.text = string.Empty;
					}
				}
				else
				{
					// otherwise show the blank texture
					UITexture texture = unitobject.transform.Find("Portrait").GetComponent<UITexture>();
					UITexture frame = unitobject.transform.Find("Frame").GetComponent<UITexture>();
					if(texture != null)
					{
						// Outside squad edit an empty slot shows a blank avatar instead of the add
						// button.
						Texture loaded_tex = Resources.Load("Textures/UnitThumbNails/avatar_empty") as Texture;
						texture.mainTexture = loaded_tex;
					}
					if(frame != null)
					{
						frame.enabled = false;
						UILabel label = unitobject.transform.Find("Label").GetComponent<UILabel>();
						label.text = string.Empty;
					}
				}
			}
		}
	}

	// ASYNC VERSION; STARTS A SERIES OF TASKS
	public IEnumerator SetDataFlow(List<int> unitIDs,bool bSquadEdit = false)
	{
		// Must be run as a coroutine. The leader prefab is removed at once, one task per ID is
		// added to a parallel group driven by the asset service, and the method completes when
		// every slot task has finished.
		if(m_currentLeader)
		{
			Destroy(m_currentLeader);
		}
		int count = 0;
		// Tasks run concurrently, so slots may finish in any order. Only slot one's task waits on
		// a prefab load.
		ParallelTasks mainTask = new ParallelTasks(Service.Get<UnitAssetService>());
		foreach(int unitID in unitIDs)
		{
			mainTask.addTask(SetUnitDataFlow(unitID,count,bSquadEdit));
			++count;
		}
		mainTask.Start();
		yield return mainTask.UntilDone;
	}


	private IEnumerator LoadPrefabFlow(Transform node, Unit unit, bool isLeader =	false)
	{
		// A missing node logs and ends the coroutine at once, so anything waiting on it continues
		// with no prefab spawned.
		if(node == null)
		{
			D.Error("Parent not found");
			yield break;
		}
		
		// The asset service hosts the coroutine rather than this component, so the load is tied to
		// that service's lifetime.
		yield return CoroutineExtensions.StartTask(Service.Get<UnitAssetService>(), _LoadPrefab(node, unit, isLeader)).UntilDone;
	}


	// ASYNC VERSION
	private IEnumerator SetUnitDataFlow(int unitID, int index, bool bSquadEdit = false)
	{
		// Mirrors SetUnitData with the same slot mapping and empty-slot handling. Slot one first
		// waits for its prefab, so the frame, tint and level appear together with the model.
		GameObject unitobject = null;
		Unit unit = GameUtility.GetGamePlayer().GetUnit((uint)unitID);
		switch(index)
		{
			case 0:
				unitobject = m_unit1;
				break;
			case 1:
				unitobject = m_unit2;
				break;
			case 2:
				unitobject = m_unit3;
				break;
			case 3:
				unitobject = m_unit4;
				break;
			case 4:
				unitobject = m_unit5;
				break;
		}
		
		if(unit != null && unitobject != null)
		{
			if(index == 0)
			{
				// Waiting here delays the frame texture and tint until _LoadPrefab has spawned the
				// leader or logged an error.
				yield return CoroutineExtensions.StartTask(Service.Get<UnitAssetService>(), LoadPrefabFlow(m_bigframenodes[0],unit,true)).UntilDone;
				m_bigframes[0].mainTexture = unit.getMetaUnit().GetBigFrameTexture();
				
				switch(unit.getMetaUnit().UnitElement)
				{
				case MUnit.enumUnitElement.eBLUE:
					m_background.color = F_BLUE;
					if(m_backgroundSmoke1 != null)
					{
						m_backgroundSmoke1.color = F_BLUE;
					}
					if(m_backgroundSmoke2 != null)
					{
						m_backgroundSmoke2.color = F_BLUE;
					}
					break;
				case MUnit.enumUnitElement.eGREEN:
					m_background.color = F_GREEN;
					if(m_backgroundSmoke1 != null)
					{
						m_backgroundSmoke1.color = F_GREEN;
					}
					if(m_backgroundSmoke2 != null)
					{
						m_backgroundSmoke2.color = F_GREEN;
					}
					break;
				case MUnit.enumUnitElement.ePURPLE:
					m_background.color = F_PURPLE;
					if(m_backgroundSmoke1 != null)
					{
						m_backgroundSmoke1.color = F_PURPLE;
					}
					if(m_backgroundSmoke2 != null)
					{
						m_backgroundSmoke2.color = F_PURPLE;
					}
					break;
				case MUnit.enumUnitElement.eRED:
					m_background.color = F_RED;
					if(m_backgroundSmoke1 != null)
					{
						m_backgroundSmoke1.color = F_RED;
					}
					if(m_backgroundSmoke2 != null)
					{
						m_backgroundSmoke2.color = F_RED;
					}
					break;
				case MUnit.enumUnitElement.eYELLOW:
					m_background.color = F_YELLOW;
					if(m_backgroundSmoke1 != null)
					{
						m_backgroundSmoke1.color = F_YELLOW;
					}
					if(m_backgroundSmoke2 != null)
					{
						m_backgroundSmoke2.color = F_YELLOW;
					}
					break;
				}
				
				UILabel label = unitobject.transform.Find("LvlLabel").GetComponent<UILabel>();
				if(label != null)
				{
					string label_text = Text.Get ("QUEST_PB_SQUAD_LEVEL",TextSubjectVerbAgreement.SINGULAR) + unit.GetCurrentLevel();
					label.SetLocalizedText(label_text);
				}
			}
			else
			{
				UITexture texture = unitobject.transform.Find("Portrait").GetComponent<UITexture>();
				Texture loaded_tex = unit.GetIconThumbnailTexture();
				
				// needs to be un-altered for our unit select UI.
				texture.mainTexture = loaded_tex;
				UILabel label = unitobject.transform.Find("Label").GetComponent<UILabel>();
				label.text = Text.Get ("QUEST_PB_SQUAD_LEVEL",TextSubjectVerbAgreement.SINGULAR) + unit.GetCurrentLevel();
			}
			
		}
		else if(unit == null && unitobject != null)
		{
			// silhouette is of yourself you should know who's who :)
			if(index == 0)
			{
			}
			else
			{
				// when we are in squad edit we want the big plus button
				if(bSquadEdit)
				{
					UITexture texture = unitobject.transform.Find("Portrait").GetComponent<UITexture>();
					UITexture frame = unitobject.transform.Find("Frame").GetComponent<UITexture>();
					if(texture != null)
					{
						Texture loaded_tex = Resources.Load("Textures/UnitThumbNails/btn_add") as Texture;
					
						texture.mainTexture = loaded_tex;
					}
					if(frame != null)
					{
						frame.enabled = false;
						UILabel label = unitobject.transform.Find("Label").GetComponent<UILabel>();
						label.text = string.Empty;
					}
				}
				else
				{
					// otherwise show the blank texture
					UITexture texture = unitobject.transform.Find("Portrait").GetComponent<UITexture>();
					UITexture frame = unitobject.transform.Find("Frame").GetComponent<UITexture>();
					if(texture != null)
					{
						Texture loaded_tex = Resources.Load("Textures/UnitThumbNails/avatar_empty") as Texture;
						texture.mainTexture = loaded_tex;
					}
					if(frame != null)
					{
						frame.enabled = false;
						UILabel label = unitobject.transform.Find("Label").GetComponent<UILabel>();
						label.text = string.Empty;
					}
				}
			}
		}
		// The final null yield makes every task take at least one frame, even empty slots that
		// finish immediately.
		yield return null;
	}

	// updates the preview of your ally
	public IEnumerator SetAllyDataFlow(SocialPlayer data)
	{
		// safety code to remove the previous ally
		if(m_allyUnit)
		{
			Destroy(m_allyUnit);
		}
		// data must be non-null. LoadPrefabFlow's default flag is false, so the spawned model is
		// stored as the ally rather than replacing the leader.
		if(data.leaderCard != null)
		{
			yield return CoroutineExtensions.StartTask(Service.Get<UnitAssetService>(), LoadPrefabFlow(m_bigframenodes[1],data.leaderCard)).UntilDone;
			m_bigframes[1].mainTexture = data.leaderCard.getMetaUnit().GetBigFrameTexture();
			
			// This path also tints both ally smoke layers when they are assigned; an unmatched
			// element leaves every ally colour unchanged.
			switch(data.leaderCard.getMetaUnit().UnitElement)
			{
			case MUnit.enumUnitElement.eBLUE:
				m_backgroundally.color = F_BLUE;
				if(m_backgroundSmokeAlly1 != null)
				{
					m_backgroundSmokeAlly1.color = F_BLUE;
				}
				if(m_backgroundSmokeAlly2 != null)
				{
					m_backgroundSmokeAlly2.color = F_BLUE;
				}
				break;
			case MUnit.enumUnitElement.eGREEN:
				m_backgroundally.color = F_GREEN;
				if(m_backgroundSmokeAlly1 != null)
				{
					m_backgroundSmokeAlly1.color = F_GREEN;
				}
				if(m_backgroundSmokeAlly2 != null)
				{
					m_backgroundSmokeAlly2.color = F_GREEN;
				}
				break;
			case MUnit.enumUnitElement.ePURPLE:
				m_backgroundally.color = F_PURPLE;
				if(m_backgroundSmokeAlly1 != null)
				{
					m_backgroundSmokeAlly1.color = F_PURPLE;
				}
				if(m_backgroundSmokeAlly2 != null)
				{
					m_backgroundSmokeAlly2.color = F_PURPLE;
				}
				break;
			case MUnit.enumUnitElement.eRED:
				m_backgroundally.color = F_RED;
				if(m_backgroundSmokeAlly1 != null)
				{
					m_backgroundSmokeAlly1.color = F_RED;
				}
				if(m_backgroundSmokeAlly2 != null)
				{
					m_backgroundSmokeAlly2.color = F_RED;
				}
				break;
			case MUnit.enumUnitElement.eYELLOW:
				m_backgroundally.color = F_YELLOW;
				if(m_backgroundSmokeAlly1 != null)
				{
					m_backgroundSmokeAlly1.color = F_YELLOW;
				}
				if(m_backgroundSmokeAlly2 != null)
				{
					m_backgroundSmokeAlly2.color = F_YELLOW;
				}
				break;
			}
			
			UILabel label = m_unit_ally.transform.Find("LvlLabel").GetComponent<UILabel>();
			if(label != null)
			{
				string label_text = Text.Get ("QUEST_PB_SQUAD_LEVEL",TextSubjectVerbAgreement.SINGULAR) + data.leaderCard.GetCurrentLevel();
				label.SetLocalizedText(label_text);
			}
		}
		else
		{
			// or just leave it empty
		}
		// Without a leader card the coroutine still yields one frame before finishing, and the old
		// ally display stays except for the destroyed prefab.
		yield return null;
	}


}
