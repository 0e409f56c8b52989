/*
 * Master-data row of "items_sub_group" holding a name, description, group type, target type,
 * effect target and skill type IDs, plus numbered integer parameters. Values are copied between
 * the dictionary and public fields and exposed through properties. GetParameter reads the
 * parameter table and falls back to 0.
 */
using System;
using System.Collections.Generic;
using EvbeDor;

	public class MItemSubGroup : MBaseObject
	{
		public string _nm;
		public int gt;
		public string _desc;
		public int tti;
		public int eti;
		public int ski;
		public Dictionary<string, int> parameters;
		public MItemSubGroup() {}

		public override void FromDict( DictionaryExtended info )
		{
			base.FromDict(info);

			_nm = info.Get<string>("_nm");
			gt = info.Get<int>("gt");
			_desc = info.Get<string>("_desc");
			tti = info.Get<int>("tti");
			eti = info.Get<int>("eti");
			ski = info.Get<int>("ski");
			Dictionary<string, object> parametersinfo = info.Get<Dictionary<string, object>>("parameters");
			if ( parametersinfo != null )
			{
				parameters = new Dictionary<string, int>();
				foreach( KeyValuePair<string, object> keyvalue in parametersinfo )
				{
					// Each parameter value is converted to int. If "parameters" is missing, the
					// table stays null.
					parameters.Add(keyvalue.Key, Convert.ToInt32(keyvalue.Value));
				}
			}
		}

		public override Dictionary<string, object> ToDict()
		{
			Dictionary<string, object> info = base.ToDict();

			info.Add("_nm",_nm);
			info.Add("gt",gt);
			info.Add("_desc",_desc);
			info.Add("tti",tti);
			info.Add("eti",eti);
			info.Add("ski",ski);
			// Written even when null, in which case the key holds null.
			info.Add("parameters",parameters);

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
		
		public int TargetTypeId
		{
			get
			{
				return tti;
			}
		}
		
		public int EffectTargetId
		{
			get
			{
				return eti;
			}
		}
		
		public int SkillTypeId
		{
			get
			{
				return ski;
			}
		}
		
		//!< parameters
		public int GetParameter( int parameterNumber )
		{
			// The number becomes a string key, so parameterNumber 2 reads "2". A null table or a missing key
			// returns 0, the same as a stored 0.
			string key = parameterNumber.ToString();
			
			if (parameters != null && parameters.ContainsKey( key ))
			{
				return parameters[ key ];
			}
			
			return 0;
		}
		public override string getTableName()
		{
			return "items_sub_group";
		}
	}
