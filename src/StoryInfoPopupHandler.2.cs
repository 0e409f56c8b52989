/*
 * Runs the story screen: a scroll list with one button per entry in the player's missionLogDict,
 * plus a details panel for one chapter. Handlers are attached in OnEnable and removed in
 * OnDisable. Clicking a list button preloads that chapter's unit thumbnails in a coroutine, then
 * swaps the list for StoryDetails; the details close and claim-rewards events swap back. The back
 * button and the Android back event both close the top popup and reopen the info popup.
 */
using UnityEngine;
using EvbeDor;
using System.Collections;
using System.Collections.Generic;
using UnityExtensions;

/// <summary>
/// <para>
/// Story info popup
/// </para>
/// </summary>
public class StoryInfoPopupHandler : MonoBehaviour
{
    public Camera               m_camera;
    public GameObject           m_main;
    public GameObject           m_details;
    public GameObject           m_backButton;
    public GameObject           m_scrollPanel;
    public UILabel              m_titleLabel;

    private void OnEnable()
    {
        // Both the claim-rewards and the close events go to the same handler, which returns to the
        // list.
        StoryListButton.OnStoryListButtonClicked        += OnButtonListStoryClicked;
        StoryDetails.OnStoryDetailClaimRewardsButtonClicked += OnDetailCloseButtonClicked;
        StoryDetails.OnStoryDetailCloseButtonClicked        += OnDetailCloseButtonClicked;

        ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
    }

    private void OnDisable()
    {
        StoryListButton.OnStoryListButtonClicked                -= OnButtonListStoryClicked;
        StoryDetails.OnStoryDetailClaimRewardsButtonClicked -= OnDetailCloseButtonClicked;
        StoryDetails.OnStoryDetailCloseButtonClicked        -= OnDetailCloseButtonClicked;

        ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
    }

    private void Awake()
    {
        // Counts a view of this page, then raises the scroll panel by half the gap between the
        // real and designed root heights; for example, 1136 against 960 moves it up 88 units.
        AnalyticsManager.trackViewCount("MISSION_LOG_PAGE");

        //Center Scroll Panel
        m_scrollPanel.transform.localPosition   +=    new Vector3(0,(EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * 0.5f, 0);
    }

    // Use this for initialization
    void Start ()
    {
        Service.Get<HUDService>().SetHUDTitle(Text.Get("HUD_INFO"));

        m_titleLabel.text = Text.Get("HUD_STORY");
        m_titleLabel.ConstraintSize();

        // onClick passes the button object, but the handler never uses it.
        UIEventListener.Get(m_backButton.gameObject).onClick
            += OnStoryBackButtonClicked;

        // The list shows first; the details panel stays hidden until a chapter is picked.
        m_main.SetActive(true);
        m_details.SetActive(false);

        //Render 1st layer of popup above the HUD layer
        m_camera.depth = 6;

        StartCoroutine(PopulateScrollPanel());
    }

    IEnumerator PopulateScrollPanel()
    {
        Transform grid = m_scrollPanel.transform.Find("Grid");
        // Buttons follow the dictionary's enumeration order, and each is initialised with its
        // chapter key.
        foreach(KeyValuePair<int,MissionLogStatus> pair in GameUtility.GetGamePlayer().missionLogDict)
        {
            GameObject storyListButton =   NGUITools.AddChild(grid.gameObject, Resources.Load("Info/StoryListButton") as GameObject) as GameObject;
            storyListButton.GetComponent<StoryListButton>().Init(pair.Key);
        }

        grid.gameObject.GetComponent<UIGrid>().Reposition();

        // Waiting one frame lets the repositioned grid settle before the draggable panel resets
        // its scroll position.
        yield return new WaitForEndOfFrame();

        m_scrollPanel.GetComponent<UIDraggablePanel>().ResetPosition();

    }

    void OnAndroidBackButton()
    {
        // The Android back key takes the same path as the on-screen back button, with no sender
        // object.
        OnStoryBackButtonClicked(null);
    }

    void OnStoryBackButtonClicked(GameObject param)
    {
        D.Log("DEBUG_STORY: Back Button has been pressed");
        Service.Get<PopupService>().CloseTopestPopup(false);
        Service.Get<PopupService>().ShowInfo();
    }

    void OnButtonListStoryClicked(object[] param)
    {
        // param[0] must be a boxed int chapter number, or the cast throws.
        int chapter = (int)param[0];
        // Started by name, so the coroutine can also be stopped by name.
        StartCoroutine("PreloadUnitThumbnail", chapter);
    }

    void OnDetailCloseButtonClicked(object[] param)
    {
        m_main.SetActive(true);
        m_details.SetActive(false);
    }

    void OnDetailClaimRewardsButtonClicked(object[] param)
    {
        m_details.SetActive(false);
        m_main.SetActive(true);
    }

    /// <summary>
    /// Collects the five unit ids of a chapter and loads each unit's thumbnail unless it is already
    /// loaded; duplicate ids are skipped by the loaded check once the first load finishes. The
    /// chapter's details then replace the list.
    /// </summary>
    IEnumerator PreloadUnitThumbnail(int chapter)
    {
        //	Get list of all story units
        MStory storyMaster =    MasterDataTable.story[chapter];

        // There are always five ids, duplicates included.
        List<uint> storyUnitID  =   new List<uint>();
        storyUnitID.Add(storyMaster.unit_id1);
        storyUnitID.Add(storyMaster.unit_id2);
        storyUnitID.Add(storyMaster.unit_id3);
        storyUnitID.Add(storyMaster.unit_id4);
        storyUnitID.Add(storyMaster.unit_id5);

        List<KeyValuePair <string,string>> downloadList  =   new List<KeyValuePair <string, string>>();

        foreach(uint uid in storyUnitID)
        {
            MUnit unit  =   MasterDataTable.unit[(int)(uid)];
            // Each unit adds two entries, its thumbnail and its logo, both under the same path
            // prefix.
            downloadList.Add(new KeyValuePair <string, string>(PathPrefixCollections.UINT_EVOLVE_THUMBNAIL_TEXTURE_PATH, unit.bundle_name + UnitLoader.UI_THUMBNAIL_POSTFIX));
            //logo
            downloadList.Add(new KeyValuePair <string, string>(PathPrefixCollections.UINT_EVOLVE_THUMBNAIL_TEXTURE_PATH, unit.bundle_name + UnitLoader.UI_LOGO_POSTFIX));
        }

        //  Load assets
        UnitAssetService unitAssetService = Service.Get<UnitAssetService>();

        foreach(KeyValuePair<string, string> poster in downloadList )
        {
            // Only the text before the first dot is converted; a name without a dot is passed
            // whole.
            string[] split      =  poster.Value.Split('.');
            // The resolved number is used directly as the unit id.
            uint unitId =   (uint)UnitLoader.UnitResourceNameToID(split[0]);

            // Each entry is checked against what is already loaded, so anything loaded earlier in
            // this loop is skipped; loads run one at a time.
            if ( unitAssetService.isUnitLoaded(unitId, UnitBundleLoader.UNIT_ASSET_TYPE.THUMBNAIL) )
            {
                continue;
            }
            yield return this.StartTask(unitAssetService.loadSingleUnitFlow(unitId, UnitBundleLoader.UNIT_ASSET_TYPE.THUMBNAIL)).UntilDone;
        }

        // This runs only after every entry has been loaded or found already loaded.
        m_main.SetActive(false);
        m_details.SetActive(true);
        m_details.GetComponent<StoryDetails>().Init(chapter);
    }
}
