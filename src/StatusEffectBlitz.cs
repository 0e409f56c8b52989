/*
 * Timed board effect that turns off gem matching for a number of seconds equal to the skill's turn
 * count. Init disables matching on the PuzzleMain holder and starts a coroutine that drives the
 * on-screen countdown and waits out the duration. It then restores matching, waits half a second,
 * rechecks combos and detaches itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StatusEffectBlitz : StatusEffectBase 
{
    /// <summary>
    /// Seconds of the blitz, copied from turnsLeft in Init; 3 turns means 3 seconds.
    /// </summary>
    float blitzDuration;

    public StatusEffectBlitz()
    {
    }

    static new public void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
    {
        // Only board targeting attaches this effect; other target types do nothing.
        SkillManager.TargetType targetType = (SkillManager.TargetType)skillSubGroup.TargetTypeId;
        switch(targetType)
        {
            case SkillManager.TargetType.enumTargetTypeBoard:
                skillBase.ApplyStatusEffectToBoard(skillData, skillSubGroup);
                break;
        }
    }

    protected override void InitValidationLists()
    {
        listValidTargetEffectTypes = new List<SkillManager.TargetEffectType>();
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeAllElements);
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeBlue);
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeGreen);
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypePurple);
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeRed);
        listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeYellow);
    }

    public override void Init () 
    {
        // Set before base.Init so the turn-counter callback is not raised.
        blockRepeatedHeroSkillUsage = false;
		base.Init();
        blitzDuration = turnsLeft;            
        // Nothing is disabled unless the holder is the puzzle board.
        if (puzzleAssignee)
        {
            puzzleAssignee._enableMatching = false;
            puzzleAssignee._disableDualPowerGemMatching = true;            
            StartCoroutine(WaitForBlitzDuration());
        }
    }

    IEnumerator WaitForBlitzDuration()
    {
        CountDowner countDown = FindObjectOfType(typeof(CountDowner)) as CountDowner;
        if((bool)countDown){
            // The countdown display is started only when a CountDowner exists in the scene.
            countDown.startTime = blitzDuration;
            countDown.StartCountDown();
        }
       
        yield return new WaitForSeconds(blitzDuration);
        if (puzzleAssignee)
        {
            puzzleAssignee._enableMatching = true;
            puzzleAssignee._disableDualPowerGemMatching = false;
            puzzleAssignee.RemovePuzzleWaitForMove();

            // Half-second gap after moves resume before combos are checked.
            yield return new WaitForSeconds(0.5f);   
            puzzleAssignee.DoComboCheck();
        }

        // The effect removes itself once the whole wait has finished.
        DetachStatusEffect();
    }
}
