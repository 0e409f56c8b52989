/*
 * Stands in for the iOS iPod music binding: there is no music player to listen to.
 */

public static class IPodHandler
{
	public static void RegisterUnityIPodCallbackListener()
	{
	}
}
