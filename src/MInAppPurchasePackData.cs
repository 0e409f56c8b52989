/*
 * Holds one in-app purchase pack: diamonds, price, priority, resource amounts and lists of bundled
 * units and evolution materials. It is parsed from a dictionary in the constructor and written
 * back by ToDict. RewardCashBundleToPlayer applies a type-3 pack's contents to the current game
 * player, records analytics and returns the rewards for display.
 * GetCashBundleContentAsCustomRewardArray builds a similar list without changing anything.
 * PackPromotion is set from outside and changes only the diamond count that PromotionalAmount
 * reports.
 */
using System;
using System.Collections.Generic;
using EvbeDor;
using EvbeDor.Analytics;
using UnityEngine;


/// IAPパックのデータ
[System.Serializable]
public class MInAppPurchasePackData : EvbeDor.StateObject
{
	public int 						id = 0;				///< IAPパックのID
	public int						prt;				///< 優先度
	public string					pid = string.Empty; ///< プロダクトID
	public int						da;					///< ダイヤの量
	public float					p;					///< 価格
	public int						type = 1;			///< タイプ
	public int 						trigger;			///< 広告に使用する場合に使う(広告トリガー値)
	public int						version;			///< バージョン
	public int						item_social_currency; ///< ソーシャルポイント
	public int						item_coins;			///< ゲーム内通貨
	public int						item_inventory_space; ///< インベントリスペースの増加
	public int						item_hero_power;	///< ヒーローパワの増加
	public int						item_energy;		///< 体力の増加
	/// <summary>
	/// The source is a dictionary of dictionaries whose keys are ignored when parsing. ToDict
	/// writes new keys "0", "1" and so on, in list order.
	/// </summary>
	public List<BundleItemUnit>     item_unit; 	//!< 報酬リスト：ユニット
	public List<BundleItemEvoMaterial> item_evo_material; //!< リストアイテムのリスト - 報酬リストアイテム
	private PackPromotion			_packPromotion;
	
	public MInAppPurchasePackData() { }
	
	/// <summary>
	/// Wraps the raw dictionary and passes it on to the DictionaryExtended constructor.
	/// </summary>
	public MInAppPurchasePackData( Dictionary<string, object> dictionary  ) : this( new DictionaryExtended( dictionary ) )
	{
	}

	/// <summary>
	/// The base StateObject constructor receives the same info before any pack field is read.
	/// </summary>
	public MInAppPurchasePackData( DictionaryExtended info ) : base( info )
	{
		prt	= info.Get< int > ( "prt" );
		da	= info.Get< int > ( "da" );
		id	= info.Get< int > ( "id" );
		pid = info.Get< string > ( "pid" );
		type = info.Get<int>( "type" );
		trigger = info.Get<int>( "trigger" );
		version = info.Get<int>( "version" );
		item_social_currency = info.Get<int>("item_social_currency");
		item_coins = info.Get<int>("item_coins");
		item_inventory_space = info.Get<int>("item_inventory_space");
		item_hero_power = info.Get<int>("item_hero_power");
		item_energy = info.Get<int>("item_energy");

		Dictionary<string, object > unitInfo = info.Get<Dictionary<string, object>>("item_unit");
		if ( unitInfo != null )
		{
			item_unit = new List<BundleItemUnit>();
			foreach ( KeyValuePair<string, object > unit in unitInfo )
			{
				item_unit.Add(new BundleItemUnit(unit.Value as Dictionary<string,object>));
			}
		}

		Dictionary<string, object > evoMaterialInfo = info.Get<Dictionary<string, object>>("item_evo_material");
		if ( evoMaterialInfo != null )
		{
			item_evo_material = new List<BundleItemEvoMaterial>();
			foreach ( KeyValuePair<string, object > evoMaterial in evoMaterialInfo )
			{
				item_evo_material.Add(new BundleItemEvoMaterial(evoMaterial.Value as Dictionary<string,object>));
			}
		}

		// The price is converted from object because it may arrive as an integer or as a
		// floating-point number.
		p	= Convert.ToSingle(info.Get< System.Object > ( "p" ));
	}


	/// <summary>
	/// Only the pack's own fields are written. The promotion reference and anything held by the
	/// base class are not included.
	/// </summary>
	public Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary.Add( "prt", prt );
		dictionary.Add( "da", da );
		dictionary.Add( "id", id );
		dictionary.Add( "pid", pid );
		dictionary.Add( "p", p );
		dictionary.Add( "type", type );
		dictionary.Add("trigger",trigger);
		dictionary.Add("version",version);
		dictionary.Add("item_social_currency",item_social_currency);
		dictionary.Add("item_coins",item_coins);
		dictionary.Add("item_inventory_space",item_inventory_space);
		dictionary.Add("item_hero_power",item_hero_power);
		dictionary.Add("item_energy",item_energy);

		if (item_unit != null)
		{
			Dictionary<string,object> unit_data = new Dictionary<string,object>();

			// Keys are the item positions as strings, so a round trip keeps the order but not the
			// original keys.
			int count = 0;
			foreach(BundleItemUnit unit in item_unit)
			{
				unit_data.Add(count.ToString(), unit.ToDict());
				++count;
			}

			dictionary.Add("item_unit", unit_data);
		}

		if (item_evo_material != null)
		{
			Dictionary<string,object> evo_mat_data = new Dictionary<string,object>();
			
			int count = 0;
			foreach(BundleItemEvoMaterial mat in item_evo_material)
			{
				evo_mat_data.Add(count.ToString(), mat.ToDict());
				++count;
			}
			
			dictionary.Add("item_evo_material", evo_mat_data);
		}

		return dictionary;
	}
	/// IAPパックのIDを返す
	public int	ID
	{
		get { return id; }
	}
	
	/// IAPパックの優先度を返す
	public int priority
	{
		get { return prt; }
	}
	
	
	/// プロダクトIDを返す
	public string productID
	{
		get { return pid; }
	}
	
	/// ダイヤの量を返す
	public int diamondAmount
	{
		get { return da; }
	}
	
	/// 画面に表示する価格を返す
	public float price
	{
		get { return p; }
	}
	
	///<summary>
	/// IAP Promotion DataへのReference
	/// プロモーションキャンペーン中だったら、自分(パック)が入ってる特定のプロモーションキャンペーン、そうじゃなかったらnull。
	/// </summary>
	public PackPromotion PackPromotion
	{
		get { return  _packPromotion ; }
		set { _packPromotion = value ; }
	}
	
	///<summary>プロモーションキャンペーンの特定期間中だったら、その加算されたダイア数を返す。</summary>
	public int PromotionalAmount
	{
		get
		{
			// When a promotion is set, its pda is returned as it stands and is not added to da.
			if ( this.PackPromotion != null ) {
				return this.PackPromotion.pda ;
			}
			return da ;
		}
	}
	
	public CustomReward[] RewardCashBundleToPlayer() 
	{
		// Only packs of type 3 are granted. Any other type returns null and changes nothing.
		if(type != 3)
		{
			return null;
		}

		List<CustomReward> rewardList = new List<CustomReward>();

		// ダイヤ
		if (da > 0) 
		{
			// Diamonds are only added to the returned list. This method does not credit them to
			// the player.
			rewardList.Add(new CustomReward(CustomRewardId.DIAMOND, da));
		}
		
		// ヒーローパワ
		if (item_hero_power > 0) 
		{
			GameUtility.GetGamePlayer().AddHeroPower(item_hero_power);
			rewardList.Add(new CustomReward(CustomRewardId.H_POWER, item_hero_power));
		}
		
		// ユニットスペース
		if (item_inventory_space > 0) 
		{
			GameUtility.GetGamePlayer().unit_inventory_capacity_purchased += item_inventory_space;
			rewardList.Add(new CustomReward(CustomRewardId.UNIT_SPACE, item_inventory_space));
		}
		
		// ユニット再生力
		if (item_energy > 0) 
		{
			GameUtility.GetGamePlayer().AddEnergy(item_energy);
			rewardList.Add(new CustomReward(CustomRewardId.HP_RECOVERY, item_energy));
		}

		if(item_coins>0)
		{
			// The earlier check keeps the value positive before it is converted to uint.
			GameUtility.GetGamePlayer().AddCoins(Convert.ToUInt32(item_coins), true);
			rewardList.Add(new CustomReward(CustomRewardId.GOLD, item_coins));
			AnalyticsManager.trackResourceEarning(TrackingConstants.EARN_EVENT.CASH_BUNDLE,
			                                      TrackingConstants.RESOURCE_TYPE.GOLD, 
			                                      TrackingConstants.RESOURCE_SUB_TYPE.DEFAULT, 
			                                      item_coins,
			                                      true,
			                                      item_coins			                                      
			                                      );
		}

		if(item_social_currency>0)
		{
			GameUtility.GetGamePlayer().AddSocialCurrency(item_social_currency);
			rewardList.Add(new CustomReward(CustomRewardId.CP, item_social_currency));
			AnalyticsManager.trackResourceEarning(TrackingConstants.EARN_EVENT.CASH_BUNDLE,
			                                      TrackingConstants.RESOURCE_TYPE.SOCIAL_POINTS, 
			                                      TrackingConstants.RESOURCE_SUB_TYPE.DEFAULT, 
			                                      item_social_currency,
			                                      true,
			                                      item_social_currency	                                      
			                                      );
		}

		if(item_unit != null)
		{
			foreach(BundleItemUnit bi_unit in item_unit)
			{
				// The ID goes through its string form so that any numeric type in uid is turned
				// into a uint. Parse throws if that text is not an unsigned number.
				uint unit_id = uint.Parse(bi_unit.uid.ToString());
				int count = bi_unit.uq;
				// The unit is marked as possessed before any copy of it is added.
				GameUtility.GetGamePlayer().SetPlayerUnitKnowledge(unit_id, UnitKnowledgeType.Possess, true);
				// Each copy is added and tracked on its own with a quantity of 1. A count of 0
				// adds no units but still adds a reward entry.
				for (int i = 0; i < count; i++)
				{
					Unit unit = GameUtility.GetGamePlayer().AddUnit(unit_id, true);
					AnalyticsManager.trackUnit(unit.unit_id, 
					                           unit.ID, 
					                           TrackingConstants.AREA.CASH_BUNDLE,
					                           1
					                           );

				}
				// One entry covers all copies and uses a new Unit built only from the ID for
				// display.
				rewardList.Add(new CustomReward(CustomRewardId.UNIT, count, new Unit(unit_id)));
			}
		}
		
		if(item_evo_material != null)
		{
			foreach(BundleItemEvoMaterial bi_evo_mat in item_evo_material)
			{
				uint em_id = uint.Parse(bi_evo_mat.emid.ToString());
				int count = bi_evo_mat.emq;
				// All copies of a material are added in one call, and its return value provides
				// the IDs used for tracking.
				EvolutionItem eItem = GameUtility.GetGamePlayer().AddEvolutionItem(em_id, count, true);
				rewardList.Add(new CustomReward(CustomRewardId.EVOLUTION_MATERIAL, count, new EvolutionItem(em_id)));
				AnalyticsManager.trackItems(eItem.itemId,
				                            eItem.ID, 
				                            TrackingConstants.ITEM_TYPE.CONSUMABLE, 
				                            TrackingConstants.AREA.CASH_BUNDLE,
				                            1
				                            );

			}
		}

		// Set once after all grants so that the player's changes are marked in a single place.
		GameUtility.GetGamePlayer().IsDirty = true;

		// Copies the list into an array in the same order.
		CustomReward[] ret = new CustomReward[rewardList.Count];
		int i2 = 0;
		foreach(CustomReward reward in rewardList)
		{
			ret[i2] = reward;
			++i2;
		}

		return ret;
	}

	// キャッシュバンドルのコンテンツ内容をリワードリストで返却
	public List<CustomReward> GetCashBundleContentAsCustomRewardArray()
	{
		// Has no type check and no side effects. Its order also differs from
		// RewardCashBundleToPlayer: gold and CP come before unit space and energy.
		List<CustomReward> rewardList = new List<CustomReward>();
		
		// ダイヤ
		if (da > 0) 
		{
			rewardList.Add(new CustomReward(CustomRewardId.DIAMOND, da));
		}
		// ヒーローパワー
		if ( item_hero_power > 0 )
		{
			rewardList.Add(new CustomReward(CustomRewardId.H_POWER, item_hero_power));
		}
		
		// ゴールド
		if (item_coins>0) 
		{
			rewardList.Add(new CustomReward(CustomRewardId.GOLD, item_coins));
		}
		
		// CP
		if (item_social_currency>0) 
		{
			rewardList.Add(new CustomReward(CustomRewardId.CP, item_social_currency));
		}
		
		// インベントリースペース
		if (item_inventory_space > 0) 
		{
			rewardList.Add(new CustomReward(CustomRewardId.UNIT_SPACE, item_inventory_space));
		}
		
		// 再生力
		if (item_energy > 0) 
		{
			rewardList.Add(new CustomReward(CustomRewardId.HP_RECOVERY, item_energy));
		}

		// ユニット
		if(item_unit != null)
		{
			foreach(BundleItemUnit bi_unit in item_unit)
			{
				uint unit_id = Convert.ToUInt32(bi_unit.UnitID);
				rewardList.Add(new CustomReward(CustomRewardId.UNIT, 
				                                bi_unit.Quantity, 
				                                new Unit(unit_id))
				               );				               
			}
		}
		
		// 進化素材
		if(item_evo_material != null)
		{
			foreach(BundleItemEvoMaterial bi_evo_mat in item_evo_material)
			{
				uint em_id = Convert.ToUInt32(bi_evo_mat.EvoMaterialID);
				rewardList.Add(new CustomReward(CustomRewardId.EVOLUTION_MATERIAL, 
				                                bi_evo_mat.Quantity, 
				                                new EvolutionItem(em_id))
				               );
			}
		}

		return rewardList;
	}
	
	/// <summary>
	/// Returns the fixed name that the StateObject base uses for this class.
	/// </summary>
	public override string GetFileName() { return "MInAppPurchasePackData"; }

}
