/*
 * Fills one loot row for either an evolution material or a unit, showing a name and portrait, plus
 * a frame and stars for units; only unit rows keep their data, which GetUnitData returns for later
 * lookup.
 */
using UnityEngine;
using UnityExtensions;

public class LevelInfoNode : MonoBehaviour {

    #region Serialized members 
    [SerializeField] UILabel m_name;
    [SerializeField] UITexture m_frame;
    [SerializeField] UITexture m_portrait;
    [SerializeField] UISprite m_star1;
    [SerializeField] UISprite m_star2;
    [SerializeField] UISprite m_star3;
    [SerializeField] UISprite m_star4;
    [SerializeField] UISprite m_star5;
    [SerializeField] UISprite m_star6;
    [SerializeField] UISprite m_star7;

    #endregion

    #region Private members 

    private MUnit m_unit;

    #endregion

    /// <summary>
    /// All seven stars start hidden, so material rows, which never call SetRarity, show none.
    /// </summary>
    void Awake() {
        m_star1.alpha = 0;
        m_star2.alpha = 0;
        m_star3.alpha = 0;
        m_star4.alpha = 0;
        m_star5.alpha = 0;
        m_star6.alpha = 0;
        m_star7.alpha = 0;
    }

    public void SetMatData(MEvolutionMaterial mat) {
        m_name.SetLocalizedText(mat.MaterialName);
        m_portrait.mainTexture = mat.GetMaterialTexture();
    }
    
    public void SetUnitData(MUnit unit) {
        m_unit = unit;
        m_name.SetLocalizedText(unit.UnitName);
        m_portrait.mainTexture = unit.GetIconThumbnailTexture();
        m_frame.mainTexture = unit.GetSmallFrameTexture();

        SetRarity(unit.RarityTier);
    }

    public MUnit GetUnitData() {
        return m_unit;
    }

    /// <summary>
    /// Reveals stars in order up to the rarity value: rarity 3 shows stars 1 to 3, zero or a
    /// negative value shows none, and anything above 7 shows all seven.
    /// </summary>
    private void SetRarity(int rarity) {
        // This NGUI Sprite was setup to be animatinable so set the alpha value up to the number of stars player has on unit
        if(rarity > 0) { m_star1.alpha = 1; }
        if(rarity > 1) { m_star2.alpha = 1; }
        if(rarity > 2) { m_star3.alpha = 1; }
        if(rarity > 3) { m_star4.alpha = 1; }
        if(rarity > 4) { m_star5.alpha = 1; }
        if(rarity > 5) { m_star6.alpha = 1; }
        if(rarity > 6) { m_star7.alpha = 1; }
    }
}
