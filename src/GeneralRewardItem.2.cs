/*
 * Shows one reward. SetData stores the reward type and payload, writes the shortened amount to the
 * label and loads a matching icon. Unit rewards first make sure the unit's thumbnail asset is
 * loaded, behind a polling popup, before the icon is read. Other types load their icon from
 * Resources at once.
 */
using UnityEngine;
using System.Collections;
using UnityExtensions;

public class GeneralRewardItem : MonoBehaviour {

  [SerializeField]
  GameObject m_panel;

  [SerializeField]
  UITexture m_texture;

  [SerializeField]
  GameObject m_label;

  object m_objectData;

  int m_type;

  public Bounds getBound()
  {
    return NGUIMath.CalculateRelativeWidgetBounds(m_panel.transform, transform, true);
  }

  void LoadTexture()
  {
    if (m_texture == null || m_type == (int)RewardUtil.TYPE.NONE)
      return;

    Texture texture = null;
    string path = string.Empty;
    D.Log("Object type: " + m_type);
    if (m_label != null)
      m_label.SetActive(true);
    // Each generic type has a fixed icon path. EVOLUTION_MATERIAL builds its path from the
    // material ID and needs a payload. A type without a case leaves texture null, which is still
    // passed to SetTexture.
    switch (m_type)
    {
      case (int)RewardUtil.TYPE.PREMIUM:
          path = "Textures/Generic/icon_premium";
          texture = Resources.Load<Texture>(path);
        break;
      case (int)RewardUtil.TYPE.SOCIAL:
          path = "Textures/Generic/icon_social";
          texture = Resources.Load<Texture>(path);
        break;
      case (int)RewardUtil.TYPE.COIN:
          path = "Textures/Generic/icon_coin";
          texture = Resources.Load<Texture>(path);
        break;
      case (int)RewardUtil.TYPE.ENERGY:   
          path = "Textures/Generic/icon_energy";
          texture = Resources.Load<Texture>(path);
        break;
      case (int)RewardUtil.TYPE.PLAYERXP:
          path = "Textures/Generic/icon_heropower";
          texture = Resources.Load<Texture>(path);
        break;
      case (int)RewardUtil.TYPE.UNIT:
        texture = ((Unit)m_objectData).getMetaUnit().GetIconThumbnailTexture();
        break;
      case (int)RewardUtil.TYPE.EVOLUTION_MATERIAL:
        if (m_objectData != null)
        {
          D.Warn("Loading");
          path = "Textures/EvolveMatThumbnails/" + ((EvolutionItem)m_objectData).getEvolutionMaterial().ID.ToString();
          texture = Resources.Load<Texture>(path);
        }
        break;
      case (int)RewardUtil.TYPE.INVENTORYSPACE:
        path = "Textures/Generic/icon_inventoryspace";
        texture = Resources.Load<Texture>(path);
        break;
    }


    m_texture.SetTexture(texture);

  }

  /// <summary>
  /// Expects data[0] as a boxed int type, data[1] as the payload and data[2] as a boxed int amount.
  /// Other boxed types throw when unboxed, and a null array leaves the item untouched.
  /// </summary>
  public void SetData(params object[] data)
  {
    if (data == null)
      return;

    gameObject.SetActive(true);
    m_type = (int)data[0];
    m_objectData = data[1];
    m_label.GetComponent<UILabel>().text = GameUtility.ShortenNumberString((int)data[2]);
    if (m_type == (int)RewardUtil.TYPE.UNIT)
      this.StartTask(PrecacheTexture(m_objectData));
    else
      LoadTexture();
  }

  IEnumerator PrecacheTexture(object data)
  {
    EvbeDor.Service.Get<PopupService>().ShowPolling("");

    UnitAssetService unit_loader = EvbeDor.Service.Get<UnitAssetService>();
    // The thumbnail bundle is loaded only when it is not already present, and the popup is hidden
    // once loading finishes.
    if (!unit_loader.isUnitLoaded(((Unit)data).unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB))
    {
      yield return this.StartTask(unit_loader.loadSingleUnitFlow(((Unit)data).unit_id, UnitBundleLoader.UNIT_ASSET_TYPE.THUMB)).UntilDone;
    }

    EvbeDor.Service.Get<PopupService>().HidePolling();
    LoadTexture();
  }

}
