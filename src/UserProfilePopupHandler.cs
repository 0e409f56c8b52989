/*
 * Fills the user profile popup once in Start. It shows the player's ID, or a go-online prompt when
 * there is none, the player level and localized stat captions. It also shows the leader unit, the
 * first unit of the current formation, with its rarity, name, level against max, type, HP, ATK,
 * REC and skill level. A coroutine then loads the leader's assets if the prefab is not cached,
 * sets the big frame texture and places the full unit artwork under the card object. The back
 * button and Android back both close the top popup and reopen info.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


using EvbeDor;
using UnityExtensions;

public class UserProfilePopupHandler : MonoBehaviour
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
	[SerializeField] private GameObject m_backButton;
	[SerializeField] private GameObject m_rarityObject;

	[SerializeField] private UILabel m_paidPrismAmountLabel;
	[SerializeField] private UILabel m_freePrismAmountLabel;
	[SerializeField] private UILabel m_paidPrismLabel;
	[SerializeField] private UILabel m_freePrismLabel;
	[SerializeField] private UISprite m_paidPrismSprite;
	[SerializeField] private UISprite m_freePrismSprite;

	[SerializeField] private UILabel m_titleLabel;

	void OnEnable()
	{
		ADUtilServiceManager.onAndroidBackClicked += this.OnAndroidBackButton;

	}
	
	void OnDisable()
	{
		ADUtilServiceManager.onAndroidBackClicked -= this.OnAndroidBackButton;

	}
	
	void Awake()
	{
		AnalyticsManager.trackViewCount("USER_INFO_PAGE");
	}

	void Start()
    {
		// Set the text here because it's not centered in the prefab
		m_titleLabel.text = Text.Get("HUD_USER_PROFILE");
		m_titleLabel.ConstraintSize();

		UIEventListener.Get(m_backButton).onClick += this.OnBackButtonClicked;

		GamePlayer player = GameUtility.GetGamePlayer();

		// A null or empty ID shows the go-online prompt and clears the ID label.
		if(string.IsNullOrEmpty(player.game_user_id))
		{
			m_yourIDLabel.text	= Text.Get("USER_PROFILE_GO_ONLINE");
			m_playerIDLabel.text = string.Empty;
		}
		else
		{
			m_yourIDLabel.text	= Text.Get("USER_PROFILE_YOUR_ID");
			m_playerIDLabel.text = player.game_user_id;
		}

		// Set the Text
		m_playerLevelLabel.text = Text.Get("USER_PROFILE_PLAYER_LEVEL") + " " + player.level.ToString();
		m_leaderCardLevelLabel.text = Text.Get("BM_UDD_LEVEL");
		m_leaderCardSkillLevelLabel.text = Text.Get("BM_UDD_ACTIVESKILL");
		m_leaderCardTypeLevelLabel.text = Text.Get("BM_UDD_TYPE");
		m_leaderCardATKLabel.text = Text.Get("BM_UDD_ATK");
		m_leaderCardHPLabel.text = Text.Get("BM_UDD_HP");
		m_leaderCardRECLabel.text = Text.Get("BM_UDD_REC");

		// ConstraintSize so the Labels fit on multiple languages
		m_leaderCardLevelLabel.ConstraintSize();
		m_leaderCardSkillLevelLabel.ConstraintSize();
		m_leaderCardTypeLevelLabel.ConstraintSize();
		m_leaderCardATKLabel.ConstraintSize();
		m_leaderCardHPLabel.ConstraintSize();
		m_leaderCardRECLabel.ConstraintSize();

		// This assumes the current formation holds at least one unit; index 0 is treated as the
		// leader.
		Unit unit = player.GetActiveFormation(player.curr_formation_id)[0];

		//Set the Rarity and Name by getting the current rarity to get the index for the array 
		m_rarityObject.GetComponent<StarRarityController>().Init(unit.getMetaUnit().RarityTier, unit.getMetaUnit().MaxRarityTier);
		// The name is passed through Text.Get, so UnitName is used as a localization key.
		m_leaderCardNameLabel.text = Text.Get(unit.getMetaUnit().UnitName);

		//Set the rest of the values
		m_levelValueLabel.text = unit.GetLevel().ToString() + "/" + unit.getMetaUnit().MaxLevel.ToString();

		// The class type's Name is also used as a localization key.
		m_typeValueLabel.text = Text.Get(unit.GetMetaClassType().Name);

		m_hpValueLabel.text = unit.GetTotalHP().ToString();

		m_atkValueLabel.text = unit.GetTotalAttack().ToString();

		m_recValueLabel.text = unit.GetTotalRecovery().ToString();

		// ConstraintSize for languages that won't fit the 
		m_leaderCardNameLabel.ConstraintSize();
		m_levelValueLabel.ConstraintSize();
		m_typeValueLabel.ConstraintSize();
		m_hpValueLabel.ConstraintSize();
		m_atkValueLabel.ConstraintSize();
		m_recValueLabel.ConstraintSize();

		// if the card doesn't have an active skill, then we don't draw any text for the skillLevel
		if(unit.GetActiveSkillID() > 0)
		{
			// An active skill ID of zero or below counts as having no skill, which hides both the
			// caption and the value instead of leaving them blank.
			m_skillLevelValueLabel.text = unit.skill_level.ToString();
		}
		else
		{
			m_leaderCardSkillLevelLabel.gameObject.SetActive(false);
			m_skillLevelValueLabel.gameObject.SetActive(false);
		}

		// get the cards texture.
		StartCoroutine("LoadUnitTextures");
	}

	IEnumerator LoadUnitTextures()
	{
		GamePlayer player = GameUtility.GetGamePlayer();
		// The leader is read again the same way as in Start, not passed in.
		Unit leadercard = player.GetActiveFormation(player.curr_formation_id)[0];
		
		UnitAssetService unit_loader = Service.Get<UnitAssetService>();
		// if units aren't loaded, that means they're not in the cache yet
		if( ! unit_loader.isUnitLoaded(leadercard.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.PREFAB) )
		{
			// Only the prefab is checked for being cached, but a miss loads and waits for every
			// asset type of the unit.
			yield return this.StartTask(unit_loader.loadSingleUnitFlow(leadercard.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.ALL, false, false)).UntilDone;
		}
		
		// set frame
		Texture frameTexture = leadercard.getMetaUnit().GetBigFrameTexture();
		// When there is no big frame texture, the frame keeps whatever texture the prefab
		// assigned.
		if(frameTexture != null)
		{
			m_leaderCardFrame.mainTexture = frameTexture;
		}
		
		// set unit
		GameObject prefab = leadercard.GetFullUnitPrefab();
		GameObject unit_object = (GameObject)Instantiate(prefab, prefab.transform.position, prefab.transform.rotation );
		unit_object.SetActive(true);
		// Reparenting keeps the world transform, so local position and scale are reset next to put
		// the art at the card object's origin at unit scale.
		unit_object.transform.parent        = m_leaderCardObject.transform;
		unit_object.transform.localPosition = new Vector3(0,0,0);
		unit_object.transform.localScale    = new Vector3(1,1,1);
		
		PrefabAnchorPoint anchorpoint = unit_object.GetComponent<PrefabAnchorPoint>();
		// A PrefabAnchorPoint overrides that default with its own x/y offset and x/y scale,
		// keeping z at 0 and z scale at 1.
		if(anchorpoint != null)
		{
			unit_object.transform.localScale    = new Vector3(anchorpoint.scaleX, anchorpoint.scaleY, 1);
			unit_object.transform.localPosition = new Vector3(anchorpoint.x, anchorpoint.y, 0);
		}
	}

	void OnAndroidBackButton()
	{
		OnBackButtonClicked(null);
	}

	/// <summary>
	/// The clicked object is ignored, which lets the Android back path pass null.
	/// </summary>
	void OnBackButtonClicked(GameObject param)
	{
        EvbeDor.Service.Get<PopupService>().CloseTopestPopup();
        EvbeDor.Service.Get<PopupService>().ShowInfo();
	}
}
