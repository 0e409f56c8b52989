/*
 * Builds the thirty-day daily login reward popup. CreateDailyLoginList loads the reward table,
 * which is keyed by day number as a string. It then fills the header label and icon for the
 * current day and turns each day present in the table into a CustomObject, pairing the reward type
 * with its looked-up meta object. Next it has the inherited list create one item per entry and
 * passes each item its data, with a flag set for days before the current one. Claim marks the
 * current day's item, raises the static ON_DAILY_CLOSE event and closes the popup after a
 * one-second wait.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityExtensions;

public class DailyRewardList : DynamicList
{
    #region static variables
    /// <summary>
    /// Static, so one handler set is shared by every instance of this list; Claim checks it for
    /// null before invoking.
    /// </summary>
    public static GalnovoAction ON_DAILY_CLOSE;//Galnovo Action for Claim click
    #endregion static variables
    #region public interface variables
    [SerializeField] private int m_gap;
    [SerializeField] private UITexture m_headTexture;
    [SerializeField] private UILabel m_daycount;
    [SerializeField] private UILabel m_rewardname;
    /// <summary>
    /// Pairs a reward type, stored as the int value of DailyLoginRewardType, with its meta object;
    /// m_obj stays null for reward types other than EvolutionMaterial and Unit.
    /// </summary>
    public struct CustomObject
    {
        public int m_type;
        public object m_obj;
    }
    #endregion public interface variables
    #region protected variables
    protected int m_objcount;
    protected int m_day;
    /// <summary>
    /// One entry per day found in the table, in day order; it is replaced with a new list on each
    /// call to CreateDailyLoginList.
    /// </summary>
    public List<CustomObject> m_objectList;
    #endregion protected variables
    #region private variables
    /// <summary>
    /// Reward rows keyed by day number as a string, so day 7 is stored under "7".
    /// </summary>
    private Dictionary<string, MDailyLoginReward> m_dailyLoginDict;
    #endregion private variables
    #region public interface methods
    /// <summary>
    /// Access to all of the list items that were created.
    /// </summary>
    public System.Collections.Generic.List<GameObject> ItemList
    {
        get { return m_createdItems; }
    }
    #endregion
    #region public methods
    /// <summary>
    /// Day is the current login day, counted from 1. The three steps must stay in this order:
    /// DisplayHeader and PopulateObjectList read m_dailyLoginDict and m_day set here, and
    /// PopulateData needs m_objectList filled and CreateList already called by PopulateObjectList.
    /// </summary>
    public void CreateDailyLoginList(int day)
    {
        // The explicit cast requires the daily_login_thirty_day table to be a MetaTable of
        // MDailyLoginReward; any other table type throws InvalidCastException here.
        m_dailyLoginDict = ((EvbeDor.MetaTable<MDailyLoginReward>)GameUtility.GetMetaManager().GetMetaTable("daily_login_thirty_day")).data;
        m_day = day;
        DisplayHeader();
        PopulateObjectList();
        PopulateData();

    }

    private void DisplayHeader()
    {
        MDailyLoginReward dailyLoginObj = null;
        string path = string.Empty;
        Texture tex = null;
        object metaObj = null;


        if (m_daycount != null)
        {
            // Localized prefix followed by the day number; day 5 gives the DL_DAY text followed by
            // " 5".
            m_daycount.text = string.Format(Text.Get("DL_DAY") + " {0}", m_day.ToString());
        }
        // If the current day has no row, the header icon and reward name keep whatever they showed
        // before, and only the day label changes.
        if(m_dailyLoginDict.TryGetValue(m_day.ToString(), out dailyLoginObj))
        {
            switch(dailyLoginObj.RewardType)
            {
                case MDailyLoginReward.DailyLoginRewardType.EvolutionMaterial:
                    // For this type RewardAmount serves as the material id, both as the icon file
                    // name and as the key for the evo_material_list lookup.
                    path = "Textures/EvolveMatThumbnails/" + dailyLoginObj.RewardAmount.ToString();
                    tex = Resources.Load<Texture>(path);
                    metaObj = GameUtility.GetMetaManager().GetMetaObject(dailyLoginObj.RewardAmount, "evo_material_list");
                    if (metaObj != null && m_rewardname != null)
                    {
                        m_rewardname.text = ((MEvolutionMaterial)metaObj).MaterialName;
                    }
                    break;
                // Unit rewards take their icon from the unit's meta data and leave m_rewardname
                // unchanged.
                case MDailyLoginReward.DailyLoginRewardType.Unit: 
                    metaObj = GameUtility.GetMetaManager().GetMetaObject(dailyLoginObj.RewardAmount, "unit_stats");
                    if(metaObj != null)
                    {
                        tex = ((MUnit)metaObj).GetIconThumbnailTexture();
                    }
                    break;
                case MDailyLoginReward.DailyLoginRewardType.Diamonds:
                    path = "Textures/Generic/icon_premium";
                    tex = Resources.Load<Texture>(path);
                    if (m_rewardname != null)
                    {
                        m_rewardname.text = string.Format(Text.Get("DL_DIAMOND") + " {0}", dailyLoginObj.RewardAmount);
                    }
                    break;
                case MDailyLoginReward.DailyLoginRewardType.Gold:
                    path = "Textures/Generic/icon_coin";
                    tex = Resources.Load<Texture>(path);
                    if (m_rewardname != null)
                    {
                        m_rewardname.text = string.Format(Text.Get("DL_GOLD") + " {0}", dailyLoginObj.RewardAmount);
                    }
                    break;
                case MDailyLoginReward.DailyLoginRewardType.SocialPoints:
                    path = "Textures/Generic/icon_social";
                    tex = Resources.Load<Texture>(path);
                    if (m_rewardname != null)
                    {
                        m_rewardname.text = string.Format(Text.Get("DL_SOCIAL") + " {0}", dailyLoginObj.RewardAmount);
                    }
                    break;
                case MDailyLoginReward.DailyLoginRewardType.Energy:
                    path = "Textures/Generic/icon_energy";
                    tex = Resources.Load<Texture>(path);
                    if (m_rewardname != null)
                    {
                        m_rewardname.text = string.Format(Text.Get("DL_ENERGY") + " {0}", dailyLoginObj.RewardAmount);
                    }
                    break;
                case MDailyLoginReward.DailyLoginRewardType.HeroPower:
                    path = "Textures/Generic/icon_heropower";
                    tex = Resources.Load<Texture>(path);
                    if (m_rewardname != null)
                    {
                        m_rewardname.text = string.Format(Text.Get("DL_HEROPOWER") + " {0}", dailyLoginObj.RewardAmount);
                    }
                    break;
            }
            // tex is still null if no case matched, the unit lookup failed or Resources.Load found
            // nothing at the path, and that null is passed to SetTexture.
            if (m_headTexture != null)
            {
                m_headTexture.SetTexture(tex);
            }
        }

    }

    private void PopulateObjectList()
    {
        m_objectList = new List<CustomObject>();
        // Walks days 1 through 30 by string key. Missing days are skipped with no placeholder, so
        // list position j stands for day j+1 only while no earlier day is missing.
        for (int j = 0; j < 30; j++)
        {
            if (m_dailyLoginDict != null)
            {
                if (m_dailyLoginDict.ContainsKey((j + 1).ToString()))
                {

                    MDailyLoginReward dailyLoginObj = m_dailyLoginDict[(j + 1).ToString()];

                    CustomObject tempObj = new CustomObject();
                    tempObj.m_type = (int)dailyLoginObj.RewardType;
                    // Only EvolutionMaterial and Unit rewards look up a meta object; for every
                    // other type m_obj stays null.
                    switch (dailyLoginObj.RewardType)
                    {
                        case MDailyLoginReward.DailyLoginRewardType.EvolutionMaterial:
                            tempObj.m_obj = GameUtility.GetMetaManager().GetMetaObject(dailyLoginObj.RewardAmount, "evo_material_list");
                            break;
                        case MDailyLoginReward.DailyLoginRewardType.Unit:
                            tempObj.m_obj = GameUtility.GetMetaManager().GetMetaObject(dailyLoginObj.RewardAmount, "unit_stats");
                            break;
                    }

                    m_objectList.Add(tempObj);
                }
            }
        }
        // PopulateData then indexes m_createdItems from 0 to m_objectList.Count - 1, so the list
        // must hold at least that many items after this call.
        CreateList(m_objectList.Count, m_objectList.Count, m_gap, m_maxCol, DynamicList.ListType.Horizontal, false);
    }

    private void PopulateData()
    {
        for (int j = 0; j < m_objectList.Count; j++)
        {
            // The flag is true for days before the current day. With m_day 5, indices 0 to 3 (days
            // 1 to 4) get true, and index 4 onward gets false.
            if (j + 1 < m_day)
            {
                InitItemData(j, m_objectList[j].m_type, m_objectList[j].m_obj, j + 1, true);
            }
            else
            {
                InitItemData(j, m_objectList[j].m_type, m_objectList[j].m_obj, j + 1, false);
            }
        }
    }

    /// <summary>
    /// params packs the type, meta object, day number and flag into one array for
    /// DailyRewardItem.SetData, in that order; index must be within m_createdItems.
    /// </summary>
    private void InitItemData(int index, params object[] data)
    {
        m_createdItems[index].GetComponent<DailyRewardItem>().SetData(data);
    }
    #endregion
    #region others
    private void Claim()
    {
        // The current day's item sits at m_day - 1, so day 5 is index 4; this holds only if no
        // earlier day was missing from the table.
        m_createdItems[m_day - 1].GetComponent<DailyRewardItem>().SetClaim(true);

        // StartCoroutine runs HoldTimer only up to its first yield, so the callback below fires
        // first and the popup closes about one second later.
        StartCoroutine(HoldTimer(1.0f));//delay before closing the popup
        if(ON_DAILY_CLOSE != null)
        {
            ON_DAILY_CLOSE.InvokeEvent();//trigger callback
        }
    }


    /// <summary>
    /// Waits the given seconds of scaled game time, then asks PopupService to close its topmost
    /// popup.
    /// </summary>
    IEnumerator HoldTimer(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        EvbeDor.Service.Get<PopupService>().CloseTopestPopup();//pop this popup  
    }
    #endregion
}
