using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;
using UnityExtensions;

namespace EvbeDor
{
	public abstract class MTable
	{
		public string key;
		
		public abstract MBaseObject getObject (long objId);
		
		public abstract void FromDict (DictionaryExtended info);

		public abstract Dictionary<string, object> ToDict();
	}


	//To be inherited by all MetaTable classes
	public class MetaTable<T>: MTable	where T : MBaseObject, new()
	{	
		public Dictionary<string, T> data;

		public MetaTable() { }

		public MetaTable(Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary)) { }
		
		public MetaTable(DictionaryExtended info) {
			FromDict(info);
		}

		public override void FromDict(DictionaryExtended info) {
			// Without a "data" entry the table keeps its previous data, which may still be null.
			var table_data = info.Get<Dictionary<string, object>>("data");
			if (table_data != null) {
				data = new Dictionary<string, T>();
				foreach (KeyValuePair<string, object> kv in table_data) {
					T metaObj = new T();
					// A non-dictionary entry becomes null here and may fail inside FromDict.
					metaObj.FromDict(new DictionaryExtended(kv.Value as Dictionary<string, object>));
					// Set after FromDict, so the raw JSON holds the whole entry as received from
					// the server; an entry saved with ToDict keeps the raw data it was saved with.
					metaObj._raw_data = metaObj._raw_data ?? JsonWriter.Serialize(kv.Value);
					data.Add(kv.Key, metaObj);
				}
			}
			key = info.Get<string>("key");
		}

		public override Dictionary<string, object> ToDict () {
			var info = new Dictionary<string, object> ();
			if (data != null) {
				var tus_dict = new Dictionary<string, object> ();
				foreach (KeyValuePair<string, T> kv in data) {
					tus_dict.Add(kv.Key, kv.Value.ToDict());
				}
				info.Add ("data", tus_dict);
			}
			info.Add ("key", key);
			return info;
		}

		//long must be posted in string format, cast it to string before calling Dictionary.
		public override MBaseObject getObject (long objId) {
			// Keys are the decimal text of the id, for example 42 becomes "42".
			string key = objId.ToString();
			// Throws when data was never loaded.
			if(data.ContainsKey(key)) {
				return data[key];
			} 
			return null;
		}

        public void print() {
            foreach (KeyValuePair<string, T> kv in data) {
            }
        }
	}
}
