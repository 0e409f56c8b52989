/*
 * Builds the list screen for one event's stages and starts a battle from it. SetData clones a
 * hidden template row for each location, stacks the clones downward and sets each row to new,
 * starred or locked by comparing it with the player's current location. Clicking a row runs the
 * stamina check, then writes the chosen event and location into the static QuestStatus and opens
 * the battle select popup. If the check fails it can leave m_launchShop set, so the next
 * OnIAPListOpen from ShopService opens the IAP-only shop. The cancel button and the Android back
 * button both clear the event selection and close the popup.
 */
using UnityEngine;

using EvbeDor;

using UnityExtensions;
public class EventsLevelHandler : MonoBehaviour
{
	[SerializeField] private GameObject m_event_node;
	[SerializeField] private UILabel m_title;
	[SerializeField] private GameObject m_list;
	/// <summary>
	/// Distance between stacked rows: the row with index 2 sits 270 units below the template.
	/// </summary>
	private readonly Vector3 NODE_OFFSET = new Vector3(0, -135, 0);
	/// <summary>
	/// Takes the out value of BattleReqCheck and is cleared once the shop opens, so only a click
	/// that failed the check opens the shop.
	/// </summary>
	private bool m_launchShop=false;
	private MEventData m_event_data;
	
	private MEventLocationData m_selected_location_data;
	/// <summary>
	/// The handlers are attached only while the screen is enabled. OnDisable removes them again, so
	/// a hidden screen neither opens the shop nor reacts to back presses.
	/// </summary>
	private void OnEnable()
	{		
		ShopService.OnIAPListOpen+=OnIAPListLaunch;

        ADUtilServiceManager.onAndroidBackClicked+=OnAndroidBack;

	}
	private void OnDisable()
	{		
		ShopService.OnIAPListOpen-=OnIAPListLaunch;

        ADUtilServiceManager.onAndroidBackClicked-=OnAndroidBack;
	}
	private void OnIAPListLaunch(params object[] param)
	{
		if(m_launchShop)
		{
			Service.Get<IAPService>().launchLocation = "event_quest";
			Service.Get<PopupService>().ShowShopPopup(ShopState.ShopStateIAPOnly,HUDHandler.HUDTabs.QuestTab);
			m_launchShop=false;
		}
	}
	private void Awake()
	{
		// The template is only a source for clones; each clone is activated after its state has
		// been set.
		m_event_node.SetActive(false);
	    m_launchShop=false;
		
		// The title and the list move up by half of the amount the root screen exceeds the
		// designed height. With 176 units extra they move up 88.
		m_title.transform.localPosition = m_title.transform.localPosition+new Vector3(0,((float)EvbeDorUtilities.RootScreenHeight()-EvbeDorUtilities.designedHeight)*0.5f,0);
		m_list.transform.localPosition = m_list.transform.localPosition+new Vector3(0,((float)EvbeDorUtilities.RootScreenHeight()-EvbeDorUtilities.designedHeight)*0.5f,0);
		var clipRange = m_list.GetComponent<UIPanel>().clipRange;
		// The clip centre drops by the same half and its height grows by the full extra. Because
		// the panel itself moved up, the visible window keeps its on-screen centre and, in the
		// example, reaches 88 units further in each direction. The height is then rounded up to a
		// whole unit.
		clipRange.y-=((float)EvbeDorUtilities.RootScreenHeight()-EvbeDorUtilities.designedHeight)*0.5f;
		clipRange.w+=((float)EvbeDorUtilities.RootScreenHeight()-EvbeDorUtilities.designedHeight);
		clipRange.w=Mathf.Ceil(clipRange.w);

		m_list.GetComponent<UIPanel>().clipRange=clipRange;

	}
	

	public void SetData(MEventData data)
	{
		QuestService qs = Service.Get<QuestService>();
		m_event_data=data;
		m_title.SetLocalizedText(data._nm);
		if (data.LocationIds != null && data.LocationIds.Count > 0)
		{
			int i = 0;
		foreach(MEventLocationData d in m_event_data.LocationIds)
		
			{
				GameObject event_node = Instantiate(m_event_node) as GameObject;
				// Each row is named after its location ID.
				event_node.name = d.LocationId.ToString();
				event_node.transform.parent = m_event_node.transform.parent;
				event_node.transform.localPosition = m_event_node.transform.localPosition;
				event_node.transform.localScale = m_event_node.transform.localScale;
				event_node.transform.localPosition += i * NODE_OFFSET;
				EventsLevelNode handler= event_node.GetComponent<EventsLevelNode>();
				handler.SetData(d, data);
				// Example with current location 5: location 5 with reward level 0 is new, location
				// 5 with any reward and location 3 get stars, and location 7 is locked.
				if(d.LocationId == data.PlayerCurrentLocation&&qs.GetRewardLevel(d.LocationId)==0)
				{
					handler.SetNew();
				}else if(d.LocationId <= data.PlayerCurrentLocation)
				{
					handler.SetStars();
				}else if(d.LocationId > data.PlayerCurrentLocation)
				{
					handler.SetLock();
				}
				event_node.SetActive(true);
				i++;
			}
		}
	}

	private void OnLevelClicked(GameObject objClicked)
	{
		D.Log("Location clicked " + objClicked.transform.parent.parent.name);
		EventsLevelNode handler = objClicked.GetComponentInParent<EventsLevelNode>();

		MEventLocationData eventlocation_data = handler.GetData();

		if (eventlocation_data != null)
		{
			GamePlayer gp = GameUtility.GetGamePlayer();
			// A true result ends the click here; the out flag is kept for OnIAPListLaunch.
			if(GameUtility.BattleReqCheck(eventlocation_data.Stamina, out m_launchShop))
			return;

			// The selection is stored before ShowBattleSelect is called.
			QuestStatus.m_currentlID = (SecureUInt)eventlocation_data.LocationId;
			QuestStatus.m_selected_location_data = eventlocation_data;
			QuestStatus.m_selected_event = m_event_data;
			QuestStatus.isEvent = true;
			D.Log("------------------------------ LAUNCHING PRE-BATTLE "+QuestStatus.isEvent+" "+QuestStatus.m_selected_location_data);
			Service.Get<PopupService>().ShowBattleSelect();			
		}
	}
	private void OnAndroidBack()
	{
		OnCancelClick();
	}
	/// <summary>
	/// Used by both the cancel button and the Android back handler.
	/// </summary>
	private void OnCancelClick()
	{	
		QuestStatus.m_selected_event = null;
		QuestStatus.ClearEventInfo();
		Service.Get<PopupService>().CloseTopestPopup(false);
	}
	private void OnInfoClick()
	{
	}
}
