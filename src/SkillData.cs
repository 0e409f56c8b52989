/// <summary>
/// Holds a skill's id and the type name used for reflective dispatch in SkillCastGeneric. It also
/// keeps text keys for the skill's name and description; Name and Description resolve these keys
/// through Text.Get in singular form on every read.
/// </summary>
public class SkillData
{
	int _id;
	string _functionName;
	string _description;

	string _skillName;

	public SkillData(){}
	public SkillData(int id, string functionName, string skillName, string description)
	{
		Id=id;
		_skillName=skillName;
		_functionName = functionName;
		_description = description;
	}
	
	public int Id
	{
		get
		{
			return _id;
		}
		set
		{
			_id=value;
		}
	}
	
	public string FunctionName
	{
		get
		{
			return _functionName;
		}
		set
		{
			_functionName=value;
		}
	}

	public string Description
	{
		get
		{
			return Text.Get(_description, TextSubjectVerbAgreement.SINGULAR);
		}
	}

	public string Name
	{
		get
		{
			return Text.Get(_skillName, TextSubjectVerbAgreement.SINGULAR);
		}
	}
}
