/// <summary>
/// Holds a skill's id, its function name and its untranslated name and description strings. Name
/// and Description pass through Text.Get with singular agreement on every read, and only Id and
/// FunctionName can be changed.
/// </summary>
public class SkillData {
	
	private int _id;
	private string _functionName;
	private string _description;
	private string _skillName;
	
	public SkillData(int id, string functionName, string skillName, string description)
	{
		Id = id;
		_skillName = skillName;
		_functionName = functionName;
		_description = description;
	}
	
	public int Id
	{
		get {
			return _id;
		}
		set {
			_id = value;
		}
	}
	
	public string FunctionName
	{
		get {
			return _functionName;
		}
		set {
			_functionName = value;
		}
	}
	
	public string Description
	{
		get {
			return Text.Get(_description, TextSubjectVerbAgreement.SINGULAR);
		}
	}
	
	public string Name
	{
		get {
			return Text.Get(_skillName, TextSubjectVerbAgreement.SINGULAR);
		}
	}
}
