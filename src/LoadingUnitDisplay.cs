/*
 * Shows one randomly chosen unit while loading. DisplayRandomUnit picks a unit, and DisplayUnit
 * fills in the name, rarity stars and element icon and starts a coroutine that loads the unit's
 * bundle and then creates its prefab. DisplayElementType sets currentElement, which ShowUnit later
 * uses to choose the matching background and overlay color. ShowUnit and DestroyUnit let callers
 * hide or remove the showcase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityEngine;
using UnityExtensions;

public class LoadingUnitDisplay : MonoBehaviour
{
	[SerializeField] GameObject m_unitTextureParent;
	[SerializeField] UILabel m_unitName;
	[SerializeField] List<GameObject> m_starList = new List<GameObject> ();
	[SerializeField] UISprite m_unitElement;
	[SerializeField] UISprite m_infoFrame;

	[SerializeField] UITexture[] m_backgroundList;
	[SerializeField] Color[] m_overlayColors;
	[SerializeField] Transform m_backgroundRoot;
	[SerializeField] UITexture m_overlay;


	GameObject m_unitObj;
	Unit m_displayunit;
	UITexture m_background;
	int currentElement;

	public bool isUnitDisplayed = false;

	void Start ()
	{
	}

	/// <summary>
	/// When resources are missing, picks from the fixed starter list. Otherwise it tries up to ten
	/// random ids, skips three excluded ids, and keeps the first unit that has meta data and a
	/// RarityTier of at least minimumRarity.
	/// </summary>
	public void DisplayRandomUnit (int minimumRarity = 4)
	{
		if(GameUtility.HasMissingResource())
		{	
			DisplayStarterUnit();
		}
		else
		{
			bool found = false;
			int limit = 10;
			int count = 0;
			while(found == false && count++ < limit)
			{
				// Random.Range with int arguments excludes the maximum, so ids run from 1 to 323.
				uint randNum = (uint)UnityEngine.Random.Range (1, 324);
				if(randNum != 238 && randNum != 239 && randNum != 240)
				{
					m_displayunit = new Unit(randNum);
					// A candidate with no meta data, or with a tier below the floor, is rejected
					// and the loop draws again.
					if(m_displayunit != null && m_displayunit.getMetaUnit() != null && m_displayunit.getMetaUnit().RarityTier >= minimumRarity)
					{
						found = true;
					}
				}
			}

			// Finding no unit within the limit replaces the choice with a random starter unit.
			if(!found)
			{
				DisplayStarterUnit();
			}
		}

		DisplayUnit ();
	}

	void DisplayStarterUnit ()
	{
		// Picks uniformly from a fixed id list, with no rarity or meta check.
		uint[] rarityList = {6, 9, 18, 27, 62, 68, 71, 74, 80, 95};
		int i = UnityEngine.Random.Range (0, rarityList.Length);
		m_displayunit = new Unit (rarityList[i]);
	}

	public void DisplayUnit ()
	{
		// Logs an error and stops when no unit was chosen, leaving the current display as it is.
		if(m_displayunit == null)
		{
			D.Error ("Display Unit is missing");
			return;
		}

		// The coroutine pauses at the bundle load, so the name, stars and element below, including
		// currentElement, are set before the prefab and background appear.
		StartCoroutine(LoadUnitTexture(0.8f));

		m_unitName.text = Text.Get(m_displayunit.getMetaUnit().UnitName, TextSubjectVerbAgreement.SINGULAR);

		DisplayStars (m_displayunit.getMetaUnit().RarityTier);
		DisplayElementType ();
	}

	IEnumerator LoadUnitTexture (float targetScale = 0.8f)
	{
        // Removes any unit left from an earlier call before loading the next one.
        if (m_unitObj != null) {
			UnityEngine.Object.DestroyObject (m_unitObj);
        }

        UnitAssetService unit_loader = Service.Get<UnitAssetService>();
		yield return this.StartTask(unit_loader.loadSingleUnitFlow(m_displayunit.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.NB, false, false)).UntilDone;

		if (m_unitTextureParent != null) 
		{
			GameObject unitPrefab = m_displayunit.getMetaUnit().GetFullUnitPrefab();
			// If the prefab is still unavailable, starts over with a new random pick at rarity 4
			// or higher; this coroutine ends and the new call starts its own.
			if(unitPrefab == null)
			{
				DisplayRandomUnit(4);
				yield break;
			}

			m_unitObj = GameGUIUtility.DisplayPrefab (m_unitTextureParent.transform, m_displayunit, (BH6Constants.GameLayer)m_unitTextureParent.gameObject.layer, false, true);
			// Scales the unit and every particle system under this display by targetScale. For
			// example, a start size of 2 becomes 1.6 at 0.8, so the effects match the smaller
			// model.
			m_unitObj.transform.localScale = new Vector3(targetScale, targetScale, 1.0f);
			ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
			for (int i = 0; i < particles.Length; ++i)
			{
				particles[i].startSize *= targetScale;
			}

			isUnitDisplayed = true;

			ShowUnit(true);
		}
	}

	public void ShowUnit(bool enabled = true)
	{
		if (m_unitObj != null) 
		{
			m_unitObj.SetActive(enabled);
		}
		if(null != m_overlay)
		{
			m_overlay.gameObject.SetActive(enabled);
		}
		if(null != m_backgroundRoot)
		{
			m_backgroundRoot.gameObject.SetActive(enabled);
		}

		if(enabled)
		{
			if(null != m_backgroundRoot && null != m_backgroundList
				&& m_backgroundList.Length > currentElement)
			{
				// Each show clones a new background from the list by element index, and hiding
				// destroys it.
				if(null != m_background)
				{
					UnityEngine.Object.Destroy(m_background.gameObject);
				}
				m_background = UnityEngine.Object.Instantiate (m_backgroundList[currentElement]) as UITexture;
				if(null == m_background)
				{
					D.Error ("null == m_background");
					return;
				}
				m_background.transform.parent = m_backgroundRoot;
				m_background.transform.localScale = Vector3.one;
			}
			if(null != m_overlay && m_overlayColors.Length > currentElement)
			{
				Color overlayColor = m_overlayColors[currentElement];
				m_overlay.color = overlayColor;
				// The overlay alpha comes from the chosen color's own alpha.
				m_overlay.alpha = overlayColor.a;
			}
		}
		else
		{
			if(null != m_background)
			{
				UnityEngine.Object.Destroy(m_background.gameObject);
				m_background = null;
			}
		}
	}

	public void DestroyUnit ()
	{
		if (m_unitObj != null)
		{
			UnityEngine.Object.DestroyObject(m_unitObj);
		}
	}

	void DisplayElementType()
	{
		if (m_unitElement != null)
		{
			// The sprite, frame tint and currentElement are set together. An element outside these
			// five leaves all three as they were for the previous unit.
			switch(m_displayunit.getMetaUnit().UnitElement)
			{
				case MUnit.enumUnitElement.eGREEN:
					m_unitElement.spriteName = "green_orbs";
					currentElement = 0;
					m_infoFrame.color = Color.green;
					break;
				case MUnit.enumUnitElement.eRED:
					m_unitElement.spriteName = "red_orbs";
					currentElement = 1;
					m_infoFrame.color = Color.red;
					break;
				case MUnit.enumUnitElement.eBLUE:
					m_unitElement.spriteName = "blue_orbs";
					currentElement = 2;
					m_infoFrame.color = new Color(0f, 0.1765f, 0.902f);
					break;
				case MUnit.enumUnitElement.eYELLOW:
					m_unitElement.spriteName = "yellow_orbs";
					currentElement = 3;
					m_infoFrame.color = Color.yellow;
					break;
				case MUnit.enumUnitElement.ePURPLE:
					m_unitElement.spriteName = "purple_orbs";
					currentElement = 4;
					m_infoFrame.color = new Color(0.5f, 0.5f, 0.5f);
					break;
				default:
					break;
			}
		}
	}

	void DisplayStars(int rarity)
	{
		for (int i = 0; i < m_starList.Count; i++)
		{
			if(m_starList[i] == null)
				continue;

			// Stars at indices below the rarity are shown. For example, rarity 5 with seven slots
			// shows slots 0 to 4 and hides 5 and 6, and null slots are skipped.
			if(i < rarity)
			{
				m_starList[i].SetActive(true);
			}
			else 
			{
				m_starList[i].SetActive(false);
			}
		}
	}
}
