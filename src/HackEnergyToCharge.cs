/*
 * Temporarily makes the first player card's non-leader skill chargeable with a single unit of
 * energy. The original value is kept so it can be put back.
 */
using UnityEngine;

public class HackEnergyToCharge : MonoBehaviour 
{
	int originalValue;
	BattleManager battleManager;
	SkillBase hackedSkill;
	/// <summary>
	/// The name matches the message TutorialController sends to its own object at step 0. It must
	/// run before RestoreHackedSkill, which relies on the saved skill and value.
	/// </summary>
	public void InitExtraTutorialBehavior()
	{
		battleManager = FindObjectOfType(typeof(BattleManager)) as BattleManager;
		PlayerCard card = battleManager.PlayerCardsList[0];
		hackedSkill = card.GetNonLeaderSkillBase();
		originalValue = hackedSkill.energyToCharge;
		hackedSkill.energyToCharge = 1;
	}

	public void RestoreHackedSkill()
	{
		hackedSkill.energyToCharge = originalValue;
	}
}
