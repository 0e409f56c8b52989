/**
 * CustomBoundsUIDraggablePanel.cs
 * 
 * CustomBoundsUIDraggablePanel class Expand UIDraggablePanel class
 * for setting customized bounds size and center.
 * 
 * You can set bounds size and center what center is calulated from GameObject in DList
 * instead of mBounds from UIDraggablePanel.
 * mBounds is not fit our situation because our screen is not exceed by one GameObject.
 * So we have to modify bounds center value to get proper criteria.
 * 
 * Please, Change the value of the property from anywhere you want.
 */

using UnityEngine;

/// <summary>
/// Custom bounds U ID draggable panel.
/// </summary>
public class CustomBoundsUIDraggablePanel : UIDraggablePanel
{	
	/// <summary>
	/// Both default to zero, so bounds is a zero-size box at the origin until the properties are
	/// set.
	/// </summary>
	private Vector3 mBoundsSize		= Vector3.zero;
	private Vector3	mBoundsCenter	= Vector3.zero;
	
	/// <summary>
	/// Gets or sets the size of the bounds.
	/// </summary>
	/// <value>The size of the bounds.</value>
	public Vector3 BoundsSize
	{
		get
		{
			return mBoundsSize;
		}
		set
		{
			mBoundsSize = value;
		}
	}
	
	/// <summary>
	/// Gets or sets the bounds center.
	/// </summary>
	/// <value>The bounds center.</value>
	public Vector3 BoundsCenter
	{
		get
		{
			return mBoundsCenter;
		}
		set
		{
			mBoundsCenter = value;
		}
	}
	
	/// <summary>
	/// Gets the bounds.
	/// </summary>
	/// <value>The bounds.</value>
	public new Bounds bounds
	{
		get
		{
			// Built fresh on every read from the stored center and size. Because the property uses
			// new rather than override, only code holding a CustomBoundsUIDraggablePanel reference
			// sees it. Calls through a UIDraggablePanel reference still reach the base bounds.
			return new Bounds( mBoundsCenter, mBoundsSize );
		}
	}
}
