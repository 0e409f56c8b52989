/*
 * Shows one in-app purchase pack and reports clicks by raising the static OnIAPItemObjectClicked
 * event with its product ID. It can be filled either from a store item, which supplies the
 * localized title and price and uses IAPService for the ID and amount, or from an IAPObject alone.
 * Both routes end in the private Init.
 */
using UnityEngine;
using UnityExtensions;

public class IAPItemObject : MonoBehaviour
{
	[SerializeField]
	private GameObject m_button;

	[SerializeField]
	private UILabel m_labelName;

	[SerializeField]
	private UILabel m_labelPrice;

	[SerializeField]
	private UILabel m_quantityLabel;

	[SerializeField]
	private UITexture m_icon;

	public string m_productId;

	public static GalnovoAction OnIAPItemObjectClicked;

	private void Start()
	{
		UIEventListener.Get(m_button.gameObject).onClick += OnButtonClicked;
	}

	public void Init(AppstoreItem item)
	{
		IAPObject iapObject = EvbeDor.Service.Get<IAPService>().GetIAPObject(item.productId);
		Init((int)iapObject.ID, item.localizedTitle, item.localizedPriceString, iapObject.Amount.ToString(), item.productId);
	}

	public void Init(IAPObject obj)
	{
		Init((int)obj.ID, obj.Name, obj.Price, obj.Amount.ToString(), obj.ProductID);
	}

	private void Init(int id, string name, string price, string quantity, string productID)
	{
		// An empty name leaves the label's existing text as it is.
		if (!string.IsNullOrEmpty(name))
		{
			m_labelName.SetLocalizedText(name);
		}
		m_labelPrice.text = price;
		m_quantityLabel.text = quantity;
		m_productId = productID;
		m_labelPrice.ConstraintSize();
		// The icon path uses the ID plus 1: ID 0 loads "Textures/Shop/iap_pack1"; if no texture is
		// found, the current icon stays.
		Texture mainTexture = Resources.Load<Texture>("Textures/Shop/iap_pack" + (id + 1));
		if (mainTexture != null)
		{
			m_icon.mainTexture = mainTexture;
		}
	}

	public void OnButtonClicked(GameObject param)
	{
		OnIAPItemObjectClicked.InvokeEvent(new object[] { m_productId });
	}
}
