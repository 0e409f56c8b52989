/*
 * Plays a player skill's cast sequence and then applies its sub-skills. A manual cast blocks gem
 * input and parents a copy of the unit's full prefab under the portrait anchor. It then fires the
 * portrait animator, shows a tile-colored streak background and plays the avatar animation. After
 * 2.2 seconds OnCastAnimationEnd removes these visuals, restores input and applies the skill. An
 * auto-cast skips all visuals and applies and resets at once. unitPortrait carries the spawned
 * portrait from the start of the animation to its teardown.
 */
using UnityEngine;
using EvbeDor;
using System.Collections;
using System.Collections.Generic;

public class SkillCastGeneric : SkillBase
{
	//Outer Gameobject for Casting Background
	SkillGenericCastBg	skillGenericCastBg;
	GameObject			unitPortrait;

	#region implemented abstract members of SkillBase
	public override void Start ()
	{
		base.Start ();
		// Cached here because PlayCastingBackground and OnCastAnimationEnd both use it without
		// looking it up again.
		skillGenericCastBg = puzzle._boardSprite.FindChild("castingBackgroundObject").gameObject.GetComponent<SkillGenericCastBg>();
	}

	public override void StartSkill ()
	{
		// Returns before base.StartSkill, so an applied leader skill leaves state and the skill
		// manager untouched.
		if(isLeaderSkillApplied)
			return;

		base.StartSkill ();
		state = SkillBase.State.Animation;

		if(!isAutoCasted)
		{
			GenericCastAnimation();
		}
		else
		{
			GenericCastWithoutAnimation();
		}
	}

	void GenericCastWithoutAnimation()
	{
		ApplySkill();
		ResetSkill();
	}

	void GenericCastAnimation()
	{
		skillManager.NextState = SkillManager.SkillState.CastingAnimation;
		puzzle.SetGemState(false);

		PlayerCard playerCard = gameObject.GetComponent<PlayerCard>();
		// The visuals and the delayed end that applies the skill only run when this object carries
		// a PlayerCard.
		if(playerCard != null)
		{
			Transform portrait = puzzle._boardSprite.FindChild("portraitCastAnchor");
						
			GameObject portraitPrefab = playerCard.unit.GetFullUnitPrefab();
			if(portraitPrefab == null)
			{
				D.Error("Animation cannot be found for casting tween");
			}
			else
			{
				unitPortrait = (GameObject) GameObject.Instantiate(portraitPrefab, portraitPrefab.transform.position, portraitPrefab.transform.rotation);
				unitPortrait.SetActive(true);
				PrefabAnchorPoint portraitPrefabAnchor = unitPortrait.GetComponent<PrefabAnchorPoint>();
				
				// Used when the prefab has no PrefabAnchorPoint: a 0.9 scale centred on the
				// anchor.
				Vector3 defaultScale = new Vector3(.9f, .9f, 1);
				Vector3 defaultPos = Vector3.zero;
				if(portraitPrefabAnchor != null)
				{
					defaultScale = new Vector3(portraitPrefabAnchor.scaleX, portraitPrefabAnchor.scaleY, 1);
					defaultPos = new Vector3(portraitPrefabAnchor.x, portraitPrefabAnchor.y, 0);
				}
				
				float reductionScale = 1.4f;
				float vPosition = 850;
				
				Vector3 oldScale = unitPortrait.transform.localScale;
				
				unitPortrait.transform.parent = portrait;
				unitPortrait.transform.localPosition = Vector3.zero;
				unitPortrait.transform.localScale = new Vector3(defaultScale.x * reductionScale, defaultScale.y * reductionScale, 1);
				
				// The anchor offset is scaled like the prefab, lifted by 850 and by half the extra
				// screen height. Example: anchor (10, 20) on a screen of the designed height gives
				// local position (14, 878, 50).
				unitPortrait.transform.localPosition += new Vector3(defaultPos.x * reductionScale, defaultPos.y * reductionScale + vPosition + (EvbeDorUtilities.RootScreenHeight() - EvbeDorUtilities.designedHeight) * 0.5f, 50);
			}

			Animator portraitAnim = portrait.GetComponent<Animator>();
			portraitAnim.SetTrigger("startCast");

			//Set Gem background effect
			PlayCastingBackground(playerCard.Type);
				
			//Play Portrait animation
			PlayAvatarAnimIn(playerCard.Type);

			// Fixed span before OnCastAnimationEnd; the avatar animation is given 1.6 seconds of
			// this.
			StartCoroutine(delay(2.2f));
		}
	}
	
	/// <summary>
	/// Visual teardown and the state change come before ApplySkill and ResetSkill, so sub-skills
	/// run with gems enabled again.
	/// </summary>
	protected virtual void OnCastAnimationEnd()
	{
		puzzle.SetGemState(true);
		skillManager.NextState = SkillManager.SkillState.CastingAnimationEnd;

		UISprite castBG = skillGenericCastBg.castBG.GetComponent<UISprite>();
		castBG.gameObject.SetActive(false);
		GameObject.Destroy(unitPortrait);
		skillGenericCastBg.EnableStreaks(false);

		PlayerCard playerCard = gameObject.GetComponent<PlayerCard>();
		if(playerCard != null)
		{
			AvatarDisplayController avatarTransitioner = playerCard.GetComponentInChildren<AvatarDisplayController>();
			if(avatarTransitioner != null)
			{
				avatarTransitioner.StopAvatarAnimation();
			}
		}

		ApplySkill();
		ResetSkill();
	}

	protected override void ApplySkill ()
	{
		SkillManager skillManager = (FindObjectOfType(typeof(SkillManager)) as SkillManager);
		SkillData skillData = null;
		
		var subSkills = mUnitMasterSkill.GetSubSkillList();
		
		foreach (MSkillSubGroup currentSubSkill in subSkills){
			//apply each subSkill
			try{
				// A missing key throws, which is caught here, so that sub-skill is skipped with a
				// warning and the loop goes on.
				skillData = skillManager.SkillDataDict[currentSubSkill.SkillTypeId];
			}catch(System.Exception){
				D.Warn("Sub Skill Not Found in SkillCastGeneric.ApplySkill()");
				continue;
			}
			// FunctionName must name a type that Type.GetType can resolve. The Type object is
			// passed as the invoke target, which reflection ignores only for a static method.
			// Arguments go in as (sub-skill, this cast, skill data).
			System.Type type = System.Type.GetType(skillData.FunctionName);
			System.Reflection.MethodInfo method =  type.GetMethod("ApplyStatusToTypeID");
			method.Invoke(type, new object[3]{currentSubSkill, this, skillData});
		}
	}

	private void PlayCastingBackground(Tile.TileType tiletype)
	{
		skillGenericCastBg.EnableStreaks(true);

		// Tile types not listed here leave color null.
		string color = null;
		switch(tiletype)
		{
		case Tile.TileType.kGreen: color = "green"; break;
		case Tile.TileType.kRed: color = "red"; break;
		case Tile.TileType.kYellow: color = "yellow"; break;
		case Tile.TileType.kPurple: color = "purple"; break;
		case Tile.TileType.kBlue: color = "blue"; break;
		}

		UISprite castBG = skillGenericCastBg.castBG.GetComponent<UISprite>();

		skillGenericCastBg.castBG.GetComponent<UISpriteAnimation>().namePrefix = color;

		castBG.gameObject.SetActive(true);
	}

	private void PlayAvatarAnimIn(Tile.TileType tiletype)
	{
		PlayerCard playerCard = gameObject.GetComponent<PlayerCard>();
		if(playerCard != null)
		{
			AvatarDisplayController avatarTransitioner = playerCard.GetComponentInChildren<AvatarDisplayController>();
			if(avatarTransitioner != null)
			{
				// Only the five colored tile types set the in and out animation prefixes; any
				// other type passes nulls.
				string AnimationType = null;
				string OutAnimationType = null;
				
				switch(tiletype)
				{
				case Tile.TileType.kGreen: 
					AnimationType = "GREEN/GREEN_IN_"; 
					OutAnimationType = "GREEN/GREEN_OUT_"; 
					break;
				case Tile.TileType.kRed: 
					AnimationType = "RED/RED_IN_"; 
					OutAnimationType = "RED/RED_OUT_"; 
					break;
				case Tile.TileType.kYellow: 
					AnimationType = "YELLOW/YELLOW_IN_"; 
					OutAnimationType = "YELLOW/YELLOW_OUT_"; 
					break;
				case Tile.TileType.kPurple: 
					AnimationType = "PURPLE/PURPLE_IN_"; 
					OutAnimationType = "PURPLE/PURPLE_OUT_"; 
					break;
				case Tile.TileType.kBlue: 
					AnimationType = "BLUE/BLUE_IN_"; 
					OutAnimationType = "BLUE/BLUE_OUT_"; 
					break;
				}

				avatarTransitioner.PlayAvatarAnimation(AnimationType, OutAnimationType, 1.6f);
			}
		}
	}

	IEnumerator delay(float time)
	{
		yield return new WaitForSeconds(time);
		OnCastAnimationEnd();
	}
	#endregion
}
