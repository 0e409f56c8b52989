/*
 * Orders Gacha objects by ascending ID for use with sorting.
 */
using System.Collections;
using System.Collections.Generic;

class SortGachaByID : IComparer<Gacha>
{
	public int Compare(Gacha lhs, Gacha rhs)
	{
		if (lhs.ID > rhs.ID)
			return 1;
		if (lhs.ID < rhs.ID)
			return -1;
		return 0;
	}
}
