/*
 * Holds three unsigned integer fields from a hero power purchase response.
 */
using JsonFx.Json;
using UnityEngine;

public sealed class HeroPowerPurchaseResponse
{
	public uint _id;
	public uint dp;
	public uint hpg;
}
