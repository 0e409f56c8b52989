/*
 * Base for saved game objects that round-trip an unsigned id through a dictionary under the key
 * _id, while subclasses extend ToDict and FromDict and name their own file.
 */
using System;
using System.Collections.Generic;

namespace EvbeDor
{
  public abstract class StateObject
  {
    public StateObject()
    {
      _ref = null;
      MetaManager.OnMetaReFetched += RefreshMeta;
    }

    public StateObject(Dictionary<string, object> dictionary) : this(new DictionaryExtended(dictionary))
    {
    }

    /// <summary>
    /// Chains to the parameterless constructor, so objects built from a dictionary also
    /// subscribe to OnMetaReFetched.
    /// </summary>
    public StateObject(DictionaryExtended info) : this()
    {
      FromDict(info);
    }

    public uint _id;

    public uint ID
    {
      set
      {
        _id = value;
      }
      get
      {
        return _id;
      }
    }

    protected MBaseObject _ref;

    public virtual void RefreshMeta()
    {
      _ref = null;
    }

    public virtual Dictionary<string, object> ToDict()
    {
      Dictionary<string, object> dict = new Dictionary<string, object>();
      dict.Add("_id", _id);
      return dict;
    }

    public virtual void FromDict(DictionaryExtended info)
    {
      _id = Convert.ToUInt32(info.Get<object>("_id"));
    }

    public abstract string GetFileName();
  }
}
