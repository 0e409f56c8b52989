/*
 * A colour split into its red, green and blue bytes (0 to 255), as Utilities.GetRGB returns it.
 */
public struct RGB
{
	public int R;
	public int G;
	public int B;
}
