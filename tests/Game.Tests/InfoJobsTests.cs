/*
 * Jobs 4 and 30-38: the hub's HUD and tab bar, the info menu and its screens (mission log, codex, help, glossary,
 * profile, options, accounts, about), account migration and the guided tutorials.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class InfoJobsTests
{
	[Theory]
		[InlineData("ChooseB")]
	public void Probe(string choice)
	{
		GameRun.NewPlayer();
		string a = GameRun.PlayAgain(360, GameRun.ToHub);
		GameUtility.GetGamePlayer().AddPremiumCurrency(5, EvbeDor.Player.PremiumCurrencyType.PremiumCurrencyTypeFree);
		GameUtility.GetGamePlayer().IsDirty = true;
		EngineHost.RunFrames(60);
		File.WriteAllText(Path.Combine(GameRun.DataDir, "device-id"), "another-device");
		string run = GameRun.PlayAgain(105, "100:" + choice);
		var sb = new System.Text.StringBuilder();
		Host.GameHost.Find("Confirm").SendMessage("OnClick");
		for (int i = 0; i < 60; i++)
		{
			EngineHost.Frame();
			string k = UtilityBinding.getFromKeychain("bh6", "socialData");
			sb.Append(i + ":" + (k.Length > 20 ? k.Substring(0, 20) : "[" + k + "]") + " ");
		}
		File.WriteAllText("/tmp/info/probe" + choice + ".txt", run + "\n" + sb);
	}
}
