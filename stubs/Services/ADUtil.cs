/*
 * Stands in for the enums of the ADUtil native plug-in that its bridge (ADUtilServiceBinding, in
 * src) passes around. The bridge itself talks to the native side through AndroidJavaObject.
 */

public enum ADRemoteNotificationType
{
	None
}

public enum ADUIInterfaceOrientation
{
}
