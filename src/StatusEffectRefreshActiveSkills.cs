/*
 * Instantly charges one skill on the assigned player card. The charge happens once in Init if the
 * chance roll succeeds, and again on every counter update while the effect is active.
 * ApplyStatusToTypeID applies the effect only for the group-member target type.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatusEffectRefreshActiveSkills : StatusEffectBase
{
		public StatusEffectRefreshActiveSkills ()
		{
		}
		
		public static void ApplyStatusToTypeID (MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
		{
				SkillManager.TargetType targetType = (SkillManager.TargetType)skillSubGroup.TargetTypeId;
		
				// Any other target type falls through, and nothing is applied.
				switch (targetType) {
						case SkillManager.TargetType.enumTargetTypeGroupMember:
								skillBase.ApplyStatusEffectToGroupMember (skillData, skillSubGroup);				
								break;
				}
		}
		
		public override void Init ()
		{
				base.Init ();			
				// If the chance roll fails, the effect neither registers with the caster nor
				// charges anything.
				if (IsEffectChanceProc ()) {
						if (playerCardAssignee != null) {
								SkillCaster.AddToTargetList (this);						
						}
						
						ApplyEffect ();
				}				
		}
		
		public override void UpdateCounters ()
		{
				base.UpdateCounters ();
				
				if (IsEffectActive (true)) {
						ApplyEffect ();	
				}
		}
		
		/// <summary>
		/// Takes the first SkillBase, in GetComponents order, whose energyToCharge is not 1. If
		/// every skill has 1, or there are none, nothing is charged.
		/// </summary>
		void ApplyEffect ()
		{		
				// assumption: player only have 1 skill casting or active or flawless charging skill
				if (playerCardAssignee) {
						SkillBase [] bases = playerCardAssignee.GetComponents <SkillBase> ();
						SkillBase baseResult = null;					
						foreach (SkillBase temp in bases) {
								if (temp.energyToCharge != 1) {
										baseResult = temp;
										break;
								}
						}
						
						if (baseResult != null) {
								baseResult.InstantChargeSkill ();
						}
				}
		}

		protected	override void InitValidationLists ()
		{
				listValidTargetEffectTypes = new List<SkillManager.TargetEffectType> ();
				
				listValidTargetEffectTypes.Add (SkillManager.TargetEffectType.enumTargetEffectTypeAllElements);
				listValidTargetEffectTypes.Add (SkillManager.TargetEffectType.enumTargetEffectTypeBlue);
				listValidTargetEffectTypes.Add (SkillManager.TargetEffectType.enumTargetEffectTypeGreen);
				listValidTargetEffectTypes.Add (SkillManager.TargetEffectType.enumTargetEffectTypePurple);
				listValidTargetEffectTypes.Add (SkillManager.TargetEffectType.enumTargetEffectTypeRed);
				listValidTargetEffectTypes.Add (SkillManager.TargetEffectType.enumTargetEffectTypeYellow);
		}

		/// <summary>
		/// Always passes an empty name, whatever the caller supplies.
		/// </summary>
		public override void AddIconOnTray (string iconName = "")
		{
				base.AddIconOnTray ("");
		}
}
