/*
 * Plays a new-unit reveal. Init starts a coroutine that waits half a second, then turns on the
 * rarity effect, places the unit's full prefab in the panel, and fills the rarity and info
 * displays. Any press ends the sequence once, closing the popup and running the stored callback.
 */
using UnityEngine;
using System.Collections;

using UnityExtensions;
using EvbeDor;

public class NewUnitAnimationHandler : MonoBehaviour
{
	// Animation Variable
	[SerializeField]
	private Animation				m_animation;

	// Animation UI reference
	[SerializeField]
	private GameObject				m_unitPanel;
	[SerializeField]
	private GameObject				m_unitInfoDisplay;
	[SerializeField]
	private GameObject				m_rarityObject;
	[SerializeField]
	private UILabel					m_rarityLabel;
	[SerializeField]
	private GameObject[]			m_effectsList;

	// On Animation Finished Callback
	// Callback will be called in regardless if player skip the animation or not
	// If player skip it, the function will be called prematurely
	private GalnovoAction				m_onAnimationFinishedCallback					= null;

	// Lock animation
	private bool					m_lock											= false;

	// Initialize Data
	public void Init(Unit unit, GalnovoAction onAnimationFinishedCallback = null)
	{
		m_onAnimationFinishedCallback = onAnimationFinishedCallback;

		this.StartTask(ShowUnitPanel(unit));
	}

	// Play the unit effect panel coroutine
	private IEnumerator ShowUnitPanel(Unit unit)
	{
		yield return new WaitForSeconds(0.5f);

		// Play VFX depending on UR, HR, R, C
		int rarity = unit.getMetaUnit().RarityTier;
		// Effects are matched by object name. Rarities 3, 4 and 5 each have their own effect, and
		// 1 and 2 share FX_showing2. Effects whose case does not match are left as they are, so
		// rarity 4 enables only FX_showing4.
		foreach (GameObject effect in m_effectsList)
		{
			if (effect.name == "FX_showing3" && rarity == 3)
			{
				effect.SetActive(true);
			}
			else if (effect.name == "FX_showing4" && rarity == 4)
			{
				effect.SetActive(true);
			}
			else if (effect.name == "FX_showing5" && rarity == 5)
			{
				effect.SetActive(true);
			}
			else if (effect.name == "FX_showing2")
			{
				if (rarity == 1 || rarity == 2)
					effect.SetActive(true);
			}
		}

		MUnit unitMeta = unit.getMetaUnit();

		GameObject unitObject = unitMeta.GetFullUnitPrefab();
		if (unitObject != null)
		{
			unitObject = NGUITools.AddChild(m_unitPanel, unitObject);
			unitObject.transform.localPosition = new Vector3(0f, -100f, 0f);

			Camera camera = unitObject.GetComponentInParent<Camera>();
			// XOR flips the UnitDetail layer bit on the first camera found on the unit or its
			// parents. The & 31 keeps the shift within the mask's 32 bits.
			camera.cullingMask ^= 1 << (LayerMask.NameToLayer("UnitDetail") & 31);
		}

		// Show info
		m_rarityLabel.text = Text.Get("GACHA_RARITY_" + unitMeta.RarityTier);
		m_rarityLabel.ConstraintSize(0, 0);

		m_unitInfoDisplay.GetComponent<GachaAnimationUnitInfoDisplay>().Init(unit);

		// Show the panel containing information
		m_rarityObject.SetActive(true);
		m_unitPanel.SetActive(true);
		m_unitInfoDisplay.SetActive(true);

		yield return null;
	}

	//- This will get called if player clicks/touches the screen
	private void EndAllAnimationSequence()
	{
		// NGUI sends OnPress on both press and release. The lock stops one touch from closing the
		// popup twice or running the callback twice.
		if (m_lock == true)
			return;

		m_lock = true;

		System.GC.Collect();
		Service.Get<PopupService>().CloseTopestPopup();

		if (m_onAnimationFinishedCallback != null)
			m_onAnimationFinishedCallback.InvokeEvent();
	}

	private void OnPress(bool pressed)
	{
		EndAllAnimationSequence();
	}
}
