/*
 * IComparer implementations that order SocialPlayer lists by last login, leader element and
 * attack, leader level, element, rarity, or HP. Returning -1 puts lhs first, so most orderings put
 * larger values first. Each comparer that reads the leader returns 0 when either leader is null,
 * so such players compare equal to every other player.
 */
using System.Collections.Generic;

class SortSocialPlayerByLastLogin : IComparer<SocialPlayer>
{
	public SortSocialPlayerByLastLogin() { }
	
	/// <summary>
	/// Newest login first: an lhs time of 200 against 100 returns -1.
	/// </summary>
	public int Compare(SocialPlayer lhs, SocialPlayer rhs)
	{
		if (lhs.lastLoginTime < rhs.lastLoginTime)
		{
			return 1;
		}
		// last played is greater than
		else if (lhs.lastLoginTime > rhs.lastLoginTime)
		{
			return -1;
		}
		else
		{
			return 0;
		}
	}
}

class SortSocialPlayerByElementAtk : IComparer<SocialPlayer>
{
	public SortSocialPlayerByElementAtk() { }
	
	public int Compare(SocialPlayer lhs, SocialPlayer rhs)
	{
		if (lhs.leader == null || rhs.leader == null) return 0;

		Unit lhsUnit = lhs.leader;
		Unit rhsUnit = rhs.leader;
		
		// Element order comes from GameUtility.CompareUnitElement, and attack only breaks ties
		// within one element, highest first.
		int order = GameUtility.CompareUnitElement(lhsUnit.getMetaUnit().UnitElement, rhsUnit.getMetaUnit().UnitElement);
		if (order != 0){
			return order;
		}
		
		if (lhsUnit.GetTotalAttack() > rhsUnit.GetTotalAttack()){
			return -1;
		}
		else if (lhsUnit.GetTotalAttack() < rhsUnit.GetTotalAttack()){
			return 1;
		}
		
		return 0;
	}
}

class SortSocialPlayerByLeaderLevel : IComparer<SocialPlayer>
{
	public SortSocialPlayerByLeaderLevel() { }
	
	public int Compare(SocialPlayer lhs, SocialPlayer rhs) 
	{
		if (lhs.leader == null || rhs.leader == null) return 0;

		Unit lhsUnit = lhs.leader;
		Unit rhsUnit = rhs.leader;

		// Higher leader level first; equal levels compare equal.
		if (lhsUnit.level > rhsUnit.level) return -1;
		if (lhsUnit.level < rhsUnit.level) return 1;

		return 0;
	}
}

class SortSocialPlayerByElement : IComparer<SocialPlayer>
{
	public SortSocialPlayerByElement() { }
	
	public int Compare(SocialPlayer lhs, SocialPlayer rhs)
	{
		if (lhs.leader == null || rhs.leader == null) return 0;
		
		MUnit lhsMUnit = lhs.leader.getMetaUnit();
		MUnit rhsMUnit = rhs.leader.getMetaUnit();

		int order = GameUtility.CompareUnitElement(lhsMUnit.UnitElement, rhsMUnit.UnitElement);
		if (order != 0){
			return order;
		}

		// Tier
		if (lhsMUnit.RarityTier > rhsMUnit.RarityTier)
		{
			return -1; // higher tier to the left
		}
		if (lhsMUnit.RarityTier < rhsMUnit.RarityTier)
		{
			return 1; // lower tier to the right
		}

		// Same element, same tier
		
		// if same metaunit then sort by level
		if (lhsMUnit.ID > rhsMUnit.ID) 
			return 1;
		// Within the same element and tier, the lower meta-unit ID comes first, then the lower
		// current level, the reverse of SortSocialPlayerByRarity's tie-break.
		if (lhsMUnit.ID < rhsMUnit.ID)
			return -1;
		
		// level
		if (lhs.leader.GetCurrentLevel() > rhs.leader.GetCurrentLevel()) return 1;
		if (lhs.leader.GetCurrentLevel() < rhs.leader.GetCurrentLevel()) return -1;

		return 0;
	}
}

class SortSocialPlayerByRarity : IComparer<SocialPlayer>
{
	public SortSocialPlayerByRarity() { }
	
	public int Compare(SocialPlayer lhs, SocialPlayer rhs)
	{
		if (lhs.leader == null || rhs.leader == null) return 0;
		
		MUnit lhsMUnit = lhs.leader.getMetaUnit();
		MUnit rhsMUnit = rhs.leader.getMetaUnit();
		
		// Tier
		if (lhsMUnit.RarityTier > rhsMUnit.RarityTier)
		{
			return -1; // higher tier to the left
		}
		if (lhsMUnit.RarityTier < rhsMUnit.RarityTier)
		{
			return 1; // lower tier to the right
		}

		// Element is consulted only after tier, the reverse of SortSocialPlayerByElement.
		int order = GameUtility.CompareUnitElement(lhsMUnit.UnitElement, rhsMUnit.UnitElement);
		if (order != 0){
			return order;
		}
		
		// Same tier, same element
		
		// if same metaunit then sort by level
		if (lhsMUnit.ID > rhsMUnit.ID) 
			return -1;
		// Ties go to the higher meta-unit ID first, then to the higher current level.
		if (lhsMUnit.ID < rhsMUnit.ID)
			return 1;
		
		// level
		if (lhs.leader.GetCurrentLevel() > rhs.leader.GetCurrentLevel()) return -1;
		if (lhs.leader.GetCurrentLevel() < rhs.leader.GetCurrentLevel()) return 1;

		return 0;
	}
}

class SortSocialPlayerByHP : IComparer<SocialPlayer>
{
	public SortSocialPlayerByHP() { }
	
	public int Compare(SocialPlayer lhs, SocialPlayer rhs)
	{
		if (lhs.leader == null || rhs.leader == null) return 0;
		
		// Highest total HP first.
		if (lhs.leader.GetTotalHP() < rhs.leader.GetTotalHP())
		{
			return 1;
		}
		if (lhs.leader.GetTotalHP() > rhs.leader.GetTotalHP())
		{
			return -1;
		}
		return 0;
	}
}
