/*
 * One row of the UI_AnchorPoint table (GameUtility.LoadAnchorPointFromDisk): where and how large a
 * unit's picture sits in its UI frame. PrefabAnchorPoint holds the same four values as a component
 * on a prefab; this is the plain value read from the table.
 */
public struct CustomAnchorPoint
{
	public float x;
	public float y;
	public float scaleX;
	public float scaleY;
}
