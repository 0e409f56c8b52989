/*
 * Draws one quest map node from its stage data. SetLevelData stores the stage before SetNodeColor
 * reads it to pick the sprite from the mobs' element flags and the node id. Stars, the new badge
 * and dimming follow QuestService answers. The service is fetched in Awake. Unlock, StarsFadeIn
 * and sheenFlow animate the node later. SetBuildingData reuses the node and shows or hides it by
 * unlock state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;

public class HQuestNode : MonoBehaviour {
	public const string NEW_SPRITE          = "round_nodes_green";
	public const string NEW_SPRITE_HL       = "round_nodes_highlight_green";

	public const string COMPLETE_SPRITE     = "round_nodes_blue";
	public const string COMPLETE_SPRITE_HL  = "round_nodes_blue_hl";

	[SerializeField]	private UISprite m_lock;
	[SerializeField]	private UISprite m_background;
	[SerializeField]	private UILabel m_name;
	[SerializeField]	private UISprite m_star1;
	[SerializeField]	private UISprite m_star2;
	[SerializeField]	private UISprite m_star3;
	[SerializeField]	private GameObject m_starRoot;
	[SerializeField]	private UISprite m_new;
	[SerializeField]	private UILabel m_new_text;
	[SerializeField]	private float	m_sheenDelay = 0.5f;

	/// <summary>
	/// Building display modes, checked in this order; with the defaults only visibility applies, so
	/// a locked building hides the whole node.
	/// </summary>
	private bool	bByColorCode	= false;
	private bool	bByLock			= false;
	private bool	bByVisibility	= true;

	QuestService	m_service;
	MLevelStats		m_level;

	private EvbeDor.Task	m_sheenTask;

	/// <summary>
	/// The indexer lookup throws KeyNotFoundException for an element without an entry; value 0 is
	/// the marker SetNodeColor uses for several elements.
	/// </summary>
	public static string GenerateBossNode(MUnit.enumUnitElement pElement) {
		Dictionary<MUnit.enumUnitElement, string> elements = new Dictionary<MUnit.enumUnitElement, string>() {
			{MUnit.enumUnitElement.eGREEN, "green"},
			{MUnit.enumUnitElement.eRED, "red"},
			{MUnit.enumUnitElement.eBLUE, "blue"},
			{MUnit.enumUnitElement.ePURPLE, "purple"},
			{MUnit.enumUnitElement.eYELLOW, "yellow"},
			{(MUnit.enumUnitElement)0, "multi"},
		};
		return "round_boss_" + elements[pElement];
	}

	void Awake() {
		m_service = Service.Get<QuestService>();
	}

	public MLevelStats GetLevelData() {
		return m_level;
	}

	private void SetNodeColor() {
		// Quest nodes
		//  - Plain: normal node              => stageID % 5 != 0
		//  - Boss:  boss node (5th)          => stageID % 5 == 0
		//  - Green, Red, Blue, Purple, Yellow: main element of mobs
		//  - Multi: multiple main elements of mobs

		string sprite_name;

		// Check the main element of mobs
		var unit_element_flag = m_level.getMobElementFlags();
		MUnit.enumUnitElement main_element1 = MUnit.enumUnitElement.eNoElement;
		// Scans bits 1 to 8; each such bit is at least 2, so the > 1 test means the bit is set.
		// Bit i maps to element value i + 1, so flags 4 give value 3, and a second set bit
		// switches to 0 for multi.
		for(int i = 0; ++i < 9; ) {
			if((unit_element_flag & (1 << i)) > 1) {
				if(main_element1 == MUnit.enumUnitElement.eNoElement) {
					main_element1 = (MUnit.enumUnitElement)i + 1;
				} else {
					main_element1 = (MUnit.enumUnitElement)0;
					break;
				}
			}
		}
		sprite_name = GenerateBossNode(main_element1);

		// For boss stage
		if(m_level.NodeId % 5 == 0) {
			// Enlarge 130%
			m_background.transform.localScale = new Vector3(130, 130, m_background.transform.localScale.z);
		}
		else {
			// Non-boss ids such as 7 get the _normal variant; ids such as 10 keep the boss sprite
			// and an absolute scale of 130.
			sprite_name += "_normal";
		}

		m_background.spriteName = sprite_name;
		m_background.GetComponent<UISprite>().spriteName = sprite_name;
	}

	public void SetLevelData(MLevelStats level, bool hasFriend, GameObject line) {
		m_level = level;

		SetNodeColor();

		m_lock.alpha = 0;

		m_new.gameObject.SetActive(false);
		string new_text = "BM_UDD_NEW";
		m_new_text.SetLocalizedText(new_text);
		float new_text_width = m_new_text.GetLabelWidth();
		if(new_text_width > 0) {
			// Widens the badge to the localized text plus 20 units of padding, keeping y and z.
			m_new.transform.localScale = new Vector3(new_text_width + 20, m_new.transform.localScale.y, m_new.transform.localScale.z);	
		}
		m_new_text.gameObject.SetActive(false);

		m_name.text = Text.Get(level.StageName, TextSubjectVerbAgreement.SINGULAR);
		int rewardLevel = m_service.GetRewardLevel(level.ID);
		ParentZone zone = m_service.GetZone();
		// All three stars are faded to 0 first because ShowStars only touches the first n;
		// completed stages then show rewardLevel stars at full alpha.
		ShowStars(3, 0);
		if (m_service.CheckLevelCompleted(level.ID)) {
			ShowStars(rewardLevel, 1);
		}
		// Reachable nodes are not reset to full alpha here.
		if(!m_service.IsReachableQuest(level.ID)) {
			float dimLevel = 0.3F;

			if(line != null) {
				line.SetActive(false);
			}
			if(null != m_starRoot) {
				m_starRoot.SetActive(false);
			}
			m_name.alpha = dimLevel;
			m_background.alpha = dimLevel;
		}
	}

	public void SetBuildingData(uint buildingId) {
		// Needs m_level already set, since SetNodeColor reads it.
		SetNodeColor();
		m_name.text = buildingId.ToString();
		m_lock.gameObject.SetActive(false);
		if (m_service.CheckBuildingUnlocked(buildingId)) {
			if(bByColorCode) {
			}
			else {
				if(bByLock) {
					m_lock.gameObject.SetActive(false);
				} else if(bByVisibility) {
					gameObject.SetActive(true);
				}
			}
		} else {
			if(bByColorCode) {
			}
			else {
				if(bByLock) {
					m_lock.gameObject.SetActive(true);
				} else if(bByVisibility) {
					gameObject.SetActive(false);
				}
			}
		}
	}
	public void Clicked() {
		if (m_new != null) {
			m_new.gameObject.SetActive(false);
			m_new_text.gameObject.SetActive(false);
		}
		else {
			D.Warn("m_new == null");
		}
	}


	public void toggleSheenNode() {
	}

	public IEnumerator sheenFlow() {
		UISpriteAnimation animator = m_background.GetComponent<UISpriteAnimation>();
		animator.enabled = true;
		// Repeats until the coroutine is stopped: replay the sprite animation, wait for it to end,
		// then pause m_sheenDelay seconds.
		while(true) {
			animator.Reset();
			while(animator.isPlaying) {
				yield return null;
			}

			yield return new WaitForSeconds(this.m_sheenDelay);
		}
	}

	public IEnumerator Unlock() {
		if (m_new != null) {

			m_new.gameObject.SetActive(true);
			m_new_text.gameObject.SetActive(true);
			// Each call adds another NotificationAnimator to the badge objects.
			m_new.gameObject.AddComponent<NotificationAnimator>();
			m_new_text.gameObject.AddComponent<NotificationAnimator>();

		}
		yield return null;
	}

	public IEnumerator StarsFadeIn() {
		if (m_level != null) { 
			float alpha = 0;
			int stars = m_service.GetRewardLevel(m_level.ID);
			// Alpha grows by the frame time, so the fade lasts about one second; the call after
			// the loop sets the final alpha to exactly 1.
			while (alpha < 1.0f) {
				ShowStars(stars, alpha);
				alpha += Time.deltaTime;
				yield return null;
			}
			ShowStars(stars, 1.0f);
		}
		yield return null;
	}

	/// <summary>
	/// Sets only the first stars sprites: 2 sets star1 and star2 and leaves star3 unchanged.
	/// </summary>
	private void ShowStars(int stars, float alpha) {
		if (stars > 0)
			m_star1.alpha = alpha;

		if (stars > 1)
			m_star2.alpha = alpha;

		if (stars > 2)
			m_star3.alpha = alpha;
	}
}
