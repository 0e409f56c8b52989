/*
 * Shows integralValue in the attached UILabel between prefix and suffix, so prefix "x" and value
 * 12 read "x12". Start writes the text once. Setting IntValue stores the value and rewrites the
 * text, fetching the label first if Start has not run yet.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class UILabelAsNumber : MonoBehaviour
{
	UILabel label = null;

	public int integralValue = 0;

	public string prefix = string.Empty;

	public string suffix = string.Empty;

	public int IntValue
	{
		get
		{
			return integralValue;
		}
		set
		{
			integralValue = value;

			if ( label == null )
			{
				label = GetComponent< UILabel >( );
			}
	
			if ( label != null )
			{
				label.text = prefix + integralValue.ToString( ) + suffix;
			}
		}
	}

	// Use this for initialization
	void Start( ) 
	{
		label = GetComponent< UILabel >( );
	
		if ( label != null )
		{
			label.text = prefix + integralValue.ToString( ) + suffix;
		}
	}
}
