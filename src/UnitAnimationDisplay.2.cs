/*
 * Shows the unit held in UnitSoloDisplay.unitdata as a loaded prefab under this object. When the
 * evolve panel raises its end event, it evolves that unit, relabels it by rarity tier, rebuilds
 * the prefab and reveals the info panel. The end-event subscription lasts only while the object is
 * enabled, and disabling destroys the shown prefab and unloads other prefabs.
 */
using System.Collections;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

public class UnitAnimationDisplay : MonoBehaviour
{
	[SerializeField]
	private GameObject m_info;

	[SerializeField]
	private UILabel m_label;

	private Unit m_unit;

	private GameObject m_unitObj;

	private void OnEnable()
	{
		UnitEvolveAnimationPanel.ON_UNIT_END += Refresh;
		DisplayData();
		if (m_info != null)
		{
			m_info.SetActive(false);
		}
	}

	private void OnDisable()
	{
		UnitEvolveAnimationPanel.ON_UNIT_END -= Refresh;
		if (m_unitObj != null)
		{
			UnityEngine.Object.DestroyObject(m_unitObj);
		}
		GameUtility.UnloadOtherPrefabs();
	}

	private void ShowInfo()
	{
		if (m_info != null)
		{
			m_info.SetActive(true);
			m_info.GetComponent<UnitSoloDisplay>().displayUnit = UnitSoloDisplay.unitdata;
			m_info.GetComponent<UnitSoloDisplay>().DisplayData();
		}
	}

	private void Refresh(params object[] data)
	{
		if (m_unitObj != null)
		{
			UnityEngine.Object.DestroyObject(m_unitObj);
		}
		// The old prefab is destroyed first, so DisplayData replaces it with the evolved unit's
		// model rather than leaving a second one beside it.
		UnitSoloDisplay.unitdata.EvolveUnit();
		DisplayText();
		DisplayData();
		ShowInfo();
		GameUtility.OpenHUD(true, HUDService.HUDType.Top);
	}

	private void DisplayText()
	{
		if (m_label != null)
		{
			switch (UnitSoloDisplay.unitdata.getMetaUnit().RarityTier)
			{
			case 1:
				m_label.text = Text.Get("BM_UEVL_COMMON");
				break;
			case 2:
				m_label.text = Text.Get("BM_UEVL_UNCOMMON");
				break;
			case 3:
				m_label.text = Text.Get("BM_UEVL_RARE");
				break;
			case 4:
				m_label.text = Text.Get("BM_UEVL_SUPERRARE");
				break;
			case 5:
				m_label.text = Text.Get("BM_UEVL_ULTRARARE");
				break;
			}
		}
	}

	public void DisplayData()
	{
		m_unit = UnitSoloDisplay.unitdata;
		if (m_unit != null)
		{
			this.StartTask(_DisplayData());
		}
	}

	private IEnumerator _DisplayData()
	{
		UnitAssetService unit_loader = Service.Get<UnitAssetService>();
		// The unit's assets must finish loading before DisplayPrefab can build the model, so this
		// waits on the loader task.
		yield return this.StartTask(unit_loader.loadSingleUnitFlow(m_unit.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.NB)).UntilDone;
		m_unitObj = GameGUIUtility.DisplayPrefab(base.transform, m_unit, (BH6Constants.GameLayer)base.gameObject.layer);
	}

	private void Move()
	{
	}

	private void EndAnimation()
	{
	}
}
