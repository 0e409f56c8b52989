/*
 * Master-data row for one evolution material. It carries a name and a stack limit on top of the
 * base fields, loads a thumbnail by ID, and offers a static lookup by ID in the
 * "evo_material_list" meta table.
 */
using System.Collections.Generic;
using EvbeDor;
using UnityEngine;

	/// <summary>
	/// 進化アイテム（テーブル）のクラス
	/// </summary>
	public class MEvolutionMaterial : MBaseObject
	{
		public string _nm;
		public int sl;
	
		public MEvolutionMaterial() {}

		/// <summary> ディクショナリデータから取得する </summary>
		public override void FromDict( DictionaryExtended info )
		{
			base.FromDict(info);
		
			_nm		= info.Get<string>("_nm");
			sl		= info.Get<int>("sl");

		}
	
		/// <summary>
		/// ディクショナリのフォーマットに変換する
		/// </summary>
		public override Dictionary<string, object> ToDict()
		{
			Dictionary<string, object> info = base.ToDict();
	
			info.Add("_nm", _nm);
			info.Add("sl", sl);
	
			return info;
		}

		// 名前
		public string MaterialName
		{
			get
			{
				return _nm;
			}
		}
		// スタック上限
		public int StackLimit
		{
			get
			{
				return sl;
			}
		}

		// MaterialIDに基づいたテクスチャの取得
		public Texture GetMaterialTexture ()
		{
			// The path is the folder plus the numeric ID, so ID 12 loads
			// "Textures/EvolveMatThumbnails/12". Resources.Load gives null when no such texture
			// exists.
			return Resources.Load<Texture>("Textures/EvolveMatThumbnails/" + ID);
		}

		public override string getTableName()
		{
			return "evo_material_list";
		}

		// 材料IDから進化素材マスターデータ取得
		public static MEvolutionMaterial GetMaterial( uint matid )
		{
			MetaTable<MEvolutionMaterial> mtbl = GameUtility.GetMetaManager().GetMetaTable("evo_material_list") as MetaTable<MEvolutionMaterial>;
			
			MEvolutionMaterial material = null;
			// Every row is scanned without stopping early. If several rows share matid, the last
			// one enumerated is returned, and null is returned when none match.
			foreach ( KeyValuePair<string, MEvolutionMaterial> data in mtbl.data )
			{
				if ( data.Value.ID == matid )
				{
					material = data.Value;
				}
			}
			
			return material;
		}
	}
