/*
 * Instantly charges one skill on the assigned card when the chance roll passes at Init, and again
 * on each counter update while the effect is active. Only group-member targeting applies it. The
 * skill chosen is the first SkillBase component, in GetComponents order, whose energyToCharge is
 * not 1.
 */
using UnityEngine;

public class StatusEffectRefreshActiveSkills : StatusEffectBase
{
	public StatusEffectRefreshActiveSkills(): base()
	{
	}
	
	public static new void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
	{
		SkillManager.TargetType targetMode = (SkillManager.TargetType)skillSubGroup.TargetTypeId;
		
		
		switch(targetMode)
		{
		case SkillManager.TargetType.enumTargetTypeGroupMember:
			skillBase.ApplyStatusEffectToGroupMember(skillData, skillSubGroup);
			break;
		}
	}
	
	public override void Init ()
	{
		base.Init ();
		
		// Init gates on the chance roll rather than on IsEffectActive, so the first charge depends
		// only on IsEffectChanceProc.
		if(IsEffectChanceProc())
		{
			if(playerCardAssignee != null)
			{
				SkillCaster.AddToTargetList(this);
			}
			
			ApplyEffect();
		}
	}
	
	public override void UpdateCounters()
	{
		base.UpdateCounters();
		if(IsEffectActive(true))
		{
			ApplyEffect();
		}
		
	}
	
	private void ApplyEffect()
	{
		if(playerCardAssignee)
		{
			//gets the top skill that needs to be charged instantly
			SkillBase[] allSkillBases = playerCardAssignee.GetComponents<SkillBase>();			
			SkillBase topSkillBase = null;
			
			foreach(SkillBase skillBase in allSkillBases)
			{
				// Components with energyToCharge equal to 1 are skipped; if every one has it,
				// nothing is charged.
				if(skillBase.energyToCharge != 1)
				{
					topSkillBase = skillBase;
					break;
				}				
			}
			
			//after we get the top skill, instant charge it
			if(topSkillBase != null)
			{
				topSkillBase.InstantChargeSkill();
			}
		}
	}
	
	protected override void InitValidationLists()
	{
		listValidTargetEffectTypes = new System.Collections.Generic.List<SkillManager.TargetEffectType>();
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeAllElements);		
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeBlue);		
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeGreen);		
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypePurple);	
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeRed);		
		listValidTargetEffectTypes.Add(SkillManager.TargetEffectType.enumTargetEffectTypeYellow);		
	}
	
	public override void AddIconOnTray( string iconName = "" )
	{
		base.AddIconOnTray(string.Empty);
	}
}
