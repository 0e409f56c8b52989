/*
 * Orders Gacha values by ascending ID when passed to list sorting.
 */
using System.Collections.Generic;

internal class SortGachaByID : IComparer<Gacha>
{
    // Sort gacha by id properties
	public int Compare(Gacha lhs, Gacha rhs)
	{
        // For example, IDs 5 and 3 give 1; equal IDs give 0.
        if(lhs.ID > rhs.ID)
        {
            return 1;
        }

        else if(lhs.ID < rhs.ID)
        {
            return -1;
        }
        else
        {
            return 0;
        }
	}
}
