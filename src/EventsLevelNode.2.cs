/*
 * Displays one event location. Awake localizes the labels and sizes the new badge. SetData stores
 * the location and event and fills in cost, name and wave count, and EventsLevelHandler then calls
 * one of SetNew, SetStars or SetLock. Those three read m_data, so SetData must run first.
 * OnInfoClick records the same QuestStatus selection as a level click and opens the level info
 * popup.
 */
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class EventsLevelNode : MonoBehaviour
{
	[SerializeField]
	private UILabel m_cost;
	
	[SerializeField]
	private UILabel m_enter_label;
	
	[SerializeField]
	private UILabel m_name;
	
	[SerializeField]
	private UILabel m_wave_count;
	
	[SerializeField]
	private UISprite m_new;
	
	[SerializeField]
	private UILabel m_new_text;
	
	[SerializeField]
	private GameObject m_lock;
	
	[SerializeField]
	private UISprite m_star1;
	
	[SerializeField]
	private UISprite m_star2;
	
	[SerializeField]
	private UISprite m_star3;
	
	[SerializeField]
	private BoxCollider m_collider;
	
	[SerializeField]
	private BoxCollider m_infoCollider;

	private readonly string STAR_YES = "star_orange";
	
	private MEventLocationData m_data;
    private MEventData m_event_data;
	private QuestService m_service;
	
	private void Awake()
	{
    	m_service = Service.Get<QuestService>();
		m_new_text.SetLocalizedText("BM_UDD_NEW");
		float width =  m_new_text.GetLabelWidth();
        if (width > 0.0f)
        {
            // The badge is widened to the label width plus 20, so a width of 60 gives an x scale
            // of 80. A zero width keeps the prefab scale.
            m_new.transform.localScale = new Vector3(width + 20.0f, m_new.transform.localScale.y, m_new.transform.localScale.z);
        }
		
		m_enter_label.SetLocalizedText("QUEST_NODE_ENTER_BTN");
	}
	
	public void SetData(MEventLocationData data, MEventData event_data)
	{
		m_data = data;	
        m_event_data = event_data;
		m_cost.text = data.Stamina.ToString();
		m_name.SetLocalizedText(data.Name);
		m_wave_count.SetLocalizedText(data.WaveCount.ToString() + " " + Text.Get("EVENT_WAVES", TextSubjectVerbAgreement.SINGULAR));
	}
	
	public void SetNew()
	{
		D.Log( "Set new " + m_data.LocationId );
		m_new.alpha = 1.0f;
		m_new_text.alpha = 1.0f;
		m_star1.alpha = 0.0f;
		m_star2.alpha = 0.0f;
		m_star3.alpha = 0.0f;
		m_lock.SetActive(false);
	}
	
	public void SetStars()
	{
		D.Log( "Set stars " + m_data.LocationId );
		// Nodes are configured while still inactive, before Unity runs Awake, so the service may
		// not have been fetched yet.
		if (m_service == null)
		{
			m_service = Service.Get<QuestService>();	
		}
		m_star1.alpha = 1.0f;
		m_star2.alpha = 1.0f;
		m_star3.alpha = 1.0f;
		m_new.alpha = 0.0f;
		m_new_text.alpha = 0.0f;
		m_lock.SetActive(false);
		
		// Each threshold recolours one more star. Level 2 turns the first two orange and leaves
		// the third sprite unchanged.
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
		m_star1.alpha = 0.0f;
		m_star2.alpha = 0.0f;
		m_star3.alpha = 0.0f;
		m_new.alpha = 0.0f;
		m_new_text.alpha = 0.0f;
		D.Log( "Set lock " + m_data.LocationId );
		// Both colliders are disabled, so a locked node can be neither entered nor inspected.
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
		QuestStatus.isEvent = true;
        QuestStatus.m_selected_event = m_event_data;
		QuestStatus.m_selected_location_data = m_data;
		QuestStatus.m_currentlID = m_data.LocationId;
		Service.Get<PopupService>().ShowLevelInfo();
	}
}
