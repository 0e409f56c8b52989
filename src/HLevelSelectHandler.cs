/*
 * Lists the levels of the building held in QuestStatus.m_currentbID and starts a battle from one
 * of them. Awake loads a background named after the building id, takes the building's quests from
 * the zone, sorts them, and clones one row per level 140 units apart before hiding the template. A
 * click checks energy first, then opens battle select only for a level that is completed or
 * reached. Cancel resets the building id to 0 and closes the popup.
 */
using System.Collections.Generic;
using UnityEngine;

using EvbeDor;

public class HLevelSelectHandler : MonoBehaviour
{
	[SerializeField] private GameObject m_levelNode;
	[SerializeField] private UILabel m_buildingName;
	[SerializeField] private UITexture m_background;

	private readonly Vector3 offset = new Vector3(0, -140, 0);
	private bool m_hack = true;
	private List<MLevelStats> m_levelList;
	private QuestService m_service;

	// Use this for initialization
	private void Awake()
	{
		if (m_hack && m_background != null)
		{
			// Loads Resources/Textures followed by the building id, e.g. Textures/12 for building
			// 12.
			m_background.mainTexture = Resources.Load("Textures/" + QuestStatus.m_currentbID.ToString()) as Texture;
		}

		uint id = (uint)QuestStatus.m_currentbID;

		m_service = Service.Get<QuestService>();

		ParentZone zone = m_service.GetZone();
		m_levelList = zone.GetZoneQuestsByBuilding(id);

		// Sorts ascending by ID, so 12, 10, 11 become 10, 11, 12. Both the row order and the
		// building name follow this order.
		m_levelList.Sort((MLevelStats x, MLevelStats y) => { return x.ID.CompareTo(y.ID); });
		if (m_levelList != null && m_levelList.Count > 0)
		{
			// The title comes from the LevelNode text of the first sorted level.
			m_buildingName.text = m_levelList[0].LevelNode;
			int i = 0;
			foreach (var m_data in m_levelList)
			{
				GameObject level_node = Instantiate(m_levelNode) as GameObject;
				// Each row is named after its level ID, which is read back on click.
				level_node.name = m_data.ID.ToString();
				level_node.transform.parent = m_levelNode.transform.parent;
				level_node.transform.localPosition = m_levelNode.transform.localPosition;
				level_node.transform.localScale = m_levelNode.transform.localScale;
				level_node.transform.localPosition += i * offset;
				level_node.SetActive(true);
				LevelHandler handler = level_node.GetComponent<LevelHandler>();
				handler.SetData(m_data);
				i++;
			}
		}

		m_levelNode.SetActive(false);
	}

	private void OnLevelClicked(GameObject objectClicked)
	{
		// The clicked object sits two levels below the row, whose name is the level ID. A name
		// that is not a number makes uint.Parse throw a FormatException.
		uint id = uint.Parse(objectClicked.transform.parent.parent.name);
		D.Log("Checking " + id + " " + m_service.CheckLevelCompleted(id));
		D.Log("Checking " + id + " " + m_service.IsReachedQuest(id));

		MLevelStats stat = m_service.GetZone().GetLevelStatsByID(id);
		// Energy is checked first, so a player without enough energy gets the insufficient energy
		// popup even for a level not yet reached.
		if (GameUtility.GetGamePlayer().GetEnergy() < stat.CostStamina)
		{
			Service.Get<PopupService>().ShowInsufficientEnergy();
			return;
		}
		// Clicking a level that is neither completed nor reached does nothing.
		if (m_service.CheckLevelCompleted(id) || m_service.IsReachedQuest(id))
		{
			QuestStatus.m_currentlID = (SecureUInt)id;
			Service.Get<HUDService>().OpenHUD(false, HUDService.HUDType.Bottom);
			Service.Get<PopupService>().ShowBattleSelect();
		}
	}

	private void OnCancelClicked()
	{
		QuestStatus.m_currentbID = (SecureUInt)0;
		Service.Get<PopupService>().CloseTopestPopup(false);
	}
}
