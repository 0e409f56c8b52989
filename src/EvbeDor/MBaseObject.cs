/*
 * Base for metadata records, each holding a numeric id, the raw JSON it came from and an asset
 * table that maps a key to inner key/value strings. FromDict fills these from a DictionaryExtended
 * and then adds the raw JSON's fields to that same input where its keys are missing, while ToDict
 * writes the three fields back out. The asset lookups read the table, and subclasses supply
 * getTableName and may override the listing methods, whose defaults return null.
 */
using System;
using System.Collections.Generic;

using JsonFx.Json;

namespace EvbeDor {
    public abstract class MBaseObject {
        public uint _id;
        public string _raw_data;
        public Dictionary<string, Dictionary<string, string>> _assets;

        public abstract string getTableName();

        public MBaseObject() { }
        public MBaseObject(Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary)) { }
        public MBaseObject( DictionaryExtended info ) {
            FromDict(info);
        }

        public virtual Dictionary<string, object> ToDict() {
            var info = new Dictionary<string, object>();
            info.Add ("_id", _id);
            info.Add ("_raw_data", _raw_data);
            if(_assets != null) {
                info.Add ("_assets", _assets);
            }
            return info;
        }

        public virtual void FromDict( DictionaryExtended info ) {
            // Convert.ToUInt32 accepts whichever numeric or string type the JSON reader produced
            // for the id.
            _id = Convert.ToUInt32(info.Get<object>("_id"));
            _raw_data = info.Get<string>("_raw_data");
            var asset_dict = info.Get<Dictionary<string, object>>("_assets");
            if (asset_dict != null) {
                _assets = new Dictionary<string, Dictionary<string, string>>();
                foreach (var kv in asset_dict) {
                    // Entries whose value is null are skipped, and each inner value is kept as its
                    // ToString text, so a number 3 is stored as "3".
                    var innerDict = (Dictionary<string, object>)kv.Value;
                    if (innerDict != null) {
                        var value_dict = new Dictionary<string, string>();
                        foreach (var vv in innerDict) {
                            value_dict.Add(vv.Key, vv.Value.ToString());
                        }
                        _assets.Add(kv.Key, value_dict);
                    }
                }
            }

            //merge raw data
            if (!string.IsNullOrEmpty(_raw_data)) {
                Dictionary<string, object> raw_dict = JsonReader.Deserialize<Dictionary<string, object>>(_raw_data);
                // The raw fields go into the dictionary that GetDictionaryInfo returns for the
                // input, not into this object's fields; keys already present there keep their
                // values and only missing ones are added.
                Dictionary<string, object> child_dict = info.GetDictionaryInfo();
                foreach (KeyValuePair<string, object> kv in raw_dict) {
                    if (!child_dict.ContainsKey(kv.Key))
                        child_dict.Add(kv.Key, kv.Value);
                }
            }
        }

        public uint ID {
            get { return _id; }
        }

        public Dictionary<string, string> GetDictionaryForKey(string key) {
            if (_assets != null && _assets.ContainsKey(key)) {
                return _assets[key];
            }
            return null;
        }

        public string GetAssetNameForKey(string key, string innerKey) {
            var dict = GetDictionaryForKey(key);
            if (dict != null) {
                string name = null;
                if (dict.TryGetValue(innerKey, out name)) {
                    return name;
                }
            }
            return null;
        }

        public int GetAssetVersionForKey(string key, string deviceKey) {
            var dict = GetDictionaryForKey(key);
            if( dict != null ) {
                string versionStr = null;
                if (dict.TryGetValue(deviceKey, out versionStr)) {
                    // The stored string is parsed here, so an entry "12" gives 12; a missing table
                    // or device key gives 0.
                    return Convert.ToInt32( versionStr );
                }
            }
            return 0;
        }

        public virtual Dictionary<string, Dictionary<string, int>> GetResourceListAndVersions() {
            return null;
        }

        public virtual Dictionary<string, string> GetAssetSubPath() {
            return null;
        }

        public virtual List<MBaseObject> GetAllMetaObjects() {
            return null;
        }

    }
}
