/*
 * Base manager for metadata whose virtual defaults report no update, no local hash and no objects,
 * while IsMetaDataLoaded always returns true. InformMetaFetched and InformMetaUpdated raise two
 * static events, so every subscriber hears a raise made through any manager instance.
 */
using System.Collections.Generic;

using UnityExtensions;

namespace EvbeDor {
    public class MetaManager {
        public delegate void RefreshMeta();
        public static event RefreshMeta OnMetaReFetched;

        public delegate void MetaUpdated();
        public static event MetaUpdated OnMetaUpdated;

        public virtual bool UpdateData(MetaManager mgr) { return false; }
        public virtual void LoadFromDisk() { }

        public virtual void FromDict(DictionaryExtended info) { }
        public virtual Dictionary<string, string> GetLocalMetaHash() { return null; }
        public virtual MBaseObject GetMetaObject(long objId, string tableName) { return null; }
        public virtual bool IsMetaDataLoaded() { return true; }

        public void InformMetaFetched() {
            if (OnMetaReFetched != null) {
                OnMetaReFetched();
            }
        }

        public void InformMetaUpdated() {
            if (OnMetaUpdated != null) {
                OnMetaUpdated();
            }
        }
    }
}
