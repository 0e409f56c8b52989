/*
 * Enemy normal attack skill that runs in the attack sequence without interrupting the player,
 * takes the highest priority, and calls AttackNormal(1.0f) before the base StartSkill.
 */
using UnityEngine;

public class SkillNormalAttack : SkillEnemyBase {
	private SkillNormalAttack() {
		NeedToInterruptPlayer = false;
		TriggerType = SkillTrigger.AttackSequence; //takes highest precedence
	}
	
	// Use this for initialization
	void Awake () {
		Priority = int.MaxValue; //enemy normal attack always executes first
	}
	
	public override void Start() {
		base.Start();
	}
	
	// Update is called once per frame
	public override void Update () {
		base.Update();
	}
	
	public override void StartSkill() {
		controller.AttackNormal(1.0f);
		
		base.StartSkill();
	}
	
}
