/*
 * Input validator for a UIInput that accepts only digits and returns char 0 for anything else, so
 * the field takes no leading zero.
 */
using UnityEngine;

[RequireComponent(typeof(UIInput))]
public class AgeUIInputValidator : MonoBehaviour {
	// Use this for initialization
	void Start () {
		gameObject.GetComponent<UIInput>().validator = this.Validate;
	}
	
	private char Validate(string text, char ch)
	{
		// A '0' typed into an empty field is refused, so typing "05" leaves "5".
		if(ch == '0' && text.Length == 0)
		{
			return (char)0;
		}
		
		if( ch >= '0' && ch <= '9')
		{
			return ch;
		}
		
		return (char)0;
	}
}
