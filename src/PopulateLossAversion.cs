/*
 * Fills the loot popup from the current battle data. It shows the coin count, then one thumbnail
 * for each unit and evolution material gained. The thumbnails go in a grid that is cleared first
 * and then centered horizontally. Without a player or battle data nothing changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopulateLossAversion : MonoBehaviour
{
	
	public UILabel goldCount;
	
	void Start ()
	{
		Populate();
	}
	
	public void Populate()
	{
		if(GameUtility.GetGamePlayer() == null)
			return;
		
		var battleData = GameUtility.GetGamePlayer().battleData;
		if(battleData == null)
			return;

		if(battleData.coins_gained > 0u)
		{
			goldCount.text = battleData.coins_gained.ToString();
			goldCount.transform.parent.gameObject.SetActive(true);
		}else{
			// With no coins, the label's parent row is hidden instead.
			goldCount.transform.parent.gameObject.SetActive(false);
		}
		
		var IconCtr=0;
		var iconList = new List<GameObject>();
		foreach(Unit mUnit in battleData.units_gained)
		{
			// Units without meta data are skipped, so no blank icon appears.
			if(mUnit == null || mUnit.getMetaUnit() == null) continue;
			
			var labelGo = new GameObject();
			var portraitTexture = labelGo.AddComponent<UITexture>();
			portraitTexture.mainTexture = mUnit.getMetaUnit().GetIconThumbnailTexture();
			portraitTexture.shader = Shader.Find("Unlit/Transparent");
			UIWidget widget = portraitTexture.GetComponent <UIWidget>();
			widget.pivot = UIWidget.Pivot.TopLeft;
			IconCtr++;
			iconList.Add(labelGo);
		}
		
		foreach(MEvolutionMaterial material in battleData.materials_gained) {
			
			if(material == null)
				continue;
			
			var labelGo = new GameObject();
			var portraitTexture = labelGo.AddComponent<UITexture>();
			portraitTexture.mainTexture = material.GetMaterialTexture();
			portraitTexture.shader = Shader.Find("Unlit/Transparent");
			UIWidget widget = portraitTexture.GetComponent <UIWidget>();
			widget.pivot = UIWidget.Pivot.TopLeft;
			IconCtr++;
			iconList.Add(labelGo);
		}
		
		var grid = GetComponentInChildren <UIGrid>();
		var childrenList =  new List<GameObject>();
		for(int i = 0; i < grid.transform.childCount; i++){
			var child = grid.transform.GetChild(i);
			childrenList.Add(child.gameObject);
		}
		// Children are detached first because Destroy takes effect only at frame end, so
		// Reposition does not lay out the old icons.
		grid.transform.DetachChildren ();
		for(int i = 0; i < childrenList.Count; i++){
			Destroy (childrenList[i]);
		}
		childrenList.Clear ();
		
		foreach(GameObject icon in iconList) {
			icon.transform.parent = grid.transform;
			// Each icon is scaled to 90 in the grid's space.
			icon.transform.localScale = new Vector3(90,90,90);
		}

		grid.Reposition();
		var gridBounds = NGUIMath.CalculateRelativeWidgetBounds(grid.transform);
		// Shifts the grid by its bounds center so the icons sit centered on x.
		grid.transform.localPosition = new Vector3(-gridBounds.center.x, grid.transform.localPosition.y, grid.transform.localPosition.z);
		GetComponent <GeneralPopupOrganizer>().Organize ();
	}
	
	void Update ()
	{		

	}
}
