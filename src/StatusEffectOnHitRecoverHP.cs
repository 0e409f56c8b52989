/*
 * Lets the player recover HP equal to each hit taken, half a second after the hit.
 * PreProcessIncomingDamage leaves the damage unchanged, but it queues the amount in m_damageTaken
 * and starts RecoverHP. RecoverHP heals by the oldest queued amount times m_factor and then
 * removes that entry. With m_factor at 1, a 120-damage hit is healed back as 120 HP.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StatusEffectOnHitRecoverHP : StatusEffectBase
{
	public List<int> m_damageTaken = new List<int>();

	private float m_factor = 1f; // percentage of HP recovered

	/// <summary>
	/// Only group-member target ids attach it, and it goes on the player controller rather than on
	/// the member.
	/// </summary>
	public static void ApplyStatusToTypeID(MSkillSubGroup skillSubGroup, SkillBase skillBase, SkillData skillData)
	{
		SkillManager.TargetType targetType = (SkillManager.TargetType)skillSubGroup.TargetTypeId;

		switch (targetType)
		{
			case SkillManager.TargetType.enumTargetTypeGroupMember:
				skillBase.ApplyStatusEffectToPlayerController(skillData, skillSubGroup);
				break;
		}
	}

	public override void Init()
	{
		base.Init();
	}

	/// <summary>
	/// Left empty, so the base Update does not run.
	/// </summary>
	public override void Update()
	{
		
	}

	public override int PreProcessIncomingDamage(int baseDamage, GameObject dealer)
	{
		if (IsEffectActive())
		{
			D.Log.Invoke(string.Format("OnHitRecoverHP: appending {0} damage to damage list", baseDamage));
			m_damageTaken.Add(baseDamage);
			// Each hit starts its own coroutine, and each coroutine heals only the front entry of
			// the queue, so heals follow hit order.
			StartCoroutine("RecoverHP");
		}

		return baseDamage;
	}

	private IEnumerator RecoverHP()
	{
		// Wait a few seconds before recording
		yield return new WaitForSeconds(0.5f);

		// There is no heal when the queue is empty or the player is already at 0 HP; in that case
		// the queued amount stays in the list.
		if (m_damageTaken.Count == 0 || playerAssignee.GetCurrentHP() <= 0)
		{
			yield break;
		}

		// The cast truncates: with m_factor 0.5, a 75-damage hit heals 37.
		int recoverHP = (int)(m_damageTaken[0] * m_factor);

		playerAssignee.ApplyHeal(recoverHP);
		m_damageTaken.RemoveAt(0);

		yield return null;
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
}
