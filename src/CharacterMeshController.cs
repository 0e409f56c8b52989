/*
 * Instantiates hero models from Resources once per hero and caches one Animator and one camera
 * bone for each. Every frame, Update reads layer 0 of the selected hero's animator. When the state
 * changes, it moves the model between a render-texture idle pose and a skill drop-point pose.
 * During skill and win states it keeps the skill camera on the model's camera bone, and it fires
 * random idle breakers. Victory and level-up run on a separate active animator (the Hiro or Fred
 * model), which takes over Update until that animator reaches Base.Limbo. Awake must run first,
 * because it picks the hero and builds the pose table every other method reads.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using EvbeDor;

public class CharacterMeshController : MonoBehaviour
{
    public Transform dropPointFacialAnimation;
    public Transform dropPointSkillAnimation;
    public Transform dropPointEntryAnimation;
    public Camera skillCamera;
    /// <summary>
    /// Used when there is no game player or tutorialStep is zero; its integer value indexes
    /// prefabPath, heroAnimators and heroCameraBones.
    /// </summary>
    public Hero defaultModelToLoad = Hero.Hiro;

    /// <summary>
    /// Name hashes of the selected hero's layer-0 state on the previous and current Update, so a
    /// pose is applied only on the frame the state changes.
    /// </summary>
    int currentState = 0;
    int previousState = 0;
    /// <summary>
    /// Seconds of Face.Idle left before the next Breaker trigger; after each trigger it is redrawn
    /// between 5 and 10.
    /// </summary>
    float timeToBreaker = 10f;

    Transform cameraBone;
    bool m_isInWaitForInputState;
    bool blockFaceAnimation = false;

    Hero selectedHero;

    /// <summary>
    /// Indexed by (int)Hero, so its order must follow that enumeration; its seven entries match the
    /// size of heroAnimators and heroCameraBones.
    /// </summary>
    string[] prefabPath = new string[]
    {
        string.Empty,
        "Models/HiroBaymaxComplete",
        "Models/HoneyLemon",
        "Models/FredComplete",
        "Models/GogoComplete",
        "Models/Wasabi",
        "Models/BaymaxV1"
    };

    FollowBone followBone;

    Animator characterAnimator;
    /// <summary>
    /// Filled lazily by LoadHeroAnimator; a null slot means that hero's prefab has not been
    /// instantiated yet.
    /// </summary>
    Animator[] heroAnimators = new Animator[7];

    /// <summary>
    /// The child tagged SkillCamera in each loaded model, or null when the model has none.
    /// </summary>
    Transform[] heroCameraBones = new Transform[7];

    Transform activeCameraBone;

    /// <summary>
    /// While non-null, another animation (victory or level-up) owns Update, and tracking of the
    /// selected hero's state pauses.
    /// </summary>
    Animator activeAnimator;

    /// <summary>
    /// Full "Layer.State" path hashes, compared against AnimatorStateInfo.nameHash.
    /// </summary>
    int hashStateFaceIdle = Animator.StringToHash("Face.Idle");
    int hashStateBodyCute1 = Animator.StringToHash("Body.Cute1");
    int hashStateBodyCute2 = Animator.StringToHash("Body.Cute2");
    int hashStateBodyPower1 = Animator.StringToHash("Body.Power1");
    int hashStateBodyPower2 = Animator.StringToHash("Body.Power2");
    int hashStateBodySuper = Animator.StringToHash("Body.Super");
    int hashStateWinEntry = Animator.StringToHash("OnWin.Entry");
    int hashStateWinLoop = Animator.StringToHash("OnWin.WaitForInput");
    int hashStateWinExit = Animator.StringToHash("OnWin.Exit");
    int hashStateLoseExit = Animator.StringToHash("OnLose.Exit");

    int hashStateEntryRun = Animator.StringToHash("Entry.Run");
    public int triggerStartRun = Animator.StringToHash("StartRun");
    public int hashStateEntryEndOfRun = Animator.StringToHash("Entry.EndOfRun");

    /// <summary>
    /// Maps a state hash to the pose the model takes when that state begins. Face.Idle uses the
    /// render-texture pose, skill and win states share the skill drop-point pose, and
    /// SetupCharacterForEntryAnimation adds Entry.Run.
    /// </summary>
    Dictionary<int, MeshState> meshStateDict = new Dictionary<int, MeshState>();

    CharacterMeshController.MeshState skillMeshState;

    /// <summary>
    /// A struct, so each dictionary entry and skillMeshState keep independent copies of the
    /// captured pose.
    /// </summary>
    struct MeshState
    {
        private Vector3 localPosition;
        private Vector3 localScale;
        private Quaternion localRotation;
        private int layer;

        public MeshState(Vector3 position, Vector3 scale, Quaternion rotation, int renderLayer)
        {
            localPosition = position;
            localScale = scale;
            localRotation = rotation;
            layer = renderLayer;
        }

        /// <summary>
        /// Position and rotation are applied in world space; only scale is local. Inactive children
        /// are included when layers are switched, and passing false keeps the current layers.
        /// </summary>
        public void SetMeshToState(Transform target, bool switchLayer = true)
        {
            target.localScale = localScale;
            target.position = localPosition;
            target.rotation = localRotation;

            if (switchLayer)
            {
                Transform[] childrens = target.GetComponentsInChildren<Transform>(true);
                foreach (Transform child in childrens)
                {
                    if (child)
                    {
                        child.gameObject.layer = layer;
                    }
                }
            }
        }
    }

    void Awake()
    {
        // Hiro and Fred are preloaded hidden so the victory and level-up methods find them ready.
        // If the selected hero is one of them, the later default-true call below shows it again.
        LoadHeroAnimator(Hero.Hiro, false);
        LoadHeroAnimator(Hero.Fred, false);

        uint index = (uint)defaultModelToLoad;
        // The player's battle hero is used only once tutorialStep is non-zero; otherwise
        // defaultModelToLoad stands.
        if((GameUtility.GetGamePlayer() != null) && (GameUtility.GetGamePlayer().tutorialStep != 0))
        {
			index = (uint)GameUtility.GetGamePlayer().battleData.heroID;
        }

        selectedHero = (Hero)index;

        LoadHeroAnimator((Hero)index);

        characterAnimator = heroAnimators[index];
        cameraBone = heroCameraBones[index];


        // The idle pose is captured from the model as instantiated, on the RenderTextureCamera
        // layer, so restoring idle puts it back exactly there.
        meshStateDict[hashStateFaceIdle] = new MeshState(characterAnimator.transform.position, 
                                                         characterAnimator.transform.localScale,
                                                         characterAnimator.transform.rotation,
                                                         LayerMask.NameToLayer("RenderTextureCamera"));

        // Copied from the skill drop point on the 3DChar layer and shared by all five skill states
        // and the three win states.
        skillMeshState = new MeshState(dropPointSkillAnimation.transform.position,
                                                dropPointSkillAnimation.transform.localScale,
                                                dropPointSkillAnimation.transform.rotation, 
                                                LayerMask.NameToLayer("3DChar"));

        // skill animation
        meshStateDict[hashStateBodyCute1] = skillMeshState;
        meshStateDict[hashStateBodyCute2] = skillMeshState;
        meshStateDict[hashStateBodyPower1] = skillMeshState;
        meshStateDict[hashStateBodyPower2] = skillMeshState;
        meshStateDict[hashStateBodySuper] = skillMeshState;

        // win animation
        meshStateDict[hashStateWinEntry] = skillMeshState;
        meshStateDict[hashStateWinExit] = skillMeshState;
        meshStateDict[hashStateWinLoop] = skillMeshState;

        // followBone stays null when the skill camera lacks a FollowBone. The Limbo reset and the
        // victory, level-up, defeat and revive methods all call it, so it must be present.
        if (skillCamera && skillCamera.GetComponent<FollowBone>())
            followBone = skillCamera.GetComponent<FollowBone>();
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if(activeAnimator != null)
        {
            // This branch follows the active animator only; the selected hero's currentState is
            // left untouched until activeAnimator is cleared.
            AnimatorStateInfo info = activeAnimator.GetCurrentAnimatorStateInfo(0);
            // The flag starts the looping victory sound once when WaitForInput is reached. In
            // every other state Stop is called each frame and the flag is cleared, so a later
            // return to the loop starts the sound again.
            if (!m_isInWaitForInputState && info.nameHash == hashStateWinLoop)
            {
                Service.Get<SoundService>().Play("SFX_Victory_Loop", SoundOpt.Loop);
                m_isInWaitForInputState = true;
            }
            else if (info.nameHash != hashStateWinLoop)
            {
                Service.Get<SoundService>().Stop("SFX_Victory_Loop");
                m_isInWaitForInputState = false;
            }

            // Limbo marks the end of a borrowed animation. The camera stops following, the
            // animator returns to Face.Idle, and then either the selected hero's model gets its
            // idle pose back or a borrowed model is hidden. Clearing activeAnimator hands the next
            // frame back to the branch below.
            if (info.nameHash == Animator.StringToHash("Base.Limbo"))
            {
                followBone.SetTargetBone(null);

                activeAnimator.Play(hashStateFaceIdle);
                if(activeAnimator == characterAnimator)
                {
                    MeshState state = meshStateDict[hashStateFaceIdle];
                    state.SetMeshToState(activeAnimator.transform);
                }
                else
                {
                    activeAnimator.gameObject.SetActive(false);
                }
                activeAnimator = null;
            }
        }
        else if(characterAnimator != null)
        {
            previousState = currentState;
            AnimatorStateInfo info = characterAnimator.GetCurrentAnimatorStateInfo(0);
            currentState = info.nameHash;

            // Comparing against the previous frame means a pose snaps only on entry to a state,
            // not on every frame of it.
            if (previousState != currentState)
            {
                if (meshStateDict.ContainsKey(currentState))
                {
                    MeshState state = meshStateDict[currentState];
                    state.SetMeshToState(characterAnimator.transform);
                }
            }
				
            if (currentState == hashStateBodyCute1 ||
                currentState == hashStateBodyCute2 ||
                currentState == hashStateBodyPower1 ||
                currentState == hashStateBodyPower2 ||
                currentState == hashStateBodySuper ||

                currentState == hashStateWinEntry ||
                currentState == hashStateWinExit ||
                currentState == hashStateWinLoop
                )
            {
                // The camera copies the camera bone every frame of skill and win states, turned
                // -90 degrees about Y.
                skillCamera.transform.position = cameraBone.position;
                skillCamera.transform.rotation = cameraBone.rotation * Quaternion.Euler(0f, -90f, 0f);
            }

            // Restore idle animation when action animation is about to finished
            if (currentState == hashStateBodyCute1 ||
                currentState == hashStateBodyCute2 ||
                currentState == hashStateBodyPower1 ||
                currentState == hashStateBodyPower2 ||
                currentState == hashStateBodySuper ||
                currentState == hashStateWinExit ||
                currentState == hashStateLoseExit ||
                currentState == hashStateWinLoop ||
                currentState == hashStateEntryEndOfRun)
            {
                // For example, with length 2 and normalizedTime 0.995, timeRemaining is 0.01,
                // which is below a 60 fps deltaTime of about 0.0167, so the idle pose is set on
                // the last frame. Once normalizedTime passes 1, the result goes negative and the
                // condition still holds, except in a looping state.
                float timeRemaining = info.length * (1f - info.normalizedTime);

                if (timeRemaining < Time.deltaTime && (timeRemaining >= 0f || !info.loop))
                {
                    meshStateDict[hashStateFaceIdle].SetMeshToState(characterAnimator.transform);
                }
            }

            // Random idle2
            if (currentState == hashStateFaceIdle)
            {
                // Counts down only while in Face.Idle and is not reset on leaving, so time left
                // over carries into the next idle.
                timeToBreaker -= Time.deltaTime;
                if (timeToBreaker < 0)
                {
                    timeToBreaker = Random.Range(5f, 10f);
                    TriggerIdle2();
                }
            }
        }
    }

    /// <summary>
    /// Returns the first SkillCamera-tagged transform among the target and its active descendants
    /// (inactive ones are skipped), or null.
    /// </summary>
    public Transform GetCameraBone(GameObject target)
    {
        Transform cameraBone = null;
        Transform[] children = target.GetComponentsInChildren<Transform>();
        foreach (Transform child in children)
        {
            if (child.CompareTag("SkillCamera"))
            {
                cameraBone = child;
                break;
            }
        }

        return cameraBone;
    }

    /// <summary>
    /// Setups the animation.
    /// </summary>
    /// <param name="useCameraBone">If set to <c>true</c> rotate to camera bone. Mainly used in battle. In boss battle, we don't rotate character</param>
    public Transform SetupCharacterForEntryAnimation(Vector3 worldPosition, Vector3 lookAtPosition, bool useCameraBone)
    {
        // The model is placed at worldPosition facing lookAtPosition, and flipped 180 degrees when
        // useCameraBone is set. Translate then applies the drop point's localPosition in the
        // model's own space, so the offset follows its facing.
        characterAnimator.transform.localScale = dropPointEntryAnimation.localScale;
        characterAnimator.transform.position = worldPosition;
        characterAnimator.transform.LookAt(lookAtPosition);

        if (useCameraBone)
            characterAnimator.transform.rotation = characterAnimator.transform.rotation * Quaternion.Euler(0, 180f, 0f);

        characterAnimator.transform.Translate(dropPointEntryAnimation.localPosition);

        // Refreshes the stored camera bone from the current model. The resulting pose is saved for
        // Entry.Run, and StartAnimation(StartRun) requires it.
        cameraBone = GetCameraBone(characterAnimator.gameObject);

        meshStateDict[hashStateEntryRun] = new MeshState (characterAnimator.transform.position, 
                                                          characterAnimator.transform.localScale,
                                                          characterAnimator.transform.rotation,
                                                          LayerMask.NameToLayer("3DChar"));

        playHeroBeginningSound();

        return cameraBone;
    }

    public int GetAnimatorStateNameHash()
    {
        // Returns 0 when there is no animator.
        int stateName = 0;

        if (characterAnimator)
        {
            stateName = characterAnimator.GetCurrentAnimatorStateInfo(0).nameHash;
        }

        return stateName;
    }

    public void SetTrigger(int trigger)
    {
        if (characterAnimator)
        {
            characterAnimator.SetTrigger(trigger);
        }
    }

    public void TriggerIdle2()
    {
        // Face triggers are ignored while the selected hero's own animator is the active one (for
        // example a Hiro victory). They are also ignored between StartDefeatAnimation and
        // StartReviveAnimation.
        if (characterAnimator == activeAnimator)
            return;

        if (blockFaceAnimation)
            return;

        if (characterAnimator != null)
        {
            characterAnimator.SetTrigger("Breaker");
        }
    }

    public void TriggerHappyBig()
    {
        if (characterAnimator == activeAnimator)
            return;

        if (blockFaceAnimation)
            return;

        if (characterAnimator != null)
        {
            characterAnimator.SetTrigger("HappyBig");
        }
    }

    public void TriggerHappySmall()
    {
        if (characterAnimator == activeAnimator)
            return;

        if (blockFaceAnimation)
            return;

        if (characterAnimator != null)
        {
            characterAnimator.SetTrigger("HappySmall");
        }
    }

    public void TriggerHit()
    {
        if (characterAnimator == activeAnimator)
            return;

        if (blockFaceAnimation)
            return;

        if (characterAnimator != null)
        {
            // Plays the state directly instead of setting a trigger, so it interrupts the current
            // face state at once.
            characterAnimator.Play(Animator.StringToHash("Face.on_hit"));
        }
    }

    /// <summary>
    /// Unlike the face triggers, Lose and Win ignore blockFaceAnimation and the active animator.
    /// </summary>
    public void TriggerLose()
    {
        if (characterAnimator != null)
        {
            characterAnimator.SetTrigger("Lose");
        }
    }

    public void TriggerWin()
    {
        if (characterAnimator != null)
        {
            characterAnimator.SetTrigger("Win");
        }
    }




    public bool IsIdle()
    {
        // Reads the animator live instead of the cached currentState.
        return characterAnimator.GetCurrentAnimatorStateInfo(0).nameHash == hashStateFaceIdle;
    }

    public bool IsSkillAnimationPlaying()
    {
        // Uses currentState as cached by Update, which stays frozen while activeAnimator is set.
        return currentState == hashStateBodyCute1 ||
                currentState == hashStateBodyCute2 ||
                currentState == hashStateBodyPower1 ||
                currentState == hashStateBodyPower2 ||
                currentState == hashStateBodySuper;
    }

    public bool IsWinAnimationPlaying()
    {
        return currentState == hashStateWinEntry ||
        currentState == hashStateWinExit ||
        currentState == hashStateWinLoop;
    }

    public void StartRandomHeroAnimation()
    {
        // Random.Range with int arguments excludes the maximum, so the +1 makes Cute2 selectable:
        // the result is any enum value from Cute1 through Cute2.
        CharacterAnimType animType = (CharacterAnimType)UnityEngine.Random.Range((int)CharacterAnimType.Cute1, (int)CharacterAnimType.Cute2 + 1);
        StartAnimation(animType);
    }

    public void StartAnimation(CharacterAnimType animType)
    {
        // Zero means no state to play directly. OnWin and Continue act through triggers, and any
        // unlisted type only plays a sound.
        int hashedState = 0;

        switch (animType)
        {
            case CharacterAnimType.Cute1:
                hashedState = hashStateBodyCute1;
                break;
            case CharacterAnimType.Cute2:
                hashedState = hashStateBodyCute2;
                break;
            case CharacterAnimType.Power1:
                hashedState = hashStateBodyPower1;
                break;
            case CharacterAnimType.Power2:
                hashedState = hashStateBodyPower2;
                break;
            case CharacterAnimType.Super:
                hashedState = hashStateBodySuper;
                break;
            case CharacterAnimType.OnWin:
                characterAnimator.SetTrigger("OnWin");
                break;
            case CharacterAnimType.Continue:
                characterAnimator.SetTrigger("Continue");
                break;
            case CharacterAnimType.StartRun:
                hashedState = hashStateEntryRun;
                break;
        }

        if (hashedState != 0)
        {
            // The pose is set before Play so the first frame already renders at the drop point.
            // The dictionary lookup requires the key, so StartRun needs
            // SetupCharacterForEntryAnimation to have run first.
            meshStateDict[hashedState].SetMeshToState(characterAnimator.transform);
            characterAnimator.Play(hashedState);

            // Just in case, force trigger particle effect
            AnimatorTriggeredParticles particleTrigger = characterAnimator.GetComponent<AnimatorTriggeredParticles>();
            if (particleTrigger)
            {
                particleTrigger.ForceTriggerEffectForAnimationState(hashedState);
            }
        }

        // Runs for every type, including the trigger-only ones.
        playHeroSound(animType);
    }

    private void LoadHeroAnimator(Hero hero, bool onLoadSetActive = true)
    {
        if (heroAnimators[(int)hero] == null)
        {
            // Instantiates each hero once; later calls only set the cached model active or
            // inactive.
            GameObject prefab = Instantiate(Resources.Load(prefabPath[(int)hero])) as GameObject;
            heroAnimators[(int)hero] = prefab.GetComponent<Animator>();
            heroCameraBones[(int)hero] = GetCameraBone(prefab);
        }

        heroAnimators[(int)hero].gameObject.SetActive(onLoadSetActive);
    }

    public void StartVictoryAnimationDelayed()
    {
        StartCoroutine(VictoryAnimationCoroutine());
    }

    /// <summary>
    /// Waits for the end of the frame, sets the 3DChar layer and shows the Hiro model. After a
    /// second end-of-frame wait it binds the camera and places the model without switching layers,
    /// then starts from OnWin.Zero.
    /// </summary>
    IEnumerator VictoryAnimationCoroutine()
    {
        yield return new WaitForEndOfFrame();

        if (heroAnimators[(int)Hero.Hiro] == null)
        {
            LoadHeroAnimator(Hero.Hiro);
        }

        activeAnimator = heroAnimators[(int)Hero.Hiro];
        
        Transform[] childrens = activeAnimator.GetComponentsInChildren<Transform>(true);
        foreach (Transform child in childrens)
        {
            if (child)
            {
                child.gameObject.layer = LayerMask.NameToLayer("3DChar");
            }
        }

        activeAnimator.gameObject.SetActive(true);

        yield return new WaitForEndOfFrame();

        activeCameraBone = heroCameraBones[(int)Hero.Hiro];

        followBone.SetTargetBone(activeCameraBone);

        skillMeshState.SetMeshToState(activeAnimator.transform, false);

        activeAnimator.Play(Animator.StringToHash("OnWin.Zero"));
        Service.Get<SoundService>().Play("SFX_Victory_FlyIn", SoundOpt.None);
    }

    /// <summary>
    /// Same setup as the delayed version, but done immediately with a layer switch, and it starts
    /// at OnWin.Entry.
    /// </summary>
    public void StartVictoryAnimation()
    {
        if (heroAnimators[(int)Hero.Hiro] == null)
        {
            LoadHeroAnimator(Hero.Hiro);
        }
        
        activeAnimator = heroAnimators[(int)Hero.Hiro];
        activeAnimator.gameObject.SetActive(true);

        activeCameraBone = heroCameraBones[(int)Hero.Hiro];

        followBone.SetTargetBone(activeCameraBone);

        skillMeshState.SetMeshToState(activeAnimator.transform);

        activeAnimator.Play(Animator.StringToHash("OnWin.Entry"));
        Service.Get<SoundService>().Play("SFX_Victory_FlyIn", SoundOpt.None);
    }

    public void EndVictoryAnimation()
    {
        if (heroAnimators[(int)Hero.Hiro] == null)
        {
            LoadHeroAnimator(Hero.Hiro);
        }

        // Does not activate the model; Continue moves it out of the win loop, and Update later
        // catches Limbo and hides it.
        activeAnimator = heroAnimators[(int)Hero.Hiro];
        activeCameraBone = heroCameraBones[(int)Hero.Hiro];

        followBone.SetTargetBone(activeCameraBone);

        skillMeshState.SetMeshToState(activeAnimator.transform);
        activeAnimator.SetTrigger("Continue");
        Service.Get<SoundService>().Play("SFX_Victory_FlyOut", SoundOpt.None);
    }

    public void StartLevelUpAnimation()
    {
        if (heroAnimators[(int)Hero.Fred] == null)
        {
            LoadHeroAnimator(Hero.Fred);
        }

        // Fred is used regardless of the selected hero; the AnimatorTriggeredParticles component
        // is marked dirty, so the model must have one.
        activeAnimator = heroAnimators[(int)Hero.Fred];
        activeAnimator.gameObject.SetActive(true);

        activeCameraBone = heroCameraBones[(int)Hero.Fred];

        followBone.SetTargetBone(activeCameraBone);

        skillMeshState.SetMeshToState(activeAnimator.transform);

        activeAnimator.Play(Animator.StringToHash("OnWin.LevelUpEnter"));
        activeAnimator.GetComponent<AnimatorTriggeredParticles>().SetDirty();
    }

    public void StartDefeatAnimation()
    {
        // Blocks face triggers until StartReviveAnimation clears the flag; the camera follows the
        // selected hero's bone.
        blockFaceAnimation = true;

        followBone.SetTargetBone(cameraBone);

        skillMeshState.SetMeshToState(characterAnimator.transform);
        characterAnimator.Play(Animator.StringToHash("OnLose.Entry"));
        playHeroSound(CharacterAnimType.OnLose);
    }

    public void StartReviveAnimation()
    {
        blockFaceAnimation = false;

        followBone.SetTargetBone(cameraBone);

        skillMeshState.SetMeshToState(characterAnimator.transform);
        characterAnimator.SetTrigger("Revived");
        playHeroSound(CharacterAnimType.Continue);
    }

    public bool IsNonSelectedHeroAnimPlaying()
    {
        return activeAnimator != null;
    }

    public bool IsOnWinLoop()
    {
        if (activeAnimator)
            return activeAnimator.GetCurrentAnimatorStateInfo(0).nameHash == hashStateWinLoop;

        return false;
    }

    private void playHeroSound(CharacterAnimType animType)
    {
        // Builds "SFX_<code>_ANIM_<int value of animType>". For example, Fred with an animType of
        // value 3 gives SFX_FRED_ANIM_3. A hero not listed here plays nothing.
        string heroNameCode = string.Empty;

        switch(selectedHero)
        {
        case Hero.Hiro:
            heroNameCode = "HIRO"; break;
        case Hero.HoneyLemon:
            heroNameCode = "HONEY"; break;
        case Hero.Fred:
            heroNameCode = "FRED"; break;
        case Hero.GoGoTamago:
            heroNameCode = "TAMAGO"; break;
        case Hero.WasabiNoGinger:
            heroNameCode = "WASABI"; break;
        case Hero.Baymax:
            heroNameCode = "VINYLBAYMAX"; break;
        }

        if (heroNameCode == string.Empty)
            return;

        string soundName = string.Format("SFX_{0}_ANIM_{1}", heroNameCode, (int)animType);

        // Outside English, the _NV clip is used only when the sound service has it; otherwise the
        // clip above plays.
        if (Text.GetCurrentLanguage() == TextLanguage.ENGLISH){
        }else{
            string soundName_NV = string.Format("SFX_{0}_ANIM_NV_{1}", heroNameCode, (int)animType);
            
            if(Service.Get<SoundService>().ExistSound(soundName_NV))
                soundName = soundName_NV;
        }
        
        Service.Get<SoundService>().Play(soundName, SoundOpt.None);
        
    } 



    private void playHeroBeginningSound()
    {
        string heroNameCode = string.Empty;
        
        switch(selectedHero)
        {
        case Hero.Hiro:
            heroNameCode = "HIRO"; break;
        case Hero.HoneyLemon:
            heroNameCode = "HONEY"; break;
        case Hero.Fred:
            heroNameCode = "FRED"; break;
        case Hero.GoGoTamago:
            heroNameCode = "TAMAGO"; break;
        case Hero.WasabiNoGinger:
            heroNameCode = "WASABI"; break;
        case Hero.Baymax:
            heroNameCode = "VINYLBAYMAX"; break;
        }
        
        if (heroNameCode == string.Empty)
            return;
        
        // For example, Hiro gives SFX_HIRO_BEGINNING, or SFX_HIRO_BEGINNING_NV when the language
        // is not English and that clip exists.
        string soundName = string.Format("SFX_{0}_{1}", heroNameCode, "BEGINNING");

        if (Text.GetCurrentLanguage() == TextLanguage.ENGLISH){
        }else{
            string soundName_NV = string.Format("SFX_{0}_{1}", heroNameCode, "BEGINNING_NV");
            
            if(Service.Get<SoundService>().ExistSound(soundName_NV))
                soundName = soundName_NV;
        }
        
        Service.Get<SoundService>().Play(soundName, SoundOpt.None);

    }

    public void ResetToIdle()
    {
        if (characterAnimator)
        {
            // Only changes the state; Update restores the idle pose when it sees the new hash.
            characterAnimator.Play(hashStateFaceIdle);
        }
    }

    public void StartSuperAnimation()
    {
        // Unlike StartAnimation(Super), this does not force the particle trigger.
        meshStateDict[hashStateBodySuper].SetMeshToState(characterAnimator.transform);
        characterAnimator.Play(hashStateBodySuper);
        playHeroSound(CharacterAnimType.Super);
    }

    public void PreloadVictory()
    {
    }
}
