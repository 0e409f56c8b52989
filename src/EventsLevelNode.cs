/*
 * Draws one stage row of the event list. SetData fills the cost, name and wave labels, and the
 * caller then picks exactly one of SetNew, SetStars or SetLock. Each of these sets the stars, the
 * NEW badge and the lock together. The stored location is handed back through GetData on a level
 * click. The info click writes the row's event and location into QuestStatus and opens the level
 * info popup.
 */
using UnityEngine;

using EvbeDor;

using UnityExtensions;

public class EventsLevelNode : MonoBehaviour
{
	[SerializeField] private UILabel m_cost;
	[SerializeField] private UILabel m_enter_label;
	[SerializeField] private UILabel m_name;
	[SerializeField] private UILabel m_wave_count;
	[SerializeField] private UISprite m_new;
	[SerializeField] private UILabel m_new_text;
	[SerializeField] private GameObject m_lock;
	[SerializeField] private UISprite m_star1;
	[SerializeField] private UISprite m_star2;
	[SerializeField] private UISprite m_star3;
	[SerializeField] private BoxCollider m_collider;
	[SerializeField] private BoxCollider m_infoCollider;

	private MEventLocationData m_data;
	private MEventData m_event_data;

	private readonly string STAR_YES = "star_orange";

	/// <summary>
	/// Set in Awake, or by SetStars when that runs first on a row that is not yet active.
	/// </summary>
	private QuestService m_service;
	/// <summary>
	/// Runs when the row first becomes active. The NEW badge is widened to the localized text plus
	/// 20, so a 60-wide label gives an 80-wide badge; a width of zero keeps the prefab scale.
	/// </summary>
	private void Awake()
	{
		m_service = Service.Get<QuestService>();
		m_new_text.SetLocalizedText("BM_UDD_NEW");
		float new_width = m_new_text.GetLabelWidth();
		if (new_width > 0)
		{
			m_new.transform.localScale = new Vector3(new_width + 20, m_new.transform.localScale.y, m_new.transform.localScale.z);
		}
		m_enter_label.SetLocalizedText("QUEST_NODE_ENTER_BTN");
		
	}

	/// <summary>
	/// Only fills the labels; the look is chosen by a later state call.
	/// </summary>
	public void SetData(MEventLocationData data, MEventData event_data)
	{
		m_data = data;
		m_event_data = event_data;
		m_cost.text = data.Stamina.ToString();
		m_name.SetLocalizedText(data.Name);
		// The count is followed by the localized waves word, e.g. 3 and the text for EVENT_WAVES.
		m_wave_count.SetLocalizedText(data.WaveCount.ToString()+" "+Text.Get("EVENT_WAVES"));
	}

	public void SetNew()
	{
		D.Log("Set new "+m_data.LocationId);

		m_new.alpha = 1.0f;
		m_new_text.alpha = 1.0f;
		m_star1.alpha = 0;
		m_star2.alpha = 0;
		m_star3.alpha = 0;
		m_lock.SetActive(false);
	}

	public void SetStars()
	{
		D.Log("Set stars "+m_data.LocationId);
		// A row cloned from an inactive template has not run Awake yet, so the service may still
		// be unset here.
		if(m_service == null)
		{
			m_service = Service.Get<QuestService>();
		}
		m_star1.alpha = 1.0f;
		m_star2.alpha = 1.0f;
		m_star3.alpha = 1.0f;
		m_new.alpha = 0;
		m_new_text.alpha = 0;
		m_lock.SetActive(false);
		// Reward level 2 turns the first two stars orange. Stars above the level keep the sprite
		// the prefab gives them.
		int level = m_service.GetRewardLevel(m_data.LocationId);
		if (level > 0)
		{
			m_star1.spriteName = STAR_YES;
		}
		if (level > 1)
		{
			m_star2.spriteName = STAR_YES;
		}
		if (level > 2)
		{
			m_star3.spriteName = STAR_YES;
		}
	}

	public void SetLock()
	{
		m_star1.alpha = 0;
		m_star2.alpha = 0;
		m_star3.alpha = 0;
		m_new.alpha = 0;
		m_new_text.alpha = 0;
		D.Log("Set lock "+m_data.LocationId);
		// Both colliders are turned off, so a locked row takes neither level clicks nor info
		// clicks.
		m_collider.enabled = false;
		m_infoCollider.enabled = false;
		m_lock.SetActive(true);
	}
	
	public MEventLocationData GetData()
	{
		return m_data;
	}

	private void OnInfoClick()
	{
		// Sets the same QuestStatus fields as a level click, but opens level info instead of
		// battle select.
		QuestStatus.isEvent = true;
		QuestStatus.m_selected_event = m_event_data;
		QuestStatus.m_selected_location_data = m_data;
		QuestStatus.m_currentlID = (SecureUInt)m_data.LocationId ;
		Service.Get<PopupService>().ShowLevelInfo();
	}
}
