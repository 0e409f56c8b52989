/*
 * Shows the unit model on the evolution screen and applies the evolution when the animation panel
 * signals its end. Enabling subscribes to UnitEvolveAnimationPanel.ON_UNIT_END, spawns the current
 * unit's prefab and hides the info panel. On that signal, Refresh destroys the model, evolves the
 * shared unit data, sets the rarity label, spawns the evolved model, shows the info panel and the
 * top HUD, then raises OnEvolveCompleted. Disabling unsubscribes, destroys the spawned model and
 * unloads other prefabs.
 */
using UnityEngine;
using System.Collections;
using UnityExtensions;

public class UnitAnimationDisplay : MonoBehaviour {

	
	[SerializeField]
	private GameObject			m_info;
	[SerializeField]
	private UILabel 		 	m_label;

	private Unit 				m_unit;
	private GameObject 			m_unitObj;
	
	public static GalnovoAction	OnEvolveCompleted;

	void OnEnable()
	{
        UnitEvolveAnimationPanel.ON_UNIT_END  += Refresh;
		DisplayData();
		if( m_info != null )
		{
			m_info.SetActive(false);
		}
		
	}

	void OnDisable()
	{
		UnitEvolveAnimationPanel.ON_UNIT_END -= Refresh;
		if( m_unitObj != null )
		{
			 Object.DestroyObject(m_unitObj);
		}

        GameUtility.UnloadOtherPrefabs();
	}

	void ShowInfo()
	{
	    if( m_info != null )
		{
		    m_info.SetActive(true);
			// The info panel gets the shared unit data, which Refresh has already evolved, so it
			// shows the evolved unit.
			m_info.GetComponent<UnitSoloDisplay>().displayUnit = UnitSoloDisplay.unitdata;
			m_info.GetComponent<UnitSoloDisplay>().DisplayData();
		}
	}

	void Refresh(params object[] data)
	{
		if( m_unitObj != null )
		{
             Object.DestroyObject(m_unitObj);
		}

        // Evolving must come first because DisplayText and DisplayData both read
        // UnitSoloDisplay.unitdata.
        UnitSoloDisplay.unitdata.EvolveUnit();
        DisplayText();
		DisplayData();
		ShowInfo();
		GameUtility.OpenHUD(true,HUDService.HUDType.Top);

        if (OnEvolveCompleted != null) OnEvolveCompleted();
	}

	void DisplayText()
	{
		if( m_label != null )
		{
			// A tier outside 1 to 5 leaves the label text unchanged.
			switch( UnitSoloDisplay.unitdata.getMetaUnit().RarityTier)
			{
                case 1: m_label.text = Text.Get("BM_UEVL_COMMON"); break;
                case 2: m_label.text = Text.Get("BM_UEVL_UNCOMMON"); break;
                case 3: m_label.text = Text.Get("BM_UEVL_RARE"); break;
                case 4: m_label.text = Text.Get("BM_UEVL_SUPERRARE"); break;
                case 5: m_label.text = Text.Get("BM_UEVL_ULTRARARE"); break;
			}
		}
	}

	public void DisplayData()
	{
		m_unit = UnitSoloDisplay.unitdata;
		if( m_unit != null )
		{	
		    this.StartTask(_DisplayData());
		}
	}


	IEnumerator _DisplayData()
	{
		var unit_loader = EvbeDor.Service.Get<UnitAssetService>();
		yield return this.StartTask( unit_loader.loadSingleUnitFlow( m_unit.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.NB, false, false) ).UntilDone;
		
		// The model is parented here and placed on this object's layer, so a camera masked to that
		// layer renders it.
		m_unitObj = GameGUIUtility.DisplayPrefab( this.transform, m_unit,(BH6Constants.GameLayer)this.gameObject.layer,false,true );
	}
	
	void Move()
	{
		
	}
	
	void EndAnimation()
	{
		
	}
}
