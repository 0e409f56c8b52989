/*
 * Holds one talent's ID, its name and description text, and its gold and point cost lists.
 * TalentManager builds it from the main talent table and later replaces the cost lists from the
 * separate cost tables.
 */
using System.Collections.Generic;

public class TalentData
{
    private int _id;
    private string _talentName;
    private string _description;

    private List<int> goldCost;
    private List<int> pointCost;

    /// <summary>
    /// Leaves both cost lists null; only the three-argument constructor starts them as empty lists.
    /// </summary>
    public TalentData()
    {

    }

    public TalentData(int id, string talentName, string description)
    {
        Id = id;
        _talentName = talentName;
        _description = description;

        goldCost = new List<int>();
        pointCost = new List<int>();
    }

    public int Id
    {
        get { return _id; }
        set { _id = value; }
    }

    public string Description
    {
        get
        {
            // The stored text is passed through Text.Get with singular agreement on every read
            // rather than returned as stored.
            return Text.Get(_description, TextSubjectVerbAgreement.SINGULAR);
        }
    }

    public string Name
    {
        get { return Text.Get(_talentName, TextSubjectVerbAgreement.SINGULAR); }
    }

    public List<int> GoldCost
    {
        get { return goldCost; }
        set { goldCost = value; }
    }

    public List<int> PointCost
    {
        get { return pointCost; }
        set { pointCost = value; }
    }
}
