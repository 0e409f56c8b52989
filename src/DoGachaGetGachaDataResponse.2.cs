/// <summary>
/// Holds a single Gacha value in a public gacha_type field.
/// </summary>
public sealed class DoGachaGetGachaDataResponse
{
    public Gacha gacha_type;
}
