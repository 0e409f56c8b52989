/*
 * Holds a public list of unsigned integers named units, nothing more.
 */
using System.Collections.Generic;

public sealed class DoGachaGetUnitResponse
{
    public List<uint> units;
}
