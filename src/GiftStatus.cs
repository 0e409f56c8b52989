using System;

[Serializable]
public sealed class GiftStatus
{
    /// <summary>
    /// The times arrive as strings, while sending_cooldown is a whole number of seconds.
    /// </summary>
    public string received_time;
    public string sent_time;
    public int sent_amount;
    /// <summary>
    /// cool-down time (in seconds), after which you can send another gift.
    /// </summary>
    public int sending_cooldown;
    public int received_amount;
}
