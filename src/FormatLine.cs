/*
 * Lays out a list of widgets as one horizontal row each frame, with a fixed gap between
 * neighbours. The row's left edge, right edge or centre is anchored at local x zero. Widths come
 * from NGUI widget bounds, and each widget's x is set from the row's running left edge and the
 * widget's own pivot, with y and z kept. With m_isConstraint set, the widgets are shrunk when the
 * row is wider than m_constraint_size.
 */
using UnityEngine;
using System.Collections.Generic;

public class FormatLine : MonoBehaviour
{

	[SerializeField] private List<UIWidget> m_widgetList;
	/// <summary>
	/// An alignment other than CENTER, RIGHT or LEFT leaves the widgets where they are.
	/// </summary>
	[SerializeField] private WidgetAlignment m_alignment;
	[SerializeField] private float m_offset = 0.0f;
	[SerializeField] private bool m_isConstraint = false;
	[SerializeField] private float m_constraint_size = 0f;
		
    void Start () 
    {
    }
    
    // Update is called once per frame
    void Update () 
    {
		switch (m_alignment)
		{
		case WidgetAlignment.CENTER:
			alignWidgets(m_widgetList, UIWidget.Pivot.Center, m_offset);
			break;
		case WidgetAlignment.RIGHT:
			alignWidgets(m_widgetList, UIWidget.Pivot.Right, m_offset);
			break;
		case WidgetAlignment.LEFT:
			alignWidgets(m_widgetList, UIWidget.Pivot.Left, m_offset);
			break;
		}
    }
	
    /// <summary>
    /// Aligns the m_widgetList with constant m_offset
    /// </summary>
	/// <param name='widgetList'>
	/// Widget list.
	/// </param>
	/// <param name='pivot'>
	/// Pivot. Where the alignment comes from
	/// </param>
	/// <param name='interval'>
	/// Interval. gaps between widgets
	/// </param>
    private void alignWidgets(List<UIWidget> widgetList, UIWidget.Pivot pivot, float interval)
    {
        // Gaps are counted only between widgets: three widgets 100, 50 and 80 wide with a gap of
        // 10 total 250.
        int wigetCount = widgetList.Count;

        //Calc wget width
        float totalWidgetWidth = ((wigetCount - 1) * interval);
        foreach (UIWidget widget in widgetList)
        {
            var bounds = NGUIMath.CalculateRelativeWidgetBounds(this.transform, widget.transform, true);
            totalWidgetWidth += bounds.extents.x * 2;
        }
        
		if (m_isConstraint)
		{
			if (totalWidgetWidth > m_constraint_size)
			{
				float gapWidth = (wigetCount - 1) * interval;
				float scale = (m_constraint_size - gapWidth) / (totalWidgetWidth - gapWidth);
				foreach (UIWidget widget in widgetList)
				{
					// x and y scale by the same factor, so a 250 wide row with a limit of 200
					// shrinks the widgets' 230 of width to 180, keeping the gaps.
					widget.transform.localScale = 
						new Vector3( widget.transform.localScale.x * scale, 
						             widget.transform.localScale.y * scale, 
						             widget.transform.localScale.z);
				}
				totalWidgetWidth = m_constraint_size;
			}
		}
		
        //Calc position offset
        float posOffset = 0.0f;
        // The row's left edge starts at 0 for Left, at minus the total for Right, or at minus half
        // the total for Center: -125 for the 250 wide row.
        if(pivot == UIWidget.Pivot.Left)
        {
            posOffset = 0.0f;
        }
        else if (pivot == UIWidget.Pivot.Right)
        {
            posOffset = - totalWidgetWidth;
        }
        else if (pivot == UIWidget.Pivot.Center)
        {
            posOffset = - (totalWidgetWidth)/ 2;
        }

        //Calc x position for each widget
        for (int index = 0; index <wigetCount; index++)
        {
            Transform widget = widgetList[index].transform;
            float xPos = 0;
            var bounds = NGUIMath.CalculateRelativeWidgetBounds(this.transform, widget);

            float widgetWidth = bounds.extents.x * 2;
            UIWidget.Pivot loccalPivot = widget.gameObject.GetComponent<UIWidget>().pivot;

            // Converts the left edge to the widget's pivot: left pivots sit on it, right pivots
            // one width along and centred pivots half a width along, so the 100 wide centred first
            // widget lands at -75.
            if (loccalPivot == UIWidget.Pivot.Left
                || loccalPivot == UIWidget.Pivot.BottomLeft
                || loccalPivot == UIWidget.Pivot.TopLeft
                )
            {
                xPos = posOffset;
            }
            else if (loccalPivot == UIWidget.Pivot.Right
                || loccalPivot == UIWidget.Pivot.BottomRight
                || loccalPivot == UIWidget.Pivot.TopRight
                )
            {
                xPos = posOffset + widgetWidth;
            }
            else if (loccalPivot == UIWidget.Pivot.Center
                || loccalPivot == UIWidget.Pivot.Top
                || loccalPivot == UIWidget.Pivot.Bottom)
            {
                xPos = posOffset + widgetWidth/2;
            }
         
            widget.localPosition = new Vector3(xPos, widget.localPosition.y, widget.localPosition.z);
            // The next edge lies one width and one gap further on: -125 + 110 = -15.
            posOffset += widgetWidth + interval;
        }
    }
}
