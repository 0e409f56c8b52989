/*
 * Builds the squad panel from unit IDs and a friend's leader card. Slot index 0 is the leader: it
 * gets a full animated figure instantiated under m_bigframenodes[0], while slots 1 to 4 get
 * thumbnail portraits or placeholders. The ally's figure goes under m_bigframenodes[1]. Both
 * spawned figures are kept in m_currentLeader and m_allyUnit, so each new load and OnDisable can
 * destroy the old ones. SetData and SetAllyData start loads and return at once, while the Flow
 * coroutines wait for each figure before tinting, so callers that need a finished panel should
 * yield on them; all paths share _LoadPrefab, which fetches the unit bundle when the prefab is
 * missing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;

/// <summary>
/// All references are wired in the inspector. The set methods look up children by name ("LvlLabel",
/// "Portrait", "Frame", "Label", skill labels, "Background"), so renaming those children in the
/// prefab breaks the lookups.
/// </summary>
public class SquadNode : MonoBehaviour
{
	/// <summary>
	/// m_unit1 to m_unit5 map to squad indices 0 to 4. m_unit1 is the leader slot with LvlLabel and
	/// skill labels; the other four need Portrait, Frame and Label children.
	/// </summary>
	[SerializeField]
	private GameObject m_unit1;
	[SerializeField]
	private GameObject m_unit2;
	[SerializeField]
	private GameObject m_unit3;
	[SerializeField]
	private GameObject m_unit4;
	[SerializeField]
	private GameObject m_unit5;
	[SerializeField]
	private GameObject m_unit_ally;
	[SerializeField]
	private GameObject m_ally_slot;
	[SerializeField]
	private GameObject m_leader_slot;
	/// <summary>
	/// Applied only by SetPortrait, as the _Mask texture of the masking material.
	/// </summary>
	[SerializeField]
	private Texture m_mask;
	[SerializeField]
	private UITexture m_leadertab;
	[SerializeField]
	private UITexture m_activetab;
	[SerializeField]
	private UITexture m_background;
	[SerializeField]
	private UITexture m_backgroundally;
	[SerializeField]
	private UITexture m_backgroundSmoke1;
	[SerializeField]
	private UITexture m_backgroundSmoke2;
	[SerializeField]
	private UITexture m_backgroundSmokeAlly1;
	[SerializeField]
	private UITexture m_backgroundSmokeAlly2;
	/// <summary>
	/// Index 0 of both arrays serves the leader and index 1 the ally, so each array needs at least
	/// two entries.
	/// </summary>
	[SerializeField]
	private UITexture[] m_bigframes;
	[SerializeField]
	private Transform[] m_bigframenodes;
	[SerializeField]
	private UILabel m_lcl_leader;
	[SerializeField]
	private UILabel m_lcl_ally;
	[SerializeField]
	private UILabel m_lcl_level_unit1;
	[SerializeField]
	private UILabel m_lcl_level_unit2;
	[SerializeField]
	private UILabel m_lcl_level_unit3;
	[SerializeField]
	private UILabel m_lcl_level_unit4;
	[SerializeField]
	private UILabel m_lcl_level_unit5;
	[SerializeField]
	private UILabel m_lcl_level_ally;
	
	/// <summary>
	/// Each field holds the last figure instance spawned by _LoadPrefab for its role, so the next
	/// set call or OnDisable can destroy it. Unity's bool check on these fields is false once the
	/// object is destroyed, so the fields never need resetting to null.
	/// </summary>
	private GameObject m_currentLeader = null;
	private GameObject m_allyUnit = null;
	/// <summary>
	/// Looked up by name with Shader.Find in SetPortrait, so the shader must be included in the
	/// build.
	/// </summary>
	private readonly string CUSTOM_SHADER = "Unlit - Transparent Colored with Masking";

	
	


	/// <summary>
	/// Each getter returns a new Color on every access. The element switches below pick one of
	/// these colors; an element matching no case leaves the previous tint in place.
	/// </summary>
	private Color F_RED { get{ return new Color(0.88235f,0,0); } }
	private Color F_PURPLE { get{ return new Color(0.5098f,0,1.0f); } }
	private Color F_YELLOW { get{ return new Color(1.0f,0.8235f,0); } }
	private Color F_BLUE { get{ return new Color(0,0.1765f,0.902f); } }
	private Color F_GREEN { get{ return new Color(0.098039f,0.784313f,0.588235f); } }
	private Color F_GRAY { get{ return new Color(0.5f,0.5f,0.5f); } }

	/// <summary>
	/// Runs once before any data is set. The slot-two-to-five labels receive only the plain caption
	/// here; slot one and the ally get composed level text later from the set methods.
	/// </summary>
	private void Awake()
	{
		m_lcl_leader.SetLocalizedText("QUEST_PB_SQUAD_LEADER");
		m_lcl_ally.SetLocalizedText("QUEST_PB_SQUAD_ALLY");
		m_lcl_level_unit2.SetLocalizedText("QUEST_PB_SQUAD_LEVEL");
		m_lcl_level_unit3.SetLocalizedText("QUEST_PB_SQUAD_LEVEL");
		m_lcl_level_unit4.SetLocalizedText("QUEST_PB_SQUAD_LEVEL");
		m_lcl_level_unit5.SetLocalizedText("QUEST_PB_SQUAD_LEVEL");
	}

	void OnEnable()
	{
		
	}
	
	/// <summary>
	/// Destroys the spawned figures when the panel is hidden, so re-enabling and setting data again
	/// does not stack a second figure on the same node.
	/// </summary>
	void OnDisable()
	{
		

		if(m_currentLeader)
			Destroy(m_currentLeader);
		
		if(m_allyUnit)
			Destroy(m_allyUnit);

	}

	/// <summary>
	/// Coroutine behind every figure load. It first tries the unit's prefab. If the prefab is
	/// missing and the asset service reports the unit's PREFAB asset as not loaded, it runs
	/// loadSingleUnitFlow and waits for it, then reads the prefab again. If the prefab is still
	/// missing, it logs the unit id and spawns nothing. Note that the default here is isLeader =
	/// true, while the two wrappers default to false.
	/// </summary>
	private IEnumerator _LoadPrefab(Transform node, Unit unit, bool isLeader = true)
	{
		var prefab = unit.GetFullUnitPrefab();
		if( prefab == null )
		{
			var assetservice = Service.Get<UnitAssetService>();
			if( !assetservice.isUnitLoaded(unit.getMetaUnit().ID, UnitBundleLoader.UNIT_ASSET_TYPE.PREFAB) )
			{
				yield return this.StartTask(
					assetservice.loadSingleUnitFlow(unit.unit_id, 
				                         		UnitBundleLoader.UNIT_ASSET_TYPE.NB,
				                         		false,
				                         		false)).UntilDone;
			}
		}
		
		// Re-reads the prefab after the load; the first read may have been null even when no load
		// was needed.
		prefab = unit.GetFullUnitPrefab();
		if (prefab == null)
		{
			D.Error(string.Concat("Animation cannot be found ID: ", unit.unit_id));
		}
		else
		{
			// The figure is created at the prefab's own position and rotation. Assigning
			// transform.parent afterwards keeps the world position, so without a PrefabAnchorPoint
			// the figure keeps its prefab placement rather than snapping to the node.
			GameObject unit_object = Instantiate(
				prefab,
				prefab.transform.position,
				prefab.transform.rotation) as GameObject;
			unit_object.SetActive(true);
			unit_object.transform.parent = node;
			PrefabAnchorPoint anchorpoint = unit_object.GetComponent<PrefabAnchorPoint>();
			// When present, the anchor sets local scale and position relative to the node, with z
			// scale fixed at 1 and z position at 0.
			if (anchorpoint != null)
			{
				unit_object.transform.localScale = new Vector3(anchorpoint.scaleX, anchorpoint.scaleY, 1.0f);
				unit_object.transform.localPosition = new Vector3(anchorpoint.x, anchorpoint.y, 0);
			}
			// Records the instance in the field for its role so the matching Destroy call finds it
			// later.
			if (isLeader)
			{
				if (m_currentLeader)
					Destroy(m_currentLeader);
				m_currentLeader = unit_object;
			}
			else
			{
				m_allyUnit = unit_object;
			}
		}
		
		// One extra frame is yielded after spawning or failing, so anything waiting on this task
		// resumes a frame later.
		yield return null;
	}


	/// <summary>
	/// Fire-and-forget wrapper: it returns before the figure exists, so code after the call runs
	/// while the load may still be pending. A null node is logged and nothing is started.
	/// </summary>
	private void LoadPrefab(Transform node, Unit unit, bool isLeader = false)
	{
		if (node == null)
		{
			D.Error("Parent not found");
			return;
		}

		this.StartTask(_LoadPrefab(node, unit, isLeader));
	}
	
	
	/// <summary>
	/// Builds a new Material on every call, with the masking shader, the given texture as _MainTex
	/// and m_mask as _Mask, and assigns it to the UITexture.
	/// </summary>
	private void SetPortrait(UITexture ui_tex, Texture loaded_tex)
	{
		Shader ResultShader = Shader.Find(CUSTOM_SHADER);
		Material material = new Material(ResultShader);
		material.SetTexture("_MainTex", loaded_tex);
		material.SetTexture("_Mask", m_mask);
		ui_tex.material = material;
	}
	
	/// <summary>
	/// Re-enables the frame before setting its texture, undoing the frame.enabled = false used by
	/// the placeholder branches.
	/// </summary>
	private void SetSmallFrame(UITexture frame, Texture tex)
	{
		frame.enabled = true;
		
		frame.SetTexture(tex, false);
	}

	/// <summary>
	/// Destroys the previous ally figure and, if the friend has a leader card, starts loading its
	/// figure without waiting. It then sets the ally big frame texture, tints only m_backgroundally
	/// by element (the smoke layers are left alone here, unlike in SetAllyDataFlow), and writes the
	/// level. With a null leaderCard the old frame texture, color and label stay as they were.
	/// </summary>
	public void SetAllyData(SocialPlayer data)
	{
		if(m_allyUnit)
			Destroy(m_allyUnit);
		
		if(data.leaderCard != null)
		{
			// The isLeader argument is omitted, so LoadPrefab's default of false stores the
			// instance in m_allyUnit.
			LoadPrefab(m_bigframenodes[1], data.leaderCard);
			m_bigframes[1].mainTexture = data.leaderCard.getMetaUnit().GetBigFrameTexture();
			
			switch(data.leaderCard.getMetaUnit().UnitElement)
			{
			case MUnit.enumUnitElement.eBLUE	: m_backgroundally.color = F_BLUE;break;
			case MUnit.enumUnitElement.eGREEN	: m_backgroundally.color = F_GREEN;break;
			case MUnit.enumUnitElement.ePURPLE	: m_backgroundally.color = F_PURPLE;break;
			case MUnit.enumUnitElement.eRED		: m_backgroundally.color = F_RED;break;
			case MUnit.enumUnitElement.eYELLOW	: m_backgroundally.color = F_YELLOW;break;
			}
			
			UILabel label = m_unit_ally.transform.Find("LvlLabel").GetComponent<UILabel>();
			if( label != null )
			{
				// The level text is the singular localized caption followed directly by the level
				// number, with no separator. The same composition is used for every level label in
				// this class.
				var sbShowText = new System.Text.StringBuilder();
				sbShowText.Append( Text.Get("QUEST_PB_SQUAD_LEVEL",  TextSubjectVerbAgreement.SINGULAR));

				sbShowText.Append(data.leaderCard.GetCurrentLevel());
				string label_text = sbShowText.ToString();
				label.SetLocalizedText(label_text);
			}
		}
	}
	
	// Create Squad data
	public void    SetData(List<int> unitIDs, bool bSquadEdit = false)
	{
		if(m_currentLeader)
			Destroy(m_currentLeader);
		
		
		int count = 0;
		foreach(int unitID in unitIDs)
		{
			SetUnitData(unitID, count, bSquadEdit);
			count++;
		}
	}
	
	/// <summary>
	/// Uses only the first ID, to fill the leader's skill panel. A null or empty list leaves
	/// everything unchanged.
	/// </summary>
	public void    SetLeaderData(List<int> unitIDs)
	{
		if( unitIDs != null && unitIDs.Count > 0 )
		{
			SetUnitDataLeader(unitIDs[0], 0);
		}
	}
	
	/// <summary>
	/// The offsets accumulate on every call, so this must run once per layout. Both groups move by
	/// a share of the extra height (RootScreenHeight minus designedHeight). Example: with 200 extra
	/// units, the ally, leader and both slot markers move +60 (200 × 0.3). Slots two to five also
	/// move up, by +30, because subtracting 200 × −0.15 adds 30.
	/// </summary>
	public void ReStylePosition()
	{
		if(EvbeDorUtilities.IsHigherScreen() == true)
		{
		
			float ofspct1 = 0.3f;
			float ofspct2 = -0.15f;
			
			m_unit_ally.transform.localPosition += new Vector3(0,(EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * ofspct1,0);
			m_unit1.transform.localPosition += new Vector3(0,(EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * ofspct1,0);
			m_ally_slot.transform.localPosition += new Vector3(0,(EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * ofspct1,0);
			m_leader_slot.transform.localPosition += new Vector3(0,(EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * ofspct1,0);

			m_unit2.transform.localPosition -= new Vector3(0,(EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * ofspct2,0);
			m_unit3.transform.localPosition -= new Vector3(0,(EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * ofspct2,0);
			m_unit4.transform.localPosition -= new Vector3(0,(EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * ofspct2,0);
			m_unit5.transform.localPosition -= new Vector3(0,(EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * ofspct2,0);

		}
		else if(EvbeDorUtilities.IsWiderScreen() == true) //widescreen
		{
			//use default
		}
		
	}

	/// <summary>
	/// Fills m_unit1's level, leader skill and active skill texts, and tints the leader tab,
	/// background, active tab and smoke layers by the unit's element. An ID of 0 means no leader:
	/// all five labels are cleared and the method returns with the colors left unchanged.
	/// </summary>
	private void SetUnitDataLeader(int unitID, int index)
	{
		GameObject unitobject = m_unit1;
		UILabel lvl  = unitobject.transform.Find("LvlLabel").GetComponent< UILabel >();
		UILabel  lskillname  = unitobject.transform.Find("LeaderSkill").GetComponent< UILabel >();
		UILabel  ldescription  = unitobject.transform.Find("LeaderDescription").GetComponent< UILabel >();
		UILabel  askillname  = unitobject.transform.Find("ActiveSkill").GetComponent< UILabel >();
		UILabel  adescription  = unitobject.transform.Find("ActiveDescription").GetComponent< UILabel >();
		
		if (unitID == 0)
		{
			if (lvl  != null)
			{
				lvl.text = string.Empty;
			}
			if (lskillname  != null)
			{
				lskillname.text = string.Empty;
			}
			if (ldescription  != null)
			{
				ldescription.text = string.Empty;
			}
			if (askillname  != null)
			{
				askillname.text = string.Empty;
			}
			if (adescription  != null)
			{
				adescription.text = string.Empty;
			}
			return;
		}
		
		// The ID is cast to uint for lookup, so a negative int wraps to a large value.
		Unit unit = GameUtility.GetGamePlayer().GetUnit((uint)unitID);

		// Both colors default to grey. If the element matches no case below, the Background sprite
		// is tinted grey.
		Color titleColor = Color.grey;
		Color descColor = Color.grey;
		switch(unit.getMetaUnit().UnitElement)
		{
		case MUnit.enumUnitElement.eBLUE	: 
			titleColor = Color.cyan;
			descColor = F_BLUE;
			m_leadertab.color = F_BLUE;
			if(m_background != null) m_background.color = F_BLUE;
			if(m_activetab != null) m_activetab.color = F_BLUE;
			if(m_backgroundSmoke1 != null) m_backgroundSmoke1.color = F_BLUE;
			if(m_backgroundSmoke2 != null) m_backgroundSmoke2.color = F_BLUE;
			break;
		case MUnit.enumUnitElement.eGREEN	: 
			titleColor = Color.green;
			descColor = F_GREEN;
			m_leadertab.color = F_GREEN;
			if(m_background != null) m_background.color = F_GREEN;
			if(m_activetab != null) m_activetab.color = F_GREEN;
			if(m_backgroundSmoke1 != null) m_backgroundSmoke1.color = F_GREEN;
			if(m_backgroundSmoke2 != null) m_backgroundSmoke2.color = F_GREEN;
			break;
		case MUnit.enumUnitElement.ePURPLE	: 
			titleColor = F_PURPLE;
			descColor = F_PURPLE;
			m_leadertab.color = F_PURPLE;
			if(m_background != null) m_background.color = F_PURPLE;
			if(m_activetab != null) m_activetab.color = F_PURPLE;
			if(m_backgroundSmoke1 != null) m_backgroundSmoke1.color = F_PURPLE;
			if(m_backgroundSmoke2 != null) m_backgroundSmoke2.color = F_PURPLE;
			break;
		case MUnit.enumUnitElement.eRED		: 
			titleColor = Color.red;
			descColor = F_RED;
			m_leadertab.color = F_RED;
			if(m_background != null) m_background.color = F_RED;
			if(m_activetab != null) m_activetab.color = F_RED;
			if(m_backgroundSmoke1 != null) m_backgroundSmoke1.color = F_RED;
			if(m_backgroundSmoke2 != null) m_backgroundSmoke2.color = F_RED;
			break;
		case MUnit.enumUnitElement.eYELLOW	: 
			titleColor = Color.yellow;
			descColor = F_YELLOW;
			m_leadertab.color = F_YELLOW;
			if(m_background != null) m_background.color = F_YELLOW;
			if(m_activetab != null) m_activetab.color = F_YELLOW;
			if(m_backgroundSmoke1 != null) m_backgroundSmoke1.color = F_YELLOW;
			if(m_backgroundSmoke2 != null) m_backgroundSmoke2.color = F_YELLOW;
			break;
		}
		// The slot's own Background sprite takes the description color of the element, not the
		// title color.
		Transform tempbkg = unitobject.transform.Find("Background");
		if(tempbkg != null)
		{
			UISprite bkgsprite = tempbkg.GetComponent<UISprite>();
			if(bkgsprite != null) bkgsprite.color = descColor;
		}
		
		if (lvl  != null)
		{
			var sbShowText = new System.Text.StringBuilder();
			sbShowText.Append( Text.Get("QUEST_PB_SQUAD_LEVEL",  TextSubjectVerbAgreement.SINGULAR) );
			sbShowText.Append(unit.GetCurrentLevel());
			string label_text = sbShowText.ToString();
			lvl.SetLocalizedText(label_text);
		}


		// Skill names go through SetLocalizedText, while descriptions are resolved with Text.Get
		// and assigned directly. A missing skill clears its text.
		MUnitMasterSkill leaderskill = unit.getMetaUnit().GetLeaderSkill();

		if (lskillname  != null && leaderskill != null)
		{
			lskillname.SetLocalizedText(leaderskill.SkillName);
		}
		else
		{
			lskillname.text = string.Empty;
		}
		
		if(ldescription  != null && leaderskill != null)
		{
			ldescription.text = Text.Get(leaderskill.SkillDescription);
		}
		else
		{
			ldescription.text = string.Empty;
		}
		
		// The active skill follows the same pattern as the leader skill above, writing to the
		// ActiveSkill and ActiveDescription labels.
		MUnitMasterSkill activeskill = unit.getMetaUnit().GetActiveSkill();
		if (lskillname  != null && activeskill != null)
		{
			askillname.SetLocalizedText(activeskill.SkillName);
		}
		else
		{
			askillname.text = string.Empty;
		}
		
		if(ldescription != null && activeskill != null)
		{
			adescription.text = Text.Get(activeskill.SkillDescription); 
		}
		else
		{
			adescription.text = string.Empty;
		}
		
		
	}
	
	/// <summary>
	/// Maps index 0 to 4 onto the five slots; any other index finds no slot, so nothing changes. A
	/// found unit in slot 0 starts its figure load without waiting, then sets the big frame, tints
	/// the background and smoke layers and writes the level. Found units in other slots show their
	/// thumbnail and level.
	/// </summary>
	private void SetUnitData(int unitID, int index, bool bSquadEdit = false)
	{
		GameObject unitobject = null;
		Unit unit = GameUtility.GetGamePlayer().GetUnit((uint)unitID);
		switch(index)
		{
		case 0: unitobject = m_unit1;break;
		case 1: unitobject = m_unit2;break;
		case 2: unitobject = m_unit3;break;
		case 3: unitobject = m_unit4;break;
		case 4: unitobject = m_unit5;break;
		}
		if (unit != null && unitobject != null)
		{
			// Only the leader slot gets an animated figure and element tint; the other slots only
			// show a thumbnail and level.
			if (index == 0)
			{
				
				LoadPrefab(m_bigframenodes[0], unit, true);
				m_bigframes[0].mainTexture = unit.getMetaUnit().GetBigFrameTexture();
				switch(unit.getMetaUnit().UnitElement)
				{
				case MUnit.enumUnitElement.eBLUE	: m_background.color = F_BLUE;
					if(m_backgroundSmoke1 != null) m_backgroundSmoke1.color = F_BLUE;
					if(m_backgroundSmoke2 != null) m_backgroundSmoke2.color = F_BLUE;
					break;
				case MUnit.enumUnitElement.eGREEN	: m_background.color = F_GREEN;
					if(m_backgroundSmoke1 != null) m_backgroundSmoke1.color = F_GREEN;
					if(m_backgroundSmoke2 != null) m_backgroundSmoke2.color = F_GREEN;
					break;
				case MUnit.enumUnitElement.ePURPLE	: m_background.color = F_PURPLE;
					if(m_backgroundSmoke1 != null) m_backgroundSmoke1.color = F_PURPLE;
					if(m_backgroundSmoke2 != null) m_backgroundSmoke2.color = F_PURPLE;
					break;
				case MUnit.enumUnitElement.eRED		: m_background.color = F_RED;
					if(m_backgroundSmoke1 != null) m_backgroundSmoke1.color = F_RED;
					if(m_backgroundSmoke2 != null) m_backgroundSmoke2.color = F_RED;
					break;
				case MUnit.enumUnitElement.eYELLOW	: m_background.color = F_YELLOW;
					if(m_backgroundSmoke1 != null) m_backgroundSmoke1.color = F_YELLOW;
					if(m_backgroundSmoke2 != null) m_backgroundSmoke2.color = F_YELLOW;
					break;
				}
				
				UILabel lvl  = unitobject.transform.Find("LvlLabel").GetComponent< UILabel >();
				if (lvl  != null)
				{
						var sbShowText = new System.Text.StringBuilder();
							sbShowText.Append( Text.Get("QUEST_PB_SQUAD_LEVEL",  TextSubjectVerbAgreement.SINGULAR));
						sbShowText.Append(unit.GetCurrentLevel());
						string label_text = sbShowText.ToString();
						lvl.SetLocalizedText(label_text);	
				}
				
			}
			else
			{
					UITexture texture = unitobject.transform.Find("Portrait").GetComponent< UITexture >();
					Texture loaded_tex = unit.GetIconThumbnailTexture();
					texture.mainTexture = loaded_tex;
					UILabel lvl = unitobject.transform.Find("Label").GetComponent< UILabel >();
					var sbShowText = new System.Text.StringBuilder();
						sbShowText.Append( Text.Get("QUEST_PB_SQUAD_LEVEL",  TextSubjectVerbAgreement.SINGULAR));
					sbShowText.Append(unit.GetCurrentLevel());
					string label_text = sbShowText.ToString();
					lvl.SetLocalizedText(label_text);
			}
		}
		else if(unit == null && unitobject != null)
		{
			if(index == 0)
			{
			}
			else
			{
				// In squad edit mode an empty slot shows the add button texture; otherwise it
				// shows the empty avatar. In both cases the frame is hidden, and the Label is
				// cleared only when a Frame child exists.
				if(bSquadEdit)
				{
					UITexture texture = unitobject.transform.Find("Portrait").GetComponent< UITexture >();
					UITexture frame = unitobject.transform.Find("Frame").GetComponent< UITexture >();
					if(texture != null)
					{
						Texture loaded_tex = Resources.Load("Textures/UnitThumbNails/btn_add") as Texture;
						texture.mainTexture = loaded_tex;
					}
					if(frame != null)
					{
						frame.enabled = false;
						UILabel lvl = unitobject.transform.Find("Label").GetComponent< UILabel >();
						lvl.text = string.Empty;
					}
				}
				else
				{
					UITexture texture = unitobject.transform.Find("Portrait").GetComponent< UITexture >();
					UITexture frame = unitobject.transform.Find("Frame").GetComponent< UITexture >();
					if(texture != null)
					{
						Texture loaded_tex = Resources.Load("Textures/UnitThumbNails/avatar_empty") as Texture;
						texture.mainTexture = loaded_tex;
					}
					if(frame != null)
					{
						frame.enabled = false;
						UILabel lvl = unitobject.transform.Find("Label").GetComponent< UILabel >();
						lvl.text = string.Empty;
					}
					
				}
			}
		}
	}

	/// <summary>
	/// Coroutine version of SetData. Each slot becomes a SetUnitDataFlow task in one ParallelTasks
	/// group tied to UnitAssetService. The tasks are added with their list index, started together
	/// and awaited as a group, so when this returns the leader figure has been spawned and the
	/// background tinted.
	/// </summary>
	public IEnumerator SetDataFlow(List<int> unitIDs, bool bSquadEdit = false)
	{
		if(m_currentLeader)
			Destroy(m_currentLeader);
		
		
		int count = 0;
		var mainTask = new ParallelTasks(Service.Get<UnitAssetService>());
		foreach(int unitID in unitIDs)
		{
			mainTask.addTask(SetUnitDataFlow(unitID, count, bSquadEdit));
			count++;
		}
		
		mainTask.Start();
		yield return mainTask.UntilDone;
	}

	
	/// <summary>
	/// Awaitable wrapper around _LoadPrefab. It runs the task on the asset service rather than on
	/// this component and waits for it; a null node is logged and the coroutine ends at once.
	/// </summary>
	private IEnumerator LoadPrefabFlow(Transform node, Unit unit, bool isLeader = false)
	{
		if (node == null)
		{
			D.Error("Parent not found");
			yield break;
		}
		
		yield return Service.Get<UnitAssetService>().StartTask(_LoadPrefab(node, unit, isLeader)).UntilDone;
	}

	/// <summary>
	/// Same slot logic as SetUnitData, except the leader slot waits for its figure before setting
	/// the frame texture and tint. Small slots also write their level with plain .text instead of
	/// SetLocalizedText.
	/// </summary>
	private IEnumerator SetUnitDataFlow(int unitID, int index, bool bSquadEdit = false)
	{
		GameObject unitobject = null;
		Unit unit = GameUtility.GetGamePlayer().GetUnit((uint)unitID);
		switch(index)
		{
		case 0: unitobject = m_unit1;break;
		case 1: unitobject = m_unit2;break;
		case 2: unitobject = m_unit3;break;
		case 3: unitobject = m_unit4;break;
		case 4: unitobject = m_unit5;break;
		}
		if (unit != null && unitobject != null)
		{
			if (index == 0)
			{
				// Waiting here means the frame texture, colors and level label are set only after
				// the figure exists, or after _LoadPrefab has logged that it could not.
				yield return Service.Get<UnitAssetService>().StartTask(LoadPrefabFlow(m_bigframenodes[0], unit, true)).UntilDone;
				m_bigframes[0].mainTexture = unit.getMetaUnit().GetBigFrameTexture();
				switch(unit.getMetaUnit().UnitElement)
				{
				case MUnit.enumUnitElement.eBLUE	: m_background.color = F_BLUE;
					if(m_backgroundSmoke1 != null) m_backgroundSmoke1.color = F_BLUE;
					if(m_backgroundSmoke2 != null) m_backgroundSmoke2.color = F_BLUE;
					break;
				case MUnit.enumUnitElement.eGREEN	: m_background.color = F_GREEN;
					if(m_backgroundSmoke1 != null) m_backgroundSmoke1.color = F_GREEN;
					if(m_backgroundSmoke2 != null) m_backgroundSmoke2.color = F_GREEN;
					break;
				case MUnit.enumUnitElement.ePURPLE	: m_background.color = F_PURPLE;
					if(m_backgroundSmoke1 != null) m_backgroundSmoke1.color = F_PURPLE;
					if(m_backgroundSmoke2 != null) m_backgroundSmoke2.color = F_PURPLE;
					break;
				case MUnit.enumUnitElement.eRED		: m_background.color = F_RED;
					if(m_backgroundSmoke1 != null) m_backgroundSmoke1.color = F_RED;
					if(m_backgroundSmoke2 != null) m_backgroundSmoke2.color = F_RED;
					break;
				case MUnit.enumUnitElement.eYELLOW	: m_background.color = F_YELLOW;
					if(m_backgroundSmoke1 != null) m_backgroundSmoke1.color = F_YELLOW;
					if(m_backgroundSmoke2 != null) m_backgroundSmoke2.color = F_YELLOW;
					break;
				}
				
				UILabel lvl  = unitobject.transform.Find("LvlLabel").GetComponent< UILabel >();
				if (lvl  != null)
				{
					var sbShowText = new System.Text.StringBuilder();
						sbShowText.Append( Text.Get("QUEST_PB_SQUAD_LEVEL",  TextSubjectVerbAgreement.SINGULAR));
					sbShowText.Append(unit.GetCurrentLevel());
					string label_text = sbShowText.ToString();
					lvl.SetLocalizedText(label_text);
				}
				
			}
			else
			{
					UITexture texture = unitobject.transform.Find("Portrait").GetComponent< UITexture >();
					Texture loaded_tex = unit.GetIconThumbnailTexture();
					texture.mainTexture = loaded_tex;
					UILabel lvl = unitobject.transform.Find("Label").GetComponent< UILabel >();
					var sbShowText = new System.Text.StringBuilder();
						sbShowText.Append( Text.Get("QUEST_PB_SQUAD_LEVEL",  TextSubjectVerbAgreement.SINGULAR));
					sbShowText.Append(unit.GetCurrentLevel());
					string label_text = sbShowText.ToString();
					lvl.text = label_text;
			}
		}
		else if(unit == null && unitobject != null)
		{
			if(index == 0)
			{
			}
			else
			{
				if(bSquadEdit)
				{
					UITexture texture = unitobject.transform.Find("Portrait").GetComponent< UITexture >();
					UITexture frame = unitobject.transform.Find("Frame").GetComponent< UITexture >();
					if(texture != null)
					{
						Texture loaded_tex = Resources.Load("Textures/UnitThumbNails/btn_add") as Texture;
						texture.mainTexture = loaded_tex;
					}
					if(frame != null)
					{
						frame.enabled = false;
						UILabel lvl = unitobject.transform.Find("Label").GetComponent< UILabel >();
						lvl.text = string.Empty;
					}
				}
				else
				{
					UITexture texture = unitobject.transform.Find("Portrait").GetComponent< UITexture >();
					UITexture frame = unitobject.transform.Find("Frame").GetComponent< UITexture >();
					if(texture != null)
					{
						Texture loaded_tex = Resources.Load("Textures/UnitThumbNails/avatar_empty") as Texture;
						texture.mainTexture = loaded_tex;
					}
					if(frame != null)
					{
						frame.enabled = false;
						UILabel lvl = unitobject.transform.Find("Label").GetComponent< UILabel >();
						lvl.text = string.Empty;
					}
					
				}
			}
		}
		// Yields one frame at the end, so the ParallelTasks group sees every slot task finish at
		// least a frame after it started.
		yield return null;
	}


	/// <summary>
	/// Coroutine version of SetAllyData: it waits for the ally figure before setting the frame, and
	/// also tints both ally smoke layers. A null leaderCard skips straight to the final one-frame
	/// yield after removing the old ally figure.
	/// </summary>
	public IEnumerator SetAllyDataFlow(SocialPlayer data) 
	{ 
		if(m_allyUnit)
			Destroy(m_allyUnit);
		
		if(data.leaderCard != null)
		{
			// LoadPrefabFlow defaults isLeader to false, so the spawned figure lands in
			// m_allyUnit.
			yield return Service.Get<UnitAssetService>().StartTask(LoadPrefabFlow(m_bigframenodes[1], data.leaderCard)).UntilDone;
			m_bigframes[1].mainTexture = data.leaderCard.getMetaUnit().GetBigFrameTexture();
			
			switch(data.leaderCard.getMetaUnit().UnitElement)
			{
			case MUnit.enumUnitElement.eBLUE	: 
				m_backgroundally.color = F_BLUE;
				if(m_backgroundSmokeAlly1 != null) m_backgroundSmokeAlly1.color = F_BLUE;
				if(m_backgroundSmokeAlly2 != null) m_backgroundSmokeAlly2.color = F_BLUE;
				break;
			case MUnit.enumUnitElement.eGREEN	: m_backgroundally.color = F_GREEN;
				if(m_backgroundSmokeAlly1 != null) m_backgroundSmokeAlly1.color = F_GREEN;
				if(m_backgroundSmokeAlly2 != null) m_backgroundSmokeAlly2.color = F_GREEN;
				break;
			case MUnit.enumUnitElement.ePURPLE	: m_backgroundally.color = F_PURPLE;
				if(m_backgroundSmokeAlly1 != null) m_backgroundSmokeAlly1.color = F_PURPLE;
				if(m_backgroundSmokeAlly2 != null) m_backgroundSmokeAlly2.color = F_PURPLE;
				break;
			case MUnit.enumUnitElement.eRED		: m_backgroundally.color = F_RED;
				if(m_backgroundSmokeAlly1 != null) m_backgroundSmokeAlly1.color = F_RED;
				if(m_backgroundSmokeAlly2 != null) m_backgroundSmokeAlly2.color = F_RED;
				break;
			case MUnit.enumUnitElement.eYELLOW	: m_backgroundally.color = F_YELLOW;
				if(m_backgroundSmokeAlly1 != null) m_backgroundSmokeAlly1.color = F_YELLOW;
				if(m_backgroundSmokeAlly2 != null) m_backgroundSmokeAlly2.color = F_YELLOW;
				break;
			}
			
			UILabel label = m_unit_ally.transform.Find("LvlLabel").GetComponent<UILabel>();
			if( label != null )
			{
				var sbShowText = new System.Text.StringBuilder();
					sbShowText.Append( Text.Get("QUEST_PB_SQUAD_LEVEL",  TextSubjectVerbAgreement.SINGULAR));
				sbShowText.Append(data.leaderCard.GetCurrentLevel());
				string label_text = sbShowText.ToString();
				label.SetLocalizedText(label_text);				
			}
		}
		yield return null;
	}
	


}
