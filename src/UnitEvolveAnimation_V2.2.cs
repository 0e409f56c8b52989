/*
 * Runs the material phase of the evolve cutscene and its exit. Init spawns one icon per evolve
 * material in a slot layout chosen by the material count, then reveals the icons one by one. Each
 * icon's ON_READY bumps m_count, and once every icon has reported, the icons are moved to their
 * targets in outside-in order. Icon and panel events drive the robot scale clip, a single
 * PLAY_EVOLVE_ANIMATION, the unit drop-in and the enabling of the click collider. OnEnable and
 * OnDisable pair every subscription and swap the HUD and music, and OnClick ends the scene, with
 * an extra first click during the evolve tutorial step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EvbeDor;
using UnityExtensions;

public class UnitEvolveAnimation_V2 : MonoBehaviour {

    [SerializeField] private Transform[] m_slots;                  //possible positions of evolve materials
    [SerializeField] private GameObject m_templateObj;
    [SerializeField] private GameObject m_landingFx;
    [SerializeField] private Animation m_animation;
    [SerializeField] private Animation m_panelAnimation;

    [SerializeField] private Animation m_speedlines;
    [SerializeField] private BoxCollider m_collider;
    [SerializeField] private GameObject m_evolvelayer;              //point to main evolve display
    [SerializeField] private GameObject m_nextlayer;                //point to next evolve display
    [SerializeField] private GameObject m_overallLayer;             //just to close off the layer after its evolved

    [SerializeField] private float m_timeinterval = 0.1f; //time interval between each material fly-in
    [SerializeField] private float m_holdbeforemove;      //delay before evomat moves down
    

    [SerializeField] private UnitEvolutionMaterialList m_evomatList;  //referece to material list

    /// <summary>
    /// Icons created by Init in ascending slot index. Init must fill this list before the last
    /// ON_READY arrives, since PlayMoveAnimation reads it.
    /// </summary>
    private List<GameObject> m_animatedObj;
    /// <summary>
    /// Counts the ON_READY events received since OnEnable reset it. Reaching the material count
    /// starts the move phase.
    /// </summary>
    private int m_count;
    private int m_index;

    private EvbeDor.Task m_AnimationTask;

    /// <summary>
    /// Guards PLAY_EVOLVE_ANIMATION so it is raised once per enable, even though ON_ANIMATION_END
    /// is a static event that any icon can raise.
    /// </summary>
    private bool m_playEvolve;
    /// <summary>
    /// Set when the tutorial click has been handled. Nothing resets it, so the tutorial branch of
    /// OnClick runs at most once per instance.
    /// </summary>
    private bool m_ended;
    private bool m_layerToggled;

    /// <summary>
    /// Static hooks shared by every instance. PLAY_EVOLVE_ANIMATION and ON_BACK are raised here
    /// only when something has subscribed.
    /// </summary>
    public static GalnovoAction ON_ANIMATION_COMPLETED;
    public static GalnovoAction PLAY_EVOLVE_ANIMATION;
    public static GalnovoAction ON_BACK;

    void OnEnable() {
        // These are static events, so each subscription here needs its matching removal in
        // OnDisable. Without it a disabled instance would keep receiving them.
        UnitEvolveMatAnim.ON_READY += AddFinishCounter;
        UnitEvolveMatAnim.ON_MOVE_END += PlayRobotAnimation;
        UnitEvolveMatAnim.ON_ANIMATION_END += PlayEffects;

        UnitEvolveAnimationPanel.ON_END += ActivateCollider;
        UnitEvolveAnimationPanel.ON_UNIT_END += PlayUnitDropIn;
        
        EvbeDor.Service.Get<PopupService>().ShowEvoloveAnimation(UnitSoloDisplay.unitdata.getMetaUnit().NextEvolve,
            m_evomatList.EvolveMaterialList.Count);
        // Per-enable state is reset here so a replayed cutscene counts icons and raises
        // PLAY_EVOLVE_ANIMATION afresh.
        m_playEvolve = false;
        m_count = 0;

        GameUtility.OpenHUD(false, HUDService.HUDType.Bottom);
		EvbeDor.Service.Get<SoundService>().Play("SFX_Background_Space", SoundOpt.IsBGM);

        // The landing effect stays hidden until PlayUnitDropIn shows it.
        if(m_landingFx != null)
            m_landingFx.SetActive(false);
    }

    void OnDisable() {
        UnitEvolveMatAnim.ON_READY -= AddFinishCounter;
        UnitEvolveMatAnim.ON_MOVE_END -= PlayRobotAnimation;
        UnitEvolveMatAnim.ON_ANIMATION_END -= PlayEffects;

        UnitEvolveAnimationPanel.ON_END -= ActivateCollider;
        UnitEvolveAnimationPanel.ON_UNIT_END -= PlayUnitDropIn;

        // Undoes OnEnable by bringing the bottom HUD back. It also turns the collider off, so a
        // reopened scene needs the panel's ON_END again before the collider is active.
        GameUtility.OpenHUD(true, HUDService.HUDType.Bottom);

        if (m_collider != null)
            m_collider.enabled = false;

		// Title music is started only when it is not already the playing track, so it is never
		// restarted here.
		if (!EvbeDor.Service.Get<SoundService>().isMusicPlaying("BGM_TITLE")) {
			EvbeDor.Service.Get<SoundService>().Play("BGM_TITLE", SoundOpt.IsBGM | SoundOpt.OverridePrioritySet, string.Empty, true, 1f, 1f, 128, 0.0f, true);
		}
    }

    void ReadyToQuit(object[] data)
    {
    }

    void PlayUnitDropIn(object[] data) {
		EvbeDor.Service.Get<SoundService>().Play("SFX_CARD_LEVELUP_ANIM", SoundOpt.None);

        if(m_landingFx!=null)
            m_landingFx.SetActive(true);

        // Started without waiting, so this handler returns at once while the drop-in clip runs.
        this.StartTask(PlayEvolveDropIn());
    }

    void ActivateCollider(object[] data) {
		D.Warn("**********ACTIVATING COLLIDER**************");

        // Enabled here and disabled in OnDisable, so the collider is on only after the panel's
        // ON_END for the current enable.
        if (m_collider != null)
            m_collider.enabled = true;
    }

    void AddFinishCounter(object[] data) {
		m_count++;
        
        // The test is equality, so the move phase starts once. With 3 materials the third ON_READY
        // starts it and later calls no longer match.
        if (m_count == m_evomatList.EvolveMaterialList.Count) {
            this.StartTask(PlayMoveAnimation());
        }
    }

    void PlayEffects(object[] data) {
		
        if (m_playEvolve == false) {
            if (UnitEvolveAnimation_V2.PLAY_EVOLVE_ANIMATION != null)
                UnitEvolveAnimation_V2.PLAY_EVOLVE_ANIMATION();
            
            m_playEvolve = true;
        }
    }

    IEnumerator PlayEvolveDropIn() {
        // The landing sound plays only after the drop-in clip has run to its end.
        yield return m_animation.PlayAnimationToEnd("evolve_dropin", true, this);
		EvbeDor.Service.Get<SoundService>().Play("SFX_Land_OnTheGround", SoundOpt.None);
    }
    
    IEnumerator PlayMoveAnimation() {
        List<UnitEvolutionMaterialList.EvolveMaterial> materialList = m_evomatList.EvolveMaterialList;
        List<GameObject> objectList = new List<GameObject>();

        // Builds an outside-in order from both ends. With five icons the order is 0, 4, 1, 3, 2
        // and with four it is 0, 3, 1, 2. A lone icon is added by the i == j check, since the loop
        // never runs when i equals j.
        int i = 0;
        int j = m_animatedObj.Count - 1;

        if (i == j) {
            objectList.Add(m_animatedObj[i]);
        }

		while(i < j) {
			objectList.Add(m_animatedObj[i]);
			objectList.Add(m_animatedObj[j]);
			i++;
			j--;
			if(i==j) {
				objectList.Add(m_animatedObj[i]);
			}
		}
		
		i = 0;
        
        // Each LaunchMoveAnimation is awaited, so icon starts are spaced m_holdbeforemove apart.
        // ActivateMove does not wait for the slide itself, so slides can overlap.
        while (i < materialList.Count) {
            yield return this.StartTask(LaunchMoveAnimation(objectList[i].GetComponent<UnitEvolveMatAnim>() as UnitEvolveMatAnim, m_holdbeforemove)).UntilDone;
            i++;
        }
    }

    IEnumerator LaunchMoveAnimation(UnitEvolveMatAnim mat, float delay) {

        float startTime = Time.time;
        float timeElapsed = 0.0f;

        // Waits by polling Time.time once per frame. A delay of zero or less skips the loop and
        // moves the icon at once.
        while (timeElapsed < delay) {
            timeElapsed = Time.time - startTime;
            yield return new WaitForEndOfFrame();
        }
        
        mat.ActivateMove();
    }

    void PlayRobotAnimation(object[] data)
    {
        if (m_animation != null)
            m_animation.TryPlayClip("robot_scale");
    }

    GameObject CreateGameObject(Vector3 Position) {
        GameObject obj = (GameObject)Instantiate(m_templateObj);
        // Assigning transform.parent keeps the world scale, so the local scale is reset to one
        // afterwards. The clone is also activated, in case the template is inactive.
        obj.transform.parent = this.transform;
        obj.transform.localPosition = Position;
        obj.transform.localScale = Vector3.one;
        obj.SetActive(true);

        return obj;
    }

    IEnumerator Launch(UnitEvolveMatAnim mat, MEvolutionMaterial data, uint itemid , float delay) {
        float startTime = Time.time;
        float timeElapsed = 0.0f;

        // Uses the same frame-polling wait as LaunchMoveAnimation, then hands the icon its
        // material and thumbnail.
        while(timeElapsed<delay) {
            timeElapsed = Time.time-startTime;
            yield return new WaitForEndOfFrame();
        }
        mat.SetMaterialData(data, itemid);
    }

    IEnumerator DelayedLaunchSequence() {
        List<UnitEvolutionMaterialList.EvolveMaterial> materialList = m_evomatList.EvolveMaterialList;

        int i = 0;
        
        // Launches run one after another, each waiting m_timeinterval. With 0.1 and three
        // materials the icons appear at about 0.1, 0.2 and 0.3 seconds. The indexes assume
        // m_animatedObj holds one icon per material.
        while (i < materialList.Count) {
            yield return this.StartTask(Launch(m_animatedObj[i].GetComponent<UnitEvolveMatAnim>() as UnitEvolveMatAnim , materialList[i].m_evm, materialList[i].m_id, m_timeinterval)).UntilDone;
            i++;
        }
    }

    public void Init() {
        m_animatedObj = new List<GameObject>();
        List<UnitEvolutionMaterialList.EvolveMaterial> materialList = m_evomatList.EvolveMaterialList;
        
        // Slots are picked by count: 1 uses slot 2, 2 uses slots 1 and 3, 3 uses 1 to 3, 4 skips
        // slot 2, and 5 uses all five. m_slots needs five entries for counts 4 and 5. A count of 1
        // plays no speedline clip, and other counts create no icons.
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

        // The reveal starts right away, while the move phase waits for every icon's ON_READY.
        this.StartTask(DelayedLaunchSequence());
    }

    void OnClick()
    {
        var tutorial = EvbeDor.Service.Get<TutorialService>();
        // The first click during the evolve tutorial step only advances the tutorial, hides its
        // dialogue and toggles the UnitDetail layer, leaving the scene open. The next click takes
        // the exit path.
        if (tutorial.CurrentTutorialStep == TutorialService.TUTORIALSTEP.EVOLVE && !m_ended)
        {
            D.Warn("Show Dialogue");
            tutorial.ForwardProgress();
            tutorial.HideDialogue(false,false);

            m_ended = true;

            if (gameObject.activeSelf == true) {
                Camera cam = gameObject.GetComponentInParent<Camera>();

                if (cam != null) {
                    // XOR toggles the UnitDetail layer; the exit below skips its toggle once this
                    // one ran, so the layer is toggled once per cutscene.
                    cam.cullingMask ^= 1 << LayerMask.NameToLayer("UnitDetail");
                    m_layerToggled = true;
                }
            }

            EvbeDor.Service.Get<HUDService>().SetSlotActive(true);
            return;
        }
        
        // A NextEvolve of zero raises ON_BACK and shows the evolve view with its back transition.
        // Otherwise the next-evolve layer is shown.
        if (UnitSoloDisplay.unitdata.getMetaUnit().NextEvolve == 0) {
            if (UnitEvolveAnimation_V2.ON_BACK != null)
                UnitEvolveAnimation_V2.ON_BACK();
            
            m_overallLayer.SetActive(true);
            m_evolvelayer.SetActive(true);

            if (m_panelAnimation != null)
                m_panelAnimation.TryPlayClip("Transition_Evolve_back");

        } else {
            m_nextlayer.SetActive(true);
        }

		if (gameObject.activeSelf == true && !m_layerToggled) {
            Camera cam = gameObject.GetComponentInParent<Camera>();
			
			if(cam != null) {
				cam.cullingMask ^= 1 << LayerMask.NameToLayer("UnitDetail");
			}
		}

        m_layerToggled = false;
        // Deactivating triggers OnDisable, which drops the event subscriptions and restores the
        // HUD and music.
        gameObject.SetActive(false);
        EvbeDor.Service.Get<HUDService>().SetSlotActive(true);
    }
}
