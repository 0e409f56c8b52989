/*
 * Plain holders: CommandForm pairs a switch id with a post-string flag, and CommandSubCharsSet
 * pairs allowed characters with an empty-allowed flag.
 */
namespace SevenZip.CommandLineParser
{
	public class CommandForm
	{
		public string IDString = "";
		public bool PostStringMode = false;
		public CommandForm(string idString, bool postStringMode)
		{
			IDString = idString;
			PostStringMode = postStringMode;
		}
	}
	
	class CommandSubCharsSet
	{
		public string Chars = "";
		public bool EmptyAllowed = false;
		public CommandSubCharsSet()
		{
		}
	}
}
