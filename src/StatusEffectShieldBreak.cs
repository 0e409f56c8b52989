/*
 * When initialised on an enemy, removes any StatusEffectShield it carries. The effect does nothing
 * when it is not assigned to an enemy or the enemy has no shield.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatusEffectShieldBreak : StatusEffectBase
{
		public StatusEffectShieldBreak ()
		{
		}

		public override void Init ()
		{
				base.Init ();

				if (enemyAssignee == null) {
						return;
				}

				StatusEffectShield shield = enemyAssignee.GetComponent <StatusEffectShield> ();

				if (shield == null) {
						return;
				}

				// Going through the shield's own detach also clears the shield reference held by
				// the enemy skill that cast it.
				shield.DetachStatusEffect ();
		}

		/// <summary>
		/// Accepts the all-elements target effect and each single colour.
		/// </summary>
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
}
