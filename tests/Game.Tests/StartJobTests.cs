/*
 * Job 1, the start: InitScene, StartScene (services, login and connect against the server stand-in), the title,
 * Play through TransitionScene to the quest hub with its HUD; and the failed login.
 */
using System.Linq;
using Xunit;

public class StartJobTests
{
	[Fact]
	public void StartReachesTheQuestHubWithThePlayersValues()
	{
		string first = GameRun.NewPlayer();
		Assert.DoesNotContain("[Exception]", first);
		Assert.Contains("[Host] frame 151: OnInput(15) to ageInput\n", first);
		Assert.Contains("Label: \"BUTTON_PLAY\"", GameRun.Scene);

		string run = GameRun.PlayAgain(350, GameRun.ToHub);
		Assert.DoesNotContain("[Exception]", run);
		Assert.Contains("[Host] scene QuestScene", run);
		Assert.Contains("PlayerCurrentLevelLabel: \"1\"", GameRun.Scene);
		Assert.Contains("EnergyLabel: \"15/15\"", GameRun.Scene);
		Assert.Contains("CoinsCurrentLabel: \"1000\"", GameRun.Scene);
		Assert.Contains("DiamondCurrentLabel: \"0\"", GameRun.Scene);
	}

	[Fact]
	public void NewPlayersPlayGoesToTheFirstBattle()
	{
		string run = GameRun.Play(300, GameRun.Age.Append("160:playButton").ToArray());
		Assert.Contains("[Host] scene PuzzleScene", run);
	}

	// an age of more digits than a whole number holds: OK takes nothing and the age field stays for another try
	[Fact]
	public void AgeTooLongForANumberIsNotTakenAndTheFieldStays()
	{
		string run = GameRun.Play(200, "150:IAP_Disclaimer_Popup(Clone)/OK", "151:ageInput:OnInput:99999999999", "152:ageInput/okButton");
		Assert.DoesNotContain("[Exception]", run);
		Assert.Contains("ageInput", GameRun.Scene);
		Assert.DoesNotContain("Label: \"BUTTON_PLAY\"", GameRun.Scene);
	}

	[Fact]
	public void FailedLoginEndsOnTheTitleWithTheErrorPopup()
	{
		GameRun.NewPlayer();
		GameRun.Offline = true;
		try
		{
			string run = GameRun.PlayAgain(200);
			Assert.DoesNotContain("[Exception]", run);
			Assert.Contains("[Host] scene StartScene", run);
			Assert.Contains("General_Popup(Clone)", GameRun.Scene);
			Assert.Contains("Title: \"ERRORMSG_CONNECTIONTITLE_01\"", GameRun.Scene);
			Assert.Contains("Label: \"BUTTON_PLAY\"", GameRun.Scene);
		}
		finally
		{
			GameRun.Offline = false;
		}
	}
}
