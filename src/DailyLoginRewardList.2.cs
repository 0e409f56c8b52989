/*
 * Builds the daily chest grid from meta data and fixes which reward the clicked chest shows.
 * CreateDailyLoginList resolves the login day to a bonus group and turns each group item into a
 * CustomObject. It remembers the entry whose id matches the rigged id, lights the rarity bar by
 * group id and asks the DynamicList base to create the cells. When a chest is clicked, the list is
 * shuffled, the rigged entry is swapped into the clicked slot, and every cell gets its new data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DailyLoginRewardList : DynamicList
{
    /// <summary>
    /// A value type, so m_riggedItem holds a copy and is matched back to the list only through
    /// m_id.
    /// </summary>
    public struct CustomObject
    {
        public int m_id;
        public int m_type;
        public int m_amt;
        public object m_obj;
    }

    [SerializeField]
    int m_width = 0;
    [SerializeField]
    int m_height = 0;
    [SerializeField]
    DailyLoginRarityBar m_raritybar = null;

    protected int m_objcount;

    public List<CustomObject> m_objectList = new List<CustomObject>();
    CustomObject m_riggedItem;

    public List<GameObject> ItemList
    {
        get
        {
            return m_createdItems;
        }
    }

    void OnEnable()
    {
        DailyClick.OnDailyClicked += ShuffleObjects;
    }

    void OnDisable()
    {
        DailyClick.OnDailyClicked -= ShuffleObjects;
    }

    void ShuffleObjects(params object[] data)
    {
        // A swap shuffle; Random.Range with ints excludes its upper bound, so slot i-1 may also
        // swap with itself and stay put.
        for (int i = m_objectList.Count; i > 0; --i)
        {
            // Walking from the end with a shrinking range gives a Fisher–Yates shuffle; e.g. with
            // 9 entries the first pass swaps slot 8 with any of slots 0 to 8.
            int indexToSwitch = UnityEngine.Random.Range(0, i);
            CustomObject temp = m_objectList[indexToSwitch];
            m_objectList[indexToSwitch] = m_objectList[i-1];
            m_objectList[i - 1] = temp;
        }

        //delcare a predicate to search for item matching an ID
        Predicate<CustomObject> pred = delegate(CustomObject x)
        {
            return x.m_id == m_riggedItem.m_id;
        };

        // FindIndex returns the first entry with the rigged id, or -1 when none matches, so the
        // list must contain that entry before a click.
        int found_index = m_objectList.FindIndex(pred);
        // Slot number parsed from the clicked chest's name; it must be below the list count.
        int selectedIndex = (int)data[0];
        // now we got our two indexes, let's do the switch
        CustomObject tempobj = m_objectList[found_index];
        m_objectList[found_index] = m_objectList[selectedIndex];
        m_objectList[selectedIndex] = tempobj;

        PopulateData();
    }

    public void Test()
    {
        // Fills nine identical coin entries all with id 1, so the rigged entry matches the first
        // one found.
        for (int i = 0; i < 9; ++i)
        {
            CustomObject obj = new CustomObject();
            obj.m_type = 1;
            obj.m_id = 1;
            obj.m_amt = 1000000;

            m_objectList.Add(obj);

            m_riggedItem = obj;
        }

        if (m_raritybar != null)
        {
            m_raritybar.SetLightUp(1);
        }
        CreateList(m_objectList.Count, m_objectList.Count, m_width, m_height, m_maxCol);
    }

    public void CreateDailyLoginList(int day, int riggedID)
    {
        
        // GroupID serves both as the key of the bonus group and as the number of rarity bar
        // segments lit.
        MDailyLoginDay dailyDay = (MDailyLoginDay)GameUtility.GetMetaManager().GetMetaObject(day, "daily_login_main_bonus_day");
        MDailyLoginMain m = (MDailyLoginMain)GameUtility.GetMetaManager().GetMetaObject(dailyDay.GroupID, "daily_login_main_bonus");
        
        foreach (KeyValuePair<string, MDailyLoginItem> kp in m.ItemGroup)
        {
            CustomObject obj = new CustomObject();
            obj.m_type = kp.Value.TypeID;
            // The dictionary key, parsed as an int, is the id compared with riggedID; entries are
            // appended, and the list is not cleared here.
            obj.m_id = Convert.ToInt32(kp.Key);
            obj.m_amt = kp.Value.Quantity;

            // Only types 6 and 7 get an object, a Unit or an EvolutionItem that the reward cell
            // casts; other types leave m_obj null.
            if (obj.m_type == 6)
            {
                obj.m_obj = new Unit((uint)kp.Value.UnitID);
            }
            else if(obj.m_type == 7)
            {
                obj.m_obj = new EvolutionItem((uint)kp.Value.EvolutionMaterialID);
            }
            
            if (obj.m_id == riggedID)
            {
                m_riggedItem = obj;
            }

            m_objectList.Add(obj);
            
        }
        
        
        if (m_raritybar != null)
        {
            m_raritybar.SetLightUp(dailyDay.GroupID);
        }
        CreateList(m_objectList.Count, m_objectList.Count, m_width, m_height, m_maxCol);
    }

    void PopulateData()
    {
        for (int i = 0; i < m_objectList.Count; ++i)
        {
            // Cells are addressed by list position, so there must be at least as many created
            // items as entries.
            InitItemData(i, new object[] { m_objectList[i].m_type, m_objectList[i].m_obj, m_objectList[i].m_amt });
        }
    }

    void InitItemData(int index, params object[] data)
    {
        m_createdItems[index].GetComponent<DailyLoginRewardItem>().SetData(data);
    }
}
