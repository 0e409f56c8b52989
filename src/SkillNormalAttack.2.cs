using UnityEngine;

public class SkillNormalAttack : SkillEnemyBase
{
	/// <summary>
	/// Normal attack does not interrupt the player and carries the highest Priority number of the
	/// enemy skills.
	/// </summary>
	private SkillNormalAttack() { NeedToInterruptPlayer = false; TriggerType = SkillTrigger.AttackSequence; }

	// Use this for initialization
	public override void Start () {
		base.Start ();
		Priority = int.MaxValue;
	}
	
	// Update is called once per frame
	public override void Update () {
		base.Update();
	}
	
	public override void StartSkill()
	{
		// The attack is issued before the base StartSkill runs, at full damage.
		controller.AttackNormal(1.0f);
		base.StartSkill();
	}
}
