/*
 * Hero skill that plays the cast animation and then applies the skill's configured sub-effects.
 * StartSkill may block the board and start the super animation, then stops the puzzle waiting for a
 * move and sets heroSkillStarted one frame later. Update waits for the skill animation to stop, then
 * applies the sub-skills, resets the skill, starts a delayed save and lifts the blocker; once the
 * cards' attack has run it gives the board back, unless no enemy is left (the win check goes on).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SkillHeroCastGeneric : SkillBase {
	
	bool heroSkillStarted = false;
	
	public SkillHeroCastGeneric ()
	{
	}
	
	public override void StartSkill()
	{		
		base.StartSkill();
		if (confirmationPopup)
		{
			PuzzleBlocker.Instance.SetBlockerActive(true, true);
			animator.StartSuperAnimation();
		}
		state = State.Animation;
		GenericCastAnimation();
	}
	
	private IEnumerator MagicDelay()
	{
		yield return new WaitForEndOfFrame();
		heroSkillStarted = true;
	}
	
	private void GenericCastAnimation()
	{
		skillManager.NextState = SkillManager.SkillState.CastingAnimation;
		puzzle.RemovePuzzleWaitForMove();
		base.StartCoroutine(MagicDelay());
	}
	
	private void OnCastAnimationEnd()
	{
		skillManager.NextState = SkillManager.SkillState.CastingAnimationEnd;
		ApplySkill();
		ResetSkill();
		base.StartCoroutine(AddInputAfterAttack());
		
		base.StartCoroutine(puzzle.DelayedSave());
	}
	
	// the sub-skills' attack starts as their effects start, from the next frame
	private IEnumerator AddInputAfterAttack()
	{
		do
		{
			yield return null;
		} while (puzzle.battleManager.PlayerCardsList.Exists((c) => c.IsAttacking()));
		if (!puzzle.waveManager.AreAllEnemiesDead())
			puzzle.AddInput();
	}
	

	
	protected override void ApplySkill()
	{
		SkillManager skillManager = FindObjectOfType(typeof(SkillManager)) as SkillManager;
		SkillData mSubSkillData = null;
		List<MSkillSubGroup> subSkillList = mUnitMasterSkill.GetSubSkillList();
		
		foreach (MSkillSubGroup subSkill in subSkillList)
		{
			try {
				// A sub-skill whose type id is missing from SkillDataDict is logged and skipped.
				mSubSkillData = skillManager.SkillDataDict[subSkill.SkillTypeId];
			}
			catch (System.Exception) {
				D.Warn("Sub Skill Not Found in SkillCastGeneric.ApplySkill()");
				continue;
			}
			// FunctionName names a type whose ApplyStatusToTypeID method is invoked by reflection
			// with the sub-skill, this skill and its data.
			Type classType = Type.GetType(mSubSkillData.FunctionName);
			var methodInfo = classType.GetMethod("ApplyStatusToTypeID");
			object[] args = { subSkill, this, mSubSkillData};
			
			methodInfo.Invoke(classType, args);
		}
	}

	// Update is called once per frame
	public override void Update()
	{
		base.Update();
		if (heroSkillStarted && !animator.IsSkillAnimationPlaying()) {
			heroSkillStarted = false;
			OnCastAnimationEnd();
			PuzzleBlocker.Instance.SetBlockerActive(false);
		}
	}
}
