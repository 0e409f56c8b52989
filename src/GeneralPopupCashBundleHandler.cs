/*
 * Shows a limited paid-bundle offer and lays it out top to bottom at run time. Init records the
 * pack as IAPService's current cash bundle purchase, reads the store's localized title and price,
 * takes the first type-6 reward out as a featured Unit and builds a grid from the rest.
 * arrangeItems places the grid and starts loading the unit model. Organize then stacks message,
 * banner or unit, grid, second message and buy button, and sizes the frames to fit. Buying hands
 * the store item to IAPService; declining, by button or back key, either rejects the pack or first
 * shows a last-reject warning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;

//==============================================================================
// CASH BUNDLE
//==============================================================================
public class GeneralPopupCashBundleHandler : MonoBehaviour
{
	[SerializeField] private UILabel m_labelTitle;
	[SerializeField] private UILabel m_labelMessage;
	[SerializeField] private UILabel m_labelMessage2;
	[SerializeField] private GameObject m_background;
	[SerializeField] private UILabel m_purchaseButtonLabel;
	[SerializeField] private GameObject m_header;
	[SerializeField] private GameObject m_unitPrefabParent;
	[SerializeField] private GameObject m_sunburst;
	[SerializeField] private UITexture m_banner;
	[SerializeField] private UISlicedSprite m_blackFrame;
	[SerializeField] private CashBundleUnitInfoHandler m_unitInfoObject;
	[SerializeField] private GameObject m_purchaseButton;
	[SerializeField] private GameObject m_container;
	[SerializeField] private UISlicedSprite m_mainFrame;

	/// <summary>
	/// Template for one reward cell; Init clones it once per grid reward under m_rewardList.
	/// </summary>
	public GameObject m_displayObj;	
	public GameObject m_rewardList;
	/// <summary>
	/// One clone per grid reward, in reward order; it stays unallocated when the grid has no
	/// rewards, and arrangeItems then skips layout.
	/// </summary>
	public GameObject[] m_objList;
	
	/// <summary>
	/// Featured unit shown with a model and an info panel instead of in the grid; when it is
	/// already set, Init leaves it and takes no unit from the rewards.
	/// </summary>
	[SerializeField] private Unit m_displayUnit;
	[SerializeField] private int m_displayUnitQuantity;
	
	/// <summary>
	/// Set by Init and read by Organize and every reject path, so Init must run first.
	/// </summary>
	private MInAppPurchasePackData m_cashBundlePack;
	/// <summary>
	/// Null when IAPService has no product matching the pack's productID; the title and message
	/// then stay empty and the buy label keeps its prefab text.
	/// </summary>
	private AppstoreItem m_appstoreItem;

	/// <summary>
	/// Horizontal gap between grid cells; yOffset is the vertical gap between rows. arrangeItems
	/// adds both to the measured cell size.
	/// </summary>
	public int xOffset = 100;
    public int yOffset = 100;
    public int xEvenOffset = 50;

	//==============================================================================
	private void OnEnable()
	{
		// Subscribed only while enabled, so a hidden popup does not react to the back key;
		// OnDisable removes the same handler.
		ADUtilServiceManager.onAndroidBackClicked += this.OnAndroidBackButton;
	}

	//==============================================================================
	private void OnDisable()
	{
		ADUtilServiceManager.onAndroidBackClicked -= this.OnAndroidBackButton;
	}

	//==============================================================================
	public void Init(MInAppPurchasePackData cashBundlePack)
	{
		// The assignment chain stores the pack both here and as IAPService's current cash bundle
		// purchase, which RejectCashBundle clears again.
		this.m_cashBundlePack = EvbeDor.Service.Get<IAPService>().m_currentCashBundlePurchase = cashBundlePack;
		this.m_appstoreItem = EvbeDor.Service.Get<IAPService>().getItemWithProductID(cashBundlePack.productID);
		
		string title = string.Empty;
		string message = string.Empty;
		if (this.m_appstoreItem != null)
		{
			title = this.m_appstoreItem.localizedTitle;
			
			// Joins the localized buy word and the store's price string with a space, upper-cases
			// the result and then fits the label.
			this.m_purchaseButtonLabel.text = string.Format("{0} {1}",
				Text.Get("BUTTON_BUY", TextSubjectVerbAgreement.SINGULAR),
				this.m_appstoreItem.localizedPriceString
			).ToUpper();
			this.m_purchaseButtonLabel.ConstraintSize();
			
			// The description key is built from the trigger number, e.g. trigger 2 gives
			// CASH_BUNDLE_2_DESCRIPTION.
			message = Text.Get(string.Format("CASH_BUNDLE_{0}_DESCRIPTION", this.m_cashBundlePack.trigger));
		}
		
		List<CustomReward> rewardArray = this.m_cashBundlePack.GetCashBundleContentAsCustomRewardArray();
		for (int i=0;i<rewardArray.Count;i++)
		{
			CustomReward reward = rewardArray[i];
			// Only the first reward with type 6 becomes the featured unit, with its data cast to
			// Unit and its amount kept. It is removed so it does not also appear in the grid, and
			// the break keeps the removal from disturbing the loop index.
			if (reward.m_type == 6 && this.m_displayUnit == null)
			{
				this.m_displayUnit = (Unit)reward.m_data;
				this.m_displayUnitQuantity = reward.m_amt;
				rewardArray.RemoveAt(i);
				break;
			}
		}
		
		this.Init(title, message, rewardArray);
	}

	//==============================================================================
	private void Init(string title, string message, List<CustomReward> rewardList)
    {
		// Fills the labels, clones one grid cell per remaining reward and starts layout;
		// arrangeItems must place the cells before Organize measures the grid.
		this.m_labelTitle.text = title.ToUpper();
		this.m_labelTitle.ConstraintSize();
		
		// The out-of-energy offer shows its text in the second message label, which Organize puts
		// below the grid; every other trigger uses the first label at the top.
		if ((CashBundleTriggerType)this.m_cashBundlePack.trigger == CashBundleTriggerType.OUT_OF_ENERGY)
		{
			this.m_labelMessage.gameObject.SetActive(false);
			this.m_labelMessage2.gameObject.SetActive(true);
			this.m_labelMessage2.text = message;
		}
		else
		{
			this.m_labelMessage.gameObject.SetActive(true);
			this.m_labelMessage2.gameObject.SetActive(false);
			this.m_labelMessage.text = message;
		}
		
		if (rewardList != null && rewardList.Count > 0)
		{
        	this.m_objList = new GameObject[rewardList.Count];
		}
		
		int i = 0;
		foreach (CustomReward rewardItem in rewardList)
		{
	       	GameObject clone = Instantiate(this.m_displayObj) as GameObject;
	        clone.name = this.m_displayObj.name;
	        clone.transform.parent = this.m_rewardList.transform;
	        // Parenting first keeps the clone under the grid; the template's world position and
	        // scale are copied, and arrangeItems then overwrites the local position.
	        clone.transform.position = this.m_displayObj.transform.position;
	        clone.transform.localScale = this.m_displayObj.transform.localScale;
	        m_objList[i] = clone;
	        // Passes the reward as type, data, amount, the order GeneralRewardItem.SetData
	        // receives.
	        this.InitItemData(i, rewardItem.m_type, rewardItem.m_data, rewardItem.m_amt);
	        i++;
    	}
    	
    	this.arrangeItems();
		this.StartCoroutine(this.Organize());
	}

	//==============================================================================
	private IEnumerator Organize()
	{
		// Waits until the end of the frame so the bounds measured below reflect the text and cells
		// set up in Init.
		yield return new WaitForEndOfFrame();
		
		// currentHeight is a running downward cursor in local units. Each block is placed at it
		// and then subtracts its own height plus a margin, starting 50 below the top.
		float currentHeight = -50.0f;
		
		Vector3 oldDescLabelPos = this.m_labelMessage.transform.localPosition;
		this.m_labelMessage.transform.localPosition = new Vector3(
			oldDescLabelPos.x,
			currentHeight,
			oldDescLabelPos.z);
		
		if (this.m_labelMessage.gameObject.activeSelf)
		{
			currentHeight -= NGUIMath.CalculateRelativeWidgetBounds(this.m_labelMessage.transform).size.y * this.m_labelMessage.transform.localScale.y + 20;
		}
		
		if (this.m_displayUnit == null)
		{
			// Without a featured unit, the trigger picks a banner texture from Resources; any
			// other trigger gets no banner, and the banner is hidden.
			switch ((CashBundleTriggerType) this.m_cashBundlePack.trigger)
			{
			case CashBundleTriggerType.AFTER_BATTLE_DEFEAT:
				this.m_banner.mainTexture = Resources.Load<Texture>("Textures/Shop/banner_battle_booster");
	            break;
	            
			case CashBundleTriggerType.OUT_OF_ENERGY:
				this.m_banner.mainTexture = Resources.Load<Texture>("Textures/Shop/banner_energiser");
	            break;
	            
			case CashBundleTriggerType.AFTER_GACHA:
				this.m_banner.mainTexture = Resources.Load<Texture>("Textures/Shop/banner_lucky");
	            break;
	            
	        default:
	        	this.m_banner.mainTexture = null;
	        	break;
			}
			
			Vector3 oldBannerPos = this.m_banner.transform.localPosition;
			if (this.m_banner.mainTexture != null)
			{
				this.m_banner.transform.localPosition = new Vector3(
					oldBannerPos.x,
					currentHeight,
					oldBannerPos.z);
			}
			else
			{
				this.m_banner.transform.position = new Vector3(
					oldBannerPos.x,
					0.0f,
					oldBannerPos.z);
				this.m_banner.gameObject.SetActive(false);
			}
			
			this.m_unitPrefabParent.SetActive(false);
			this.m_unitInfoObject.gameObject.SetActive(false);
			this.m_sunburst.gameObject.SetActive(false);
			
			currentHeight -= NGUIMath.CalculateRelativeWidgetBounds(this.m_banner.transform).size.y * this.m_banner.transform.localScale.y;
		}
		else
		{
			// With a featured unit, 280 units are reserved for the model. The sunburst sits 80
			// above the model's anchor and one unit further back in z, and the info panel follows
			// 50 lower.
			currentHeight -= 280;
			Vector3 oldUnitPrefabParentPos = this.m_unitPrefabParent.transform.localPosition;
			this.m_unitPrefabParent.transform.localPosition = new Vector3(
				oldUnitPrefabParentPos.x,
				currentHeight,
				oldUnitPrefabParentPos.z);
			this.m_sunburst.transform.localPosition = new Vector3(
				oldUnitPrefabParentPos.x,
				(currentHeight + 80.0f),
				oldUnitPrefabParentPos.z + 1);
			
			currentHeight -= 50;
			Vector3 oldUnitInfoObjectPos = this.m_unitInfoObject.transform.localPosition;
			this.m_unitInfoObject.transform.localPosition = new Vector3(
				oldUnitInfoObjectPos.x,
				currentHeight,
				oldUnitInfoObjectPos.z);
			
			this.m_banner.gameObject.SetActive(false);
			this.m_sunburst.gameObject.SetActive(true);
		}
		
		Vector3 oldBlackFramePos = this.m_blackFrame.transform.localPosition;
		this.m_blackFrame.transform.localPosition = new Vector3(
			oldBlackFramePos.x,
			currentHeight,
			oldBlackFramePos.z);
		
		// Example without a unit: a grid 200 high gives a black frame 240 high, places the grid 20
		// below the frame's anchor and moves the cursor down 260. With a unit, the same grid gives
		// rewardContainerHeight 230, a frame 260 high, the grid 50 down and the cursor 280 down.
		if (this.m_displayUnit == null)
		{
			Bounds rewardContainerBounds = NGUIMath.CalculateRelativeWidgetBounds(this.m_rewardList.transform);
			float rewardContainerHeight = rewardContainerBounds.size.y * this.m_rewardList.transform.localScale.y;
			
			Vector3 oldBlackFrameScale = this.m_blackFrame.transform.localScale;
			this.m_blackFrame.transform.localScale = new Vector3(
				oldBlackFrameScale.x,
				rewardContainerHeight + 40,
				oldBlackFrameScale.z);
				
			Vector3 oldRewardContainerPos = this.m_rewardList.transform.localPosition;
			this.m_rewardList.transform.localPosition = new Vector3(
				oldRewardContainerPos.x,
				currentHeight-20,
				oldRewardContainerPos.z);
			
			currentHeight -= (rewardContainerHeight + 60);
		}
		else
		{
			Bounds rewardContainerBounds = NGUIMath.CalculateRelativeWidgetBounds(this.m_rewardList.transform);
			float rewardContainerHeight = rewardContainerBounds.size.y * this.m_rewardList.transform.localScale.y + 30;
			
			Vector3 oldBlackFrameScale = this.m_blackFrame.transform.localScale;
			this.m_blackFrame.transform.localScale = new Vector3(
				oldBlackFrameScale.x,
				rewardContainerHeight + 30,
				oldBlackFrameScale.z);
				
			Vector3 oldRewardContainerPos = this.m_rewardList.transform.localPosition;
			this.m_rewardList.transform.localPosition = new Vector3(
				oldRewardContainerPos.x,
				currentHeight-50,
				oldRewardContainerPos.z);
			
			currentHeight -= rewardContainerHeight + 50;
		}
		
		
		Vector3 oldMessage2Pos = this.m_labelMessage2.transform.localPosition;
		// The second message only takes space when it is active, which happens for out-of-energy
		// offers; otherwise it is parked at y 0.
		if (this.m_labelMessage2.gameObject.activeSelf)
		{
			this.m_labelMessage2.transform.localPosition = new Vector3(
				oldMessage2Pos.x,
				currentHeight,
				oldMessage2Pos.z);
			
			currentHeight -= NGUIMath.CalculateRelativeWidgetBounds(this.m_labelMessage2.transform).size.y * this.m_labelMessage2.transform.localScale.y + 20;
		}
		else
		{
			this.m_labelMessage2.transform.localPosition = new Vector3(
				oldMessage2Pos.x,
				0,
				oldMessage2Pos.z);
		}
		
		Vector3 oldBuyButtonPos = this.m_purchaseButton.transform.localPosition;
		Bounds buyButtonBounds = NGUIMath.CalculateRelativeWidgetBounds(this.m_purchaseButton.transform);
		float buttonHeight = buyButtonBounds.size.y * this.m_purchaseButton.transform.localScale.y;
		// The button's centre goes half its height below the cursor, and the cursor then moves the
		// other half plus a 20 margin; e.g. a 60-high button moves the cursor 30 and then 50.
		currentHeight -= (buttonHeight * 0.5f);
		this.m_purchaseButton.transform.localPosition = new Vector3(
			m_purchaseButton.transform.localPosition.x,
			currentHeight,
			m_purchaseButton.transform.localPosition.z
		);
		
		currentHeight -= (buttonHeight * 0.5f + 20);
		
		// With H = |currentHeight|, moving the container up by H/2 centres a stack that runs from
		// 0 to -H, and the main frame is scaled to H. E.g. a final cursor of -700 gives container
		// y 350 and frame height 700.
		this.m_container.transform.localPosition = new Vector3(0, Mathf.Abs(currentHeight) * 0.5f, 0);
		
		Vector3 oldMainFrameScale = this.m_mainFrame.transform.localScale;
		this.m_mainFrame.transform.localScale = new Vector3(
			oldMainFrameScale.x,
			Mathf.Abs(currentHeight),
			oldMainFrameScale.z);
			
		Vector3 oldHeaderPos = this.m_header.transform.localPosition;
		this.m_header.transform.localPosition = new Vector3(
			oldHeaderPos.x,
			Mathf.Abs(currentHeight) * 0.5f, 
			oldHeaderPos.z);
			
        yield return null;
	}
	
    /// <summary>
    /// Lays the cells out in rows of at most four, each row centred, using the first cell's
    /// measured size for all cells. Example: six cells give rows of four and two; with cell width
    /// 80 and xOffset 100, the row of two is 260 wide and its cells get x -130 and 50. Rows step
    /// down by cell height plus yOffset, and all cells sit at z -5.
    /// </summary>
    private void arrangeItems()
	{
		if (this.m_objList == null || this.m_objList.Length <= 0)
            return;

        Vector3 size = NGUIMath.CalculateRelativeWidgetBounds(this.m_objList[0].transform).size;
        int max_column = 4;

		List<List<GameObject>> box_list = new List<List<GameObject>>();
        int line = 1;
        int count = 1;
        foreach (GameObject item in m_objList)
        {
            if (box_list.Count < line)
                box_list.Add(new List<GameObject>());
            box_list[line - 1].Add(item);

            // count is the 1-based slot for the next item; after the fourth item it exceeds
            // max_column, so a new row starts.
            count++;
            if (count > max_column)
            {
                line++;
                count = 1;
            }
        }


        for (int i = 0; i < box_list.Count; i++)
        {
            List<GameObject> items = box_list[i];
			

            float y = -i * (size.y + this.yOffset);
            float width = items.Count * size.x + (items.Count - 1) * this.xOffset;

            for (int j = 0; j < items.Count; j++)
            {
                GameObject item = items[j];

                float x = (j * (size.x + this.xOffset) - width * 0.5f);
                item.transform.localPosition = new Vector3(x, y, -5);
            }
        }
		
		// Reached only when the grid has at least one cell; it fills the unit info panel and
		// starts the model load.
		if (this.m_displayUnit != null)
		{
			this.m_unitInfoObject.Init(this.m_displayUnit);
			this.StartCoroutine(this.LoadUnit());
		}
	}
	
	/// <summary>
	/// Waits until the unit's asset load task is done before building the model under
	/// m_unitPrefabParent, scaled to 0.6 and set one unit forward in z.
	/// </summary>
	private IEnumerator LoadUnit()
    {
        var unit_loader = EvbeDor.Service.Get<UnitAssetService>();
        yield return this.StartTask(unit_loader.loadSingleUnitFlow(this.m_displayUnit.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.NB, false, false)).UntilDone;

       
        GameObject unitPrefab = GameGUIUtility.DisplayPrefab(this.m_unitPrefabParent.transform, this.m_displayUnit, (BH6Constants.GameLayer)this.gameObject.layer, false, true);
        unitPrefab.transform.localScale = new Vector3 (0.6f, 0.6f, 1f);
		unitPrefab.transform.localPosition = new Vector3(0, 0, -1);

        yield return null;
    }
	
    private void InitItemData(int index, params object[] data)
    {
        this.m_objList[index].GetComponent<GeneralRewardItem>().SetData(data);
    }

	//==============================================================================
	private void OnAndroidBackButton()
	{
		this.OnRejectButtonClicked();
	}

	//==============================================================================
	private void OnPurchaseButtonClicked()
	{
		// Shows a polling indicator, hands the store item to IAPService to buy and closes the top
		// popup; nothing here handles the purchase outcome.
		EvbeDor.Service.Get<PopupService>().ShowPolling(string.Empty);
		EvbeDor.Service.Get<IAPService>().BuyProduct(this.m_appstoreItem);
        EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);
	}

	//==============================================================================
	private void OnRejectButtonClicked()
	{
		// The offer closes before the decision. If IAPService reports this as the last allowed
		// rejection for the product and version, a warning is shown instead of rejecting at once.
		EvbeDor.Service.Get<PopupService>().CloseTopestPopup(false);

		if (EvbeDor.Service.Get<IAPService>().IsCashBundleLeftLastReject(
			this.m_cashBundlePack.productID,
			this.m_cashBundlePack.version))
		{
			this.OpenCashBundleRejectionWarningPopup();
		}
		else
		{
			this.RejectCashBundle();
		}
	}

	//==============================================================================
	private void OpenCashBundleRejectionWarningPopup()
	{
		// OK confirms the rejection; No opens a new cash bundle popup for the same pack, which
		// runs Init again.
		EvbeDor.Service.Get<PopupService>().ShowGeneralPopup(
			string.Empty,
			Text.Get("SHOP_POPUP_CASH_BUNDLE_LAST_REJECT_WARNING"),
            ErrorType.OtherErrors,
			Text.Get("BUTTON_OK"),
			(object[] action) =>
			{
				this.RejectCashBundle();
			},
			Text.Get("BUTTON_NO"), (object[] action) =>
			{
				EvbeDor.Service.Get<PopupService>().ShowCashBundlePopup(this.m_cashBundlePack);
			},
			true,
			true
		);
	}

	//==============================================================================
	private void RejectCashBundle()
	{
		// Clears the current cash bundle purchase that Init set, then reports the rejection for
		// this product and version.
		EvbeDor.Service.Get<IAPService>().m_currentCashBundlePurchase = null;
		EvbeDor.Service.Get<IAPService>().RejectCashBundle(
			this.m_cashBundlePack.productID,
			this.m_cashBundlePack.version
		);
	}
}
