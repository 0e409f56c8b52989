/*
 * Field-only data holder: id, localization file name, base URL, two upload deltas and version
 * string.
 */
using System;
using EvbeDor;

public sealed class ConfigData
{
	public Int32 _id;
	public String localization_file_name;
	public String dlc_base_url;
	public Int32 game_state_upload_delta;
	public Int32 logs_upload_delta;
	public String live_version;

	public ConfigData ()
	{
	}
}
