using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// Hero skill that blocks the puzzle, plays a cast animation, then applies every sub-skill of its
/// master skill.
/// </summary>
public class SkillHeroCastGeneric : SkillBase
{
	private bool heroSkillStarted = false;

	public SkillHeroCastGeneric()
	{
	}
	
	public override void StartSkill()
	{
		base.StartSkill();
		if(confirmationPopup){
			PuzzleBlocker.Instance.SetBlockerActive(true, true);
			animator.StartSuperAnimation();
		}
		
		state = State.Animation;
		
		GenericCastAnimation();
	}
	
	/// <summary>
	/// Waits one frame so Update does not test the animation before it has had a chance to start
	/// playing.
	/// </summary>
	IEnumerator MagicDelay()
	{
		yield return new WaitForEndOfFrame();
		heroSkillStarted = true;
	}
	
	/**
	 * Moves the skill manager to the casting animation state, interrupts the puzzle
	 * and starts watching for the end of the skill animation.
	 **/
	private void GenericCastAnimation()
	{
		skillManager.NextState = SkillManager.SkillState.CastingAnimation;
		puzzle.PlaceInterruptState();
		StartCoroutine(MagicDelay());
	}

	//=============================================
	//	Below methods should be called at the end
	//	of animation
	//=============================================
	private void OnCastAnimationEnd()
	{
		skillManager.NextState = SkillManager.SkillState.CastingAnimationEnd;
		//Note: this needs to be called at the end of animation
		
		puzzle.LiftInterruptState();
		ApplySkill();
		ResetSkill();
	}
		
	/**
	 * A generic method to update status effect
	 **/
	protected override void ApplySkill()
	{
		// Each sub-skill's type name is resolved by reflection and its static ApplyStatusToTypeID
		// is called; a missing SkillTypeId only logs a warning and is skipped.
		SkillManager skillManager = (SkillManager)FindObjectOfType(typeof(SkillManager));
		SkillData skillData = null;
		
		List<MSkillSubGroup> subSkilllist = mUnitMasterSkill.GetSubSkillList();
		foreach (MSkillSubGroup subSkill in subSkilllist)
		{
			try
			{
				skillData = skillManager.SkillDataDict[subSkill.SkillTypeId];
			}
			catch (System.Exception)
			{
				D.Warn("Sub Skill Not Found in SkillCastGeneric.ApplySkill()");
				continue;
			}

			System.Type type = System.Type.GetType(skillData.FunctionName);
			MethodInfo mi = type.GetMethod("ApplyStatusToTypeID");
			mi.Invoke(type, new object[] {subSkill, this, skillData});
		}
	}

	public override void Update()
	{
		base.Update();
		// Runs once: the flag is cleared before the end handler so later frames do not apply the
		// skill again.
		if (heroSkillStarted && !animator.IsSkillAnimationPlaying())
		{
			heroSkillStarted = false;
			OnCastAnimationEnd();
			PuzzleBlocker.Instance.SetBlockerActive(false);
		}
	}
}
