/*
 * Shows a confirmation popup before a unit evolves, with thumbnails of the current unit and of the
 * unit it will evolve into. Enabling hooks up the evolve button, the close button and the Android
 * back handler, hides both thumbnails, and starts loading the evolved unit's assets. The
 * thumbnails appear only once that load finishes. Every way out deactivates the parent object, and
 * evolving also asks the PanelControl above to show the evolve layer.
 */
using UnityEngine;
using System.Collections;
using UnityExtensions;

public class UnitEvolvePrompt : MonoBehaviour {

	[SerializeField]
	private GameObject m_evolvebutton;
	[SerializeField]
	private GameObject m_closebutton;
	[SerializeField]
	private UILabel m_labelDescription;
	[SerializeField]
	private UITexture m_currentUnitTexture;
	[SerializeField]
	private UITexture m_evolvedUnitTexture;

	void OnEvolveClick(GameObject param )
	{
		Close();
		GetComponentInParent<PanelControl>().ForceShowUnitEvolveLayer();
	}
	
	void OnCloseClick(GameObject param)
	{
		Close();
	}


	IEnumerator RefreshUnitIcons()
	{

		// The evolved form is the meta entry named by the current unit's NextEvolve in the
		// "unit_stats" table, and the cast expects that entry to be an MUnit.
		MUnit evolvedUnit = (MUnit)GameUtility.GetMetaManager().GetMetaObject( UnitSoloDisplay.unitdata.getMetaUnit().NextEvolve, "unit_stats" );
		var unit_loader = EvbeDor.Service.Get<UnitAssetService>();
		// Waits for the evolved unit's assets to load, so that its thumbnail texture can be read
		// below.
		yield return this.StartTask( unit_loader.loadSingleUnitFlow( evolvedUnit.ID, UnitBundleLoader.UNIT_ASSET_TYPE.NB, false, false) ).UntilDone;

		Unit evol = new Unit(evolvedUnit.ID);

		m_currentUnitTexture.gameObject.SetActive(true);
		m_evolvedUnitTexture.gameObject.SetActive(true);

		m_currentUnitTexture.SetTexture(UnitSoloDisplay.unitdata.GetIconThumbnailTexture(), false);
		m_evolvedUnitTexture.SetTexture(evol.GetIconThumbnailTexture(), false);		


	}

	void OnEnable()
	{
		ADUtilServiceManager.onAndroidBackClicked += OnAndroidBack;
		UIEventListener.Get(m_evolvebutton).onClick += OnEvolveClick;
		UIEventListener.Get(m_closebutton).onClick  += OnCloseClick;

		// Thumbnails stay hidden until RefreshUnitIcons finishes, so images from an earlier
		// opening do not show while loading.
		m_currentUnitTexture.gameObject.SetActive(false);
		m_evolvedUnitTexture.gameObject.SetActive(false);
		
		this.StartTask(RefreshUnitIcons());
	}

	void OnDisable()
	{
		ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBack;
		UIEventListener.Get(m_evolvebutton).onClick -= OnEvolveClick;
		UIEventListener.Get(m_closebutton).onClick  -= OnCloseClick;

	}

	void OnAndroidBack()
	{
		Close();
	}

	void Close()
	{
		transform.parent.gameObject.SetActive(false);
	}



}
