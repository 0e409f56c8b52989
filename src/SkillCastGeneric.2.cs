/*
 * Plays a player unit's skill-cast presentation and then applies the skill's sub-effects.
 * Auto-cast skills apply and reset at once. Manual casts put the skill manager into
 * CastingAnimation and interrupt the puzzle. They then spawn the unit's full portrait under the
 * board's portrait anchor, colour the casting background and avatar by the card's tile type, and
 * start a 2.2-second coroutine. When it ends, OnCastAnimationEnd undoes those visual and state
 * changes before ApplySkill and ResetSkill run. ApplySkill resolves each sub-skill's SkillData
 * through the scene's SkillManager and calls an ApplyStatusToTypeID method found by reflection on
 * the class named by its FunctionName.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SkillCastGeneric : SkillBase
{
	/// <summary>
	/// Background controller found once in Start; the cast animation shows it and
	/// OnCastAnimationEnd hides it again.
	/// </summary>
	private SkillGenericCastBg skillGenericCastBg;
	/// <summary>
	/// Portrait created in GenericCastAnimation and destroyed in OnCastAnimationEnd; it stays unset
	/// if the unit has no full prefab.
	/// </summary>
	private GameObject unitPortrait;
	
	public override void Start()
	{
		base.Start();
		// Requires a child named castingBackgroundObject under the board sprite; if FindChild
		// finds none, reading gameObject from the null result throws here.
		skillGenericCastBg = puzzle._boardSprite.FindChild("castingBackgroundObject").gameObject.GetComponent<SkillGenericCastBg>();
	}
	
	public override void StartSkill()
	{
		// Leader skills return before base.StartSkill, so neither the state change nor any
		// animation happens for them.
		if (isLeaderSkillApplied)
		{
			return;					//No animation for leaderskill application
		}
		
		base.StartSkill();
		
		// Both branches below run with the skill already in the Animation state.
		state = State.Animation;
		if (!isAutoCasted)
		{
			GenericCastAnimation();
		}
		else
		{
			GenericCastWithoutAnimation();
		}
	}

	/// <summary>
	/// If it is auto casted, apply skill right away.
	/// </summary>
	private void GenericCastWithoutAnimation ()
	{
		ApplySkill();
		ResetSkill();
	}
	
	/// <summary>
	/// Play generic animation of background, character and skill usage banner
	/// </summary>
	private void GenericCastAnimation()
	{
		// The skill manager and puzzle stay in a casting/interrupt state until OnCastAnimationEnd
		// releases them, so these two steps must stay paired with that method.
		skillManager.NextState = SkillManager.SkillState.CastingAnimation;
		puzzle.PlaceInterruptState();
		
		PlayerCard selectedPlayer = gameObject.GetComponent<PlayerCard>();
		if (selectedPlayer != null)
		{
			// Get all the character portraits anchor (all are the bg should be the direct child of portraitCastAnchor)
			Transform portraitAnchor = puzzle._boardSprite.FindChild("portraitCastAnchor");
			GameObject fullUnitObj = selectedPlayer.unit.GetFullUnitPrefab();
			if(fullUnitObj == null)
				D.Error("Animation cannot be found for casting tween");
			else
			{
				// Instantiated at the prefab's own pose, then reparented and repositioned below.
				unitPortrait = Instantiate(fullUnitObj, fullUnitObj.transform.position, fullUnitObj.transform.rotation) as GameObject;
				unitPortrait.SetActive(true);

				// Look for PrefabAnchorPoint child (should only be one)
				var anchor = unitPortrait.GetComponent<PrefabAnchorPoint>();
				// Default scale used when the portrait has no PrefabAnchorPoint; with the zoom
				// factor it becomes 1.26 by 1.26.
				var cachedScale = new Vector3(0.9f, 0.9f, 1.0f);
				var offset = Vector3.zero;

				if(anchor != null)
				{
					cachedScale = new Vector3(anchor.scaleX, anchor.scaleY, 1.0f);
					offset = new Vector3(anchor.x, anchor.y, 0.0f);
				}
				
				// Offset is casted to an extra position to make sure it come from bottom of screen.
				var zoomFactor = 1.4f;
				var offsetZ = 850;
				var sizeTmp = unitPortrait.transform.localScale;
				unitPortrait.transform.parent = portraitAnchor;
				unitPortrait.transform.localPosition = Vector3.zero;
				unitPortrait.transform.localScale = new Vector3(cachedScale.x * zoomFactor, cachedScale.y * zoomFactor, 1.0f);
				// Worked example: anchor x 10 and y 20 give local x 14 and y 28 + 850, plus half
				// the gap between root screen height and designed height (a gap of 200 adds 100);
				// z is fixed at 50.
				unitPortrait.transform.localPosition += new Vector3(offset.x * zoomFactor, offset.y * zoomFactor + offsetZ + (EvbeDor.EvbeDorUtilities.RootScreenHeight() - EvbeDor.EvbeDorUtilities.designedHeight) * 0.5f, 50.0f);
			}
			
			// The anchor's Animator drives the portrait motion through its startCast trigger; this
			// runs even when no portrait could be created.
			Animator anim = portraitAnchor.GetComponent<Animator>();
			anim.SetTrigger("startCast");
			
			PlayCastingBackground(selectedPlayer.Type);
			PlayAvatarAnimIn(selectedPlayer.Type);
			
			// 2.2 seconds is the whole time before OnCastAnimationEnd hides everything and applies
			// the skill.
			StartCoroutine (delay (2.2f));
		}
	}
	
	/// <summary>
	/// Called when animations for casting animation is finished.
	/// Ready for all class to override.
	/// </summary>
	protected virtual void OnCastAnimationEnd()
	{
		skillManager.NextState = SkillManager.SkillState.CastingAnimationEnd;
		puzzle.LiftInterruptState();

		// Hiding the background mirrors PlayCastingBackground, which activated it.
		UISprite castingBg = skillGenericCastBg.castBG.GetComponent<UISprite>();
		castingBg.gameObject.SetActive(false);
		
		Destroy(unitPortrait);
		skillGenericCastBg.EnableStreaks(false);
		
		// Stop Avatar animation
		PlayerCard selectedPlayer = gameObject.GetComponent<PlayerCard>();
		if (selectedPlayer != null)
		{
			AvatarDisplayController avatarDisplayController = selectedPlayer.GetComponentInChildren<AvatarDisplayController>();
			if (avatarDisplayController != null)
			{
				avatarDisplayController.StopAvatarAnimation();
			}
		}
		
		// Skill effects land only after all visuals are torn down; ResetSkill follows ApplySkill
		// in both cast paths.
		ApplySkill();
		ResetSkill();
	}
	
	protected override void ApplySkill()
	{
		// Found by scene search on each call.
		SkillManager sm = FindObjectOfType(typeof(SkillManager)) as SkillManager;

		SkillData subSkillData = null;
		List<MSkillSubGroup> subSkillList = mUnitMasterSkill.GetSubSkillList();
		foreach (var subSkill in subSkillList) 
		{
			try 
			{
				// A SkillTypeId with no entry makes the dictionary indexer throw; that sub-skill
				// is logged and skipped, and the rest still apply.
				subSkillData = sm.SkillDataDict[subSkill.SkillTypeId];
			}
			catch (System.Exception)
			{
				D.Warn("Sub Skill Not Found in SkillCastGeneric.ApplySkill()");
				continue;
			}
		
			// FunctionName must be a type name that Type.GetType can resolve, declaring a public
			// ApplyStatusToTypeID that takes (sub-skill, caster skill, SkillData); Invoke passes
			// the Type object as its target.
			System.Type reflectionClass = System.Type.GetType(subSkillData.FunctionName);
			System.Reflection.MethodInfo fn = reflectionClass.GetMethod("ApplyStatusToTypeID");
			fn.Invoke(reflectionClass, new object[] {subSkill, this, subSkillData});
		}
	}
	
	/// <summary>
	/// Play the casting animation background
	/// </summary>
	/// <param name='tiletype'>
	/// Tiletype.
	/// </param>
	private void PlayCastingBackground(Tile.TileType tiletype)
	{
		skillGenericCastBg.EnableStreaks(true);
		
		// Tile types other than the five colours leave the prefix null.
		string frameName = null;

		if (tiletype == Tile.TileType.kGreen)
		{
			frameName = "green";
		}
		
		else if (tiletype == Tile.TileType.kRed)
		{
			frameName = "red";
		}
		
		else if (tiletype == Tile.TileType.kYellow)
		{
			frameName = "yellow";
		}
		
		else if (tiletype == Tile.TileType.kPurple)
		{
			frameName = "purple";
		}
		
		else if (tiletype == Tile.TileType.kBlue)
		{
			frameName = "blue";
		}
		
		UISprite castingBg = skillGenericCastBg.castBG.GetComponent<UISprite>();
		// The prefix selects which frame set the sprite animation plays, so the frame names must
		// start with these colour words.
		castingBg.GetComponent<UISpriteAnimation>().namePrefix = frameName;

		castingBg.gameObject.SetActive(true);
		
	}
	
	/// <summary>
	/// Plays the avatar animation, in animation.
	/// </summary>
	/// <param name='tiletype'>
	/// Tiletype of player.
	/// </param>
	private void PlayAvatarAnimIn(Tile.TileType tiletype)
	{
		PlayerCard selectedPlayer = gameObject.GetComponent<PlayerCard>();
		if (selectedPlayer != null)
		{
			AvatarDisplayController avatarDisplayController = selectedPlayer.GetComponentInChildren<AvatarDisplayController>();
			if (avatarDisplayController != null)
			{
				// Each colour supplies an in and an out animation path; other tile types pass
				// nulls to the controller.
				string animNameIn = null;
				string animNameOut = null;
				
				if (tiletype == Tile.TileType.kGreen)
				{
					animNameIn = "GREEN/GREEN_IN_";
					animNameOut = "GREEN/GREEN_OUT_";
				}
				
				else if (tiletype == Tile.TileType.kRed)
				{
					animNameIn = "RED/RED_IN_";
					animNameOut = "RED/RED_OUT_";
				}
				
				else if (tiletype == Tile.TileType.kYellow)
				{
					animNameIn = "YELLOW/YELLOW_IN_";
					animNameOut = "YELLOW/YELLOW_OUT_";
				}
				
				else if (tiletype == Tile.TileType.kPurple)
				{
					animNameIn = "PURPLE/PURPLE_IN_";
					animNameOut = "PURPLE/PURPLE_OUT_";
				}
				
				else if (tiletype == Tile.TileType.kBlue)
				{
					animNameIn = "BLUE/BLUE_IN_";
					animNameOut = "BLUE/BLUE_OUT_";
				}
				
				avatarDisplayController.PlayAvatarAnimation(animNameIn, animNameOut, 1.6f);
			}
		}
	}
	
	/// <summary>
	/// Waits the given seconds, then ends the cast.
	/// </summary>
	private IEnumerator delay(float time){
		yield return new WaitForSeconds(time);
		
		OnCastAnimationEnd();
	}
}
