/*
 * Holds a deserialized response listing unit IDs as unsigned integers.
 */
using System.Collections.Generic;

public sealed class DoGachaGetUnitResponse
{
	public List<uint> units;
}
