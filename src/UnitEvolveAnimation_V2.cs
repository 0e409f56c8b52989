/*
 * Runs the evolution cutscene. Init places one icon for each required evolution material, and the
 * icons are filled in one after another. The icons report back through static events on
 * UnitEvolveMatAnim. Once every icon has signalled ON_READY, the icons fly to their target one at
 * a time, outermost first, and the robot scales on each arrival. Panel events then drop the
 * evolved unit in and enable the collider. A click then either advances the tutorial or leaves for
 * the detail layer or the next-evolution layer. Handlers are wired only while the object is
 * enabled, and Init is a public entry point separate from OnEnable.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using EvbeDor;

using UnityExtensions;
public class UnitEvolveAnimation_V2 : MonoBehaviour
{
    #region SerializeMembers
    [SerializeField]
    private UnityEngine.Transform[]     m_slots;
    [SerializeField]
    private UnityEngine.GameObject   m_templateObj;
    [SerializeField]
    private UnityEngine.GameObject      m_landingFx;
    [SerializeField]
    private UnityEngine.Animation       m_animation;
    [SerializeField]
    private UnityEngine.Animation       m_panelAnimation;
    [SerializeField]
    private UnityEngine.Animation       m_speedlines;
    [SerializeField]
    private UnityEngine.BoxCollider     m_collider;
    [SerializeField]
    private UnityEngine.GameObject      m_evolvelayer;
    [SerializeField]
    private UnityEngine.GameObject      m_nextlayer;
    [SerializeField]
    private UnityEngine.GameObject      m_overallLayer;
    [SerializeField]
    private float                       m_timeinterval = 0.1f;
    [SerializeField]
    private float                       m_holdbeforemove = 0f;

    [SerializeField]
    private UnitEvolutionMaterialList   m_evomatList;
    #endregion

    #region PrivateMembers
    /// <summary>
    /// Holds one spawned icon per material, in slot index order. PlayMoveAnimation and
    /// DelayedLaunchSequence index it in step with the material list.
    /// </summary>
    private List<UnityEngine.GameObject>    m_animatedObj;
    /// <summary>
    /// Counts ON_READY signals. When the count reaches the material count, the fly-in begins.
    /// LaunchMoveAnimation resets it to zero.
    /// </summary>
    private int                             m_count = 0;
    private int                             m_index = 0;
    
    private EvbeDor.Task m_AnimationTask = null;

    /// <summary>
    /// Makes PlayEffects raise PLAY_EVOLVE_ANIMATION only once per enable, although every icon can
    /// raise ON_ANIMATION_END. OnEnable clears it.
    /// </summary>
    private bool    m_playEvolve = false;
    /// <summary>
    /// Set by the tutorial branch of OnClick so that branch runs only once. Later clicks take the
    /// normal exit path.
    /// </summary>
    private bool    m_ended = false;
    private bool    m_layerToggled = false;

    public static GalnovoAction    ON_ANIMATION_COMPLETED;
    /// <summary>
    /// Static, so any listener in the scene hears it. Raised by PlayEffects.
    /// </summary>
    public static GalnovoAction    PLAY_EVOLVE_ANIMATION;
    /// <summary>
    /// Raised by OnClick when the evolved unit has no further evolution.
    /// </summary>
    public static GalnovoAction    ON_BACK;
    #endregion

    #region MonoBehaviour    
    /// <summary>
    /// Subscribes to the icon and panel events, opens the animation popup for the next evolution
    /// with the material count, hides the bottom HUD and starts the space background loop. The
    /// landing effect is hidden so it shows only once PlayUnitDropIn turns it on.
    /// </summary>
    private void    OnEnable()
    {
        UnitEvolveMatAnim.ON_READY                  += AddFinishCounter;
        UnitEvolveMatAnim.ON_MOVE_END               += PlayRobotAnimation;
        UnitEvolveMatAnim.ON_ANIMATION_END          += PlayEffects;
        UnitEvolveAnimationPanel.ON_END             += ActivateCollider;
        UnitEvolveAnimationPanel.ON_UNIT_END        += PlayUnitDropIn;
        Service.Get<PopupService>().ShowEvoloveAnimation(UnitSoloDisplay.unitdata.getMetaUnit().NextEvolve, m_evomatList.EvolveMaterialList.Count);
        m_playEvolve = false;
        GameUtility.OpenHUD(false, HUDService.HUDType.Bottom);
        Service.Get<SoundService>().Play("SFX_Background_Space", SoundOpt.IsBGM, "", true);

        if (m_landingFx != null) {
            m_landingFx.SetActive(false);
        }
    }
    /// <summary>
    /// Unsubscribes the same handlers, so a disabled screen no longer reacts to icons or panels.
    /// Also restores the bottom HUD and disables the collider, so clicks are ignored until
    /// ActivateCollider runs again.
    /// </summary>
    private void    OnDisable()
    {
        UnitEvolveMatAnim.ON_READY                  -= AddFinishCounter;
        UnitEvolveMatAnim.ON_MOVE_END               -= PlayRobotAnimation;
        UnitEvolveMatAnim.ON_ANIMATION_END          -= PlayEffects;
        UnitEvolveAnimationPanel.ON_END             -= ActivateCollider;
        UnitEvolveAnimationPanel.ON_UNIT_END        -= PlayUnitDropIn;
        GameUtility.OpenHUD(true, HUDService.HUDType.Bottom);

        if (m_collider != null)
            m_collider.enabled = false;
    }

    private void ReadyToQuit(object[] data)
    {
        
    }

    /// <summary>
    /// Handles the panel's ON_UNIT_END by showing the landing effect and playing the drop-in
    /// sequence.
    /// </summary>
    private void PlayUnitDropIn(object[] data)
    {
        Service.Get<SoundService>().Play("SFX_CARD_LEVELUP_ANIM", SoundOpt.None, "", true);

        if (m_landingFx != null) {
            m_landingFx.SetActive(true);
        }

        this.StartTask(PlayEvolveDropIn());
    }

    /// <summary>
    /// Handles the panel's ON_END. NGUI delivers OnClick through the collider, so the screen cannot
    /// be clicked before this runs.
    /// </summary>
    private void    ActivateCollider(object[] data)
    {
        D.Warn("**********ACTIVATING COLLIDER**************");
        if (m_collider != null)
            m_collider.enabled = true;
    }

    /// <summary>
    /// ON_READY handler. Every icon raises the same static event, so the count means "all ready"
    /// only when it equals the material count; with 3 materials, the third signal starts
    /// PlayMoveAnimation.
    /// </summary>
    private void    AddFinishCounter(object[] data)
    {
        m_count++;
        if (m_count == m_evomatList.EvolveMaterialList.Count) {
            this.StartTask(PlayMoveAnimation());
        }
    }

    /// <summary>
    /// ON_ANIMATION_END handler. The event is raised only when it has listeners and this object is
    /// active in the hierarchy, and the flag is set either way.
    /// </summary>
    private void    PlayEffects(object[] data)
    {
        if (m_playEvolve == false) {
            if (PLAY_EVOLVE_ANIMATION != null && NGUITools.GetActive(gameObject)) {
                PLAY_EVOLVE_ANIMATION.InvokeEvent();
            }
            m_playEvolve = true;
        }
    }

    /// <summary>
    /// Waits for the evolve_dropin clip to finish before the landing sound. The title music starts
    /// only if it is not already playing, so it is not restarted.
    /// </summary>
    private IEnumerator PlayEvolveDropIn()
    {
        yield return m_animation.PlayAnimationToEnd("evolve_dropin", true, this);

        Service.Get<SoundService>().Play("SFX_Land_OnTheGround", SoundOpt.None, "", true);

        if (!Service.Get<SoundService>().isMusicPlaying("BGM_TITLE")) {
            Service.Get<SoundService>().Play("BGM_TITLE", SoundOpt.IsBGM | SoundOpt.Loop, "", true, 1f, 1f, 128, 0f, true); //play above space background music
        }
    }

    /// <summary>
    /// Reorders icons from the outside in by pairing the first and last remaining items: with 5
    /// icons the order is 0, 4, 1, 3, 2; with 4 it is 0, 3, 1, 2; with 1 it is just 0. Each move is
    /// launched only after the previous launch coroutine finishes, so the icons leave one by one.
    /// </summary>
    private IEnumerator PlayMoveAnimation()
    {
        
        var materialList = m_evomatList.EvolveMaterialList;
        var objectList = new List<UnityEngine.GameObject>();
        // This i == j check covers a single icon, where the while loop would not run.
        int i = 0, j = m_animatedObj.Count - 1;
        if (i == j) {
            objectList.Add(m_animatedObj[i]);
        }
        while (i < j) {
            objectList.Add(m_animatedObj[i]);
            objectList.Add(m_animatedObj[j]);
            i++;
            j--;
            // With an odd count, stepping inward lands on a middle element that the pairing would
            // otherwise skip.
            if (i == j) {
                objectList.Add(m_animatedObj[i]);
            }
        }
        // Runs once per material, relying on Init having created exactly one icon per material.
        for (i = 0; i < materialList.Count; i++) {
            yield return this.StartTask(LaunchMoveAnimation(objectList[i].GetComponent<UnitEvolveMatAnim>(), m_holdbeforemove)).UntilDone;
        }
    }

    /// <summary>
    /// Polls Time.time each frame until delay seconds have passed; with delay 0 the loop is skipped
    /// and the move starts at once. Resetting m_count lets a later round of ON_READY signals be
    /// counted from zero.
    /// </summary>
    private IEnumerator LaunchMoveAnimation(UnitEvolveMatAnim mat, float delay)
    {
        float startTime = Time.time;
        float timeElapsed = 0f;
        while (timeElapsed < delay) {
            timeElapsed = Time.time - startTime;
            yield return new WaitForEndOfFrame();
        }
        mat.ActivateMove();
        m_count = 0;
    }

    /// <summary>
    /// ON_MOVE_END handler: each arriving icon replays robot_scale on the main animation.
    /// </summary>
    private void PlayRobotAnimation(object[] data)
    {
        if (m_animation != null)
        {
            m_animation.TryPlayClip("robot_scale");
        }
    }

    /// <summary>
    /// Clones the template under this transform. Setting parent keeps the world transform, so the
    /// local position and scale are reassigned afterwards, and the slot's localPosition is reused
    /// as a position in this transform's space. The clone is activated because the template can be
    /// inactive.
    /// </summary>
    private UnityEngine.GameObject  CreateGameObject(UnityEngine.Vector3 Position)
    {
        var obj = (UnityEngine.GameObject)UnityEngine.GameObject.Instantiate(m_templateObj);
        obj.transform.parent = transform;
        obj.transform.localPosition = Position;
        obj.transform.localScale = UnityEngine.Vector3.one;
        obj.SetActive(true);
        return obj;
    }

    /// <summary>
    /// Uses the same wait as LaunchMoveAnimation, then fills the icon, which plays its appear clip
    /// and sound.
    /// </summary>
    private IEnumerator Launch(UnitEvolveMatAnim mat, MEvolutionMaterial data, uint itemid, float delay)
    {
        float startTime = Time.time;
        float timeElapsed = 0f;
        while (timeElapsed < delay) {
            timeElapsed = Time.time - startTime;
            yield return new WaitForEndOfFrame();
        }
        mat.SetMaterialData(data, itemid);
    }

    /// <summary>
    /// Fills icons in list order, each after m_timeinterval seconds and only once the previous one
    /// is done; with 3 materials and 0.1 s, the last icon appears about 0.3 s after the start.
    /// </summary>
    private IEnumerator DelayedLaunchSequence()
    {
        var materialList = m_evomatList.EvolveMaterialList;
        for (int i = 0; i < materialList.Count; i++) {
            yield return this.StartTask(Launch(m_animatedObj[i].GetComponent<UnitEvolveMatAnim>(),materialList[i].m_evm, materialList[i].m_id, m_timeinterval)).UntilDone;
        }
    }

    /// <summary>
    /// Builds the icons, picking slots symmetrically about m_slots[2]: 1 material uses slot 2, 2
    /// use slots 1 and 3, and 4 use slots 0, 1, 3 and 4. Counts 2 to 5 also start a matching
    /// speedline background clip. Only counts 1 to 5 create icons.
    /// </summary>
    public void Init()
    {
        m_animatedObj = new List<UnityEngine.GameObject>();
        var materialList = m_evomatList.EvolveMaterialList;

        switch (materialList.Count) {
            case 1:
                m_animatedObj.Add(CreateGameObject(m_slots[2].localPosition));
                break;
            case 2:
                m_animatedObj.Add(CreateGameObject(m_slots[1].localPosition));
                m_animatedObj.Add(CreateGameObject(m_slots[3].localPosition));
                m_speedlines.PlayAnimationToEnd("2_FXBG", false, this);
                break;
            case 3:
                m_animatedObj.Add(CreateGameObject(m_slots[1].localPosition));
                m_animatedObj.Add(CreateGameObject(m_slots[2].localPosition));
                m_animatedObj.Add(CreateGameObject(m_slots[3].localPosition));
                m_speedlines.PlayAnimationToEnd("3_FXBG", false, this);
                break;
 
            case 4:
                m_animatedObj.Add(CreateGameObject(m_slots[0].localPosition));
                m_animatedObj.Add(CreateGameObject(m_slots[1].localPosition));
                m_animatedObj.Add(CreateGameObject(m_slots[3].localPosition));
                m_animatedObj.Add(CreateGameObject(m_slots[4].localPosition));
                m_speedlines.PlayAnimationToEnd("4_FXBG", false, this);
                break;

            case 5:
                m_animatedObj.Add(CreateGameObject(m_slots[0].localPosition));
                m_animatedObj.Add(CreateGameObject(m_slots[1].localPosition));
                m_animatedObj.Add(CreateGameObject(m_slots[2].localPosition));
                m_animatedObj.Add(CreateGameObject(m_slots[3].localPosition));
                m_animatedObj.Add(CreateGameObject(m_slots[4].localPosition));
                m_speedlines.PlayAnimationToEnd("5_FXBG", false, this);
                break;
        }
        this.StartTask(DelayedLaunchSequence());
    }
    #endregion

    #region Callback
    /// <summary>
    /// Click handler, reachable only after ActivateCollider.
    /// </summary>
    private void OnClick()
    {
        TutorialService tutorial = Service.Get<TutorialService>();
        // During the evolve tutorial step, the first click advances the tutorial instead of
        // leaving, and the screen stays open.
        if (tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.EVOLVE && !m_ended) {
            D.Warn("Show Dialogue");
            tutorial.ForwardProgress();
            tutorial.HideDialogue(false, false);
            m_ended = true;
            if (gameObject.activeSelf) {
                Camera parentCam = gameObject.GetComponentInParent<Camera>();
                if (parentCam != null) {
                    // The XOR toggles the UnitDetail layer in the parent camera's culling mask, so
                    // a layer hidden before the cutscene becomes visible again and vice versa.
                    // The layer is toggled only once, even when the exit path runs afterwards.
                    parentCam.cullingMask ^= 1 << LayerMask.NameToLayer("UnitDetail");
                    m_layerToggled = true;
                }
            }

            Service.Get<HUDService>().SetSlotActive(true);
        }
        else {
            //if evolved unit is uncadidate for further evolution, then just back to detail page
            if (UnitSoloDisplay.unitdata.getMetaUnit().NextEvolve == 0) {
                if (ON_BACK != null) ON_BACK.InvokeEvent();
			    m_overallLayer.SetActive(true);
			    m_evolvelayer.SetActive(true);
			    if (m_panelAnimation != null) {
				    m_panelAnimation.TryPlayClip("Transition_Evolve_back");
                }
            }
            //otherwise go to next evolve material screen
            else {
                m_nextlayer.SetActive(true);
            }
            if (gameObject.activeSelf && !m_layerToggled) {
                Camera parentCam = gameObject.GetComponentInParent<Camera>();
                if (parentCam != null) {
                    parentCam.cullingMask ^= 1 << LayerMask.NameToLayer("UnitDetail");
                }
            }
		    // Deactivating triggers OnDisable, which unsubscribes the handlers, restores the HUD
		    // and disables the collider.
		    m_layerToggled = false;
		    gameObject.SetActive(false);
		    Service.Get<HUDService>().SetSlotActive(true);
        }
    }
    #endregion
}
