/*
 * Holds a deserialized response that maps string keys to Gacha entries.
 */
using System.Collections.Generic;

public sealed class GetGachaDataResponse
{
	public Dictionary<string, Gacha> gacha_list;
}
