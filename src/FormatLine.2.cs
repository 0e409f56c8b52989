/*
 * Every frame, lays the listed NGUI widgets out in one horizontal row, in list order and m_offset
 * apart. m_alignment puts the row's left edge, right edge or centre at this object's x = 0. Only
 * each widget's local x changes; y and z are kept.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 子に追加した横並びのもの位置解除するためのスクリプトです
/// </summary>
public class FormatLine : MonoBehaviour
{
  [SerializeField]
  List<UIWidget> m_widgetList;

  [SerializeField]
  WidgetAlignment m_alignment;

  [SerializeField]
  float m_offset;
  
  void Start()
  {
    //nothing to do
  }
  
  void Update()
  {
    // An alignment value outside these three cases leaves the widgets where they are.
    switch(m_alignment)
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
  /// ならんだWidgetListを整列させます
  /// </summary>
  /// <param name="widgetList"></param>
  /// <param name="pivot"></param>
  /// <param name="interval"></param>
  private void alignWidgets(List<UIWidget> widgetList, UIWidget.Pivot pivot, float interval)
  {
    int count = widgetList.Count;
    // The total row width is n - 1 gaps plus every widget's width. Three 100-wide widgets with
    // interval 10 give 320, so centre alignment starts at -160 and the left edges fall at -160,
    // -50 and 60.
    float sumWidth = (count - 1) * interval; // まずは間隔を入れる
    foreach(UIWidget widget in widgetList)
    {
      sumWidth += NGUIMath.CalculateRelativeWidgetBounds(this.transform, widget.transform, true).extents.x * 2;
    }
    
    // widgetListをpivotで整列させる際での、左端の座標
    float baseX = 0f;
    
    if(pivot == UIWidget.Pivot.Left)
    {
      baseX = 0f;
    }
    else if(pivot == UIWidget.Pivot.Right)
    {
      baseX = -sumWidth;
    }
    else if(pivot == UIWidget.Pivot.Center)
    {
      baseX = -sumWidth / 2f;
    }
    
    for(int i = 0; i < count; i++)
    {
      Transform trans = widgetList[i].transform;
      
      // trans.localPositionをリセット
      float transpositionX = 0f;
      
      float widgetSizeX = NGUIMath.CalculateRelativeWidgetBounds(this.transform, trans).extents.x * 2;
      
      // 子のPivot
      UIWidget.Pivot childWidgetPivot = trans.gameObject.GetComponent<UIWidget>().pivot;
      
      // Widgetの特定の点を基準に配置する
      if(childWidgetPivot == UIWidget.Pivot.Left || childWidgetPivot == UIWidget.Pivot.BottomLeft || childWidgetPivot == UIWidget.Pivot.TopLeft)
      {
        // パターン1: 左寄せ
        transpositionX = baseX;
      }
      else if(childWidgetPivot == UIWidget.Pivot.Right || childWidgetPivot == UIWidget.Pivot.BottomRight || childWidgetPivot == UIWidget.Pivot.TopRight)
      {
        // パターン2: 右寄せ
        transpositionX = baseX + widgetSizeX;
      }
      else if(childWidgetPivot == UIWidget.Pivot.Center || childWidgetPivot == UIWidget.Pivot.Top || childWidgetPivot == UIWidget.Pivot.Bottom)
      {
        // パターン3: 中寄せ
        transpositionX = baseX + widgetSizeX / 2;
      }
      
      // localPosition places the widget's pivot. So the x is moved from the widget's left edge by
      // 0, by the full width or by half the width, depending on which column of the pivot grid the
      // widget uses.
      trans.localPosition = new Vector3(transpositionX, trans.localPosition.y, trans.localPosition.z);
      baseX += (widgetSizeX + interval);
    }
  }
}
