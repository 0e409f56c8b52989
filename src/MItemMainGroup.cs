/*
 * Master-data row of "items_main_group" holding an item group's name, description, group type,
 * rarity, sell price, stack count and a table of equipment values keyed by number. Values are
 * copied between the dictionary and public fields. GetEquipment reads the table and returns 0 for
 * anything absent.
 */
using System;
using System.Collections.Generic;
using EvbeDor;
	
	public class MItemMainGroup : MBaseObject
	{
		public string _desc;
		public int gt;
		public int r;
		public int sp;
		public string _nm;
		public Dictionary<string, int> equipments;
		public int isc;
		public MItemMainGroup() {}

		public override void FromDict( DictionaryExtended info )
		{
			base.FromDict(info);

			_desc = info.Get<string>("_desc");
			gt = info.Get<int>("gt");
			r = info.Get<int>("r");
			sp = info.Get<int>("sp");
			_nm = info.Get<string>("_nm");
			
			var equipmentsinfo = info.Get<Dictionary<string, object>>("equipments");
			if ( equipmentsinfo != null )
			{
				equipments = new Dictionary<string, int>();
				foreach( KeyValuePair<string, object> keyvalue in equipmentsinfo )
				{
					// Values are converted to int. If "equipments" is missing, equipments stays
					// null.
					equipments.Add(keyvalue.Key, Convert.ToInt32(keyvalue.Value));
				}
			}
			
			isc = info.Get<int>("isc");
		}

		public override Dictionary<string, object> ToDict()
		{
			Dictionary<string, object> info = base.ToDict();

			info.Add("_desc",_desc);
			info.Add("gt",gt);
			info.Add("r",r);
			info.Add("sp",sp);
			info.Add("_nm",_nm);
			// Written even when null, in which case the key holds null.
			info.Add("equipments",equipments);
			info.Add("isc",isc);

			return info;
		}

		public string Name
		{
			get
			{
				return _nm;
			}
		}
		
		public string Description
		{
			get
			{
				return _desc;
			}
		}
		
		public int GroupType
		{
			get
			{
				return gt;
			}
		}
		
		public int Rarity
		{
			get
			{
				return r;
			}
		}
		
		public int StackCount
		{
			get
			{
				return isc;
			}
		}
		
		public int SellPrice
		{
			get
			{
				return sp;
			}
		}
		
		/// <summary>
		/// The number is turned into a string key, so eId 3 looks up "3". A null table or a missing
		/// key gives 0, so a stored 0 cannot be told apart from an absent entry.
		/// </summary>
		public int	GetEquipment( int eId )
		{
			string key = eId.ToString();
			
			if (equipments != null && equipments.ContainsKey( key ))
			{
				return equipments[ key ];
			}
			
			return 0;
		}
public override string getTableName()
{
	return "items_main_group";
}

	}
