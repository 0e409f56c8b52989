/*
 * Raises a squad member's outgoing damage by attackPercentage while active, and shows a proc when
 * the boost follows a tile of the configured color. ApplyEffect subscribes IsRallying to the
 * card's IsRallying delegate, which the card calls with a tile type. IsRallying sets the
 * mIsRallying latch when the tile matches the color in skillSubGroup.Others. The next
 * PreProcessOutGoingDamage clears the latch and queues the proc display. The multiplier itself
 * applies to every outgoing hit while the effect is active, matched color or not.
 */
using System.Collections.Generic;
using UnityEngine;

public class StatusEffectRally : StatusEffectBase
{
	private bool mIsRallying;

	public static void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
	{
		SkillManager.TargetType targetType = (SkillManager.TargetType)skillSubGroup.TargetTypeId;

		switch (targetType)
		{
			case SkillManager.TargetType.enumTargetTypeGroupMember:
				skillBase.ApplyStatusEffectToGroupMember(skillData, skillSubGroup);
				break;
		}
	}

	public override void Init()
	{
		base.Init();

		if (IsEffectActive(false))
		{
			if (playerCardAssignee != null)
			{
				SkillCaster.AddToTargetList(this);
			}
			// ApplyEffect runs here and again on every counter update, each time removing the
			// handler and adding it back with += while the effect is active.
			ApplyEffect();
		}
	}

	public override void UpdateCounters()
	{
		base.UpdateCounters();
		ApplyEffect();
	}

	private void ApplyEffect()
	{
		if (playerCardAssignee)
		{
			playerCardAssignee.IsRallying -= IsRallying;
		}
		if (IsEffectActive() && playerCardAssignee)
		{
			playerCardAssignee.IsRallying += IsRallying;
		}
	}

	public override int PreProcessOutGoingDamage(int baseDamage)
	{
		if (!IsEffectActive())
		{
			return base.PreProcessOutGoingDamage(baseDamage);
		}

		if (mIsRallying)
		{
			mIsRallying = false;
			if (playerCardAssignee)
			{
				SkillCaster.AddToTargetProcListImmediate(this);
			}
		}

		// The cast truncates: attackPercentage 30 on 101 damage gives (int)131.3 = 131.
		return (int) (baseDamage * (attackPercentage / 100f + 1));
	}

	private bool IsRallying(Tile.TileType tileType)
	{
		// Others holds a TargetEffectType value. Any value other than the five colors, such as all
		// elements, counts every tile as a match.
		SkillManager.TargetEffectType tType = (SkillManager.TargetEffectType)skillSubGroup.Others;
		bool isRallying = false;

		switch (tType)
		{
			case SkillManager.TargetEffectType.enumTargetEffectTypeGreen:
				if (tileType == Tile.TileType.kGreen)
				{
					isRallying = true;
				}
				break;
			case SkillManager.TargetEffectType.enumTargetEffectTypeRed:
				if (tileType == Tile.TileType.kRed)
				{
					isRallying = true;
				}
				break;
			case SkillManager.TargetEffectType.enumTargetEffectTypeBlue:
				if (tileType == Tile.TileType.kBlue)
				{
					isRallying = true;
				}
				break;
			case SkillManager.TargetEffectType.enumTargetEffectTypePurple:
				if (tileType == Tile.TileType.kPurple)
				{
					isRallying = true;
				}
				break;
			case SkillManager.TargetEffectType.enumTargetEffectTypeYellow:
				if (tileType == Tile.TileType.kYellow)
				{
					isRallying = true;
				}
				break;
			default:
				isRallying = true;
				break;
		}

		// The OR keeps the latch set until the next outgoing damage consumes it, even if later
		// tiles don't match.
		mIsRallying |= isRallying;
		return isRallying;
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

	public override void AddIconOnTray(string iconName = "")
	{
		base.AddIconOnTray("icon_XYgems_attack");
	}
}
