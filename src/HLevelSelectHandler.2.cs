/*
 * Fills a level-select popup for the building ID held in QuestStatus. Awake loads that building's
 * levels from the quest service, sorts them by ID and clones a template node for each level into a
 * vertical column. Clicks reach OnLevelClicked, which reads the level ID back from the clone's
 * name, checks energy and progress, then opens battle selection.
 */
using UnityEngine;
using System.Collections.Generic;
using EvbeDor;

public class HLevelSelectHandler : MonoBehaviour {
    
    [SerializeField]
    private GameObject m_levelNode;
    [SerializeField]
    private UILabel m_buildingName;
    [SerializeField]
    private UITexture m_background;
    
    private List<MLevelStats> m_levelList;
    private QuestService m_service;
    
    private readonly Vector3 offset = new Vector3(0, -140.0f, 0);

    private bool m_hack = true;
    private void Awake()
    {
        if (m_hack && m_background != null)
        {
            // The background texture is looked up by building ID under the Textures resource
            // folder.
            m_background.mainTexture = (Resources.Load("Textures/" + QuestStatus.m_currentbID.ToString()) as Texture);
        }
        
        uint id = (uint)QuestStatus.m_currentbID;
        this.m_service = Service.Get<QuestService>();
        ParentZone world = this.m_service.GetZone();
        this.m_levelList = world.GetZoneQuestsByBuilding(id);
        this.m_levelList.Sort((MLevelStats x, MLevelStats y) => x.ID.CompareTo(y.ID));
        if (this.m_levelList != null && this.m_levelList.Count > 0)
        {            
            // After sorting, the building label takes the lowest-ID level's LevelNode text.
            this.m_buildingName.text = this.m_levelList[0].LevelNode;
            int count = 0;
            foreach (MLevelStats level in this.m_levelList)
            {
              GameObject o = (UnityEngine.Object.Instantiate(this.m_levelNode) as GameObject);
              // The clone's name carries the level ID, which OnLevelClicked parses back.
              o.name = level.ID.ToString();
              o.transform.parent = m_levelNode.transform.parent;
              o.transform.localPosition = m_levelNode.transform.localPosition;
              o.transform.localScale = m_levelNode.transform.localScale;
              
              // Each clone shifts 140 units down per position; the third level (count 2) sits 280
              // below the template.
              o.transform.localPosition += count * offset;
              o.SetActive(true);
              LevelHandler levelHandler = o.GetComponent<LevelHandler>();
              levelHandler.SetData(level);
              count++;
            }
        }
        // The template is hidden in every case, so only clones stay visible.
        m_levelNode.SetActive(false);
    }

    private void OnLevelClicked(GameObject objectClicked)
    {
        // Relies on the clicked object sitting two levels below a clone named in Awake.
        uint level = uint.Parse(objectClicked.transform.parent.parent.name);
        D.Log("Checking " + level + " " + this.m_service.CheckLevelCompleted(level));
        D.Log("Checking " + level + " " + this.m_service.IsReachedQuest(level));
        MLevelStats m_levelStat = this.m_service.GetZone().GetLevelStatsByID(level);
        GamePlayer player = GameUtility.GetGamePlayer();
        // Energy is checked before progress, so a locked level can still show the
        // insufficient-energy popup.
        if (player.GetEnergy() < m_levelStat.CostStamina)
        {
            Service.Get<PopupService>().ShowInsufficientEnergy();
            return;
        }
        
        if (this.m_service.CheckLevelCompleted(level) || this.m_service.IsReachedQuest(level))
        {
            QuestStatus.m_currentlID = level;
            Service.Get<HUDService>().OpenHUD(false, HUDService.HUDType.Bottom);
            Service.Get<PopupService>().ShowBattleSelect();
        }
        
    }
    private void OnCancelClicked()
    {
        QuestStatus.m_currentbID = 0;
        Service.Get<PopupService>().CloseTopestPopup();
    }
    
}
