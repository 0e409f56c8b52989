/*
 * Makes a player card's attacks hit every enemy and raises its outgoing damage by
 * attackPercentage. Init destroys the component when the skill's colour target does not match the
 * card's colour. Otherwise it registers with the caster and sets IsAttackingAll, and each counter
 * update sets that flag again. PreProcessOutGoingDamage scales the damage and reports the proc.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatusEffectSingleToMulti : StatusEffectBase
{
		public StatusEffectSingleToMulti ()
		{
		}

		public static void ApplyStatusToTypeID (MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
		{
				// skill affects player single member (self) or one color with group
				SkillManager.TargetType targetType = (SkillManager.TargetType)skillSubGroup.TargetTypeId;
		
				// A single-player target applies to the casting skill's own card; any type other
				// than the two handled here does nothing.
				switch (targetType) {
						case SkillManager.TargetType.enumTargetTypeSinglePlayer:
								skillBase.ApplyStatusEffectToPlayer (skillData, skillSubGroup, skillBase.GetComponent <PlayerCard> ()  );
								break;
						case SkillManager.TargetType.enumTargetTypeGroupMember:
								skillBase.ApplyStatusEffectToGroupMember (skillData, skillSubGroup);
								break;
				}
		}

		public override void Init ()
		{
				base.Init ();

				// Returning right after Destroy keeps a mismatched effect from registering or
				// applying anything.
				if (!IsModified ()) {
						Destroy (this);
						return;
				}

				if (IsEffectActive (false)) {
						if (playerCardAssignee != null) {
								SkillCaster.AddToTargetList  (this);
						}
			
						ApplyEffect ();
				}				
		}
		
		public override void UpdateCounters ()
		{
				base.UpdateCounters ();
				// ApplyEffect checks whether the effect is active itself, so calling it here on
				// every update is harmless once the effect has ended.
				ApplyEffect ();
		}
		
		void ApplyEffect ()
		{		
				if (IsEffectActive (true) && playerCardAssignee) {
						// Only ever sets the flag to true; nothing here clears it.
						playerCardAssignee.IsAttackingAll = true;
				}
		}
		
		public override int PreProcessOutGoingDamage (int baseDamage)
		{
				if (!IsEffectActive (true)) {
						return base.PreProcessOutGoingDamage (baseDamage);
				}
	
				SkillCaster.AddToTargetProcListImmediate (this);
				// 200 damage at attackPercentage 50 gives 200 × 1.5 = 300; the int cast truncates,
				// so 101 × 1.25 = 126.25 gives 126.
				return (int)(baseDamage * ((attackPercentage / 100f) + 1));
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
		/// Returns false when there is no card. A colour target passes only when the card has that
		/// tile type, and any other target type, including all elements, passes.
		/// </summary>
		bool IsModified ()
		{
				SkillManager.TargetEffectType target = (SkillManager.TargetEffectType)skillSubGroup.AffectTargetId;
		
				if (playerCardAssignee == null ) {
						return false;
				}
		
				bool success = false;
		
				switch (target) {
						case SkillManager.TargetEffectType.enumTargetEffectTypeGreen:
								if (playerCardAssignee._type == Tile.TileType.kGreen) {
										success = true;
								}
								break;
						case SkillManager.TargetEffectType.enumTargetEffectTypeRed:
								if (playerCardAssignee._type == Tile.TileType.kRed) {
										success = true;
								}
								break;
						case SkillManager.TargetEffectType.enumTargetEffectTypeBlue:
								if (playerCardAssignee._type == Tile.TileType.kBlue) {
										success = true;
								}
								break;
						case SkillManager.TargetEffectType.enumTargetEffectTypePurple:
								if (playerCardAssignee._type == Tile.TileType.kPurple) {
										success = true;
								}
								break;
						case SkillManager.TargetEffectType.enumTargetEffectTypeYellow:
								if (playerCardAssignee._type == Tile.TileType.kYellow) {
										success = true;
								}
								break;
						default:
								success = true;
								break;
				}
		
				return success;
		}

		public override void AddIconOnTray (string iconName = "")
		{
				// The suffix comes from the caster card's colour, so kRed gives "AoE_red".
				string spriteName = "AoE_";
		
				PlayerCard playerCard = SkillCaster.GetComponent <PlayerCard> ();
				Tile.TileType playerType = playerCard != null ? playerCard.Type : Tile.TileType.kEmpty;
		
				switch (playerType) {
						case Tile.TileType.kRed:
								spriteName += "red";
								break;
						case Tile.TileType.kBlue:
								spriteName += "blue";
								break;
						case Tile.TileType.kGreen:
								spriteName += "green";
								break;
						case Tile.TileType.kYellow:
								spriteName += "yellow";
								break;
						case Tile.TileType.kPurple:
								spriteName += "purple";
								break;
						// With no card, or any other type, no icon is added.
						default:
								return;
				}
		
				base.AddIconOnTray (spriteName);
		}
}
