/*
 * Holds one boost's state: the time left, its type as both a name and a number, and the boosts
 * queued after it.
 */
using System;

[Serializable]
public sealed class BoostStatus
{
    /// <summary>
    /// negative value = infinite
    /// </summary>
    public int left_time;
    public string type_name;
    public int type;
    public bool has_boost_in_queue;
    public string[] boost_in_queue;

}
