/*
 * Loads one unit's 3D model under the scene camera, then drops it into place with an effect.
 * DisplayPrefab destroys any earlier model and starts _LoadPrefabFlow through the UnitAssetService
 * task runner. That flow shows a polling popup, loads the unit's assets and builds the model on
 * the camera's layer. It then either plays the drop or hides the model, depending on ShowPrefab.
 * IsLoading reads true from the DisplayPrefab call until that flow finishes, so a caller can poll
 * it. displayPrefabFlow later reactivates a hidden model and plays the drop by itself.
 */
using UnityEngine;
using System.Collections;
using EvbeDor;
using UnityExtensions;

public class UnitDetailDisplay : MonoBehaviour {

	[SerializeField] GameObject m_camera;
	[SerializeField] GameObject m_dropEffect;
	[SerializeField] float 	m_dropHeight = 10f;
	[SerializeField] float	m_dropTime = 0.5f;

	GameObject m_unitObj;
	Unit 	m_unitData;
	public bool m_display;
	bool m_loading;

	public Unit UnitData
	{
		get{ 
			return m_unitData;
		}
		set {
			m_unitData = value;
		}
	}

	public bool ShowPrefab
	{
		get{
			return m_display;
		}
		set{
			m_display = value;
		}
	}

	public bool IsLoading
	{
		get{
			return m_loading;
		}
	}

	void OnEnable()
	{

	}

	void OnDisable()
	{

	}

	/// <summary>
	/// Lifts the model by m_dropHeight and tweens it back down over m_dropTime, then waits the same
	/// time by summing frame deltas. After that it parents a drop effect to the model and waits
	/// until that effect object is destroyed. With height 10 and time 0.5, the model starts 10
	/// units up and lands after about half a second.
	/// </summary>
	IEnumerator _UnitDropFlow(GameObject unit, Unit unitData)
	{
		if (unit == null || unitData == null || unitData.getMetaUnit() == null) {
			yield break;
		}
		unit.transform.position += new Vector3(0, m_dropHeight, 0);
		MUnit metaUnit = unitData.getMetaUnit();
		iTween.MoveBy(unit, iTween.Hash(
			"amount", new Vector3(0, -m_dropHeight, 0),
			"easetype", iTween.EaseType.easeInSine,
			"time", m_dropTime
		));

		float time = 0.0f;
		while(time < m_dropTime) {
			time += Time.deltaTime;
			yield return null;
		}

		if (metaUnit != null) {
			GameObject dropEffect = Instantiate(m_dropEffect) as GameObject;
			dropEffect.transform.parent = unit.transform;
			dropEffect.transform.localScale = Vector3.one;
			dropEffect.transform.localPosition = Vector3.zero;
			while (dropEffect != null) {
				yield return null;
			}
		}
	}

	public IEnumerator displayPrefabFlow() {
		m_unitObj.SetActive(true);
		yield return Service.Get<UnitAssetService>().StartTask(_UnitDropFlow(m_unitObj, m_unitData)).UntilDone;
	}

	public void DisplayPrefab()
	{
		// Both a camera to parent the model under and a unit to load are needed; without them
		// nothing changes and IsLoading keeps its old value.
		if (m_camera == null || m_unitData == null) {
			return;
		}

		if (m_unitObj != null) {
			Destroy(m_unitObj);
		}

		Service.Get<UnitAssetService>().StartTask(_LoadPrefabFlow());
		m_loading = true;
	}

	public IEnumerator _DisplayPrefab()
	{
		UnitAssetService unit_loader = Service.Get<UnitAssetService>();
		yield return Service.Get<UnitAssetService>().StartTask(unit_loader.loadSingleUnitFlow(m_unitData.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.ALL, false, false)).UntilDone;

		if (m_unitObj != null) {
			DestroyObject(m_unitObj);
		}
		m_unitObj = GameGUIUtility.DisplayPrefab(m_camera.transform, m_unitData, (BH6Constants.GameLayer) m_camera.layer, false, true);
		ChangeAlpha AnimeAlpha = m_unitObj.AddComponent<ChangeAlpha>();
		if (ShowPrefab) {
			AnimeAlpha.m_alpha = 1.0f;
		} else {
			AnimeAlpha.m_alpha = 0.0f;
		}
		m_loading = false;
	}

	public IEnumerator _LoadPrefabFlow()
	{
		UnitAssetService unit_loader = Service.Get<UnitAssetService>();
		PopupService popup = Service.Get<PopupService>();
		popup.ShowPolling(string.Empty);
		yield return Service.Get<UnitAssetService>().StartTask(unit_loader.loadSingleUnitFlow(m_unitData.unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.ALL, false, false)).UntilDone;

		if (m_unitObj != null) {
			DestroyObject(m_unitObj);
		}
		m_unitObj = GameGUIUtility.DisplayPrefab(m_camera.transform, m_unitData, (BH6Constants.GameLayer) m_camera.layer, false, true);
		if (ShowPrefab) {
			yield return unit_loader.StartTask(_UnitDropFlow(m_unitObj, m_unitData)).UntilDone;
		}
		else {
			m_unitObj.SetActive(false);
		}
		popup.HidePolling();
		m_loading = false;
	}
}
