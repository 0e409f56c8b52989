/*
 * Places, animates and voices the 3D hero model. It instantiates hero prefabs into per-hero
 * animator and camera-bone arrays, then each frame watches the selected hero's base-layer state
 * and snaps the model to a stored pose (position, rotation, scale and render layer) whenever that
 * state changes. Skill and win states share one pose at the skill drop point and drive the skill
 * camera from a tagged bone, while idle uses the pose captured in Awake. Victory and level-up
 * sequences borrow a hero through activeAnimator, which suspends the normal per-frame tracking
 * until that animator reaches the Limbo state. Face reactions go through trigger methods that a
 * defeat blocks and a revive unblocks.
 */
using UnityEngine;

public class CharacterMeshController : MonoBehaviour {

	public Transform dropPointFacialAnimation;
	public Transform dropPointSkillAnimation;
	public Transform dropPointEntryAnimation;

	public Camera skillCamera;
	
	//animator states
	private int hashStateFaceIdle = Animator.StringToHash("Face.Idle");
	private int hashStateBodyCute1 = Animator.StringToHash("Body.Cute1");
	private int hashStateBodyCute2 = Animator.StringToHash("Body.Cute2");
    private int hashStateBodyPower1 = Animator.StringToHash("Body.Power1");
    private int hashStateBodyPower2 = Animator.StringToHash("Body.Power2");
    private int hashStateBodySuper = Animator.StringToHash("Body.Super");
    private int hashStateWinEntry = Animator.StringToHash("OnWin.Entry");
    private int hashStateWinLoop = Animator.StringToHash("OnWin.WaitForInput");
    private int hashStateWinExit = Animator.StringToHash("OnWin.Exit");
    private int hashStateLoseExit = Animator.StringToHash("OnLose.Exit");
    private int hashStateEntryRun = Animator.StringToHash("Entry.Run");
	public int triggerStartRun = Animator.StringToHash("StartRun");
	public int hashStateEntryEndOfRun = Animator.StringToHash("Entry.EndOfRun");

	Transform cameraBone;
	
	/// <summary>
	/// Remembers that the victory loop sound has already been started, so it starts once per stay
	/// in the wait-for-input state rather than on every frame.
	/// </summary>
	bool m_isInWaitForInputState = false;
	/// <summary>
	/// Set by StartDefeatAnimation and cleared by StartReviveAnimation; while it is set, the
	/// breaker, happy and hit reactions do nothing.
	/// </summary>
	bool blockFaceAnimation = false;
	
	//mesh state
	public Hero defaultModelToLoad = Hero.Hiro;
	Hero selectedHero;
	/// <summary>
	/// Indexed by the integer value of Hero, so the order of entries must match that enum;
	/// LoadHeroAnimator instantiates the entry for the requested hero.
	/// </summary>
	private string[] prefabPath = new string[] {
		string.Empty, 
		"Models/HiroBaymaxComplete",
		string.Empty,
		"Models/FredComplete",
		"Models/GogoComplete",
		string.Empty,
		"Models/BaymaxV1"
	};
	
	FollowBone followBone;
	
	Animator characterAnimator;
	/// <summary>
	/// Non-null only while a victory or level-up sequence is playing; Update then watches this
	/// animator instead of characterAnimator.
	/// </summary>
	Animator activeAnimator;
	Transform activeCameraBone;
	/// <summary>
	/// Per-hero caches filled on demand by LoadHeroAnimator and indexed by the Hero value, sized to
	/// match the seven prefabPath entries.
	/// </summary>
	Animator[] heroAnimators = new Animator[7];
	Transform[] heroCameraBones = new Transform[7];

	/// <summary>
	/// A saved pose plus render layer that SetMeshToState reapplies. Every caller captures position
	/// and rotation in world space, and they are applied in world space too; only scale is local.
	/// </summary>
	struct MeshState {
		Vector3 localPosition;
		Vector3 localScale;
		Quaternion localRotation;
		
		int layer;
		public MeshState(Vector3 position, Vector3 scale, Quaternion rotation, int renderLayer) {
			localPosition = position;
			localScale = scale;
			localRotation = rotation;
			layer = renderLayer;
		}
		
		public void SetMeshToState(Transform target, bool switchLayer = true) {
			target.localScale = this.localScale;
			target.position = this.localPosition;
			target.rotation = this.localRotation;
			
			if (switchLayer) {
				// The true argument includes inactive children, so parts that are switched off are
				// already on the right layer when they are shown later.
				Transform[] transforms = target.GetComponentsInChildren<Transform>(true);
				foreach (Transform child in transforms) {
					if (child) {
						child.gameObject.layer = layer;
					}
				}
			}
		}
	}
	
	MeshState skillMeshState;
	
	//For storing the various mesh states
	System.Collections.Generic.Dictionary<int, MeshState> meshStateDict = new System.Collections.Generic.Dictionary<int, MeshState>();
	
	/// <summary>
	/// Base-layer state hashes from this frame and the previous one; a difference marks a state
	/// change, which is the only moment the stored pose is applied.
	/// </summary>
	int currentState;
	int previousState;
	
	void Awake() {
		// Hiro and Fred are preloaded hidden because the victory and level-up sequences always use
		// those two animators.
		LoadHeroAnimator(Hero.Hiro, false);
		LoadHeroAnimator(Hero.Fred, false);

		
		uint heroToLoad = (uint)defaultModelToLoad;
		if (GameUtility.GetGamePlayer() !=null && GameUtility.GetGamePlayer().tutorialStep != 0)
		{
			// Once the tutorial has moved past step zero, the quest's current hero ID replaces the
			// inspector default.
			heroToLoad = (uint)QuestStatus.m_currenthID.GetValue();
		}
		
		selectedHero = (Hero)heroToLoad;
		// If the selected hero is one of the preloaded ones, the cached instance is only
		// reactivated, not instantiated again.
		LoadHeroAnimator(selectedHero, true);
		characterAnimator = heroAnimators[(int)heroToLoad];
		cameraBone = heroCameraBones[(int)heroToLoad];
		
		// Setup initial idle state for mesh state dictionary
		meshStateDict[hashStateFaceIdle] = new MeshState(characterAnimator.transform.position, characterAnimator.transform.localScale, characterAnimator.transform.rotation, LayerMask.NameToLayer("RenderTextureCamera"));
		
		//Setup skill state for mesh state dictionary
		skillMeshState = new MeshState(dropPointSkillAnimation.transform.position, dropPointSkillAnimation.transform.localScale, dropPointSkillAnimation.transform.rotation, LayerMask.NameToLayer("3DChar"));
		// The hero must be loaded before this point, since the idle pose is read from the
		// instantiated model's transform. All skill and win states share the skill drop-point pose
		// on layer 3DChar, while idle uses layer RenderTextureCamera.
		meshStateDict[hashStateBodyCute1] = skillMeshState;
		meshStateDict[hashStateBodyCute2] = skillMeshState;
		meshStateDict[hashStateBodyPower1] = skillMeshState;
        meshStateDict[hashStateBodyPower2] = skillMeshState;
        meshStateDict[hashStateBodySuper] = skillMeshState;        
        meshStateDict[hashStateWinEntry] = skillMeshState;
        meshStateDict[hashStateWinExit] = skillMeshState;
        meshStateDict[hashStateWinLoop] = skillMeshState;
        
        //saving follow bone component, if any, in skillCamera
        if (skillCamera && skillCamera.GetComponent<FollowBone>()) {
        	followBone = skillCamera.GetComponent<FollowBone>();
        }

	}
	
	void Start () {
	}
	
	/// <summary>
	/// Seconds until the next idle breaker: the first fires after 10 seconds of idle, later ones
	/// after a random 5 to 10 seconds, and the countdown pauses in any other state.
	/// </summary>
	private float timeToBreaker = 10.0f;

	void Update () {
		if (activeAnimator != null) {

			AnimatorStateInfo animState = activeAnimator.GetCurrentAnimatorStateInfo(0);
            // The looping victory sound starts on the first frame in WaitForInput; Stop is then
            // called on every frame spent in any other state.
            if(m_isInWaitForInputState == false && animState.nameHash == hashStateWinLoop)
            {
                EvbeDor.Service.Get<SoundService>().Play("SFX_Victory_Loop", SoundOpt.Loop);
                m_isInWaitForInputState = true;
            }
            else if(animState.nameHash != hashStateWinLoop)
            {
                EvbeDor.Service.Get<SoundService>().Stop("SFX_Victory_Loop");
                m_isInWaitForInputState = false;
            }

            // Limbo ends the borrowed sequence: the camera stops following, the animator returns
            // to face idle, and clearing activeAnimator hands Update back to the selected hero.
            if (animState.nameHash == Animator.StringToHash("Base.Limbo")) {
				followBone.SetTargetBone(null);
				activeAnimator.Play(hashStateFaceIdle);
				
				//If active animator is the existing character
				if (activeAnimator == characterAnimator) {
					// It stays visible and goes back to the idle pose, because this model is the
					// one shown outside the sequence.
					meshStateDict[hashStateFaceIdle].SetMeshToState(activeAnimator.transform);
				}
				else {
					//Else if active animator is a different character, turn off non-active hero animator
					activeAnimator.gameObject.SetActive(false);
				}
				
				// Reset to default
				activeAnimator = null;
			}

		} else {
		
			if (characterAnimator != null) {
				previousState = currentState;
				AnimatorStateInfo animState = characterAnimator.GetCurrentAnimatorStateInfo(0);
				currentState = animState.nameHash;
				
				//Set the mesh to the appropriate current state that the animator state is moving into
				if (previousState != currentState) {
					// States without a stored pose, such as face reactions, leave the model where
					// it is.
					if (meshStateDict.ContainsKey(currentState))
						meshStateDict[currentState].SetMeshToState(characterAnimator.transform);
				}
				
				//If the state is for skill animations, setup camera to copy the positon of the camera bone
				if (currentState == hashStateBodyCute1 || currentState == hashStateBodyCute2 || currentState == hashStateBodyPower1 || currentState == hashStateBodyPower2 || currentState == hashStateBodySuper || currentState == hashStateWinEntry || currentState == hashStateWinExit || currentState == hashStateWinLoop) {
					// Copied every frame so the camera keeps tracking the bone while the animation
					// moves it.
					skillCamera.transform.position = cameraBone.position;
					skillCamera.transform.rotation = cameraBone.rotation * Quaternion.Euler(0,-90,0);
					// angle offset assumed on all hero animations during skill
				}
				
				//restore back to idle after skill animation end
				if (currentState == hashStateBodyCute1 || currentState == hashStateBodyCute2 || currentState == hashStateBodyPower1 || currentState == hashStateBodyPower2 || currentState == hashStateBodySuper || currentState == hashStateWinExit || currentState == hashStateLoseExit || currentState == hashStateWinLoop || currentState == hashStateEntryEndOfRun) {
					// Seconds left in the current pass. Example: length 2 s at normalizedTime 0.99
					// gives 0.02 s, below a 0.033 s frame, so the idle pose is restored on this
					// last frame. A non-looping state past its end (negative time) also qualifies,
					// but a looping state that has wrapped past 1.0 does not.
					float timeLeft = animState.length * (1 - animState.normalizedTime);
					if (timeLeft < Time.deltaTime && (timeLeft >= 0.0f || !animState.loop)) {
						meshStateDict[hashStateFaceIdle].SetMeshToState(characterAnimator.transform);
					}
				}
				
				//if idle, load random face animation
				if (currentState == hashStateFaceIdle) {
					timeToBreaker -= Time.deltaTime;
					if (timeToBreaker < 0.0f) {

						timeToBreaker = Random.Range(5.0f, 10.0f);
						// The timer resets even when TriggerIdle2 is blocked by its guards.
						TriggerIdle2();
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Returns the first transform tagged SkillCamera in a depth-first walk that starts at target
	/// itself, or null if there is none; inactive children are not searched.
	/// </summary>
	public Transform GetCameraBone(GameObject target) {
		Transform targetCameraBone = null;
		Transform[] transforms = target.GetComponentsInChildren<Transform>();
		foreach (Transform child in transforms) {
			if (child.CompareTag("SkillCamera")) {
				targetCameraBone = child;
				break;
			}
		}
		return targetCameraBone;
	}
	
	/// <summary>
	/// Scales the selected model to the entry drop point and stands it at worldPosition facing
	/// lookAtPosition, turned 180 degrees when useCameraBone is set. It then shifts the model by
	/// the drop point's local position along its own axes. The resulting pose is stored for
	/// Entry.Run, so this must run before StartAnimation(StartRun), whose dictionary lookup would
	/// otherwise throw.
	/// </summary>
	public Transform SetupCharacterForEntryAnimation(Vector3 worldPosition, Vector3 lookAtPosition, bool useCameraBone) {
		
		characterAnimator.transform.localScale = dropPointEntryAnimation.localScale;
		characterAnimator.transform.position = worldPosition;
		characterAnimator.transform.LookAt(lookAtPosition);
		if (useCameraBone)
			characterAnimator.transform.rotation = characterAnimator.transform.rotation * Quaternion.Euler(0,180,0);
		characterAnimator.transform.Translate(dropPointEntryAnimation.localPosition);
		
		// Refreshes cameraBone from the current hierarchy and returns it to the caller.
		cameraBone = GetCameraBone(characterAnimator.gameObject);
		
		meshStateDict[hashStateEntryRun] = new MeshState(characterAnimator.transform.position, characterAnimator.transform.localScale, characterAnimator.transform.rotation, LayerMask.NameToLayer("3DChar"));

		playHeroBeginningSound();
		return cameraBone;
	}
	
	/// <summary>
	/// Returns 0 when no animator is loaded.
	/// </summary>
	public int GetAnimatorStateNameHash() {
		int hash = 0;
		if (characterAnimator) {
			hash = characterAnimator.GetCurrentAnimatorStateInfo(0).nameHash;
		}
		return hash;
	}
	
	public void SetTrigger(int trigger) {
		if (characterAnimator) {
			characterAnimator.SetTrigger(trigger);
		}
	}
	
	public void TriggerIdle2() {
		// These reactions are skipped while the selected hero's own animator is borrowed by a
		// victory or level-up sequence, and while a defeat blocks them.
		if (characterAnimator == activeAnimator)
			return;
		
		if (blockFaceAnimation)
			return;

		if (characterAnimator != null) {
			characterAnimator.SetTrigger("Breaker");
		}
	}
	
	public void TriggerHappyBig() {
		if (characterAnimator == activeAnimator)
			return;
		
		if (blockFaceAnimation)
			return;

		if (characterAnimator != null) {
			characterAnimator.SetTrigger("HappyBig");
		}
	}
	
	public void TriggerHappySmall() {
		if (characterAnimator == activeAnimator)
			return;
		
		if (blockFaceAnimation)
			return;

		if (characterAnimator != null) {
			characterAnimator.SetTrigger("HappySmall");
		}
	}
	
	public void TriggerHit() {
		if (characterAnimator == activeAnimator)
			return;
		
		if (blockFaceAnimation)
			return;
		
		if (characterAnimator != null) {
			// Plays the hit state directly rather than through a trigger, so it replaces the
			// current face state at once.
			characterAnimator.Play(Animator.StringToHash("Face.on_hit"));
		}
	}
	
	/// <summary>
	/// The win and lose triggers ignore the reaction guards.
	/// </summary>
	public void TriggerLose() {
		if (characterAnimator != null) {
			characterAnimator.SetTrigger("Lose");
		}
	}
	
	public void TriggerWin() {
		if (characterAnimator != null) {
			characterAnimator.SetTrigger("Win");	
		}
	}
	
	/// <summary>
	/// Reads the animator directly. The two checks below instead use currentState, which Update
	/// refreshes only while no borrowed animator is active.
	/// </summary>
	public bool IsIdle() {
		AnimatorStateInfo animState = characterAnimator.GetCurrentAnimatorStateInfo(0);
		return (animState.nameHash == hashStateFaceIdle);
	}
	
	public bool IsSkillAnimationPlaying() {
		return (currentState == hashStateBodyCute1 || 
                currentState == hashStateBodyCute2 || 
                currentState == hashStateBodyPower1 || 
                currentState == hashStateBodyPower2 || 
                currentState == hashStateBodySuper);
	}

	public bool IsWinAnimationPlaying()
	{
        return (currentState == hashStateWinEntry || 
                currentState == hashStateWinExit || 
                currentState == hashStateWinLoop);
    }
    
    /// <summary>
    /// Skill and run types snap the model to their stored pose, jump straight to the state and fire
    /// its particles, while OnWin and Continue only set triggers and leave the pose alone. The hero
    /// voice plays for every type, including unlisted ones.
    /// </summary>
    public void StartAnimation(CharacterAnimType animType) {
    	int stateHash = 0;
    	switch(animType) {
    		case CharacterAnimType.Cute1:
    			stateHash = hashStateBodyCute1;
    			break;
    		case CharacterAnimType.Cute2:
    			stateHash = hashStateBodyCute2;
    			break;
    		case CharacterAnimType.Power1:
    			stateHash = hashStateBodyPower1;
    			break;
    		case CharacterAnimType.Power2:
    			stateHash = hashStateBodyPower2;
    			break;
    		case CharacterAnimType.Super:
    			stateHash = hashStateBodySuper;
    			break;
    		case CharacterAnimType.OnWin:
    			characterAnimator.SetTrigger("OnWin");
    			break;
    		case CharacterAnimType.Continue:
    			characterAnimator.SetTrigger("Continue");
    			break;
    		case CharacterAnimType.StartRun:
    			stateHash = hashStateEntryRun;
    			break;
    		default:
    			break;
    	}
    	
    	if (stateHash != 0) {
    		// The pose is applied before Play so the first animated frame already starts from it;
    		// StartRun depends on the entry pose stored by SetupCharacterForEntryAnimation.
    		meshStateDict[stateHash].SetMeshToState(characterAnimator.transform);
    		characterAnimator.Play(stateHash);
    		
    		AnimatorTriggeredParticles activateParticles = characterAnimator.GetComponent<AnimatorTriggeredParticles>();
    		if (activateParticles) {
    			activateParticles.ForceTriggerEffectForAnimationState(stateHash);
    		}
    	}

		playHeroSound(animType);
    }
    
    /// <summary>
    /// Instantiates the hero's prefab only on the first request and caches its Animator and camera
    /// bone; later calls only change the active flag.
    /// </summary>
    void LoadHeroAnimator(Hero hero, bool onLoadSetActive = true) {
    	
    	if (heroAnimators[(int)hero] == null) {
    		GameObject heroObject = Instantiate(Resources.Load(prefabPath[(int)hero])) as GameObject;
			heroAnimators[(int)hero] = heroObject.GetComponent<Animator>();
			heroCameraBones[(int)hero] = GetCameraBone(heroObject);
    	}

		heroAnimators[(int)hero].gameObject.SetActive(onLoadSetActive);
    }
    
    //For Post game victory animations
    public void StartVictoryAnimationDelayed() {
    	// The sequence is deferred to the end of the frame through a coroutine.
    	StartCoroutine(VictoryAnimationCoroutine());
    }

	private System.Collections.IEnumerator VictoryAnimationCoroutine() {
		yield return new WaitForEndOfFrame();

		// Ensure animator exist, and get the Hiro animator
		if (heroAnimators[(int)Hero.Hiro] == null) {
			LoadHeroAnimator(Hero.Hiro);
		}
		// The victory sequence always borrows Hiro's animator, loading it first if it is missing.
		activeAnimator = heroAnimators[(int)Hero.Hiro];

		// Switch all objects in animator to layer 3DChar for victory animation
		Transform[] transforms = activeAnimator.GetComponentsInChildren<Transform>(true);
		foreach (Transform child in transforms) {
			if (child) {
				child.gameObject.layer = LayerMask.NameToLayer("3DChar");
			}
		}
		
		// Activate animator & character model
		activeAnimator.gameObject.SetActive(true);
		
		yield return new WaitForEndOfFrame();

		activeCameraBone = heroCameraBones[(int)Hero.Hiro];
		
		followBone.SetTargetBone(activeCameraBone);

		// Layers were already switched above, so the pose is applied without walking the hierarchy
		// again.
		skillMeshState.SetMeshToState(activeAnimator.transform, false);

		activeAnimator.Play(Animator.StringToHash("OnWin.Zero"));

		EvbeDor.Service.Get<SoundService>().Play("SFX_Victory_FlyIn", SoundOpt.None);
	}

	/// <summary>
	/// Immediate variant: applies the skill pose with the layer switch and starts at OnWin.Entry
	/// instead of OnWin.Zero.
	/// </summary>
	public void StartVictoryAnimation()
	{
		// Ensure animator exist, and get the Hiro animator
		if (heroAnimators[(int)Hero.Hiro] == null) {
			LoadHeroAnimator(Hero.Hiro);
		}
		activeAnimator = heroAnimators[(int)Hero.Hiro];
			
		// Activate animator & character model
		activeAnimator.gameObject.SetActive(true);
	
		activeCameraBone = heroCameraBones[(int)Hero.Hiro];
	
		followBone.SetTargetBone(activeCameraBone);
	
		skillMeshState.SetMeshToState(activeAnimator.transform);
	
		activeAnimator.Play(Animator.StringToHash("OnWin.Entry"));

        EvbeDor.Service.Get<SoundService>().Play("SFX_Victory_FlyIn", SoundOpt.None);
	}

	// This function must be called after the victory animation. Otherwise, there might be a chance that the victory animation plays
	// at the same time as the fly out animiation
	public void EndVictoryAnimation()
	{
		// Get the Hiro animator
		if (heroAnimators[(int)Hero.Hiro] == null) {
			// Unlike the start methods, this does not activate the model; it sends Continue to
			// Hiro's animator and plays the fly-out sound.
			LoadHeroAnimator(Hero.Hiro);
		}
		activeAnimator = heroAnimators[(int)Hero.Hiro];
		activeCameraBone = heroCameraBones[(int)Hero.Hiro];
		
		followBone.SetTargetBone(activeCameraBone);
		
		skillMeshState.SetMeshToState(activeAnimator.transform);
		
		activeAnimator.SetTrigger("Continue");

        EvbeDor.Service.Get<SoundService>().Play("SFX_Victory_FlyOut", SoundOpt.None);
	}

	public void StartLevelUpAnimation() {
		// Ensure animator exist, and get the Fred animator
		if (heroAnimators[(int)Hero.Fred] == null) {
			LoadHeroAnimator(Hero.Fred);
		}
		activeAnimator = heroAnimators[(int)Hero.Fred];
		
		// Activate animator & character model
		activeAnimator.gameObject.SetActive(true);
		
		activeCameraBone = heroCameraBones[(int)Hero.Fred];
		
		followBone.SetTargetBone(activeCameraBone);
		
		skillMeshState.SetMeshToState(activeAnimator.transform);
		
		activeAnimator.Play(Animator.StringToHash("OnWin.LevelUpEnter"));
		
		activeAnimator.GetComponent<AnimatorTriggeredParticles>().SetDirty();
	}

	public void StartDefeatAnimation() {
		// Blocks face reactions until StartReviveAnimation clears the flag; the camera follows the
		// selected hero's bone.
		blockFaceAnimation = true;
		followBone.SetTargetBone(cameraBone);
		
		skillMeshState.SetMeshToState(characterAnimator.transform);
		characterAnimator.Play(Animator.StringToHash("OnLose.Entry"));

		playHeroSound(CharacterAnimType.OnLose);
	}
	
	public void StartReviveAnimation() {
		blockFaceAnimation = false;
		followBone.SetTargetBone(cameraBone);
		skillMeshState.SetMeshToState(characterAnimator.transform);
		characterAnimator.SetTrigger("Revived");
		
		playHeroSound(CharacterAnimType.Continue);
	}
	
	/// <summary>
	/// True while a victory or level-up sequence is in control, until Update sees that animator
	/// reach Limbo.
	/// </summary>
	public bool IsNonSelectedHeroAnimPlaying() {
		return activeAnimator != null;
	}

	public bool IsOnWinLoop() {
		if (activeAnimator) {
			return (activeAnimator.GetCurrentAnimatorStateInfo(0).nameHash == hashStateWinLoop);
		}
		else {
			return false;
		}
	}
	
	/// <summary>
	/// Builds the voice key from the selected hero and the integer value of the animation type; for
	/// example, Fred with a type worth 3 gives SFX_FRED_ANIM_3. In languages other than English,
	/// SFX_FRED_ANIM_NV_3 is used instead when the sound service has it. Heroes whose name is empty
	/// play nothing.
	/// </summary>
	private void playHeroSound(CharacterAnimType animType) {
		string char_name = string.Empty;
		switch (selectedHero){
			case Hero.Hiro:
				char_name = "HIRO";
				break;
			case Hero.HoneyLemon:
				char_name = "";
				break;
			case Hero.Fred:
				char_name = "FRED";
				break;
			case Hero.GoGoTamago:
				char_name = "TAMAGO";
				break;
			case Hero.WasabiNoGinger:
				char_name = "";
				break;
			case Hero.Baymax:
				char_name = "VINYLBAYMAX";
				break;
			default:
				break;
		}
		
		if (char_name == string.Empty)
			return;
		
		string soundKey = string.Format("SFX_{0}_ANIM_{1}", char_name, (int)animType);
		if (Text.GetCurrentLanguage() != TextLanguage.ENGLISH) {
			string soundKeyNV = string.Format("SFX_{0}_ANIM_NV_{1}", char_name, (int)animType);
			if (EvbeDor.Service.Get<SoundService>().ExistSound(soundKeyNV)) {
				soundKey = soundKeyNV;
			}
		}
		
		EvbeDor.Service.Get<SoundService>().Play(soundKey, SoundOpt.None);
	}

	private void playHeroBeginningSound() {
		string char_name = string.Empty;
		switch (selectedHero){
			case Hero.Hiro:
				char_name = "HIRO";
				break;
			case Hero.HoneyLemon:
				char_name = "";
				break;
			case Hero.Fred:
				char_name = "FRED";
				break;
			case Hero.GoGoTamago:
				char_name = "TAMAGO";
				break;
			case Hero.WasabiNoGinger:
				char_name = "";
				break;
			case Hero.Baymax:
				char_name = "VINYLBAYMAX";
				break;
			default:
				break;
		}
		
		if (char_name == string.Empty)
			return;
		
		// The same lookup as playHeroSound, with fixed BEGINNING and BEGINNING_NV suffixes.
		string soundKey = string.Format("SFX_{0}_{1}", char_name, "BEGINNING");
		if (Text.GetCurrentLanguage() != TextLanguage.ENGLISH) {
			string soundKeyNV = string.Format("SFX_{0}_{1}", char_name, "BEGINNING_NV");
			if (EvbeDor.Service.Get<SoundService>().ExistSound(soundKeyNV)) {
				soundKey = soundKeyNV;
			}
		}
		
		EvbeDor.Service.Get<SoundService>().Play(soundKey, SoundOpt.None);
	}

    public void ResetToIdle() {
    	if (characterAnimator) {
			characterAnimator.Play(hashStateFaceIdle);
		}
    }
    
     /// <summary>
     /// Same as StartAnimation(Super), minus the particle trigger.
     /// </summary>
     public void StartSuperAnimation() {

    	meshStateDict[hashStateBodySuper].SetMeshToState(characterAnimator.transform);
    	characterAnimator.Play(hashStateBodySuper);

		playHeroSound(CharacterAnimType.Super);
    }
    
    public void PreloadVictory() {
    	
    }
}
