/*
 * Maps string keys to Gacha values in one public dictionary.
 */
using System.Collections.Generic;

public sealed class GetGachaDataResponse
{    
    public Dictionary<string, Gacha> gacha_list;
}
