/*
 * Jobs 20-23, run as the player runs them: a gacha draw from the Build tab, premium currency spent in the shop
 * (energy, unit-box and friend slots), bundles, premium currency bought through the store; then the rules and
 * error paths they rest on (too few gems, promotion windows, price and cap checks, bundle eligibility, the store's
 * transaction history).
 */
using System;
using System.IO;
using System.Linq;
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
		Assert.DoesNotContain(reveal, Host.GameHost.Scene());
	}

	// a click as the host delivers it, then the frames that follow; the scene after them
	static string Click(string path, int frames = 30)
	{
		Assert.True(EngineHost.Send(path, "OnClick"), path);
		EngineHost.RunFrames(frames);
		return Host.GameHost.Scene();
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
