using UnityEngine;

//Since the charge->damage equation's changes over time,
//this hack changes the function
public class HackEnergyToCharge : MonoBehaviour {
    private int originalValue = 0;
    private BattleManager battleManager;
    private SkillBase hackedSkill;
	// Use this for initialization
	public void InitExtraTutorialBehavior () {
        // Assumes a BattleManager exists and the first player card has a non-leader skill.
        battleManager = FindObjectOfType(typeof(BattleManager)) as BattleManager;
        
        PlayerCard card = battleManager.PlayerCardsList[0];
        hackedSkill = card.GetNonLeaderSkillBase();
        // The original value is kept so RestoreHackedSkill can put it back. Calling
        // RestoreHackedSkill before Init sets a null skill.
        originalValue = hackedSkill.energyToCharge;
        // A charge cost of 1 lets the tutorial skill become ready almost at once.
        hackedSkill.energyToCharge = 1;
	}

    public void RestoreHackedSkill()
    {
        hackedSkill.energyToCharge = originalValue;
    }
	
}
