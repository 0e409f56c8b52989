using System;
using UnityEngine;
using EvbeDor;
using System.Collections.Generic;

public class Utilities
{
    public static int designedWidth = 640;
    public static int designedHeight = 960;
	
    //To get the red, green, blue values fran a hex color
    public static RGB GetRGB(int colorInHex)
    {
        // Only the low 24 bits are read; e.g. 0x336699 gives R 51, G 102, B 153.
        RGB rgb;
        rgb.R = (colorInHex & 0xff0000) >> 16;
        rgb.G = (colorInHex & 0x00ff00) >> 8;
        rgb.B = (colorInHex & 0x0000ff);
        return rgb;
    }

    public static Dictionary<string, string> GetDictionaryFromQueryString(string sParams)
    {
        string[] sPars = sParams.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries);
        Dictionary<string, string> params_ = new Dictionary<string, string>();
        for (int i = 0; i < sPars.Length; i++)
        {
            // Split at the first '=' only, so a value keeps its own '='; a pair without one gets an empty value.
            string[] sObj = sPars[i].Split(new char[] { '=' }, 2);
            // A repeated key takes the last value; values are stored as given and are not URL-decoded.
            params_[sObj[0]] = sObj.Length > 1 ? sObj[1] : string.Empty;
        }
        return params_;
    }

    public static bool IsFXSupported()
    {
        return false;
    }
    public static string FormattedTimeSince(long timestamp, bool isExpiredTime)
	{
		DateTime moment = EvbeDor.EvbeDorUtilities.ConvertFromUnixTimestamp(timestamp);
		DateTime utcNow = DateTime.UtcNow;
		// For an expiry time the sign is flipped, so a future moment counts as positive.
		long elapsed = (long)(utcNow - moment).TotalSeconds;
		string suffix = ((!isExpiredTime) ? " ago" : " later");
		if (isExpiredTime)
		{
			elapsed *= -1L;
			if (elapsed < 0)
			{
				elapsed *= -1L;
				suffix = " ago";
			}
		}
		if (elapsed < 60)
		{
			if (elapsed == 0)
			{
				return "Just now";
			}
			return elapsed + " second" + ((elapsed <= 1) ? string.Empty : "s") + suffix;
		}
		// E.g. 150 s: 150 / 60 truncates to 2, giving "2 minutes ago".
		if (elapsed < 3600)
		{
			elapsed /= 60;
			return elapsed + " minute" + ((elapsed <= 1) ? string.Empty : "s") + suffix;
		}
		if (elapsed < 86400)
		{
			elapsed /= 3600;
			return elapsed + " hour" + ((elapsed <= 1) ? string.Empty : "s") + suffix;
		}
		if (elapsed < 604800)
		{
			elapsed /= 86400;
			return elapsed + " day" + ((elapsed <= 1) ? string.Empty : "s") + suffix;
		}
		// Months count as 30 days, so weeks top out at "4 weeks"; past 180 days the date is shown
		// instead.
		if (elapsed < 2592000L)
		{
			elapsed /= 604800;
			return elapsed + " week" + ((elapsed <= 1) ? string.Empty : "s") + suffix;
		}
		if (elapsed < 15552000L)
		{
			elapsed /= 2592000;
			return elapsed + " month" + ((elapsed <= 1) ? string.Empty : "s") + suffix;
		}
		return moment.ToString("dd/MM/yyyy");
	}
	
	/// <summary>
	/// To Center the UILabel, Sprite and UILabel together, makes use of the transforms' local scale for computation
	/// </summary>
	/// <param name='background'>
	/// Determine the center position if centerOnScreen is false.
	/// </param>
	/// <param name='label1Obj'>
	/// UILabel in front of sprite
	/// </param>
	/// <param name='spriteObj'>
	/// Sprite in between of 2 UILabel
	/// </param>
	/// <param name='label2Obj'>
	/// Optional. UILabel behind of Sprite
	/// </param>
	/// <param name='spacing'>
	/// Spacing in between of UILabel.
	/// </param>
	/// <param name='centerOnScreen'>
	/// If false. the center will be based on the background.
	/// </param>
	public static void CenterUI (GameObject background, GameObject label1Obj, GameObject spriteObj, GameObject label2Obj, float spacing = 5f, bool centerOnScreen = true)
	{
		// Background and sprite widths come from localScale.x alone; label widths are the printed
		// text width times localScale.x.
		float backgroundWidth = 0;
		float spriteGUIWidth = 0;
		float label1Width = 0;
		float label2Width = 0;	
		
		if(label1Obj != null)
		{
			UILabel label1Component = label1Obj.GetComponent<UILabel>();
            label1Width = label1Component.font.CalculatePrintedSize(label1Component.text, true, UIFont.SymbolStyle.None).x * label1Obj.transform.localScale.x;
		}
		
		if(background != null)
		{
			backgroundWidth = background.transform.localScale.x;
		}
		
		if(label2Obj != null)
		{
			UILabel label2Component = label2Obj.GetComponent<UILabel>();
			label2Width = label2Component.font.CalculatePrintedSize(label2Component.text, true, UIFont.SymbolStyle.None).x * label2Obj.transform.localScale.x;
		}
		
		if(spriteObj != null)
		{
			spriteGUIWidth = spriteObj.transform.localScale.x;
		}
		
		// spacing is only added before label2, and counts in totalWidth when it is.
		float totalWidth = label1Width + label2Width + spriteGUIWidth + ((label2Obj != null && (label1Obj != null || spriteObj != null)) ? spacing : 0f);
		float xPosition = 0f;
		
		// E.g. a total of 100 gives x = -50; with centerOnScreen false and a background of 200, x
		// = -(100 + 200) / 2 = -150.
		if(centerOnScreen)
		{
			xPosition = -(totalWidth / 2f);
		}
		else
		{
			xPosition = -(totalWidth+backgroundWidth)/2f;
		}

		if(label1Obj != null)
		{
        	label1Obj.transform.localPosition = new Vector3(xPosition, label1Obj.transform.localPosition.y, label1Obj.transform.localPosition.z);
		}				
		
		if(spriteObj != null)
		{
			// The sprite follows label1 with no spacing; without label1 it starts at xPosition.
			spriteObj.transform.localPosition = label1Obj != null ? new Vector3(label1Obj.transform.localPosition.x + label1Width, spriteObj.transform.localPosition.y, spriteObj.transform.localPosition.z)
				                                                   : new Vector3(xPosition, spriteObj.transform.localPosition.y, spriteObj.transform.localPosition.z);
		}
				
		if(label2Obj != null)
		{
			if(label1Obj != null)
			{
				// spriteGUIWidth is 0 when there is no sprite, so label2 then sits label1Width +
				// spacing after label1.
				label2Obj.transform.localPosition = new Vector3(label1Obj.transform.localPosition.x + label1Width + spriteGUIWidth + spacing, label2Obj.transform.localPosition.y, label2Obj.transform.localPosition.z);		
			}
			else if(spriteObj != null)
			{
				label2Obj.transform.localPosition = new Vector3(spriteObj.transform.localPosition.x + spriteGUIWidth + spacing, label2Obj.transform.localPosition.y, label2Obj.transform.localPosition.z);
			}
		}
		
	}
}
