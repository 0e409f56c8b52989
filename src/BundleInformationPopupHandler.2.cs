/*
 * Fills a shop bundle detail popup from a BundleObject and hands the player's choice back to the
 * caller. Init stores the bundle and two callbacks, sets the text and cost labels, builds the item
 * grid through PopulateContentContainer, and then shows the purchase limit and at most one of
 * three time or sale indicators. Start wires both buttons. Each button closes the top popup and
 * then runs the callback that Init stored, so Init has to run before a click for the bundle and
 * actions to be set.
 */
using EvbeDor;
using UnityEngine;

public class BundleInformationPopupHandler : MonoBehaviour
{
    #region Member Variables

    [SerializeField]
    BundleObject m_bundleObject;

    //title,description 등에 쓰이는 주요 UI 리스트
    public UILabel m_titleLabel;
    public UILabel m_descriptionLabel;
    public GameObject m_timeLeftObject;      //위치특성상 꼭 게임 내 오브젝트를 써줘야 한다
    public GameObject m_limitObject;
    public GameObject m_promoObject;
    public GameObject m_originalCostObject;
    public UILabel m_timeLeftLabel;
    public UILabel m_limitLabel;
    public UILabel m_promoLabel;
    public UILabel m_costLabel;
    public UILabel m_originalCostLabel;
    public UITexture m_icon;
    public UIGrid m_itemGrid;
    public GameObject m_purchaseButton;
    public GameObject m_closeButton;

    GalnovoAction m_purchaseAction;
    GalnovoAction m_closeAction;

    #endregion

    #region Main methods

    void Start()
    {
        UIEventListener.Get(m_purchaseButton).onClick += OnPurchaseButtonClicked;
        UIEventListener.Get(m_closeButton).onClick += OnCloseButtonClicked;
    }

    public void Init(BundleObject bundleObject, GalnovoAction purchaseAction, GalnovoAction closeAction)
    {
        // A null bundle returns before anything is stored, so the labels and callbacks keep
        // whatever an earlier Init left.
        if (bundleObject == null)
            return;

        m_bundleObject = bundleObject;
        m_purchaseAction = purchaseAction;
        m_closeAction = closeAction;

        m_titleLabel.text = Text.Get(m_bundleObject.Name);
        m_descriptionLabel.text = Text.Get(m_bundleObject.Description);
        // This shows the regular cost first; the promotion branch below overwrites it with
        // PromoCost.
        m_costLabel.text = m_bundleObject.Cost.ToString();

        //아이템 그리드 채우기
        PopulateContentContainer();

        //purchase limit 텍스트 표시
        if (m_bundleObject.PurchaseLimit > 0)
        {
            m_limitObject.SetActive(true);
            // The label is the localized limit text, a space, then the count left, e.g. the limit
            // text followed by " 2".
            m_limitLabel.text = Text.Get("POPUP_SHOP_BUNDLE_LIMIT") + " " + m_bundleObject.GetPurchaseCountLeft();
        }
        //세일 텍스트 표시
        if (m_bundleObject.IsEventTriggered)
        {
            // The else-if chain gives priority to a triggered event, then an active promotion,
            // then a plain event, so at most one time-left text is written.
            m_timeLeftObject.SetActive(true);
            m_timeLeftLabel.text = m_bundleObject.GetEventTriggerTimeLeftAsString() + " " + Text.Get("POPUP_SHOP_BUNDLE_TIMELEFT", TextSubjectVerbAgreement.SINGULAR);
        }
        else if (m_bundleObject.IsOnPromotion(Service.Get<ShopService>().m_bundleLastUpdateTime))
        {
            m_promoObject.SetActive(true);
            m_promoLabel.text = Text.Get("BUNDLE_SALE");
            m_originalCostObject.SetActive(true);
            m_costLabel.text = m_bundleObject.PromoCost.ToString();
            // The original cost label shows the full Cost beside PromoCost; the cost label is then
            // moved to the fixed local position (-28, 10, 0), and nothing in this class moves it
            // back.
            m_originalCostLabel.text = m_bundleObject.Cost.ToString();

            //딱 보기 싫어서 따로 이동시켰음 시발
            m_costLabel.gameObject.transform.localPosition = new Vector3(-28f, 10f, 0);
            m_timeLeftObject.SetActive(true);
            m_timeLeftLabel.text = m_bundleObject.GetPromoTimeLeftAsString() + " " + Text.Get("POPUP_SHOP_BUNDLE_TIMELEFT", TextSubjectVerbAgreement.SINGULAR);
        }
        else if (m_bundleObject.IsEvent)
        {
            m_timeLeftObject.SetActive(true);
            m_timeLeftLabel.text = m_bundleObject.GetTimeLeftAsString() + " " + Text.Get("POPUP_SHOP_BUNDLE_TIMELEFT", TextSubjectVerbAgreement.SINGULAR);
        }
    }

    //해당 번들에 담겨있는 정보들로 BundleContent를 생성한다
    void PopulateContentContainer()
    {
        // Each of the five resource counts adds a grid entry only when it is positive; zero or
        // negative amounts add nothing.
        if (m_bundleObject.ItemCoins > 0)
        {
            var coinItem            = CreateBundleContentPrefab(BundleContentType.Coins, 
                                                m_bundleObject.ItemCoins, "Coins", string.Empty);
        }
        if (m_bundleObject.ItemSocialCurrency > 0)
        {
            var socialCurrencyItem  = CreateBundleContentPrefab(BundleContentType.SocialCurrency,
                                                m_bundleObject.ItemSocialCurrency, "Social Currency", string.Empty);
        }
        if (m_bundleObject.ItemHeroPower > 0)
        {
            var heroPowerItem       = CreateBundleContentPrefab(BundleContentType.HeroPower,
                                                m_bundleObject.ItemHeroPower, "Hero Power", string.Empty);
        }
        if (m_bundleObject.ItemEnergy > 0)
        {
            var energyItem          = CreateBundleContentPrefab(BundleContentType.Energy,
                                                m_bundleObject.ItemEnergy, "Energy", string.Empty);
        }
        if (m_bundleObject.ItemInventorySpace > 0)
        {
            var inventorySpaceItem  = CreateBundleContentPrefab(BundleContentType.InventorySpace,
                                                m_bundleObject.ItemInventorySpace, "Inventory Space", string.Empty);
        }
        if (m_bundleObject.ItemEvoMaterial != null)
        {
            foreach (BundleItemEvoMaterial evoMat in m_bundleObject.ItemEvoMaterial)
            {
                // Materials whose ID is not found in "evo_material_list", or whose entry is not an
                // MEvolutionMaterial, are skipped; the ID is passed as the key for the icon.
                var newEvoMat = GameUtility.GetMetaManager().GetMetaObject(evoMat.EvoMaterialID, "evo_material_list") as MEvolutionMaterial;
                if (newEvoMat != null)
                {
                    var evoMatName = newEvoMat.MaterialName;
                    var evoMatDesc = string.Empty;

                    CreateBundleContentPrefab(BundleContentType.EvolutionMaterial, evoMat.Quantity, evoMatName, evoMatDesc, evoMat.EvoMaterialID);
                }
            }
        }
        if (m_bundleObject.ItemUnit != null)
        {
            foreach (BundleItemUnit unit in m_bundleObject.ItemUnit)
            {
                // The ID goes through ToString and uint.Parse, so a negative ID throws
                // OverflowException here.
                var ID = uint.Parse(unit.UnitID.ToString());
                Unit newUnit = new Unit(ID);
                
                var unitName = newUnit.getMetaUnit().UnitName;
                var unitTitle = string.Empty;
                var unitDesc = string.Empty;

                CreateBundleContentPrefab(BundleContentType.Units, unit.Quantity, unitName, unitTitle, unit.UnitID);
            }
        }

        // Reposition runs once after every entry exists; then every child of the grid, including
        // any that were added earlier, must carry a BundleContent so that RefreshIcon can be
        // called on it.
        m_itemGrid.Reposition();

        foreach (Transform item in m_itemGrid.gameObject.transform)
        {
            item.gameObject.GetComponent<BundleContent>().RefreshIcon();
        }
    }

    /// <summary>
    /// The fields are written onto the loaded prefab asset itself, and AddChild then clones it, so
    /// the clone carries them; a quantity of 5 gives "x5". Currency entries keep the key 0.
    /// </summary>
    GameObject CreateBundleContentPrefab(BundleContentType contentType, int quantity, string name, string description, int key = 0)
    {
        //아이템 그리드에 삽입될 오브젝트를 생성한다
        var item = Resources.Load("Shop/BundleContent") as GameObject;
        item.GetComponent<BundleContent>().m_contentType = contentType;
        item.GetComponent<BundleContent>().m_key = key;
        item.GetComponent<BundleContent>().m_quantityLabel.text = string.Format("x{0}", quantity);
        item.GetComponent<BundleContent>().m_nameLabel.text = name;

        return NGUITools.AddChild(m_itemGrid.gameObject, item);
    }
    
    #endregion

    #region Button Events
    
    void OnPurchaseButtonClicked(GameObject param)
    {
        // The popup closes before the purchase callback receives the bundle; a null callback is
        // simply skipped.
        Service.Get<PopupService>().CloseTopestPopup(false);
        if (m_purchaseAction != null)
            m_purchaseAction(m_bundleObject);
    }

    void OnCloseButtonClicked(GameObject param)
    {
        Service.Get<PopupService>().CloseTopestPopup(false);
        if (m_closeAction != null)
            m_closeAction();
    }
    #endregion
}
