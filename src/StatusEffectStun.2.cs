/*
 * While active, each counter update sets DisableTurns on the assigned enemy; the tray icon is
 * added at Init.
 */
using UnityEngine;

public class StatusEffectStun : StatusEffectBase {
	public StatusEffectStun(): base()
	{
	}
	
	public override void Init ()
	{
		base.Init();
		
		AddIconOnTray(string.Empty);			
	}
	
	public override void Update()
	{
	}
	
	public override void UpdateCounters()
	{
		base.UpdateCounters();
		if(IsEffectActive(true) && enemyAssignee != null)
		{
			enemyAssignee.DisableTurns = true;
		}
	}
}
