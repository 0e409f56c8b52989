/*
 * Shows a newly obtained unit. Init stores an optional finish callback and starts a coroutine that
 * waits half a second, turns on the rarity effect, adds the unit prefab to the panel, fills the
 * rarity label and info display, and reveals them. A press on this object ends the sequence: it
 * unloads other prefabs, forces a garbage collection, closes the popup and invokes the callback.
 * m_lock makes every later press return early.
 */
using System.Collections;
using UnityEngine;
using UnityExtensions;

public class NewUnitAnimationHandler : MonoBehaviour
{
	public NewUnitAnimationHandler() {}

	#region Editor parameters
	[SerializeField] private Animation 	m_animation;
	
	[SerializeField] private GameObject m_unitPanel;
	[SerializeField] private GameObject m_unitInfoDisplay;
	[SerializeField] private GameObject m_rarityObject;
	[SerializeField] private UILabel 	m_rarityLabel;
	
	[SerializeField] private GameObject[] m_effectsList;
	#endregion

	private GalnovoAction m_onAnimationFinishedCallback;
	private bool 	   m_lock;

	public void Init(Unit unit, GalnovoAction onAnimationFinishedCallback = null)
	{
		m_onAnimationFinishedCallback = onAnimationFinishedCallback;
		this.StartTask(ShowUnitPanel(unit));
	}

	private IEnumerator ShowUnitPanel(Unit unit)
	{
		yield return new WaitForSeconds(0.5f);
		

		int rarity = unit.getMetaUnit().RarityTier;
		foreach(var effect in m_effectsList)
		{
			// Tiers 3, 4 and 5 each have an effect of their own, and tiers 1 and 2 share
			// FX_showing2; rarity 4 turns on only FX_showing4, and unmatched effects are left as
			// they are.
			if(effect.name == "FX_showing3" && rarity == 3)
				effect.SetActive(true);
			else if(effect.name == "FX_showing4" && rarity == 4)
				effect.SetActive(true);
			else if(effect.name == "FX_showing5" && rarity == 5)
				effect.SetActive(true);
			else if(effect.name == "FX_showing2")
			{
				if(rarity == 1 || rarity == 2)
				{
					effect.SetActive(true);
				}
			}
		}

		var unitMeta = unit.getMetaUnit();
		var unitObject = unitMeta.GetFullUnitPrefab();
		if (unitObject != null)
		{
			unitObject = NGUITools.AddChild(m_unitPanel, unitObject);
			unitObject.transform.localPosition = new Vector3(0, -100f, 0);
			Camera cam = unitObject.GetComponentInParent<Camera>();
			// XOR flips the UnitDetail bit in the mask of the nearest camera on or above the new
			// unit: the layer is hidden if it was shown, and shown if it was hidden.
			cam.cullingMask = cam.cullingMask ^ (1 << LayerMask.NameToLayer("UnitDetail"));
		}

		// Tier 5, for example, looks up GACHA_RARITY_5.
		m_rarityLabel.text = Text.Get("GACHA_RARITY_" + unitMeta.RarityTier);

		m_unitInfoDisplay.GetComponent<GachaAnimationUnitInfoDisplay>().Init(unit);

		m_rarityObject.SetActive(true);
		m_unitPanel.SetActive(true);
		m_unitInfoDisplay.SetActive(true);
		yield return null;
	}

	private void EndAllAnimationSequence()
	{
		if (m_lock)
			return;

		m_lock = true;

		GameUtility.UnloadOtherPrefabs();
		System.GC.Collect ();

		Service.Get<PopupService>().CloseTopestPopup(false);
		if (m_onAnimationFinishedCallback != null)
		{
			m_onAnimationFinishedCallback.InvokeEvent();
		}
	}

	/// <summary>
	/// Any press ends the sequence, whatever the pressed value; the lock makes every call after the
	/// first return at once.
	/// </summary>
	private void OnPress(bool pressed)
	{
		EndAllAnimationSequence();
	}
}
