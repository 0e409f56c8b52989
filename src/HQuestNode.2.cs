/*
 * Shows one quest map node: its number label, its three star sprites, its background sprite, a
 * lock and a "new" badge. The state comes from the QuestService fetched in Awake, so SetLevelData
 * and SetBuildingData must run after Awake. SetLevelData shows earned stars and starts a looping
 * sheen on levels not yet completed. It also dims or hides nodes the player has not reached.
 * Unlock and StarsFadeIn are coroutines that callers run to show the badge and to fade the stars
 * in.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using Rcserilization.ConfigData;
using EvbeDor;
using UnityExtensions;

public class HQuestNode : MonoBehaviour
{
	[SerializeField]private UISprite m_lock;
	
	[SerializeField] private UISprite m_background;
	
	[SerializeField] private UILabel m_name;
	
	[SerializeField] private UISprite m_star1;
	[SerializeField] private UISprite m_star2;
	[SerializeField] private UISprite m_star3;
	
	[SerializeField] private UISprite m_new;
	[SerializeField] private UILabel m_new_text;
	
	[SerializeField] private float m_sheenDelay = 0.5f;
	
	/// <summary>
	/// SetBuildingData applies only the first of these modes that is set, checked in the order
	/// color code, lock, visibility; only visibility starts true.
	/// </summary>
	private bool bByColorCode;
	private bool bByLock;
	private bool bByVisibility = true;
	
	private QuestService m_service;
	MLevelStats m_level;
	
	Task m_sheenTask;
	
	public const string NEW_SPRITE = "round_nodes_green";
	public const string NEW_SPRITE_HL = "round_nodes_highlight_green";
	
	public const string COMPLETE_SPRITE = "round_nodes_blue";
	public const string COMPLETE_SPRITE_HL = "round_nodes_blue_hl";
	
	void Awake()
	{
		m_service = Service.Get<QuestService>();
	}
	
	public MLevelStats GetLevelData()
	{
		return m_level;
	}
	
	public void SetLevelData(MLevelStats level, bool hasFriend, GameObject line)
	{
		m_level = level;
		
		m_background.spriteName = COMPLETE_SPRITE;
		UISprite back = m_background.GetComponent<UISprite>();
		back.spriteName = COMPLETE_SPRITE;
		
		m_lock.alpha = 0.0f;
		
		m_new.gameObject.SetActive(false);
		m_new_text.SetLocalizedText("BM_UDD_NEW");
		float width = m_new_text.GetLabelWidth();
		// Stretches the badge to the localized label width plus 20 units; a width of zero leaves
		// its scale unchanged.
		if(width > 0.0f)
		{
			m_new.transform.localScale = new Vector3(width + 20.0f, m_new.transform.localScale.y, m_new.transform.localScale.z);
		}
		m_new_text.gameObject.SetActive(false);
		
		m_name.text = level.NodeId.ToString();
		
		int star = m_service.GetRewardLevel(level.ID);
		
		// All three stars are hidden first, then the earned ones are shown at full alpha, except
		// when this level was the previously reached quest and the reached quest has since
		// changed; that case leaves them for StarsFadeIn.
		ShowStars(3, 0.0f);
		if (((m_service.GetZone().reached_quest_id == m_service.GetZone().prev_reached_quest_id) || (m_service.GetZone().prev_reached_quest_id != level.ID)))
		{
			ShowStars(star, 1.0f);
		}
		
		if (!m_service.CheckLevelCompleted(level.ID))
		{
			m_sheenTask = this.StartTask(sheenFlow());
		}
		
		if (m_service.CheckLevelCompleted(level.ID) || m_service.IsReachedQuest(level.ID))
		{
			// show
		}
		else
		{
			// too far
			if (hasFriend)
			{
				m_name.alpha = 0.3f;
				m_background.alpha = 0.3f;
			}
			else
			{
				// With no friend on it, a node the player has not reached is hidden outright
				// instead of dimmed to 0.3 alpha.
				gameObject.SetActive(false);
			}
			
			if (line != null)
			{
				line.SetActive(false);
			}
		}
	}
	
	public void SetBuildingData(uint buildingId)
	{		
		m_background.spriteName = COMPLETE_SPRITE;
		m_name.text = buildingId.ToString();
		
		m_lock.gameObject.SetActive(false);
		
		if(m_service.CheckBuildingUnlocked(buildingId))
		{
			if (bByColorCode)
			{
				m_background.spriteName = COMPLETE_SPRITE;
			}
			else if (bByLock)
			{
				m_background.spriteName = COMPLETE_SPRITE;
				m_lock.gameObject.SetActive(false);
			}
			else if (bByVisibility)
			{
				gameObject.SetActive(true);
			}
		}
		else
		{
			if (bByColorCode)
			{
				m_background.spriteName = NEW_SPRITE;
			}
			else if (bByLock)
			{
				m_background.spriteName = NEW_SPRITE;
				m_lock.gameObject.SetActive(true);
			}
			else if (bByVisibility)
			{
				gameObject.SetActive(false);
			}
		}
	}

	public void Clicked()
	{
		if (m_new != null)
		{
			m_new.gameObject.SetActive(false);
			m_new_text.gameObject.SetActive(false);
		}
	}
	
	public void toggleSheenNode()
	{
		// The highlight sprite marks a sheen paused by this method, so a second call on a paused
		// node restarts the loop.
		if(m_background.GetComponent<UISpriteAnimation>().enabled)
		{
			m_background.GetComponent<UISpriteAnimation>().enabled = false;
			if(m_sheenTask != null && m_sheenTask.Running)
			{
				m_sheenTask.Kill();
				m_sheenTask = null;
			}
			
			m_background.GetComponent<UISprite>().spriteName = NEW_SPRITE_HL;
		}
		else if(m_background.GetComponent<UISprite>().spriteName == NEW_SPRITE_HL)
		{
			m_sheenTask = this.StartTask(sheenFlow());
		}
	}
	
	public IEnumerator sheenFlow()
	{
		UISpriteAnimation animator = m_background.GetComponent<UISpriteAnimation>();
		animator.enabled = true;
		
		// Repeats until the task is killed: replay the animation, wait for it to finish, then
		// pause m_sheenDelay seconds, 0.5 by default.
		while (true)
		{
			// reset animator
			animator.Reset();
			
			// wait till its done
			while (animator.isPlaying)
				yield return null;
			
			yield return new WaitForSeconds(m_sheenDelay);
		}
	}
	
	public IEnumerator Unlock()
	{
		if (m_new != null)
		{
			m_new.gameObject.SetActive(true);
			m_new_text.gameObject.SetActive(true);
			
			m_new.gameObject.AddComponent<NotificationAnimator>();
			m_new_text.gameObject.AddComponent<NotificationAnimator>();
		}
		
		yield return null;
	}

	public IEnumerator StarsFadeIn()
	{
		if (m_level != null)
		{
			int stars = m_service.GetRewardLevel(m_level.ID);
			
			float alpha = 0.0f;
			// Alpha grows by frame time, so the fade lasts about one second; the call after the
			// loop sets exactly 1 in case the last step stopped short.
			while (alpha < 1.0f)
			{
				ShowStars(stars, alpha);
				alpha += Time.deltaTime;
				yield return null;
			}
			ShowStars(stars, 1.0f);
		}
		
		yield return null;
	}

	void ShowStars(int stars, float alpha)
	{
		// Only the first stars sprites change, so 2 sets star1 and star2 and leaves star3 as it
		// was.
		if(stars>0)m_star1.alpha = alpha;
		if(stars>1)m_star2.alpha = alpha;
		if(stars>2)m_star3.alpha = alpha;
	}
}
