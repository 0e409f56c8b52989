/*
 * Arranges a popup's contents top to bottom from y = 0 with m_contentGap between them, places the
 * buttons below, then sizes the frame to the container and recentres it. Organize must run after
 * the content is filled in. Its three steps depend on order: the buttons start from the y where
 * the content ended, and the frame is measured only once everything has moved.
 */
using UnityEngine;
using System.Collections.Generic;

//常用ポップアップ整理用スクリプトです
//置き方は「.想定UI.jpg」にあります
//置いたUIに貼りつけてく

public class GeneralPopupOrganizer : MonoBehaviour
{
  /*
           置き方:
           method1:
           	1.frame:frame画像;
           	2.container:
           		中身が入っている箱
           		frameより少し小さめ
           	3.contentList:
           		中身のリスト
           		置く際中心を座標(0,0)にすること
           method2:
           	1.buttonListにbuttonを入れる
           	2.buttonArrangementに，ボタン並び方を指定する
           method3:
           	最後に1.Organize()関数を公開する．外から呼べば良い
           */
  [SerializeField]
  private UISlicedSprite m_frame;

  [SerializeField]
  private GameObject m_contentContainer;
  
  [SerializeField]
  private List<GameObject> m_contentList;
  
  [SerializeField]
  private float m_contentGap = 15.0f;

  [SerializeField]
  private ButtonArrangement m_buttonArrangement;

  [SerializeField]
  private List<GameObject> m_buttonList;
  
  [SerializeField]
  private float m_buttonGap = 5.0f;

  [SerializeField]
  private GameObject m_cornerCloseButton;

  enum ButtonArrangement
  {
    HORIZONTAL = 0,
    VERTICAL = 1,
  };
  
  public void Organize()
  {
    //first method
    //contentListを整理する
    float y = 0f;
    int count = 0;
    foreach(GameObject itemObj in m_contentList)
    {
      Vector3 localPos = itemObj.transform.localPosition;
      
      // Inactive items and labels with empty text are skipped and take no space.
      if(!itemObj.activeSelf)
      {
        continue;
      }

      if(itemObj.GetComponent<UILabel>() && itemObj.GetComponent<UILabel>().text == string.Empty)
      {
        continue;
      }
      
      // A sprite without an atlas is reset to scale 1 at the origin and takes no space in the
      // stack.
      if(itemObj.GetComponent<UISprite>() && itemObj.GetComponent<UISprite>().atlas == null)
      {
        itemObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        itemObj.transform.localPosition = new Vector3(0, 0, 0);
        continue;
      }
      
      
      // y only moves after an item is placed, so the first placed item always lands at 0. Heights
      // include local scale: items 40 and 20 high with gap 15 land at 0 and -55, leaving y at -90.
      if(count == 0)
      {
        itemObj.transform.localPosition = new Vector3(localPos.x, 0, localPos.z);
      }
      else
      {
        itemObj.transform.localPosition = new Vector3(localPos.x, y, localPos.z);
      }
      
      //次のY座標を計算する
      float objSizeY = NGUIMath.CalculateRelativeWidgetBounds(itemObj.transform).size.y * itemObj.transform.localScale.y;
      y -= objSizeY + m_contentGap;
      count++;
    }
    
    //second method
    if(m_buttonList.Count > 0)
    {
      // In a row, every button uses the first button's height. With y at -90, gap 5 and height 30,
      // the centre line is -90 - 5 - 15 = -110.
      if(m_buttonArrangement == ButtonArrangement.HORIZONTAL)
      {
        //置くのウインドのY座標を決める
        float buttonSizeY = NGUIMath.CalculateRelativeWidgetBounds(m_buttonList[0].transform).size.y * m_buttonList[0].transform.localScale.y;
        float buttonY = y - m_buttonGap - buttonSizeY * 0.5f;
        
        foreach(GameObject button in m_buttonList)
        {
          Vector3 localPos = button.transform.localPosition;
          button.transform.localPosition = new Vector3(localPos.x, buttonY, localPos.z);
        }
      }
      else if(m_buttonArrangement == ButtonArrangement.VERTICAL)
      {
        // A column starts directly at y without an extra gap, and steps down by each button's
        // height plus m_buttonGap.
        for(int i = 0; i < m_buttonList.Count; i++)
        {
          GameObject button = m_buttonList[i];
          Vector3 localPos = button.transform.localPosition;
          
          float buttonSizeY = NGUIMath.CalculateRelativeWidgetBounds(button.transform).size.y * button.transform.localScale.y;
          button.transform.localPosition = new Vector3(localPos.x, y - buttonSizeY * 0.5f, localPos.z);
          y -= buttonSizeY + m_buttonGap;
        }
      }
    }
    
    //frameの大きさを調整
    float sizeY = NGUIMath.CalculateRelativeWidgetBounds(m_contentContainer.transform).size.y;
    Vector3 scale = m_frame.transform.localScale;
    // The frame height is the container's content height plus 60. The container is then raised by
    // half its content height, and the corner close button is placed at half the frame height.
    m_frame.transform.localScale = new Vector3(scale.x, sizeY + 60.0f, scale.z);
    Vector3 frameLocalPos = m_contentContainer.transform.localPosition;
    m_contentContainer.transform.localPosition = new Vector3(frameLocalPos.x, sizeY * 0.5f, frameLocalPos.z);
    if(m_cornerCloseButton != null)
    {
      Vector3 closeButtonLocalPos = m_cornerCloseButton.transform.localPosition;
      m_cornerCloseButton.transform.localPosition = new Vector3(closeButtonLocalPos.x, m_frame.transform.localScale.y * 0.5f, closeButtonLocalPos.z);
    }
  }
}
