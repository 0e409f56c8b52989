/*
 * Fills an end-of-battle popup from the player's saved battle data. Gold is shown only when some
 * was gained, and one icon is built for each gained unit and material. The loot grid's old
 * children are cleared, the new icons are laid out in it, and the grid is centred horizontally
 * before the popup organizer lays out the rest. It returns early, leaving the popup untouched,
 * when there is no player or no battle data.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopulateLossAversion : MonoBehaviour {
	public UILabel goldCount;
	// Use this for initialization
	void Start () {
		Populate();
	}
	
	public void Populate()
	{
		if(GameUtility.GetGamePlayer() == null)
			return;
		
		BattleData battleData = GameUtility.GetGamePlayer().battleData;
		if(battleData == null)
			return;

		// The whole gold row, the label's parent, is hidden when no coins were gained.
		if(battleData.coins_gained > 0)
		{
			goldCount.text = battleData.coins_gained.ToString();
			goldCount.transform.parent.gameObject.SetActive(true);
		}
		else
		{
			goldCount.transform.parent.gameObject.SetActive(false);
		}
		
		int currentItemIndex = 0;
		List<GameObject> createdDisplayItems = new List<GameObject>();
		foreach(Unit unit in battleData.units_gained)
		{
            // Entries with no unit or no meta unit are skipped and get no icon.
            if (unit == null || unit.getMetaUnit() == null)
            {
                continue;
            }

			// Icons are built before the grid is cleared, but they are only added to it
			// afterwards.
			GameObject displayObj = new GameObject();
			UITexture textureObj = displayObj.AddComponent<UITexture>();
			textureObj.mainTexture = unit.getMetaUnit().GetIconThumbnailTexture();
			textureObj.shader = Shader.Find("Unlit/Transparent");
			textureObj.GetComponent<UIWidget>().pivot = UIWidget.Pivot.TopLeft;
			createdDisplayItems.Add(displayObj);
		}
		
		foreach(MEvolutionMaterial evMaterial in battleData.materials_gained)
		{
            if (evMaterial == null)
            {
                continue;
            }

			GameObject displayObj = new GameObject();
			UITexture textureObj = displayObj.AddComponent<UITexture>();
			textureObj.mainTexture = evMaterial.GetMaterialTexture();
			textureObj.shader = Shader.Find("Unlit/Transparent");
			textureObj.GetComponent<UIWidget>().pivot = UIWidget.Pivot.TopLeft;
			createdDisplayItems.Add(displayObj);
		}

        UIGrid unitLootGrid = GetComponentInChildren<UIGrid>();

        List<GameObject> destroyMe = new List<GameObject>();
        // Children are gathered first because detaching them changes childCount and the indexes.
        for (int i = 0; i < unitLootGrid.transform.childCount; ++i)
        {
            Transform child = unitLootGrid.transform.GetChild(i);
            destroyMe.Add(child.gameObject);
        }
        unitLootGrid.transform.DetachChildren();

        //Destroy each AFTER we detach them to ensure that we don't
        //get any weird invalid reference bugs
        for (int i = 0; i < destroyMe.Count; ++i)
        {
            Destroy(destroyMe[i]);
        }
        destroyMe.Clear();

		foreach(GameObject displayItem in createdDisplayItems)
		{
			displayItem.transform.parent = unitLootGrid.transform;
			// Each icon gets a fixed scale of 90 on every axis.
			displayItem.transform.localScale = new Vector3(90.0f,90.0f,90.0f);
		}
		unitLootGrid.Reposition();

		Bounds adjustment = NGUIMath.CalculateRelativeWidgetBounds(unitLootGrid.transform);
		float xPosAdjust = 0.0f - adjustment.center.x;
		// Moves the grid left by its bounds' centre so the row of icons centres on the popup.
		unitLootGrid.transform.localPosition = new Vector3(-adjustment.center.x, unitLootGrid.transform.localPosition.y, unitLootGrid.transform.localPosition.z);
		// Runs last so the organizer sees the final loot grid layout.
		this.GetComponent<GeneralPopupOrganizer>().Organize();
	}
	
	// Update is called once per frame
	void Update () {
	}
}
