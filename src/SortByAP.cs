/// <summary>
/// Compares AttackTypeAndPower values by attackPower, so a sort using it places the highest power
/// first.
/// </summary>
internal class SortByAP : System.Collections.Generic.IComparer<PuzzleHint.AttackTypeAndPower>
{
    public SortByAP()
    { }
    public int Compare(PuzzleHint.AttackTypeAndPower lhs, PuzzleHint.AttackTypeAndPower rhs)
    {
		// Signs are inverted for descending order: comparing 5 with 3 returns -1, so 5 comes
		// first.
		if(lhs.attackPower < rhs.attackPower) return 1;
		if(lhs.attackPower > rhs.attackPower) return -1;
		return 0;
    }
}
