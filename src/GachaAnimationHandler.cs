/*
 * Runs the lucky-cat reveal: the player drags an arm down and lets go to open a door that shows
 * each pulled unit in turn, then taps through them. Init loads the units and resets the animation.
 * OnDrag rotates the arm, and OnPress on release either starts StartCatHandSequence or springs the
 * arm back. That coroutine chains into StartMainSequence, which starts ShowUnitPanel alongside the
 * door-open clip. Whether the animation panel or the unit panel is active decides how OnPress
 * treats a tap, and EndAllAnimationSequence closes the popup after the last unit.
 */
using UnityEngine;
using UnityExtensions;
using EvbeDor;
using System;
using System.Collections.Generic;

public class GachaAnimationHandler : MonoBehaviour
{
    [SerializeField] private GachaType m_gachaType;
    [SerializeField] private List<Unit> m_unitList;
    [SerializeField] private Animation m_animation;
    [SerializeField] private GameObject m_animationPanel;
    [SerializeField] private GameObject m_unitPanel;
    [SerializeField] private GameObject m_unitInfoDisplay;
    [SerializeField] private GameObject m_rarityObject;
    [SerializeField] private UILabel m_rarityLabel;
    [SerializeField] private UILabel m_rarityLabelEffects;
    [SerializeField] private GameObject m_catHand;
    [SerializeField] private GameObject m_arrow;
    [SerializeField] private UISprite m_darumaSprite1;
    [SerializeField] private UISprite m_darumaSprite2;
    [SerializeField] private GameObject[] m_effectsList;

    /// <summary>
    /// Invoked only by EndAllAnimationSequence; when null, no result is reported.
    /// </summary>
    private GalnovoAction m_onAnimationFinishedCallback;
    /// <summary>
    /// Screen y of the press that began the drag. Drag distance is this minus the current y, so
    /// pulling downward gives a positive distance.
    /// </summary>
    private float m_initialTouchY;
    private float m_currentY;
    /// <summary>
    /// Blocks dragging and the pull gesture while a sequence runs. Nothing in this class sets it
    /// back to false, so after the first pull the arm gesture stays off and later units are reached
    /// only by tapping the unit panel.
    /// </summary>
    private bool m_isAnimationPlaying;
    /// <summary>
    /// Copied from the list count in Init; EndAllAnimationSequence uses it to decide whether to
    /// hand a unit back.
    /// </summary>
    private int m_totalCards;
    /// <summary>
    /// Index into m_unitList of the unit being revealed; advanced only by a release over the unit
    /// panel.
    /// </summary>
    private int m_currentUnitIndex;

    /// <summary>
    /// Drag distance in touch pixels that maps to a full 180-degree arm rotation; drags beyond it
    /// stop moving the arm.
    /// </summary>
    private float m_dragLimit = 300f;
    /// <summary>
    /// Index of the 20-pixel band the drag is in, so a click sound plays only when the band
    /// changes.
    /// </summary>
    private int m_dragSegment;
    /// <summary>
    /// Last arm angle set by OnDrag, read by StartCatHandSequence to size its wait.
    /// </summary>
    private float m_handRotation;

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable keeps the static event from holding this
    /// component once it is disabled or destroyed.
    /// </summary>
    private void OnEnable()
    {
        // Check for android back button
        ADUtilServiceManager.onAndroidBackClicked += OnAndroidBackButton;
    }

    private void OnDisable()
    {
        ADUtilServiceManager.onAndroidBackClicked -= OnAndroidBackButton;
    }

    /// <summary>
    /// Hides the top HUD for the life of this component; OnDestroy reopens it.
    /// </summary>
    private void Start()
    {
        Service.Get<HUDService>().GetHandler().ShowTopHUD(false);
    }

    /// <summary>
    /// Must run before any input. unitList must be non-null and non-empty, since Count is read here
    /// and StartMainSequence indexes m_unitList[m_currentUnitIndex]. Showing the animation panel
    /// and hiding the unit panel sends the first press to the pull branch of OnPress.
    /// </summary>
    public void Init(GachaType type, List<Unit> unitList, GalnovoAction onAnimationFinishedCallback = null)
    {
        m_gachaType = type;
        m_unitList = unitList;
        m_onAnimationFinishedCallback = onAnimationFinishedCallback;
        m_totalCards = unitList.Count;

        m_animationPanel.SetActive(true);
        m_unitPanel.SetActive(false);
        m_animation.TryPlayClip("0_reset");
    }

    /// <summary>
    /// Runs once a pull passes the threshold. The arm tweens back upright over 0.5 s while the
    /// coroutine waits a time scaled by how far it was pulled, 2.5 s for 180 degrees: a release at
    /// 108 degrees waits 108/180*2.5 = 1.5 s before the main sequence starts.
    /// </summary>
    private System.Collections.IEnumerator StartCatHandSequence()
    {
        // Set first so presses and drags are ignored during the wait.
        m_isAnimationPlaying = true;
        m_arrow.SetActive(false);

        float currentHandRotation = m_handRotation;
        float duration = (currentHandRotation / 180f) * 2.5f; // hard coded dammit. Think of it as 2.5 is the time if the hand is rotated all the way 180 degrees

        TweenRotation tween = TweenRotation.Begin(m_catHand, 0.5f, Quaternion.Euler(new Vector3(0, 180, 0)));
        tween.method = UITweener.Method.BounceIn;

        yield return new WaitForSeconds(duration);

        AnalyticsManager.trackFirstTimeUserGachaExperience(4, "lucky_cat_arm_pulled");

        StartCoroutine("StartMainSequence");
    }

    /// <summary>
    /// Used for every unit after the first: replays the reset clip, polling every 0.1 s until it
    /// stops, then goes straight to the door sequence without another pull.
    /// </summary>
    private System.Collections.IEnumerator ResetMainSequence()
    {
        m_animationPanel.SetActive(true);
        m_isAnimationPlaying = true;

        m_animation.TryPlayClip("0_reset");

        while (m_animation.IsPlaying("0_reset"))
        {
            yield return new WaitForSeconds(0.1f);
        }

        StartCoroutine("StartMainSequence");
    }

    private void StartMainSequenceFunction(UITweener tween)
    {
        StartCoroutine("StartMainSequence");
    }

    /// <summary>
    /// Colours the daruma sprites and rarity label for the current unit's tier and waits for the
    /// flashing-door clip. It then starts ShowUnitPanel as a separate coroutine and plays the
    /// door-open clip and effects in the same frame, so the reveal is timed from the moment the
    /// door starts opening.
    /// </summary>
    private System.Collections.IEnumerator StartMainSequence()
    {
        m_isAnimationPlaying = true;
        m_animationPanel.SetActive(true);

        // Tier 1 and any value outside 1–5 share the red look. Tier 2 is red with an orange label,
        // 3 silver, 4 gold and 5 rainbow.
        int rarity = m_unitList[m_currentUnitIndex].getMetaUnit().RarityTier;
        if (rarity == 1)
        {
            m_darumaSprite1.spriteName = "daruma_red";
            m_darumaSprite2.spriteName = "daruma_red";
            m_rarityLabel.color = new Color32((byte)255, (byte)62, (byte)58, (byte)255);
        }
        else if (rarity == 2)
        {
            m_darumaSprite1.spriteName = "daruma_red";
            m_darumaSprite2.spriteName = "daruma_red";
            m_rarityLabel.color = new Color32((byte)255, (byte)105, (byte)0, (byte)255);
        }
        else if (rarity == 3)
        {
            m_darumaSprite1.spriteName = "daruma_silver";
            m_darumaSprite2.spriteName = "daruma_silver";
            m_rarityLabel.color = new Color32((byte)255, (byte)255, (byte)255, (byte)255);
        }
        else if (rarity == 4)
        {
            m_darumaSprite1.spriteName = "daruma_gold";
            m_darumaSprite2.spriteName = "daruma_gold";
            m_rarityLabel.color = new Color32((byte)255, (byte)230, (byte)0, (byte)255);
        }
        else if (rarity == 5)
        {
            m_darumaSprite1.spriteName = "daruma_rainbow";
            m_darumaSprite2.spriteName = "daruma_rainbow";
            m_rarityLabel.color = new Color32((byte)255, (byte)255, (byte)255, (byte)255);
        }
        else
        {
            m_darumaSprite1.spriteName = "daruma_red";
            m_darumaSprite2.spriteName = "daruma_red";
            m_rarityLabel.color = new Color32((byte)255, (byte)62, (byte)58, (byte)255);
        }
        m_darumaSprite2.GetComponent<TweenColor>().enabled = true;

        m_animation.TryPlayClip("2_flashing_door");

        // Polling every 0.1 s lets the next step start up to 0.1 s after the clip ends.
        while (m_animation.IsPlaying("2_flashing_door"))
        {
            yield return new WaitForSeconds(0.1f);
        }

        StartCoroutine("ShowUnitPanel", m_unitList[m_currentUnitIndex]);

        m_animation.TryPlayClip("3_door_open");
        // Effects are matched by GameObject name, so renaming one in the scene drops it from the
        // sequence without any error.
        foreach(GameObject effect in m_effectsList)
        {
            if (effect.name == "FX_dooropen")
            {
                effect.SetActive(true);
            }
            else if (effect.name == "FX_gacha_review")
            {
                effect.SetActive(true);
            }
        }
        // Defers the door sound to the next frame.
        yield return new WaitForSeconds(0);
        Service.Get<SoundService>().Play("SFX_Open_Door_Gatcha");
    }

    /// <summary>
    /// Starts together with the door-open clip, waits 3 s, plays a gift sound chosen by gacha type,
    /// and waits another 1.5 s. It then swaps the animation panel for the unit panel, so the unit
    /// appears 4.5 s after the door starts opening.
    /// </summary>
    private System.Collections.IEnumerator ShowUnitPanel(Unit unit)
    {
        yield return new WaitForSeconds(3);

        if(m_gachaType == GachaType.GachaTypePremium)
            Service.Get<SoundService>().Play("SFX_Gift_Prism");
        else
            Service.Get<SoundService>().Play("SFX_Gift_Social");
        yield return new WaitForSeconds(1.5f);

        int rarity = unit.getMetaUnit().RarityTier;

        // Enables only the FX_showingN object whose N equals the unit's tier; tiers outside 1–5
        // get no showing effect.
        foreach (GameObject effect in m_effectsList)
        {
            if (effect.name == "FX_showing1" && rarity == 1)
            {
                effect.SetActive(true);
            }
            else if(effect.name == "FX_showing2" && rarity == 2)
            {
                effect.SetActive(true);
            }
            else if(effect.name == "FX_showing3" && rarity == 3)
            {
                effect.SetActive(true);
            }
            else if (effect.name == "FX_showing4" && rarity == 4)
            {
                effect.SetActive(true);
            }
            else if (effect.name == "FX_showing5" && rarity == 5)
            {
                effect.SetActive(true);
            }
            
        }

        // Hiding the animation panel here sends later presses to the unit-panel branch of OnPress.
        m_animationPanel.SetActive(false);
        // Removes the previous unit's model while keeping the "text" and "InfoDisplay" children
        // for reuse.
        foreach (Transform child in m_unitPanel.transform)
        {
            if (child.name != "text" && child.name != "InfoDisplay")
            {
                Destroy(child.gameObject);
            }
        }

        MUnit unitMeta = unit.getMetaUnit();
        GameObject unitObject = unitMeta.GetFullUnitPrefab();
        if (unitObject != null)
        {
            // AddChild instantiates the prefab under the panel; the model is then shifted 180
            // units down.
            unitObject = NGUITools.AddChild(m_unitPanel, unitObject);
            unitObject.transform.localPosition += new Vector3(0f, -180f, 0f);
            Camera camera = unitObject.GetComponentInParent<Camera>();
            // Sets the UnitDetail bit of the parent camera's mask, so every added model is rendered.
            camera.cullingMask |= 1 << LayerMask.NameToLayer("UnitDetail");
        }

        // The key is GACHA_RARITY_ followed by the tier number, e.g. GACHA_RARITY_4 for tier 4.
        m_rarityLabel.text = Text.Get("GACHA_RARITY_" + unitMeta.RarityTier.ToString());
        m_rarityLabelEffects.text = Text.Get("GACHA_RARITY_" + unitMeta.RarityTier.ToString());


        m_rarityLabel.ConstraintSize(0, 0);
        m_rarityLabelEffects.ConstraintSize(0, 0);

        // The display is filled with this unit here but left hidden further down.
        m_unitInfoDisplay.GetComponent<GachaAnimationUnitInfoDisplay>().Init(unit);
        m_rarityObject.SetActive(true);
        m_unitPanel.SetActive(true);

        // While the gacha tutorial is incomplete, each reveal moves it forward one step and calls
        // HideDialogue(false); OnPress calls HideDialogue(true) on the next tap.
        if (!Service.Get<TutorialService>().HasCompleteGachaTutorial())
        {
            Service.Get<TutorialService>().ForwardProgress();
            Service.Get<TutorialService>().HideDialogue(false);
        }

        m_unitInfoDisplay.SetActive(false);

        yield return null;
    }

    /// <summary>
    /// Undoes ShowUnitPanel before the next reveal: deactivates every effect, including the door
    /// effects from StartMainSequence, and removes the spawned model.
    /// </summary>
    private void HideUnitPanel()
    {
        foreach(GameObject eff in m_effectsList)
        {
            eff.SetActive(false);
        }
        m_rarityObject.SetActive(false);
        m_unitPanel.SetActive(false);
        foreach (Transform child in m_unitPanel.transform)
        {
            if (child.name != "text" && child.name != "InfoDisplay")
            {
                Destroy(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Runs after the last unit is dismissed. The callback gets a list holding the first unit when
    /// exactly one unit was pulled, and an empty list for multi-unit pulls.
    /// </summary>
    private void EndAllAnimationSequence()
    {
        GameUtility.UnloadOtherPrefabs();

        Service.Get<PopupService>().CloseTopestPopup();
        if (m_onAnimationFinishedCallback != null)
        {
            List<Unit> unitList = new List<Unit>();
            if (m_totalCards == 1)
            {
                unitList.Add(m_unitList[0]);
            }
            m_onAnimationFinishedCallback.InvokeEvent(unitList);
        }
    }

    /// <summary>
    /// Restores the HUD hidden in Start.
    /// </summary>
    private void OnDestroy()
    {
        Service.Get<HUDService>().OpenHUD(true);
    }

    /// <summary>
    /// NGUI press handler with two modes, chosen by which panel is active. On the animation panel,
    /// a press records the start y, and a release either starts the pull (downward travel of at
    /// least 0.6 × 300 = 180 pixels) or tweens the arm back upright over 0.5 s. On the unit panel
    /// only a release counts, and it moves to the next unit or ends everything.
    /// </summary>
    private void OnPress(bool pressed)
    {
        if (m_animationPanel.activeSelf)
        {
            if (m_isAnimationPlaying == true)
            {
                return;
            }

            if (pressed == true)
            {
                m_initialTouchY = m_currentY = UICamera.currentTouch.pos.y;

                Service.Get<SoundService>().Play("SFX_Pull_Gacha_Initial_Click");
            }
            else
            {
                Service.Get<SoundService>().Play("SFX_Pull_Gacha_CatPurr");

                // Measures from the release position rather than m_handRotation, so a drag past
                // 300 pixels still counts as a pull.
                if (m_initialTouchY - UICamera.currentTouch.pos.y >= (m_dragLimit * 0.6f))
                {
                    StartCoroutine("StartCatHandSequence");
                }
                else
                {
                    float currentHandRotation = m_catHand.transform.localRotation.x;
                    float duration = (currentHandRotation / 180f) * 2.5f; // hard coded dammit. Think of it as 2.5 is the time if the hand is rotated all the way 180 degrees

                    TweenRotation tween = TweenRotation.Begin(m_catHand, 0.5f, Quaternion.Euler(new Vector3(0, 180, 0)));
                    tween.method = UITweener.Method.EaseIn;
                }
            }
        }
        else if (m_unitPanel.activeSelf)
        {
            if (pressed == false)
            {
                // With three units, releases move the index 0→1→2→3, and the third release ends
                // the sequence.
                m_currentUnitIndex += 1;
                if (m_currentUnitIndex >= m_unitList.Count)
                {
                    EndAllAnimationSequence();
                }
                else
                {
                    HideUnitPanel();
                    StartCoroutine("ResetMainSequence");
                }
            }

            // Runs on both press and release.
            if (!Service.Get<TutorialService>().HasCompleteGachaTutorial())
            {
                Service.Get<TutorialService>().HideDialogue(true);
            }
        }
    }

    /// <summary>
    /// Ignored during a sequence or while a unit is shown. Downward travel from the press, from 0
    /// to 300 pixels, maps linearly onto the arm's x rotation; e.g. 150 pixels gives 90 degrees.
    /// Outside that range the arm keeps its last angle.
    /// </summary>
    private void OnDrag(Vector2 delta)
    {
        if (m_isAnimationPlaying == true || m_unitPanel.activeSelf)
        {
            return;
        }

        m_currentY = UICamera.currentTouch.pos.y;
        float distance = m_initialTouchY - m_currentY;

        if (distance >= 0f && distance <= m_dragLimit)
        {
            // Convert.ToInt32 rounds to the nearest integer before dividing, so 39.6 becomes 40
            // and falls in band 2, while 39.4 stays in band 1.
            if ((Convert.ToInt32(distance) / 20) != m_dragSegment)
            {
                Service.Get<SoundService>().Play("SFX_Pull_Gacha_Click_only");
                m_dragSegment = Convert.ToInt32(distance) / 20;
            }
            
            float rotation = (distance/m_dragLimit) * 180f;
            m_catHand.transform.localRotation = Quaternion.Euler(new Vector3(rotation, 180f, 0f));
            m_handRotation = rotation;
        }
    }

    private void OnAndroidBackButton()
    {
        //do nothing
    }
}
