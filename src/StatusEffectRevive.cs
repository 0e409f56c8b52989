/*
 * Lets a player survive a hit that would bring HP to zero or below by cutting the damage so 1 HP
 * is left, and reports the proc to the caster. Init turns a counter below 1 into -1 and registers
 * an active player-assigned effect with the caster. ApplyStatusToTypeID applies the effect for
 * both group-member and single-player targets.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatusEffectRevive : StatusEffectBase
{
		public StatusEffectRevive ()
		{
		}
		
		public static void ApplyStatusToTypeID (MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
		{
				// skill affects player ally, single member
				SkillManager.TargetType targetType = (SkillManager.TargetType)skillSubGroup.TargetTypeId;
		
				switch (targetType) {
						case SkillManager.TargetType.enumTargetTypeGroupMember:
						case SkillManager.TargetType.enumTargetTypeSinglePlayer:
								skillBase.ApplyStatusEffectToPlayerController (skillData, skillSubGroup);
								break;
				}
		}

		public override void Init ()
		{
				base.Init ();
		
				// A counter of 0 or below becomes -1.
				if (turnsLeft < 1) {
						turnsLeft = -1;
				}
				
				if (IsEffectActive (false) && playerAssignee) {
						SkillCaster.AddToTargetList (this);
				}
		}
		
		public override int PreProcessIncomingDamage (int baseDamage, GameObject dealer)
		{
				if (IsEffectActive (false) && playerAssignee != null) {
						// it will revive if it will kill you after this attack
						if (playerAssignee.GetCurrentHP () - baseDamage <= 0 ) {
						SkillCaster.AddToTargetProcListImmediate (this);
						baseDamage = playerAssignee.GetCurrentHP () - 1;
						
						// null to make sure reviving happens at least one time
						if (turnsLeft == -1) {
								turnsLeft = 1;
						}
						}
				}
		
				return baseDamage;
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
		/// Always uses the fixed "icon_1HP" icon, whatever the argument.
		/// </summary>
		public override void AddIconOnTray (string iconName = "")
		{
				base.AddIconOnTray ("icon_1HP");
		}
}
