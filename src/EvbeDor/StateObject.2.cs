using System;
using System.Collections.Generic;
using JsonFx.Json;
using Ionic.Zlib;
using UnityEngine;

namespace EvbeDor
{
	public abstract class StateObject{
		//for metadata push
		public uint _id;	
		protected MBaseObject _ref;
		/// <summary>
		/// Initializes a new instance of the <see cref="EvbeDor.StateObject"/> class.
		/// </summary>
		public StateObject()
		{
			_ref = null;
			MetaManager.OnMetaReFetched += RefreshMeta;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="EvbeDor.StateObject"/> class.
		/// </summary>
		/// <param name="dictionary">Dictionary.</param>
		public StateObject(Dictionary<string,object> dictionary):this(new DictionaryExtended(dictionary))
		{

		}
		/// <summary>
		/// Initializes a new instance of the <see cref="EvbeDor.StateObject"/> class.
		/// </summary>
		/// <param name="info">Info.</param>
		public StateObject(DictionaryExtended info):this(){
			FromDict (info);
		}
		
		/// <summary>
		/// Gets or sets the I.
		/// </summary>
		/// <value>The I.</value>
		public uint ID {
			get{ return _id; }
			set { _id = value; }
		}

		public abstract string GetFileName();

		public virtual void RefreshMeta()
		{
			_ref = null;
		}
		
		/// <summary>
		/// Converts To dictionary for persistence manager data.
		/// </summary>
		/// <returns>The dict.</returns>
		public virtual Dictionary<string,object> ToDict(){
			Dictionary<string,object> json =  new Dictionary<string, object>();
			json.Add("_id",_id);
			return json;
		}
		/// <summary>
		/// Froms the dict to build game state info.
		/// </summary>
		/// <param name="info">Info.</param>
		public virtual void FromDict(DictionaryExtended info){
			// Throws when "_id" is missing, negative or larger than uint allows.
			this._id = Convert.ToUInt32(info.Get<object>("_id"));	
		}
	}

}
