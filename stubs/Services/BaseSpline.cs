/*
 * Stands in for the spline asset's BaseSpline; the game uses only its wrap modes.
 */

public class BaseSpline
{
	public enum SplineWrapMode
	{
		Once,
		Repeat,
		PingPong,
		Loop
	}
}
