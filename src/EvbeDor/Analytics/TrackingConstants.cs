/*
 * The kinds that analytics rows are tagged with. EvbeDorTracking writes each one as its integer
 * value into the CSV rows.
 */
namespace EvbeDor.Analytics
{
	public static class TrackingConstants
	{
		public enum RESOURCE_TYPE
		{
			PREMIUM_CURRENCY,
			GOLD,
			SOCIAL_POINTS
		}

		/// <summary>Which premium currency was used: free, paid or both (GameUtility.ConvertPremiumCurrencySubType).</summary>
		public enum RESOURCE_SUB_TYPE
		{
			DEFAULT,
			FREE,
			PAID,
			PAID_AND_FREE
		}

		public enum EARN_EVENT
		{
			BATTLE,
			EVENT_BATTLE,
			INBOX,
			CASH_BUNDLE,
			BUNDLE,
			CODE_REDEMPTION,
			TUTORIAL,
			MISSION_LOG,
			PURCHASE_PRISMS,
			UNIT_SALE
		}

		public enum SPEND_EVENT
		{
			PREMIUM_GACHA,
			SOCIAL_GACHA,
			EXTEND_UNIT_INVENTORY,
			EXTEND_FRIEND_LIST,
			ENHANCE_UNIT,
			EVOLVE_UNIT,
			RESTORE_STAMINA,
			HERO_POWER_UP_PURCHASE,
			BUNDLE,
			RETRY_BATTLE
		}

		public enum AREA
		{
			DUNGEON,
			MISSION,
			UNITS,
			INBOX,
			GACHA,
			CASH_BUNDLE,
			BUNDLE,
			CODE_REDEMPTION
		}

		public enum ITEM_TYPE
		{
			CONSUMABLE
		}

		public enum INBOX_TYPE
		{
			DEFAULT
		}
	}
}
