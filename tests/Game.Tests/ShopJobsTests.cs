/*
 * Jobs 20-23, run as the player runs them: a gacha draw from the Build tab, premium currency spent in the shop
 * (energy, unit-box and friend slots), bundles, premium currency bought through the store; then the rules and
 * error paths they rest on (too few gems, promotion windows, price and cap checks, bundle eligibility, the store's
 * transaction history).
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using EvbeDor;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class ShopJobsTests
{
	// the title of a player past the tutorials: the content download it asks for, then Play; the hub is up by 450
	static readonly string[] VeteranToHub = { "150:General_Popup(Clone)/Button1", "300:playButton" };

	static string[] With(string[] start, params string[] inputs)
	{
		return start.Concat(inputs).ToArray();
	}

	// a player past every tutorial (as the inbox's tutorial skip leaves one), with these gems and social points
	static void Veteran(int gems, int social = 0)
	{
		GameRun.NewPlayer((p) =>
		{
			p.social_currency = social;
			p.tutorialStep = 2 | 4 | 8 | 32;
			p.UNIT_MANAGEMENT_TUTORIAL = (int)TutorialService.TUTORIALSTEP.TOTAL_STEPS;
			p.hasCompletedGachaTutorial = true;
		});
		Gems(gems);
	}

	// what the server holds for the player: these gems, and today's login bonus already taken (the server stand-in
	// is stopped for a moment while its file of the player is written)
	static void Gems(int gems)
	{
		string key = EvbeDorUtilities.getPlayerKey();
		GameRun.Offline = true;
		GameRun.PlayAgain(1);
		GameRun.Offline = false;
		string file = Path.Combine(Environment.GetEnvironmentVariable("GAME_SERVER_DATA"), "players", key + ".json");
		JObject p = JObject.Parse(File.ReadAllText(file));
		p["gems_free"] = gems;
		p["daily_date"] = DateTime.UtcNow.ToString("yyyy-MM-dd");
		File.WriteAllText(file, p.ToString());
	}

	static int Count(string log, string text)
	{
		return Regex.Matches(log, Regex.Escape(text)).Count;
	}

	// a click as the host delivers it, then the frames that follow; the scene after them
	static string Click(string path, int frames = 30)
	{
		Assert.True(EngineHost.Send(path, "OnClick"), path);
		EngineHost.RunFrames(frames);
		return Host.GameHost.Scene();
	}

	// the Build tab, the premium single draw confirmed: the server draws a unit, its price leaves the gems, the unit
	// joins the box and is revealed, then shown in its detail
	[Fact]
	public void Job20_GachaDrawRevealsTheUnitAndPutsItInTheBox()
	{
		Veteran(20);
		string run = GameRun.PlayAgain(700, With(VeteranToHub, "480:HUD/BottomHUD/Build", "550:Gacha_Popup(Clone)/Premium", "570:Confirmation/BuySingle"));
		Assert.DoesNotContain("[Exception]", run);
		Assert.Contains("-> 200 gacha Success", run);
		Assert.Contains("-> 200 gacha_do Success", run);
		Assert.Contains("DiamondCurrentLabel: \"15\"", GameRun.Scene);
		GamePlayer player = GameUtility.GetGamePlayer();
		Unit drawn = player.units.Values.OrderBy((u) => u.ID).Last();
		Assert.Equal(UnitKnowledgeType.Possess, player.GetPlayerUnitKnowledge(drawn.unit_id));
		// the reveal: the cat's arm pulled down and let go, the door opens on the unit, a tap closes it
		const string reveal = "GachaAnimationPremiumPopup(Clone)";
		UICamera.currentTouch.pos = new Vector2(0, 500);
		EngineHost.Send(reveal, "OnPress", true);
		UICamera.currentTouch.pos = new Vector2(0, 150);
		EngineHost.Send(reveal, "OnPress", false);
		EngineHost.RunFrames(200);
		string shown = Host.GameHost.Scene();
		Assert.Contains("m_rarityLabel: \"GACHA_RARITY_" + drawn.getMetaUnit().RarityTier + "\"", shown);
		EngineHost.Send(reveal, "OnPress", false);
		EngineHost.RunFrames(30);
		shown = Host.GameHost.Scene();
		Assert.DoesNotContain(reveal, shown);
		// then the unit's detail: its name, level and stats
		Assert.Contains("Name: \"" + drawn.getMetaUnit().UnitName + "\"", shown);
		Assert.Contains("Level: \"1/" + drawn.getMetaUnit().MaxLevel + "\"", shown);
		Assert.Contains("HP: \"" + drawn.GetTotalHP() + "\"", shown);
	}

	// the gacha's unit carousel, an item with no picture of its own: a swipe on it is let go, and the release (the
	// snap to a whole unit of the list's size) ends
	[Fact]
	public void GachaUnitCarouselSwipeOnAnItemWithoutAPictureIsLetGo()
	{
		EngineHost.Reset();
		GameObject carousel = new GameObject("Carousel");
		carousel.SetActive(false);
		GachaUnitScrollDraggableMenu menu = carousel.AddComponent<GachaUnitScrollDraggableMenu>();
		typeof(GachaUnitScrollDraggableMenu).GetField("m_panel", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(menu, menu.GetComponent<UIPanel>());
		carousel.AddComponent<GachaUnitDynamicListHandler>().m_draggablePanel = menu;
		GameObject item = new GameObject("Item");
		item.transform.parent = carousel.transform;
		GachaUnitDragContent content = item.AddComponent<GachaUnitDragContent>();
		carousel.SetActive(true);
		EngineHost.RunFrames(1);
		UICamera.currentCamera = new GameObject("Camera").AddComponent<Camera>();
		content.OnPress(true);
		content.OnDrag(new Vector2(-300, 0));
		Assert.True(System.Threading.Tasks.Task.Run(() => content.OnPress(false)).Wait(5000), "the release never ends");
	}

	// too few gems: the popup that leads to the store, no draw asked of the server; too few social points: the
	// popup alone
	[Fact]
	public void GachaRefusedWithoutEnoughCurrency()
	{
		Veteran(4, 99);
		string run = GameRun.PlayAgain(600, With(VeteranToHub, "480:HUD/BottomHUD/Build", "550:Gacha_Popup(Clone)/Premium", "570:Confirmation/BuySingle"));
		Assert.DoesNotContain("[Exception]", run);
		Assert.DoesNotContain("gacha_do", run);
		Assert.Contains("Message: \"POPUP_GACHA_PURCHASE_FAILURE_NOT_ENOUGH_PREMIUM_CURRENCY\"", GameRun.Scene);
		string shop = Click("General_Popup(Clone)/Button1", 60);
		Assert.Contains("Shop_Popup(Clone)", shop);
		Assert.Equal(3, Count(shop, "IAPItem(Clone)"));
		EngineHost.RunFrames(30);
		Assert.DoesNotContain("Shop_Popup(Clone)", Click("Shop_Popup(Clone)/Back"));
		Click("Gacha_Popup(Clone)/Social");
		string social = Click("Confirmation/BuySingle");
		Assert.Contains("Message: \"POPUP_GACHA_PURCHASE_FAILURE_NOT_ENOUGH_SOCIAL_CURRENCY\"", social);
		Assert.DoesNotContain("GachaAnimationPopup", social);
		Assert.Equal(4, GameUtility.GetGamePlayer().premium_currency);
		Assert.Equal(99, GameUtility.GetGamePlayer().social_currency);
	}

	// the shop's energy refill, unit-box slots and friend slots, each confirmed and bought with gems; then a
	// purchase with no gems left stops at the game's insufficient-gems popup without asking the server
	[Fact]
	public void Job21_ShopSpendsGemsOnEnergyAndSlots()
	{
		int slots = 0, friends = 0;
		GameRun.NewPlayer((p) =>
		{
			p.tutorialStep = (int)TutorialService.TUTORIALSTEP.SQUADSETUP;
			p.DeductEnergy(10);
			slots = p.unit_inventory_capacity_purchased;
			friends = p.friend_capacity_purchased;
		});
		Gems(3);
		string run = GameRun.PlayAgain(700, "150:playButton", "330:HUD/BottomHUD/Shop",
			"380:ItemPanel/Energy", "400:ShopConfirmationPopup(Clone)/Buy", "430:ShopSuccessPopup(Clone)/Single/OK",
			"470:ItemPanel/UnitSlots", "490:ShopConfirmationPopup(Clone)/Buy", "520:ShopSuccessPopup(Clone)/Single/OK",
			"560:ItemPanel/FriendSlots", "580:ShopConfirmationPopup(Clone)/Buy", "610:ShopSuccessPopup(Clone)/Single/OK",
			"650:ItemPanel/UnitSlots", "670:ShopConfirmationPopup(Clone)/Buy");
		Assert.DoesNotContain("[Exception]", run);
		Assert.Equal(1, Count(run, "refill_energy Success"));
		Assert.Equal(1, Count(run, "inventory_slots Success"));
		Assert.Equal(1, Count(run, "friend_slots Success"));
		Assert.Equal(1, Count(run, "inventory_slots"));
		GamePlayer player = GameUtility.GetGamePlayer();
		Assert.Equal(player.GetMaxEnergy(), player.GetEnergy());
		Assert.Equal(slots + 5, player.unit_inventory_capacity_purchased);
		Assert.Equal(friends + 5, player.friend_capacity_purchased);
		Assert.Contains("DiamondCurrentLabel: \"0\"", GameRun.Scene);
		Assert.Contains("Title: \"POPUP_SHOP_INSUFFICIENT_PREMIUM_CURRENCY_TITLE\"", GameRun.Scene);
		// its OK leads to the store's list of premium currency packs
		Assert.Equal(3, Count(Click("General_Popup(Clone)/Button1", 60), "IAPItem(Clone)"));
	}

	// what the shop refuses: a refill at full energy, a friend slot past 25 bought, a unit-box slot at a box of 500
	// (each without asking the server), and a refill the server finds too few gems for
	[Theory]
	[InlineData("Energy", "", 3, "refill_energy", 0, "POPUP_SHOP_RESTORE_ENERGY_FAIL_TITLE")]
	[InlineData("Energy", "tired", 0, "refill_energy NOT_ENOUGH_GEMS", 1, "POPUP_SHOP_INSUFFICIENT_PREMIUM_CURRENCY_TITLE")]
	[InlineData("FriendSlots", "friends", 3, "friend_slots", 0, "POPUP_SHOP_PURCHASE_FRIEND_CAPACITY_FAIL_TITLE")]
	[InlineData("UnitSlots", "box", 3, "inventory_slots", 0, "POPUP_SHOP_PURCHASE_UNIT_INVENTORY_CAPACITY_FAIL_TITLE")]
	public void ShopRefusals(string item, string state, int gems, string request, int requests, string title)
	{
		GameRun.NewPlayer((p) =>
		{
			p.tutorialStep = (int)TutorialService.TUTORIALSTEP.SQUADSETUP;
			if (state == "tired") p.DeductEnergy(10);
			if (state == "friends") p.friend_capacity_purchased = 25;
			if (state == "box") p.unit_inventory_capacity_purchased += 500;
		});
		Gems(gems);
		string run = GameRun.PlayAgain(460, "150:playButton", "330:HUD/BottomHUD/Shop", "380:ItemPanel/" + item, "400:ShopConfirmationPopup(Clone)/Buy");
		Assert.DoesNotContain("[Exception]", run);
		Assert.Equal(requests, Count(run, request));
		Assert.Contains("Title: \"" + title + "\"", GameRun.Scene);
		Assert.Equal(gems, GameUtility.GetGamePlayer().premium_currency);
	}

	// the event bundle on sale, bought at its sale price: its rewards join the player
	[Fact]
	public void Job22_BundleOnSaleBoughtWithGems()
	{
		Veteran(10);
		string run = GameRun.PlayAgain(700, With(VeteranToHub, "480:HUD/BottomHUD/Shop", "530:ItemPanel/Bundles",
			"600:ScrollPanel/BundleItem(Clone)/BuyOnSale", "620:ShopConfirmationPopup(Clone)/Buy"));
		Assert.DoesNotContain("[Exception]", run);
		Assert.Equal(1, Count(run, "bundle_purchase Success"));
		GamePlayer player = GameUtility.GetGamePlayer();
		Assert.Equal(2, player.premium_currency);
		Assert.Equal(1, player.GetBundlePurchaseCount(2));
		Assert.Contains(player.units.Values, (u) => u.unit_id == 68);
		Assert.Equal(1, player.premium_gacha_ticket);
		Assert.Contains("General_Popup_Reward(Clone)", GameRun.Scene);
		Assert.Contains("Label: \"10K\"", GameRun.Scene);
		// the bundles' rewards, shown as bundle cards too, have no buy button of their own
		int rewards = 0;
		foreach (BundleItemOrganizer organizer in Host.GameHost.Find("Shop_Popup(Clone)").GetComponentsInChildren<BundleItemOrganizer>())
		{
			foreach (Transform reward in organizer.transform.Find("Grid"))
			{
				Assert.False(reward.Find("Buy").gameObject.activeSelf || reward.Find("BuyOnSale").gameObject.activeSelf);
				rewards++;
			}
		}
		Assert.True(rewards > 0);
	}

	// the local checks a bundle purchase passes, in their order, before it goes to the server: expiry, purchase
	// limit, trigger, then the price (the sale price for event bundles on sale only)
	[Fact]
	public void BundleEligibility()
	{
		Veteran(9);
		GameRun.PlayAgain(480, VeteranToHub);
		GamePlayer player = GameUtility.GetGamePlayer();
		long now = (long)EvbeDorUtilities.GetCurrentTime();
		object Try(int type, int limit, int bought, long end, long saleEnd, int triggerLevel = 0)
		{
			BundleObject bundle = new BundleObject
			{
				bundle_id = 70 + type, type = type, price = 10, promo_price = 8, purchase_limit = limit, end_date = end, promo_end_date = saleEnd,
				trigger = triggerLevel == 0 ? null : new BundleTrigger { tt = (int)BundleTriggerType.Level, tv = triggerLevel, dur = 2 }
			};
			player.bundlePurchased[bundle.BundleID] = bought;
			object failure = null;
			Service.Get<ShopService>().PurchaseBundle(bundle, now, null, (p) => failure = p[1]);
			return failure;
		}
		Assert.Equal(ShopPurchaseFailureType.ItemExpired, Try((int)BundleType.Event, 1, 0, now - 60, 0));
		Assert.Equal(ShopPurchaseFailureType.OverPurchaseLimit, Try((int)BundleType.Event, 2, 2, now + 3600, 0));
		Assert.Equal(ShopPurchaseFailureType.EventTriggeredConditionNotFulfilled, Try((int)BundleType.EventTriggered, 0, 0, 0, 0, 10));
		Assert.Equal(ShopPurchaseFailureType.NotEnoughPremiumCurrency, Try((int)BundleType.Permanent, 0, 0, 0, now + 3600));
		Assert.Equal(ShopPurchaseFailureType.NotEnoughPremiumCurrency, Try((int)BundleType.Event, 0, 0, now + 3600, now));
		Assert.Null(Try((int)BundleType.Event, 0, 0, now + 3600, now + 3600));
		// an unlimited bundle stays purchasable past its end; a limited one does not
		Assert.True(new BundleObject { end_date = now - 60 }.CanPurchaseBundle());
		Assert.False(new BundleObject { bundle_id = 71, purchase_limit = 5, end_date = now - 60 }.CanPurchaseBundle());
	}

	// the store's product list in the shop, a pack bought: the store stand-in takes no payment, the game shows its
	// purchase-failed popup and credits nothing
	[Fact]
	public void Job23_PremiumCurrencyPurchaseIsNotPaid()
	{
		GameRun.NewPlayer();
		string run = GameRun.PlayAgain(520, With(GameRun.ToHub, "330:HUD/BottomHUD/Shop", "380:ItemPanel/Diamonds", "450:IAPItem(Clone)/Buy"));
		Assert.DoesNotContain("[Exception]", run);
		Assert.Contains("iap_packages Success", run);
		Assert.Equal(3, Count(GameRun.Scene, "IAPItem(Clone)"));
		Assert.Contains("m_labelPrice: \"0.99\"", GameRun.Scene);
		Assert.Contains("m_quantityLabel: \"5+5\"", GameRun.Scene);
		Assert.Contains("m_promotionDescription: \"IAP_STARTER_PACK\"", GameRun.Scene);
		Assert.Contains("Title: \"POPUP_SHOP_PURCHASE_IAP_FAIL_TITLE\"", GameRun.Scene);
		Assert.DoesNotContain("verify_receipt", run);
		Assert.Equal(0, GameUtility.GetGamePlayer().premium_currency);
	}

	// the store answering a purchase as paid, twice with one transaction (as a test plays the store here): the first
	// goes to the server's receipt check (which finds it unpaid) and into the sent history; the second is refused by
	// that history without a second check, and nothing is credited
	[Fact]
	public void StoreTransactionIsSentForCreditOnce()
	{
		GameRun.NewPlayer();
		GameRun.PlayAgain(520, With(GameRun.ToHub, "330:HUD/BottomHUD/Shop", "380:ItemPanel/Diamonds", "450:IAPItem(Clone)/Buy"));
		string paid = new JObject
		{
			["productId"] = "gems_small",
			["PaymentTransaction"] = new JObject { ["transactionIdentifier"] = Guid.NewGuid().ToString("N"), ["transactionReceipt"] = "receipt" }
		}.ToString();
		int failed = 0;
		Action<string, AppstoreItem> fail = (e, item) => failed++;
		AppstoreManager.marketPurchaseDidFail += fail;
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try
		{
			EngineHost.Send("AppstoreManager", "OnMarketPurchaseDidSucceed", paid);
			Assert.True(AppstoreManager.hasUnsentItems());
			EngineHost.RunFrames(60);
			Assert.False(AppstoreManager.hasUnsentItems());
			Assert.Equal(1, failed);
			Click("General_Popup(Clone)/Button1");
			Click("IAPItem(Clone)/Buy");
			EngineHost.Send("AppstoreManager", "OnMarketPurchaseDidSucceed", paid);
			EngineHost.RunFrames(60);
		}
		finally
		{
			Console.SetOut(console);
			AppstoreManager.marketPurchaseDidFail -= fail;
		}
		Assert.Equal(3, failed);
		Assert.Equal(1, Count(log.ToString(), "verify_receipt PAYMENT_VERIFY_FAILED"));
		Assert.DoesNotContain("[Exception]", log.ToString());
		Assert.False(AppstoreManager.hasUnsentItems());
		Assert.Equal(0, GameUtility.GetGamePlayer().premium_currency);
	}

	// one offer runs at a time: a new player's starter pack before a timed sale, the sale only inside its window
	// (both ends left out)
	[Fact]
	public void ShopPromotionChoice()
	{
		GameRun.NewPlayer();
		GameRun.PlayAgain(350, GameRun.ToHub);
		ShopPromotionService promotions = Service.Get<ShopPromotionService>();
		Assert.Equal(ShopPromotionService.PrismPromotionType.STARTER_PACK, promotions.GetPromotionType());
		promotions.SetStarterPackPurchased();
		Assert.Equal(ShopPromotionService.PrismPromotionType.PRISM_SALES, promotions.GetPromotionType());
		PrismPromotion sale = Service.Get<IAPService>().SalePromoList.Values.Single();
		double now = EvbeDorUtilities.GetCurrentTime() + GameUtility.GetGamePlayer().server_time_difference;
		foreach ((double start, double end, ShopPromotionService.PrismPromotionType type) in new[]
		{
			(now - 60, now - 1, ShopPromotionService.PrismPromotionType.NONE),
			(now + 60, now + 3600, ShopPromotionService.PrismPromotionType.NONE),
			(now - 60, now + 3600, ShopPromotionService.PrismPromotionType.PRISM_SALES)
		})
		{
			sale.sd = start;
			sale.ed = end;
			promotions.InitializePromotionType();
			Assert.Equal(type, promotions.GetPromotionType());
		}
	}

	// a sale that starts while another counts down takes over when that one runs out, and counts down in turn
	[Fact]
	public void ShopPromotionNextSaleCountsDown()
	{
		GameRun.NewPlayer();
		GameRun.PlayAgain(350, GameRun.ToHub);
		ShopPromotionService promotions = Service.Get<ShopPromotionService>();
		promotions.SetStarterPackPurchased();
		PrismPromotion first = Service.Get<IAPService>().SalePromoList.Values.Single();
		double now = EvbeDorUtilities.GetCurrentTime() + GameUtility.GetGamePlayer().server_time_difference;
		first.sd = now - 60;
		first.ed = now + 2;
		PrismPromotion next = new PrismPromotion { dpi = 3, nodpd = 0, sd = now + 3600, ed = now + 7200 };
		Service.Get<IAPService>().SalePromoList["3"] = next;
		promotions.InitializePromotionType();
		// the next sale's start comes (moved back rather than waited for) before the first runs out
		next.sd = now - 1;
		EngineHost.RunFrames(90);
		Assert.Equal(ShopPromotionService.PrismPromotionType.PRISM_SALES, promotions.GetPromotionType());
		TimeSpan left = promotions.mPrismPromotionDict[3].timespan;
		EngineHost.RunFrames(60);
		Assert.True(promotions.mPrismPromotionDict[3].timespan < left);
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
}
