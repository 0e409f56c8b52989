/*
 * Central scene switcher. Named properties hold the scene names, and each Enter method passes one
 * of them to LoadScene. LoadScene routes every change to a non-transition scene through
 * TransitionScene first: it records the target in m_sceneAfterTransition and loads the transition
 * scene, and OnTransitionSceneFinished later loads the recorded target. Loads run as coroutines
 * guarded by GameStatus.LoadingScene, so a request made while that flag is set is dropped.
 * RefreshCurrentScene reloads the current scene behind a fade, raising the pre- and post-load
 * events.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public partial class SceneService : CSingleton
{
    string m_lastScene;
    string m_currentScene;
    /// <summary>
    /// The scene to load once the transition scene is done.
    /// </summary>
    string m_sceneAfterTransition;
    Fade m_fade;
    bool isTransitioning = false;
    
    public string StartScene
    { 
        get 
        { 
            return "StartScene"; 
        }
    }
    
    public string GameScene
    { 
        get 
        { 
            return "Slot"; 
        }
    }
    
    public string MainScreenScene
    {
        get
        {
            return "MainScreen";
        }
    }
    
    public string AreaSelectScene
    {
        get
        {
            return "AreaSelect";
        }
    }
    
    public string DungeonSelectScene
    {
        get
        {
            return "DungeonSelect";
        }
    }
    
    public string BattleScene
    {
        get
        {
            return "BattleScene";
        }
    }
    
    public string PuzzleScene
    {
        get
        {
            return "PuzzleScene";
        }
    }

    public string QuestScene {
        get {
            return "QuestScene";
        }
    }

    public string TeamScene
    {
        get
        {
            return "TeamScene";
        }
    }
    
    public string UnitScene
    {
        get
        {
            return "UnitScene";
        }
    }
    
    public string ShopScene
    {
        get
        {            
            return "ShopScene";
        }
    }
    
    public string GachaScene
    {
        get
        {
            return "GachaScene";
        }
    }

    public string SocialScene {
        get {
            return "SocialScene";
        }
    }
    
    public string InboxScene
    {
        get
        {
            return "InboxScene";
        }
    }
    
    public string TransitionScene
    {
        get
        {
            return "TransitionScene";
        }
    }
    
    public string LastScene
    {
        get
        {
            return m_lastScene;
        }
    }
    
    public string CurrentScene
    {
        get
        {
            return m_currentScene;
        }
    }
        
    public string SceneAfterTransition
    {
        get
        {
            return m_sceneAfterTransition;
        }
    }
    
    void Awake()
    {
        m_lastScene = string.Empty;
        m_currentScene = StartScene;
        m_sceneAfterTransition = string.Empty;
        
        // PopupService must already be available when this service wakes up.
        m_fade = Service.Get<PopupService>().Fade.GetComponentInChildren<Fade>();
    }
    
    /// <summary>
    /// LoadScene ignores a StartScene request while the current scene is StartScene, so Restart
    /// then has no effect.
    /// </summary>
    public void Restart(string language = "")
    {
        LoadScene(StartScene, language);
    }
    
    public void EnterMainScreen(){
		LoadScene(MainScreenScene);
	}
	
	public void EnterAreaSelect()
    {
        LoadScene(AreaSelectScene);
    }
    
    public void EnterDungeonSelect()
    {
        LoadScene(DungeonSelectScene);
    }

    public void EnterGame()
    {
        LoadScene(GameScene);
    }
    
    public void EnterStartScene()
    {
        LoadScene(StartScene);
    }
    
    public void EnterBattleScene()
    {
        LoadScene(BattleScene);
    }
    
    public void EnterPuzzleScene()
    {
        LoadScene(PuzzleScene);
    }
    
    public void EnterTeamScene()
    {
        LoadScene(TeamScene);
    }

    public void EnterQuestScene() {
        LoadScene(QuestScene);
    }
    
    public void EnterUnitScene()
    {
        LoadScene(UnitScene);
    }

    public void EnterSocialScene() {
        LoadScene(this.SocialScene);
    }
    
    public void EnterGachaScene()
    {
        LoadScene(this.GachaScene);
    }
    
    public void EnterInboxScene(){
        LoadScene(this.InboxScene);
	}
    
    /// <summary>
    /// Raised around a scene reload. RefreshSceneCoroutine calls pre before the fade and post after
    /// loading.
    /// </summary>
    public static event GalnovoAction OnPreSceneLoaded;        
    public static event GalnovoAction OnPostSceneLoaded;    
    
    public void EnterTransitionScene()
    {
        LoadScene(TransitionScene);
    }
    
    /// <summary>
    /// Loads the target that LoadScene recorded. When CurrentScene is TransitionScene, this request
    /// skips the rerouting branch.
    /// </summary>
    public void OnTransitionSceneFinished()
    {
        LoadScene(m_sceneAfterTransition);
    }    

    public void LoadScene(string sceneName, string language = "", Dictionary<string, object> otherParams = null)
    {
        // Reloading the start scene from itself is ignored. Any other same-scene request goes on.
        if (m_currentScene == sceneName && sceneName == StartScene){
            return;
        }
        
        // A transition-to-transition request only logs a warning and continues.
        if (sceneName == TransitionScene && CurrentScene == TransitionScene){
            D.Warn("Undefined Transitioning State");
        }
        
        // Tracing EnterTeamScene from MainScreen: TeamScene is recorded, then LoadScene recurses
        // with TransitionScene. That call fails this test and reaches the loading guard.
        if (sceneName != TransitionScene && CurrentScene != TransitionScene){
            m_sceneAfterTransition = sceneName;
            LoadScene(TransitionScene, string.Empty);
            return;
        }
        
        // The flag makes sure only one load coroutine runs. A request made while it is set is
        // dropped, not queued.
        if (!GameStatus.LoadingScene)
        {
            GameStatus.LoadingScene = true;
            this.StartTask(LoadSceneCoroutine(sceneName, language, otherParams));            
        }
    }
    
    public void RefreshCurrentScene()
    {
        if (!GameStatus.LoadingScene){
            GameStatus.LoadingScene = true;
            this.StartTask(RefreshSceneCoroutine());
        }
    }
    
    IEnumerator RefreshSceneCoroutine(){
        
        OnPreSceneLoaded.InvokeEvent();
            
        // The screen is fully faded out before popups close and the scene loads, so the reload is
        // hidden.
        yield return this.StartTask(m_fade.FadeOutCoroutine()).UntilDone;    
        m_fade.SetProgress(0.1f);
        Service.Get<PopupService>().CloseAllPopups();
        
        // Loads the current scene by name again, which reloads it in place.
        AsyncOperation async = Application.LoadLevelAsync(m_currentScene);
		yield return async;
		
        m_fade.SetProgress(1);
        
        D.Warn(m_currentScene + " is refreshed successfully!");
        
        // The flag is cleared before OnPostSceneLoaded fires, so handlers of that event can start
        // a new load.
        GameStatus.LoadingScene = false;
        OnPostSceneLoaded.InvokeEvent();
        
        Service.Get<AssetService>().UnloadUnusedAssetsFromResource();
        yield return this.StartTask(m_fade.FadeInCoroutine()).UntilDone;        
    }
}
