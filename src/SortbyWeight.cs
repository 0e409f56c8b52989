/*
 * Orders news (broadcast inbox messages) by the weight the server gives them, heaviest first;
 * equal weights keep the newest message (highest message ID) first.
 */
using System.Collections.Generic;

public class SortbyWeight : IComparer<InboxObject>
{
	public int Compare(InboxObject lhs, InboxObject rhs)
	{
		if (lhs.weight != rhs.weight)
		{
			return rhs.weight.CompareTo(lhs.weight);
		}
		return rhs.MessageID.CompareTo(lhs.MessageID);
	}
}
