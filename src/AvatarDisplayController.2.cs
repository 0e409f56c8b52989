/*
 * Shows a unit portrait with a skill-charge ring. The static InstantiateAvatar methods load the
 * avatar_container prefab, whose Awake finds the child sprites, and the SetPortrait overloads then
 * pick frame, icon and glow sprites by tile type. Each Update finds the parent PlayerCard if it
 * has none yet, re-reads its non-leader skill, and tweens the ring fill toward that skill's
 * charge. While the skill is charged, Update also pulses the glow, the ring and the additive
 * material's alpha. PlayAvatarAnimation plays an in animation, and a coroutine switches it to the
 * out animation afterwards.
 */
using UnityEngine;
using System.Collections;
using EvbeDor;

public class AvatarDisplayController : MonoBehaviour 
{
    public float nonLeaderScale = 0.75f;

    public Color[] kPortraitBGColor;
    public Color[] kPortraitBarColor;

    public Tile.TileType portraitType;
    
    public UIAtlas avatarAtlas;
    public string[] avatarIcon;
    public string[] avatarFrameUnfilled;
    public string[] avatarFrameFilled;
    public string[] avatarGlow;
    
    public bool IsLeader;

    private UISpriteAnimation avatarCastingAnimation;
    private UISprite portraitBorder;
    private UIFilledSprite portraitBorderOverlay;
    private UISprite portraitIcon;
    private UISprite portraitGlow;
    private Material additiveMat;

    private SkillBase skill;
    private PlayerCard playerCard;
    private float skillFillValue;

    private Holoville.HOTween.Tweener meterTweener;
    private Holoville.HOTween.Sequence glowSequence;
    private Holoville.HOTween.Sequence glowSequence2;
    private Holoville.HOTween.Sequence whiteOutSequence;
    
    /// <summary>
    /// Set only through SetGlowActive; Update uses it to choose between the pulsing and the resting
    /// look.
    /// </summary>
    private bool charged = false;

    private bool reversed = false;

    /// <summary>
    /// Seconds for each half of the pulse: the alpha rises from 0 to 1 over 0.5 s, then falls back
    /// over 0.5 s.
    /// </summary>
    private float duration = 0.5f;
    private float startTime;

    public static AvatarDisplayController InstantiateAvatar(Tile.TileType type)
    {
        GameObject o = (GameObject)Instantiate(Resources.Load("Puzzle/avatar_container"));
        AvatarDisplayController controller = o.GetComponent<AvatarDisplayController>();
        // Only the tile type is recorded; no sprites are chosen until SetPortrait runs.
        controller.portraitType = type;

        return controller;
    }

    public static AvatarDisplayController InstantiateAvatar(int unitId, Tile.TileType type, bool isLeader = false)
    {
        GameObject o = (GameObject)Instantiate(Resources.Load("Puzzle/avatar_container"));
        AvatarDisplayController controller = o.GetComponent<AvatarDisplayController>();
        // Awake has already run inside Instantiate, so the child sprite references that
        // SetPortrait uses are set.
        controller.SetPortrait(unitId, type, isLeader);

        return controller;
    }

    public static AvatarDisplayController InstantiateAvatar(Unit unit, Tile.TileType type, bool isLeader = false)
    {
        GameObject o = (GameObject)Instantiate(Resources.Load("Puzzle/avatar_container"));
        AvatarDisplayController controller = o.GetComponent<AvatarDisplayController>();
        controller.SetPortrait(unit, type, isLeader);

        return controller;
    }

    // Use this for initialization
    void Awake() 
    {
        portraitBorder = transform.Find("skill_bg").GetComponent<UISprite>();
        portraitBorderOverlay = transform.Find("skill_fg").GetComponent<UIFilledSprite>();
        portraitIcon = transform.Find("icon").GetComponent<UISprite>();
        portraitGlow = transform.Find("bg_glow").GetComponent<UISprite>();

        // The glow starts invisible; from then on Update sets its alpha every frame.
        portraitGlow.color = new Color(1f, 1f, 1f, 0f);
        avatarCastingAnimation = transform.Find("avatarCasting").GetComponent<UISpriteAnimation>();
    }

    // Use this for initialization
    void Start()
    {
        startTime = Time.time;
    }

    void Update()
    {
        // Until a PlayerCard is found on the parent, the lookup repeats each frame; once one is
        // found, only the skill is re-read.
        if (playerCard == null)
        {
            if (transform.parent != null)
            {
                playerCard = transform.parent.GetComponent<PlayerCard>();
            }

            if (playerCard != null)
            {
                skill = GetNonLeaderSkillBase();
            }
        }
        else
        {
            skill = GetNonLeaderSkillBase();
        }

        SetChargeMeter();

        float currentAlpha = 0f;
        // percent is elapsed seconds, not a fraction, and dividing it by duration gives the Lerp
        // factor. Example: 0.25 s into a rising half gives 0.25 / 0.5, so alpha 0.5. Lerp clamps
        // the factor, so the alpha reaches exactly 1 or 0, the direction flips and the clock
        // restarts.
        float percent = Time.time - startTime;
        
        if (reversed)
        {
            currentAlpha = Mathf.Lerp(1f, 0f, percent / duration);
            
            if (currentAlpha <= 0f)
            {
                reversed = false;
                startTime = Time.time;
            }
        }
        else
        {
            currentAlpha = Mathf.Lerp(0f, 1f, percent / duration);
            
            if (currentAlpha >= 1f)
            {
                reversed = true;
                startTime = Time.time;
            }
        }

        if (charged)
        {
            if (additiveMat)
            {
                // The additive tint peaks at 0.4 alpha, so it pulses dimmer than the glow and the
                // ring.
                additiveMat.SetColor("_TintColor", new Color(1f, 1f, 1f, 0.4f * currentAlpha));
            }

            if (portraitGlow)
            {
                portraitGlow.color = new Color(1f, 1f, 1f, currentAlpha);
            }

            if (portraitBorderOverlay)
            {
                portraitBorderOverlay.color = new Color(1f, 1f, 1f, currentAlpha);
            }
        }
        else
        {
            // When uncharged, the additive tint and the glow are hidden and the ring stays fully
            // opaque.
            if (additiveMat)
            {
                additiveMat.SetColor("_TintColor", new Color(1f, 1f, 1f, 0f));
            }

            if (portraitGlow)
            {
                portraitGlow.color = new Color(1f, 1f, 1f, 0f);
            }

            if (portraitBorderOverlay)
            {
                portraitBorderOverlay.color = new Color(1f, 1f, 1f, 1f);
            }
        }
    }

    public void SetPortrait(Unit unit, Tile.TileType type, bool isLeader)
    {
        IsLeader = isLeader;

        SetCircleThumbnail(unit);

        // The tile type indexes all four sprite-name arrays, so each array needs an entry for
        // every type passed in.
        int t = (int)type;

        if (portraitBorder != null)
        {
            portraitBorder.spriteName = avatarFrameUnfilled[t];
        }

        if (portraitBorderOverlay != null)
        {
            portraitBorderOverlay.spriteName = avatarFrameFilled[t];
        }

        if (portraitIcon != null)
        {
            portraitIcon.spriteName = avatarIcon[t];
            portraitIcon.MakePixelPerfect();
        }

        if (portraitGlow != null)
        {
            portraitGlow.spriteName = avatarGlow[t];
            SetGlowActive(false);
        }

        // This multiplies the current scale, so a second call for a non-leader compounds it: 0.75,
        // then 0.5625.
        if (!IsLeader)
        {
            transform.localScale *= nonLeaderScale;
        }
    }

    public void SetPortrait(int unitId, Tile.TileType type, bool isLeader)
    {
        IsLeader = isLeader;

        UISprite unitSprite = transform.Find("unit").GetComponent<UISprite>();
        // D4 pads the id to four digits, so 42 becomes 0042.
        unitSprite.spriteName = unitId.ToString("D4");

        int t = (int)type;

        if (portraitBorder != null)
        {
            portraitBorder.spriteName = avatarFrameUnfilled[t];
        }

        if (portraitBorderOverlay != null)
        {
            portraitBorderOverlay.spriteName = avatarFrameFilled[t];
        }

        if (portraitIcon != null)
        {
            portraitIcon.spriteName = avatarIcon[t];
            portraitIcon.MakePixelPerfect();
        }

        if (portraitGlow != null)
        {
            portraitGlow.spriteName = avatarGlow[t];
            SetGlowActive(false);
        }

        if (!IsLeader)
        {
            transform.localScale *= nonLeaderScale;
        }
    }

    public void SetSkill()
    {
        if (transform.parent != null)
        {
            playerCard = transform.parent.GetComponent<PlayerCard>();
        
            if (playerCard != null)
            {
                skill = GetNonLeaderSkillBase();

                if (skill != null)
                {
                    // Unlike SetChargeMeter, this sets the fill at once with no tween and turns
                    // the glow on immediately at full charge.
                    skillFillValue = skill.SkillChargePercentage();

                    portraitBorderOverlay.fillAmount = skillFillValue;
                    SetGlowActive(skillFillValue >= 1f);
                }
            }
        }
    }

    private void SetChargeMeter()
    {
        // This acts only when the charge differs from the last stored value, so a steady charge
        // starts no new tween.
        if (playerCard != null && skill != null && skillFillValue != skill.SkillChargePercentage())
        {
            skillFillValue = skill.SkillChargePercentage();

            if (meterTweener != null)
            {
                // Killing the running tween keeps two tweens from writing fillAmount at the same
                // time.
                meterTweener.Kill();
            }

            // At full charge the glow turns on only when the 0.5 s fill tween completes; below
            // full charge it turns off at once.
            if (skillFillValue >= 1)
            {
                meterTweener = Holoville.HOTween.HOTween.To(portraitBorderOverlay, 0.5f, new Holoville.HOTween.TweenParms()
                    .Prop("fillAmount", new Holoville.HOTween.Plugins.Core.PlugFloat(skillFillValue, Holoville.HOTween.EaseType.EaseOutQuart))
                    .OnComplete(OnCompleteTweenShowGlow));
            }
            else
            {
                meterTweener = Holoville.HOTween.HOTween.To(portraitBorderOverlay, 0.5f, new Holoville.HOTween.TweenParms()
                    .Prop("fillAmount", new Holoville.HOTween.Plugins.Core.PlugFloat(skillFillValue, Holoville.HOTween.EaseType.EaseOutQuart)));

                SetGlowActive(false);
            }
        }
    }

    private void OnCompleteTweenShowGlow()
    {
        SetGlowActive(true);
    }

    private void SetGlowActive(bool isActive)
    {
        charged = isActive;
    }

    private SkillBase GetNonLeaderSkillBase()
    {
        SkillBase[] playerSkills = playerCard.GetComponents<SkillBase>();
        
        SkillBase result = null;
        // Skills without master data are skipped, as are those with IDs from 10000 to 19999, and
        // the last remaining component wins. Example: IDs 10500 and 305 return the 305 skill; if
        // none remain, the result is null.
        foreach (SkillBase s in playerSkills)
        {
            if (s.MUnitMasterSkill != null)
            {
                if (s.MUnitMasterSkill.ID >= 10000 && s.MUnitMasterSkill.ID < 20000)
                {
                    continue;
                }

                result = s;
            }
        }

        return result;
    }

    public void PlayAvatarAnimation(string animationPrefixIn, string animationPrefixOut, float delayAtLastFrameBeforeStartingOutAnimation = 0)
    {
        Service.Get<SoundService>().Play("SFX_BotSkillActivate");

        avatarCastingAnimation.namePrefix = animationPrefixIn;
        avatarCastingAnimation.gameObject.SetActive(true);
        avatarCastingAnimation.Reset();

        //  calculate the time that the animation would need
        float timeNeeds =   avatarCastingAnimation.frames / avatarCastingAnimation.framesPerSecond;
        // StartAvatarOutAnimation waits the in animation's playing time plus the extra delay, then
        // swaps the prefix to the out animation on the same sprite animation and restarts it.
        StartCoroutine(StartAvatarOutAnimation(timeNeeds + delayAtLastFrameBeforeStartingOutAnimation, animationPrefixOut));
    }

    public void StopAvatarAnimation()
    {
        // This only hides the animation object; a pending StartAvatarOutAnimation coroutine still
        // runs.
        avatarCastingAnimation.gameObject.SetActive(false);
    }

    //
    // Private functions
    //
    private IEnumerator StartAvatarOutAnimation(float delay, string animationPrefixOut)
    {
        yield return new WaitForSeconds(delay);
        Service.Get<SoundService>().Play("SFX_End_Skill");
        avatarCastingAnimation.namePrefix = animationPrefixOut;
        avatarCastingAnimation.Reset();
    }

    public void SetCircleThumbnail(Unit unit)
    {
        // Nothing changes when the unit has no circle thumbnail.
        Texture t = unit.getMetaUnit().GetCircleThumbnail();
        if ( t )
        {
            MeshRenderer  mr    =    GetComponentInChildren<MeshRenderer>();
            if ( mr != null )
            {
                // Reading materials gives this renderer its own material instances, so texture and
                // tint changes affect only this avatar.
                Material[] materialList     =   mr.materials;
                mr.materials    =   materialList;

                //    replace two textures!
                foreach(Material m in materialList)
                {
                    // Names are matched with Contains because instanced materials carry a suffix.
                    // The additive material is kept so Update can drive its tint, and it starts
                    // transparent.
                    if ( m.name.Contains("avatar_additive"))
                    {
                        additiveMat = m;
                        m.SetTexture("_MainTex", t);
                        m.SetColor("_TintColor", new Color(1, 1, 1, 0));
                    }
                    else if ( m.name.Contains("avatar_unlit") )
                    {
                        m.SetTexture("_MainTex", t);
                    }
                }
            }
            
        }
    }
}
