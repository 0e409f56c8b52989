/// <summary>
/// Holds a deserialized response that carries a single Gacha entry.
/// </summary>
public sealed class DoGachaGetGachaDataResponse
{
	public Gacha gacha_type;
}
