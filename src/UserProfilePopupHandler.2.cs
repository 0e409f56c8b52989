/*
 * Fills the user profile popup with the player's ID and level, then with the stats of the leader
 * card, taken as the first unit of the current formation. Start sets all the text and then starts
 * LoadUnitTextures. That coroutine loads the leader's assets if its prefab is not loaded yet, then
 * places the frame texture and a copy of the prefab in the card. The back button and Android back
 * both close the popup and reopen the info popup; the Android handler is attached in OnEnable and
 * removed in OnDisable.
 */
using UnityEngine;
using EvbeDor;
using System.Collections;
using UnityExtensions;

public class UserProfilePopupHandler :  MonoBehaviour
{
    [SerializeField] private UILabel m_yourIDLabel;
    [SerializeField] private UILabel m_playerLevelLabel;
    [SerializeField] private UILabel m_playerIDLabel;

    [SerializeField] private UILabel m_leaderCardNameLabel;
    [SerializeField] private UILabel m_leaderCardLevelLabel;
    [SerializeField] private UILabel m_leaderCardSkillLevelLabel;
    [SerializeField] private UILabel m_leaderCardTypeLevelLabel;
    [SerializeField] private UILabel m_leaderCardHPLabel;
    [SerializeField] private UILabel m_leaderCardATKLabel;
    [SerializeField] private UILabel m_leaderCardRECLabel;

    [SerializeField] private UILabel m_levelValueLabel;
    [SerializeField] private UILabel m_skillLevelValueLabel;
    [SerializeField] private UILabel m_typeValueLabel;
    [SerializeField] private UILabel m_hpValueLabel;
    [SerializeField] private UILabel m_atkValueLabel;
    [SerializeField] private UILabel m_recValueLabel;

    [SerializeField] private UITexture m_leaderCardFrame;
    [SerializeField] private GameObject m_leaderCardObject;

    [SerializeField] private GameObject m_rarityObject;

    [SerializeField] private GameObject m_backButton;
    [SerializeField] private UILabel m_titleLabel;


    private void OnEnable()
    {
        ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
    }

    private void OnDisable()
    {
        ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
    }

    private void Awake()
    {
        AnalyticsManager.trackViewCount("USER_INFO_PAGE");
    }

    private void Start()
    {
        m_titleLabel.text = Text.Get("HUD_USER_PROFILE");
        m_titleLabel.ConstraintSize();

        UIEventListener.Get(m_backButton).onClick += OnBackButtonClicked;

        GamePlayer player   =   GameUtility.GetGamePlayer();
        // A null or empty user ID shows a prompt to go online and leaves the ID field blank.
        if ( string.IsNullOrEmpty(player.game_user_id) )
        {
            m_yourIDLabel.text = Text.Get("USER_PROFILE_GO_ONLINE");
            m_playerIDLabel.text = string.Empty;
        }
        else
        {
            m_yourIDLabel.text  =   Text.Get("USER_PROFILE_YOUR_ID");
            m_playerIDLabel.text = player.game_user_id;
        }

        // Example: at player level 12 this shows the localized label, a space, then 12.
        m_playerLevelLabel.text = Text.Get("USER_PROFILE_PLAYER_LEVEL") + " " + player.level.ToString();;

        m_leaderCardLevelLabel.text = Text.Get("BM_UDD_LEVEL");
        m_leaderCardSkillLevelLabel.text = Text.Get("BM_UDD_ACTIVESKILL");
        m_leaderCardTypeLevelLabel.text = Text.Get("BM_UDD_TYPE");
        m_leaderCardATKLabel.text = Text.Get("BM_UDD_ATK");
        m_leaderCardHPLabel.text = Text.Get("BM_UDD_HP");
        m_leaderCardRECLabel.text = Text.Get("BM_UDD_REC");

        m_leaderCardLevelLabel.ConstraintSize();
        m_leaderCardSkillLevelLabel.ConstraintSize();
        m_leaderCardTypeLevelLabel.ConstraintSize();
        m_leaderCardATKLabel.ConstraintSize();
        m_leaderCardHPLabel.ConstraintSize();
        m_leaderCardRECLabel.ConstraintSize();

        // Index 0 of the active formation is read as the leader card.
        Unit leadercard = player.GetActiveFormation(player.curr_formation_id)[0];

        m_rarityObject.GetComponent<StarRarityController>().Init(leadercard.getMetaUnit().RarityTier, leadercard.getMetaUnit().MaxRarityTier);

        m_leaderCardNameLabel.text = Text.Get(leadercard.getMetaUnit().UnitName);
        // Shown as current over maximum, for example 25/50.
        m_levelValueLabel.text   = leadercard.GetLevel().ToString() + "/" + leadercard.getMetaUnit().MaxLevel.ToString();
        m_typeValueLabel.text    = Text.Get(leadercard.GetMetaClassType().Name);
        m_hpValueLabel.text      = leadercard.GetTotalHP().ToString();
        m_atkValueLabel.text     = leadercard.GetTotalAttack().ToString();
        m_recValueLabel.text     = leadercard.GetTotalRecovery().ToString();

        m_leaderCardNameLabel.ConstraintSize();
        m_levelValueLabel.ConstraintSize();
        m_typeValueLabel.ConstraintSize();
        m_hpValueLabel.ConstraintSize();
        m_atkValueLabel.ConstraintSize();
        m_recValueLabel.ConstraintSize();

        // A unit without an active skill (ID 0 or less) hides both the skill caption and its
        // value.
        if ( leadercard.GetActiveSkillID() > 0 )
        {
            m_skillLevelValueLabel.text    = leadercard.skill_level.ToString();
        }
        else
        {
            m_leaderCardSkillLevelLabel.gameObject.SetActive(false);
            m_skillLevelValueLabel.gameObject.SetActive(false);
        }


        // Started by name; the coroutine looks up the leader again instead of reusing Start's
        // local variable.
        StartCoroutine("LoadUnitTextures");
    }

    IEnumerator LoadUnitTextures()
    {
        GamePlayer player   =   GameUtility.GetGamePlayer();
        Unit leadercard = player.GetActiveFormation(player.curr_formation_id)[0];

        //	Get all textures
        UnitAssetService unit_loader         =   Service.Get<UnitAssetService>();

        // Only the prefab is checked for being loaded, but a miss loads every asset type of the
        // unit.
        if(!unit_loader.isUnitLoaded(leadercard.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.PREFAB))
        {
            yield return this.StartTask(unit_loader.loadSingleUnitFlow(leadercard.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.ALL , false, false)).UntilDone;
        }

        //Get the full texture
        Texture frameTexture = leadercard.getMetaUnit().GetBigFrameTexture();
        // A missing frame texture leaves whatever the frame already shows.
        if ( frameTexture != null )
        {
            m_leaderCardFrame.mainTexture = frameTexture;
        }

        //Get the prefab
        GameObject prefab   =   leadercard.GetFullUnitPrefab();

        // Created at the prefab's own position and rotation, then reparented and reset to the
        // card's origin at unit scale.
        GameObject unit_object    =   Instantiate(prefab, prefab.transform.position, prefab.transform.rotation) as GameObject;
        unit_object.SetActive(true);
        unit_object.transform.parent = m_leaderCardObject.transform;
        unit_object.transform.localPosition = new Vector3(0,0,0);
        unit_object.transform.localScale = new Vector3(1,1,1);

        // apply any custom local positions / scalaings encoded into the prefab
        PrefabAnchorPoint anchorpoint = unit_object.GetComponent<PrefabAnchorPoint>();
        // An anchor point on the prefab overrides that scale with scaleX and scaleY and the
        // position with x and y, keeping z scale 1 and z position 0.
        if ( anchorpoint != null )
        {
            unit_object.transform.localScale    =   new Vector3(anchorpoint.scaleX, anchorpoint.scaleY, 1.0f);

            unit_object.transform.localPosition = new Vector3(anchorpoint.x, anchorpoint.y, 0.0f);
        }

    }

    void OnAndroidBackButton()
    {
        // The Android back key takes the same path as the on-screen back button.
        OnBackButtonClicked(null);
    }

    void OnBackButtonClicked(GameObject param)
    {
        Service.Get<PopupService>().CloseTopestPopup(false);
        Service.Get<PopupService>().ShowInfo();
    }
}
