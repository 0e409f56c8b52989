/*
 * Boss-group record that reuses the mob-group fields and serialization unchanged, but is stored in
 * its own boss_group table.
 */
using System.Collections.Generic;
using EvbeDor;

public class MBossGroup : MMobGroup
{
	public MBossGroup() : base() {}

	/// <summary>
	/// Adds no fields, so both directions defer entirely to MMobGroup.
	/// </summary>
	public override void FromDict(DictionaryExtended info)
	{
		base.FromDict(info);
	}

	public override Dictionary<string, object> ToDict()
	{
		Dictionary<string, object> info = base.ToDict();

		return info;
	}

	public uint BossId { get { return mob_id; } }

	public override string getTableName() {
		return "boss_group";
	}
}
