/*
 * A menu item that rides a curved iTween path as its parent list scrolls. InitItem names the
 * object by its index and records the parent's start position and the item's starting fraction
 * along the dial. It then starts loading the unit's assets and prefab. Each LateUpdate turns the
 * parent's x movement into a wrapped fraction along the path. Near either end of the path, the
 * item becomes the list's selection and raises OnMenuItemisSelected, which DialDraggablePanel uses
 * to compute its snap.
 */
using System.Collections;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

public class DialItem : MonoBehaviour
{
	[SerializeField]
	private float m_threshold;

	[SerializeField]
	private GameObject m_bgSprite;

	[SerializeField]
	private GameObject m_selectorObj;

	[SerializeField]
	private Transform m_parent;

	[SerializeField]
	private Vector3 m_OriParentPos;

	private int m_selectedIdx;

	private float m_percentage;

	private float m_originalPercentageLocation;

	/// <summary>
	/// Width of the selection zone at each end of the path: with 0.15, fractions below 0.15 or
	/// above 0.85 select.
	/// </summary>
	[SerializeField]
	private float m_scrollToleranceTuning = 0.15f;

	public static GalnovoAction OnMenuItemisSelected;

	private void LateUpdate()
	{
		this.TransformMenuItem();
	}

	/// <summary>
	/// The name set here is the index that TransformMenuItem and CalculateConstrain parse. The
	/// starting fraction is the new x divided by the whole dial width.
	/// </summary>
	public void InitItem(int index, Vector3 pos, uint unitID)
	{
		base.gameObject.name = index.ToString();
		this.m_OriParentPos = base.transform.parent.transform.localPosition;
		base.transform.localPosition = pos;
		this.m_originalPercentageLocation = Mathf.Abs(base.transform.localPosition.x / base.transform.parent.GetComponent<DialMenuListControl>().TotalDialMenuWidth);
		this.putOnDialPath(this.m_originalPercentageLocation);
		this.StartTask(this._DisplayData(unitID));
	}

	private void putOnDialPath(float percentage)
	{
		iTween.PutOnPath(base.gameObject, iTweenPath.GetPath("MyPath"), percentage);
	}

	/// <summary>
	/// Moving the parent left by d adds d / TotalDialMenuWidth to the fraction. Subtracting the
	/// floor wraps it into 0..1, so 1.2 becomes 0.2 and -0.3 becomes 0.7.
	/// </summary>
	private void TransformMenuItem()
	{
		Vector3 movingDelta = this.m_OriParentPos - base.transform.parent.transform.localPosition;
		this.m_percentage = movingDelta.x / base.transform.parent.GetComponent<DialMenuListControl>().TotalDialMenuWidth + this.m_originalPercentageLocation;
		this.m_percentage -= Mathf.Floor(this.m_percentage);
		this.putOnDialPath(this.m_percentage);
		bool flag = this.m_scrollToleranceTuning > this.m_percentage || this.m_percentage > 1f - this.m_scrollToleranceTuning;
		DialMenuListControl mlc = base.transform.parent.GetComponent<DialMenuListControl>();
		// Fires only when selectedID differs from this item's index, so the event is raised once
		// per change of selection.
		if (flag && mlc.selectedID.ToString() != base.gameObject.name && int.TryParse(base.gameObject.name, out this.m_selectedIdx))
		{
			mlc.selectedID = this.m_selectedIdx;
			DialItem.OnMenuItemisSelected.InvokeEvent(new object[]
			{
				base.gameObject
			});
		}
		flag = (this.m_scrollToleranceTuning <= this.m_percentage && this.m_percentage <= 1f - this.m_scrollToleranceTuning);
		if (flag)
		{
			this.m_selectedIdx = -1;
		}
	}

	/// <summary>
	/// Shows a polling popup while the unit's assets load and waits for that task. It then hides
	/// the popup and places the unit prefab under m_parent on that object's layer.
	/// </summary>
	private IEnumerator _DisplayData(uint unitID)
	{
		Unit unit = new Unit(unitID);
		UnitAssetService unit_loader = Service.Get<UnitAssetService>();
		Service.Get<PopupService>().ShowPolling(string.Empty);
		yield return this.StartTask(unit_loader.loadSingleUnitFlow(unitID, UnitBundleLoader.UNIT_ASSET_TYPE.NB, false, false)).UntilDone;
		Service.Get<PopupService>().HidePolling();
		if (this.m_parent != null)
		{
			GameGUIUtility.DisplayPrefab(this.m_parent.transform, unit, (BH6Constants.GameLayer)this.m_parent.gameObject.layer, false, true);
		}
		yield break;
	}
}
