/*
 * Boss unit that looks up its mob group in the "boss_group" meta data by the inherited gi value,
 * and uses the same name as its file name.
 */
using EvbeDor;

public class BossUnit : MobUnit
{
	public BossUnit(string formula, uint unitId, uint groupId) 
		: base(formula, unitId, groupId)
	{
	}
	
	public override MMobGroup GetMobGroup()
	{
		return (MMobGroup)GameLoader.Instance.MetaDataManager.GetMetaObject(gi, "boss_group");
	}
	
	public override string GetFileName()
	{
		return "boss_group";
	}
}
