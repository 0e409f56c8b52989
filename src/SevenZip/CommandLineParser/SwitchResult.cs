/*
 * Field record for one switch: ThereIs starts false and PostStrings starts as an empty list, while
 * the other fields keep their defaults.
 */
using System.Collections;

namespace SevenZip.CommandLineParser
{
	public class SwitchResult
	{
		public bool ThereIs;
		public bool WithMinus;
		public int PostCharIndex;
		public ArrayList PostStrings = new ArrayList();
		public SwitchResult()
		{
			ThereIs = false;
		}
	}
}
