/*
 * Runs the story log popup. Start sets the titles, shows the list view and fills the scroll grid
 * with one button per mission log entry. A list button raises a static event carrying a chapter
 * number. The handler then loads the thumbnails of that chapter's four monsters one at a time, and
 * only then swaps to the details view and initialises it. Close and claim-rewards events from the
 * details view swap back to the list. Subscriptions live only between OnEnable and OnDisable, and
 * both back paths close the top popup and reopen info.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;

public class StoryInfoPopupHandler : MonoBehaviour
{
	public  Camera m_camera;
	
	public  GameObject m_main;
	public  GameObject m_details;
	public  GameObject m_backButton;
	public  GameObject m_scrollPanel;
	
	public  UILabel m_titleLabel;
	
	void OnEnable()
	{
		StoryListButton.OnStoryListButtonClicked += OnButtonListStoryClicked;
		// Claiming rewards is routed to the close handler, so both events simply return to the
		// list view.
		StoryDetails.OnStoryDetailClaimRewardsButtonClicked += OnDetailCloseButtonClicked;		
		StoryDetails.OnStoryDetailCloseButtonClicked += OnDetailCloseButtonClicked;
		
		ADUtilServiceManager.onAndroidBackClicked += this.OnAndroidBackButton;
	}
	
	void OnDisable()
	{
		StoryListButton.OnStoryListButtonClicked -= OnButtonListStoryClicked;
		StoryDetails.OnStoryDetailClaimRewardsButtonClicked -= OnDetailCloseButtonClicked;		
		StoryDetails.OnStoryDetailCloseButtonClicked -= OnDetailCloseButtonClicked;
		
		ADUtilServiceManager.onAndroidBackClicked -= this.OnAndroidBackButton;
	}
	
	void Awake()
	{
		AnalyticsManager.trackViewCount("MISSION_LOG_PAGE");
		
		// Shifts the panel by half the gap between real and designed height, e.g. root height 1136
		// and designed height 960 raise it by 88 units.
		Vector3 offset_position    = new Vector3(0.0f,
		                                         (EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * 0.5f,
		                                         0.0f);
		
		m_scrollPanel.transform.localPosition += offset_position;
	}
	
    void Start()
    {
		// Set the text here because it's not centered in the prefab
		EvbeDor.Service.Get<HUDService>().SetHUDTitle(Text.Get("HUD_INFO"));
		
		m_titleLabel.text = Text.Get("HUD_STORY");
		m_titleLabel.ConstraintSize();
		
		UIEventListener.Get(m_backButton.gameObject).onClick += OnStoryBackButtonClicked;
		
		m_main.SetActive(true);
        m_details.SetActive(false);
        m_camera.depth = 6;
		
		StartCoroutine(PopulateScrollPanel());
    }
    
    IEnumerator PopulateScrollPanel()
    {
		Transform grid              = m_scrollPanel.transform.Find("Grid");
		
		List<KeyValuePair<int, MissionLogStatus>> list = new List<KeyValuePair<int, MissionLogStatus>>();
		// The dictionary is copied into a list because it cannot be walked by index in reverse.
		foreach(KeyValuePair<int,MissionLogStatus> pair in GameUtility.GetGamePlayer().missionLogDict)
		{
			list.Add(pair);
		}
		
		// Walking backwards adds the buttons to the grid in the reverse of the dictionary's
		// enumeration order.
		for(int i=list.Count-1; 0<=i; --i)
		{
			KeyValuePair<int, MissionLogStatus> pair = list[i];
			GameObject storyListButton = NGUITools.AddChild(grid.gameObject, Resources.Load("Info/StoryListButton") as GameObject);
			storyListButton.GetComponent<StoryListButton>().Init(pair.Key);
		}
        
        grid.gameObject.GetComponent<UIGrid>().Reposition();
        
        // ResetPosition waits until the end of the frame, after the grid has been repositioned, so
        // the scroll view resets against the final layout.
        yield return new WaitForEndOfFrame();
        
        m_scrollPanel.GetComponent<UIDraggablePanel>().ResetPosition();
    }
    
    void OnAndroidBackButton()
    {
		// Null is passed because the click handler ignores its argument.
		OnStoryBackButtonClicked(null);
	}
	
    void OnStoryBackButtonClicked(GameObject param)
    {
        D.Log("DEBUG_STORY: Back Button has been pressed");
        
		Service.Get<PopupService>().CloseTopestPopup();
		Service.Get<PopupService>().ShowInfo();
	}
	
    void OnButtonListStoryClicked(params object[] param)
    {
        int chapter = (int)param[0];
        // Starting the coroutine by name passes the chapter as its single argument, and each click
        // starts its own coroutine.
        StartCoroutine("PreloadUnitThumbnail", chapter);
    }
    
    IEnumerator PreloadUnitThumbnail(int chapter)
    {
        List<KeyValuePair<string,string>> preloadList = new List<KeyValuePair<string,string>>();
		
        MStory currentStory = Service.Get<QuestService>().GetStory((uint)chapter);
        
        foreach (uint rewardUnitId in currentStory.RewardUnits.Keys)
            preloadList.Add(new KeyValuePair<string,string>(rewardUnitId.ToString(), rewardUnitId.ToString()));
		
		UnitAssetService unitLoader = Service.Get<UnitAssetService>();
		
        foreach(KeyValuePair<string,string> pair in preloadList)
        {
            // A slot with a null key is skipped and loads nothing.
            if(pair.Key != null)
            {
                // The unit id is the last dot-separated segment of the key, e.g. "a.b.123" gives
                // 123; a non-numeric segment makes uint.Parse throw and ends the coroutine.
                string[] keyParts       = pair.Key.Split('.');
                uint trueUnitId         = uint.Parse(keyParts[keyParts.Length - 1]);
                if(!unitLoader.isUnitLoaded(trueUnitId, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB))
                {
                    // Thumbnails load one after another, each awaited before the next, and ones
                    // already loaded are skipped.
                    yield return this.StartTask(unitLoader.loadSingleUnitFlow(trueUnitId, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB, false, false)).UntilDone;
                }
            }
        }
		
        // The details view is activated only after every needed thumbnail has been checked or
        // loaded.
        m_main.SetActive(false);
        m_details.SetActive(true);
        m_details.GetComponent<StoryDetails>().Init(chapter);
    }
    
    void OnDetailCloseButtonClicked(params object[] param)
    {
        m_main.SetActive(true);
        m_details.SetActive(false);
    }

    void OnDetailClaimRewardsButtonClicked(params object[] param)
    {
        m_details.SetActive(false);
        m_main.SetActive(true);
    }
}
