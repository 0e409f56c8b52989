/*
 * Moves the game between Unity scenes by routing every switch through the transition scene. A
 * request for an ordinary scene is remembered, the transition scene is loaded first, and
 * OnTransitionSceneFinished then loads the remembered scene. Each real load runs as a coroutine
 * guarded by the shared GameStatus.LoadingScene flag. That coroutine fades the screen out, clears
 * asset caches and popups, runs any per-scene initializer, loads the level asynchronously and
 * fades back in. Subscribers are told before and after each load.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;
using UnityExtensions;

public partial class SceneService : CSingleton {
	private string m_lastScene;
	private string m_currentScene;
	/// <summary>
	/// Target remembered while the transition scene is shown; OnTransitionSceneFinished reads it
	/// back to load the real destination.
	/// </summary>
	private string m_sceneAfterTransition;
	
	private Fade m_fade;
	/// <summary>
	/// Set by the TransitionScene initializer and cleared by LoadSceneCoroutine after its fade-out
	/// check; while true, LoadSceneCoroutine skips both its fade-out and its fade-in.
	/// </summary>
	private bool isTransitioning;
	
	private delegate System.Collections.IEnumerator Initializer();
	/// <summary>
	/// Optional setup coroutines keyed by scene name; InitScene runs the matching one before the
	/// level load starts, and scenes without an entry get no setup.
	/// </summary>
	private Dictionary<string, Initializer> m_initialzers = new Dictionary<string, Initializer>();
	
	/// <summary>
	/// Raised at the start of every load or refresh, before the fade-out; OnPostSceneLoaded is
	/// raised after the level has loaded and after LoadingScene is cleared, so its handlers may
	/// start another load.
	/// </summary>
	public static event GalnovoAction OnPreSceneLoaded;
	public static event GalnovoAction OnPostSceneLoaded;

	//FSM States	
	public string StartScene { get { return "StartScene"; } }
	public string GameScene { get { return "Slot"; } }
	public string MainScreenScene { get { return "MainScreen"; } }
	public string AreaSelectScene { get { return "AreaSelect"; } }
	public string DungeonSelectScene { get { return "DungeonSelect"; } }
	public string BattleScene { get { return "BattleScene"; } }
	public string PuzzleScene { get { return "PuzzleScene"; } }
	public string QuestScene { get { return "QuestScene"; } }
	public string TeamScene { get { return "TeamScene"; } }
	public string UnitScene { get { return "UnitScene"; } }
	public string ShopScene { get { return "ShopScene"; } }
	public string GachaScene { get { return "GachaScene"; } }
	public string SocialScene { get { return "SocialScene"; } }
	public string InboxScene { get { return "InboxScene"; } }
	public string TransitionScene { get { return "TransitionScene"; } }
	
	public string LastScene { get { return m_lastScene; } }
	public string CurrentScene { get { return m_currentScene; } }
	public string SceneAfterTransition { get { return m_sceneAfterTransition; } }
	
	// Use this for initialization
	
	void Awake() {
		m_lastScene = string.Empty;
		// The game begins in the start scene, so a first Restart or EnterStartScene call is
		// ignored by the guard in LoadScene.
		m_currentScene = StartScene;
		m_sceneAfterTransition = string.Empty;
		
		// Requires PopupService to be registered before this Awake runs; the fade owned by the
		// popup layer does all the screen blacking here.
		m_fade = Service.Get<PopupService>().Fade.GetComponentInChildren<Fade>();
		
		m_initialzers[StartScene] = InitStartScene;
		m_initialzers[TransitionScene] = InitTransitionScene;
		m_initialzers[QuestScene] = InitQuestScene;
		m_initialzers[PuzzleScene] = InitPuzzleScene;
	}
	
	public void Restart(string language = "") {
		LoadScene(StartScene, language);
	}
	
	public void EnterMainScreen() {
		LoadScene(MainScreenScene);
	}
	
	public void EnterAreaSelect() {
		LoadScene(AreaSelectScene);
	}
	
	public void EnterDungeonSelect() {
		LoadScene(DungeonSelectScene);
	}
	
	public void EnterGame() {
		LoadScene(GameScene);
	}
	
	public void EnterStartScene() {
		LoadScene(StartScene);
	}
	
	public void EnterBattleScene() {
		LoadScene(BattleScene);
	}

	public void EnterPuzzleScene() {
		LoadScene(PuzzleScene);
	}
	
	public void EnterTeamScene() {
		LoadScene(TeamScene);
	}
	
	public void EnterQuestScene() {
		LoadScene(QuestScene);
	}

	public void EnterUnitScene() {
		LoadScene(UnitScene);
	}
	
	public void EnterSocialScene() {
		LoadScene(SocialScene);
	}
	
	public void EnterGachaScene() {
		LoadScene(GachaScene);
	}
	
	public void EnterInboxScene() {
		LoadScene(InboxScene);
	}
	
	public void EnterTransitionScene() {
		LoadScene(TransitionScene);
	}
	
	public void OnTransitionSceneFinished() {
		LoadScene(m_sceneAfterTransition);
	}
	
	public void LoadScene(string sceneName, string language = "", Dictionary<string, object> otherParams = null) {
		// Requesting the start scene while already in it does nothing; any other scene, including
		// the current one, is loaded again via the transition scene.
		if ( m_currentScene == sceneName && sceneName == StartScene ) {
			return;
		}
		
		if ( sceneName == TransitionScene && CurrentScene == TransitionScene ) {
			D.Warn("Undefined Transitioning State");
		}
		
		// Example: from MainScreen, LoadScene(TeamScene) stores TeamScene and loads
		// TransitionScene instead. Once in TransitionScene, OnTransitionSceneFinished calls
		// LoadScene(TeamScene), which skips this branch because the current scene is the
		// transition scene.
		if ( sceneName != TransitionScene && CurrentScene != TransitionScene ) {
			m_sceneAfterTransition = sceneName;

			LoadScene(TransitionScene);
			return;
		}

		// A request made while another load or refresh runs is dropped, not queued; the flag is
		// cleared only near the end of the two coroutines.
		if ( !GameStatus.LoadingScene ) {
			GameStatus.LoadingScene = true;
			this.StartTask(LoadSceneCoroutine(sceneName, language, otherParams));
		}
	}
	
	public void RefreshCurrentScene() {
		if ( !GameStatus.LoadingScene ) {
			GameStatus.LoadingScene = true;
			this.StartTask(RefreshSceneCoroutine());
		}
	}
	
	private IEnumerator RefreshSceneCoroutine() {
		if ( OnPreSceneLoaded != null ) {
			OnPreSceneLoaded.InvokeEvent();
		}
		
		// Reloads the current scene without the transition scene, the per-scene initializer or the
		// cache clearing that LoadSceneCoroutine performs.
		yield return this.StartTask(m_fade.FadeOutCoroutine()).UntilDone;
		m_fade.SetProgress(0.1f);
		
		Service.Get<PopupService>().CloseAllPopups();
		
		AsyncOperation sLoadingProcess = Application.LoadLevelAsync(m_currentScene);
		
		yield return sLoadingProcess; 
		
		m_fade.SetProgress(1f);
		
		D.Warn(m_currentScene + " is refreshed successfully!");
		
		GameStatus.LoadingScene = false;
		if ( OnPostSceneLoaded != null ) {
			OnPostSceneLoaded.InvokeEvent();
		}
		
		Service.Get<AssetService>().UnloadUnusedAssetsFromResource();
		
		yield return this.StartTask(m_fade.FadeInCoroutine()).UntilDone;
	}
	
	private IEnumerator LoadSceneCoroutine(string sceneName, string language, Dictionary<string, object> otherParams) {
		
		if ( OnPreSceneLoaded != null ) {
			OnPreSceneLoaded.InvokeEvent();
		}
		
		// On the way into TransitionScene the flag is still false here, so the screen fades out;
		// the transition initializer then sets it, so the fade-in after that load is skipped and
		// the screen stays dark.
		if ( !isTransitioning ) {
			// fade the screen to black 
			yield return this.StartTask(m_fade.FadeOutCoroutine()).UntilDone;
		}
		isTransitioning = false;
		
		//remember the previous level 
		m_lastScene = m_currentScene;
		// The current scene switches to the target before loading starts, so CurrentScene already
		// reports the new scene while it is still loading.
		m_currentScene = sceneName;
		
		//clear app-leve managers
		Service.Get<UnitAssetService>().Clear();
		// Caches are cleared and popups are closed while the old scene is still loaded, before the
		// initializer and the level load run.
		Service.Get<SoundAssetService>().Clear();
		Service.Get<BattleAssetService>().Clear();
		Service.Get<AssetService>().UnloadUnusedAssetsFromResource();
		
		Service.Get<PopupService>().CloseAllPopups();
		
		//initialize the level.
		yield return StartCoroutine(InitScene(sceneName));
		
		//start to load the new level.
		AsyncOperation sLoadingProcess = Application.LoadLevelAsync(sceneName); 
		
		//wait until the loading is finished. 
		yield return sLoadingProcess; 
		
		m_fade.SetProgress(1f);
		
		// print log  
		D.Log(m_currentScene + " is loaded successfully!");
		
		GameStatus.LoadingScene = false;
		if ( OnPostSceneLoaded != null ) {
			OnPostSceneLoaded.InvokeEvent();
		}
		
		Service.Get<AssetService>().UnloadUnusedAssetsFromResource();
		
		if ( !isTransitioning ) {
			yield return this.StartTask(m_fade.FadeInCoroutine()).UntilDone;
		}

		// Unity's unused-asset sweep and a full garbage collection run last, after the optional
		// fade-in.
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}
	
	/// <summary>
	/// Runs the registered initializer for the scene to completion, or finishes at once when none
	/// is registered.
	/// </summary>
	private IEnumerator InitScene(string name) {
		if ( m_initialzers.ContainsKey(name) ) {
			yield return StartCoroutine(m_initialzers[name]());
		}
	}
	
	private IEnumerator InitTransitionScene() {
		isTransitioning = true;
		yield break;
	}
	
	private IEnumerator InitStartScene() {
		isTransitioning = false;
		yield break;
	}
	
	private IEnumerator InitQuestScene() {
		isTransitioning = false;
		yield break;
	}
	
	private IEnumerator InitPuzzleScene() {
		isTransitioning = false;
		yield break;
	}
}
