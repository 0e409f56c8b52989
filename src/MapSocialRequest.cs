/*
 * Field-only data holder pairing a name with a social id and type.
 */
using System;
using EvbeDor;

public sealed class MapSocialRequest
{
	public String name;
	public String social_id ;
	public TYPE_SOCIAL social_type;


	public MapSocialRequest ()
	{
	}
}
