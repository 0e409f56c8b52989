/*
 * Drives one battle portrait. The factory methods load the avatar_container prefab and fill its
 * frame, icon, glow and unit art from sprite tables indexed by tile type. Each frame, Update finds
 * the PlayerCard on the parent and its chosen SkillBase, tweens the filled frame toward the
 * skill's charge percentage and, once it is full, pulses the glow. SetChargeMeter and Update share
 * skillFillValue, meterTweener and charged: the finished tween sets charged, and Update reads it
 * to decide whether to pulse. Casting is separate: PlayAvatarAnimation plays an in sequence, and a
 * coroutine swaps in the out sequence after its length plus an optional hold.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Plugins.Core;

public class AvatarDisplayController : MonoBehaviour {
	private UISpriteAnimation avatarCastingAnimation;
	public UnityEngine.Color[] kPortraitBGColor;
	public UnityEngine.Color[] kPortraitBarColor;
	
	private UISprite portraitBorder;
	private UIFilledSprite portraitBorderOverlay;
	private UISprite portraitIcon;
	private UISprite portraitGlow;
	private Material additiveMat;
	
	public Tile.TileType portraitType;
	public UIAtlas avatarAtlas;
	/// <summary>
	/// These sprite tables are indexed by (int)Tile.TileType. Each must hold an entry for every
	/// tile type passed to SetPortrait, or the lookup throws.
	/// </summary>
	public string[] avatarIcon;
	public string[] avatarFrameUnfilled;
	public string[] avatarFrameFilled;
	public string[] avatarGlow;
	
	public bool IsLeader;
	/// <summary>
	/// This multiplies the current localScale, so it compounds if SetPortrait runs more than once
	/// on the same avatar: 0.75 applied twice gives 0.5625.
	/// </summary>
	public float nonLeaderScale = 0.75f;
	
	private SkillBase skill;
	private PlayerCard playerCard;
	
	/// <summary>
	/// Only portraitType is set and no sprites are assigned, so a SetPortrait call must follow for
	/// the portrait to show a unit.
	/// </summary>
	public static AvatarDisplayController InstantiateAvatar(Tile.TileType type) {
		GameObject tempObject = Instantiate(Resources.Load("Puzzle/avatar_container")) as GameObject;
		AvatarDisplayController tempController = tempObject.GetComponent<AvatarDisplayController>();
		
		tempController.portraitType = type;
		
		return tempController;
	}
	
	public static AvatarDisplayController InstantiateAvatar(int unitId, Tile.TileType type, bool isLeader = false) {
		GameObject tempObject = Instantiate(Resources.Load("Puzzle/avatar_container")) as GameObject;
		AvatarDisplayController tempController = tempObject.GetComponent<AvatarDisplayController>();
		
		tempController.SetPortrait(unitId, type, isLeader);
		
		return tempController;
	}

	public static AvatarDisplayController InstantiateAvatar(Unit unit, Tile.TileType type, bool isLeader = false) {
		GameObject tempObject = Instantiate(Resources.Load("Puzzle/avatar_container")) as GameObject;
		AvatarDisplayController tempController = tempObject.GetComponent<AvatarDisplayController>();
		
		tempController.SetPortrait(unit, type, isLeader);
		
		return tempController;
	}
	
	// Use this for initialization
	void Awake () {
		// Children are found by name in Awake, which runs during Instantiate, so the SetPortrait
		// calls in the factories already see these references. A missing child throws here.
		portraitBorder = transform.Find("skill_bg").GetComponent<UISprite>();
		portraitBorderOverlay = transform.Find("skill_fg").GetComponent<UIFilledSprite>();
		portraitIcon = transform.Find("icon").GetComponent<UISprite>();
		portraitGlow = transform.Find("bg_glow").GetComponent<UISprite>();
		// The glow starts fully transparent until Update pulses it.
		portraitGlow.color = new Color(1f, 1f, 1f, 0f);
		avatarCastingAnimation = transform.Find("avatarCasting").GetComponent<UISpriteAnimation>();
	}
	
	// Use this for initialization
	void Start () {
		// Anchors the first rising half of the pulse cycle in Update.
		startTime = Time.time;
	}

	public void SetPortrait(Unit unit, Tile.TileType type, bool isLeader) {
		IsLeader = isLeader;
		SetCircleThumbnail(unit);
		
		int typeIndex = (int)type;
		
		if (portraitBorder != null) {
			portraitBorder.spriteName = avatarFrameUnfilled[typeIndex];
		}
		
		if (portraitBorderOverlay != null) {
			portraitBorderOverlay.spriteName = avatarFrameFilled[typeIndex];
		}
		
		if (portraitIcon != null) {
			portraitIcon.spriteName = avatarIcon[typeIndex];
			portraitIcon.MakePixelPerfect();
		}
		
		if (portraitGlow != null) {
			portraitGlow.spriteName = avatarGlow[typeIndex];
			
			// Clears charged, so a reused portrait stops pulsing until the meter fills again.
			SetGlowActive(false);
		}
		
		if (!IsLeader) {
			this.transform.localScale = this.transform.localScale * nonLeaderScale;
		}
	}
	
	public void SetPortrait(int unitId, Tile.TileType type, bool isLeader) {
		IsLeader = isLeader;
		
		UISprite unitSprite = transform.Find("unit").GetComponent<UISprite>();
		// The sprite name is the id padded to four digits, so 42 becomes 0042.
		unitSprite.spriteName = unitId.ToString("D4");
		
		int typeIndex = (int)type;
		
		if (portraitBorder != null) {
			portraitBorder.spriteName = avatarFrameUnfilled[typeIndex];
		}
		
		if (portraitBorderOverlay != null) {
			portraitBorderOverlay.spriteName = avatarFrameFilled[typeIndex];
		}
		
		if (portraitIcon != null) {
			portraitIcon.spriteName = avatarIcon[typeIndex];
			portraitIcon.MakePixelPerfect();
		}
		
		if (portraitGlow != null) {
			portraitGlow.spriteName = avatarGlow[typeIndex];
			
			SetGlowActive(false);
		}
		
		if (!IsLeader) {
			this.transform.localScale = this.transform.localScale * nonLeaderScale;
		}
	}
	
	/// <summary>
	/// Binds to the parent PlayerCard and snaps the filled frame straight to the current charge
	/// without tweening. It does nothing if there is no parent, no PlayerCard or no matching skill.
	/// </summary>
	public void SetSkill() {
		if (transform.parent != null) {
			playerCard = transform.parent.GetComponent<PlayerCard>();
			
			if (playerCard != null) {
				skill = GetNonLeaderSkillBase();
				
				if (skill != null) {
					skillFillValue = skill.SkillChargePercentage();
					portraitBorderOverlay.fillAmount = skillFillValue;
					SetGlowActive(skillFillValue >= 1f);
				}
			}
		}
	}
	
	private void SetChargeMeter() {
		if (playerCard != null && skill != null) {
			// Tweens only when the charge has changed since the last frame. Any running tween is
			// killed first, so two tweens never fight over fillAmount.
			if (skillFillValue != skill.SkillChargePercentage()) {
				skillFillValue = skill.SkillChargePercentage();
				
				if (meterTweener != null) {
					meterTweener.Kill();
				}
				
			    TweenParms parms = new TweenParms();
				
				// At full charge the glow turns on only after the 0.5 s fill finishes. Below full
				// charge it turns off at once.
				if (skillFillValue >= 1f) {
				    parms.Prop("fillAmount", new PlugFloat(skillFillValue, EaseType.EaseOutQuart)).OnComplete(OnCompleteTweenShowGlow);
				} else {
					parms.Prop("fillAmount", new PlugFloat(skillFillValue, EaseType.EaseOutQuart));
					
					SetGlowActive(false);
				}
				
				meterTweener = HOTween.To(portraitBorderOverlay, 0.5f, parms);
			}
		}
	}
	
	private void OnCompleteTweenShowGlow() {
		SetGlowActive(true);
	}
	
	private void SetGlowActive(bool isActive) {
		charged = isActive;
	}
	
	/// <summary>
	/// Scans every SkillBase on the PlayerCard and skips those with no master skill or a master
	/// skill ID from 10000 to 19999. It returns the last one left, or null.
	/// </summary>
	private SkillBase GetNonLeaderSkillBase() {
		SkillBase[] skillBases = playerCard.GetComponents<SkillBase>();
		SkillBase returnSkillBase = null;
		
		foreach (SkillBase skillBase in skillBases) {
			if (skillBase.MUnitMasterSkill != null) {
				if (10000 <= skillBase.MUnitMasterSkill.ID && skillBase.MUnitMasterSkill.ID < 20000) {
					continue;
				}
				
				returnSkillBase = skillBase;
			}
		}
		
		return returnSkillBase;
	}
	
	private float skillFillValue = 0;
	private Tweener meterTweener;
	private Sequence glowSequence;
	private Sequence glowSequence2;
	
	private Sequence whiteOutSequence;

	private bool charged = false;
	private bool reversed = false;
	private float duration = 0.5f;
	private float startTime;
	
	void Update () {
		// The parent may be assigned after spawning, so the PlayerCard is looked up each frame
		// until it is found. After that the skill is fetched again every frame.
		if (playerCard == null) {
			if (transform.parent != null) {
				playerCard = transform.parent.GetComponent<PlayerCard>();
			}
			
			if (playerCard != null) {
				skill = GetNonLeaderSkillBase();
			}
		} else {
			skill = GetNonLeaderSkillBase();
		}

		SetChargeMeter();
		
		// Ping-pong pulse: lerp rises from 0 to 1 over duration, then falls back, and the clock
		// restarts at each end. Mathf.Lerp clamps its t, so 0.25 s into a rising half lerp is 0.5
		// and the additive tint alpha is 0.4 × 0.5 = 0.2.
		float lerp = 0;
		float movingTime = Time.time - startTime;
		
		if (reversed) {
			lerp = Mathf.Lerp(1, 0, movingTime / duration);
			if (lerp <= 0) {
				reversed = false;
				startTime = Time.time;
			}
		} else {
			lerp = Mathf.Lerp(0, 1, movingTime / duration);
			if (lerp >= 1) {
				reversed = true;
				startTime = Time.time;
			}
		}
		
		// The pulse clock always runs, but only a charged portrait shows it. An uncharged one sets
		// glow and tint to invisible and the fill frame to opaque white.
		if (charged) {
			if (additiveMat) 
				additiveMat.SetColor("_TintColor", new Color(1f, 1f, 1f, 0.4f * lerp));
			if (portraitGlow)
				portraitGlow.color = new Color(1f, 1f, 1f, lerp);
			if (portraitBorderOverlay)
				portraitBorderOverlay.color = new Color(1f, 1f, 1f, lerp);
		} else {	
			if (additiveMat) 
				additiveMat.SetColor("_TintColor", new Color(1f, 1f, 1f, 0));
			if (portraitGlow)
				portraitGlow.color = new Color(1f, 1f, 1f, 0f);
			if (portraitBorderOverlay)
				portraitBorderOverlay.color = new Color(1f, 1f, 1f);
		}
	}
	
	public void PlayAvatarAnimation(string animationPrefixIn, string animationPrefixOut, float delayAtLastFrameBeforeStartingOutAnimation = 0) {
		
		EvbeDor.Service.Get<SoundService>().Play("SFX_BotSkillActivate", SoundOpt.None, string.Empty, true, 1f, 1f, 128, 0f, false);
		
		avatarCastingAnimation.namePrefix = animationPrefixIn;
		avatarCastingAnimation.gameObject.SetActive(true);
		avatarCastingAnimation.Reset();
		
		// The length of the in animation, taken as frame count over frame rate. The out animation
		// starts after this plus the requested hold.
		float delay = avatarCastingAnimation.frames / avatarCastingAnimation.framesPerSecond;
		StartCoroutine(StartAvatarOutAnimation(delay + delayAtLastFrameBeforeStartingOutAnimation, animationPrefixOut));
	}

	public void StopAvatarAnimation() 
	{		
		avatarCastingAnimation.gameObject.SetActive(false);
	}

	/// <summary>
	/// Changing namePrefix and calling Reset restarts the same UISpriteAnimation on the out frames.
	/// It stays active until StopAvatarAnimation.
	/// </summary>
	IEnumerator StartAvatarOutAnimation(float delay, string animationPrefixOut) {
		yield return new WaitForSeconds(delay);
		
		EvbeDor.Service.Get<SoundService>().Play("SFX_End_Skill", SoundOpt.None, string.Empty, true, 1f, 1f, 128, 0f, false);
		
		
		avatarCastingAnimation.namePrefix = animationPrefixOut;
		avatarCastingAnimation.Reset();
	}
	
	
	public void SetCircleThumbnail(Unit unit) {
		if (unit != null) {
			Texture texture = unit.getMetaUnit().GetCircleThumbnail();

			if (texture) {
				MeshRenderer mesh = GetComponentInChildren<MeshRenderer>();
				
				if (mesh != null) {
					// Renderer.materials returns this renderer's own material instances, so the
					// texture changes below affect only this avatar.
					var materials = mesh.materials;
					mesh.materials = materials;

					foreach(Material material in materials) {
						if (material.name.Contains("avatar_additive")) {
							// Kept so Update can pulse its _TintColor alpha, which starts at zero.
							additiveMat = material;
							material.SetTexture("_MainTex", texture);
							material.SetColor("_TintColor", new Color(1f, 1f, 1f, 0f));
						} else if (material.name.Contains("avatar_unlit")) {
							material.SetTexture("_MainTex", texture);
						}
					}
				}
			}
		}
	}
}
