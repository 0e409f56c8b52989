/*
 * Jobs 20-23 (gacha draw, premium currency spent in the shop, bundles, premium currency bought) run as the player
 * runs them, and the rules they rest on.
 */
using System;
using System.Collections.Generic;
using EvbeDor;
using UnityEngine;
using Xunit;

public class ShopJobsTests
{
	// a fresh engine with a player holding this many gems, as GameUtility.GetGamePlayer finds it
	static GamePlayer Player(int gems)
	{
		EngineHost.Reset();
		GamePlayer player = new GamePlayer();
		player.premium_currency = gems;
		Service.Get<GameStateManager>().GamePlayer = player;
		return player;
	}

	// a promotion needs both dates; it runs from its start up to, not including, its end
	[Theory]
	[InlineData(0, 0, 5, false)]
	[InlineData(100, 0, 5, false)]
	[InlineData(100, 200, 99, true)]
	[InlineData(100, 200, 100, false)]
	[InlineData(100, 200, 199, false)]
	[InlineData(100, 200, 200, true)]
	public void GachaPromotionWindow(double start, double end, double now, bool expired)
	{
		Gacha gacha = new Gacha { psd = start, ped = end };
		Assert.Equal(expired, gacha.IsExpired(now));
	}

	// the social draw's price falls by 20 a level of research talent 5
	[Fact]
	public void GachaSocialPriceFollowsTalent()
	{
		GamePlayer player = Player(0);
		Gacha gacha = new Gacha { sp = 300, dc = 5 };
		Assert.Equal(300, gacha.SocialCurrencyCost);
		player.talentsUnlockedLevel[5] = 2;
		Assert.Equal(260, gacha.SocialCurrencyCost);
		Assert.Equal(5, gacha.PremiumCurrencyCost);
	}

	// the local checks a bundle purchase passes before it goes to the server, in their order
	[Theory]
	[InlineData(1, 1, 0, -60, 0, 100, "ItemExpired")]
	[InlineData(1, 2, 2, 3600, 0, 100, "OverPurchaseLimit")]
	[InlineData(2, 0, 0, 0, 10, 100, "EventTriggeredConditionNotFulfilled")]
	[InlineData(0, 0, 0, 0, 0, 9, "NotEnoughPremiumCurrency")]
	[InlineData(1, 0, 0, 3600, 0, 7, "NotEnoughPremiumCurrency")]
	public void BundlePurchaseChecks(int type, int limit, int bought, int endsIn, int triggerLevel, int gems, string failure)
	{
		GamePlayer player = Player(gems);
		long now = (long)EvbeDorUtilities.GetCurrentTime();
		BundleObject bundle = new BundleObject
		{
			bundle_id = 7, type = type, price = 10, promo_price = 8, purchase_limit = limit,
			end_date = endsIn == 0 ? 0 : now + endsIn, promo_end_date = now + 3600,
			trigger = triggerLevel == 0 ? null : new BundleTrigger { tt = (int)BundleTriggerType.Level, tv = triggerLevel, dur = 2 }
		};
		player.bundlePurchased[7] = bought;
		List<object> failures = new List<object>();
		Service.Get<ShopService>().PurchaseBundle(bundle, now, null, (p) => failures.Add(p[1]));
		Assert.Equal(new object[] { Enum.Parse<ShopPurchaseFailureType>(failure) }, failures);
	}
}
