/*
 * Wraps Unity's Social API for sign-in, leaderboards and achievements behind a lazily created
 * singleton. Reading Instance the first time builds the object and starts authentication. A
 * successful sign-in loads the achievements into a cached array and raises ON_LOGIN_SUCCESS.
 * Progress reports consult that cache to skip achievements that are already complete, and they
 * reload it after each successful report. Public calls do nothing, or return false, while the user
 * is signed out.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;
using GooglePlayGames;

public class NativeGameServicesManager {

    private static NativeGameServicesManager instance;
    /// <summary>
    /// Last list returned by the service; null until a non-empty load arrives.
    /// </summary>
    private IAchievement[] achievements;


    public static GalnovoAction ON_LOGIN_SUCCESS;

    public NativeGameServicesManager() {}

    /// <summary>
    /// The first read constructs the manager and calls Initialize, so merely touching Instance is
    /// what starts sign-in.
    /// </summary>
    public static NativeGameServicesManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new NativeGameServicesManager();
                instance.Initialize();
            }
            return instance;
        }
    }



    public void Initialize()
    {
        D.Log("Initalized");

        if (!IsUserAuthenticated())
            Social.localUser.Authenticate(this.ProcessAuthentication);
    }

    public bool IsUserAuthenticated()
    {
        if (Social.localUser.authenticated)
        {
            D.Log("User Authenticated");
            return true;
        }
        else
        {
            D.Log("User not Authenticated"); 
            return false;
        }
    }

    public void ShowAchievementUI()
    {
        if (IsUserAuthenticated())
            Social.ShowAchievementsUI();
    }

    public void ShowLeaderboardUI()
    {
        if (IsUserAuthenticated())
            Social.ShowLeaderboardUI();
    }

    public void SignOut()
    {
        // The cast requires the active social platform to be PlayGamesPlatform; any other active
        // platform throws InvalidCastException.
        if (IsUserAuthenticated())
            ((PlayGamesPlatform) Social.Active).SignOut();
    }

    public void ReportScore(long score, string leaderBoardID)
    {
        if (Social.localUser.authenticated)
        {
            D.Log("Reporting score " + score + " on leaderboard " + leaderBoardID);
            // The null callback means the outcome of the upload is never observed.
            Social.ReportScore(score, leaderBoardID, null);
        }
    }

    /// <summary>
    /// Adds to the cached percentage: with 40 cached and 10 to add, 50 is reported. When the
    /// achievement isn't in the cache, including before the first load, only the added amount is
    /// reported.
    /// </summary>
    public bool AddAchievementProgress(string achievementID, float percentageToAdd)
    {
        if (Social.localUser.authenticated)
        {
            IAchievement achievement =  this.GetAchievement(achievementID);
            if (achievement != null)
                return ReportAchievementProgress( achievementID, (float) achievement.percentCompleted + percentageToAdd);

            return ReportAchievementProgress( achievementID, percentageToAdd);

        }

        return false;
    }

    /// <summary>
    /// Already-completed achievements return true without contacting the service. While the cache
    /// is null nothing counts as complete, so every report is sent.
    /// </summary>
    public bool ReportAchievementProgress(string achievementID, float progressCompleted)
    {
        if (Social.localUser.authenticated)
        {
            if (!IsAchievementComplete(achievementID))
            {
                bool success = false;

                // A successful report reloads the whole list, so the cache picks up the new
                // percentage and completion state.
                Social.ReportProgress( achievementID, progressCompleted, delegate(bool result) {
                    if (result)
                    {
                        success = true;
                        LoadAchievements();
                    }
                    else
                    {
                        success = false;
                    }
                });

                return success;
            }

            return true;

        }

        return false; //not authenticated
    }

    public void ResetAchievements()
    {
    }

    private void LoadAchievements()
    {
        Social.LoadAchievements(ProcessLoadedAchievements);
    }

    /// <summary>
    /// Callback for Authenticate. On success it requests an achievement reload before notifying
    /// listeners, but the listeners run without waiting for that load to finish.
    /// </summary>
    private void ProcessAuthentication(bool success)
    {
        if (success)
        {
            D.Log("Authenticated, checking achievements");
            LoadAchievements();
            GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);

            if (NativeGameServicesManager.ON_LOGIN_SUCCESS != null)
                NativeGameServicesManager.ON_LOGIN_SUCCESS();

        } else {
            D.Warn( "Failed to authenticate");
        }
    }
    private void ProcessLoadedAchievements(IAchievement[] achievements)
    {
        // The old list is dropped first, so an empty result leaves the cache null rather than
        // stale.
        if (this.achievements != null)
        {
            this.achievements = null;
        }

        if (achievements.Length == 0)
            D.Warn("Error: no achievements found");
        else
        {
            D.Log( "Got " + achievements.Length + " achievements");

            this.achievements = achievements;
        }
    }

    public bool IsAchievementComplete(string achievementID)
    {
        if (achievements != null)
        {
            foreach (IAchievement achievement in achievements)
            {
                if (achievement.id == achievementID)
                {
                    if (achievement.completed)
                        return true;
                }
            }
        }
        
        return false;
    }

    private IAchievement GetAchievement(string achievementID)
    {
        if (achievements != null)
        {
            foreach (IAchievement achievement in achievements)
            {
                if (achievement.id == achievementID)
                {
                    return achievement;
                }
            }
        }
        
        return null;
    }

    /// <summary>
    /// Handles the result of a reset request. On success it discards the cache and reloads from the
    /// service; on failure the cache is left as it was.
    /// </summary>
    private void ResetAchievementsHandler(bool status)
    {
        if (status)
        {
            if (achievements != null)
            {
                achievements = null;
            }
            LoadAchievements();
            D.Log("Achievements successfully resetted!");
        }
        else
        {
            D.Log("Achievements reset failure!");
        }
    }
}
