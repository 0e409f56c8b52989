/*
 * Shows one starter unit's frame and portrait and, when clicked, raises the static OnUnitSelected
 * with that unit.
 */
using UnityEngine;
using UnityExtensions;

public class UnitStarterNode : MonoBehaviour {
  [SerializeField]
  private UITexture m_frame;
  [SerializeField]
  private UITexture m_portrait;

  private Unit m_unitdata;

  public void SetData(Unit unit) {
    m_unitdata = unit;

    D.Warn("Loading Texture!" + m_unitdata.unit_id);
    if (m_frame != null) {
      m_frame.SetTexture(m_unitdata.GetSmallFrameTexture());
    }

    if (m_portrait != null) {
      m_portrait.SetTexture(GameUtility.GetIconThumbnailTextureForUnit(m_unitdata));
    }
  }

  private void OnClick() {
    if (OnUnitSelected != null) {
      OnUnitSelected.InvokeEvent(m_unitdata);
    }
  }

  /// <summary>
  /// Static, so one handler set serves every node.
  /// </summary>
  public static GalnovoAction OnUnitSelected;
}
